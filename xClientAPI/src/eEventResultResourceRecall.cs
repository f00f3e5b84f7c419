/*
 * Pairs a recall outcome with the request id, the link and the raw recall time.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of a recall; recalledDT is 0 while a scheduled recall waits.
	/// </summary>
	public class eEventResultResourceRecall : eClientEvent
	{
		protected int requestId;
		protected eLink link;
		protected eResourceRecallResult result;
		/// <summary>
		/// A raw ulong returned unchanged by RecalledDT.
		/// </summary>
		protected ulong recalledDT;
		public eEventResultResourceRecall(int _requestId, eLink _link, eResourceRecallResult _result, ulong _recalledDT)
		{
			requestId = _requestId;
			link = _link;
			result = _result;
			recalledDT = _recalledDT;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_RESOURCE_RECALL;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eLink Link()
		{
			return link;
		}
		public eResourceRecallResult Result()
		{
			return result;
		}
		public ulong RecalledDT()
		{
			return recalledDT;
		}
	}
}
