/*
 * Download processing stage: NONE is 0, and the other stages take 1 to 4 in declared order.
 */
namespace xClientAPI
{
	public enum eResourceStateDownload
	{
		NONE = 0,
		CHECKING,
		KEY_GENERATING,
		PROCESSING,
		EXTRACTING
	}
}
