/*
 * A subclass of eLink whose void methods overwrite its valid flag, service name and link fields
 * one at a time after construction. It is built either from another eLinkWithSetters or from a
 * serialized string handed to the base, and Initialize adds nothing to either path.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  internal class eLinkWithSetters : eLink {
    public eLinkWithSetters(eLinkWithSetters _link) : 
            base(_link) {
            Initialize();
    }

    private void Initialize() {
    }

    public eLinkWithSetters(string _serializedExmp) : 
            base(_serializedExmp) {
            Initialize();
    }
    
    public void IsValid(bool _isValid) {
      this.isValid = _isValid;
    }
    
    public void ServiceName(string _serviceName) {
      this.serviceName = _serviceName;
    }
    
    public void Link(string _link) {
      this.link = _link;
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
