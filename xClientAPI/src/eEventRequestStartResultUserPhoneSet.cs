/*
 * Start-result event for a user phone set request; request id and started flag live in the base,
 * and Type returns E_REQUEST_START_RESULT_USER_PHONE_SET.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  public class eEventRequestStartResultUserPhoneSet : eEventRequestStartResult {
    public eEventRequestStartResultUserPhoneSet(int requestId, bool isStarted) : base(requestId, isStarted) {
    }

    public override eEventType Type() {
      return eEventType.E_REQUEST_START_RESULT_USER_PHONE_SET;
    }
  }
}
