/*
 * COM interop declaration of the MSHTML IHTMLDocument2 interface that declares only the selection
 * property, which returns an IHTMLSelectionObject.
 */
namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html document 2.
    /// </summary>
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [TypeIdentifier]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        /// <summary>
        /// Gets the selection.
        /// </summary>
        [DispId(1017)]
        IHTMLSelectionObject selection
        {
            // InternalCall leaves the getter body to the runtime's COM bridge, and the result is
            // marshaled as an interface pointer under DispId 1017.
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1017)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
