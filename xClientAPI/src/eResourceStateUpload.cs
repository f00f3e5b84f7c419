/*
 * Upload processing stage: NONE is 0, and the other stages take 1 to 3 in declared order.
 */
namespace xClientAPI
{
	public enum eResourceStateUpload
	{
		NONE = 0,
		KEY_GENERATING,
		STORING,
		PROCESSING
	}
}
