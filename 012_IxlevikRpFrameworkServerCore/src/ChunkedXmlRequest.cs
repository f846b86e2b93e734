/*
 * Parses one incoming XML request element into a method call, a data prefetch, a data flush, an
 * event registration or an event cancellation, and writes the matching XML reply back over the
 * chunked channel it came from. The constructor reads the root attributes, checks the address,
 * builds a fingerprint and deserializes the arguments; the caller then reads them with GetArg and
 * drops them with ReleaseArgs. A normal reply is BeginResponse, any number of AddRetval calls,
 * then EndAndSendResponse; an event reply is BeginEventResponse and EndAndSendEventResponse, which
 * hold this request's lock in between. SendError writes a separate failure document instead, and
 * ProcessFlush applies the kept flush payload onto an existing server object.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;
using Ixlevik.RpFramework;
using Ixlevik.RpFramework.Communication;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
	public class ChunkedXmlRequest : XmlConstants, IRequest
	{
		#region Member variables
		/// <summary>
		/// Held weakly so a pending request does not keep the channel alive; Channel yields null
		/// once it is collected, and the methods that start a reply then return early.
		/// </summary>
		private WeakReference			m_channel = null;
		/// <summary>
		/// Set only by BeginResponse or BeginEventResponse; while null, AddRetval and
		/// EndAndSendResponse return without writing.
		/// </summary>
		private Stream                  m_responseStream;
		private XmlTextWriter           m_response;
		private List<object>            m_arguments = null;
		private readonly eRequestType   m_requestType;
		/// <summary>
		/// Method name plus one "/direction_type" segment per argument, or the event name for event
		/// requests; see the argument loop for an example.
		/// </summary>
		private readonly string         m_fingerprint;
		private readonly string         m_requestId;
		private readonly string         m_requestName = string.Empty;
		private readonly Guid			m_objectId;
		private readonly string         m_objectType;
		private readonly string         m_version;
		/// <summary>
		/// Raw argument element of a flush request, kept undeserialized until ProcessFlush applies
		/// it onto an existing object.
		/// </summary>
		private XmlFrwElement           m_flushArgument = null;
		private readonly string			m_method;
		private DeserializationContext	m_deserialContext = null;
		private SerializationContext	m_serialContext = null;
		/// <summary>
		/// Monitor held from BeginEventResponse until EndAndSendEventResponse, so event replies on
		/// this request are written one at a time.
		/// </summary>
		private object m_lock = new object ();
		#endregion
		#region Properties
		public XPChannel             Channel      { get { return m_channel.Target as XPChannel; } }
		public eRequestType          requestType  { get { return m_requestType; }                }
		public string                fingerprint  { get { return m_fingerprint; }                }
		public string                requestId    { get { return m_requestId; }                  }
		public Guid                  objectId     { get { return m_objectId; }                   }
		public string                requestName  { get { return m_requestName; }                }
		public string                objectType   { get { return m_objectType; }                 }
		public string                version      { get { return m_version; }                    }
		public string                method       { get { return m_method; }                     }
		#endregion
		#region Construction
		internal ChunkedXmlRequest (ChunkedXmlXPChannel i_channel, XmlFrwElement i_root)
		{
			m_channel = new WeakReference (i_channel);
			m_arguments = new List<object> ();
            m_deserialContext = new DeserializationContext(XmlUdtSerializer.Instance);
            m_serialContext = new SerializationContext(XmlUdtSerializer.Instance);

			m_requestName = i_root.Name;
			m_requestId   = i_root.GetAttribute ("request-id");
			m_objectType  = i_root.GetAttribute ("type");
			m_version     = i_root.GetAttribute ("version");

			// The address must be "ts/" followed by a GUID in XmlConvert form; a missing prefix
			// and an unparsable remainder both raise the same BadAddress error.
			string address = i_root.GetAttribute ("address");
			if (!address.StartsWith ("ts/")) {
				throw new ServerException (
					"Valdelin.XProtocol.BadAddress"
					);
			}

			m_objectId = Guid.Empty;
			// Substring(3) drops the "ts/" prefix; a parse failure is caught and rethrown as a
			// ServerException, so callers see a protocol error and not a format error.
			try {
				m_objectId = XmlConvert.ToGuid (address.Substring (3));
			} catch {
				throw new ServerException (
					"Valdelin.XProtocol.BadAddress"
					);
			}

			if (i_root.Name == "object-request") {
				// Method invocation
				m_requestType = eRequestType.kMethod;
				// The method element must come before the argument elements: the request type only
				// switches to prefetch or flush when it is seen, so arguments before it are
				// deserialized as ordinary ones.
				foreach (XmlFrwElement node in i_root.ChildElements) {
					if (node.Name == "method") {
						// Method and fingerprint both start as the bare method name; argument
						// segments are appended to the fingerprint only.
						m_method = m_fingerprint = node.InnerText;
						
						if (m_method == "_GetStreamManagedDataXml") {
							m_requestType = eRequestType.kPrefetch;
						} else if (m_method == "_SetStreamManagedDataXml") {
							m_requestType = eRequestType.kFlush;
						}

					} else if (node.Name == "argument") {
						// For a flush, the first argument element is stored whole and the loop
						// stops, so later elements are not read and m_arguments stays empty.
						if (m_requestType == eRequestType.kFlush) {
							m_flushArgument = node;
							break;
						}

						string argType = node.GetAttribute ("type");
						string direction = node.GetAttribute ("direction");
						if (direction.Length == 0) {
							direction = "in";
						}
						// Only the last component of the type name enters the fingerprint: a type
						// "A.B+C" with no direction adds "/in_C", so a method "Foo" with that
						// single argument gets the fingerprint "Foo/in_C".
						string[] typeNameComponents = argType.Split (".+".ToCharArray ());
						string typeId = typeNameComponents[typeNameComponents.Length - 1];
						m_fingerprint += "/" + direction + "_" + typeId;

						// Each non-flush argument element adds exactly one list entry, null for
						// out arguments and for types that cannot be resolved, so GetArg indexes
						// match element order.
						if (direction != "out") {
							// Obtain the type from the string representation
							Type argManagedType = XmlUdtSerializer.Instance.GetManagedType ( 
									GetType ().Assembly, 
									argType
									);
							if (argManagedType != null) {
								// Now, get the type serializer
								ITypeSerializer deserial = XmlUdtSerializer.Instance.GetTypeSerializer (
									argManagedType
									);

								m_arguments.Add 
									( deserial.Deserialize (m_deserialContext, node, argManagedType, null)
									);
							} else {
								// Unknown type received; set to null.
								m_arguments.Add (null);
							}
						} else {
							// Out arguments are irrelevant
							m_arguments.Add (null);
						}
					}
				}
			} else if (i_root.Name == "event-request") {
				m_requestType = eRequestType.kEventRegistration;
				// Search for the event name (method == event name in this case since server events have no args)
				foreach (XmlFrwElement node in i_root.ChildElements) {
					// Each child element is disposed after it is checked; if several event
					// elements appear, the last one's text becomes the fingerprint.
					using (node)
					{
						if (node.Name == "event")
						{
							// Event names MUST go last in fingerprint construction
							m_fingerprint = node.InnerText;
						}
					}
				}
				// Without an event element, or with an empty one, the request has no target and is
				// rejected.
				if (string.IsNullOrEmpty (m_fingerprint)) {
					// we should at least have ONE leaf node!
					throw new ServerException (
							"Valdelin.XProtocol.NoMethod"
							);
				}
			} else if (i_root.Name == "event-cancellation") {
				m_requestType = eRequestType.kEventCancellation;
				// Search for the event name (method == event name in this case since server events have no args)
				foreach (XmlFrwElement node in i_root.ChildElements) {
					using (node)
					{
						if (node.Name == "event")
						{
							// Event names MUST go last in fingerprint construction
							m_fingerprint = node.InnerText;
						}
					}
				}
				if (string.IsNullOrEmpty (m_fingerprint)) {
					// we should at least have ONE leaf node!
					throw new ServerException (
							"Valdelin.XProtocol.NoMethod"
							);
				}
			} else {
				// Any other root name is rejected, and the name is passed along in the error.
				throw new ServerException (
						"Valdelin.XProtocol.UnknownCommand",
						i_root.Name
						);
			}
		}
		#endregion

		#region IRequest Member
		/// <summary>
		/// Returns the entry by position only; i_type is not consulted. Must be called before
		/// ReleaseArgs, which sets the list to null.
		/// </summary>
		public object GetArg (Type i_type, int i_index)
		{
			return m_arguments [i_index];
		}

		/// <summary>
		/// Drops the deserialized arguments and the deserialization context; m_serialContext is
		/// kept because AddRetval still uses it.
		/// </summary>
		public void ReleaseArgs ()
		{
			m_arguments.Clear ();
			m_arguments = null;
			m_deserialContext = null;
		}

		public void BeginResponse ()
		{
			ExecContext.CurrentContext.Flush ();

			ChunkedXmlXPChannel channel = Channel as ChunkedXmlXPChannel;
			// If the channel is gone or is not a chunked channel, no writer is created, and the
			// later AddRetval and EndAndSendResponse calls do nothing.
			if (channel == null) {
				return;
			}
			m_responseStream = channel.CreateRequestStream ();

			m_response = new System.Xml.XmlTextWriter (m_responseStream, XmlUdtSerializer.utf8NoPrefix);
			m_response.Formatting = Formatting.None;

			// The object-response element stays open; AddRetval appends retval children and
			// EndAndSendResponse closes it.
			m_response.WriteStartElement ("object-response");
			m_response.WriteAttributeString ("request-id", requestId);
		}

		public void AddRetval (object i_data, Type i_type)
		{
			if (m_response == null) {
				return;
			}

			// Add unknown object automatically
			ServerObjectBase serverObj = i_data as ServerObjectBase;
			// Any server object being returned is registered with the channel before it is
			// serialized.
			if (serverObj != null) {
				Channel.RegisterObject (serverObj);
			}

			// Prefetch replies of server objects use the managed serializer: argument 0 chooses
			// the depth, true giving kPrefetch and false kDeep, and the object's own typeName is
			// written as the type attribute.
			if (requestType == eRequestType.kPrefetch && serverObj != null)
			{
				// Prefetch data serialized as xml instance -> inject object type
				bool depth1 = (bool)GetArg (typeof (bool), 0);
				if (Log.TraceEnabled (XPServer.kTraceDataSync))
				{
					Log.Trace(XPServer.kTraceDataSync, 
						"Srv Fetch data {0}:{1}",
						GetType().Name, objectId);
				}
				XProtocolObjectSkeleton.eSerializationDepth depth = depth1 ? XProtocolObjectSkeleton.eSerializationDepth.kPrefetch : XProtocolObjectSkeleton.eSerializationDepth.kDeep;
				SerializationContext context = new SerializationContext (XmlManagedSerializer.Instance, depth, true);
				ITypeSerializer serial = XmlManagedSerializer.Instance.GetTypeSerializer (serverObj.GetType ());
				m_response.WriteStartElement ("retval");
				m_response.WriteAttributeString ("type", serverObj.typeName);
				serial.Serialize (context, m_response, serverObj);
				m_response.WriteEndElement ();
			} else {
				m_response.WriteStartElement ("retval");
				// For a null value the declared type picks the type name and serializer; otherwise
				// the runtime type does, so a subclass instance is written as the subclass.
				Type managedType = i_data == null ? i_type : i_data.GetType ();
				m_response.WriteAttributeString ("type", XmlUdtSerializer.Instance.GetIxlevikTypeName (managedType));
				ITypeSerializer serial = XmlUdtSerializer.Instance.GetTypeSerializer (managedType);
				serial.Serialize (m_serialContext, m_response, i_data);
				m_response.WriteEndElement ();
			}
		}

		public void EndAndSendResponse ()
		{
			if (m_response == null) {
				return;
			}

			try {
				// Closes object-response, or event-preliminary-resp when the reply was started by
				// BeginEventResponse.
				m_response.WriteEndElement (); // object-response
				m_response.Flush ();

				m_response.Close ();
				m_responseStream.Close ();
			} catch (Exception ex) {
				Log.Error (ex);
			}
		}

		public void SendError(ServerException e)
		{
			ChunkedXmlXPChannel channel = Channel as ChunkedXmlXPChannel;
			if (channel == null) {
				return;
			}

			// method-call -> method-failure
			// or
			// event-registration -> event-registration-failure
			string failureName = requestName;
			string prefix = null;

			// "object-request" gives "object-failure", "event-request" gives "event-failure", and
			// "event-cancellation" also gives "event-failure"; any other name just gets "-failure"
			// appended.
			if (failureName.EndsWith("-request")) {
				prefix = failureName.Substring (0, failureName.Length - "-request".Length);
			} else if (failureName.EndsWith("-cancellation")) {
				prefix = failureName.Substring (0, failureName.Length - "-cancellation".Length);
			} else {
				prefix = failureName;
			}

			failureName = prefix + "-failure";

			// The failure document goes on its own new stream, separate from any reply begun with
			// BeginResponse.
			Stream responseStream = channel.CreateRequestStream ();

			XmlTextWriter response = new System.Xml.XmlTextWriter (responseStream, XmlUdtSerializer.utf8NoPrefix);

			// failure-element
			response.WriteStartElement (failureName);
			response.WriteAttributeString ("request-id", requestId);

			// ixlevik-status
			response.WriteStartElement ("ixlevik-status");

			// id
			response.WriteStartElement ("id");
			response.WriteString (e.MessageId);
			response.WriteEndElement ();

			// text
			response.WriteStartElement ("text");
			response.WriteString (e.Message);
			response.WriteEndElement ();

			// trace
			response.WriteStartElement ("trace");
			response.WriteString (e.StackTrace);
			response.WriteEndElement ();

			// end ixlevik-status
			response.WriteEndElement ();

			// end failure-element
			response.WriteEndElement ();

			response.Flush ();
			response.Close ();
			responseStream.Close ();

			// A half-written normal reply is closed without its root element being ended, so only
			// the failure document is completed.
			if (m_response != null) {
				m_response.Close ();
			}
			if (m_responseStream != null) {
				m_responseStream.Close ();
			}
		}

		#endregion

		#region Additional Helpers
		public void BeginEventResponse ()
		{
			// Taken before the channel check; the matching release is in EndAndSendEventResponse,
			// and because this is a Monitor, the release must happen on the same thread.
			System.Threading.Monitor.Enter (m_lock);

			ChunkedXmlXPChannel channel = Channel as ChunkedXmlXPChannel;
			if (channel == null) {
				return;
			}
			m_responseStream = channel.CreateRequestStream ();

			m_response = new System.Xml.XmlTextWriter (m_responseStream, XmlUdtSerializer.utf8NoPrefix);

			// Unlike BeginResponse, this does not flush the execution context, and it leaves the
			// writer's formatting at its default.
			m_response.WriteStartElement ("event-preliminary-resp");
			m_response.WriteAttributeString ("request-id", requestId);
		}
       
		public void EndAndSendEventResponse ()
		{
			try
			{
				// The lock taken in BeginEventResponse is released even when ending the reply
				// throws.
				EndAndSendResponse();
			}
			finally
			{
				System.Threading.Monitor.Exit(m_lock);
			}
		}

		/// <summary>
		/// Applies the flush payload kept by the constructor onto node; for any other request type
		/// m_flushArgument is null and the call does nothing.
		/// </summary>
		public void ProcessFlush (ServerObjectBase node)
		{
			if (m_flushArgument != null) {
				if (Log.TraceEnabled (XPServer.kTraceDataSync))
				{
					Log.Trace(XPServer.kTraceDataSync, 
						"Srv Flush data {0}:{1}",
						GetType().Name, objectId);
				}

				// Lock-in the object in the current thread context, 
				// to prevent any others from updating its value
				ExecContext context = ExecContext.CurrentContext;
				try {
                    context.ChannelWriteLock = true;

					context.DelayEvents = true;

					// Also, we have to report this object as previously changed by the client, for proper event exclusion
					context.ReportChangedByClient (node);

					// Environment set-up; update the node
					DeserializationContext subcontext = new DeserializationContext (XmlManagedSerializer.Instance);
					ObjMngSerializer objSerializer = new ObjMngSerializer ();
					// Deserializes into the existing node instance instead of creating a new
					// object.
					objSerializer.Deserialize (subcontext, m_flushArgument, node.GetType(), node);

					context.ChannelWriteLock = false;
				} catch {
					// Ensure an event flush is issued after an erronated attempt to update the object
					// (which is the most likely cause of the exception in the first place)
					object[] eventArgs = {node.objectId};
					context.Channel.EmitOneEvent (ExecContext.ChangeEvent, eventArgs);
					throw;
				} finally {
					// The finally block runs on both the success and failure paths: it clears the
					// write lock, releases the node's lock on the channel and flushes the context.
					context.ChannelWriteLock = false;
					node.FullReleaseLock (context.Channel);
					context.Flush ();
				}
			}
		}
		#endregion
	}
}
