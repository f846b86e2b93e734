/*
 * Holds the single logger for the "IxReporter" module. The private constructor makes Instance the
 * only access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class IxReporterLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created by the static initializer on first use of the type.
        /// </summary>
        private static IxReporterLogger m_instance = new IxReporterLogger("IxReporter");

        #endregion

        #region Constructor

        private IxReporterLogger(string i_moduleName)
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
