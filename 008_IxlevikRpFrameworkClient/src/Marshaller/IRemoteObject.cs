using System;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  /////////////////////////////////////////////////////////////////////////////
  /// <summary>
  /// This interface describes the return type for the responses of remote calls.
  /// </summary>
  public interface IRemoteObject {

    /// <summary>
    /// Returns an identifier (GUID) which uniquely identifies this object.
    /// </summary>
    Guid _ObjectId { get; }

    /// <summary>
    /// Begin/End bracket updates that come from the server, so local change tracking can tell them
    /// apart from user edits. Calls should be paired.
    /// </summary>
    void _BeginInternalUpdate ();
    void _EndInternalUpdate ();
  }
}
