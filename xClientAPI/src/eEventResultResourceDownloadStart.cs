/*
 * Pairs a download-start outcome with its request id. Both are fixed at construction.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of a download start.
	/// </summary>
	public class eEventResultResourceDownloadStart : eClientEvent
	{
		protected int requestId;
		protected eResourceDownloadStartResult result;
		public eEventResultResourceDownloadStart(int _requestId, eResourceDownloadStartResult _result)
		{
			requestId = _requestId;
			result = _result;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_RESOURCE_DOWNLOAD_START;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eResourceDownloadStartResult Result()
		{
			return result;
		}
	}
}
