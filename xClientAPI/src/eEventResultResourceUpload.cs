/*
 * Reports a finished upload with its request id, result and link.
 */
namespace xClientAPI
{
	/// <summary>
	/// Result of a completed upload.
	/// </summary>
	public class eEventResultResourceUpload : eClientEvent
	{
		protected int requestId;
		protected eResourceUploadResult result;
		protected eLink link;
		/// <summary>
		/// The order is request id, result, link, which differs from the link-before-result order
		/// of the set-read event.
		/// </summary>
		public eEventResultResourceUpload(int _requestId, eResourceUploadResult _result, eLink _link)
		{
			requestId = _requestId;
			result = _result;
			link = _link;
		}
		public virtual eEventType Type()
		{
			return eEventType.E_RESULT_RESOURCE_UPLOAD_COMPLETE;
		}
		public int RequestId()
		{
			return requestId;
		}
		public eResourceUploadResult Result()
		{
			return result;
		}
		public eLink Link()
		{
			return link;
		}
	}
}
