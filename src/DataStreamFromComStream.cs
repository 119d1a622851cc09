using System;
using System.IO;

using Microsoft.VisualStudio.OLE.Interop;

namespace SysaVia.PlasticVSPackage
{
    /// <summary>
    /// A Stream over an OLE IStream, so the user options can be read and written with the usual
    /// readers and writers. It does not own the OLE stream: whoever gave it releases it.
    /// </summary>
    public class DataStreamFromComStream : Stream
    {
        // Stat without the element name, which the caller would have to free.
        const uint STATFLAG_NONAME = 1;

        public DataStreamFromComStream(IStream comStream)
        {
            mComStream = comStream;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get
            {
                STATSTG[] stat = new STATSTG[1];
                mComStream.Stat(stat, STATFLAG_NONAME);
                return (long)stat[0].cbSize.QuadPart;
            }
        }

        public override long Position
        {
            get { return Seek(0, SeekOrigin.Current); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        // OLE streams write through, so there is nothing to flush.
        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // IStream.Read fills its array from the start, so an offset needs a second buffer.
            byte[] data = offset == 0 ? buffer : new byte[count];
            uint read;
            mComStream.Read(data, (uint)count, out read);
            if (data != buffer)
                Array.Copy(data, 0, buffer, offset, (int)read);
            return (int)read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            byte[] data = buffer;
            if (offset != 0)
            {
                data = new byte[count];
                Array.Copy(buffer, offset, data, 0, count);
            }
            uint written;
            mComStream.Write(data, (uint)count, out written);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            LARGE_INTEGER move = new LARGE_INTEGER();
            move.QuadPart = offset;
            ULARGE_INTEGER[] newPosition = new ULARGE_INTEGER[1];
            // SeekOrigin has the values of STREAM_SEEK_SET, STREAM_SEEK_CUR and STREAM_SEEK_END.
            mComStream.Seek(move, (uint)origin, newPosition);
            return (long)newPosition[0].QuadPart;
        }

        public override void SetLength(long value)
        {
            ULARGE_INTEGER size = new ULARGE_INTEGER();
            size.QuadPart = (ulong)value;
            mComStream.SetSize(size);
        }

        IStream mComStream;
    }
}
