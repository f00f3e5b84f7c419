namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html event obj.
    /// </summary>
    [ComImport]
    [Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeIdentifier]
    public interface IHTMLEventObj
    {
        /// <summary>
        /// Gets the return value.
        /// </summary>
        [DispId(1007)]
        object returnValue
        {
            // Marshalled as a VARIANT (UnmanagedType.Struct), so any boxed value can be read or
            // written; DispId 1007 must match MSHTML.
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Struct)]
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether cancel bubble.
        /// </summary>
        [DispId(1008)]
        bool cancelBubble
        {
            // Setting cancelBubble to true stops MSHTML from passing the event on to parent
            // elements; DispId 1008 must match MSHTML.
            [DispId(1008)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1008)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }
    }
}
