/*
 * Outcome of starting an upload: 0 on success, otherwise a negative code. Codes -12 to -6 form the
 * FAIL_BY_SERVICE group. Codes -5 to -1 cover an inaccessible source file, read-only mode, an
 * invalid addressee and failed resource creation.
 */
namespace xClientAPI
{
	public enum eResourceUploadStartResult
	{
		// - FAIL_BY_SERVICE_*
		FAIL_BY_SERVICE_LINK_NOT_VALID = -12,
		FAIL_BY_UNKNOWN_INTERNAL_USER_IN_ADDRESSEE = -11,
		FAIL_BY_UNKNOWN_EXTERNAL_USER_IN_ADDRESSEE = -10,
		FAIL_BY_SERVICE_TEMPORARY_INVALID = -9,
		FAIL_BY_SERVICE_RESOURCE_NOT_FOUND = -8,
		FAIL_BY_SERVICE_SENDER_MISMATCH = -7,
		FAIL_BY_SERVICE_HAS_NO_RIGHTS = -6,
		// --
		FAIL_SRC_FILE_INACCESSIBLE = -5,
		FAIL_BY_READ_ONLY_MODE = -4,
		FAIL_BY_INVALID_ADDRESSEE = -3,
		FAIL_TO_CREATE_SERVER_RESOURCE = -2,
		FAIL_TO_CREATE_LOCAL_RESOURCE = -1,

		SUCCESS = 0
	}
}
