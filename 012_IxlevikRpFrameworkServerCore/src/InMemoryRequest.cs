/*
 * Adapts a marshalled server request to IRequest for an in-memory channel. The constructor copies
 * the identifiers, picks a request type from the cancellation and registration flags, and stores
 * the arguments while it builds the fingerprint. Callers read inputs with GetArg, then call
 * BeginResponse or BeginEventResponse, which clear the argument list. AddRetval refills that list
 * with output values, and EndAndSendResponse wraps them in an InMemoryResponse passed to the
 * channel's Callback.
 */
using System;
using System.Collections;
namespace Ixlevik.RpFramework.Server.Core {

	/// <summary>
	/// This class is used by InMemory protocol.
	/// Please monitor XProto messages for consistency checks.
	/// </summary>
	internal class InMemoryRequest : IRequest {
		InMemoryXPChannel m_channel;

		eRequestType m_requestType;
		string		m_requestName = "";
		string		m_fingerprint;
		long		m_requestId;
		Guid		m_objectId;
		string	 m_objectType, m_version, m_method;
		ArrayList	 m_arguments = new ArrayList();

		/// <summary>
		/// Taken by BeginEventResponse and released only by EndAndSendEventResponse, so the two
		/// calls must be paired on the same thread.
		/// </summary>
		object 	m_lock = new object();

		public InMemoryRequest(InMemoryXPChannel i_channel, Marshaller.ISrvRequest i_request) {
			m_channel = i_channel;
			// The fingerprint starts as the method name, and the loop below appends one segment
			// per argument.
			m_method = m_fingerprint = i_request.Name;

			m_requestId = i_request.RequestId;
			m_objectId  = i_request.ObjectId;
			m_version = i_request.Version;
			m_objectType = i_request.ObjectType;

			// Cancellation is checked before registration, so a request flagged as both counts as
			// a cancellation. kPrefetch and kFlush are never produced here.
			if(i_request.IsEventCancellation)
				m_requestType = eRequestType.kEventCancellation;
			else if(i_request.IsEventRegistration)
				m_requestType = eRequestType.kEventRegistration;
			else
				m_requestType = eRequestType.kMethod;

			// Add arguments
			foreach(Marshaller.SrvArgument argument in i_request.Arguments) {
				m_arguments.Add(argument);

				// Only the part after the last '.' or '+' is kept. For example, an argument of
				// type "A.B+C" with direction "in" appends "/in_C".
				string[] fingerprint = argument.Type.Split(".+".ToCharArray());
				string typeName = fingerprint[fingerprint.Length - 1];
				m_fingerprint+= "/" + argument.Direction + "_" + typeName;
			}
		}
        public XPChannel	Channel {
			get { return m_channel; }
		}
		public eRequestType requestType {
			get { return m_requestType; }
		}
		public string fingerprint {
			get { return m_fingerprint; }
		}
		public string requestId {
			get { return Convert.ToString(m_requestId); }
		}
		public Guid objectId {
			get { return m_objectId; }
		}
		public string requestName {
			get { return m_requestName; }
		}
		public string objectType {
			get { return m_objectType; }
		}
		public string version {
			get { return m_version; }
		}
		public string method {
			get { return m_method; }
		}
		/// <summary>
		/// Send the failed outcome of this request.
		/// </summary>
		public void SendError(ServerException e) {
			InMemoryResponse r;
			// The flag passed to the response is true only for method requests.
			r = new InMemoryResponse(m_requestId, m_requestType == eRequestType.kMethod, e);
            m_channel.Callback(r);
		}
		public object GetArg(System.Type i_type, int i_index) {
			Marshaller.SrvArgument argument;
			argument = m_arguments[i_index] as Marshaller.SrvArgument;
			// i_index must be within the stored arguments. After ReleaseArgs or either Begin call
			// the list is empty, and the ArrayList lookup throws.
			object arg = InMemoryConvert.ToServer(i_type, argument.Value, null);
			return arg;

		}
		public void ReleaseArgs() {
			m_arguments.Clear();
		}
		public void BeginResponse() {
			// Flushes the current execution context before the argument list is reused for return
			// values.
			ExecContext.CurrentContext.Flush();
			m_arguments.Clear();
		}
		public void BeginEventResponse() {
			System.Threading.Monitor.Enter(m_lock);
			m_arguments.Clear();
		}
		public void EndAndSendEventResponse() {
			try {
				// The lock is released in finally, even when sending throws.
				EndAndSendResponse();
			}
			finally {
				System.Threading.Monitor.Exit(m_lock);
			}
		}
		public void AddRetval(object i_data, System.Type i_type) {
			// A null value falls back to the declared type; otherwise the runtime type supplies
			// the type name.
			System.Type type = i_data == null ? i_type : i_data.GetType();
			string ixlevikTypeName = XmlUdtSerializer.Instance.GetIxlevikTypeName(type);
			// Return values are appended to the list cleared by a Begin call, each stored as an
			// "out" argument in call order.
			object client = InMemoryConvert.ToClient(Channel, i_data);
			// Add arguments
			m_arguments.Add(new Marshaller.SrvArgument(client, ixlevikTypeName, "out"));
		}
		public void EndAndSendResponse() {
			InMemoryResponse r;
			r = new InMemoryResponse(m_requestId, m_requestType == eRequestType.kMethod, (Marshaller.SrvArgument[])m_arguments.ToArray(typeof(Marshaller.SrvArgument)));
            m_channel.Callback(r);
		}
		public void ProcessFlush(ServerObjectBase node) {
			throw new NotImplementedException("ProcessFlush()");
		}
	}
}
