/*
 * Holds the single logger for the "StatViewer" module. The private constructor makes Instance the
 * only access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class StatViewerLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created by the static initializer on first use of the type.
        /// </summary>
        private static StatViewerLogger m_instance = new StatViewerLogger("StatViewer");

        #endregion

        #region Constructor

        private StatViewerLogger(string i_moduleName)
            : base(i_moduleName)
        {
        }

        #endregion

        #region Properties

        public static ILogger Instance
        {
            get
            {
                return m_instance;
            }
        }

        #endregion
    }
}
