namespace mshtml
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html style; late bound, so only the members used here are declared.
    /// </summary>
    [ComImport]
    [Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface IHTMLStyle
    {
        /// <summary>
        /// Sets the font family.
        /// </summary>
        [DispId(-2147413094)]
        string fontFamily
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(-2147413094)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Sets the font size (a VARIANT: a number or a CSS length).
        /// </summary>
        [DispId(-2147413093)]
        object fontSize
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(-2147413093)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }
    }
}
