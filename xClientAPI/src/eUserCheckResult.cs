/*
 * Result of checking a user. Values of 0 or more are valid: VALID_INTERNAL is 0 and VALID_EXTERNAL
 * is 1. Failures run from -4 to -1.
 */
namespace xClientAPI
{
	public enum eUserCheckResult
	{
		FAIL_BY_UNKNOWN_INTERNAL_USER = -4,

		FAIL_BY_SERVICE_TEMPORARY_INVALID = -3,
		FAIL_BY_SERVICE_EMAIL_INVALID = -2,
		FAIL_BY_SERVICE_PHONE_NUMBER_REQUIRED = -1,

		VALID_INTERNAL,
		VALID_EXTERNAL
	}
}
