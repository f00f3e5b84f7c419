/*
 * Copies an eServiceIdResolveResult through the base copy constructor, then lets setters overwrite
 * email, service id and raw result. No setter exists for user services, and the copy holds the
 * same eUserServices reference as its source. A result set here is still mapped by the base Result
 * property, so only EMAIL_NOT_VALID reads as failure.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Security;
  using System.Runtime.ExceptionServices;

  internal class eServiceIdResolveResultWithSetters : eServiceIdResolveResult {
    public eServiceIdResolveResultWithSetters(eServiceIdResolveResult resolveResult) : 
            base(resolveResult) {
            Initialize();
    }
    
    private void Initialize() {
    }
    
    public void EmailLogin(string _emailLogin) {
      this.emailLogin = _emailLogin;
    }
    
    public void ServiceId(string _serviceId) {
      this.serviceId = _serviceId;
    }
    
    public void Result(eServiceIdResult _result) {
      this.result = _result;
    }
    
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
