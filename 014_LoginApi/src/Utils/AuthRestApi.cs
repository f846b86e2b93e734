/*
 * Sends authentication requests with HttpWebRequest, either to a fixed auth server base address
 * or, through the internal AuthPut overload, to any full URI. That overload hands the sent request
 * to a handler supplied by the caller. A 200 response is read as UTF-8, and AuthGet and the
 * default PUT path pass its body to CheckResponseForError, which may throw ServerException.
 * Transport failures go to HandleWebException, which always throws: OfflineException for
 * connectivity and TLS failures, and a plain Exception otherwise.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.Script.Serialization;
using LoginApi.DataStructures;

namespace LoginApi.Utils
{
	// ReSharper disable once InconsistentNaming
	// ReSharper disable once ClassNeverInstantiated.Global
	internal class AuthRestApi
    {
        #region Private Fields
        private const string AuthServer = "https://auth-server.example/v1/";
        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Returns the "epoch" field of the JSON object at AuthServer plus uri, or an empty string
        /// when the status is not 200. A missing field throws KeyNotFoundException.
        /// </summary>
        public static string SimpleGet(string uri)
        {
            string epoch = String.Empty;
            HttpWebRequest request = WebRequest.Create(String.Format("{0}{1}", AuthServer, uri)) as HttpWebRequest;
            request.Method = "GET";

            try
            {
                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
                        JavaScriptSerializer json = new JavaScriptSerializer();
                        Dictionary<string, string> responseObject = json.Deserialize<Dictionary<string, string>>(streamReader.ReadToEnd());
                        epoch = responseObject["epoch"];
                    }
                }
            }
            catch (WebException webException)
            {
                HandleWebException(webException);
            }

            return epoch;
        }


        /// <summary>
        /// serverResponse records whether "success" parsed as a boolean, and temp holds the parsed
        /// value, which is false when parsing fails. ServerException is thrown only when
        /// friendlyErrorMessage is non-empty and success is not a parsed true, e.g. success false
        /// with a friendly message "Wrong password" throws ServerException("Wrong password"). Every
        /// other combination is at most logged.
        /// </summary>
        private static void CheckResponseForError(string response)
        {
            string friendlyMessage = AuthUtils.GetValueFromResponse(response, "friendlyErrorMessage");
            bool temp = false;
            bool serverResponse = bool.TryParse(AuthUtils.GetValueFromResponse(response, "success"), out temp);

            // Is the server message valid
            string serverMessage = AuthUtils.GetValueFromResponse(response, "errorMessage");

            // Case where there is an error in the communication with server but no friendlyMessage
            if (string.IsNullOrEmpty(friendlyMessage) && !string.IsNullOrEmpty(serverMessage) && !serverResponse)
            {
                LogProvider.Instance.Debug(String.Format("Got exception from server: ", response));
            }
            // Case where we need to display the error received from the server
            else if (!string.IsNullOrEmpty(friendlyMessage) && !temp)
            {
                LogProvider.Instance.Debug(String.Format("Got error from server: ", response));
                throw new ServerException(friendlyMessage);
            }
            // Case everything went fine
            else if (temp)
            {
                LogProvider.Instance.Debug(String.Format("Server response is OK ", response));
            }
        }

        /// <summary>
        /// The URL is AuthServer, uri and request joined directly, so request is a path or query
        /// suffix, not a body. headerInfo is enumerated without a null check. A non-200 success
        /// status returns an empty string.
        /// </summary>
        public static string AuthGet(string uri, string request, Dictionary<string, string> headerInfo)
		{
			string response = String.Empty;
			HttpWebRequest PostRequest = WebRequest.Create(String.Format("{0}{1}{2}", AuthServer, uri, request)) as HttpWebRequest;
			PostRequest.Accept = "application/json";
			PostRequest.ContentType = "application/json";
			foreach (var key in headerInfo.Keys)
			{
				PostRequest.Headers.Add(key, headerInfo[key]);
			}
		    PostRequest.Method = "GET";
            // HttpWebRequest's default Timeout of 100,000 ms becomes 1,000,000 ms, about 16.7
            // minutes.
            PostRequest.Timeout *= 10;
            try
			{
				HttpWebResponse WebResponse = PostRequest.GetResponse() as HttpWebResponse;
				if (WebResponse.StatusCode == HttpStatusCode.OK)
				{
					using (Stream resStream = WebResponse.GetResponseStream())
					{
						StreamReader sr = new StreamReader(resStream, Encoding.UTF8);
						response = sr.ReadToEnd();
						CheckResponseForError(response);
					}
				}

                WebResponse.Close();
            }
			catch (WebException webException)
			{
				HandleWebException(webException);
			}
			return response;
		}

		/// <summary>
		/// Takes a full URI, and headerInfo may be null. A WebException while opening or writing
		/// the request stream goes to HandleWebException, which throws, so requestSentHandler runs
		/// only after the whole body is written. The handler must call GetResponse itself, and its
		/// return value becomes this method's result.
		/// </summary>
		internal static string AuthPut(string uri, string request, Dictionary<string, string> headerInfo, Func<HttpWebRequest, string> requestSentHandler)
		{
			HttpWebRequest PostRequest = WebRequest.Create(uri) as HttpWebRequest;
			PostRequest.Accept = "application/json";
			PostRequest.ContentType = "application/json";
			if (headerInfo != null)
			{
				foreach (var key in headerInfo.Keys)
				{
					PostRequest.Headers.Add(key, headerInfo[key]);
				}
			}
			PostRequest.Method = "PUT";


			// Convert our parameters into a byte array.
			byte[] bytes = Encoding.UTF8.GetBytes(request);

			// Set the content length of the request object
			PostRequest.ContentLength = bytes.Length;

			// Write the request to the body of the HTTP request
			try
			{
				using (Stream requestStream = PostRequest.GetRequestStream())
				{
					requestStream.Write(bytes, 0, bytes.Length);
				}
			}
			catch (WebException webException)
			{
				HandleWebException(webException);
			}
			return requestSentHandler(PostRequest);
		}

		/// <summary>
		/// Returns the body of a 200 response after CheckResponseForError, or an empty string for
		/// other non-error statuses. Error statuses make GetResponse throw WebException, which
		/// HandleWebException turns into an exception.
		/// </summary>
		private static string HandleAuthPutRequestSent(HttpWebRequest req)
		{
			string response = String.Empty;

			try
			{
				HttpWebResponse postResponse = req.GetResponse() as HttpWebResponse;
				if (postResponse.StatusCode == HttpStatusCode.OK)
				{
					using (Stream resStream = postResponse.GetResponseStream())
					{
						StreamReader sr = new StreamReader(resStream, Encoding.UTF8);
						response = sr.ReadToEnd();
						CheckResponseForError(response);
					}
				}
			}
			catch (WebException webException)
			{
				HandleWebException(webException);
			}

			return response;
		}

		/// <summary>
		/// Prefixes AuthServer, so uri is relative to the fixed auth server, and responses are
		/// handled by HandleAuthPutRequestSent.
		/// </summary>
		public static string AuthPut(string uri, string request, Dictionary<string, string> headerInfo)
		{
		    return AuthPut(String.Format("{0}{1}", AuthServer, uri), request, headerInfo, HandleAuthPutRequestSent);
		}

		/// <summary>
		/// Never returns normally. The listed statuses mean the server could not be reached or a
		/// secure channel could not be set up, and they become OfflineException. Everything else,
		/// ProtocolError included, becomes a plain Exception carrying only the message.
		/// </summary>
		internal static void HandleWebException(WebException webException)
		{
			LogProvider.Instance.Debug("Exception encountered while contacting server: {0} (status: {1})", webException.Message, webException.Status);
			switch (webException.Status)
			{
				case WebExceptionStatus.NameResolutionFailure:
				case WebExceptionStatus.ConnectFailure:
				case WebExceptionStatus.SendFailure:
				case WebExceptionStatus.ConnectionClosed:
				case WebExceptionStatus.TrustFailure:
				case WebExceptionStatus.SecureChannelFailure:
				case WebExceptionStatus.Timeout:
				case WebExceptionStatus.ProxyNameResolutionFailure:
				case WebExceptionStatus.RequestProhibitedByProxy:
					throw new OfflineException(webException.Message);
				default:
					throw new Exception(webException.Message);
			}
		}
		#endregion Public Methods
    }
}
