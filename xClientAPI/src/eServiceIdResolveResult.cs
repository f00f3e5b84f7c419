namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// The services found for one e-mail address. serviceId is the first of them; result tells whether the
  /// address was valid and any service was found.
  /// </summary>
  public class eServiceIdResolveResult : System.IDisposable {
    protected string emailLogin;
    protected string serviceId;
    protected eServiceIdResult result;
    protected eUserServices userServices;

    internal eServiceIdResolveResult(string emailLogin, string serviceId, eServiceIdResult result, eUserServices userServices) {
      this.emailLogin = emailLogin;
      this.serviceId = serviceId;
      this.result = result;
      this.userServices = userServices;
    }

    public eServiceIdResolveResult(eServiceIdResolveResult resolveResult) :
            this(resolveResult.emailLogin, resolveResult.serviceId, resolveResult.result, resolveResult.userServices) {
    }

    public string Email {
      get { return emailLogin; }
    }

    public string ServiceId {
      get { return serviceId; }
    }

    /// <summary>
    /// Only an invalid address fails; an address with no service is a success with no user services.
    /// </summary>
    public eUserServicesGetResult Result {
      get { return result == eServiceIdResult.EMAIL_NOT_VALID ? eUserServicesGetResult.EMAIL_NOT_VALID : eUserServicesGetResult.SUCCESS; }
    }

    public eUserServices UserServices {
      get { return userServices; }
    }

    protected virtual void Dispose(bool disposing) {
    }

    public void Dispose() {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
