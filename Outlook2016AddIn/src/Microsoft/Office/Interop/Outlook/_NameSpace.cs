/*
 * Declares part of Outlook's NameSpace COM interface for the add-in to use. Through it the add-in
 * reaches address lists, recipients, default folders, items by entry id, accounts and the current
 * profile name.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.CodeDom;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Permissions;
    using Microsoft.Win32;
    using IStream = System.Runtime.InteropServices.ComTypes.IStream;
    [ComImport]
    [TypeIdentifier()]
    [Guid("00063002-0000-0000-C000-000000000046")]
    public interface _NameSpace
    {
        [DispId(8461)]
        AddressLists AddressLists
        {
            [DispId(8461)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// RecipientName is passed as a BSTR and the result comes back as a Recipient interface.
        /// </summary>
        [DispId(8458)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Recipient CreateRecipient([In, MarshalAs(UnmanagedType.BStr)] string RecipientName);
        /// <summary>
        /// FolderType picks which of the profile's default folders is returned.
        /// </summary>
        [DispId(8459)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        MAPIFolder GetDefaultFolder([In] OlDefaultFolders FolderType);
        /// <summary>
        /// EntryIDStore may be omitted. The result is typed object over IDispatch, so callers cast
        /// it to the item type they expect, such as MailItem.
        /// </summary>
        [DispId(8457)]
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetItemFromID([In, MarshalAs(UnmanagedType.BStr)] string EntryIDItem, [In, Optional, MarshalAs(UnmanagedType.Struct)] object EntryIDStore);
        /// <summary>
        /// The profile's accounts, returned as an interface.
        /// </summary>
        [DispId(64208)]
        Accounts Accounts
        {
            [DispId(64208)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Name of the profile Outlook is running under, returned as a BSTR.
        /// </summary>
        [DispId(64213)]
        string CurrentProfileName
        {
            [DispId(64213)]
            [MethodImplAttribute(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
