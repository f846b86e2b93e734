namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// Allow blocking calls until a server response arrives on the RpF client-side.
  /// </summary>
  public interface IWaitable {

    /// <summary>
    /// Returns the response, or fails according to the implementation's timeout handling; check
    /// Error afterwards.
    /// </summary>
    IResponse WaitOne (int i_timeout);

    ClientException Error { get; }
  }
}
