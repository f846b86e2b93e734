/*
 * Pairs a new outgoing request stream on the client channel with the input stream the server
 * channel gives for that request's id, so the reply can be read from Response.
 */
namespace Ixlevik.RpFramework.Communication
{
    public class ChunkedRequest
    {
        private ChunkedOutputStream m_request;
        private PushPullMemoryStream m_respose;

        public ChunkedRequest(ClientChannel sendChannel, ServerChannel recvChannel)
        {
            m_request = sendChannel.CreateRequestStream();
            m_respose = recvChannel.GetOrCreateInputStream(m_request.Id, false);
        }

        public ChunkedOutputStream Request
        {
            get { return m_request; }
        }

        public PushPullMemoryStream Response
        {
            get { return m_respose; }
        }
    }
}
