/*
 * Outcome of acknowledging a service id: 0 on success, -1 when the service is not found.
 */
namespace xClientAPI
{
	public enum eServiceIdAckResult
	{
		FAIL_BY_SERVICE_NOT_FOUND = -1,

		SUCCESS = 0
	}
}
