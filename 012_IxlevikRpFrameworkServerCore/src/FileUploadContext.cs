/*
 * Receives an upload into a new temp file. Write appends chunks and counts the bytes. GetFilePath
 * closes the stream and drops the context from the lookup table so that the file path can be
 * handed on. Dispose, or else the finalizer, deletes the file.
 */
using System;
using System.IO;

namespace Ixlevik.RpFramework.Server.Core
{
	public class FileUploadContext : FileTransferContext
	{
		private string m_fileName = String.Empty;
		private FileStream m_stream;
		private long m_length;
		private bool m_fileDeleted;

		internal FileUploadContext(string source)
		{
			this.Source = source;

			m_fileName = CreateTempFileName();
			m_stream = new FileStream(m_fileName, System.IO.FileMode.Create);
			Log.Trace(kRemoteFileTrace, "Remote File Created : {0}", m_fileName);
		}

		~FileUploadContext()
		{
			if (m_stream != null)
				m_stream.Close();

			if (!m_fileDeleted)
			{
				try
				{
					System.IO.File.Delete(m_fileName);
					Log.Trace(kRemoteFileTrace, "Remote File Deleted 1 : {0}",System.IO.Path.GetFileName(m_fileName));
				}
				catch (Exception) {}
			}
		}

		/// <summary>
		/// An IOException is rethrown as a ServerException with the IO message id; other exceptions
		/// pass through unchanged.
		/// </summary>
		internal void Write(byte[] i_data)
		{
			try
			{
				m_stream.Write(i_data, 0, i_data.Length);
				// Length counts the bytes written through this method, and not the size of the
				// file on disk.
				m_length += i_data.Length;
			}
			catch (System.IO.IOException e)
			{
				throw new ServerException("Valdelin.IOException", e.Message);
			}
		}

		public override long Length
		{
			get
			{
				return m_length;
			}
		}

		/// <summary>
		/// The file stays on disk after this call until Dispose or the finalizer deletes it. Write
		/// can't be used afterwards because the stream is null.
		/// </summary>
		public string GetFilePath()
		{
			if (m_stream != null)
				m_stream.Close();
			m_stream = null;
			lock (m_lock)
			{
				m_fileTransferContexts.Remove(this.id);
				Log.Trace(kRemoteFileTrace, "Remote File Removed from Cache : {0}",System.IO.Path.GetFileName(m_fileName));
			}

			return m_fileName;
		}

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
					System.IO.File.Delete(m_fileName);
					Log.Trace(kRemoteFileTrace, "Remote File Deleted 0 : {0}",System.IO.Path.GetFileName(m_fileName));
					// The flag and the finalizer suppression are set only when the delete worked,
					// so after a failed delete the finalizer tries again.
					m_fileDeleted = true;
					GC.SuppressFinalize(this);
				}
				catch (Exception e)
				{
					Log.Error(e);
				}
			}
		}
	}
}
