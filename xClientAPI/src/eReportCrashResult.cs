/*
 * Crash report outcome: zero is success, and each negative value names one failure, from
 * uninitialized core to lack of disk space.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public enum eReportCrashResult : int {
    FAIL_CORE_NOT_INITIALIZED = -6,
    FAIL_DUMP_FILE_NOT_FOUND = -5,
    FAIL_DUMP_FILE_ACCESS_DENIED = -4,
    FAIL_DUMP_FILE_EMPTY = -3,
    FAIL_NO_FREE_SPACE_AVAILABLE_ON_DISK = -2,
    FAIL_NO_FREE_SPACE_AVAILABLE = -1,
    SUCCESS = 0,
  }
}
