/*
 * Start-result event for an auth restore start: the base stores request id and started flag; Type
 * returns E_REQUEST_START_RESULT_AUTH_RESTORE_START.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public class eEventRequestStartResultAuthRestoreStart : eEventRequestStartResult {
    public eEventRequestStartResultAuthRestoreStart(int requestId, bool isStarted) : base(requestId, isStarted) {
    }

    public override eEventType Type() {
      return eEventType.E_REQUEST_START_RESULT_AUTH_RESTORE_START;
    }
  }
}
