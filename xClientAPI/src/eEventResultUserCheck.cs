/*
 * Pairs a user-check outcome with its request id.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of a user check.
	/// </summary>
	public class eEventResultUserCheck : eClientEvent
	{
		protected int requestId;
		protected eUserCheckResult result;
		public eEventResultUserCheck(int _requestId, eUserCheckResult _result)
		{
			requestId = _requestId;
			result = _result;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_USER_CHECK;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eUserCheckResult Result()
		{
			return result;
		}
	}
}
