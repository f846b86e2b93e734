/*
 * Moves a stream's contents to or from the server in blocks, using chained asynchronous calls
 * whose callbacks each issue the next call. An Id of 0 means an upload: a transfer context is
 * created on the server, its id is stored, and sendBlock reads and writes blocks until the stream
 * is exhausted. A non-zero Id means a download: continueRecv writes each block it receives and
 * requests the next one until an empty block arrives. Every path ends by setting m_event, after
 * storing any error for WaitOne to rethrow. lock(this) keeps the start methods and the callbacks
 * from running at the same time.
 */
using System;
using System.Threading;
using System.IO;
using Ixlevik.RpFramework.stubs;
using Ixlevik.RpFramework.Client.Marshaller;

namespace Ixlevik.RpFramework.Client
{
	public class FileTransferCancelException : ClientException
	{
		internal FileTransferCancelException(string i_msg) : base(i_msg)	{}
	}

	public class RemoteFile : IRemoteFile
	{
		/// <summary>
		/// 64 KiB; all constructors reset the static BufferSize to this value, so any new value is
		/// shared by every instance until the next construction.
		/// </summary>
		public const Int32 kDefaultBufferSize = 65536;
		#region Properties
		public static Int32 BufferSize { get;set; }
		public Int64 Length
		{
			get
			{
				// A value set through SetLength takes precedence over the stream's own length; -1
				// means none has been set.
				if (m_length != -1)
				{
					return m_length;
				}
				return m_stream.Length;
			}
		}

		public void SetLength(Int64 i_length)
		{
			m_length = i_length;
		}

		public Int64 Position
		{
			get { return m_stream.Position; }
		}

		public string Source
		{
			get { return m_source; }
			set { m_source = value; }
		}

		public Stream Stream
		{
			get { return m_stream; }
		}

		public Int64 Id
		{
			get { return m_id; }
			set { m_id = value; }
		}
		#endregion
		#region constructors
		public RemoteFile(ITransactionContext i_context)
		{
			m_context = i_context;
			// The own memory stream is kept open, so the received data can still be read.
			m_stream = new MemoryStream();
			m_ownStream = false;
			BufferSize = kDefaultBufferSize;
		}
		public RemoteFile(ITransactionContext i_context, Stream i_stream)
		{
			m_context = i_context;
			m_stream = i_stream;
			BufferSize = kDefaultBufferSize;
		}
		public RemoteFile(ITransactionContext i_context, Stream i_stream, bool i_own)
		{
			m_context = i_context;
			m_stream = i_stream;
			m_ownStream = i_own;
			BufferSize = kDefaultBufferSize;
		}
		#endregion
		#region public methods
		public void WaitOne()
		{
			lock(this)
			{
				// Starts the transfer only if no start method has run yet; after that it only
				// waits.
				if(!m_started && m_id == 0)
					StartSend();
				else if (!m_started && m_id != 0)
					StartRecv();
			}
			m_event.WaitOne();
			if (m_exception != null)
				throw m_exception;
		}

		internal void StartSend()
		{
			lock (this)
			{
				m_started = true;
				// Forces the upload path; the server returns the real id through onStarted.
				m_id = 0;
				m_event.Reset();
				m_exception = null;
				XProtocolObject._CreateFileTransferContext(Source, m_id, onStarted, m_context);
			}
		}

		public void Send()
		{
			StartSend();
			WaitOne();
		}

		internal void StartRecv()
		{
			lock (this)
			{
				m_started = true;
				m_exception = null;
				m_event.Reset();
				string s = "";
				// The first read sends an empty source; each later read passes on the source that
				// the previous block returned.
				XProtocolObject._ReadFileBlock(m_id, BufferSize, s, null, continueRecv, m_context);
			}
		}
		#endregion

		#region private methods
		private void onStarted(object[] i_argv, ClientException i_exception)
		{
			lock (this)
			{
				if (i_exception != null)
				{
					if (m_ownStream)
						m_stream.Dispose();

					m_exception = i_exception;
					m_event.Set();
					return;
				}
				// The server's transfer id becomes the handle that every later block write uses.
				m_id = (Int64)i_argv[0];
				sendBlock();
			}
		}

		private void continueSend(object[] i_argv, ClientException i_exception)
		{
			lock (this)
			{
				if (i_exception != null)
				{
					if (m_ownStream)
						m_stream.Dispose();

					m_exception = i_exception;
					m_event.Set();
					return;
				}
				sendBlock();
			}
		}

		private void continueRecv(object[] i_argv, ClientException i_exception)
		{
			lock (this)
			{
				try
				{
					if (i_exception != null)
					{
						if (m_ownStream)
							m_stream.Dispose();
						m_exception = i_exception;
						m_event.Set();
						return;
					}

					string source = (string)i_argv[0];
					byte[] data = (byte[])i_argv[1];
					Source = source;

					// An empty block marks the end of the download.
					if (data.Length != 0)
					{
						m_stream.Write(data, 0, data.Length);

						if (ProgressEvent != null)
							if (!ProgressEvent(this, Position))
							{
								XProtocolObject._CloseFileTransferContext(m_id, null, m_context);
								throw new FileTransferCancelException("file receiving was canceled.");
							}

						XProtocolObject._ReadFileBlock(m_id, BufferSize, source, null, continueRecv, m_context);
					}
					else
					{
						if (m_ownStream)
							m_stream.Dispose();
						m_event.Set();
					}
				}
				catch (Exception e)
				{
					if (m_ownStream)
						m_stream.Dispose();
					m_exception = e;
					m_event.Set();
				}
			}
		}

		private void sendBlock()
		{
			try
			{
				if (m_buffer == null)
					m_buffer = new byte[BufferSize];
				// Example: a 150,000-byte stream with a 65,536-byte buffer is sent as 65,536,
				// 65,536 and 18,928 bytes, and a read of 0 then finishes the transfer.
				int read = m_stream.Read(m_buffer, 0, m_buffer.Length);
				if (read > 0)
				{
					// The copy sends exactly the bytes read, because the buffer is reused for each
					// block.
					byte[] d = new byte[read];
					Array.Copy(m_buffer, d, d.Length);

					if (ProgressEvent != null)
						if (!ProgressEvent(this, Position))
						{
							XProtocolObject._CloseFileTransferContext(m_id, null, m_context);
							throw new FileTransferCancelException("file sending was canceled.");
						}

					// continueSend runs when the write completes and reads the next block, which
					// makes the loop.
					m_context.XPServerRemote._WriteFileBlock(m_id, d, continueSend);
				}
				else
				{
					if (m_ownStream)
						m_stream.Dispose();
					m_event.Set();
				}
			}
			catch (Exception e)
			{
				if (m_ownStream)
					m_stream.Dispose();
				m_exception = e;
				m_event.Set();
			}
		}

		public event ProgressHandler ProgressEvent;

		#endregion

		#region private members

		private ManualResetEvent m_event = new ManualResetEvent(false);
		private ITransactionContext m_context;
		private Stream m_stream;
		private Int64 m_id;
		private Int64 m_length = -1;
		/// <summary>
		/// Streams marked as owned are disposed when the transfer ends, whether it succeeds or
		/// fails.
		/// </summary>
		private bool m_ownStream = true;
		private Exception m_exception;
		private string m_source = string.Empty;
		private byte[] m_buffer;
		private bool m_started;
		#endregion
	}
}
