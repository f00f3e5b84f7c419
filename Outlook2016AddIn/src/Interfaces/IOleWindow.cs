/*
 * COM interface for getting the native window handle behind an object.
 */
using System;
using System.Runtime.InteropServices;

namespace Outlook2016AddIn.Interfaces
{
    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        /// <summary>
        /// Without PreserveSig, a failing call throws a COMException rather than returning a code.
        /// </summary>
        void GetWindow(out IntPtr phwnd);
        void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
    }
}
