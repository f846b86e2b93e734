namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// All methods or property accesses or events are processed by implementations
  /// of this interface.
  /// </summary>
  public interface IResponse {

    /// <summary>
    /// The arguments associated with all methods, properties or events.
    /// </summary>
    Argument[] Arguments { get; }

    /// <summary>
    /// The request corresponding to this response.
    /// </summary>
    RequestBase Request { get; }

    /// <summary>
    /// <c>True</c> if the Request which spawned this response is a method call.
    /// </summary>
    bool IsMethod { get; }
    /// <summary>
    /// True for a server-pushed event; IsEventCancel marks its cancellation, and Schedule skips
    /// such responses.
    /// </summary>
    bool IsEvent { get; }
    bool IsEventCancel { get; }

    /// <summary>
    /// All exceptions or errors. If there are no errors this property returns 
    /// <c>null</c>.
    /// </summary>
    ClientException Error { get; }

  }
}
