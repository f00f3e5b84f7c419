/*
 * Reason a service is read-only: UNKNOWN is 0, and the reasons take 1 to 4.
 */
namespace xClientAPI
{
	public enum eServiceReadOnlyReason
	{
		UNKNOWN,

		FREE_SPACE_LIMIT,

		PAYMENT,

		USER_SPACE_LIMIT,

		USER_LOCKED
	}
}
