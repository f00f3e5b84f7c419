/*
 * Outcome of recalling a resource: 0 on success, negative on failure. The grouped codes -7 to -4
 * have the same names and values as in eResourceInfosGetResult.
 */
namespace xClientAPI
{
	public enum eResourceRecallResult
	{
		// FAIL_BY_SERVICE_*
		FAIL_BY_LINK_NOT_VALID = -7,
		FAIL_BY_SERVICE_TEMPORARY_NOT_VALID = -6,
		FAIL_BY_SERVICE_RESOURCE_NOT_FOUND = -5,
		FAIL_BY_SERVICE_RESOURCE_NOT_RIGHT = -4,
		// --
		FAIL_RESOURCE_OWNER_MISSMATCH = -3,
		FAIL_UPDATE_DB = -2,
		FAIL_BY_ALREADY_STARTED = -1,

		SUCCESS = 0
	}
}
