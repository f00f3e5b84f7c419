namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html selection object.
    /// </summary>
    [ComImport]
    [Guid("3050F25A-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeIdentifier]
    public interface IHTMLSelectionObject
    {
        /// <summary>
        /// The createrange.
        /// </summary>
        /// <returns>
        /// The System.Object.
        /// </returns>
        [DispId(1001)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object createRange();
    }
}
