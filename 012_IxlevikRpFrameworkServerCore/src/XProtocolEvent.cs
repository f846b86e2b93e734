using Ixlevik.RpFramework.Server.Core;
using Ixlevik.RpFramework.Server.Marshaller.Binary.BinarySchema;   //sg!usings
using Ixlevik.RpFramework.Server.Marshaller.Binary;
using Ixlevik.RpFramework.Metaschema;

namespace Ixlevik.RpFramework.Server.Core
{
    /// <summary>
    /// Placeholder class for remote property events
    /// </summary>
    public class XProtocolEvent
    {
        /// <summary>
        /// A public method to be called by the method invoker in order to register
        /// the event request
        /// </summary>
        /// <param name="i_context">the request context</param>
        public void ProcessMessage(IRequest i_context)
        {
            // Every request type other than kEventRegistration is treated as a deregistration.
            if (i_context.requestType == eRequestType.kEventRegistration)
            {
                register(i_context);
            }
            else
            {
                deregister(i_context);
            }
        }

        /// <summary>
        /// Event registration:
        /// The method registers the request as pending event to be notified when 
        /// the event occurs
        /// </summary>
        /// <param name="i_context"></param>
        private void register(IRequest i_context)
        {
            // The channel keeps this event together with the request so it can be answered when
            // the event fires.
            i_context.Channel.RegisterEvent(this, i_context);
        }

        /// <summary>
        /// Event deregistration:
        /// Remove the registration from the system
        /// </summary>
        /// <param name="i_context"></param>
        private void deregister(IRequest i_context)
        {
            i_context.Channel.UnregisterEvent(this);
            // After removing the registration the pending request is answered with a cancel error
            // rather than left open.
            i_context.SendError(new ServerException("Valdelin.Cancel"));
        }

    }
}
