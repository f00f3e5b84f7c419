/*
 * Declares COM interop shapes for MAPI objects: an attachment interface with full parameter lists,
 * a property interface and a message interface whose members mostly only hold vtable positions,
 * and two small enums for result codes and storage access. Each interface is bound by the IID in
 * its Guid attribute and called through the IUnknown vtable. Because of that, the position of
 * every method, not its name, picks the native function it reaches. PreserveSig keeps failures as
 * returned int codes rather than exceptions, so callers compare each result against HRESULT.
 */
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Runtime.InteropServices;

namespace Outlook2016AddIn.ComExtensions
{
    /// <summary>
    /// Only two success codes are named. Failure codes set the high bit, so a PreserveSig int
    /// result is compared after a cast, as in (HRESULT)hr == HRESULT.S_OK.
    /// </summary>
    internal enum HRESULT : uint
    {
        S_OK = 0,
        /// <summary>
        /// A success code distinct from S_OK: a check of hr == 0 alone rejects it, while hr &gt;= 0
        /// accepts both.
        /// </summary>
        S_FALSE = 1,
    }

    /// <summary>
    /// Methods follow IUnknown's three slots in declared order. Reordering, inserting or removing a
    /// member shifts every later call onto the wrong native function.
    /// </summary>
    [ComImport]
    [Guid("00020308-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAttach
    {
        /// <summary>
        /// PreserveSig on every member returns the raw code as int and nothing throws on failure,
        /// so each return value has to be checked by the caller.
        /// </summary>
        [PreserveSig]
        int GetLastError(int hResult, uint ulFlags, out IntPtr lppMAPIError);
        [PreserveSig]
        int SaveChanges(uint ulFlags);
        /// <summary>
        /// Tag arrays and results travel as raw pointers: lppPropArray receives lpcValues native
        /// values that the garbage collector never frees.
        /// </summary>
        [PreserveSig]
        int GetProps(IntPtr lpPropTagArray, uint ulFlags, out uint lpcValues, out IntPtr lppPropArray);
        [PreserveSig]
        int GetPropList(uint ulFlags, out IntPtr lppPropTagArray);
        /// <summary>
        /// The requested interface comes back as a bare IntPtr holding a reference, which has to be
        /// given up with Marshal.Release once the caller is done.
        /// </summary>
        [PreserveSig]
        int OpenProperty(uint ulPropTag, ref Guid lpiid, uint ulInterfaceOptions, uint ulFlags, out IntPtr lppUnk);
        /// <summary>
        /// SetProps, DeleteProps and the two copy methods report per-property failures through
        /// lppProblems as a native pointer, apart from the returned code.
        /// </summary>
        [PreserveSig]
        int SetProps(uint cValues, IntPtr lpPropArray, out IntPtr lppProblems);
        [PreserveSig]
        int DeleteProps(IntPtr lpPropTagArray, out IntPtr lppProblems);
        [PreserveSig]
        int CopyTo(uint ciidExclude, ref Guid rgiidExclude, IntPtr lpExcludeProps, uint ulUIParam, IntPtr lpProgress, ref Guid lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
        [PreserveSig]
        int CopyProps(IntPtr lpIncludeProps, uint ulUIParam, IntPtr lpProgress, ref Guid lpInterface, IntPtr lpDestObj, uint ulFlags, out IntPtr lppProblems);
        [PreserveSig]
        int GetNamesFromIDs(out IntPtr lppPropTags, ref Guid lpPropSetGuid, uint ulFlags, out uint lpcPropNames, out IntPtr lpppPropNames);
        [PreserveSig]
        int GetIDsFromNames(uint cPropNames, ref IntPtr lppPropNames, uint ulFlags, out IntPtr lppPropTags);
    }

    /// <summary>
    /// Apart from SaveChanges, members take no parameters. Their order fixes the eleven slots after
    /// IUnknown that IMessage has to repeat.
    /// </summary>
    [ComImport]
    [Guid("00020303-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(false)]
    internal interface IMAPIProp
    {
        /// <summary>
        /// MarshalAs I4 fixes the returned code as a 32-bit signed int, the native HRESULT width.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int GetLastError();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int SaveChanges(uint uFlags);

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int GetProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int GetPropList();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int OpenProperty();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int SetProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int DeleteProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int CopyTo();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int CopyProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int GetNamesFromIDs();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int GetIDsFromNames();
    }

    /// <summary>
    /// Redeclares the IMAPIProp slots first, so the order of these methods follows them in the vtable.
    /// </summary>
    [ComImport]
    [Guid("00020307-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(false)]
    internal interface IMessage : IMAPIProp
    {
        /// <summary>
        /// Lists the same eleven members as IMAPIProp in the same order. A mismatch here shifts
        /// GetAttachmentTable and every later method.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int GetLastError();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int SaveChanges(uint uFlags);

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int GetProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int GetPropList();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int OpenProperty();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int SetProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int DeleteProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int CopyTo();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int CopyProps();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int GetNamesFromIDs();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        new int GetIDsFromNames();

        /// <summary>
        /// First slot past the inherited eleven. The eight message methods from here to SetReadFlag
        /// keep their declared order.
        /// </summary>
        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int GetAttachmentTable();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int OpenAttach();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int CreateAttach();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int DeleteAttach();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int GetRecipientTable();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int ModifyRecipients();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int SubmitMessage();

        [return: MarshalAs(UnmanagedType.I4)]
        [PreserveSig]
        int SetReadFlag();
    }

    /// <summary>
    /// Storage access flags; only the read mode is named.
    /// </summary>
    internal enum STGM : uint
    {
        /// <summary>
        /// Read access is the zero value, so it is the mode in force when no access bits are set.
        /// </summary>
        STGM_READ = 0x00000000,
    }
}
