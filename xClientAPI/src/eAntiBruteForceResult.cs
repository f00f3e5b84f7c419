/*
 * Outcome of an anti-brute-force check: zero succeeds, negatives name the failure.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public enum eAntiBruteForceResult : int {
    FAIL_BY_BLOCK = -2,
    FAIL_BY_CHECK = -1,
    SUCCESS = 0,
  }
}
