/*
 * Start-result event for a create-aliases request: the base keeps request id and started flag, and
 * Type reports E_REQEUST_START_RESULT_RESOURCES_CREATE_ALIASES.
 */
namespace xClientAPI {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  public class eEventRequestStartResultResourcesCreateAliases : eEventRequestStartResult {
    public eEventRequestStartResultResourcesCreateAliases(int requestId, bool isStarted) : base(requestId, isStarted) {
      // Initialize is empty, so the constructor only stores what the base takes.
      Initialize();
    }

    private void Initialize() {
    }
    
    public override eEventType Type() {
      return eEventType.E_REQEUST_START_RESULT_RESOURCES_CREATE_ALIASES;
    }
    
    /// <summary>
    /// The try block is empty and the base Dispose runs in finally, so both paths only forward the
    /// disposing flag to the base.
    /// </summary>
    [HandleProcessCorruptedStateExceptions()]
    protected override void Dispose(bool disposing) {
      if (disposing) {
        try {
        }
        finally {
          base.Dispose(true);
        }
      }
      else {
        base.Dispose(false);
      }
    }
}
}
