/*
 * Sends a stream, or a file opened for reading, to a client in chunks through Read. When the
 * stream is used up, Read disposes the context. Disposing closes the stream, removes the context
 * from the shared lookup table and can delete the file.
 */
using System;
using System.IO;

namespace Ixlevik.RpFramework.Server.Core
{
	public class FileDownloadContext : FileTransferContext
	{
		private Stream m_stream;
		private string m_fileName;
		private bool m_deleteOnSent;

		public FileDownloadContext(Stream i_stream)
		{
			m_stream = i_stream;
		}

		/// <summary>
		/// The file is opened here with shared read access, so a missing file throws at
		/// construction and not on the first read.
		/// </summary>
		public FileDownloadContext(string i_fileName, bool i_deleteOnSent)
		{
			m_fileName = i_fileName;
			m_deleteOnSent = i_deleteOnSent;
			m_stream = new FileStream(i_fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
		}

		public override long Length
		{
			get
			{
				return m_stream.Length;
			}
		}

		/// <summary>
		/// A short last chunk is trimmed to its count: with i_maxBytes 4096 and 1000 bytes left, a
		/// 1000-byte array comes back. At end of stream an empty array comes back after the context
		/// is disposed.
		/// </summary>
		internal byte[] Read(int i_maxBytes)
		{
			byte[] buf = new byte[i_maxBytes];
			int count = m_stream.Read(buf, 0, i_maxBytes);
			if (count == 0) Dispose();
			if (count == i_maxBytes)
				return buf;
			byte[] buf1 = new byte[count];
			Array.Copy(buf, 0, buf1, 0, count);
			return buf1;
		}

		/// <summary>
		/// A failed delete is only logged, and the finalizer is then not suppressed, so it tries
		/// the delete again later.
		/// </summary>
		public override void Dispose()
		{
			lock (m_lock)
			{
				if (m_disposed) return;
				base.Dispose();
				if (m_stream != null)
					m_stream.Close();
				m_stream = null;
				try
				{
					if (m_deleteOnSent && m_fileName != null)
						System.IO.File.Delete(m_fileName);

					GC.SuppressFinalize(this);
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
		}

		~FileDownloadContext()
		{
			if (m_stream != null)
				m_stream.Close();
			try
			{
				if (m_deleteOnSent && m_fileName != null)
					System.IO.File.Delete(m_fileName);
			}
			catch (Exception e)
			{
				Log.Error(e);
			}
		}
	}
}
