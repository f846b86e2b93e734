using System;

namespace Ixlevik.RpFramework.Client
{
    /// <summary>
    /// Communication protocol version mismatch exception.
    /// </summary>
    public class VersionException : ClientException
    {
        public VersionException(string i_text)
            : base(i_text)
        {
        }

        public VersionException(string i_id, string i_text)
            : base(i_id, i_text)
        {
        }
    }

    /// <summary>
    /// Exception is thrown if an operation generated an exception either on the client or remote
    /// side.
    /// </summary>
    public class RemoteException : ClientException
    {
        public RemoteException(string i_text)
            : base(i_text)
        {
        }

        public RemoteException(string i_id, string i_text)
            : base(i_id, i_text)
        {
        }

        /// <summary>
        /// Carries the remote stack trace along with the id and text. Of these constructors, only
        /// this one assigns m_trace.
        /// </summary>
        public RemoteException(string i_id, string i_text, string i_trace): base(i_id, i_text)
        {
            // This runs after base(i_id, i_text) has finished, so it replaces any value the base
            // constructor left in m_trace.
            m_trace = i_trace;
        }
    }

    /// <summary>
    /// Communication Exception signals a communication error.
    /// </summary>
    public class CommunicationException : ClientException
    {
        public CommunicationException(string i_text)
            : base(i_text)
        {
        }

        public CommunicationException(string i_id, string i_text)
            : base(i_id, i_text)
        {
        }
    }
};
