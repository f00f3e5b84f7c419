/*
 * Mirrors network-core records, containers and result kinds as opaque internal structs, each being
 * one private field padded out by StructLayout's Size. Nothing here reads the bytes, so to managed
 * code each type is only a correctly sized slot for holding or copying a native value. Every name
 * ending in _Enum is a 32-byte block. Every struct larger than 48 bytes carries UnsafeValueType.
 * At exactly 48 bytes only eAddressee and eEmailAccess carry it, and the five 48-byte eMD
 * containers do not.
 */
namespace xBase
{
    using std;
    using std.pmr;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// 48 bytes with UnsafeValueType, while the 48-byte eMD containers lack the mark, so size alone
    /// does not tell which types request overrun checks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eAddressee
    {
        /// <summary>
        /// As in every struct in this file, the field sits at offset 0 and is never touched; the
        /// remaining 40 bytes exist only through Size.
        /// </summary>
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// At 56 bytes it is 8 larger than eAddressee; the runtime treats the two as unrelated types,
    /// so neither can stand in for the other despite the similar names.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eAddresseeEx
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// At 32 bytes this container is smaller than a single 56-byte eAddresseeEx, so it cannot hold
    /// even one element inline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eAddresseesEx
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// Like every _Enum struct here, this is a 32-byte opaque block, not an integer. The public
    /// int-based enum eAntiBruteForceFailReason in xClientAPI is a separate type, and C# allows no
    /// cast between the two.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eAntiBruteForceFailReason_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eAppGroup_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eAppTypeClient_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eApproveCodeResendReqResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eAuthCheckResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eAuthRestoreStartResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eAuthSetResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eConnectResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// 48 bytes. Its container eEmailsAccess is 296, the same size as eServiceDomains and
    /// eUserServiceDomains.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eEmailAccess
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eEmailAccessCheckResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eEmailOwnerType_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 296)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eEmailsAccess
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eLoginResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// Each single eMD record, from 216 to 312 bytes, is far larger than its 48-byte eMD container;
    /// here that is 216 against eMDEmailsAccess's 48.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 216)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eMDEmailAccess
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// Like every eMD container in this file, it is 48 bytes and has no UnsafeValueType.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [NativeCppClass]
    struct eMDEmailsAccess
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 232)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eMDServiceDomain
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [NativeCppClass]
    struct eMDServiceDomains
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 224)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eMDUserService
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// At 312 bytes this is the largest eMD type, against 80 bytes for the eUserServiceDomain
    /// without the prefix.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 312)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eMDUserServiceDomain
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [NativeCppClass]
    struct eMDUserServiceDomains
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [NativeCppClass]
    struct eMDUserServices
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// Differs from eMDUsersServicesGetResults below by one letter. This one is 224 bytes with
    /// UnsafeValueType, like eMDUserService, so mixing up the names would reserve the wrong size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 224)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eMDUserServicesGetResults
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// The 48-byte container counterpart of the 224-byte eMDUserServicesGetResults.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 48)]
    [NativeCppClass]
    struct eMDUsersServicesGetResults
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eModuleType_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eOfficerType_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eOsType_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eRegisterResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceCheckResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceCreateResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceDeliveryState_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceDeliveryStatusesResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceDownloadSessionCreateResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceRecallResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceSetReadResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eResourceUploadSessionCreateResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// The only struct here with an int field and a 4-byte Size. Field and Size coincide, so there
    /// is no padding, and it is the smallest type in the file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    [NativeCppClass]
    struct eRestrictions
    {
        int __PrivateImplementationDetails__;
    }

    /// <summary>
    /// 72 bytes, while eServiceDomains below is 296.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 72)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eServiceDomain
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 296)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eServiceDomains
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eServiceReadOnlyModeReason_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eServiceState_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eUserCheckResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eUserPhoneNumberSetResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eUserProblemType_Enum
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// At 344 bytes this is the largest struct in the file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 344)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eUserService
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 80)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eUserServiceDomain
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 296)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eUserServiceDomains
    {
        long __PrivateImplementationDetails__;
    }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eUserServicesGetResult_Enum
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// 336 bytes, not to be confused with the 32-byte eUserServicesGetResult_Enum just above it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 336)]
    [UnsafeValueType]
    [NativeCppClass]
    struct eUserServicesGetResults
    {
        long __PrivateImplementationDetails__;
    }

    /// <summary>
    /// The last of the 32-byte _Enum blocks; like the rest it holds no readable value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    [NativeCppClass]
    struct eUserType_Enum
    {
        long __PrivateImplementationDetails__;
    }
}
