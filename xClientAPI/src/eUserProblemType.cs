/*
 * Category of a user-reported problem: INVALID is -1, and CRASH through CUSTOM take 0 to 5.
 */
namespace xClientAPI
{
	public enum eUserProblemType
	{
		INVALID = -1,

		CRASH,
		FAIL_REGISTER_OR_LOGIN,
		FAIL_EMAIL_OPEN,
		FAIL_EMAIL_SENDING,
		FAIL_EMAIL_TRACKING_OR_RECALL,

		CUSTOM
	}
}
