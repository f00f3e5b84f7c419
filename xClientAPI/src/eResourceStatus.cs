/*
 * Resource status values; UNKNOWN is -1, and the others count up from UPLOADING at zero.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public enum eResourceStatus : int {
    UNKNOWN = -1,
    UPLOADING = 0,
    DOWNLOADING = 1,
    CACHED_BOTH = 2,
    FAIL = 3,
  }
}
