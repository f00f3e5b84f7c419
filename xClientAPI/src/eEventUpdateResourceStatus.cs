/*
 * Resource event typed E_UPDATE_RESOURCE_STATUS; the resource is stored by eEventResourceBase, and
 * Initialize adds nothing.
 */
namespace xClientAPI {
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  public class eEventUpdateResourceStatus : eEventResourceBase {
    public eEventUpdateResourceStatus(eResource resource) : base(resource) {
      Initialize();
    }

    private void Initialize() {
    }

    public override eEventType Type() {
      return eEventType.E_UPDATE_RESOURCE_STATUS;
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
