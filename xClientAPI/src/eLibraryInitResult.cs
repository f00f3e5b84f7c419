/*
 * Result codes for library initialization: SUCCESS is 0 and every failure is negative.
 */
namespace xClientAPI
{
	public enum eLibraryInitResult
	{
		FAIL_SYSTEM_ERROR = -8,
		FAIL_NO_FREE_SPACE_AVAILABLE_ON_LOG_DISK,
		FAIL_LOG_PATH_LENGTH_TOO_LONG,
		FAIL_LOG_PATH_NOT_ACCESSIBLE,
		FAIL_NO_FREE_SPACE_AVAILABLE_ON_WORK_DISK,
		FAIL_WORK_PATH_LENGTH_TOO_LONG,
		FAIL_WORK_PATH_NOT_ACCESSIBLE,
		/// <summary>
		/// Implicit numbering that starts at -8 makes this member -1.
		/// </summary>
		FAIL_ALREADY_INITIALIZED,

		SUCCESS = 0
	}
}
