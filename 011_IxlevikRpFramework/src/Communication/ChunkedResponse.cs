/*
 * Answers one incoming request. It refuses a stream flagged as a response, then opens an outgoing
 * response stream on the client channel that carries the request's id, so the peer can match the
 * reply to its request.
 */
using System;

namespace Ixlevik.RpFramework.Communication
{
    public class ChunkedResponse
    {
        private PushPullMemoryStream m_request;
        private ChunkedOutputStream m_respose;

        public ChunkedResponse(PushPullMemoryStream request, ClientChannel sendChannel)
        {
            if (request.IsResponse)
            {
                throw new InvalidOperationException("stream is not request");
            }

            m_request = request;
            m_respose = sendChannel.CreateResponseStream(m_request.Id);
        }

        public PushPullMemoryStream Request
        {
            get { return m_request; }
        }

        public ChunkedOutputStream Response
        {
            get { return m_respose; }
        }
    }
}
