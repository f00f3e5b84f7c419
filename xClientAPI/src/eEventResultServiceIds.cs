/*
 * Answers an ObtainServiceIds request with its request id, an acknowledgement result and
 * per-address service results, all stored unchanged.
 */
namespace xClientAPI
{
	/// <summary>
	/// The services found for each e-mail address of an ObtainServiceIds request.
	/// </summary>
	public class eEventResultServiceIds : eClientEvent
	{
		protected int requestId;
		protected eServiceIdAckResult result;
		/// <summary>
		/// Stored as given; results per address.
		/// </summary>
		protected eServiceIdResolveResults userServicesResults;
		public eEventResultServiceIds(int _requestId, eServiceIdAckResult _result, eServiceIdResolveResults _userServicesResults)
		{
			requestId = _requestId;
			result = _result;
			userServicesResults = _userServicesResults;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_OBTAIN_SERVICE_IDS_COMPLETE;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eServiceIdAckResult Result()
		{
			return result;
		}
		public eServiceIdResolveResults UserServicesResults()
		{
			return userServicesResults;
		}
	}
}
