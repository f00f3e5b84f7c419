/*
 * Start-result event for a user check request; the base stores request id and started flag, and
 * Type returns E_REQUEST_START_RESULT_USER_CHECK.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public class eEventRequestStartResultUserCheck : eEventRequestStartResult {
    public eEventRequestStartResultUserCheck(int requestId, bool isStarted) : base(requestId, isStarted) {
    }

    public override eEventType Type() {
      return eEventType.E_REQUEST_START_RESULT_USER_CHECK;
    }
  }
}
