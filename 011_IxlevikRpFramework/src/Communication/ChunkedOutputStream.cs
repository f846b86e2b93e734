/*
 * Splits written bytes into framed chunks on a shared destination stream, so several request and
 * response streams can be multiplexed over one connection. Bytes collect in a memory buffer of at
 * most 16 KiB. When it fills, _Flush emits one frame: a 2-byte 0xBEEF marker, the 4-byte id, a
 * flag byte (1 for request, 0 for response) and a 4-byte length, all big-endian, followed by the
 * payload. Close sends any remainder and then an end frame with length -1 and no payload. Each
 * frame is written under a lock on the destination stream, so frames from different instances
 * never interleave.
 */
using System;
using System.IO;
using System.Net;

namespace Ixlevik.RpFramework.Communication
{
    public class ChunkedOutputStream : Stream
    {
        /// <summary>
        /// The capacity leaves headroom above one chunk, because the Write loop never lets the
        /// buffer grow past CHUNKSIZE.
        /// </summary>
        private MemoryStream m_stream = new MemoryStream(ChunkedOutputStream.CHUNKSIZE + 64);
        private Stream m_dstStream;
        private uint m_id;
        private long m_sentBytes = 0L;
        private bool m_isRequest = false;
        private bool m_closed = false;
        private DateTime m_dt = DateTime.Now;

        /// <summary>
        /// Request ids start with the high bit set and increase under a static lock, one per
        /// request stream; response streams reuse the id they are given instead.
        /// </summary>
        private static uint ms_idCount = 0x80000000;

        public ChunkedOutputStream(Stream dstStream)
        {
            m_dstStream = dstStream;
            // Only this constructor marks the stream as a request, which puts the flag byte 1 into
            // every frame it writes.
            m_isRequest = true;

            lock (typeof(ChunkedOutputStream))
            {
                m_id = ms_idCount++;
            }
        }

        public ChunkedOutputStream(Stream dstStream, uint id)
        {
            m_dstStream = dstStream;
            m_id = id;
        }

        public bool IsRequest
        {
            get { return m_isRequest; }
        }

        public bool IsResponse
        {
            get { return !m_isRequest; }
        }

        public uint Id
        {
            get { return m_id; }
        }

        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanTimeout
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { throw new NotSupportedException("Length is not supported."); }
        }

        public override long Position
        {
            get { throw new NotSupportedException("Position is not supported."); }
            set { throw new NotSupportedException("Position is not supported."); }
        }

        public override void Close()
        {
            lock (m_dstStream)
            {
                if (m_closed)
                    return;

                // Pending bytes must go out before m_closed is set, because _Flush returns early
                // once the stream is closed; a second Close returns at the check above.
                _Flush();
                Write((UInt16)ChunkedOutputStream.StartMarker);
                Write((int)m_id);
                m_dstStream.WriteByte(m_isRequest ? (byte)1 : (byte)0);
                // A length of -1 with no payload after it marks the end of the stream for this id.
                Write(-1);
                m_dstStream.Flush();

                m_closed = true;
                base.Close();
                m_stream.Close();
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Example: 20000 bytes written into an empty buffer put 16384 in on the first pass.
            // The next pass finds the buffer full and sends it as one frame. The other 3616 bytes
            // stay buffered until the buffer fills again or Close runs, since Flush() does
            // nothing.
            while (count > 0)
            {
                if (m_stream.Length >= ChunkedOutputStream.CHUNKSIZE)
                {
                    _Flush();
                }

                int space = ChunkedOutputStream.CHUNKSIZE - (int)m_stream.Length;
                int amount = Math.Min(count, space);
                m_stream.Write(buffer, offset, amount);
                offset += amount;
                count -= amount;
            }
        }

        private const int CHUNKSIZE = 16 * 1024;
        public const UInt16 StartMarker = 0xBEEF;

        public override void Flush()
        {

        }

        private void _Flush()
        {
            lock (m_dstStream)
            {
                if (m_closed)
                    return;

                byte[] data = m_stream.ToArray();
                if (data.Length > 0)
                {
                    Write((UInt16)ChunkedOutputStream.StartMarker);
                    Write((int)m_id);
                    m_dstStream.WriteByte(m_isRequest ? (byte)1 : (byte)0);
                    Write(data.Length);
                    m_dstStream.Write(data, 0, data.Length);
                    m_dstStream.Flush();
                    m_stream.Position = 0;
                    m_stream.SetLength(0);
                    m_sentBytes += data.Length;
                }
            }
        }

        private void Write(UInt16 val)
        {
            // The cast to Int16 selects the 16-bit HostToNetworkOrder overload, so 0xBEEF goes out
            // as the bytes 0xBE, 0xEF.
            Int16 nwVal = IPAddress.HostToNetworkOrder((Int16)val);
            byte[] data = BitConverter.GetBytes(nwVal);
            m_dstStream.Write(data, 0, data.Length);
        }

        private void Write(int val)
        {
            int nwVal = IPAddress.HostToNetworkOrder(val);
            byte[] data = BitConverter.GetBytes(nwVal);
            m_dstStream.Write(data, 0, data.Length);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Read is not supported");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seek is not supported");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("SetLength is not supported");
        }
    }
}
