/*
 * Base type for transfer contexts. Each instance takes the next id from a shared counter and
 * enters itself in a static table, where FindContext looks it up by id until Dispose removes it.
 * One static lock guards the counter, the table and the disposal code in derived types.
 */
using System;
using System.Collections;
using System.IO;

namespace Ixlevik.RpFramework.Server.Core
{
	public abstract class FileTransferContext : IDisposable
	{
		private static long m_nextId = 1;
		protected static Hashtable m_fileTransferContexts = new Hashtable();
		protected static object m_lock = new Object();
		protected bool m_disposed;
		protected const string kRemoteFileTrace = "TRACE_REMOTEFILE";
		/// <summary>
		/// Builds a unique path in the system temp folder from a new Guid with a .rpf.tmp suffix.
		/// </summary>
		public static string CreateTempFileName()
		{
			string tempPath = System.IO.Path.GetTempPath();
			string fileName = System.Guid.NewGuid().ToString() + ".rpf.tmp";
			return System.IO.Path.Combine(tempPath, fileName);
		}

		private long m_id;

		public long id
		{
			get
			{
				return m_id;
			}
		}

		private string m_source = String.Empty;

		public string Source
		{
			get
			{
				return m_source;
			}
			set
			{
				m_source = value;
			}
		}

		public FileTransferContext()
		{
			lock(m_lock)
			{
				m_id = m_nextId;
				m_nextId ++;
				m_fileTransferContexts[m_id] = this;
			}
		}

		/// <summary>
		/// Returns null for an unknown or disposed id, because indexing a Hashtable with a missing
		/// key yields null.
		/// </summary>
		internal static FileTransferContext FindContext(long i_id)
		{
			FileTransferContext ctx;
			lock (m_lock)
				ctx = (FileTransferContext)m_fileTransferContexts[i_id];
			return ctx;
		}

		public abstract long Length
		{
			get;
		}

		public virtual void Dispose()
		{
			lock(m_lock)
			{
				m_disposed = true;
				m_fileTransferContexts.Remove(m_id);
			}
		}
	}
}
