/*
 * Maps enum values from the xClientAPI layer onto this API's own enums through a pair of generic
 * extension methods. Ten converters sit in static fields and are built only when first needed.
 * ConvertEnumTo calls one factory delegate per converter, in a fixed order, and asks TryConvert
 * whether that converter's exact generic type fits the requested source and target. The first
 * match does the conversion. Converters that take an extra value, a registration flag or a
 * progress fraction, choose the target through predicates instead of a plain pair lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientTypes;
namespace ClientAPI
{
	/// <summary>
	/// The static types of the arguments, not their values, decide which converter is used.
	/// </summary>
	public static class EnumConverterExtensions
	{
		/// <summary>
		/// ConnectionError and Error both land on UserCheckResultEnum.Error, so this mapping is
		/// many-to-one. Each dictionary is filled by collection-initializer Add calls, so listing a
		/// source key twice would throw when that converter is first built.
		/// </summary>
		private static EnumConverter<xClientAPI.eUserCheckResult, UserCheckResultEnum> userCheckResultConverter;

		private static EnumConverter<xClientAPI.eUserPhoneNumberSetResult, UserSetResultEnum> userSetResultConverter;

		private static EnumConverter<xClientAPI.eAppType, AppTypeEnum> appTypeConverter;

		private static EnumConverter<xClientAPI.eResourceDeliveryStatus, DeliveryStatusEnum> deliveryStatusConverter;

		private static EnumConverter<xClientAPI.eRegistrationStatus, RegistrationStatusEnum> registerStateConverter;

		private static EnumConverter<xClientAPI.eServiceMode, ServiceModeEnum> serviceModeConverter;

		/// <summary>
		/// This converter is keyed by the target value, and each entry is a predicate over the
		/// source state and a registration flag. Entries test distinct states, and those sharing a
		/// state split on opposite flag values, so at most one predicate holds for any input. For
		/// example, Activating with true matches only RegisteredActivating, and with false only
		/// Activating.
		/// </summary>
		private static EnumConverter<xClientAPI.eClientState, ClientStateEnum, bool> clientStateConverter;

		private static EnumConverter<xClientAPI.eResourceStatus, ResourceStatusEnum> resourceStatusConverter;

		/// <summary>
		/// The third argument is progress. Downloading with 0.4 satisfies only the Downloading
		/// entry, while Downloading with 1.0 or more counts as Downloaded. Downloading with a NaN
		/// progress satisfies neither entry.
		/// </summary>
		private static EnumConverter<xClientAPI.eResourceStateDownload, DownloadStateEnum, float> downloadStateConverter;

		/// <summary>
		/// Queued and Preparing both map to UploadStateEnum.Pending.
		/// </summary>
		private static EnumConverter<xClientAPI.eResourceStateUpload, UploadStateEnum> uploadStateConverter;

		/// <summary>
		/// Lookup stops at the first factory whose converter has the requested type, but every
		/// factory before it is invoked. A request served by the last entry therefore builds all
		/// ten converters. If two entries had identical generic arguments, the later one could
		/// never be reached.
		/// </summary>
		private static IEnumerable<Func<object>> converterDelegates;

		/// <summary>
		/// This runs once before any member is used and creates only the factory array, not the
		/// converters.
		/// </summary>
		static EnumConverterExtensions()
		{
			// Each lambda returns its cached field, assigning a new converter on the first call
			// only.
			converterDelegates = new Func<object>[]
			{
				() => userCheckResultConverter ?? (userCheckResultConverter = new EnumConverter<xClientAPI.eUserCheckResult, UserCheckResultEnum>(new Dictionary<xClientAPI.eUserCheckResult, UserCheckResultEnum>
				{
					{ xClientAPI.eUserCheckResult.Error, UserCheckResultEnum.Error },
					{ xClientAPI.eUserCheckResult.InvalidPhoneNumber, UserCheckResultEnum.InvalidPhoneNumber },
					{ xClientAPI.eUserCheckResult.ConnectionError, UserCheckResultEnum.Error },
					{ xClientAPI.eUserCheckResult.UserNotFound, UserCheckResultEnum.UserNotFound },
					{ xClientAPI.eUserCheckResult.NotRegistered, UserCheckResultEnum.NotRegistered },
					{ xClientAPI.eUserCheckResult.Registered, UserCheckResultEnum.Registered }
				})),
				() => userSetResultConverter ?? (userSetResultConverter = new EnumConverter<xClientAPI.eUserPhoneNumberSetResult, UserSetResultEnum>(new Dictionary<xClientAPI.eUserPhoneNumberSetResult, UserSetResultEnum>
				{
					{ xClientAPI.eUserPhoneNumberSetResult.InvalidPhoneNumber, UserSetResultEnum.InvalidPhoneNumber },
					{ xClientAPI.eUserPhoneNumberSetResult.PhoneNumberInUse, UserSetResultEnum.PhoneNumberInUse },
					{ xClientAPI.eUserPhoneNumberSetResult.InvalidCode, UserSetResultEnum.InvalidCode },
					{ xClientAPI.eUserPhoneNumberSetResult.CodeExpired, UserSetResultEnum.CodeExpired },
					{ xClientAPI.eUserPhoneNumberSetResult.TooManyAttempts, UserSetResultEnum.TooManyAttempts },
					{ xClientAPI.eUserPhoneNumberSetResult.ConnectionError, UserSetResultEnum.ConnectionError },
					{ xClientAPI.eUserPhoneNumberSetResult.ServerError, UserSetResultEnum.ServerError },
					{ xClientAPI.eUserPhoneNumberSetResult.UnknownError, UserSetResultEnum.UnknownError },
					{ xClientAPI.eUserPhoneNumberSetResult.Success, UserSetResultEnum.Success }
				})),
				() => appTypeConverter ?? (appTypeConverter = new EnumConverter<xClientAPI.eAppType, AppTypeEnum>(new Dictionary<xClientAPI.eAppType, AppTypeEnum>
				{
					{ xClientAPI.eAppType.Unknown, AppTypeEnum.Unknown },
					{ xClientAPI.eAppType.Windows, AppTypeEnum.Windows },
					{ xClientAPI.eAppType.Android, AppTypeEnum.Android },
					{ xClientAPI.eAppType.IOS, AppTypeEnum.IOS },
					{ xClientAPI.eAppType.MacOS, AppTypeEnum.MacOS },
					{ xClientAPI.eAppType.Linux, AppTypeEnum.Linux }
				})),
				() => deliveryStatusConverter ?? (deliveryStatusConverter = new EnumConverter<xClientAPI.eResourceDeliveryStatus, DeliveryStatusEnum>(new Dictionary<xClientAPI.eResourceDeliveryStatus, DeliveryStatusEnum>
				{
					{ xClientAPI.eResourceDeliveryStatus.Unknown, DeliveryStatusEnum.Unknown },
					{ xClientAPI.eResourceDeliveryStatus.Sent, DeliveryStatusEnum.Sent },
					{ xClientAPI.eResourceDeliveryStatus.Delivered, DeliveryStatusEnum.Delivered },
					{ xClientAPI.eResourceDeliveryStatus.Read, DeliveryStatusEnum.Read },
					{ xClientAPI.eResourceDeliveryStatus.Failed, DeliveryStatusEnum.Failed }
				})),
				() => registerStateConverter ?? (registerStateConverter = new EnumConverter<xClientAPI.eRegistrationStatus, RegistrationStatusEnum>(new Dictionary<xClientAPI.eRegistrationStatus, RegistrationStatusEnum>
				{
					{ xClientAPI.eRegistrationStatus.NotRegistered, RegistrationStatusEnum.NotRegistered },
					{ xClientAPI.eRegistrationStatus.Registering, RegistrationStatusEnum.Registering },
					{ xClientAPI.eRegistrationStatus.Registered, RegistrationStatusEnum.Registered }
				})),
				() => serviceModeConverter ?? (serviceModeConverter = new EnumConverter<xClientAPI.eServiceMode, ServiceModeEnum>(new Dictionary<xClientAPI.eServiceMode, ServiceModeEnum>
				{
					{ xClientAPI.eServiceMode.Offline, ServiceModeEnum.Offline },
					{ xClientAPI.eServiceMode.Online, ServiceModeEnum.Online },
					{ xClientAPI.eServiceMode.Limited, ServiceModeEnum.Limited }
				})),
				() => clientStateConverter ?? (clientStateConverter = new EnumConverter<xClientAPI.eClientState, ClientStateEnum, bool>(new Dictionary<ClientStateEnum, Func<xClientAPI.eClientState, bool, bool>>
				{
					{ ClientStateEnum.Stopped, (s, r) => s == xClientAPI.eClientState.Stopped || s == xClientAPI.eClientState.Shutdown },
					{ ClientStateEnum.Starting, (s, r) => s == xClientAPI.eClientState.Starting },
					{ ClientStateEnum.Connecting, (s, r) => s == xClientAPI.eClientState.Connecting || s == xClientAPI.eClientState.ConnectionRetry },
					{ ClientStateEnum.Reconnecting, (s, r) => s == xClientAPI.eClientState.Reconnecting },
					{ ClientStateEnum.Connected, (s, r) => s == xClientAPI.eClientState.Connected },
					{ ClientStateEnum.LoggingIn, (s, r) => s == xClientAPI.eClientState.LoggingIn },
					{ ClientStateEnum.Ready, (s, r) => s == xClientAPI.eClientState.Ready || s == xClientAPI.eClientState.Synchronized },
					{ ClientStateEnum.LoggedOut, (s, r) => s == xClientAPI.eClientState.LoggedOut },
					{ ClientStateEnum.Activating, (s, registered) => !registered && s == xClientAPI.eClientState.Activating },
					{ ClientStateEnum.RegisteredActivating, (s, registered) => registered && s == xClientAPI.eClientState.Activating },
					{ ClientStateEnum.Verifying, (s, registered) => !registered && s == xClientAPI.eClientState.Verifying },
					{ ClientStateEnum.RegisteredVerifying, (s, registered) => registered && s == xClientAPI.eClientState.Verifying },
					{ ClientStateEnum.SendingCode, (s, registered) => !registered && s == xClientAPI.eClientState.SendingCode },
					{ ClientStateEnum.RegisteredSendingCode, (s, registered) => registered && s == xClientAPI.eClientState.SendingCode },
					{ ClientStateEnum.WaitingForCode, (s, registered) => !registered && s == xClientAPI.eClientState.WaitingForCode },
					{ ClientStateEnum.RegisteredWaitingForCode, (s, registered) => registered && s == xClientAPI.eClientState.WaitingForCode },
					{ ClientStateEnum.CheckingCode, (s, registered) => !registered && s == xClientAPI.eClientState.CheckingCode },
					{ ClientStateEnum.RegisteredCheckingCode, (s, registered) => registered && s == xClientAPI.eClientState.CheckingCode },
					{ ClientStateEnum.CodeAccepted, (s, registered) => !registered && s == xClientAPI.eClientState.CodeAccepted },
					{ ClientStateEnum.RegisteredCodeAccepted, (s, registered) => registered && s == xClientAPI.eClientState.CodeAccepted },
					{ ClientStateEnum.Disconnected, (s, r) => s == xClientAPI.eClientState.Disconnected },
					{ ClientStateEnum.Failed, (s, r) => s == xClientAPI.eClientState.Failed },
					{ ClientStateEnum.UpdateRequired, (s, r) => s == xClientAPI.eClientState.UpdateRequired },
					{ ClientStateEnum.Blocked, (s, r) => s == xClientAPI.eClientState.Blocked }
				})),
				() => resourceStatusConverter ?? (resourceStatusConverter = new EnumConverter<xClientAPI.eResourceStatus, ResourceStatusEnum>(new Dictionary<xClientAPI.eResourceStatus, ResourceStatusEnum>
				{
					{ xClientAPI.eResourceStatus.Unknown, ResourceStatusEnum.Unknown },
					{ xClientAPI.eResourceStatus.New, ResourceStatusEnum.New },
					{ xClientAPI.eResourceStatus.InProgress, ResourceStatusEnum.InProgress },
					{ xClientAPI.eResourceStatus.Completed, ResourceStatusEnum.Completed },
					{ xClientAPI.eResourceStatus.Deleted, ResourceStatusEnum.Deleted }
				})),
				() => downloadStateConverter ?? (downloadStateConverter = new EnumConverter<xClientAPI.eResourceStateDownload, DownloadStateEnum, float>(new Dictionary<DownloadStateEnum, Func<xClientAPI.eResourceStateDownload, float, bool>>
				{
					{ DownloadStateEnum.Pending, (s, r) => s == xClientAPI.eResourceStateDownload.Queued || s == xClientAPI.eResourceStateDownload.Preparing },
					{ DownloadStateEnum.Downloading, (s, r) => s == xClientAPI.eResourceStateDownload.Downloading && r < 1f },
					{ DownloadStateEnum.Downloaded, (s, r) => s == xClientAPI.eResourceStateDownload.Downloaded || (s == xClientAPI.eResourceStateDownload.Downloading && r >= 1f) },
					{ DownloadStateEnum.None, (s, r) => s == xClientAPI.eResourceStateDownload.None }
				})),
				() => uploadStateConverter ?? (uploadStateConverter = new EnumConverter<xClientAPI.eResourceStateUpload, UploadStateEnum>(new Dictionary<xClientAPI.eResourceStateUpload, UploadStateEnum>
				{
					{ xClientAPI.eResourceStateUpload.Queued, UploadStateEnum.Pending },
					{ xClientAPI.eResourceStateUpload.Preparing, UploadStateEnum.Pending },
					{ xClientAPI.eResourceStateUpload.Uploading, UploadStateEnum.Uploading },
					{ xClientAPI.eResourceStateUpload.Uploaded, UploadStateEnum.Uploaded },
					{ xClientAPI.eResourceStateUpload.None, UploadStateEnum.None }
				}))
			};
		}

		/// <summary>
		/// This is an extension on object so each factory's untyped result can be tested directly.
		/// The cast with as succeeds only for an EnumConverter with exactly these type arguments,
		/// since generic class types are invariant.
		/// </summary>
		private static bool TryConvert<T1, T2>(this object converter, T1 fromValue, out T2 toValue)
		{
			// On a miss the out value is default(T2), which also overwrites the caller's captured
			// toDefault.
			toValue = default(T2);
			EnumConverter<T1, T2> enumConverter = converter as EnumConverter<T1, T2>;
			if (enumConverter == null)
			{
				return false;
			}
			// A successful cast reports true whatever Convert returns. An exception from Convert
			// propagates out through the caller's Any.
			toValue = enumConverter.Convert(fromValue);
			return true;
		}

		/// <summary>
		/// The condition is T3 and the result is T2. So EnumConverter&lt;eClientState,
		/// ClientStateEnum, bool&gt; is matched with T2 = ClientStateEnum and T3 = bool.
		/// </summary>
		private static bool TryConvert<T1, T2, T3>(this object converter, T1 fromValue, T3 condition, out T2 toValue)
		{
			toValue = default(T2);
			EnumConverter<T1, T2, T3> enumConverter = converter as EnumConverter<T1, T2, T3>;
			if (enumConverter == null)
			{
				return false;
			}
			toValue = enumConverter.Convert(fromValue, condition);
			return true;
		}

		/// <summary>
		/// toDefault's type fixes T2 by inference, but its value is never returned. Each attempt
		/// writes to it through the out argument, so the result is the matching converter's output
		/// or an exception. For example, eAppType.Android.ConvertEnumTo(AppTypeEnum.Unknown)
		/// selects the eAppType-to-AppTypeEnum converter.
		/// </summary>
		public static T2 ConvertEnumTo<T1, T2>(this T1 fromValue, T2 toDefault)
		{
			if (converterDelegates.Any((Func<object> getConverter) => getConverter().TryConvert(fromValue, out toDefault)))
			{
				return toDefault;
			}
			// This is reached when no registered converter has exactly these type arguments, for
			// instance the reversed direction AppTypeEnum to eAppType.
			throw new NotImplementedException("Implementation of 'ValueConverter<" + typeof(T1).Name + ", " + typeof(T2).Name + ">' type not found");
		}

		/// <summary>
		/// Here the caller's T2 is the extra value and T3 the target, so TryConvert receives them
		/// swapped. For example, state.ConvertEnumTo(isRegistered, ClientStateEnum.Stopped)
		/// resolves to T1 = eClientState, T2 = bool, T3 = ClientStateEnum and matches
		/// clientStateConverter.
		/// </summary>
		public static T3 ConvertEnumTo<T1, T2, T3>(this T1 fromValue, T2 condition, T3 toDefault)
		{
			if (converterDelegates.Any((Func<object> getConverter) => getConverter().TryConvert(fromValue, condition, out toDefault)))
			{
				return toDefault;
			}
			throw new NotImplementedException("Implementation of 'ValueConverter<" + typeof(T1).Name + ", " + typeof(T2).Name + ">' type not found");
		}
	}
}
