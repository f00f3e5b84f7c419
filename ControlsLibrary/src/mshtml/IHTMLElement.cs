namespace mshtml
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html element; late bound, so only the members used here are declared.
    /// </summary>
    [ComImport]
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface IHTMLElement
    {
        /// <summary>
        /// Gets the style.
        /// </summary>
        [DispId(-2147418038)]
        IHTMLStyle style
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(-2147418038)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
