/*
 * Exposes server-side logging as a static facade that forwards every call to the framework's
 * logger. Configuration (log level and console output) and tracing-tag control are internal and go
 * through the logger's Instance. The public level methods, Trace and TraceEnabled call its static
 * methods. Each level has one overload for an exception and one for a format string with
 * arguments.
 */
using System;

namespace Ixlevik.RpFramework.Server.Core
{
	public static class Log
	{
		#region Internal methods
		#region Configuration
		internal static void SetLogLevel (int i_level)
		{
			RpFramework.Logging.Log.Instance.SetLogLevel (i_level);
		}

		internal static bool UseConsole
		{
			get
			{
				return RpFramework.Logging.Log.Instance.UseConsole;
			}
			set
			{
				RpFramework.Logging.Log.Instance.UseConsole = value;
			}
		}
		#endregion

		#region Tracing (XPServer only)
		internal static void TraceTags (string i_tags)
		{
			RpFramework.Logging.Log.Instance.TraceTags (i_tags);
		}

		internal static void ClearTracingTags ()
		{
			RpFramework.Logging.Log.Instance.ClearTracingTags ();
		}
		#endregion
		#endregion

		#region Public methods
		#region Log primitives
		public static void CriticalError (Exception i_ex)
		{
			RpFramework.Logging.Log.CriticalError (i_ex);
		}

		public static void CriticalError (string i_format, params object [] i_args)
		{
			RpFramework.Logging.Log.CriticalError(i_format, i_args);
		}

		public static void Error (Exception i_ex)
		{
			RpFramework.Logging.Log.Error(i_ex);
		}

		public static void Error (string i_format, params object [] i_args)
		{
			RpFramework.Logging.Log.Error(i_format, i_args);
		}

		public static void Warning (Exception i_ex)
		{
			RpFramework.Logging.Log.Warning(i_ex);
		}

		public static void Warning (string i_format, params object [] i_args)
		{
			RpFramework.Logging.Log.Warning(i_format, i_args);
		}

		public static void Info (Exception i_ex)
		{
			RpFramework.Logging.Log.Info(i_ex);
		}

		public static void Info (string i_format, params object [] i_args)
		{
			RpFramework.Logging.Log.Info(i_format, i_args);
		}

		public static void Debug (Exception i_ex)
		{
			RpFramework.Logging.Log.Debug(i_ex);
		}

		public static void Debug (string i_format, params object [] i_args)
		{
			RpFramework.Logging.Log.Debug(i_format, i_args);
		}

		public static void Trace (string i_tag, Exception i_ex)
		{
			RpFramework.Logging.Log.Trace(i_tag, i_ex);
		}

		/// <summary>
		/// i_tag names the trace category, such as XPServer.kTraceDataSync or the socket's traffic
		/// tag; i_args fill the placeholders in i_format.
		/// </summary>
		public static void Trace (string i_tag, string i_format, params object [] i_args)
		{
			RpFramework.Logging.Log.Trace(i_tag, i_format, i_args);
		}

		/// <summary>
		/// Callers such as ChunkedXmlRequest and XPWorkingSocket check this before building trace
		/// text, so the formatting work is skipped while the tag is off.
		/// </summary>
		public static bool TraceEnabled (string i_tag)
		{
			return RpFramework.Logging.Log.TraceEnabled(i_tag);
		}
		#endregion
		#endregion

	}
}
