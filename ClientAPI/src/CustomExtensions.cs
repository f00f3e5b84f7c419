/*
 * Converts between the e-prefixed wrapper types and the managed ClientAPI types, and renders
 * wrapper client events as one-line text for logging. Restrictions map both ways between
 * RestrictionsEnum flags and a mask whose bits are 1 for copy, 2 for forward and 4 for reply.
 * DateTime values become milliseconds since 1970 UTC, and indexed wrapper collections are copied
 * into new lists. AsString(eClientEvent) reads the event type, casts to the matching event class
 * and hands off to a private overload that builds text shaped like TYPE(field:value, ...). Those
 * overloads share GetDateTimeMsg, ProcessRateStr and AsString(eLink) for the parts they have in
 * common.
 */
using ClientTypes;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using xClientAPI;
using xClientWrap;

using static ClientTypes.TypesExt;

namespace ClientAPI
{
    /// <summary>
    /// Internal and static, so these extensions are reachable only inside this assembly, even the
    /// members marked public.
    /// </summary>
    internal static class CustomExtensions
    {
        /// <summary>
        /// Gives a readable name for a restriction set, either a single keyword or the allowed
        /// rights joined by '|'.
        /// </summary>
        internal static string AsString(this RestrictionsEnum restrictions)
        {
            // The three named values are matched exactly before any flag test, so they print as
            // one word and never as a joined list of rights.
            switch (restrictions)
            {
                case RestrictionsEnum.Undeined: return "UNDEFINED";
                case RestrictionsEnum.FullAccess: return "FULL_ACCESS";
                case RestrictionsEnum.NoAccess: return "NO_ACCESS";
            }
            // Each right that passes adds its name plus a trailing bar. For example, copy and
            // reply give "COPY|REPLY|", which the TrimEnd below turns into "COPY|REPLY".
            string result = string.Empty;
            if (restrictions.CanCopy()) result += "COPY|";
            if (restrictions.CanForward()) result += "FORWARD|";
            if (restrictions.CanReply()) result += "REPLY|";
            // If no flag test passes, the string stays empty and an empty string is returned.
            return result.TrimEnd('|');
        }

        /// <summary>
        /// Converts native restrictions to the managed flag set by testing each right on its own.
        /// Starting from NoAccess means a value with no rights maps back to NoAccess.
        /// </summary>
        internal static RestrictionsEnum GetRestrictions(this eRestrictions restrictions)
        {
            RestrictionsEnum result = RestrictionsEnum.NoAccess;
            if (restrictions.CanCopy()) result |= RestrictionsEnum.CanCopy;
            if (restrictions.CanForward()) result |= RestrictionsEnum.CanForward;
            if (restrictions.CanReply()) result |= RestrictionsEnum.CanReply;
            return result;
        }

        internal static eRestrictions AsRestrictions(this RestrictionsEnum restrictions)
        {
            // Starts from mask 0, so NoAccess leaves the mask at 0.
            var result = new eRestrictions(0);
            // FullAccess is written as 7 (1|2|4) in one step, so it does not depend on how the
            // individual flag tests treat it.
            if (restrictions.CanAll()) result.Restrictions = 7;
            else if (!restrictions.CanNothing())
            {
                // Bits 1, 2 and 4 match the 7 written for FullAccess. For example, copy plus reply
                // gives 1|4 = 5.
                if (restrictions.CanCopy()) result.Restrictions |= 1;
                if (restrictions.CanForward()) result.Restrictions |= 2;
                if (restrictions.CanReply()) result.Restrictions |= 4;
            }
            return result;
        }

        /// <summary>
        /// Builds a date fragment that starts with ", ", so callers can append it right after their
        /// last field. A zero value prints as the literal 0 and is not converted. For example,
        /// ("NextTry", 0) gives ", NextTry:0".
        /// </summary>
        private static string GetDateTimeMsg(string descr, ulong dateValue)
        {
            string dateValueStr = dateValue == 0 ? "0" : $"#{dateValue.AsDateTime()}#";
            return $", {descr}:{dateValueStr}";
        }

        /// <summary>
        /// A date as the core takes it, the inverse of TypesExt.AsDateTime: milliseconds since
        /// 1970-01-01 UTC.
        /// </summary>
        internal static ulong AsNativeDateTime(this DateTime dateTime)
        {
            // ToUniversalTime shifts Local and Unspecified values to UTC and leaves Utc values as
            // they are. The cast to ulong drops fractions, so 1970-01-01 00:00:01.0009 UTC gives
            // 1000.
            return (ulong)(dateTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>
        /// Copies the three size limits into the private ClientSettings struct. It comes back boxed
        /// behind IClientSettings, so each call yields a separate object.
        /// </summary>
        public static IClientSettings AsClientSettings(this eClientSettings clientSettings)
        {
            return new ClientSettings()
            {
                LimitResource = (int)clientSettings.SizeLimitResource,
                PasswordMin = (int)clientSettings.SizePasswordMin,
                PasswordMax = (int)clientSettings.SizePasswordMax
            };
        }

        /// <summary>
        /// Copies domain, description and preference into new UserServiceDomain objects in input
        /// order.
        /// </summary>
        public static IEnumerable<UserServiceDomain> AsEnumerable(this IEnumerable<eUserServiceDomain> userServiceDomains)
        {
            var result = new List<UserServiceDomain>();
            // A null or empty input skips the loop, so the caller gets an empty list and never
            // null.
            if (userServiceDomains != null && userServiceDomains.Any())
            {
                foreach (var userServiceDomain in userServiceDomains)
                {
                    result.Add(new UserServiceDomain()
                    {
                        Domain = userServiceDomain.Domain,
                        Description = userServiceDomain.Description,
                        IsPrefered = userServiceDomain.IsPrefered
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the wrapper collection by index from 0 to Count()-1 and wraps each entry in
        /// UserServiceImpl. The result is a fully built list, not a lazy sequence.
        /// </summary>
        public static IEnumerable<IUserService> AsEnumerable(this eUserServices userServices)
        {
            var result = new List<IUserService>();
            for (uint idx = 0; idx < userServices.Count(); ++idx)
            {
                result.Add(new UserServiceImpl(userServices.Get(idx)));
            }
            return result;
        }

        /// <summary>
        /// Uses the same index walk as the user-services overload, wrapping each resolve result in
        /// ServiceIdImpl.
        /// </summary>
        public static IEnumerable<IService> AsEnumerable(this eServiceIdResolveResults services)
        {
            var result = new List<IService>();
            for (uint idx = 0; idx < services.Count(); ++idx)
            {
                result.Add(new ServiceIdImpl(services.Get(idx)));
            }
            return result;
        }

        /// <summary>
        /// Dispatches on Type() to the private formatter for that event's class. Event types with
        /// no case here return only the type name.
        /// </summary>
        public static string AsString(this eClientEvent clientEvent)
        {
            eEventType type = clientEvent.Type();
            string value = $"{type}";
            // Each case relies on Type() to choose the cast, so a new event type needs both a case
            // and a formatter overload. Otherwise it falls through to the bare name.
            switch (type)
            {
                case eEventType.E_REQUEST_START_RESULT_REGISTER_START:
                case eEventType.E_REQUEST_START_RESULT_LOGIN:
                case eEventType.E_REQUEST_START_RESULT_LOGOUT:
                case eEventType.E_REQUEST_START_RESULT_APPROVE_CODE:
                case eEventType.E_REQUEST_START_RESULT_AUTH_SET:
                case eEventType.E_REQUEST_START_RESULT_AUTH_CHECK:
                case eEventType.E_REQUEST_START_RESULT_AUTH_CHECK_BY_HASH:
                case eEventType.E_REQUEST_START_RESULT_AUTH_CHANGE_START:
                case eEventType.E_REQUEST_START_RESULT_AUTH_RESTORE_START:
                case eEventType.E_REQUEST_START_RESULT_USER_CHECK:
                case eEventType.E_REQUEST_START_RESULT_USER_PHONE_SET:
                case eEventType.E_REQUEST_START_RESULT_RESOURCE_UPLOAD_START:
                case eEventType.E_REQUEST_START_RESULT_RESOURCE_DOWNLOAD_START:
                case eEventType.E_REQUEST_START_RESULT_RESOURCE_SET_READ:
                case eEventType.E_REQUEST_START_RESULT_RESOURCE_INFOS_GET:
                case eEventType.E_REQUEST_START_RESULT_RESOURCE_RECALL:
                case eEventType.E_REQUEST_START_RESULT_RESOURCE_GET_STATE:
                case eEventType.E_REQUEST_START_RESULT_RESOURCE_DELETE_CACHE:
                case eEventType.E_REQUEST_START_RESULT_OBTAIN_SERVICE_IDS:
                    // All the request-start types share one class and one formatter, which reports
                    // the request id and whether it started.
                    return ((eEventRequestStartResult)clientEvent).AsString();
                case eEventType.E_UPDATE_SERVICE_MODE:
                    return ((eEventUpdateServiceMode)clientEvent).AsString();
                case eEventType.E_UPDATE_CLIENT_INFO:
                    return ((eEventUpdateClientInfo)clientEvent).AsString();
                case eEventType.E_UPDATE_CLIENT_STATE:
                    return ((eEventUpdateClientState)clientEvent).AsString();
                case eEventType.E_UPDATE_RESOURCE_STATE_UPLOADING:
                    return ((eEventUpdateResourceStateUploading)clientEvent).AsString();
                case eEventType.E_UPDATE_RESOURCE_STATE_DOWNLOADING:
                    return ((eEventUpdateResourceStateDownloading)clientEvent).AsString();
                case eEventType.E_RESULT_REGISTER_START:
                    return ((eEventResultRegisterStart)clientEvent).AsString();
                case eEventType.E_RESULT_LOGIN_START:
                    return ((eEventResultLoginStart)clientEvent).AsString();
                case eEventType.E_RESULT_APPROVE_CODE:
                    return ((eEventResultApproveCode)clientEvent).AsString();
                case eEventType.E_RESULT_AUTH_SET:
                    return ((eEventResultAuthSet)clientEvent).AsString();
                case eEventType.E_RESULT_AUTH_CHECK:
                    return ((eEventResultAuthCheck)clientEvent).AsString();
                case eEventType.E_RESULT_AUTH_CHANGE_START:
                    return ((eEventResultAuthChangeStart)clientEvent).AsString();
                case eEventType.E_RESULT_AUTH_RESTORE_START:
                    return ((eEventResultAuthRestoreStart)clientEvent).AsString();
                case eEventType.E_RESULT_USER_CHECK:
                    return ((eEventResultUserCheck)clientEvent).AsString();
                case eEventType.E_RESULT_USER_PHONE_NUMBER_SET:
                    return ((eEventResultUserPhoneNumberSet)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_UPLOAD_START:
                    return ((eEventResultResourceUploadStart)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_UPLOAD_COMPLETE:
                    return ((eEventResultResourceUpload)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_DOWNLOAD_START:
                    return ((eEventResultResourceDownloadStart)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_DOWNLOAD_COMPLETE:
                    return ((eEventResultResourceDownload)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_INFOS_GET:
                    return ((eEventResultResourceInfosGet)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_SET_READ:
                    return ((eEventResultResourceSetRead)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_RECALL:
                    return ((eEventResultResourceRecall)clientEvent).AsString();
                case eEventType.E_RESULT_RESOURCE_GET_STATE:
                    return ((eEventResultResourceGetState)clientEvent).AsString();
                case eEventType.E_NTF_RESOURCE_DESTROY:
                    return ((eEventNtfResourceDestroy)clientEvent).AsString();
                case eEventType.E_NTF_RESOURCE_DELIVERY_UPDATE:
                    return ((eEventNtfResourceDeliveryUpdate)clientEvent).AsString();
                case eEventType.E_NTF_AUTH_WILL_EXPIRE:
                    return ((eEventNtfAuthWillExpire)clientEvent).AsString();
                case eEventType.E_NTF_RESOURCE_RECALLED:
                    return ((eEventNtfResourceRecalled)clientEvent).AsString();
                case eEventType.E_RESULT_OBTAIN_SERVICE_IDS_COMPLETE:
                    return ((eEventResultServiceIds)clientEvent).AsString();
                default: break;
            }
            // value holds the type name only, so unhandled events still produce something to log.
            return value;
        }

        private static string AsString(this eEventRequestStartResult clientEvent)
        {
            int requestId = clientEvent.RequestId();
            return $"{clientEvent.Type()}(request:{requestId}, IsStarted:{clientEvent.IsStarted()})";
        }
        
        private static string AsString(this eEventUpdateServiceMode clientEvent)
        {
            return $"{clientEvent.Type()}(Mode:{clientEvent.Mode()}, ReadOnlyReason:{clientEvent.ReadOnlyReason()})";
        }

        private static string AsString(this eEventUpdateClientInfo clientEvent)
        {
            return $"{clientEvent.Type()}(Id:{clientEvent.ClientId()})";
        }

        private static string AsString(this eEventUpdateClientState clientEvent)
        {
            return $"{clientEvent.Type()}(State:{clientEvent.State()})";
        }

        /// <summary>
        /// Reports the resource id, its link and the upload state. The percentage is added only
        /// during processing.
        /// </summary>
        private static string AsString(this eEventUpdateResourceStateUploading clientEvent)
        {
            eResource resource = clientEvent.Resource();
            ulong resourceId = resource.ResourceId;
            eLink link = resource.Link;
            eResourceStateUpload uploadState = resource.UploadState;
            // Outside PROCESSING, progress stays null, and a null in string interpolation adds
            // nothing. During processing it adds text such as ", Rate:45.00%".
            string progress = uploadState != eResourceStateUpload.PROCESSING ? null : resource.ProcessRateStr();
            return $"{clientEvent.Type()}(resource:{resourceId}, {AsString(link)}, UploadState:{uploadState}{progress})";
        }

        private static string AsString(this eEventUpdateResourceStateDownloading clientEvent)
        {
            eResource resource = clientEvent.Resource();
            ulong resourceId = resource.ResourceId;
            eLink link = resource.Link;
            eResourceStateDownload downloadState = resource.DownloadState;
            string progress = downloadState != eResourceStateDownload.PROCESSING ? null : resource.ProcessRateStr();
            return $"{clientEvent.Type()}(resource:{resourceId}, {AsString(link)}, DownloadState:{downloadState}{progress})";
        }

        /// <summary>
        /// Prints the entering result, registration flag, phone mask and version hints, plus the
        /// next-try date only when one is set.
        /// </summary>
        private static string AsString(this eEventResultRegisterStart clientEvent)
        {
            eEnteringStartResult result = clientEvent.Result;
            bool isUserAlreadyRegistered = clientEvent.IsUserAlreadyRegistered;
            // A zero date is left out entirely here. By contrast, the approve-code and auth
            // formatters below always call GetDateTimeMsg, so a zero there shows as ":0".
            string nextTryMsg = clientEvent.NextTryAntiBruteForceDT == 0 ? "" : GetDateTimeMsg("NextTryAvailable", clientEvent.NextTryAntiBruteForceDT);
            string phoneMask = clientEvent.PhoneNumberMask;
            return $"{clientEvent.Type()}({result}, isRegistered:{isUserAlreadyRegistered}, phoneMask:{phoneMask}, requiredVer:{clientEvent.VersionRequired}, recommendedVer:{clientEvent.VersionRecommended}{nextTryMsg})";
        }

        private static string AsString(this eEventResultLoginStart clientEvent)
        {
            eEnteringStartResult result = clientEvent.Result;
            string nextTryMsg = clientEvent.NextTryDT == 0 ? "" : GetDateTimeMsg("NextTryAvailable", clientEvent.NextTryDT);
            return $"{clientEvent.Type()}(Result:{result}, requiredVer:{clientEvent.VersionRequired}, recommendedVer:{clientEvent.VersionRecommended}{nextTryMsg})";
        }

        private static string AsString(this eEventResultApproveCode clientEvent)
        {
            string nextTryMsg = GetDateTimeMsg("NextTryAvailable", clientEvent.NextTryAvailableDateTime());
            return $"{clientEvent.Type()}(Result:{clientEvent.Result()}, BruteForce:{clientEvent.AntiBruteForceFailReason()}{nextTryMsg})";
        }

        private static string AsString(this eEventResultAuthSet clientEvent)
        {
            return $"{clientEvent.Type()}(Result:{clientEvent.Result()})";
        }

        private static string AsString(this eEventResultAuthCheck clientEvent)
        {
            string nextTryMsg = GetDateTimeMsg("NextTryAvailable", clientEvent.NextTryAvailableDateTime());
            return $"{clientEvent.Type()}(Result:{clientEvent.Result()}, BruteForce:{clientEvent.AntiBruteForceFailReason()}{nextTryMsg})";
        }

        private static string AsString(this eEventResultAuthChangeStart clientEvent)
        {
            int requestId = clientEvent.RequestId();
            eAuthChangeStartResult result = clientEvent.Result();
            eAntiBruteForceFailReason bruteForceRest = clientEvent.AntiBruteForceFailReason();
            string nextTryMsg = GetDateTimeMsg("NextTryAvailable", clientEvent.NextTryAvailableDateTime());
            return $"{clientEvent.Type()}(request:{requestId}, Result:{result}, BruteForce:{bruteForceRest}{nextTryMsg})";
        }

        /// <summary>
        /// Both date fragments are always appended, and each one prints 0 when its value is zero.
        /// </summary>
        private static string AsString(this eEventResultAuthRestoreStart clientEvent)
        {
            eAuthRestoreStartResult result = clientEvent.Result();
            string phoneMask = clientEvent.PhoneNumberMask();
            eAntiBruteForceFailReason bruteForceRest = clientEvent.AntiBruteForceFailReason();
            string nextTryMsg = GetDateTimeMsg("NextTry", clientEvent.NextTryAvailableDateTime());
            string adminRequestMsg = GetDateTimeMsg("AdminPermissionRequest", clientEvent.AdminPermissionRequestDateTime());

            return $"{clientEvent.Type()}(Result:{result}, PhoneMask:{phoneMask}, BruteForce:{bruteForceRest}{nextTryMsg}{adminRequestMsg})";
        }

        private static string AsString(this eEventResultUserCheck clientEvent)
        {
            int requestId = clientEvent.RequestId();
            return $"{clientEvent.Type()}(request:{requestId}, Result:{clientEvent.Result()})";
        }

        private static string AsString(this eEventResultUserPhoneNumberSet clientEvent)
        {
            int requestId = clientEvent.RequestId();
            return $"{clientEvent.Type()}(request:{requestId}, Result:{clientEvent.Result()})";
        }

        private static string AsString(this eEventResultResourceUploadStart clientEvent)
        {
            int requestId = clientEvent.RequestId();
            eLink link = clientEvent.Link();
            return $"{clientEvent.Type()}(request:{requestId}, Result:{clientEvent.Result()}, {AsString(link)})";
        }

        private static string AsString(this eEventResultResourceUpload clientEvent)
        {
            int requestId = clientEvent.RequestId();
            eLink link = clientEvent.Link();
            return $"{clientEvent.Type()}(request:{requestId}, {AsString(link)})";
        }

        private static string AsString(this eEventResultResourceDownloadStart clientEvent)
        {
            int requestId = clientEvent.RequestId();
            return $"{clientEvent.Type()}(request:{requestId}, Result:{clientEvent.Result()})";
        }

        /// <summary>
        /// Builds a summary of a finished download in which most fields show only when they carry
        /// information.
        /// </summary>
        private static string AsString(this eEventResultResourceDownload clientEvent)
        {
            var dv = clientEvent.Resource();
            var resourceId = dv.ResourceId;
            var resourceLink = dv.Link;
            var downloadState = dv.DownloadState;

            var buffer = clientEvent.Buffer();
            var filePath = clientEvent.FilePath();

            var restrictions = dv.Restrictions.Restrictions;
            var isReadState = dv.IsRead;
            var isRecalledState = dv.IsRecalled;
            var recalledDateTime = dv.RecalledDT;
            var recallDelayedDateTime = dv.RecallDelayedDateTime;

            // The content size appears only when a buffer came back, and the file path only when
            // one is set. A result can therefore show either one, both or neither.
            var downloadStateContent = buffer != null ? $", content[{buffer.LongLength}]" : "";
            var downloadStateFile = string.IsNullOrEmpty(filePath) ? "" : $", file[{filePath}]";

            // IsRead is written only when true. The recall date appears only when IsRecalled is
            // set, and the delayed-recall date only when it is above zero. Restrictions is printed
            // as its raw value, not through AsString(RestrictionsEnum).
            var msg =
                $"{clientEvent.Type()}(Resource_{resourceId}, {AsString(resourceLink)}, DownloadState:{downloadState}" +
                $"{downloadStateContent}{downloadStateFile}{(isReadState ? ", IsRead" : "")}, Restrictions:{restrictions}" +
                (isRecalledState ? $", RecalledDate:#{recalledDateTime.AsDateTime()}#" : "") +
                (recallDelayedDateTime > 0 ? $", RecallDelayed:#{recallDelayedDateTime.AsDateTime()}#" : "") + 
                $")";
            return msg;
        }

        private static string AsString(this eEventResultResourceInfosGet clientEvent)
        {
            eLink link = clientEvent.Link();
            eDeliveryInfos infos = clientEvent.ResourceDeliveryInfos();
            // When the infos are null, the null-conditional chain yields null and "Infos:" is
            // followed by nothing. Otherwise the text is whatever DeliveryInfos.ToString produces
            // for the converted list.
            return $"{clientEvent.Type()}({link.AsString()}, Result:{clientEvent.Result()}, Infos:{(infos == null ? null : GetInfos(infos))?.ToString()})";
        }

        private static string AsString(this eEventResultResourceSetRead clientEvent)
        {
            var link = clientEvent.Link();
            return $"{clientEvent.Type()}({link.AsString()}, Result:{clientEvent.Result()})";
        }

        private static string AsString(this eEventResultResourceRecall clientEvent)
        {
            var link = clientEvent.Link();
            // Prints the raw Link value, not the braced form that AsString(eLink) gives.
            return $"{clientEvent.Type()}({link.Link}, Result:{clientEvent.Result()})";
        }

        /// <summary>
        /// Keeps the line short by leaving out anything in its default state. The result shows only
        /// when it is not a success, each state only when not NONE, and the rate when either state
        /// is PROCESSING.
        /// </summary>
        private static string AsString(this eEventResultResourceGetState clientEvent)
        {
            var requestId = clientEvent.RequestId();
            var link = clientEvent.Link();
            var result = clientEvent.Result();
            var resultMsg = result.IsSuccess() ? null : $", Result:{result}";
            var resource = clientEvent.Resource();
            var downloadState = resource.DownloadState;
            var downloadStateMsg = downloadState == eResourceStateDownload.NONE ? null : $", DownloadState:{downloadState}";
            var uploadState = resource.UploadState;
            var uploadStateMsg = uploadState == eResourceStateUpload.NONE ? null : $", UploadState:{uploadState}";
            // For example, a successful request 7 downloading at rate 0.25 with no upload gives
            // "TYPE(requestId:7, {link}, DownloadState:PROCESSING, Rate:25.00%)", plus IsREAD or
            // IsRECALLED when those flags are set.
            var processing = (downloadState != eResourceStateDownload.PROCESSING && uploadState != eResourceStateUpload.PROCESSING) ? null : resource.ProcessRateStr();
            var isReadMsg = resource.IsRead ? ", IsREAD" : null;
            var isRecalledMsg = resource.IsRecalled ? ", IsRECALLED" : null;
            return $"{clientEvent.Type()}(requestId:{requestId}, {AsString(link)}{resultMsg}{downloadStateMsg}{uploadStateMsg}{processing}{isReadMsg}{isRecalledMsg})";
        }

        private static string AsString(this eEventNtfResourceDestroy clientEvent)
        {
            var resource = clientEvent.Resource();
            var resourceId = resource.ResourceId;
            var resourceLink = resource.Link;
            return $"{clientEvent.Type()}(Resource_{resourceId}, {AsString(resourceLink)})";
        }

        private static string AsString(this eEventNtfResourceDeliveryUpdate clientEvent)
        {
            eLink link = clientEvent.Link();
            var info = clientEvent.DeliveryInfo().GetInfo();
            // The single delivery info is converted with GetInfo and printed through
            // DeliveryInfo's own string form.
            return $"{clientEvent.Type()}({link.AsString()}, DeliveryInfo:{info})";
        }

        private static string AsString(this eEventNtfAuthWillExpire clientEvent)
        {
            var dateTimeMsg = GetDateTimeMsg("Expiration", clientEvent.ExpirationDateTime());
            // Because GetDateTimeMsg begins with ", ", a zero expiration prints as "TYPE(,
            // Expiration:0)".
            return $"{clientEvent.Type()}({dateTimeMsg})";
        }

        private static string AsString(this eEventNtfResourceRecalled clientEvent)
        {
            var link = clientEvent.Link();
            var recalledDateMsg = GetDateTimeMsg("Recalled", clientEvent.RecalledDT());
            return $"{clientEvent.Type()}({link.AsString()}, {recalledDateMsg})";
        }

        private static string AsString(this eEventResultServiceIds clientEvent)
        {
            int requestId = clientEvent.RequestId();
            eServiceIdAckResult result = clientEvent.Result();
            var servicesNum = clientEvent.UserServicesResults().Count();
            // Only the number of service results is printed, not their contents.
            return $"{clientEvent.Type()}(id:{requestId}, Result:{result}, services:[{servicesNum}])";
        }

        /// <summary>
        /// Turns a rate of 0 to 1 into a percentage fragment with a leading ", " so it can be
        /// appended directly.
        /// </summary>
        private static string ProcessRateStr(this eResource resource)
        {
            float processRate = resource.ProcessedRate;
            // The "00.00" format keeps at least two integer digits. For example, 0.05 gives
            // "05.00%", 0.5 gives "50.00%" and 1 gives "100.00%".
            return $", Rate:{processRate * 100f:00.00}%";
        }

        /// <summary>
        /// Copies each entry, by index, into a managed DeliveryInfo and wraps them in order in a
        /// DeliveryInfos.
        /// </summary>
        public static DeliveryInfos GetInfos(this eDeliveryInfos deliveryInfos)
        {
            var infos = new List<DeliveryInfo>();
            for (uint idx = 0; idx < deliveryInfos.Count(); ++idx)
            {
                eDeliveryInfo info = deliveryInfos.Get(idx);
                infos.Add(info.GetInfo());
            }
            return new DeliveryInfos(infos);
        }

        /// <summary>
        /// Status and app type go through ConvertEnumTo, and the date goes through AsDateTime.
        /// Addressee, status and date are passed to the constructor, while device, app type and
        /// location are set afterwards.
        /// </summary>
        public static DeliveryInfo GetInfo(this eDeliveryInfo info)
        {
            DeliveryStatusEnum status = info.Status.ConvertEnumTo<eResourceDeliveryStatus, DeliveryStatusEnum>();
            DateTime dateTime = info.DateTime.AsDateTime();
            AppTypeEnum appType = info.AppTypeClient.ConvertEnumTo<eAppTypeClient, AppTypeEnum>();
            return new DeliveryInfo(info.Addressee, status, dateTime)
            {
                Device = info.DeviceInfo,
                AppType = appType,
                Location = info.Location
            };
        }

        /// <summary>
        /// Has three outcomes: "[NULL]" for a null link, "INVALID_LINK" when IsValid is false, and
        /// otherwise the Link value in braces.
        /// </summary>
        internal static string AsString(this eLink link)
        {
            if (link == null)
            {
                return "[NULL]";
            }
            if (!link.IsValid)
                return "INVALID_LINK";
            // The doubled braces in the interpolated string are literal braces, so a Link value of
            // L prints as "{L}".
            return $"{{{link.Link}}}";
        }

        /// <summary>
        /// Two links are equal when both are null, or when neither is and their Link values compare
        /// equal with ==. A single null link never equals a non-null one.
        /// </summary>
        internal static bool IsEqualLink(this eLink link1, eLink link2)
        {
            if (link1 != null && link2 != null)
            {
                return link1.Link == link2.Link;
            }
            return link1 == null && link2 == null;
        }

        /// <summary>
        /// Private, so callers see these values only through IClientSettings, as returned by
        /// AsClientSettings.
        /// </summary>
        private struct ClientSettings : IClientSettings
        {
            public int LimitResource { get; set; }
            public int PasswordMin { get; set; }
            public int PasswordMax { get; set; }
        }

        /// <summary>
        /// Upload takes precedence over download when both states are set. The initial rseNew
        /// value is always overwritten, so this method never returns rseNew. A resource at rest is
        /// actual here once it is fully processed (sent or downloaded), else stored on the service.
        /// </summary>
        private static ResourceStatusEnum GetStatus(this eResource resource)
        {
            ResourceStatusEnum result = ResourceStatusEnum.rseNew;
            // For example, an upload state other than NONE gives rseUploading even when a download
            // state is also set. With both states NONE, a rate of 1 gives rseActual and a rate of
            // 0.4 gives rseStored.
            if (resource.UploadState != eResourceStateUpload.NONE)
                result = ResourceStatusEnum.rseUploading;
            else if (resource.DownloadState != eResourceStateDownload.NONE)
                result = ResourceStatusEnum.rseDownloading;
            else
                result = resource.ProcessedRate >= 1 ? ResourceStatusEnum.rseActual : ResourceStatusEnum.rseStored;
            return result;
        }

        /// <summary>
        /// Builds the managed status summary of a resource. ProcessedRate is read once and used for
        /// the rate field and for the download-state conversion.
        /// </summary>
        public static ResourceStatusInfo AsResourceInfo(this eResource resource)
        {
            var processRate = resource.ProcessedRate;
            // RecalledDate stays null unless IsRecalled is set. RecallDelayedDate is converted
            // whatever its value, including zero.
            return new ResourceStatusInfo()
            {
                Status = resource.GetStatus(),
                DownloadState = resource.DownloadState.ConvertEnumTo<eResourceStateDownload, float, DownloadStateEnum>(processRate),
                ProcessedRate = processRate,
                IsRead = resource.IsRead,
                RecalledDate = resource.IsRecalled ? (DateTime?)resource.RecalledDT.AsDateTime() : null,
                RecallDelayedDate = resource.RecallDelayedDateTime.AsDateTime()
            };
        }
    }
}
