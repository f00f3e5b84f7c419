/*
 * Outcome of starting a request: zero means started, negatives mark failure kinds.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public enum eRequestStartResult : int {
    FAILED = -2,
    HAS_INVALID_PARAMS = -1,
    STARTED = 0,
  }
}
