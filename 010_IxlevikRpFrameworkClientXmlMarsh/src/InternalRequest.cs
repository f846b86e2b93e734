/*
 * Represents a synchronous call to a named method on a remote object. The caller adds arguments
 * with AddArg, the response arrives through Process, and WaitOne blocks on a ManualResetEvent
 * until Process signals it. m_argumentList doubles as the lock that guards m_event.
 */
using System;
using System.Collections;
using System.Threading;
using Ixlevik.RpFramework.Client.Marshaller;

namespace Ixlevik.RpFramework.Client.XmlMarshaller
{
    public class InternalRequest : RequestBase, IWaitable
    {
        public InternalRequest(IRemoteObject i_obj, String i_method)
        {
            m_remoteObject = i_obj;
            m_methodName = i_method;
        }

        /// <summary>
        /// The array is built on first access and cached, so arguments added with AddArg afterwards
        /// do not show up here.
        /// </summary>
        public override Argument[] Arguments
        {
            get
            {
                if (null == m_arguments)
                {
                    m_arguments = (Argument[])m_argumentList.ToArray(typeof(Argument));
                }
                return m_arguments;
            }
        }

        public override bool IsEvent
        {
            get { return false; }
        }

        public override bool IsEventCancel
        {
            get
            {
                return false;
            }
            set
            {

            }
        }

        public override bool IsSync
        {
            get { return true; }
        }

        public override bool IsOrdered
        {
            get { return false; }
        }

        internal IRemoteObject RemoteObject
        {
            get
            {
                return m_remoteObject;
            }
        }

        public override Type ObjectType
        {
            get
            {
                return m_remoteObject.GetType();
            }
        }

        public override Guid ObjectId
        {
            get
            {
                return m_remoteObject._ObjectId;
            }
        }

        public override String Target
        {
            get
            {
                return m_methodName;
            }
        }

        public void AddArg(Object i_value, Type i_sysType, eArgumentDirection i_direction)
        {
            m_argumentList.Add(new Argument(i_value, i_sysType, i_direction));
        }

        /// <summary>
        /// -1 waits without limit, 0 returns at once with whatever response is there (possibly
        /// null), and any other value waits that many milliseconds, e.g. 5000 throws after five
        /// seconds if Process never runs. After a completed wait the event is closed and cleared,
        /// so later calls return m_response immediately.
        /// </summary>
        public virtual IResponse WaitOne(int i_timeout)
        {
            ManualResetEvent evt;
            lock (m_argumentList)
            {
                evt = m_event;
            }

            if (null != evt)
            {
                if (-1 == i_timeout)
                {
                    evt.WaitOne();
                }
                else if (0 != i_timeout && !evt.WaitOne(i_timeout, false))
                {
                    throw new RemoteCallTimeoutException("InternalRequest exceeds timeout: " + i_timeout + " ms");
                }

                lock (m_argumentList)
                {
                    if (null != m_event)
                    {
                        m_event.Close();
                        m_event = null;
                    }
                }
            }
            return m_response;
        }

        /// <summary>
        /// The response is stored before Set so the waiter sees it; if the event has already been
        /// cleared, the response is only stored.
        /// </summary>
        public override void Process(IResponse i_response)
        {
            m_response = i_response;
            lock (m_argumentList)
            {
                if (null != m_event)
                {
                    m_event.Set();
                }
            }
        }

        /// <summary>
        /// Null until a response arrives.
        /// </summary>
        public ClientException Error
        {
            get
            {
                if (null == m_response)
                    return null;
                else
                    return m_response.Error;
            }
        }

        // cached marshaller Arguments
        private ArrayList m_argumentList = new ArrayList();
        private Argument[] m_arguments = null;

        // target object
        protected IResponse m_response = null;
        private IRemoteObject m_remoteObject = null;
        private String m_methodName = null;
        /// <summary>
        /// Starts unsignaled, so WaitOne blocks until Process sets it.
        /// </summary>
        private ManualResetEvent m_event = new ManualResetEvent(false);
    }
}
