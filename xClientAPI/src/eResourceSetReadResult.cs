/*
 * Outcome of marking a resource as read: 0 on success. Its codes differ from
 * eResourceRecallResult, e.g. FAIL_BY_LINK_NOT_VALID is -6 here.
 */
namespace xClientAPI
{
	public enum eResourceSetReadResult
	{
		// FAIL_BY_SERVICE_*
		FAIL_BY_LINK_NOT_VALID = -6,
		FAIL_BY_USER_HAS_NO_RIGHTS = -5,
		FAIL_BY_SERVICE_TEMPORARY_NOT_VALID = -4,
		FAIL_BY_SERVICE_RESOURCE_NOT_FOUND = -3,
		// --
		FAIL_RESOURCE_NOT_FOUND = -2,
		FAIL_UPDATE_DB = -1,

		SUCCESS = 0
	}
}
