namespace mshtml
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The html document, base of IHTMLDocument2.
    /// </summary>
    [ComImport]
    [Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    public interface IHTMLDocument
    {
    }
}
