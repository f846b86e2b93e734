namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// The direction in which an argument is passed.
  /// </summary>
  public enum eArgumentDirection {
    /// <summary>
    /// The values act as bit flags: kInOut (3) is kIn (1) combined with kOut (2), so direction
    /// checks can test each bit.
    /// </summary>
    kIn = 1,
    kInOut = 3,
    kOut = 2,
  }
}
