/*
 * Upload progress; the resource comes from the base class.
 */
namespace xClientAPI
{
	/// <summary>
	/// Progress of an upload.
	/// </summary>
	public class eEventUpdateResourceStateUploading : eEventResourceBase
	{
		public eEventUpdateResourceStateUploading(eResource _resource) : base(_resource)
		{
		}
		public override eEventType Type()
		{
			return eEventType.E_UPDATE_RESOURCE_STATE_UPLOADING;
		}
	}
}
