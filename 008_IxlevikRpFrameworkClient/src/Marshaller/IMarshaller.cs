using System.Threading.Tasks;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// Raised for communication failures that do not belong to any single waiting caller.
  /// </summary>
  public delegate void OnAsyncErrorHandler (object i_sender,
    CommunicationException i_error);

  /// <summary>
  /// Interface to the marshalling system.
  /// </summary>
  public interface IMarshaller
  {
    /// <summary>
    /// Initializes the marshalling object.
    /// </summary>
    void Open (string i_host, int i_port, long connectionTimeout);

    /// <summary>
    /// Releases all marshaller resources.
    /// </summary>
    void Close ();

    /// <summary>
    /// Sends a request through the marshaller.
    /// </summary>
    void Send (RequestBase i_request);

    /// <summary>
    /// Sends a request through the marshaller.
    /// </summary>
    Task<object[]> SendAsync(RequestBase i_request);

    /// <summary>
    /// Flushes changed properties to the server-side objects which 
    /// correspond to the remote local proxies.
    /// </summary>
    IWaitable Flush (RemoteObjectChangeSet i_changeset);

    /// <summary>
    /// Retrieves a copy of the remote server-side counterpart of a local proxy.
    /// </summary>
    /// <param name="i_deep">Indicates whether objects referenced by this 
    /// object shall also be retrieved as the same time or not.</param>
    void Prefetch (IRemoteObject i_object, bool i_deep);

    /// <summary>
    /// Subscribers hear about asynchronous transport errors through this event.
    /// </summary>
    event OnAsyncErrorHandler OnCommunicationError;
  }
}
