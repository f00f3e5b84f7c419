/*
 * Exposes a byte array as a read-only COM IStream over a non-writable MemoryStream. Read, Seek and
 * Stat forward to that stream and write counts, positions and length into the optional out
 * pointers the caller passes. Commit and Revert do nothing, and every writing, sizing, locking,
 * copying or cloning call throws NotSupportedException. Dispose releases the memory stream.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace ControlsLibrary.Controls
{
    /// <summary>
    /// Read-only COM IStream over a byte array, handed to preview handlers that initialize from a
    /// stream.
    /// </summary>
    internal class StreamWrapper : IStream, IDisposable
    {
        private readonly MemoryStream stream;

        public StreamWrapper(byte[] content)
        {
            stream = new MemoryStream(content, false);
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            // Returns fewer bytes near the end, e.g. 10 bytes at position 8 with cb 4 gives 2, and
            // 0 at the end.
            var read = stream.Read(pv, 0, cb);
            // The count pointer is optional, so a zero pointer is skipped rather than written.
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            // The STREAM_SEEK_SET, CUR and END values 0, 1 and 2 match SeekOrigin Begin, Current
            // and End, so the cast maps them directly.
            var position = stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            // Only the type and size are filled in; names, times and flags stay at their defaults.
            pstatstg = new STATSTG { type = 2 /* STGTY_STREAM */, cbSize = stream.Length };
        }

        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten) => throw new NotSupportedException();

        public void SetSize(long libNewSize) => throw new NotSupportedException();

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) => throw new NotSupportedException();

        public void LockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();

        public void UnlockRegion(long libOffset, long cb, int dwLockType) => throw new NotSupportedException();

        public void Clone(out IStream ppstm) => throw new NotSupportedException();

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
