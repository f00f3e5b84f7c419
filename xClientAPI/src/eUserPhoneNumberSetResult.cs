/*
 * Outcome of setting a user's phone number. Failures run from -7 to -1. SUCCESS follows -1
 * implicitly, so it is 0, and a negative value means failure.
 */
namespace xClientAPI
{
	public enum eUserPhoneNumberSetResult
	{
		// FAIL_BY_SERVICE_*
		FAIL_BY_SERVICE_PHONE_NUMBER_FIXED_LINE = -7,
		FAIL_BY_SERVICE_INTERNAL_USER_LOGIN = -6,
		FAIL_BY_SERVICE_TEMPORARY_INVALID = -5,
		FAIL_BY_SERVICE_HAS_NO_RIGHTS = -4,
		FAIL_BY_SERVICE_LOGIN_INVALID = -3,
		FAIL_BY_SERVICE_COUNTRY_NOT_SUPPORTED = -2,
		FAIL_BY_SERVICE_PHONE_NUMBER_INVALID = -1,
		// --
		SUCCESS
	}
}
