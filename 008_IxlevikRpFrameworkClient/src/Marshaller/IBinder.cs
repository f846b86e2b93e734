using System;

namespace Ixlevik.RpFramework.Client.Marshaller
{
  /// <summary>
  /// The IBinder interface is used internally inside the Marshalling subsystem
  /// and should not be used outside this context. 
  /// 
  /// RpF has no requirement that all remote objects originate from a common 
  /// binder instance.
  /// </summary>
  public interface IBinder {

    /// <summary>
    /// Search for a type on the server-side. Supports multiple type systems.
    /// </summary>
    Type GetType (string i_type);

    /// <summary>
    /// Finds a remote object given its identifier (GUID) and type.
    /// </summary>
    IRemoteObject GetObject (Type i_type, Guid i_id);

    /// <summary>
    /// Used internally by Marshaller to break the binder-marshaller paring.
    /// </summary>
    void OnAsyncClose (Exception ex);

    /// <summary>
    /// Timeout in effect for remote calls made through this binder.
    /// </summary>
    int CurrentRemoteCallTimeOut { get; }

  }
}
