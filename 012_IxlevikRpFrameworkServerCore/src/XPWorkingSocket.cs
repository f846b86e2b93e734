/*
 * Wraps a connected TCP socket as a message channel whose messages are delimited by a zero byte.
 * Reading is asynchronous: Start issues the first read, each completed read is split at zero
 * bytes, every complete message is raised through DataReceived as a stream positioned at its
 * start, and another read is issued until the peer closes or an error occurs. Send writes one
 * message that already carries its terminator, through the ZipChunkStream wrapper when the socket
 * was built with compress. Dispose, Start and Send share m_dataLock, and Close raises SocketClosed
 * only for the call that actually disposed the socket.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Communication;

namespace Ixlevik.RpFramework.Server.Core
{
	class XPWorkingSocket : IDisposable
	{
		private const int kRecvBufferSize = 4098; // 2 pages of 2048 (max supported by os)

		// Used as criteria for entire buffer
		private static string m_traceTraffic = "TRACE_TRAFFIC";
		
		/// <summary>
		/// Receives each complete message without its terminating zero byte; the handler gets its
		/// own MemoryStream, because a fresh buffer is started for the next message.
		/// </summary>
		public delegate void DataReceivedHandler (XPWorkingSocket i_socket, ref Stream i_data);
		public event DataReceivedHandler DataReceived;

		public delegate void CommunicationErrorHandler (XPWorkingSocket i_socket, Exception i_error);
		public event CommunicationErrorHandler CommunicationError;

		public delegate void SocketClosedHandler (XPWorkingSocket i_socket);
		public event SocketClosedHandler SocketClosed;

		#region Member variables
		private bool          m_disposed = false;
		private object        m_tag      = null;
		private Socket        m_socket   = null;
		private object        m_dataLock = new object ();
		private Stream        m_netstream = null;
		
		/// <summary>
		/// Target of each async read; m_stream keeps the bytes of a message still waiting for its
		/// zero terminator, across reads.
		/// </summary>
		private byte[]       m_recvBuffer = new byte[kRecvBufferSize];
		private MemoryStream m_stream = new MemoryStream ();
		#endregion
		#region Construction
		public XPWorkingSocket (Socket i_socket, bool compress)
		{
			m_socket = i_socket;

			// Set socket options. We will not be using tons of small amounts of data
			// and will NOT be flushing the stream, so, disable Nagle's algo...
			m_socket.SetSocketOption (
							SocketOptionLevel.Tcp,
							SocketOptionName.NoDelay,
							1 /*NOT Nagle */
							);

            try
            {
                // I don't know why this is needed, but it helped me catch a bug in an old version...
                m_socket.SetSocketOption (
                                SocketOptionLevel.Socket,
                                SocketOptionName.KeepAlive,
                                1
                                );
            }
            catch (SocketException e)
            {
                RpFramework.Logging.Log.Warning ("Attempt to set SocketOptionName.KeepAlive failed");
                RpFramework.Logging.Log.Warning (e);
            }

			// Finally, allocate the network stream
			m_netstream = new NetworkStream (m_socket, false);

			if (compress) {
				// Reads and writes then go through the wrapper, with the raw network stream
				// underneath.
				m_netstream = new ZipChunkStream (m_netstream, 65536, true);
			}
		}
		#endregion
		#region Other properties
		public object Tag { get { return m_tag; } set { m_tag = value; } }
		public Socket Socket {
			get { return m_socket; }
		}
		#endregion
		#region IDisposable Member

		public void Dispose ()
		{
			// Only the first call closes anything; later calls find m_disposed set.
			lock (m_dataLock) {
				if (!m_disposed) {
					m_disposed = true;

					m_netstream.Close ();

					// Shutdown is only attempted on a socket that is still connected.
					if (m_socket.Connected) {
						m_socket.Shutdown (SocketShutdown.Both);
					}
					m_socket.Close ();

					m_tag = null;
					m_socket = null;

					// The buffer is cleared, so Start must not read after disposal, which is why
					// it checks m_disposed first.
					m_recvBuffer = null;
				}
			}
		}
		#endregion
		#region Operational members

		/// <summary>
		/// Begins async socket reading.
		/// </summary>
		public void Start ()
		{
			lock (m_dataLock) {
				if (m_disposed) {
					throw new ObjectDisposedException (GetType().FullName);
				}
				
				// Only the first read is issued here; onDataReceived issues each following one.
				m_netstream.BeginRead (
							m_recvBuffer,
							0,
							m_recvBuffer.Length,
							new AsyncCallback (onDataReceived),
							this
							);
			}
		}

		/// <summary>
		/// Closes the socket and disposes all resources.
		/// </summary>
		public void Close ()
		{
			bool wasDisposed;
			// The lock covers both the flag read and Dispose, so only one concurrent Close sees
			// wasDisposed false; the event is raised outside the lock.
			lock (m_dataLock) {
				wasDisposed = m_disposed;
				Dispose ();
			}
			if (!wasDisposed && SocketClosed != null) {
				SocketClosed (this);
			}
		}

		public void Send (byte[] i_buffer)
		{
			// A message must be non-empty and end with the zero byte that the receiving side
			// splits on; otherwise ArgumentException is thrown before anything is sent.
			if (i_buffer == null || i_buffer.Length == 0 || i_buffer[i_buffer.Length - 1] != 0) {
				throw new ArgumentException ();
			}

			try {
				if (Log.TraceEnabled (m_traceTraffic)) {
					Log.Trace (
						m_traceTraffic,
						">>>> Response: \n\r" + new string (UTF8Encoding.UTF8.GetChars (i_buffer)));
				}

				lock (m_dataLock) {
					// After disposal the message is dropped silently instead of throwing.
					if (m_disposed) {
						return;
					}
					
					m_netstream.Write (i_buffer, 0, i_buffer.Length);
					m_netstream.Flush ();
				}
			} catch (Exception) {
				Close ();
				throw;
			}
		}

		private void onDataReceived (IAsyncResult i_asyn)
		{
			try {
				int count = m_netstream.EndRead (i_asyn);
				// A read of zero bytes means the peer closed the connection.
				if (count <= 0) {
					Close ();
				} else {
					accumulateSplitStream (m_recvBuffer, 0, count);
					
					// A DataReceived handler may have closed the socket, in which case no further
					// read is issued.
					if (m_disposed) {
						return;
					}					

					m_netstream.BeginRead (
							m_recvBuffer,
							0,
							m_recvBuffer.Length,
							new AsyncCallback (onDataReceived),
							this
							);
				}
			} catch (Exception e) {
				// Errors are ignored once the socket is disposed; otherwise subscribers hear of
				// the error before the socket is closed.
				if (m_disposed) {
					return;
				}
				if (CommunicationError != null) {
					CommunicationError (this, e);
				}
				
				Close ();
			}
		}

        /// <summary>
        /// Feeds bytes through the same splitting as network reads, so they join any partial
        /// message already buffered.
        /// </summary>
        internal void PushData(byte[] i_buffer)
        {
            accumulateSplitStream(i_buffer, 0, i_buffer.Length);
        }
  
		/// <summary>
		/// Example: with the bytes "AB\0CD", "AB" is raised as one message and "CD" stays in
		/// m_stream until a later zero byte arrives. Two zero bytes in a row raise an empty
		/// message, and a count of zero writes nothing.
		/// </summary>
		private void accumulateSplitStream (byte[] i_buffer, int i_offset, int i_count)
		{
			// Search for NULL in buffer
			int end = i_offset + i_count;
			int startOffset = i_offset;

			do {
				bool found = false;
				int nullPos = Array.IndexOf (i_buffer, (byte) 0, startOffset, end - startOffset);
				if (nullPos == -1) {
					nullPos = end;
				} else {
					found = true;
				}

				m_stream.Write (i_buffer, startOffset, nullPos - startOffset);
				startOffset = nullPos;

				if (found) {
					// Skips the terminator so it does not become part of the next message.
					startOffset++;
					// Completed reception; call subscribers.
					m_stream.Position = 0;

					Stream dataStream = m_stream;

					if (Log.TraceEnabled (m_traceTraffic)) {
						Log.Trace (
							m_traceTraffic,
							">>>> Request: \n\r" + new string (UTF8Encoding.UTF8.GetChars (m_stream.ToArray ()))
							);
					}

					// A new buffer is set before the handler runs, so the handler owns dataStream
					// and may replace it through ref without affecting later messages.
					m_stream = new MemoryStream ();
					if (DataReceived != null) {
						DataReceived (this, ref dataStream);
					}
				}
			} while (startOffset < end);
		}
		#endregion
	}
}
