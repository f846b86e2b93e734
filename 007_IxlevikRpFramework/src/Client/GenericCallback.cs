/*
 * Blocks a caller until an asynchronous remote call completes, then hands back the call's results
 * or rethrows its error. The caller passes the Callback delegate to the asynchronous call and then
 * calls WaitOne. privCallback stores the arguments and exception and signals the shared event,
 * which wakes WaitOne. WaitOne disposes the event in its finally block and clears the field, so
 * each instance supports exactly one wait.
 */
using System;
using System.Threading;
using Ixlevik.RpFramework.Logging;
using Ixlevik.RpFramework.Client.Marshaller;

namespace Ixlevik.RpFramework.Client
{
	public class GenericCallback
	{
		private AutoResetEvent m_event = new AutoResetEvent(false);
		private object[] m_arguments;
		private ClientException m_exception;
        private TransactionContext m_context;

		public readonly ArgumentsCallback Callback;

        /// <summary>
        /// Reads or writes the results that privCallback stored; m_arguments stays null until the
        /// callback has run.
        /// </summary>
        public object this[int index]
        {
            get { return m_arguments[index]; }
            set { m_arguments[index] = value; }
        }

        [System.Obsolete("You have to use constructor with transaction context")]
		public GenericCallback()
		{
			Callback = new ArgumentsCallback(privCallback);
		}

        public GenericCallback(ITransactionContext context)
        {
            // The cast means the context must be a TransactionContext; its RemoteCallTimeOut later
            // bounds the wait.
            m_context = (TransactionContext)context;
            Callback = new ArgumentsCallback(privCallback);
        }

        private void privCallback(object[] i_argv, ClientException i_exception)
        {
            m_arguments = i_argv;
            m_exception = i_exception;
            try
            {
                // Reading the field into a local once, plus the catch below, covers a callback
                // that arrives after WaitOne has nulled and disposed the event.
                AutoResetEvent evntHandle = m_event;
                if (evntHandle != null)
                {
                    evntHandle.Set();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void WaitOne()
        {
            AutoResetEvent evntHandle = m_event;
            try
            {
                // With no transaction context the wait is unbounded; a non-infinite timeout on the
                // current execution context overrides this value below.
                int timeout = m_context == null ? Timeout.Infinite : m_context.RemoteCallTimeOut;
                ClientExecContext executionContext = ClientExecContext.CurrentContext;
                if (executionContext != null)
                {
                    // Waiting here while a synchronous event is still being processed would block
                    // the thread that has to deliver the reply.
                    if (executionContext.ProcessingSynEvent)
                    {
                        throw new InvalidOperationException("Can't call sync remote method out of Sync Event callback. Deadlock condition.");
                    }
                    if (executionContext.RemoteCallTimeOut != Timeout.Infinite)
                        timeout = executionContext.RemoteCallTimeOut;
                    // The handle is registered only for the length of the wait and is unregistered
                    // straight after it, whether the wait timed out or not.
                    executionContext.RegisterRemoteWait(evntHandle);
                }
                if (!evntHandle.WaitOne(timeout))
                {
                    // On timeout any error from the server is replaced by the timeout error, since
                    // the call has not answered.
                    m_exception = new RemoteCallTimeoutException(string.Format("Remote call exceeds timeout: {0} ms", timeout));
                }
                if (executionContext != null)
                {
                    executionContext.UnregisterRemoteWait(evntHandle);
                    // Cancellation is checked after unregistering and takes precedence over both a
                    // stored error and a timeout.
                    if (executionContext.IsCancelled)
                    {
                        throw new OperationCanceledException("RPF remote call was cancelled");
                    }
                }
                if (m_exception != null)
                {
                    throw m_exception;
                }
            }
            finally
            {
                m_event = null;
                evntHandle.Dispose();
            }
        }
    }
}
