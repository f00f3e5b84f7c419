/*
 * Delivery status of a resource: INVALID is -1, so DOWNLOAD_REQUEST_DENIED through READ take 0 to
 * 3.
 */
namespace xClientAPI
{
	public enum eResourceDeliveryStatus
	{
		INVALID = -1,
		DOWNLOAD_REQUEST_DENIED,
		DOWNLOAD_IN_PROGRESS,
		DOWNLOAD_COMPLETED,
		READ
	}
}
