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
    public static class EnumExtensions {
        /// <summary>
        /// Maps the native manager states onto the public ones. PreActive surfaces as Ready and
        /// Application as ApplicaitonShutdown, so callers never see the native names.
        /// </summary>
        private static EnumConverter<eClientManagerState, ManagerStateEnum> managerStateConverter = new EnumConverter<eClientManagerState, ManagerStateEnum>(
            new Dictionary<eClientManagerState, ManagerStateEnum> {
                { eClientManagerState.None, ManagerStateEnum.None },
                { eClientManagerState.Initializing, ManagerStateEnum.Initializing },
                { eClientManagerState.CredentialsSetting, ManagerStateEnum.CredentialsSetting },
                { eClientManagerState.PreActive, ManagerStateEnum.Ready },
                { eClientManagerState.Active, ManagerStateEnum.Active },
                { eClientManagerState.Removed, ManagerStateEnum.Removed },
                { eClientManagerState.Uninitializing, ManagerStateEnum.Uninitializing },
                { eClientManagerState.Uninitialized, ManagerStateEnum.Uninitialized },
                { eClientManagerState.Application, ManagerStateEnum.ApplicaitonShutdown },

            });
        /// <summary>
        /// Only Success and NoThisUser are mapped. Any other native result depends on how
        /// EnumConverter handles a missing key.
        /// </summary>
        private static EnumConverter<eUserServicesGetResult, GetUserServicesResultEnum> userGetServicesConverter =
            new EnumConverter<eUserServicesGetResult, GetUserServicesResultEnum>(
            new Dictionary<eUserServicesGetResult, GetUserServicesResultEnum> {
                { eUserServicesGetResult.Success, GetUserServicesResultEnum.Success },
                { eUserServicesGetResult.NoThisUser, GetUserServicesResultEnum.NoThisUser},
                });

        private static EnumConverter<eServiceIdAckResult, ServiceIdResultEnum> serviceIdResultConverter = new EnumConverter<eServiceIdAckResult, ServiceIdResultEnum>(
            new Dictionary<eServiceIdAckResult, ServiceIdResultEnum> {
                { eServiceIdAckResult.Success, ServiceIdResultEnum.Success },
                { eServiceIdAckResult.NoThisUser, ServiceIdResultEnum.NoSucnUser },
            });


        /// <summary>
        /// NoThisUser is reported as InProgress rather than as a failure, so callers keep waiting
        /// instead of seeing a missing user.
        /// </summary>
        private static EnumConverter<eUserCheckResult, UserCheckResultEnum> userCheckResultConverter = new EnumConverter<eUserCheckResult, UserCheckResultEnum>(
            new Dictionary<eUserCheckResult, UserCheckResultEnum> {
                { eUserCheckResult.InProgress, UserCheckResultEnum.InProgress },
                { eUserCheckResult.Invalid, UserCheckResultEnum.Invalid },
                { eUserCheckResult.NoThisUser, UserCheckResultEnum.InProgress },
                { eUserCheckResult.Fail, UserCheckResultEnum.Fail },
                { eUserCheckResult.Ok, UserCheckResultEnum.Success },
                { eUserCheckResult.Taken, UserCheckResultEnum.Taken },
            });


        private static EnumConverter<eUserPhoneNumberSetResult, UserSetResultEnum> userSetResultConverter = new EnumConverter<eUserPhoneNumberSetResult, UserSetResultEnum>(
            new Dictionary<eUserPhoneNumberSetResult, UserSetResultEnum> {
                { eUserPhoneNumberSetResult.AlreadyRegistered, UserSetResultEnum.AlreadyRegistered },
                { eUserPhoneNumberSetResult.Fail, UserSetResultEnum.Fail },
                { eUserPhoneNumberSetResult.Invalid, UserSetResultEnum.Invalid },
                { eUserPhoneNumberSetResult.InvalidServer, UserSetResultEnum.InvalidServer },
                { eUserPhoneNumberSetResult.InvalidTooShort, UserSetResultEnum.InvalidTooShort },
                { eUserPhoneNumberSetResult.NoThisUser, UserSetResultEnum.NoThisUser },
                { eUserPhoneNumberSetResult.Taken, UserSetResultEnum.Taken },
                { eUserPhoneNumberSetResult.Ok, UserSetResultEnum.Success },
            });

        private static EnumConverter<eAppTypeClient, AppTypeEnum> appTypeConverter = new EnumConverter<eAppTypeClient, AppTypeEnum>(
            new Dictionary<eAppTypeClient, AppTypeEnum> {
                { eAppTypeClient.Unknown, AppTypeEnum.Unknown },
                { eAppTypeClient.Monitor, AppTypeEnum.Monitor },
                { eAppTypeClient.Registrator, AppTypeEnum.Registrator },
                { eAppTypeClient.Sipphone, AppTypeEnum.Sipphone },
                { eAppTypeClient.SecretagHouse, AppTypeEnum.SecretSat },
                { eAppTypeClient.DoorPhone, AppTypeEnum.DoorPhone },
            });

        /// <summary>
        /// Accepted is reported as Delivering. The other delivery statuses keep their names.
        /// </summary>
        private static EnumConverter<eResourceDeliveryStatus, DeliveryStatusEnum> deliveryStatusConverter = new EnumConverter<eResourceDeliveryStatus, DeliveryStatusEnum>(
            new Dictionary<eResourceDeliveryStatus, DeliveryStatusEnum> {
                { eResourceDeliveryStatus.Unknown, DeliveryStatusEnum.Unknown },
                { eResourceDeliveryStatus.Accepted, DeliveryStatusEnum.Delivering },
                { eResourceDeliveryStatus.NotReceived, DeliveryStatusEnum.NotReceived },
                { eResourceDeliveryStatus.PartReceived, DeliveryStatusEnum.PartReceived},
                { eResourceDeliveryStatus.Received, DeliveryStatusEnum.Received },
            });

        private static EnumConverter<eRegistrationStatus, RegistrationStatusEnum> registerStateConverter = new EnumConverter<eRegistrationStatus, RegistrationStatusEnum>(
            new Dictionary<eRegistrationStatus, RegistrationStatusEnum> {
                { eRegistrationStatus.NoThisValue, RegistrationStatusEnum.NotRegistered },
                { eRegistrationStatus.Success, RegistrationStatusEnum.Registered },
            });

        private static EnumConverter<eServiceMode, ServiceModeEnum> serviceModeConverter =
            new EnumConverter<eServiceMode, ServiceModeEnum>(
            new Dictionary<eServiceMode, ServiceModeEnum>
            {
                { eServiceMode.Monitor, ServiceModeEnum.Monitor },
                { eServiceMode.SipPhone, ServiceModeEnum.SipPhone },
                { eServiceMode.SecretSat, ServiceModeEnum.SecretSat },
            });

        /// <summary>
        /// Converts in the reverse direction: each public state owns a predicate over the native
        /// state and a ready flag. For example, ServicesUpdateInProgress with the flag true gives
        /// ServicesUpdateReady, and with the flag false gives ServicesUpdate. Predicates must not
        /// overlap, or the result depends on how EnumConverter picks a match.
        /// </summary>
        private static EnumConverter<eClientState, ClientStateEnum, bool> clientStateConverter = new EnumConverter<eClientState, ClientStateEnum, bool>(
            new Dictionary<ClientStateEnum, Func<eClientState, bool, bool>>
            {
                { ClientStateEnum.None, (s, r) => s == eClientState.None || s == eClientState.Failed },
                { ClientStateEnum.Initializing, (s, r) => s == eClientState.Initializing },
                { ClientStateEnum.CredentialsSetting, (s, r) => s == eClientState.CredentialsSetting },
                { ClientStateEnum.Reconnecting, (s, r) => s == eClientState.Reconnecting || s == eClientState.StandBy },
                { ClientStateEnum.WrongPassword, (s, r) => s == eClientState.WrongPassword },
                { ClientStateEnum.Registering, (s, r) => s == eClientState.Registering },
                { ClientStateEnum.Registered, (s, r) => s == eClientState.Registered },
                { ClientStateEnum.Error, (s, r) => s == eClientState.Suspending || s == eClientState.LastWishes },
                { ClientStateEnum.RegMobilePhoneUpdate, (s, r) => s == eClientState.Restarting },
                { ClientStateEnum.RegMobilePhoneUpdateInProgress, (s, r) => !r && s == eClientState.NewRegResourceCheckInProgress },
                { ClientStateEnum.RegMobilePhoneUpdateReady, (s, r) => r && s == eClientState.NewRegResourceCheckInProgress },
                { ClientStateEnum.RegResourceUpdate, (s, r) => !r && s == eClientState.RegResourceUpdateInProgress },
                { ClientStateEnum.RegResourceUpdateReady, (s, r) => r && s == eClientState.RegResourceUpdateInProgress },
                { ClientStateEnum.ServicesUpdate, (s, r) => !r && s == eClientState.ServicesUpdateInProgress },
                { ClientStateEnum.ServicesUpdateReady, (s, r) => r && s == eClientState.ServicesUpdateInProgress },
                { ClientStateEnum.OutOfServices, (s, r) => !r && s == eClientState.OutOfServiceUpdateInProgress },
                { ClientStateEnum.OutOfServicesReady, (s, r) => r && s == eClientState.OutOfServiceUpdateInProgress },
                { ClientStateEnum.ProfileUpdate, (s, r) => !r && s == eClientState.ProfileUpdateInProgress },
                { ClientStateEnum.ProfileUpdateReady, (s, r) => r && s == eClientState.ProfileUpdateInProgress },
                { ClientStateEnum.SettingsUpdate, (s, r) => !r && s == eClientState.SettingsUpdateInProgress },
                { ClientStateEnum.SettingsUpdateReady, (s, r) => r && s == eClientState.SettingsUpdateInProgress },
                { ClientStateEnum.Normal, (s, r) => s == eClientState.Normal },
                { ClientStateEnum.NormalQuiet, (s, r) => s == eClientState.NormalQuiet },
                { ClientStateEnum.Uninitializing, (s, r) => s == eClientState.Uninitializing },
                { ClientStateEnum.Uninitialized, (s, r) => s == eClientState.Uninitialized },
            });

        /// <summary>
        /// The float is a progress ratio with 1 as the threshold. InProgress at 0.4 gives Partial,
        /// while InProgress at 1.0 or above counts as Complete. NotNeed and StartDelaying are both
        /// shown as InProgress.
        /// </summary>
        private static EnumConverter<eResourceStateDownload, DownloadStateEnum, float> downloadStateConverter = new EnumConverter<eResourceStateDownload, DownloadStateEnum, float>(
            new Dictionary<DownloadStateEnum, Func<eResourceStateDownload, float, bool>>
            {
                { DownloadStateEnum.InProgress, (s, r) => s == eResourceStateDownload.NotNeed || s == eResourceStateDownload.StartDelaying },
                { DownloadStateEnum.Partial, (s, r) => s == eResourceStateDownload.InProgress && r < 1 },
                { DownloadStateEnum.Complete, (s, r) => s == eResourceStateDownload.Complete || (s == eResourceStateDownload.InProgress && r >= 1) },
                { DownloadStateEnum.Stopped, (s, r) => s == eResourceStateDownload.None }
            });

        private static EnumConverter<eResourceStateUpload, UploadStateEnum> uploadStateConverter = new EnumConverter<eResourceStateUpload, UploadStateEnum>(
            new Dictionary<eResourceStateUpload, UploadStateEnum>
            {
                { eResourceStateUpload.InWaitingQueue, UploadStateEnum.InProgress },
                { eResourceStateUpload.Sending, UploadStateEnum.Sending },
                { eResourceStateUpload.Sent, UploadStateEnum.Sent },
                { eResourceStateUpload.None, UploadStateEnum.Stopped },
            });

        /// <summary>
        /// Lookup table for ConvertEnumTo. Each entry is a lambda, so it reads the static field
        /// when called rather than when this array is built. A new converter is only found by
        /// ConvertEnumTo once it is listed here.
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
        /// Matches a converter by its exact generic type. Any other converter yields false and
        /// default(T2), which lets the caller try the next entry.
        /// </summary>
        private static bool TryConvert<T1, T2>(this Object converter, T1 fromValue, out T2 toValue) {
            toValue = default(T2);

            var c = converter as EnumConverter<T1, T2>;
            if (c == null)
                return false;

            toValue = c.Convert(fromValue);
            return true;
        }

        /// <summary>
        /// Three-argument form for converters that also take a condition, such as the client-state
        /// and download-state converters.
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
        /// The first converter whose types match wins, because Any stops at the first true. When
        /// nothing matches, the method throws instead of returning toDefault.
        /// </summary>
        public static T2 ConvertEnumTo<T1, T2>(this T1 fromValue, T2 toDefault = default(T2)){
            // TryConvert writes toDefault on every attempt, including failures. The value is only
            // meaningful after a match.
            if (converterDelegates.Any(getConverter => getConverter().TryConvert(fromValue, out toDefault))) {
                return toDefault;
            }

            throw new NotImplementedException("Implementation of 'ValueConverter<" +
                typeof(T1).Name + ", " + typeof(T2).Name + ">' type not found");
        }

        /// <summary>
        /// T2 here is the condition type and T3 is the target type, so the message names the
        /// condition type as the second parameter.
        /// </summary>
        public static T3 ConvertEnumTo<T1, T2, T3>(this T1 fromValue, T2 condition, T3 toDefault){
            if (converterDelegates.Any(getConverter => getConverter().TryConvert(fromValue, condition, out toDefault))) {
                return toDefault;
            }

            throw new NotImplementedException("Implementation of 'ValueConverter<" +
                typeof(T1).Name + ", " + typeof(T2).Name + ">' type not found");
        }

        /// <summary>
        /// A negative underlying value means failure. The value must fit Int32 or Convert.ToInt32
        /// throws.
        /// </summary>
        public static Boolean IsFail<T>(this T checkValue) where T : struct, IConvertible, IComparable {
            if (!typeof(T).IsEnum) {
                throw new ArgumentException("T must be an enumerated type");
            }

            var intValue = System.Convert.ToInt32((Object)checkValue);

            return intValue < 0;
        }
        /// <summary>
        /// Success is defined as the enum member with value 0. Its name must contain "SUCCESS",
        /// ignoring case, or the call throws even when the value passed in is valid.
        /// </summary>
        public static Boolean IsSuccess<T>(this T checkValue) where T : struct, IConvertible {
            if (!typeof(T).IsEnum) {
                throw new ArgumentException("T must be an enumerated type");
            }

            var successValue = (T)Enum.ToObject(typeof(T), 0);
            // This check runs on every call, not once per type. An enum with no member at 0 prints
            // "0", which also fails the check.
            if (successValue.ToString().IndexOf("SUCCESS", StringComparison.InvariantCultureIgnoreCase) < 0) {
                throw new InvalidCastException("T enum must have SUCCESS value");
            }

            return Object.Equals(successValue, checkValue);
        }

        public static bool IsInternal(this eUserType userType) {
            return userType == eUserType.Internal;
        }
    }
}
