/*
 * Carries a resource's link, the request id, the result and its delivery infos. All are set once
 * in the constructor.
 */
namespace xClientAPI
{
	/// <summary>
	/// Delivery infos of a resource; null unless the result is SUCCESS.
	/// </summary>
	public class eEventResultResourceInfosGet : eClientEvent
	{
		protected int requestId;
		protected eLink link;
		protected eResourceInfosGetResult result;
		/// <summary>
		/// The eDeliveryInfos object is stored as given, so a handler reads the same list the
		/// creator passed.
		/// </summary>
		protected eDeliveryInfos resourceDeliveryInfos;
		public eEventResultResourceInfosGet(int _requestId, eLink _link, eResourceInfosGetResult _result, eDeliveryInfos _resourceDeliveryInfos)
		{
			requestId = _requestId;
			link = _link;
			result = _result;
			resourceDeliveryInfos = _resourceDeliveryInfos;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_RESOURCE_INFOS_GET;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eLink Link()
		{
			return link;
		}
		public eResourceInfosGetResult Result()
		{
			return result;
		}
		public eDeliveryInfos ResourceDeliveryInfos()
		{
			return resourceDeliveryInfos;
		}
	}
}
