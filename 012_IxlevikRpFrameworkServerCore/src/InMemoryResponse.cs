/*
 * Holds the outcome of one request in memory as an ISrvResponse: either the returned arguments or
 * the message id, text and stack trace of a ServerException, with IsError telling which case it is
 * and IsMethod passed through from the caller.
 */
using Ixlevik.RpFramework.Server.Marshaller;

namespace Ixlevik.RpFramework.Server.Core
{
	class InMemoryResponse : ISrvResponse
	{
		private long m_requestId;
		private bool m_error = false;
        private bool m_method = false;
        /// <summary>
        /// Starts as an empty array, so an error response reports no arguments instead of null; the
        /// error strings likewise stay empty for a successful response.
        /// </summary>
        private SrvArgument[] m_arguments = new SrvArgument[0];
        private string m_errorId = string.Empty;
		private string m_errorMsg = string.Empty;
		private string m_errorStack = string.Empty;

       public InMemoryResponse (long i_requestId, bool i_method, SrvArgument[] i_args)
       {
           m_requestId = i_requestId;
           m_arguments = i_args;
           m_method = i_method;
       }

       public InMemoryResponse (long i_requestId, bool i_method, ServerException i_err)
		{
			m_requestId = i_requestId;
			m_errorId = i_err.MessageId;
			m_errorMsg = i_err.Message;
			m_errorStack = i_err.StackTrace;
			m_error = true;
            m_method = i_method;
		}

		#region ISrvResponse Member
		public long RequestId
		{
			get { return m_requestId; }
		}

        public SrvArgument[] Arguments
        {
            get { return m_arguments; }
        }

        public bool IsError
		{
			get { return m_error; }
		}

        public bool IsMethod
        {
            get { return m_method; }
        }
        
		public string ErrorId
		{
			get { return m_errorId; }
		}

		public string ErrorMessage
		{
			get { return m_errorMsg; }
		}

		public string ErrorStack
		{
			get { return m_errorStack; }
		}
		#endregion
	}
}
