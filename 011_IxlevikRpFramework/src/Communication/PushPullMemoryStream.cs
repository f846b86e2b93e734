using System;
using System.IO;
using System.Threading;

namespace Ixlevik.RpFramework.Communication
{
    /// <summary>
    /// Implements a thread safe stream that uses an internal circular buffer for reading and writing.
    /// </summary>
	public class PushPullMemoryStream : Stream
	{
        /// <summary>
        /// The buffer is linear, not wrapped. Writes append at m_writePosition, reads consume from
        /// m_readPosition, and once more than FLUSHSIZE bytes have been read the unread data is
        /// moved to index 0.
        /// </summary>
        private const int BUFFERSIZE = 16384;
		object m_lock = new object();
		byte[] m_buffer = new byte[BUFFERSIZE];
        const int FLUSHSIZE = 8192;
		/// <summary>
		/// This is the absolute stream offset of m_buffer[0], so Length and Position count every
		/// byte ever written or read.
		/// </summary>
		long m_bufferStartPosition;
		int m_readPosition;
		int m_writePosition;
		/// <summary>
		/// Starts signaled because an empty buffer has room. Write resets it when the buffer is
		/// full, and Read sets it after compacting.
		/// </summary>
		ManualResetEvent m_spaceReleased = new ManualResetEvent(true);
		bool m_writingClosed;
		/// <summary>
		/// Set whenever data is written or writing is closed. Read resets it only when it finds no
		/// data and writing still open.
		/// </summary>
		ManualResetEvent m_writeEvent = new ManualResetEvent(false);
		/// <summary>
		/// These hold the threads that last read and wrote, and serve only to reject using one
		/// thread for both.
		/// </summary>
		Thread m_readerThread;
		Thread m_writerThread;
		uint m_id;
		bool m_isRequest;

        /// <summary>
        /// In charge to create a PushPullMemoryStream instance.
        /// </summary>
        /// <param name="id">The id instance.</param>
        /// <param name="isRequest">It is request or not.</param>
		internal PushPullMemoryStream(uint id, bool isRequest)
		{
			m_id = id;
            m_isRequest = isRequest;
		}

        /// <summary>
        /// Gets the id.
        /// </summary>
        public uint Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Gets whether it is request or not.
        /// </summary>
        public bool IsRequest
        {
            get { return m_isRequest; }
        }

        /// <summary>
        /// Gets whether it is response or not.
        /// </summary>
        public bool IsResponse
        {
            get { return !m_isRequest; }
        }

        /// <summary>
        /// Stream can read or not.
        /// </summary>
		public override bool CanRead
		{
			get { return true; }
		}

        /// <summary>
        /// Get whether the seek is available.
        /// </summary>
		public override bool CanSeek
		{
			get { return false; }
		}

        /// <summary>
        /// Get whether the time out is available.
        /// </summary>
		public override bool CanTimeout
		{
			get { return false; }
		}

        /// <summary>
        /// Get whether it can write or not.
        /// </summary>
		public override bool CanWrite
		{
			get { return true; }
		}

        /// <summary>
        /// Get the byte length of write buffer.
        /// </summary>
		public override long Length
		{
			get
			{
				lock (m_lock)
				{
					// This is the total number of bytes written since creation, not the number
					// currently buffered.
					return m_bufferStartPosition + m_writePosition;
				}
			}
		}

        /// <summary>
        /// Get or set the position in buffer.
        /// </summary>
		public override long Position
		{
			get
			{
				lock (m_lock)
				{
					return m_bufferStartPosition + m_readPosition;
				}
			}
			set
			{
				throw new NotSupportedException("Position is not supported.");
			}
		}

        /// <summary>
        /// Close the current stream and releases any resources.
        /// This method is guaranteed to flush any internal buffer of its descendents.
        /// </summary>
		public override void Close()
		{
			base.Close();
			lock (m_lock)
			{
				m_writingClosed = true;
				// This wakes a blocked reader, which returns the remaining buffered data and then
				// 0. Any later Write throws IOException.
				m_writeEvent.Set();
				m_spaceReleased.Set();
			}
		}

        /// <summary>
        /// Write the bytes in buffer synchronously.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
        /// <param name="count">The number of bytes to be written to the current stream.</param>
        public override void Write(byte[] buffer, int offset, int count)
		{
			lock (m_lock)
			{
				m_writerThread = Thread.CurrentThread;
				// Write waits on a full buffer until Read frees space, and Read waits on an empty
				// one until Write adds data. One thread doing both would wait on itself.
				if (ReferenceEquals(m_readerThread, m_writerThread))
				{
					throw new InvalidOperationException("Reading and writing must be made in different threads.");
				}
			}
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer==null");
			}
			if (offset + count > buffer.Length)
			{
				throw new ArgumentException("offset+count>buffer.Length");
			}
			while (true)
			{
				// The wait happens outside the lock so Read can take the lock and free space.
				m_spaceReleased.WaitOne();
				lock (m_lock)
				{
					if (m_writingClosed)
					{
						throw new IOException("Writing is closed.");
					}
					if (m_writePosition == m_buffer.Length)
					{
						// Buffer overflow - wait for space release
						m_spaceReleased.Reset();
						continue;
					}
					int cnt = count;
					// With m_writePosition 15000 and count 3000, 1384 bytes go in now and the
					// other 1616 wait for Read to free space.
					if (m_writePosition + count > m_buffer.Length)
					{
						cnt = m_buffer.Length - m_writePosition;
					}
					Array.Copy(buffer, offset, m_buffer, m_writePosition, cnt);
					offset += cnt;
					count -= cnt;
					m_writePosition += cnt;
					// unblock reading
					m_writeEvent.Set();
					if (count == 0)
					{
						// finished writing
						break;
					}
				}
			}
		}

        /// <summary>
        /// Clear all buffers for this stream causing any buffered data to be written to the underlying device.
        /// Note: Currently, this implementation does not require Flushing.
        /// </summary>
		public override void Flush()
		{
			// nothing to do
		}

        /// <summary>
        /// Read count bytes from the current stream and advances the position within the stream by the number of bytes read.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and
        ///     (offset + count - 1) replaced by the bytes read from the current source.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
        /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
        /// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested
        /// if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
        public override int Read(byte[] buffer, int offset, int count)
		{
			lock (m_lock)
			{
				m_readerThread = Thread.CurrentThread;
				if (ReferenceEquals(m_readerThread, m_writerThread))
				{
					throw new InvalidOperationException("Reading and writing must be made in different threads.");
				}
			}
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer==null");
			}
			if (offset + count > buffer.Length)
			{
				throw new ArgumentException("offset+count>buffer.Length");
			}
			while (true)
			{
				m_writeEvent.WaitOne();
				lock (m_lock)
				{
					if (m_readPosition == m_writePosition)
					{
						if (m_writingClosed)
						{
							// End of stream - no more data to be written
							return 0;
						}
						// No more data yet available for reading - wait again
						m_writeEvent.Reset();
						continue;
					}
					int avail = m_writePosition - m_readPosition;
					// Returns as soon as any data is available, possibly fewer than count bytes.
					// Callers needing an exact amount must loop.
					if (avail < count)
					{
						count = avail;
					}
					Array.Copy(m_buffer, m_readPosition, buffer, offset, count);
					m_readPosition += count;
					// With m_readPosition 9000 and m_writePosition 12000, the 3000 unread bytes
					// move to index 0, m_writePosition becomes 3000 and m_bufferStartPosition
					// grows by 9000.
					if (m_readPosition > FLUSHSIZE)
					{
						Array.Copy(m_buffer, m_readPosition, m_buffer, 0, m_buffer.Length - m_readPosition);
						m_writePosition -= m_readPosition;
						m_bufferStartPosition += m_readPosition;
						m_readPosition = 0;
						// Signal space release
						m_spaceReleased.Set();
					}
					return count;
				}
			}
		}

        /// <summary>
        /// Not supported - throws NotSupportedException.
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException("Seek is not supported");
		}

        /// <summary>
        /// Not supported - throws NotSupportedException.
        /// </summary>
        /// <param name="value"></param>
		public override void SetLength(long value)
		{
			throw new NotSupportedException("SetLength is not supported");
		}
	}
}
