/*
 * Outcome of getting a user's services: 0 on success, -1 when the email is not valid.
 */
namespace xClientAPI
{
	public enum eUserServicesGetResult
	{
		EMAIL_NOT_VALID = -1,
		SUCCESS = 0
	}
}
