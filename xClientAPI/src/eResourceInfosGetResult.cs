/*
 * Outcome of getting resource information: 0 on success, otherwise one of the distinct negative
 * codes -7 to -1.
 */
namespace xClientAPI
{
	public enum eResourceInfosGetResult
	{
		FAIL_BY_LINK_NOT_VALID = -7,
		FAIL_BY_SERVICE_TEMPORARY_NOT_VALID = -6,
		FAIL_BY_SERVICE_RESOURCE_NOT_FOUND = -5,
		FAIL_BY_SERVICE_RESOURCE_NOT_RIGHT = -4,
		FAIL_TO_CREATE_LOCAL_RESOURCE = -3,
		FAIL_RESOURCE_OWNER_MISSMATCH = -2,
		FAIL_STORE_DB = -1,

		SUCCESS = 0
	}
}
