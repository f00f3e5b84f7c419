/*
 * Forwards each client operation to the native object behind the client pointer and returns its
 * int result unchanged, then turns native data back into managed objects. OutEventsDispatch
 * fetches one batch of raw events. AsEvents and AsEvent then pick the managed event class by the
 * parsed event type, and AsResource, AsDeliveryInfo and AsServiceIdResult build the nested values.
 * Every native enum string passes through Parse, so a name the managed enum lacks throws and
 * aborts the whole conversion. AsEvent calls Info on the owner for the client info event, so that
 * event needs a non-null owner.
 */
namespace xClientAPI {
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;

  using System;
  using System.Linq;
  using ResourceDownload;
  using xClientWrap;

  /// <summary>
  /// The other half of eClient: each eClientInterface call goes to the native client, and its raw out-events
  /// become eEvent* objects. Enum values come from the core as the names of the native enums.
  /// </summary>
  internal partial class eClient {
    /// <summary>
    /// AsEvent maps both a start-result event and a result event for this request.
    /// </summary>
    public virtual unsafe int RegisterStart() {
      return client->RegisterStart();
    }

    public virtual unsafe int LoginStart() {
      return client->LoginStart();
    }

    public virtual unsafe int Logout() {
      return client->Logout();
    }

    /// <summary>
    /// The code string goes to native as given; nothing here checks it against the APPROVE_CODE
    /// limits in eLimits.
    /// </summary>
    public virtual unsafe int ApproveCode(string approveCode) {
      return client->ApproveCode(approveCode);
    }

    public virtual unsafe int ApproveCodeResendReq() {
      return client->ApproveCodeResendReq();
    }

    /// <summary>
    /// The plain password is passed on unchanged; no length check against eLimits is made in this
    /// method.
    /// </summary>
    public virtual unsafe int AuthSet(string passwordPlain) {
      return client->AuthSet(passwordPlain);
    }

    public virtual unsafe int AuthCheck(string passwordPlain) {
      return client->AuthCheck(passwordPlain);
    }

    public virtual unsafe int AuthRestoreStart() {
      return client->AuthRestoreStart();
    }

    public virtual unsafe int AuthChangeStart(string passwordPlain) {
      return client->AuthChangeStart(passwordPlain);
    }

    public virtual unsafe int AuthChangeCancel() {
      return client->AuthChangeCancel();
    }

    public virtual unsafe int UserCheck(string userLogin) {
      return client->UserCheck(userLogin);
    }

    public virtual unsafe int UserPhoneNumberSet(string userLogin, string phoneNumber) {
      return client->UserPhoneNumberSet(userLogin, phoneNumber);
    }

    /// <summary>
    /// File form: the path goes first and the buffer slot is null, the mirror of the buffer
    /// overload below. restrictions must be non-null, since its Restrictions is read directly and a
    /// null throws NullReferenceException before the native call.
    /// </summary>
    public virtual unsafe int ResourceUploadingStart(string filePath, string[] addressees, eRestrictions restrictions) {
      return client->ResourceUploadingStart(filePath, null, addressees, restrictions.Restrictions);
    }

    /// <summary>
    /// Only the first size bytes of the buffer are uploaded.
    /// </summary>
    public virtual unsafe int ResourceUploadingStart(byte[] buffer, ulong size, string[] addressees, eRestrictions restrictions) {
      // When size equals the buffer length the array itself is passed with no copy. Otherwise Take
      // copies the first size bytes: a 10-byte buffer with size 4 sends a new 4-byte array. A size
      // of 20 sends all 10 bytes, because Take stops at the end.
      var content = (ulong)buffer.LongLength == size ? buffer : buffer.Take((int)size).ToArray();
      return client->ResourceUploadingStart(null, content, addressees, restrictions.Restrictions);
    }

    /// <summary>
    /// A null link is passed on as a null native link through link?.Link; it does not throw here.
    /// </summary>
    public virtual unsafe int ResourceDownloadingStart(string senderEmail, eLink link, string dstFilePath) {
      return client->ResourceDownloadingStart(senderEmail, link?.Link, dstFilePath);
    }

    public virtual unsafe int ResourceSetReadStatus(eLink link) {
      return client->ResourceSetReadStatus(link?.Link);
    }

    public virtual unsafe int ResourceDeliveryInfosGet(eLink link) {
      return client->ResourceDeliveryInfosGet(link?.Link);
    }

    public virtual unsafe int ResourceRecall(eLink link, ulong delayedDateTime) {
      return client->ResourceRecall(link?.Link, delayedDateTime);
    }

    public virtual unsafe int ResourceGetState(eLink link) {
      return client->ResourceGetState(link?.Link);
    }

    /// <summary>
    /// Deleting by link sends 0 as the time, and the time overload below sends a null link, so each
    /// call sets just one of the two selectors.
    /// </summary>
    public virtual unsafe int ResourceDeleteCache(eLink link) {
      return client->ResourceDeleteCache(link?.Link, 0);
    }

    public virtual unsafe int ResourceDeleteCache(ulong utcTimeBefore) {
      return client->ResourceDeleteCache(null, utcTimeBefore);
    }

    /// <summary>
    /// The ref argument is replaced with a new eEvents built from this batch; what it held before
    /// is dropped, not merged or disposed here.
    /// </summary>
    public virtual unsafe void OutEventsDispatch(ref eEvents events) {
      events = AsEvents(client->OutEventsDispatch(), this);
    }

    public virtual unsafe xClientWrap.eClientInfo Info() {
      var info = client->Info();
      // A null domain array from native becomes an empty list, so the returned info has a domain
      // list even then.
      var domains = (info.Domains ?? new iDomain[0]).Select(d => new eUserServiceDomain(d.Domain, d.Description, d.IsPrefered)).ToList();
      // The app type is parsed as eAppTypeClient, not eAppType, and Registered true or false maps
      // to ON or OFF. An AppType or UserType name missing from its enum throws from Parse.
      return new xClientWrap.eClientInfo(new eClientId(Parse<eAppTypeClient>(info.AppType), info.ServiceId, info.Login),
        info.Registered ? eRegistrationStatus.ON : eRegistrationStatus.OFF, Parse<eUserType>(info.UserType), domains,
        new eClientSettings(info.LimitResource, info.PasswordMin, info.PasswordMax));
    }

    public virtual unsafe eClientState State() {
      return Parse<eClientState>(client->State());
    }

    public virtual unsafe eServiceMode ServiceMode() {
      return Parse<eServiceMode>(client->ServiceMode());
    }

    public virtual unsafe eCountryPhoneCodes SupportedCountries() {
      return new eCountryPhoneCodes(client->SupportedCountries());
    }

    /// <summary>
    /// Enum.Parse is case-sensitive here: an unknown name throws ArgumentException, and null throws
    /// ArgumentNullException. A numeric string such as "5" parses to that value even if no member
    /// has it.
    /// </summary>
    internal static T Parse<T>(string name) where T : struct {
      return (T)Enum.Parse(typeof(T), name);
    }

    /// <summary>
    /// Turns a batch of raw out-events into eEvents; types with no managed event class are left out.
    /// The owner answers for the client info event; the manager has none.
    /// </summary>
    internal static eEvents AsEvents(iEvent[] raw, eClient owner) {
      // Select is lazy, so AsEvent runs while the loop enumerates, in raw order. Null results,
      // which come from types with no case, are dropped. An exception from any one event stops the
      // loop, so no partial eEvents is returned.
      var events = new eEvents();
      foreach (var clientEvent in raw.Select(e => AsEvent(e, owner)).Where(e => e != null)) {
        events.Add(clientEvent);
      }
      return events;
    }

    /// <summary>
    /// e.Type is parsed before the switch, so a type name outside eEventType throws; the default
    /// null only covers members that have no case below.
    /// </summary>
    private static eClientEvent AsEvent(iEvent e, eClient owner) {
      // A local function, so e.Reason is parsed only by the cases that carry a reason; the other
      // cases never touch it.
      eAntiBruteForceFailReason Reason() => Parse<eAntiBruteForceFailReason>(e.Reason);
      switch (Parse<eEventType>(e.Type)) {
        case eEventType.E_REQUEST_START_RESULT_REGISTER_START: return new eEventRequestStartResultRegister(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_LOGIN: return new eEventRequestStartResultLogin(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_LOGOUT: return new eEventRequestStartResultLogout(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_APPROVE_CODE: return new eEventRequestStartResultApproveCode(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_AUTH_SET: return new eEventRequestStartResultAuthSet(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_AUTH_CHECK: return new eEventRequestStartResultAuthCheck(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_AUTH_CHECK_BY_HASH: return new eEventRequestStartResultAuthCheckByHash(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_AUTH_CHANGE_START: return new eEventRequestStartResultAuthChangeStart(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_AUTH_RESTORE_START: return new eEventRequestStartResultAuthRestoreStart(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_USER_CHECK: return new eEventRequestStartResultUserCheck(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_USER_PHONE_SET: return new eEventRequestStartResultUserPhoneSet(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_RESOURCE_UPLOAD_START: return new eEventRequestStartResultResourceUploadStart(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_RESOURCE_DOWNLOAD_START: return new eEventRequestStartResultResourceDownloadStart(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_RESOURCE_SET_READ: return new eEventRequestStartResultResourceSetRead(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_RESOURCE_INFOS_GET: return new eEventRequestStartResultResourceInfosGet(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_RESOURCE_RECALL: return new eEventRequestStartResultResourceRecall(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_RESOURCE_GET_STATE: return new eEventRequestStartResultResourceGetState(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_RESOURCE_DELETE_CACHE: return new eEventRequestStartResultResourceDeleteCache(e.RequestId, e.IsStarted);
        case eEventType.E_REQUEST_START_RESULT_OBTAIN_SERVICE_IDS: return new eEventRequestStartResultServiceIds(e.RequestId, e.IsStarted);
        // Both State and Reason must be valid enum names for this event.
        case eEventType.E_UPDATE_SERVICE_MODE: return new eEventUpdateServiceMode(Parse<eServiceMode>(e.State), Parse<eServiceReadOnlyReason>(e.Reason));
        // The event carries no client id, so the id is read fresh by a native Info call through
        // owner; a null owner throws NullReferenceException.
        case eEventType.E_UPDATE_CLIENT_INFO: return new eEventUpdateClientInfo(owner.Info().ClientId);
        case eEventType.E_UPDATE_CLIENT_STATE: return new eEventUpdateClientState(Parse<eClientState>(e.State));
        case eEventType.E_UPDATE_RESOURCE_STATE_UPLOADING: return new eEventUpdateResourceStateUploading(AsResource(e.Resource));
        case eEventType.E_UPDATE_RESOURCE_STATE_DOWNLOADING: return new eEventUpdateResourceStateDownloading(AsResource(e.Resource));
        case eEventType.E_RESULT_REGISTER_START:
          return new eEventResultRegisterStart(Parse<eEnteringStartResult>(e.Result), e.IsUserAlreadyRegistered, e.PhoneMask,
            e.VersionRequired, e.VersionRecommended, e.NextTryDT, e.NextTryResendDT, Reason());
        case eEventType.E_RESULT_LOGIN_START: return new eEventResultLoginStart(Parse<eEnteringStartResult>(e.Result), e.VersionRequired, e.VersionRecommended, e.NextTryDT, Reason());
        case eEventType.E_RESULT_APPROVE_CODE: return new eEventResultApproveCode(Parse<eApproveCodeResult>(e.Result), Reason(), e.NextTryDT);
        case eEventType.E_RESULT_AUTH_SET: return new eEventResultAuthSet(Parse<eAuthSetResult>(e.Result));
        case eEventType.E_RESULT_AUTH_CHECK: return new eEventResultAuthCheck(Parse<eAuthCheckResult>(e.Result), Reason(), e.NextTryDT);
        case eEventType.E_RESULT_AUTH_CHANGE_START: return new eEventResultAuthChangeStart(e.RequestId, Parse<eAuthChangeStartResult>(e.Result), Reason(), e.NextTryDT);
        case eEventType.E_RESULT_AUTH_RESTORE_START: return new eEventResultAuthRestoreStart(Parse<eAuthRestoreStartResult>(e.Result), e.PhoneMask, Reason(), e.NextTryDT, e.DateTime);
        case eEventType.E_RESULT_USER_CHECK: return new eEventResultUserCheck(e.RequestId, Parse<eUserCheckResult>(e.Result));
        case eEventType.E_RESULT_USER_PHONE_NUMBER_SET: return new eEventResultUserPhoneNumberSet(e.RequestId, Parse<eUserPhoneNumberSetResult>(e.Result));
        case eEventType.E_RESULT_RESOURCE_UPLOAD_START: return new eEventResultResourceUploadStart(e.RequestId, Parse<eResourceUploadStartResult>(e.Result), new eLink(e.Link));
        case eEventType.E_RESULT_RESOURCE_UPLOAD_COMPLETE: return new eEventResultResourceUpload(e.RequestId, Parse<eResourceUploadResult>(e.Result), new eLink(e.Link));
        case eEventType.E_RESULT_RESOURCE_DOWNLOAD_START: return new eEventResultResourceDownloadStart(e.RequestId, Parse<eResourceDownloadStartResult>(e.Result));
        case eEventType.E_RESULT_RESOURCE_DOWNLOAD_COMPLETE:
          return new eEventResultResourceDownload(e.RequestId, e.Buffer, e.FilePath, Parse<eResourceDownloadResult>(e.Result), AsResource(e.Resource));
        case eEventType.E_RESULT_RESOURCE_INFOS_GET:
          // A null delivery info array stays null rather than becoming an empty collection.
          return new eEventResultResourceInfosGet(e.RequestId, new eLink(e.Link), Parse<eResourceInfosGetResult>(e.Result),
            e.DeliveryInfos == null ? null : new eDeliveryInfos(e.DeliveryInfos.Select(AsDeliveryInfo)));
        case eEventType.E_RESULT_RESOURCE_SET_READ: return new eEventResultResourceSetRead(e.RequestId, new eLink(e.Link), Parse<eResourceSetReadResult>(e.Result));
        case eEventType.E_RESULT_RESOURCE_RECALL: return new eEventResultResourceRecall(e.RequestId, new eLink(e.Link), Parse<eResourceRecallResult>(e.Result), e.DateTime);
        case eEventType.E_RESULT_RESOURCE_GET_STATE: return new eEventResultResourceGetState(e.RequestId, new eLink(e.Link), Parse<eResourceGetStateResult>(e.Result), AsResource(e.Resource));
        case eEventType.E_NTF_RESOURCE_DESTROY: return new eEventNtfResourceDestroy(AsResource(e.Resource));
        // Only the first delivery info is used; a null or empty DeliveryInfos array throws.
        case eEventType.E_NTF_RESOURCE_DELIVERY_UPDATE: return new eEventNtfResourceDeliveryUpdate(new eLink(e.Link), AsDeliveryInfo(e.DeliveryInfos[0]));
        case eEventType.E_NTF_AUTH_WILL_EXPIRE: return new eEventNtfAuthWillExpire(e.DateTime);
        case eEventType.E_NTF_RESOURCE_RECALLED: return new eEventNtfResourceRecalled(new eLink(e.Link), e.DateTime);
        case eEventType.E_RESULT_OBTAIN_SERVICE_IDS_COMPLETE:
          // ServiceIds must be non-null; each entry is converted through AsServiceIdResult.
          return new eEventResultServiceIds(e.RequestId, Parse<eServiceIdAckResult>(e.Result), new eServiceIdResolveResults(e.ServiceIds.Select(AsServiceIdResult)));
        default: return null;
      }
    }

    /// <summary>
    /// Both the upload and download state names are parsed, and a null r throws. Restrictions are
    /// wrapped in a new eRestrictions.
    /// </summary>
    private static eResource AsResource(iResource r) {
      return new eResource(r.Id, new eLink(r.Link), Parse<eResourceStateUpload>(r.UploadState), Parse<eResourceStateDownload>(r.DownloadState),
        r.ProcessedRate, r.IsRead, r.IsRecalled, r.RecalledDT, r.RecallDelayedDT, new eRestrictions(r.Restrictions));
    }

    /// <summary>
    /// The constructor takes no app type, so it is set afterwards through the setter. The object is
    /// returned typed as the base eDeliveryInfo.
    /// </summary>
    private static eDeliveryInfo AsDeliveryInfo(iDeliveryInfo d) {
      var info = new eDeliveryInfoWithSetters(d.Addressee, d.DeviceInfo, d.Location, d.DateTime, Parse<eResourceDeliveryStatus>(d.Status));
      info.AppType(Parse<eAppType>(d.AppType));
      return info;
    }

    /// <summary>
    /// Services and each of their Domains must be non-null. The services sequence is a lazy Select,
    /// so its Parse calls run only when the sequence is enumerated.
    /// </summary>
    private static eServiceIdResolveResult AsServiceIdResult(iServiceIdResult r) {
      var services = r.Services.Select(s => new eUserService(s.ServiceId, Parse<eUserType>(s.UserType),
        s.Domains.Select(d => new eUserServiceDomain(d.Domain, d.Description, d.IsPrefered)).ToList()));
      return new eServiceIdResolveResult(r.Email, r.ServiceId, Parse<eServiceIdResult>(r.Result), new eUserServices(services));
    }
  }
}
