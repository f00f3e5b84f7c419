/*
 * Pairs a set-read outcome with its request id and link. All are fixed at construction.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of marking a resource read.
	/// </summary>
	public class eEventResultResourceSetRead : eClientEvent
	{
		protected int requestId;
		protected eLink link;
		protected eResourceSetReadResult result;
		public eEventResultResourceSetRead(int _requestId, eLink _link, eResourceSetReadResult _result)
		{
			requestId = _requestId;
			link = _link;
			result = _result;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_RESOURCE_SET_READ;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eLink Link()
		{
			return link;
		}
		public eResourceSetReadResult Result()
		{
			return result;
		}
	}
}
