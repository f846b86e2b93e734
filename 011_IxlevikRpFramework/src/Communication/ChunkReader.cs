using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Ixlevik.RpFramework.Logging;
using System.Threading;

namespace Ixlevik.RpFramework.Communication
{
	/// <summary>
	/// Reads a stream containing chunk headers. Multiple destination streams are extracted from the read stream.
	/// </summary>
	public class ChunkReader
	{
		System.IO.Stream m_srcStream;
		/// <summary>
		/// Open channels keyed by chunk id. An entry is removed when its close chunk arrives.
		/// </summary>
		Dictionary<uint, PushPullMemoryStream> m_dstStreams = new Dictionary<uint, PushPullMemoryStream>();
		/// <summary>
		/// Guards m_dstStreams, which Run and GetOrCreateInputStream reach from different threads.
		/// </summary>
		object m_lock = new object();
		StreamOpenEvent m_openCallback;
		const int READBUFFERSIZE = 8192;

		/// <summary>
		/// Create a chunk reader instance.
		/// </summary>
		/// <param name="srcStream">The source stream containing the chunk headers.</param>
		/// <param name="openCallback">The callback invoked when a new chunk is received.</param>
		public ChunkReader(Stream srcStream, StreamOpenEvent openCallback)
		{
			m_srcStream = srcStream;
			m_openCallback = openCallback;
		}

		/// <summary>
		/// Create or get the PushPullMemoryStream stream associated with the given id.
		/// The returned stream's Id property is set to 'id'.
		/// </summary>
		/// <param name="id">The chunk id.</param>
		/// <param name="isRequest">Present only if the returned stream needs to be created.</param>
		/// <returns>The stream associated with the given chunk id.</returns>
		public PushPullMemoryStream GetOrCreateInputStream(uint id, bool isRequest)
		{
			lock (m_lock)
			{
				PushPullMemoryStream target;
				if (!m_dstStreams.TryGetValue(id, out target))
				{
					// A stream created here does not fire the open callback. Run later finds this
					// same instance and appends to it.
					m_dstStreams[id] = target = new PushPullMemoryStream(id, isRequest);
				}
				return target;
			}
		}

		/// <summary>
		/// Extracts the chunks from the source stream. Must be asynchronously invoked.
		/// </summary>
		public void Run()
		{
			try
			{
				UInt16 signature;
				// Frame layout, all big-endian: 2-byte signature, 4-byte chunk id, 1 flag byte
				// (nonzero means request), 4-byte signed length. Any other signature is dropped
				// and the next two bytes are tried.
				while (Read(out signature))
				{
					if (signature == 0xbeef)
					{
						UInt32 chunkId;
						int num;
						if (!Read(out num))
						{
							break;
						}
						chunkId = (UInt32)num;

						int length;
						// The flag only matters when the stream is created below. An existing
						// stream keeps the flag it was made with.
						bool isRequest = m_srcStream.ReadByte() != 0;
						if (!Read(out length))
						{
							break;
						}

						PushPullMemoryStream target;

						lock (m_lock)
						{
							if (!m_dstStreams.TryGetValue(chunkId, out target))
							{
								m_dstStreams[chunkId] = target = new PushPullMemoryStream(chunkId, isRequest);
								// The callback runs on a pool thread, so a callback that reads the
								// stream neither blocks this loop nor trips the same-thread check
								// in PushPullMemoryStream.
								ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyReader), target);
							}
						}

						// A length of zero opens or keeps the channel but writes nothing. A
						// negative length closes it.
						if (length >= 0)
						{
							// Chunk contains part of serialized message
							byte[] data = new byte[Math.Min(length, READBUFFERSIZE)];		// temporary buffer used for reading the chunk piece by piece
							int remaining = length;
							bool complete = true;
							while (remaining > 0)
							{
								int part = Math.Min(remaining, data.Length);
								if (!FullyRead(data, part))
								{
									complete = false;
									break;
								}
								// This blocks while the channel's buffer is full, which halts
								// extraction for every channel until that channel's reader drains
								// it.
								target.Write(data, 0, part);
								remaining -= part;
							}
							if (!complete)
							{
								// A chunk cut short by end of stream ends extraction, and the
								// finally block closes every open stream.
								break;
							}
						}
						else
						{
							// Chunk is closed - a complete serialized message was read.
							target.Close();
							lock (m_lock)
							{
								// A later chunk with the same id creates a new stream and fires
								// the callback again.
								m_dstStreams.Remove(chunkId);
							}
						}
					}
				}
			}
			catch (IOException ex)
			{
				// Only IOException is caught. Other exceptions still run the finally block and
				// then propagate.
				Log.Warning("Abnormal chunked channel close due to excetpion {0}", ex);
			}
			finally
			{
				// Closing lets readers blocked in Read drain what is left and then see end of
				// stream instead of waiting forever.
				foreach (PushPullMemoryStream t in m_dstStreams.Values)
				{
					// Make sure the stream is closed. It is possible some chunks to be partially processed.
					t.Close();
				}
			}
		}

		/// <summary>
		/// Read entire data from stream.
		/// </summary>
		/// <param name="data">Buffer to be filled with the read data.</param>
		/// <returns>True if all data was successfully read, false if end of stream was reached.</returns>
		private bool FullyRead(byte[] data)
		{
			return FullyRead(data, data.Length);
		}

		/// <summary>
		/// Read the given number of bytes from stream into the start of the buffer.
		/// </summary>
		/// <param name="data">Buffer to be filled with the read data.</param>
		/// <param name="count">Number of bytes to read.</param>
		/// <returns>True if all data was successfully read, false if end of stream was reached.</returns>
		private bool FullyRead(byte[] data, int count)
		{
			int offset = 0;
			int length = count;
			while (length > 0)
			{
				// Stream.Read may return fewer bytes than requested, so this loops. A return of 0
				// means end of stream.
				int cnt = m_srcStream.Read(data, offset, length);
				if (cnt <= 0)
				{
					return false;
				}
				offset += cnt;
				length -= cnt;
			}
			return true;
		}

		/// <summary>
		/// Read a 16-bit unsigned integer from stream. Data is interpreted in network format (big endian).
		/// </summary>
		/// <param name="result">Retrieves the read unsigned integer</param>
		/// <returns>False if end of stream was reached, true otherwise.</returns>
		private bool Read(out UInt16 result)
		{
			byte[] ba = new byte[2];
			result = 0;
			if (!FullyRead(ba))
			{
				return false;
			}
			// The bytes BE EF yield 0xbeef whatever the host byte order.
			result = (UInt16)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(ba, 0));
			return true;
		}

		/// <summary>
		/// Read a 32-bit signed integer from stream. Data is interpreted in network format (big endian).
		/// </summary>
		/// <param name="result">Retrieves the read signed integer</param>
		/// <returns>False if end of stream was reached, true otherwise.</returns>
		private bool Read(out int result)
		{
			byte[] ba = new byte[4];
			result = 0;
			if (!FullyRead(ba))
			{
				return false;
			}
			result = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ba, 0));
			return true;
		}

		/// <summary>
		/// Notification for chunk opening.
		/// </summary>
		/// <param name="stateInfo">The stream associated with the opened chunk.</param>
		private void NotifyReader(Object stateInfo)
		{
			PushPullMemoryStream stream = (PushPullMemoryStream)stateInfo;
            m_openCallback(stream);
		}
	}
}
