namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// An object which represents a server-side file.
  /// </summary>
  public interface IRemoteFile {

    /// <summary>
    /// Automatically set internally by RpF.
    /// </summary>
    long Id { get; set; }

    /// <summary>
    /// Defines the source file which needs to be transfered to the server-side.
    /// </summary>
    string Source { get; set; }

    /// <summary>
    /// Tells the file object the total length of the transfer.
    /// </summary>
    void SetLength (long i_length);

    /// <summary>
    /// Blocks until the file transfer has finished.
    /// </summary>
    void WaitOne ();

  }
}
