/*
 * Start-result event for an auth change start: request id and started flag live in the base; Type
 * returns E_REQUEST_START_RESULT_AUTH_CHANGE_START.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public class eEventRequestStartResultAuthChangeStart : eEventRequestStartResult {
    public eEventRequestStartResultAuthChangeStart(int requestId, bool isStarted) : base(requestId, isStarted) {
    }

    public override eEventType Type() {
      return eEventType.E_REQUEST_START_RESULT_AUTH_CHANGE_START;
    }
  }
}
