namespace xClientAPI
{
	/// <summary>
	/// Result of an upload start; on success it carries the link of the new resource.
	/// </summary>
	public class eEventResultResourceUploadStart : eClientEvent
	{
		protected int requestId;
		protected eResourceUploadStartResult result;
		protected eLink link;
		public eEventResultResourceUploadStart(int _requestId, eResourceUploadStartResult _result, eLink _link)
		{
			requestId = _requestId;
			result = _result;
			link = _link;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_RESOURCE_UPLOAD_START;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eResourceUploadStartResult Result()
		{
			return result;
		}
		public eLink Link()
		{
			return link;
		}
	}
}
