/*
 * Kind of user: INVALID is -1, INTERNAL is 0 and EXTERNAL is 1.
 */
namespace xClientAPI
{
	public enum eUserType
	{
		INVALID = -1,

		INTERNAL,
		EXTERNAL
	}
}
