/*
 * Receives XML requests over TCP, parses them on a background thread and passes them to
 * ServerObjectBroker. The working socket raises DataReceived with one stream per message;
 * onDataReceived queues it under m_dataLock and signals m_dataReady, and run drains the queue,
 * passing each stream to process. Process loads the XML, builds an XmlRequest and sends errors
 * back through it, while Send writes replies to the same socket. A closed socket disposes the
 * channel, stopping the thread and, in auto-exit mode, the process; a static byte counter forces
 * garbage collections after large or accumulated payloads.
 */
#region
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Threading;
#endregion

namespace Ixlevik.RpFramework.Server.Core
{
  /// <summary>
  /// Class to handle XML request through tcp channel.<br></br>
  /// To achieve asynchronous reads, a thread is used. This thread is reading the data from socket (blocking read) and putting the data in queue;
  /// another thread that processes the requests from queue releases the read thread.
  /// </summary>
  public class XmlXPChannel : XPChannel, ISendableChannel
  {
    /// <summary>
    /// Null after Dispose; Send reads it under m_dataLock.
    /// </summary>
    private XPWorkingSocket m_wrkSocket;
    /// <summary>
    /// Streams awaiting processing; accessed only under m_dataLock.
    /// </summary>
    private Queue m_queue = new Queue();

    private Thread m_processingThread;
    /// <summary>
    /// One Set wakes run once, but run drains the whole queue, so several enqueues between waits
    /// are handled in a single pass.
    /// </summary>
    private AutoResetEvent m_dataReady = new AutoResetEvent(false);

    #region manual GC above a certain size of data
    /// <summary>
    /// Bytes: a single message over 2,000,000 forces a collection, as does a running total over
    /// 10,000,000 across all channels.
    /// </summary>
    private const long MANUAL_GC_THRESHOLD = 2000000;
    private const long COLLECTED_GC_THRESHOLD = 10000000;
    /// <summary>
    /// Shared by all channels, updated under a lock on typeof(XPChannel).
    /// </summary>
    private static long ms_receivedDataSize = 0;
    #endregion
    
    public XmlXPChannel(Socket i_socket, byte typeSignature)
    {
      m_mode = typeSignature;
      m_name = "Xml XPChannel " + m_channelId;
      init(i_socket, typeSignature);
    }

    public XmlXPChannel(string i_hostname, int i_port)
    {
      m_name = "Xml XPChannel " + m_channelId;

      //to suport also mixing, like: gatewayhost|targethost
      string[] split = i_hostname.Split("|".ToCharArray());
      string sshhost = string.Empty;
      string realhost = string.Empty;
      if (split.Length == 1)
      {
        realhost = split[0];
      }
      else
      {
        sshhost = split[0];
        realhost = split[1];
        if (realhost == "localhost" || realhost == "127.0.0.1")
        {
          sshhost = string.Empty;
        }
      }

      if (sshhost.Length != 0)
      {
        try
        {
          XPSocksWorkingSocket workingSocket = new XPSocksWorkingSocket();
          workingSocket.Connect(sshhost, realhost, i_port);
          init(workingSocket, 0);
          return;
        }
        catch (Exception ex)
        {
          // Gateway failures are logged and fall through to a direct TCP connection to the target.
          Log.Warning(ex);
          //in this case, we need to fallback to default mechanism (then may be more information for user in the log)
        }
      }

      Socket socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Stream, ProtocolType.Tcp);
      socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
      IPHostEntry hostEntry = Dns.GetHostByName(realhost);
      // The first address returned by DNS is used for this IPv4 socket.
      IPEndPoint endpoint = new IPEndPoint(hostEntry.AddressList[0], i_port);
      socket.Connect(endpoint);
      init(socket, 0);

    }

    public Socket Socket
    {
      get
      {
        return m_wrkSocket.Socket;
      }
    }

    private byte m_mode;

    public byte Mode
    {
      get
      {
        return m_mode;
      }
    }

    #region XU - Communication

    /// <summary>
    /// Signature 171 sets the working socket's flag; any other nonzero signature byte is pushed
    /// back into its incoming data. Handlers are attached and the processing thread started before
    /// m_wrkSocket.Start, so the first data arrives with a consumer ready.
    /// </summary>
    private void init(Socket i_socket, byte typeSignature)
    {
      m_wrkSocket = new XPWorkingSocket(i_socket, typeSignature == 171);
      if ((typeSignature != 171) && (typeSignature != 0))
        m_wrkSocket.PushData(new byte[] { typeSignature });
      m_wrkSocket.DataReceived += onDataReceived;
      m_wrkSocket.CommunicationError += onCommunicationError;
      m_wrkSocket.SocketClosed += onSocketClosed;

      m_processingThread = new Thread(new ThreadStart(run));
      m_processingThread.Name = "Xml Communication channel thread";
      m_processingThread.IsBackground = true;
      m_processingThread.Start();

      m_wrkSocket.Start();
    }

    /// <summary>
    /// Takes a snapshot of the socket under the lock and sends outside it; does nothing once
    /// disposed.
    /// </summary>
    public void Send(byte[] i_data)
    {
      XPWorkingSocket socket = null;
      lock (m_dataLock)
      {
        socket = m_wrkSocket;
      }
      if (socket != null)
      {

        socket.Send(i_data);
      }
    }

    #endregion

    /// <summary>
    /// base.Dispose runs first so Disposed is already true; setting m_dataReady then wakes run,
    /// which sees Disposed and exits. In AutoExit mode the process ends here.
    /// </summary>
    public override void Dispose()
    {
      if (Disposed)
        return;
      base.Dispose();
      lock (m_dataLock)
      {
        if (m_wrkSocket != null)
        {
          m_wrkSocket.Dispose();
          m_wrkSocket.DataReceived -= onDataReceived;
          m_wrkSocket.CommunicationError -= onCommunicationError;
          m_wrkSocket.SocketClosed -= onSocketClosed;
          m_wrkSocket = null;
        }

        m_dataReady.Set();
        m_queue.Clear();
        m_processingThread = null;
      }

      if (XPServer.Instance.AutoExit)
      {
        Environment.Exit(0); // this is a server in separate process
      }
      GC.Collect();
    }

    #region Private Members and Methods
    /// <summary>
    /// Streams are dequeued under the lock but processed outside it, so incoming data can keep
    /// being queued while a request runs. Disposed is checked after each wake and again under the
    /// lock.
    /// </summary>
    private void run()
    {
      while (true)
      {
        m_dataReady.WaitOne();
        if (Disposed)
          return;
        while (true)
        {
          Stream stm = null;
          lock (m_dataLock)
          {
            if (Disposed)
              return;
            if (m_queue.Count == 0)
              break;
            stm = m_queue.Dequeue() as Stream;
          }
          process(ref stm);
        }
      }
    }

    /// <summary>
    /// Taken by reference so the stream can be closed and the caller's reference cleared before any
    /// forced collection. A null XmlResolver stops external resources from being resolved. Broker
    /// errors go back to the client, with TargetInvocationException unwrapped to its inner
    /// exception; parse failures are only logged.
    /// </summary>
    private void process(ref Stream i_data)
    {
      try
      {
        long datalen = i_data.Length;
        XmlTextReader reader = new XmlTextReader(i_data);
        reader.XmlResolver = null;
        XmlDocument doc = new XmlDocument();
        doc.Load(reader);
        // The reader, stream and document references are dropped next, so a forced collection can
        // reclaim them while the request runs.
        XmlRequest xr = new XmlRequest(this, doc, datalen > MANUAL_GC_THRESHOLD);
        reader.Close();
        i_data.Close();
        reader = null;
        i_data = null;
        doc = null;
        if (datalen > MANUAL_GC_THRESHOLD)
        {
          GC.Collect();
        }
        try
        {
          ServerObjectBroker.Process(xr);
        }
        catch (ServerException err)
        {
          Log.Error(err);
          xr.SendError(err);
        }
        catch (System.Reflection.TargetInvocationException err)
        {
          Log.Error(err);
          xr.SendError(ServerException.WrapSystemException(err.InnerException));
        }
        catch (Exception err)
        {
          Log.Error(err);
          xr.SendError(ServerException.WrapSystemException(err));
        }

        bool gotLock = false;
        try
        {
          // Example: seven messages of 1,500,000 bytes each stay under the single-message limit,
          // but the seventh brings the total to 10,500,000, which triggers a collection and resets
          // the counter.
          Monitor.Enter(typeof(XPChannel), ref gotLock);
          ms_receivedDataSize += datalen;
          if (datalen > MANUAL_GC_THRESHOLD || ms_receivedDataSize > COLLECTED_GC_THRESHOLD)
          {
            ms_receivedDataSize = 0;
            GC.Collect();
          }
        }
        finally
        {
          if (gotLock)
          {
            Monitor.Exit(typeof(XPChannel));
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex);
      }
    }

    /// <summary>
    /// Hands the stream to the queue by clearing the caller's reference; once disposed, the stream
    /// is left with the caller.
    /// </summary>
    private void onDataReceived(XPWorkingSocket i_socket, ref Stream i_data)
    {
      lock (m_dataLock)
      {
        if (!Disposed)
        {
          m_queue.Enqueue(i_data);
          m_dataReady.Set();
          i_data = null;
        }
      }
    }

    private void onCommunicationError(XPWorkingSocket i_socket, Exception i_error)
    {
      Log.Error("Async socket error {0}", i_error.Message);
    }

    /// <summary>
    /// A remote close disposes the channel, which ends the process in AutoExit mode.
    /// </summary>
    private void onSocketClosed(XPWorkingSocket i_socket)
    {
      Dispose();
    }

    #endregion // Private Members and Methods
  }
}
