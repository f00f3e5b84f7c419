namespace mshtml
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html document events 2.
    /// </summary>
    [ComImport]
    [Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface HTMLDocumentEvents2
    {
        /// <summary>
        /// The onclick.
        /// </summary>
        /// <param name="pEvtObj">
        /// The p evt obj.
        /// </param>
        /// <returns>
        /// The System.Boolean.
        /// </returns>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        [DispId(-600)]
        bool onclick([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

        /// <summary>
        /// The onreadystatechange.
        /// </summary>
        /// <param name="pEvtObj">
        /// The p evt obj.
        /// </param>
        [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
        [DispId(-609)]
        void onreadystatechange([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
    }

    /// <summary>
    /// The html document events 2_event.
    /// </summary>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_Event")]
    [ComEventInterface(typeof(HTMLDocumentEvents2), typeof(HTMLDocumentEvents2))]
    [ComImport]
    [Guid("3050F613-98B5-11CF-BB82-00AA00BDCE0B")]
    public interface HTMLDocumentEvents2_Event
    {
        /// <summary>
        /// The onclick.
        /// </summary>
        event HTMLDocumentEvents2_onclickEventHandler onclick;

        /// <summary>
        /// The onreadystatechange.
        /// </summary>
        event HTMLDocumentEvents2_onreadystatechangeEventHandler onreadystatechange;
    }

    /// <summary>
    /// The html document events 2_onclick event handler.
    /// </summary>
    /// <param name="pEvtObj">
    /// The p evt obj.
    /// </param>
    /// <returns>
    /// The System.Boolean.
    /// </returns>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_onclickEventHandler")]
    public delegate bool HTMLDocumentEvents2_onclickEventHandler([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);

    /// <summary>
    /// The html document events 2_onreadystatechange event handler.
    /// </summary>
    /// <param name="pEvtObj">
    /// The p evt obj.
    /// </param>
    [TypeIdentifier("3050f1c5-98b5-11cf-bb82-00aa00bdce0b", "mshtml.HTMLDocumentEvents2_onreadystatechangeEventHandler")]
    public delegate void HTMLDocumentEvents2_onreadystatechangeEventHandler([In][MarshalAs(UnmanagedType.Interface)] IHTMLEventObj pEvtObj);
}
