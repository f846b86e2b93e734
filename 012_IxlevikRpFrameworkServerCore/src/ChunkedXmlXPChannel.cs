/*
 * Serves one accepted socket. The constructor wraps the socket in a NetworkStream, gives that
 * stream to a ChunkReader, and runs the reader's Run loop on a background thread. Each time the
 * reader opens an incoming stream, OnOpenStream parses it as XML, wraps it in a ChunkedXmlRequest
 * tied to this channel, and passes it to ServerObjectBroker.Process, turning failures into error
 * replies. Outgoing data is written to the same network stream through ChunkedOutputStream
 * objects.
 */
using System;
using Ixlevik.RpFramework.Server.Marshaller;
using System.Net.Sockets;
using System.IO;
using System.Xml;
using System.Threading;
using Ixlevik.RpFramework.Communication;

namespace Ixlevik.RpFramework.Server.Core
{
/// <summary>
/// This channel of XPServer will instantiate a thread upon start to handle
/// incoming requests on its connection.
/// </summary>
public class ChunkedXmlXPChannel : XPChannel, ISendableChannel
{
	private NetworkStream m_stream;
	private Socket m_socket;
	private ChunkReader m_reader;
	
	Thread m_processingThread;
	
	public ChunkedXmlXPChannel(Socket soc)
	{
		m_socket = soc;
		m_socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
		// The second argument makes the stream own the socket, so closing the stream also closes
		// the socket.
		m_stream = new NetworkStream(m_socket, true);
		m_reader = new ChunkReader(m_stream, new StreamOpenEvent(OnOpenStream));
		m_processingThread = new Thread(new ThreadStart(m_reader.Run));
		m_processingThread.Name = "Chunked Xml Server Channel thread";
		// As a background thread it does not keep the process alive once the foreground threads
		// end.
		m_processingThread.IsBackground = true;
		m_processingThread.Start();
	}
	
	private void OnOpenStream(PushPullMemoryStream dst)
	{
		try
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.CloseInput = true;
			settings.IgnoreWhitespace = false;
			XmlReader xmlReader = XmlReader.Create(dst, settings);
			using(xmlReader)
			{
				XmlFrwElement xmlElement = new XmlFrwElement(xmlReader);
				ChunkedXmlRequest request = new ChunkedXmlRequest(this, xmlElement);
				try
				{
					ServerObjectBroker.Process(request);
				}
				catch(ServerException e)
				{
					Log.Error(e);
					request.SendError(e);
				}
				catch(System.Reflection.TargetInvocationException tie)
				{
					Log.Error(tie);
					// A reflected call wraps the real failure in TargetInvocationException, so the
					// inner exception is what gets reported to the client.
					request.SendError(ServerException.WrapSystemException(tie.InnerException));
				}
				catch(Exception e)
				{
					Log.Error(e);
					request.SendError(ServerException.WrapSystemException(e));
				}
			}
		}
		catch(Exception e)
		{
			// Failures outside request processing are only logged and nothing is sent back. These
			// include creating the XML reader, building the request, or sending the error reply
			// itself.
			Log.Error(e);
		}
	}
	
	public void Send(byte[] i_data)
	{
		// Each Send opens a new request stream and closes it after writing, so every call produces
		// its own complete chunked request.
		ChunkedOutputStream os = CreateRequestStream();

		os.Write(i_data, 0, i_data.Length);
		os.Flush();
		os.Close();
	}

	
	/// <summary>
	///  Create an output stream to send as chunked requests.
	///  </summary>
	/// <remarks>
	///  <para>
	///  The caller must close this chunk after use.
	///  </para>
	///  </remarks>
	public ChunkedOutputStream CreateRequestStream()
	{
		return new ChunkedOutputStream(m_stream);
	}

	public ChunkedOutputStream CreateResponseStream(uint id)
	{
		// Unlike CreateRequestStream, this passes the given id to the output stream.
		return new ChunkedOutputStream(m_stream, id);
	}
};
}
