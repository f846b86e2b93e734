using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixlevik.RpFramework.Client.Marshaller;
using Ixlevik.RpFramework.Logging;
using System.ComponentModel;
using Ixlevik.RpFramework.Metaschema;
using Ixlevik.RpFramework.stubs;


namespace Ixlevik.RpFramework.Client
{
  /// <summary>
  /// Delegate for async opperations
  /// </summary>
  public delegate void ArgumentsCallback(object[] i_argv, ClientException i_exception);
  /// <summary>
  /// Event handler for exceptions durig flush
  /// </summary>
  public delegate bool FlushErrorHandler(ClientObjectBase i_obj, ClientException i_exception);
  /// <summary>
  /// Event for a new transaction context
  /// </summary>
  public delegate void NewContextHandler(ITransactionContext i_context);
  /// <summary>
  /// Event for transaction context closed
  /// </summary>
  public delegate void OnClosedEventHandler(ITransactionContext context, Exception error);

    /// <summary>
    /// Progress event that is fired when a file transfer is in progress and the
    /// intermediary buffer has been sent or received.
    /// </summary>
    public delegate bool ProgressHandler(RemoteFile i_file, long i_position);

  /// <summary>
  /// Marshaller used by a transaction context
  /// </summary>
  public enum eMarshallerType
  {
    /// <summary>
    /// Chosen at init
    /// </summary>
    kDefault = 0,
    /// <summary>
    /// In process server
    /// </summary>
    kInprocess = 1,
    /// <summary>
    /// Zero terminated XML stream
    /// </summary>
    kXmlZeroTerminatedStream = 2,
    /// <summary>
    /// Compressed XML stream
    /// </summary>
    kXmlCompressedStream = 3,
  }

  /// <summary>
  /// Property interface for all IDL props
  /// </summary>
    public interface Property
    {
      /// <summary>
      /// Property name
      /// </summary>
        string Name { get;}
        /// <summary>
        /// The protocol object that owns this property.
        /// </summary>
        ClientObjectBase Container { get;}

      /// <summary>
      /// Is this property modified?
      /// </summary>
        bool Dirty { get; set;}

      /// <summary>
      /// Property metadata
      /// </summary>
        PropertyMetadata Metadata { get;}

      /// <summary>
      /// Keep auto-update with value
      /// </summary>
        bool AutoSync { get;}
        
      /// <summary>
      /// Is this property part of read-only object?
      /// </summary>
        bool ReadOnly { get;}
    }

  /// <summary>
  /// Must implement this interface to be used with the RPF core
  /// </summary>
    public interface ITransactionContext
    {
      /// <summary>
      /// Checkout FlushErrorHandler
      /// </summary>
      event FlushErrorHandler FlushErrorEvent;

      /// <summary>
      /// Onclosed event
      /// </summary>
      event OnClosedEventHandler OnClosedEvent;
      
      /// <summary>
      /// Property has changed
      /// </summary>
      event PropertyChangedEventHandler ObjectChanged;

      /// <summary>
      /// Init the context
      /// </summary>
      /// <param name="i_hostname">ipv6 or ipv4 hostname</param>
      /// <param name="i_port">server port. Negative value unsused</param>
      /// <param name="i_user">logon user</param>
      /// <param name="i_password">logon user password</param>
      /// <param name="i_name"></param>
      /// <param name="i_application"></param>
      void Init(string i_hostname, 
                int    i_port, 
                string i_user, 
                string i_password, 
                string i_name, 
                string i_application);

      /// <summary>
      /// Init to already existing session
      /// </summary>
      /// <param name="i_hostname"></param>
      /// <param name="i_port"></param>
      /// <param name="i_sessionId"></param>
      void Init(
        string i_hostname, 
        int    i_port, 
        Guid i_sessionId);

      /// <summary>
      /// Close the context
      /// </summary>
      void Close();

      /// <summary>
      /// Queue request for execution
      /// </summary>
      /// <param name="i_request"></param>
      /// <param name="i_noFlush"></param>
      void QueueRequest(RequestBase i_request, bool i_noFlush);

      /// <summary>
      /// Queue request for async execution
      /// </summary>
      /// <param name="i_request"></param>
      /// <param name="i_noFlush"></param>
      Task<object[]> QueueRequestAsync(RequestBase i_request, bool i_noFlush);

      /// <summary>
      /// Does SyncAllWait(-1), send all new and modified object to server
      /// </summary>
      void SyncAll();

      /// <summary>
      /// Invalidate all protocol objects cached in this context
      /// </summary>
      void InvalidateAll();

      /// <summary>
      /// Prefetch all modified protocol objects cached in this context
      /// </summary>
      void PrefetchAll();
      
      /// <summary>
      /// If you use the DNA explicitlly this is not in use
      /// </summary>
      IDisposable TemporaryLockPrefetch(object source, System.Action<object, System.Collections.Generic.List<ClientObjectBase>> onUpdated);

      /// <summary>
      /// Does SyncAllWait(), send all new and modified object to server waiting for response in time i_waitMs
      /// </summary>
      bool SyncAllWait(int i_waitMs);

      /// <summary>
      /// Create a new protocol object proxy or return one from cache
      /// </summary>
      /// <param name="i_type"></param>
      /// <param name="i_objectId"></param>
      /// <returns></returns>
      ClientObjectBase CreateOrGetObject(Type i_type, Guid i_objectId);

      /// <summary>
      /// Create a new protocol object proxy
      /// </summary>
      /// <param name="i_type"></param>
      /// <returns></returns>
      ClientObjectBase CreateNewObject(Type i_type);

      /// <summary>
      /// Find protocol object in this context or contact server RP
      /// </summary>
      /// <param name="i_objectId"></param>
      /// <returns></returns>
      ClientObjectBase FindObject(Guid i_objectId);

      /// <summary>
      /// Return a protocol object already in this context or return null
      /// </summary>
      /// <param name="i_objectId"></param>
      /// <returns></returns>
      ClientObjectBase GetObjectFromCache(Guid i_objectId);

      /// <summary>
      /// Load a DLL. Used for debugging purpose only
      /// </summary>
      /// <param name="i_path"></param>
      void LoadServerPlugin(string i_path);

      /// <summary>
      /// Internal
      /// </summary>
      void SyncServerClassMetadata();


      /// <summary>
      /// Return XPServerRoot object for this context
      /// </summary>
      XPServerRemote XPServerRemote{get;}


      /// <summary>
      /// Get or set session for this context
      /// </summary>
      XPSession Session { get; set; }

      /// <summary>
      /// Removed
      /// </summary>
      [Obsolete("Replaced with RPF logging. Use TRACE_SYNC")]
      eLogLevel LogLevel { get; set; }


      /// <summary>
      /// Removed
      /// </summary>
      [Obsolete("Replaced with RPF logging. Use TRACE_SYNC")]
      System.IO.TextWriter LogWriter { get; set;}


      /// <summary>
      /// Default timeout in seconds for marshaller write/read operation
      /// </summary>
      int WriteTimeOut { get; set; }


      /// <summary>
      /// Name property to be used on the server for RPF. For debugging purposes
      /// </summary>
      string Name { get; set; }

      /// <summary>
      /// See eMarshallerType
      /// </summary>
      eMarshallerType MarshallerType{ get; set;}
      
      /// <summary>
      /// Determine if the marshaller should take server write lock
      /// </summary>
      bool DontTakeWriteLock { get;set;}

      /// <summary>
      /// Check if the connection is effectively closed
      /// </summary>
      bool Closed { get;}

      /// <summary>
      /// The port to wich to connect
      /// </summary>
      int Port { get; }

      /// <summary>
      /// The server hostname
      /// </summary>
      string HostName { get; }

      /// <summary>
      /// Timeout to use during server communication for a non-given period.  The unit is in milliseconds.  
      /// Note: this is viewed as a channel-domain transaction that can occur during the execution
      /// of a command under a command-specified transaction context.  If you are familiar with the 
      /// low-level SocketClientSocket object, it is the same concept as the SocketClientSocket.RecvTimeout
      /// and SocketClientSocket.SendTimeout.
      /// Note: This parameter only is used for the creation of the underlying socket connection and should
      /// be set before calling Init().
      /// </summary>
      long ConnectionTimeout { get; set; }
    }
}
