/*
 * Wraps a connection stream so that bytes written are deflated in chunks and bytes read are
 * inflated from them. Writes collect in a pending buffer under the write lock. A full buffer, a
 * Flush or a Dispose turns the pending bytes into one framed chunk on the connection. Reads, under
 * a separate lock, pull one whole chunk at a time and serve callers from it until it is used up.
 * Because the two locks are separate, a blocked receive does not hold up a send. Running totals of
 * payload bytes feed the compression rates.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;

namespace Ixlevik.RpFramework.Communication
{
    /// <summary>
    /// Compressed connection used once a client opens with the byte 0xAB. What is written is sent
    /// on Flush (or whenever chunkSize bytes are pending) as chunks: compressed length and original
    /// length, both 4-byte big-endian, then the deflated bytes. Reads return the inflated data of
    /// the chunks in order.
    /// </summary>
    public class ZipChunkStream : Stream
    {
        private readonly Stream m_stream;
        private readonly int m_chunkSize;
        private readonly bool m_owns;
        /// <summary>
        /// Original bytes not yet sent; Write sends as soon as this reaches m_chunkSize, so it
        /// never holds more than that.
        /// </summary>
        private readonly MemoryStream m_pending = new MemoryStream();
        private readonly object m_writeLock = new object();
        private readonly object m_readLock = new object();
        /// <summary>
        /// The current inflated chunk and the offset of its next unread byte; starting empty makes
        /// the first Read fetch a chunk.
        /// </summary>
        private byte[] m_chunk = new byte[0];
        private int m_chunkPos;
        /// <summary>
        /// Makes Dispose flush and close only once.
        /// </summary>
        private bool m_closed;

        /// <summary>
        /// These count only deflated and original payload bytes; the 8-byte chunk headers are not
        /// included.
        /// </summary>
        private long m_writeTotalCompressed;
        private long m_writeTotalDecompressed;
        private long m_readTotalCompressed;
        private long m_readTotalDecompressed;

        /// <param name="stream">The connection.</param>
        /// <param name="chunkSize">Most original bytes in one chunk.</param>
        /// <param name="owns">Close the connection when this stream is closed.</param>
        public ZipChunkStream(Stream stream, int chunkSize, bool owns)
        {
            m_stream = stream;
            m_chunkSize = chunkSize;
            m_owns = owns;
        }

        public long WriteTotalCompressed { get { return m_writeTotalCompressed; } }
        public long WriteTotalDecompressed { get { return m_writeTotalDecompressed; } }
        public long ReadTotalCompressed { get { return m_readTotalCompressed; } }
        public long ReadTotalDecompressed { get { return m_readTotalDecompressed; } }

        /// <summary>
        /// Original bytes per compressed byte sent; 0 before anything is sent.
        /// </summary>
        public double WriteCompressionRate
        {
            // For example, 1000 original bytes sent as 250 compressed bytes give 4.0.
            get { return m_writeTotalCompressed == 0 ? 0 : (double)m_writeTotalDecompressed / m_writeTotalCompressed; }
        }

        public double ReadCompressionRate
        {
            get { return m_readTotalCompressed == 0 ? 0 : (double)m_readTotalDecompressed / m_readTotalCompressed; }
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }

        public override long Length
        {
            get { throw new NotSupportedException("Length is not supported."); }
        }

        public override long Position
        {
            get { throw new NotSupportedException("Position is not supported."); }
            set { throw new NotSupportedException("Position is not supported."); }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (m_writeLock)
            {
                while (count > 0)
                {
                    // Takes only what still fits in the current chunk. With chunkSize 4096, 4000
                    // pending and 300 written, 96 bytes complete the chunk, it is sent, and the
                    // other 204 start the next one. chunkSize must be positive, or amount stays 0
                    // and the loop does not end.
                    int amount = Math.Min(count, m_chunkSize - (int)m_pending.Length);
                    m_pending.Write(buffer, offset, amount);
                    offset += amount;
                    count -= amount;
                    // A full chunk goes out at once; a partial chunk waits for Flush or Dispose.
                    if (m_pending.Length >= m_chunkSize)
                        SendChunk();
                }
            }
        }

        public override void Flush()
        {
            lock (m_writeLock)
            {
                // An empty buffer produces no chunk, but the connection itself is still flushed.
                if (m_pending.Length > 0)
                    SendChunk();
                m_stream.Flush();
            }
        }

        private void SendChunk()
        {
            // leaveOpen is true so that packed stays usable after the DeflateStream is disposed;
            // that disposal writes the final compressed block before packed.Length is read.
            MemoryStream packed = new MemoryStream();
            using (DeflateStream deflate = new DeflateStream(packed, CompressionMode.Compress, true))
            {
                // GetBuffer can be longer than the data, so the count comes from Length.
                deflate.Write(m_pending.GetBuffer(), 0, (int)m_pending.Length);
            }
            // Compressed length first, then original length, matching the offsets 0 and 4 that
            // ReadChunk reads.
            WriteInt((int)packed.Length);
            WriteInt((int)m_pending.Length);
            m_stream.Write(packed.GetBuffer(), 0, (int)packed.Length);
            m_writeTotalCompressed += packed.Length;
            m_writeTotalDecompressed += m_pending.Length;
            // Empties the buffer and keeps its capacity for the next chunk.
            m_pending.SetLength(0);
        }

        private void WriteInt(int value)
        {
            // Big-endian on any machine: 300 becomes the bytes 00 00 01 2C.
            byte[] data = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(value));
            m_stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Blocks until a chunk arrives; returns 0 once the connection ends between chunks.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (m_readLock)
            {
                // Loops so that a chunk whose original length is 0 is skipped instead of being
                // returned as a 0-byte read, which would look like end of stream.
                while (m_chunkPos == m_chunk.Length)
                {
                    if (!ReadChunk())
                        return 0;
                }
                // A single Read never crosses a chunk boundary, so it may return fewer bytes than
                // count even when more data follows.
                int amount = Math.Min(count, m_chunk.Length - m_chunkPos);
                Buffer.BlockCopy(m_chunk, m_chunkPos, buffer, offset, amount);
                m_chunkPos += amount;
                return amount;
            }
        }

        private bool ReadChunk()
        {
            byte[] header = new byte[8];
            int got = ReadFully(header);
            // No header bytes at all means the peer ended cleanly between chunks; a partial header
            // is an error.
            if (got == 0)
                return false;
            if (got < header.Length)
                throw new EndOfStreamException("Connection closed inside a compressed chunk header.");

            int packedLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 0));
            int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(header, 4));
            byte[] packed = new byte[packedLength];
            if (ReadFully(packed) < packedLength)
                throw new EndOfStreamException("Connection closed inside a compressed chunk.");

            byte[] chunk = new byte[length];
            using (DeflateStream inflate = new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress))
            {
                int done = 0;
                // Inflates until exactly the original length is filled; any inflated data beyond
                // that length is not read.
                while (done < length)
                {
                    int n = inflate.Read(chunk, done, length - done);
                    if (n <= 0)
                        throw new InvalidDataException("Compressed chunk is shorter than its header says.");
                    done += n;
                }
            }
            // The totals and the current chunk change only after the whole chunk has been read and
            // inflated, so an exception leaves the previous state as it was.
            m_readTotalCompressed += packedLength;
            m_readTotalDecompressed += length;
            m_chunk = chunk;
            m_chunkPos = 0;
            return true;
        }

        /// <summary>
        /// Returns fewer bytes than data.Length only when the connection ends first.
        /// </summary>
        private int ReadFully(byte[] data)
        {
            int done = 0;
            while (done < data.Length)
            {
                int n = m_stream.Read(data, done, data.Length - done);
                if (n <= 0)
                    break;
                done += n;
            }
            return done;
        }

        /// <summary>
        /// Runs Read on a pool thread. Stream's own BeginRead would hold the lock that BeginWrite
        /// (WriteAsync) also takes, so a pending receive would stop every asynchronous send.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            // Passing state makes it the task's AsyncState, and Task itself serves as the
            // IAsyncResult.
            Task<int> task = Task.Factory.StartNew(s => Read(buffer, offset, count), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            try
            {
                return ((Task<int>)asyncResult).Result;
            }
            catch (AggregateException ex)
            {
                // Unwraps the AggregateException that Result throws, so callers see the original
                // exception, for example an EndOfStreamException.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Sends what is pending, then closes the connection if this stream owns it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && !m_closed)
                {
                    m_closed = true;
                    try
                    {
                        Flush();
                    }
                    finally
                    {
                        // In a finally block, so an owned connection is closed even if the final
                        // Flush throws.
                        if (m_owns)
                            m_stream.Close();
                    }
                }
            }
            finally
            {
                // Stream's own disposal runs on every path, including a second Dispose call.
                base.Dispose(disposing);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seek is not supported.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("SetLength is not supported.");
        }
    }
}
