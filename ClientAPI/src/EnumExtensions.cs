/*
 * Translates the native client enums into the public API enums and classifies native results. A
 * fixed set of static EnumConverter fields holds one mapping per enum pair. Most are plain value
 * tables, while the client and download state converters pick the public value by a predicate that
 * also reads an extra condition. ConvertEnumTo walks converterDelegates in order, tries each
 * converter through TryConvert by its exact generic type, and returns the first result or throws
 * when no converter fits the pair. IsFail, IsSuccess and AsResultCode judge native results by
 * sign, by the value at zero and by member name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using system = System;
using xClientAPI;
using ClientTypes;
using ClientEvent = xClientAPI;
using GetUserServicesResultEnum = ClientTypes.GetUserServicesResultEnum;
using ServiceIdResultEnum = ClientTypes.ServiceIdResultEnum;

namespace ClientAPI {
    /// <summary>
    /// A converter is found only by its closed generic type, so if two fields had the same source
    /// and target types, ConvertEnumTo could never reach the later one.
    /// </summary>
    public static class EnumExtensions {
        /// <summary>
        /// Maps the native manager states onto the public ones, which have the same names.
        /// </summary>
        private static EnumConverter<eClientManagerState, ManagerStateEnum> managerStateConverter = new EnumConverter<eClientManagerState, ManagerStateEnum>(
            new Dictionary<eClientManagerState, ManagerStateEnum> {
                { eClientManagerState.INITIALIZING_START, ManagerStateEnum.INITIALIZING_START },
                { eClientManagerState.INITIALIZING_START_DB_CHECK, ManagerStateEnum.INITIALIZING_START_DB_CHECK },
                { eClientManagerState.INITIALIZING_WAIT_DB_CHECK, ManagerStateEnum.INITIALIZING_WAIT_DB_CHECK },
                { eClientManagerState.INITIALIZING_START_INIT_CONTROLS, ManagerStateEnum.INITIALIZING_START_INIT_CONTROLS },
                { eClientManagerState.INITIALIZING_WAIT_INIT_CONTROLS, ManagerStateEnum.INITIALIZING_WAIT_INIT_CONTROLS },
                { eClientManagerState.INITIALIZED, ManagerStateEnum.INITIALIZED },
                { eClientManagerState.INIT_FAILED, ManagerStateEnum.INIT_FAILED },
                { eClientManagerState.CLOSING, ManagerStateEnum.CLOSING },
                { eClientManagerState.CLOSED, ManagerStateEnum.CLOSED },
            });
        /// <summary>
        /// An invalid e-mail address is reported as NoThisUser.
        /// </summary>
        private static EnumConverter<eUserServicesGetResult, GetUserServicesResultEnum> userGetServicesConverter =
            new EnumConverter<eUserServicesGetResult, GetUserServicesResultEnum>(
            new Dictionary<eUserServicesGetResult, GetUserServicesResultEnum> {
                { eUserServicesGetResult.SUCCESS, GetUserServicesResultEnum.Success },
                { eUserServicesGetResult.EMAIL_NOT_VALID, GetUserServicesResultEnum.NoThisUser},
                });

        /// <summary>
        /// Only success and a missing service have a public counterpart in this table; any other
        /// native value is left to how EnumConverter treats keys it lacks.
        /// </summary>
        private static EnumConverter<eServiceIdAckResult, ServiceIdResultEnum> serviceIdResultConverter = new EnumConverter<eServiceIdAckResult, ServiceIdResultEnum>(
            new Dictionary<eServiceIdAckResult, ServiceIdResultEnum> {
                { eServiceIdAckResult.SUCCESS, ServiceIdResultEnum.Success },
                { eServiceIdAckResult.FAIL_BY_SERVICE_NOT_FOUND, ServiceIdResultEnum.ServiceNotFound },
            });


        /// <summary>
        /// An internal user the service does not know is reported as an invalid e-mail address.
        /// </summary>
        private static EnumConverter<eUserCheckResult, UserCheckResultEnum> userCheckResultConverter = new EnumConverter<eUserCheckResult, UserCheckResultEnum>(
            new Dictionary<eUserCheckResult, UserCheckResultEnum> {
                { eUserCheckResult.FAIL_BY_UNKNOWN_INTERNAL_USER, UserCheckResultEnum.EmailInvalid },
                { eUserCheckResult.FAIL_BY_SERVICE_TEMPORARY_INVALID, UserCheckResultEnum.ServiceInvalid },
                { eUserCheckResult.FAIL_BY_SERVICE_EMAIL_INVALID, UserCheckResultEnum.EmailInvalid },
                { eUserCheckResult.FAIL_BY_SERVICE_PHONE_NUMBER_REQUIRED, UserCheckResultEnum.PhoneRequired },
                { eUserCheckResult.VALID_INTERNAL, UserCheckResultEnum.SuccessInternal },
                { eUserCheckResult.VALID_EXTERNAL, UserCheckResultEnum.SuccessExternal },
            });


        /// <summary>
        /// Two native failures get public codes of their own here: a fixed-line number and an
        /// internal user login. A rejected login is reported as an invalid e-mail address, as in
        /// the user check table above.
        /// </summary>
        private static EnumConverter<eUserPhoneNumberSetResult, UserSetResultEnum> userSetResultConverter = new EnumConverter<eUserPhoneNumberSetResult, UserSetResultEnum>(
            new Dictionary<eUserPhoneNumberSetResult, UserSetResultEnum> {
                { eUserPhoneNumberSetResult.FAIL_BY_SERVICE_PHONE_NUMBER_FIXED_LINE, UserSetResultEnum.PhoneFixedLine },
                { eUserPhoneNumberSetResult.FAIL_BY_SERVICE_INTERNAL_USER_LOGIN, UserSetResultEnum.FailSetInternalUser },
                { eUserPhoneNumberSetResult.FAIL_BY_SERVICE_TEMPORARY_INVALID, UserSetResultEnum.ServiceInvalid },
                { eUserPhoneNumberSetResult.FAIL_BY_SERVICE_HAS_NO_RIGHTS, UserSetResultEnum.HasNoRights },
                { eUserPhoneNumberSetResult.FAIL_BY_SERVICE_LOGIN_INVALID, UserSetResultEnum.EmailInvalid },
                { eUserPhoneNumberSetResult.FAIL_BY_SERVICE_COUNTRY_NOT_SUPPORTED, UserSetResultEnum.CountryNotSupport },
                { eUserPhoneNumberSetResult.FAIL_BY_SERVICE_PHONE_NUMBER_INVALID, UserSetResultEnum.PhoneInvalid },
                { eUserPhoneNumberSetResult.SUCCESS, UserSetResultEnum.Success },
            });

        /// <summary>
        /// The native INVALID type is reported as Unknown; each other entry names the same platform
        /// on both sides.
        /// </summary>
        private static EnumConverter<eAppTypeClient, AppTypeEnum> appTypeConverter = new EnumConverter<eAppTypeClient, AppTypeEnum>(
            new Dictionary<eAppTypeClient, AppTypeEnum> {
                { eAppTypeClient.INVALID, AppTypeEnum.Unknown },
                { eAppTypeClient.OUTLOOK_ADDIN, AppTypeEnum.Outlook },
                { eAppTypeClient.DESKTOP_WINDOWS, AppTypeEnum.Windows },
                { eAppTypeClient.DESKTOP_MACOSX, AppTypeEnum.MacOS },
                { eAppTypeClient.MOBILE_IOS, AppTypeEnum.iOS },
                { eAppTypeClient.MOBILE_ANDROID, AppTypeEnum.Android },
            });

        /// <summary>
        /// An addressee the resource has seen nothing of yet (INVALID) is reported as Sent. The other
        /// statuses keep their meaning.
        /// </summary>
        private static EnumConverter<eResourceDeliveryStatus, DeliveryStatusEnum> deliveryStatusConverter = new EnumConverter<eResourceDeliveryStatus, DeliveryStatusEnum>(
            new Dictionary<eResourceDeliveryStatus, DeliveryStatusEnum> {
                { eResourceDeliveryStatus.INVALID, DeliveryStatusEnum.Sent },
                { eResourceDeliveryStatus.DOWNLOAD_REQUEST_DENIED, DeliveryStatusEnum.RequestDenied },
                { eResourceDeliveryStatus.DOWNLOAD_IN_PROGRESS, DeliveryStatusEnum.Downloading },
                { eResourceDeliveryStatus.DOWNLOAD_COMPLETED, DeliveryStatusEnum.Downloaded },
                { eResourceDeliveryStatus.READ, DeliveryStatusEnum.Read },
            });

        /// <summary>
        /// Registration and service mode below are straight one-to-one tables with matching names.
        /// </summary>
        private static EnumConverter<eRegistrationStatus, RegistrationStatusEnum> registerStateConverter = new EnumConverter<eRegistrationStatus, RegistrationStatusEnum>(
            new Dictionary<eRegistrationStatus, RegistrationStatusEnum> {
                { eRegistrationStatus.OFF, RegistrationStatusEnum.Off },
                { eRegistrationStatus.ON, RegistrationStatusEnum.On },
            });

        private static EnumConverter<eServiceMode, ServiceModeEnum> serviceModeConverter =
            new EnumConverter<eServiceMode, ServiceModeEnum>(
            new Dictionary<eServiceMode, ServiceModeEnum>
            {
                { eServiceMode.UNKNOWN, ServiceModeEnum.Unknown },
                { eServiceMode.READ_WRITE, ServiceModeEnum.ReadWrite },
                { eServiceMode.READ_ONLY, ServiceModeEnum.ReadOnly },
            });

        /// <summary>
        /// Converts in the reverse direction: each public state owns a predicate over the native
        /// state and the registered flag of the device. For example, READY_TO_ENTER with the flag
        /// true gives Disconnected, and with the flag false gives Unregistered. Predicates must not
        /// overlap, or the result depends on how EnumConverter picks a match.
        /// </summary>
        private static EnumConverter<eClientState, ClientStateEnum, bool> clientStateConverter = new EnumConverter<eClientState, ClientStateEnum, bool>(
            new Dictionary<ClientStateEnum, Func<eClientState, bool, bool>>
            {
                { ClientStateEnum.None, (s, r) => s == eClientState.UNKNOWN },
                { ClientStateEnum.Initializing, (s, r) => s == eClientState.CREATED || s == eClientState.INITIALISING },
                { ClientStateEnum.Error, (s, r) => s == eClientState.INIT_FAILED },
                { ClientStateEnum.Unregistered, (s, r) => !r && s == eClientState.READY_TO_ENTER },
                { ClientStateEnum.Disconnected, (s, r) => r && s == eClientState.READY_TO_ENTER },
                { ClientStateEnum.Connecting, (s, r) => s == eClientState.REGISTER_STARTING || s == eClientState.LOGIN_STARTING || s == eClientState.CRYPTO_CHANNEL_STARTING
                    || s == eClientState.CLEARING_INVALID_DATA || s == eClientState.START_APPROVE_CODE || s == eClientState.START_APPROVE_CODE_RESEND_REQ
                    || s == eClientState.START_AUTH_SET || s == eClientState.START_AUTH_CHECK || s == eClientState.START_AUTH_RESTORE },
                { ClientStateEnum.Reconnecting, (s, r) => s == eClientState.RECONNECTING },
                { ClientStateEnum.csApproveCode, (s, r) => s == eClientState.WAIT_APPROVE_CODE },
                { ClientStateEnum.esPasswordChange, (s, r) => s == eClientState.WAIT_AUTH_SET },
                { ClientStateEnum.csCheckPassword, (s, r) => s == eClientState.WAIT_AUTH_CHECK },
                { ClientStateEnum.Connected, (s, r) => s == eClientState.ENTERED },
                { ClientStateEnum.ConnectFail, (s, r) => s == eClientState.CONNECT_FAIL },
                { ClientStateEnum.LoggedOut, (s, r) => s == eClientState.LOGGING_OUT },
                { ClientStateEnum.cseClosed, (s, r) => s == eClientState.CLOSING || s == eClientState.CLOSED },
            });

        /// <summary>
        /// The float is the progress ratio with 1 as the threshold: NONE below 1 has not started
        /// (Initializing), NONE at 1.0 or above is Finished. The steps in between keep their order.
        /// </summary>
        private static EnumConverter<eResourceStateDownload, DownloadStateEnum, float> downloadStateConverter = new EnumConverter<eResourceStateDownload, DownloadStateEnum, float>(
            new Dictionary<DownloadStateEnum, Func<eResourceStateDownload, float, bool>>
            {
                { DownloadStateEnum.Initializing, (s, r) => (s == eResourceStateDownload.NONE && r < 1) || s == eResourceStateDownload.CHECKING || s == eResourceStateDownload.KEY_GENERATING },
                { DownloadStateEnum.Downloading, (s, r) => s == eResourceStateDownload.PROCESSING },
                { DownloadStateEnum.Extracting, (s, r) => s == eResourceStateDownload.EXTRACTING },
                { DownloadStateEnum.Finished, (s, r) => s == eResourceStateDownload.NONE && r >= 1 }
            });

        /// <summary>
        /// NONE is an upload that has nothing left to do.
        /// </summary>
        private static EnumConverter<eResourceStateUpload, UploadStateEnum> uploadStateConverter = new EnumConverter<eResourceStateUpload, UploadStateEnum>(
            new Dictionary<eResourceStateUpload, UploadStateEnum>
            {
                { eResourceStateUpload.KEY_GENERATING, UploadStateEnum.Initializing },
                { eResourceStateUpload.STORING, UploadStateEnum.Storing },
                { eResourceStateUpload.PROCESSING, UploadStateEnum.Uploading },
                { eResourceStateUpload.NONE, UploadStateEnum.Finished },
            });

        /// <summary>
        /// Each entry is a lambda that reads its field only when invoked, so the search sees
        /// whatever converter the field holds at call time. Any stops at the first converter whose
        /// type fits, so order matters only for speed and for a pair registered twice. A new
        /// converter field must be added here too, or ConvertEnumTo throws NotImplementedException
        /// for its pair.
        /// </summary>
        private static IEnumerable<Func<object>> converterDelegates = new Func<object>[] { 
            () => managerStateConverter,
            () => userGetServicesConverter,
            () => serviceIdResultConverter,
            () => userCheckResultConverter,
            () => userSetResultConverter,
            () => appTypeConverter,
            () => deliveryStatusConverter,
            () => registerStateConverter,
            () => serviceModeConverter,
            () => clientStateConverter,
            () => downloadStateConverter,
            () => uploadStateConverter,
        };

        /// <summary>
        /// Tests one candidate converter against the requested pair. The as cast succeeds only when
        /// the object is an EnumConverter&lt;T1, T2&gt; with exactly these type arguments, so
        /// two-type and three-type converters never answer each other's calls.
        /// </summary>
        private static bool TryConvert<T1, T2>(this Object converter, T1 fromValue, out T2 toValue) {
            // toValue must be assigned on every path. On a miss the caller's out slot holds
            // default(T2), and the false result keeps Any searching.
            toValue = default(T2);

            var c = converter as EnumConverter<T1, T2>;
            if (c == null)
                return false;

            // Nothing here catches an exception from Convert, so it leaves ConvertEnumTo instead
            // of moving the search on to the next converter.
            toValue = c.Convert(fromValue);
            return true;
        }

        /// <summary>
        /// This is the three-type form for predicate converters. Its generic order is source,
        /// result, condition to mirror EnumConverter&lt;T1, T2, T3&gt;, while its parameters come
        /// as source, condition, result.
        /// </summary>
        private static bool TryConvert<T1, T2, T3>(this Object converter, T1 fromValue, T3 condition, out T2 toValue) {
            toValue = default(T2);

            var c = converter as EnumConverter<T1, T2, T3>;
            if (c == null)
                return false;

            toValue = c.Convert(fromValue, condition);
            return true;
        }


        /// <summary>
        /// Finds the converter for T1 to T2 and converts fromValue with it. toDefault is the only
        /// parameter of type T2, so a call that leaves it out must name both type arguments. For
        /// example, a value of READ_ONLY with ConvertEnumTo&lt;eServiceMode, ServiceModeEnum&gt;()
        /// gives ReadOnly.
        /// </summary>
        public static T2 ConvertEnumTo<T1, T2>(this T1 fromValue, T2 toDefault = default(T2)){
            // Any calls each getter in turn and stops at the first TryConvert that returns true;
            // that call has written the converted value into toDefault, which is then returned.
            if (converterDelegates.Any(getConverter => getConverter().TryConvert(fromValue, out toDefault))) {
                return toDefault;
            }

            // Reached only when no registered converter has exactly this type pair.
            throw new NotImplementedException("Implementation of 'ValueConverter<" +
                typeof(T1).Name + ", " + typeof(T2).Name + ">' type not found");
        }

        /// <summary>
        /// Here T2 is the condition and T3 the result, so the inner TryConvert takes its T3 from
        /// condition and its T2 from toDefault, and looks for an EnumConverter&lt;T1, T3, T2&gt;.
        /// Traced: READY_TO_ENTER with true finds clientStateConverter, where the Disconnected
        /// predicate holds; with false, Unregistered holds. For downloads, NONE with 0.4f gives
        /// Initializing and NONE with 1f gives Finished.
        /// </summary>
        public static T3 ConvertEnumTo<T1, T2, T3>(this T1 fromValue, T2 condition, T3 toDefault = default(T3)){
            if (converterDelegates.Any(getConverter => getConverter().TryConvert(fromValue, condition, out toDefault))) {
                return toDefault;
            }

            throw new NotImplementedException("Implementation of 'ValueConverter<" +
                typeof(T1).Name + ", " + typeof(T2).Name + ">' type not found");
        }

        /// <summary>
        /// Any negative underlying value counts as a failure, so a native enum used with this must
        /// give its failures negative numbers. Zero and positive values, success included, give
        /// false. For example, a member at -2 gives true, while one at 0 or 5 gives false.
        /// </summary>
        public static Boolean IsFail<T>(this T checkValue) where T : struct, IConvertible, IComparable {
            // The constraints alone admit structs such as int, so the enum check has to run at run
            // time.
            if (!typeof(T).IsEnum) {
                throw new ArgumentException("T must be an enumerated type");
            }

            // Convert.ToInt32 goes through the enum's IConvertible implementation. An underlying
            // value outside the Int32 range, which a uint or long based enum can hold, throws
            // OverflowException instead of returning.
            var intValue = System.Convert.ToInt32((Object)checkValue);

            return intValue < 0;
        }
        /// <summary>
        /// Success is the member at value zero, and the enum must give that member a name
        /// containing SUCCESS. The name check runs on every call. For example, with SUCCESS = 0,
        /// SUCCESS gives true and every other value, negative or positive, gives false.
        /// </summary>
        public static Boolean IsSuccess<T>(this T checkValue) where T : struct, IConvertible {
            if (!typeof(T).IsEnum) {
                throw new ArgumentException("T must be an enumerated type");
            }

            // Enum.ToObject builds the zero value even when no member has it. In that case its
            // ToString is "0", and the check below throws.
            var successValue = (T)Enum.ToObject(typeof(T), 0);
            // The match is a case-insensitive substring, so a name such as Success also passes.
            if (successValue.ToString().IndexOf("SUCCESS", StringComparison.InvariantCultureIgnoreCase) < 0) {
                throw new InvalidCastException("T enum must have SUCCESS value");
            }

            // Object.Equals compares the boxed values by type and value, so only the zero member
            // counts as success.
            return Object.Equals(successValue, checkValue);
        }

        /// <summary>
        /// The native results that the add-in knows by a ResultsEnum code. A name means the same in every
        /// native result enum; a recalled or lost resource is one the add-in cannot find any more.
        /// </summary>
        private static readonly Dictionary<string, ResultsEnum> resultCodes = new Dictionary<string, ResultsEnum> {
            { "HAS_INVALID_PARAMS", ResultsEnum.Err_InvalidParams },
            { "FAILED", ResultsEnum.Err_Failed },
            { "FAIL_BY_SERVICE_TEMPORARY_INVALID", ResultsEnum.Err_Failed },
            { "FAIL_BY_SERVICE_TEMPORARY_NOT_VALID", ResultsEnum.Err_Failed },
            { "FAIL_BY_SERVICE_TEMPORARY_UNAVAILABLE", ResultsEnum.Err_ConnectFail },
            { "FAIL_BY_USER_CANCELED", ResultsEnum.Err_Cancelled },
            { "FAIL_BY_TIMEOUT", ResultsEnum.Err_ByTimeout },
            { "FAIL_BY_BRUTE_FORCE_CHECK", ResultsEnum.Err_BruteForceCheck },
            { "FAIL_BY_USER_ANTIBRUTEFORCE_CHECK_NOT_ALLOWED", ResultsEnum.Err_BruteForceCheck },
            { "FAIL_BY_USER_BLOCKED", ResultsEnum.Err_ByBlock },
            { "FAIL_BY_USER_DEVICE_INVALID", ResultsEnum.Err_DeviceInvalid },
            { "FAIL_BY_USER_DEVICE_BLOCKED", ResultsEnum.Err_DeviceInvalid },
            { "FAIL_BY_USER_NOT_FOUND", ResultsEnum.Err_UserInvalid },
            { "FAIL_BY_USER_NOT_REGISTERED", ResultsEnum.Err_EmptyPassword },
            { "FAIL_BY_USER_PHONE_NUMBER_INVALID", ResultsEnum.Err_PhoneInvalid },
            { "FAIL_LOGIN_EMAIL_INVALID", ResultsEnum.Err_EmailInvalid },
            { "FAIL_SERVICE_ID_INVALID", ResultsEnum.Err_ServiceNotFound },
            { "FAIL_BY_SERVICE_ID_INVALID", ResultsEnum.Err_ServiceNotFound },
            { "FAIL_BY_SERVICE_NOT_FOUND", ResultsEnum.Err_ServiceNotFound },
            { "FAIL_BY_VERSION_NOT_SUPPORTED", ResultsEnum.Err_VersionInvalid },
            { "FAIL_BY_RESOURCE_STATUS", ResultsEnum.Err_ByResourceStatus },
            { "FAIL_BY_RESOURCE_NOT_FOUND", ResultsEnum.Err_ResourceNotFound },
            { "FAIL_RESOURCE_NOT_FOUND", ResultsEnum.Err_ResourceNotFound },
            { "FAIL_BY_SERVICE_RESOURCE_NOT_FOUND", ResultsEnum.Err_ResourceNotFound },
            { "FAIL_BY_SERVICE_RESOURCE_RECALLED_BY_OWNER", ResultsEnum.Err_Recalled },
            { "FAIL_BY_SERVICE_RESOURCE_LOST", ResultsEnum.Err_ResourceNotFound },
        };

        /// <summary>
        /// The error code of a native result as the add-in reads it: its ResultsEnum code, else the native
        /// value itself, whose name is the code.
        /// </summary>
        public static object AsResultCode<T>(this T result) where T : struct {
            // The key is the value's ToString, which for an enum is its member name, so one name
            // maps to one code across every native enum. The lookup is case-sensitive. A value
            // with no entry comes back boxed as it is, and so does an unnamed value, whose
            // ToString is just its number. For example, a FAIL_BY_TIMEOUT member gives
            // Err_ByTimeout, while SUCCESS gives the native SUCCESS value.
            return resultCodes.TryGetValue(result.ToString(), out var code) ? (object)code : result;
        }

        /// <summary>
        /// Only the INTERNAL type counts; every other user type gives false.
        /// </summary>
        public static bool IsInternal(this eUserType userType) {
            return userType == eUserType.INTERNAL;
        }
    }
}
