/*
 * Provides the "SOCKSPlugin" logger lazily. The first Instance call reuses an IxLogger stored
 * under that key in LoggersContainer, or else creates a new SOCKSPluginLogger.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class SOCKSPluginLogger : IxLogger
    {
        private static IxLogger m_instance = null;
        private static object m_syncObject = new object();

        private SOCKSPluginLogger(string i_moduleName)
            : base(i_moduleName)
        {
        }

        public static ILogger Instance
        {
            get
            {
                lock (m_syncObject)
                {
                    if (m_instance == null)
                    {
                        // The lock keeps two first callers from each creating a logger, so every
                        // later caller gets the one object cached here.
                        if (LoggersContainer.Instance.Loggers.TryGetValue("SOCKSPlugin", out m_instance) == false)
                        {
                            m_instance = new SOCKSPluginLogger("SOCKSPlugin");
                        }
                    }
                }

                return m_instance;
            }
        }
    }
}
