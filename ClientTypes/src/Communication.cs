/*
 * Declares the shared vocabulary of the client API. It has callback delegate types for operation
 * results, uploads, downloads and user prompts. It also has enums for client, manager, upload,
 * download, resource and delivery states, and for access restrictions, result codes and app kinds.
 * Each Start... prompt delegate is given the matching Apply... delegate as a parameter, so the
 * prompt can hand the entered value back and get an IResult for it.
 */
using System;

namespace ClientTypes
{
	/// <summary>
	/// The parameter is named error but is typed as any IResult; its null default lets a caller
	/// invoke the handler with no argument.
	/// </summary>
	public delegate void OperationResultHandler(IResult error = null);
	/// <summary>
	/// Same shape, with a result that also carries a Value of type T; the two-argument form adds a
	/// SecondValue.
	/// </summary>
	public delegate void OperationResultHandler<T>(IResult<T> error = null);
	public delegate void OperationResultHandler<T1, T2>(IResult<T1, T2> error = null);

	public enum ContentInclusionEnum { AllResourcesSeparate, BodyIncludedInStructure, AllResourcesInStructure }
	public enum CryptocontentTypeEnum { Buffer, File }

	public enum DeliveryStatusEnum
	{
		None,
		Sent,
		RequestDenied,
		Downloading,
		Downloaded,
		Read,
		Screenshot,
		ScreenshotPrevented
	}

	public enum UploadStateEnum
	{
		Initializing,
		Storing,
		Uploading,
		Finished
	}
	public enum DownloadStateEnum
	{
		Initializing,
		Downloading,
		Extracting,
		Attachments,
		Finished
	}
	public enum ManagerStateEnum
	{
		INITIALIZING_START,
		INITIALIZING_START_DB_CHECK,
		INITIALIZING_WAIT_DB_CHECK,
		INITIALIZING_START_INIT_CONTROLS,
		INITIALIZING_WAIT_INIT_CONTROLS,
		INITIALIZED,
		INIT_FAILED,
		CLOSING,
		CLOSED
	};

	public enum RegistrationStatusEnum { Undefined, Off, On }
	public delegate void ResourceStateChangedHandler(ResourceStatusEnum newState);

	public enum ResourceStatusEnum
	{
		rseFail = -1,
		rseNew = 0,
		rseUploading = 1,
		rseDownloading = 2,
		rseStored = 3,
		rseActual = 4
	}

	public enum ResourceTypeEnum { Email, Attachment }

	/// <summary>
	/// The attribute only names Undeined as a default for tools that read it;
	/// default(RestrictionsEnum) and an unset field are still 0, which is NoAccess.
	/// </summary>
	[System.ComponentModel.DefaultValueAttribute(RestrictionsEnum.Undeined)]
	public enum RestrictionsEnum
	{
		/// <summary>
		/// As -1 this value has every bit set, so a bit test such as (r &amp; CanForward) != 0 is
		/// true for it.
		/// </summary>
		Undeined = -1,
		NoAccess = 0,
		CanCopy = (1 << 0),
		CanForward = (1 << 1),
		CanReply = (1 << 2),
		/// <summary>
		/// Bit values 1, 2 and 4 combine: FullAccess is 7, and a mix such as CanCopy | CanReply is
		/// 5, a valid value with no name.
		/// </summary>
		FullAccess = CanCopy | CanForward | CanReply
	}

	public enum ResultsEnum
	{
		/// <summary>
		/// Codes run from 0 to 40 with no gaps; the prefix groups them into mail response, message,
		/// success and error codes.
		/// </summary>
		UNDEFINED = 0,

		Mail_ResponceHeaders = 1,
		Mail_ResponceBCCHeader = 2,
		Mail_ResponceCCHeader = 3,

		Msg_ObsoletePassword = 4,
		Msg_WaitChecking = 5,

		Res_Success = 6,
		Res_Success_Obsolete = 7,
		Res_Started = 8,

		Err_ConnectFail = 9,
		Err_Failed = 10,
		Err_Cancelled = 11,
		Err_BruteForceCheck = 12,
		Err_ByCheck = 13,
		Err_ByBlock = 14,
		Err_EmailInvalid = 15,
		Err_ByTimeout = 16,
		Err_ServiceNotFound = 17,
		Err_VersionInvalid = 18,
		Err_UserInvalid = 19,
		Err_DeviceInvalid = 20,
		Err_PhoneInvalid = 21,
		Err_Recalled = 22,
		Err_ByResourceStatus = 23,
		Err_EmptyPassword = 24,
		Err_NotMatchPassword = 25,
		Err_InvalidParams = 26,
		Err_InvalidCode = 27,
		Err_AccountState = 28,
		Err_AccountsNotFound = 29,
		Err_BodyOutLimit = 30,
		Err_AttachOutLimit = 31,
		Err_SendDecrypting = 32,
		Err_SecuredToUnprotect = 33,
		Err_UploadFailed = 34,
		Err_ResourceNotFound = 35,
		Err_ResourceRestricted = 36,
		Err_ResourceEmpty = 37,
		Err_EmptyAccount = 38,
		Err_EmptyCompany = 39,
		Err_ObtainedLinkInvalid = 40
	}
	public enum ServiceModeEnum { Unknown, ReadWrite, ReadOnly }

	public delegate IResult StartCheckApproveCodeHandler(string phoneHint, ApplyApproveCodeHandler checkApproveCode, IResult prev = null);
	public delegate IResult StartCheckPasswordHandler(ApplyPasswordHandler checkPassword, IResult prev = null);
	public delegate IResult StartSetPasswordHandler(ApplyPasswordHandler setPasswordHandler);

	/// <summary>
	/// Hands the code or password the user entered to the running flow; the result tells
	/// whether it was taken.
	/// </summary>
	public delegate IResult ApplyApproveCodeHandler(IResult<string> approveCode);
	public delegate IResult ApplyPasswordHandler(IResult<string> password);
	public delegate void DownloadingHandler(DownloadProcessing processing);

	public delegate void UploadLinkObtained(int requestId, IResult<StealthLink> result);
	public delegate void UploadProcessingHandler(int requestId, UploadProcessing processing);
	public delegate void UploadCompleteHandler(int requestId, IResult result = null);

	public enum UserCheckResultEnum
	{
		/// <summary>
		/// Only ServiceInvalid is numbered, so the failures run from -5 to -1 (CountryNotSupport is
		/// -1), SuccessInternal is 0, SuccessExternal is 1 and Undefined is 2, which is not a
		/// success despite being non-negative.
		/// </summary>
		ServiceInvalid = -5,
		EmailInvalid,
		PhoneRequired,
		PhoneInvalid,
		CountryNotSupport,
		SuccessInternal = 0,
		SuccessExternal,
		Undefined
	}
	public enum UserSetResultEnum
	{
		Undefined = 0,
		PhoneFixedLine,
		ServiceInvalid,
		AlreadySet,
		FailSetInternalUser,
		HasNoRights,
		EmailInvalid,
		CountryNotSupport,
		PhoneInvalid,
		Success
	}
	public enum ServiceIdResultEnum { Undefined, Success, ServiceNotFound }
	public enum GetUserServicesResultEnum { NoThisUser = -1, Success = 0 }

	/// <summary>
	/// Kinds of client programs; the values are those of the client core.
	/// </summary>
	public enum AppTypeEnum
	{
		Unknown = -1,
		Outlook = 0,
		Windows = 1,
		MacOS = 2,
		iOS = 3,
		Android = 4,
		/// <summary>
		/// Thunderbird and Web carry no explicit number and take 5 and 6 after Android.
		/// </summary>
		Thunderbird,
		Web
	}

	/// <summary>
	/// Client states in the order a session runs, so callers may compare them: Connecting covers
	/// every request in flight, Disconnected is a registered account ready to log in, and the
	/// states after Connected lead out of the session.
	/// </summary>
	public enum ClientStateEnum
	{
		/// <summary>
		/// None is 0, so default(ClientStateEnum) is None; Connected is 10 and cseClosed is 13.
		/// </summary>
		None = 0,
		Initializing,
		Error,
		Unregistered,
		Disconnected,
		Connecting,
		Reconnecting,
		csApproveCode,
		esPasswordChange,
		csCheckPassword,
		Connected,
		ConnectFail,
		LoggedOut,
		cseClosed
	}
}
