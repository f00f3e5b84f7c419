/*
 * Download progress; the resource comes from the base class.
 */
namespace xClientAPI
{
	/// <summary>
	/// Progress of a download.
	/// </summary>
	public class eEventUpdateResourceStateDownloading : eEventResourceBase
	{
		public eEventUpdateResourceStateDownloading(eResource _resource) : base(_resource)
		{
		}
		public override eEventType Type()
		{
			return eEventType.E_UPDATE_RESOURCE_STATE_DOWNLOADING;
		}
	}
}
