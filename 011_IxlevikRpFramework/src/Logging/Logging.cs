using Ixlevik.RpFramework.Threading;
using System.Diagnostics;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Logging
{
	/// <summary>
	/// Defines the log levels.
	/// </summary>
	public enum eLogLevel
	{
		/// <summary>
		/// Special value to specify an output which does not log anything.
		/// </summary>
		kNone = -1,

		/// <summary>
		/// Used to log catastrophic (i.e. process-terminating) errors.
		/// </summary>
		kCritical,

		/// <summary>
		/// Represents errors, which are still considered unacceptable.
		/// </summary>
		kError,

		/// <summary>
		/// Used to log "non-normal events" (from official standpoint)
		/// that are not necessarily errors.
		/// </summary>
		kWarning,

		/// <summary>
		/// Log significant events, such as state changes, and so on.
		/// </summary>
		kNote,

		/// <summary>
		/// Logging used for informational purposes only,
		/// e.g. connections established, operations cancelled etc.
		/// </summary>
		kInfo,

		/// <summary>
		/// Debug trace level information.
		/// </summary>
		kTrace,

		/// <summary>
		/// Used only for debugging purposes.
		/// </summary>
		kDebug,

		/// <summary>
		/// Log all messages.
		/// </summary>
		kAll
	}

	/// <summary>
	/// Event handler for log events. This event handler is to be used with log targets.
	/// </summary>
	public delegate void LogEventHandler(object sender, LogEventArgs args);
}
