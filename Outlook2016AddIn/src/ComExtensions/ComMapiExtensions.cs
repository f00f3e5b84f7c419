/*
 * Reads the raw bytes of an Outlook attachment through its underlying MAPI object instead of
 * through the Outlook object model. OpenDataContent takes the attachment's MAPIOBJECT as IAttach,
 * opens the binary data property as an IStream through OpenDataBinaryProperty and copies the whole
 * stream into a byte array. For embedded items whose binary property cannot be opened, it calls
 * OpenDataObjectProperty, which yields a message rather than a stream. Each helper turns the raw
 * interface pointer into a runtime wrapper and drops the raw reference, and OpenDataContent
 * releases every wrapper it obtained.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Outlook2016AddIn.ComExtensions
{
    /// <summary>
    /// Extensions with unsupported features.
    /// </summary>
    static class ComMapiExtensions
    {
        private const uint PidTagAttachDataObject = 0x3701000D;
        private const uint PidTagAttachDataBinary = 0x37010102;
        private const int MAPI_BEST_ACCESS = 0x10;
        private const int MAPI_CREATE = 0x2;
        private const int MAPI_MODIFY = 0x1;

        /// <summary>
        /// Static but not readonly because OpenProperty and QueryInterface take the GUID by ref.
        /// </summary>
        private static Guid IID_IStream = Guid.Parse("0000000c-0000-0000-C000-000000000046");
        private static Guid IID_IMessage = Guid.Parse("00020307-0000-0000-C000-000000000046");

        /// <summary>
        /// A maxBufferSize of 0 means no limit; otherwise an attachment larger than it yields null.
        /// Null is also returned on any COMException and when MAPIOBJECT is not an IAttach.
        /// </summary>
        public static byte[] OpenDataContent(this Microsoft.Office.Interop.Outlook.Attachment attachment,
            ulong maxBufferSize = 0)
        {
            byte[] data = null;
            IMessage im = null;
            IStream istm = null;
            IAttach imsoAttachment = null;

            try
            {
                imsoAttachment = attachment.MAPIOBJECT as IAttach;
                if (imsoAttachment != null)
                {
                    if (attachment.Type == Microsoft.Office.Interop.Outlook.OlAttachmentType.olEmbeddeditem)
                    {
                        // Embedded items try the binary property first with best access. Only when
                        // that fails does it fall back to opening the data object
                        // as a message, which gives no stream, so null is returned.
                        if (OpenDataBinaryProperty(imsoAttachment, 0, (uint)MAPI_BEST_ACCESS, out istm) != HRESULT.S_OK)
                        {
                            OpenDataObjectProperty(imsoAttachment, 0, (uint)MAPI_BEST_ACCESS, out im);
                        }
                    }
                    else
                    {
                        OpenDataBinaryProperty(imsoAttachment, 0, (uint)MAPI_BEST_ACCESS, out istm);
                    }

                    if (istm != null)
                    {
                        istm.Stat(out var statstg, 0);
                        // Example: with maxBufferSize 1024, a 2048-byte stream is skipped and data
                        // stays null, while a 512-byte stream is read.
                        if (maxBufferSize == 0 || maxBufferSize >= (ulong)statstg.cbSize)
                        {
                            data = new byte[statstg.cbSize];
                            // The whole stream is read in one call; passing IntPtr.Zero means the
                            // count of bytes read is not reported.
                            istm.Read(data, (int)statstg.cbSize, IntPtr.Zero);
                        }
                    }
                }

            }
            catch (COMException)
            { }
            finally
            {
                // Released in finally so the references are dropped even when a COM call threw.
                if (istm != null) Marshal.ReleaseComObject(istm);
                if (imsoAttachment != null) Marshal.ReleaseComObject(imsoAttachment);
                if (im != null) Marshal.ReleaseComObject(im);
            }
            return data;
        }

        private static HRESULT OpenDataObjectProperty(IAttach attach, uint interfaceOptions, uint flags, out IMessage message)
        {
            message = null;
            HRESULT hrInterfacePtr = HRESULT.S_FALSE;
            IntPtr pUnk = IntPtr.Zero;

            try
            {
                pUnk = Marshal.GetIUnknownForObject(attach);
                hrInterfacePtr = (HRESULT)Marshal.QueryInterface(
                    pUnk, ref IID_IMessage, out var ptrInterface);

                // An attachment object that itself answers IMessage is used directly; only
                // otherwise is the data object property opened.
                if (hrInterfacePtr != HRESULT.S_OK)
                {
                    hrInterfacePtr = (HRESULT)attach.OpenProperty(PidTagAttachDataObject, ref IID_IMessage, interfaceOptions,
                                                     flags, out ptrInterface);
                }
                if (hrInterfacePtr == HRESULT.S_OK)
                { // convert to message
                    message = Marshal.GetObjectForIUnknown(ptrInterface) as IMessage;
                    // The wrapper holds its own reference, so the raw pointer from QueryInterface
                    // or OpenProperty is released.
                    Marshal.Release(ptrInterface);
                }
            }
            finally
            {
                if (pUnk != IntPtr.Zero)
                {
                    // Drops the reference added by GetIUnknownForObject.
                    Marshal.Release(pUnk);
                }
            }
            return hrInterfacePtr;
        }

        private static HRESULT OpenDataBinaryProperty(IAttach attach, uint interfaceOptions, uint flags, out IStream stream)
        {
            stream = null;
            var hrInterfacePtr = (HRESULT)attach.OpenProperty(PidTagAttachDataBinary, ref IID_IStream, interfaceOptions,
                flags, out var ptrInterface);
            // Any other HRESULT leaves stream null and is returned to the caller, which can then
            // choose a fallback.
            if (hrInterfacePtr == HRESULT.S_OK)
            {
                // convert to stream
                stream = Marshal.GetObjectForIUnknown(ptrInterface) as IStream;
                Marshal.Release(ptrInterface);
            }
            return hrInterfacePtr;
        }
    }
}
