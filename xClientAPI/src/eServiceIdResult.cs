/*
 * Per-address resolve outcome; eServiceIdResolveResult.Result maps only EMAIL_NOT_VALID to
 * failure.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public enum eServiceIdResult : int {
    EMAIL_NOT_VALID = -2,
    SERVICE_NOT_FOUND = -1,
    SUCCESS = 0,
  }
}
