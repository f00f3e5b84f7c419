/*
 * Public vocabulary of the client API: result enums for each operation, client and manager states,
 * an event interface, the eClientInterface operation set and a settings struct, plus two internal
 * opaque blocks for native client info. Every Result enum except eEmailAccessCheckResult puts
 * success at 0 and all its FAIL_ members below 0, so the sign answers success or failure. The
 * particular negative numbers differ between enums, so a value must be matched against its own
 * type.
 */
namespace xClientAPI
{
    using std;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// INVALID is int.MaxValue and the two failure reasons are negative. No member is 0, so
    /// default(eAntiBruteForceFailReason) is neither a named reason nor INVALID.
    /// </summary>
    public enum eAntiBruteForceFailReason {
        FAIL_BY_BLOCK = -2,
        FAIL_BY_CHECK = -1,
        INVALID = 0x7fffffff,
    }

    /// <summary>
    /// INVALID is -1 and the app types run from 0 to 4, so default(eAppTypeClient) is
    /// OUTLOOK_ADDIN: an unset value reads as a real app type, not as INVALID.
    /// </summary>
    public enum eAppTypeClient {
        INVALID = -1,
        OUTLOOK_ADDIN = 0,
        DESKTOP_WINDOWS = 1,
        DESKTOP_MACOSX = 2,
        MOBILE_IOS = 3,
        MOBILE_ANDROID = 4,
    }

    public enum eApproveCodeResendReqResult {
        FAIL_BY_SERVICE_TEMPORARY_INVALID = -3,
        FAIL_BY_NOT_ALLOWED = -2,
        FAIL_BY_USER_CANCELED = -1,
        SUCCESS = 0,
    }

    public enum eApproveCodeResult {
        FAIL_BY_SERVICE_TEMPORARY_INVALID = -3,
        FAIL_BY_BRUTE_FORCE_CHECK = -2,
        FAIL_BY_USER_CANCELED = -1,
        SUCCESS = 0,
    }

    public enum eAuthChangeStartResult {
        FAIL_BY_SERVICE_TEMPORARY_INVALID = -3,
        FAIL_BY_BRUTE_FORCE_CHECK = -2,
        FAIL_BY_USER = -1,
        SUCCESS = 0,
    }

    /// <summary>
    /// SUCCESS_WITH_AUTH_OBSOLETE is 1, so success here means result &gt;= 0; testing == SUCCESS
    /// would count that case as a failure.
    /// </summary>
    public enum eAuthCheckResult {
        FAIL_BY_SERVICE_TEMPORARY_INVALID = -3,
        FAIL_BY_BRUTE_FORCE_CHECK = -2,
        FAIL_BY_USER_CANCELED = -1,
        SUCCESS = 0,
        SUCCESS_WITH_AUTH_OBSOLETE = 1,
    }

    /// <summary>
    /// Success is named SUCCESS_APPROVE_CODE_SENT here, and FAIL_BY_SERVICE_TEMPORARY_INVALID is
    /// -7, not -3 as in the neighbouring auth enums.
    /// </summary>
    public enum eAuthRestoreStartResult {
        FAIL_BY_SERVICE_TEMPORARY_INVALID = -7,
        FAIL_BY_BRUTE_FORCE_CHECK = -6,
        FAIL_BY_USER_PHONE_NUMBER_INVALID = -5,
        FAIL_BY_USER_COUNTRY_CODE_NOT_SUPPORTED = -4,
        FAIL_BY_USER_PHONE_NUMBER_FIXED_LINE = -3,
        FAIL_BY_WAIT_ADMIN_PERMISSION = -2,
        FAIL_BY_USER_CANCELED = -1,
        SUCCESS_APPROVE_CODE_SENT = 0,
    }

    public enum eAuthSetResult {
        FAIL_BY_TIMEOUT = -4,
        FAIL_BY_SERVICE_TEMPORARY_INVALID = -3,
        FAIL_BY_NOT_ALLOWED = -2,
        FAIL_BY_USER_CANCELED = -1,
        SUCCESS = 0,
    }

    /// <summary>
    /// FAIL_BY_USER_CANCELED is -5 here but -1 in the auth enums, so cancellation cannot be
    /// detected by number across enums.
    /// </summary>
    public enum eCheckEmailAccessForLinkResult {
        FAIL_BY_USER_CANCELED = -5,
        FAIL_BY_TIMEOUT = -4,
        FAIL_BY_LINK_NOT_VALID = -3,
        FAIL_BY_VERSION_NOT_SUPPORTED = -2,
        FAIL_BY_SERVICE_TEMPORARY_NOT_VAILD = -1,
        SUCCESS = 0,
    }

    public enum eClientCreateResult {
            FAIL_APPTYPE_INVALID = -8,
            FAIL_SYSTEM_ERROR = -7,
            FAIL_CORE_NOT_INITIALIZED = -6,
            FAIL_CLIENTS_LIMIT_REACHED = -5,
            FAIL_SERVICE_ID_INVALID = -4,
            FAIL_LOGIN_EMAIL_INVALID = -3,
            FAIL_ALREADY_EXIST = -2,
            FAIL_NO_FREE_SPACE_AVAILABLE = -1,
            SUCCESS = 0,
    }

    /// <summary>
    /// Through this interface an event exposes only its eEventType via Type(); any other data needs
    /// the concrete event type.
    /// </summary>
    public interface eClientEvent {
        eEventType Type();
    }

    /// <summary>
    /// Internal opaque block of 552 bytes; eClientInfoST below is 72 bytes larger.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 552)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eClientInfo
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 624)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eClientInfoST
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// Most operations return a plain int, and the interface does not bind that value to any of the
    /// enums above. The two ResourceUploadingStart overloads take either a file path or a byte
    /// array with a separate ulong size. ResourceDeleteCache takes either one link or a UTC time
    /// cutoff, so an integer argument selects the time overload.
    /// </summary>
    public interface eClientInterface {
        int RegisterStart();
        int LoginStart();
        int Logout();
        int ApproveCode(string approveCode);
        int ApproveCodeResendReq();
        int AuthSet(string passwordPlain);
        int AuthCheck(string passwordPlain);
        int AuthRestoreStart();
        int AuthChangeStart(string passwordPlain);
        int AuthChangeCancel();
        int UserCheck(string userLogin);
        int UserPhoneNumberSet(string userLogin, string phoneNumber);
        int ResourceUploadingStart(string filePath, string[] __unnamed001,
            eRestrictions __unnamed002);
        int ResourceUploadingStart(byte[] buffer, ulong size, string[] __unnamed002,
            eRestrictions __unnamed003);
        int ResourceDownloadingStart(string senderEmail, eLink __unnamed001);
        int ResourceDownloadingStart(string senderEmail, eLink __unnamed001,
            string dstFilePath);
        int ResourceSetReadStatus(eLink eLink);
        int ResourceDeliveryInfosGet(eLink eLink);
        int ResourceRecall(eLink __unnamed000, ulong delayedDateTime);
        int ResourceGetState(eLink eLink);
        int ResourceDeleteCache(eLink eLink);
        int ResourceDeleteCache(ulong utcTimeBefore);
        /// <summary>
        /// Both methods take the events by ref, so either may change the caller's variable as well
        /// as its contents.
        /// </summary>
        void OutEventsDispatch(ref eEvents eEvents);
        void OutEventsRelease(ref eEvents eEvents);
        /// <summary>
        /// Qualified through xClientWrap, so this names a different type from the internal
        /// eClientInfo struct declared above.
        /// </summary>
        xClientWrap.eClientInfo Info();
        eClientState State();
        eServiceMode ServiceMode();
        eCountryPhoneCodes SupportedCountries();
    }

    /// <summary>
    /// Initialization runs in START and WAIT pairs, first for the DB check and then for controls,
    /// before INITIALIZED or INIT_FAILED. Numeric order does not measure progress: INIT_FAILED (6)
    /// and CLOSED (8) both exceed INITIALIZED (5).
    /// </summary>
    public enum eClientManagerState {
        INITIALIZING_START = 0,
        INITIALIZING_START_DB_CHECK = 1,
        INITIALIZING_WAIT_DB_CHECK = 2,
        INITIALIZING_START_INIT_CONTROLS = 3,
        INITIALIZING_WAIT_INIT_CONTROLS = 4,
        INITIALIZED = 5,
        INIT_FAILED = 6,
        CLOSING = 7,
        CLOSED = 8,
    }

    /// <summary>
    /// Public, unlike the other opaque blocks. The long plus three ulong backing fields take 32
    /// bytes, and Size pads the struct to 56.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    [NativeCppClass]
    public struct eClientSettings
    {
        long __PrivateImplementationDetails__;

        /// <summary>
        /// Only code inside the assembly can call this. The : this() call zeroes every field first,
        /// so the opaque long stays 0 before the get-only properties are assigned.
        /// </summary>
        internal eClientSettings(ulong sizeLimitResource, ulong sizePasswordMin, ulong sizePasswordMax) : this()
        {
            SizeLimitResource = sizeLimitResource;
            SizePasswordMin = sizePasswordMin;
            SizePasswordMax = sizePasswordMax;
        }

        /// <summary>
        /// Largest resource in bytes, and the password length bounds.
        /// </summary>
        public ulong SizeLimitResource { get; }
        /// <summary>
        /// Stored exactly as passed, with no comparison against SizePasswordMax. A
        /// default-constructed instance has all three sizes at 0.
        /// </summary>
        public ulong SizePasswordMin { get; }
        public ulong SizePasswordMax { get; }
    }

    /// <summary>
    /// ENTERED is 18, but CONNECT_FAIL, LOGGING_OUT, CLOSING and CLOSED follow at 19 to 22, so
    /// state &gt; ENTERED does not mean the client is still entered. The default value is UNKNOWN.
    /// </summary>
    public enum eClientState {
        UNKNOWN = 0,
        CREATED = 1,
        INITIALISING = 2,
        INIT_FAILED = 3,
        READY_TO_ENTER = 4,
        REGISTER_STARTING = 5,
        LOGIN_STARTING = 6,
        CRYPTO_CHANNEL_STARTING = 7,
        RECONNECTING = 8,
        CLEARING_INVALID_DATA = 9,
        WAIT_APPROVE_CODE = 10,
        START_APPROVE_CODE = 11,
        START_APPROVE_CODE_RESEND_REQ = 12,
        WAIT_AUTH_SET = 13,
        START_AUTH_SET = 14,
        WAIT_AUTH_CHECK = 15,
        START_AUTH_CHECK = 16,
        START_AUTH_RESTORE = 17,
        ENTERED = 18,
        CONNECT_FAIL = 19,
        LOGGING_OUT = 20,
        CLOSING = 21,
        CLOSED = 22,
    }

    /// <summary>
    /// Failures run from -8 to -1; the two FAIL_NO_FREE_SPACE members differ, with -2 naming the
    /// disk.
    /// </summary>
    public enum eCrashReportAddResult {
        FAIL_CRASH_REPORT_DISABLED = -8,
        FAIL_NOT_INITIALIZED = -7,
        FAIL_CORE_NOT_INITIALIZED = -6,
        FAIL_DUMP_FILE_NOT_FOUND = -5,
        FAIL_DUMP_FILE_ACCESS_DENIED = -4,
        FAIL_DUMP_FILE_EMPTY = -3,
        FAIL_NO_FREE_SPACE_AVAILABLE_ON_DISK = -2,
        FAIL_NO_FREE_SPACE_AVAILABLE = -1,
        SUCCESS = 0,
    }

    public enum eCrashReportsEnableResult {
        FAIL_NOT_INITIALIZED = -2,
        FAIL_CORE_NOT_INITIALIZED = -1,
        SUCCESS = 0,
    }

    /// <summary>
    /// Every value &gt;= 0 grants some access: 0 and 1 are owner access, 2 to 4 are recipient
    /// access, and NO_ACCESS is the only negative value.
    /// </summary>
    public enum eEmailAccessCheckResult {
        NO_ACCESS = -1,
        OWNER_ACCESS_AS_INTERNAL_USER = 0,
        OWNER_ACCESS_AS_EXTERNAL_USER = 1,
        RECIPIENT_ACCESS_AS_INTERNAL_USER = 2,
        RECIPIENT_ACCESS_AS_EXTERNAL_USER = 3,
        RECIPIENT_ACCESS_AS_MEMBER_OF_GROUP = 4,
    }

    /// <summary>
    /// Values -20 to -14 name service conditions, -13 is the version, and -12 to -1 name user or
    /// device conditions, with -1 being a user cancel.
    /// </summary>
    public enum eEnteringStartResult {
        FAIL_BY_SERVICE_READ_ONLY_MODE = -20,
        FAIL_BY_LICENSE_LIMIT_REACHED = -19,
        FAIL_BY_SERVICE_OBSOLETE = -18,
        FAIL_BY_SERVICE_BLOCKED = -17,
        FAIL_BY_SERVICE_NOT_FOUND = -16,
        FAIL_BY_SERVICE_TEMPORARY_UNAVAILABLE = -15,
        FAIL_BY_SERVICE_ID_INVALID = -14,
        FAIL_BY_VERSION_NOT_SUPPORTED = -13,
        FAIL_BY_USER_DEVICE_BLOCKED = -12,
        FAIL_BY_USER_DEVICES_LIMIT_REACHED = -11,
        FAIL_BY_USER_ANTIBRUTEFORCE_CHECK_NOT_ALLOWED = -10,
        FAIL_BY_USER_GENERATE_KEY_CLIENT = -9,
        FAIL_BY_USER_NOT_FOUND = -8,
        FAIL_BY_USER_PHONE_NUMBER_INVALID = -7,
        FAIL_BY_USER_COUNTRY_CODE_NOT_SUPPORTED = -6,
        FAIL_BY_USER_PHONE_NUMBER_FIXED_LINE = -5,
        FAIL_BY_USER_NOT_REGISTERED = -4,
        FAIL_BY_USER_BLOCKED = -3,
        FAIL_BY_USER_DEVICE_INVALID = -2,
        FAIL_BY_USER_CANCELED = -1,
        SUCCESS = 0,
    }
}
