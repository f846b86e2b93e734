using System;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core {
	/// <summary>
	/// The in-memory request only ever produces the first three values.
	/// </summary>
	public enum eRequestType  {kMethod, kEventRegistration, kEventCancellation, kPrefetch, kFlush };

	// Represents the code of a request.
	public interface IRequest {

		XPChannel			Channel {get;}

		eRequestType requestType { get; }

		// Gets the fingerprint (code) of the request.
		string fingerprint { get; }

		// Gets the ID of the request.
		string requestId { get; }

		// Gets the objectId relative to the current request.
		Guid objectId { get; }

		// Gets the name used to create the request in the Action factory.
		// This field is used by the Soap implementation
		string requestName { get; }

		string objectType { get; }

		string version { get; }

		string method { get; }

		/// <summary>
		/// Use this only in case you send the result using DirectChannel directly.
		/// </summary>
		void SendError(ServerException e);

		/// <summary>
		/// The index is the argument's position in the call, and the value is converted to the
		/// given type.
		/// </summary>
		object GetArg(Type i_type, int i_index);

		/// <summary>
		/// Before this operation, you can use i_request.GetArg() to retrieve called method's input/output parameters.
		/// </summary>
		void ReleaseArgs();

		/// <summary>
		/// Before this operation you could use ReleaseArgs().
		/// If responsibility of sending response is not inside current Request, object should be locked when calling
		/// BeginResponse() and unlocked after AddRetval().
		/// </summary>
		void BeginResponse();

		/// <summary>
		/// Use this if there are output input parameters and/or return value.
		/// Do not use this if the output is void (does not have a return value).
		/// </summary>
		void AddRetval(object i_data, Type i_type);

		/// <summary>
		/// Responsibility for sending this request is in hands of current Request.
		/// If this happens in event context preferable, use BeginEventResponse() which also locks the object.
		/// Use BeginResponse() otherwise.
		/// </summary>
		void BeginEventResponse();

		/// <summary>
		/// If there isn't any request commited, SendChangeProperties() will call this method to send the response.
		/// </summary>
		void EndAndSendEventResponse();

		/// <summary>
		/// Sends all return values added since the response began.
		/// </summary>
		void EndAndSendResponse();

		void ProcessFlush(ServerObjectBase node);
	}

}
