namespace mshtml
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html document object; late bound, so only the members used here are declared.
    /// </summary>
    [ComImport]
    [Guid("3050F55F-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface HTMLDocument
    {
        /// <summary>
        /// Gets the body.
        /// </summary>
        [DispId(1004)]
        IHTMLElement body
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1004)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
