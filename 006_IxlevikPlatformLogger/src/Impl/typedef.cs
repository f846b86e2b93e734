/*
 * Declares the delegates for logger init, level changes, closing, output-file changes and
 * top-level logger registration.
 */
using Ixlevik.Platform.Logger.Interfaces;

public delegate void dlgInitLoggerHandler(ILogger logger, ILogger parentLogger);

public delegate void dlgLevelChangedHandler(ILogger logger, eLoggingLevel newLoggingLevel);

public delegate void dlgCloseLoggerHandler(ILogger logger);

public delegate void dlgOutputFileChangedHandler(ILogger logger, string newOutputFile);

namespace Ixlevik.Platform.Logger.Impl
{
  internal delegate void dlgTopLevelLoggerRegistered(ILogger topLevelLogger);
}
