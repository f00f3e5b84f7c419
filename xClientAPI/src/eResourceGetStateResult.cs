/*
 * Outcome of reading a resource's state: 0 on success, -1 when the resource is not found.
 */
namespace xClientAPI
{
	public enum eResourceGetStateResult
	{
		FAIL_BY_RESOURCE_NOT_FOUND = -1,

		SUCCESS = 0
	}
}
