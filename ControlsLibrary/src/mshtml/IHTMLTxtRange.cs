namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html txt range.
    /// </summary>
    [ComImport]
    [Guid("3050F220-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeIdentifier]
    public interface IHTMLTxtRange
    {
        /// <summary>
        /// The query command supported.
        /// </summary>
        /// <param name="cmdID">
        /// The cmd id.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [DispId(1027)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool queryCommandSupported([In][MarshalAs(UnmanagedType.BStr)] string cmdID);

        /// <summary>
        /// The exec command.
        /// </summary>
        /// <param name="cmdID">
        /// The cmd id.
        /// </param>
        /// <param name="showUI">
        /// The show ui.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [DispId(1033)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        bool execCommand([In][MarshalAs(UnmanagedType.BStr)] string cmdID, [In][Optional][DefaultParameterValue(false)] bool showUI, [In][Optional][MarshalAs(UnmanagedType.Struct)] object value);
    }
}
