namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// Logging levels of the marshalling subsystem.
  /// </summary>
  public enum eLogLevel {
    /// <summary>
    /// The levels are numbered in order of increasing detail.
    /// </summary>
    kNone = 0,
    kTraffic = 1,
    kFushFetch = 2,
  }
}
