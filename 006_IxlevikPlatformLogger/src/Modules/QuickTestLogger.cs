/*
 * Provides the "QuickTests" logger lazily. On the first Instance call, under a lock, it reuses an
 * IxLogger already stored under that key in LoggersContainer, or else creates a QuickTestLogger.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class QuickTestLogger : IxLogger
    {
        #region Fields

        private static IxLogger m_instance = null;
        private static object m_syncObject = new object();

        #endregion

        #region Constructor

        private QuickTestLogger(string i_moduleName)
            : base(i_moduleName)
        {
        }

        #endregion

        #region Properties

        public static ILogger Instance
        {
            get
            {
                lock (m_syncObject)
                {
                    if (m_instance == null)
                    {
                        // On a miss, TryGetValue sets m_instance to null, so the fallback always
                        // runs in that case. Once the field is non-null, later calls skip both
                        // steps and return the cached object.
                        if (LoggersContainer.Instance.Loggers.TryGetValue("QuickTests", out m_instance) == false)
                        {
                            m_instance = new QuickTestLogger("QuickTests");
                        }
                    }
                }

                return m_instance;
            }
        }

        #endregion
    }
}
