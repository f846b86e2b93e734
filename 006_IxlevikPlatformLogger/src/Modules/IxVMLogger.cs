/*
 * Holds the single logger for the "IxVM" module. The private constructor makes Instance the only
 * access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class IxVMLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created once by the static initializer.
        /// </summary>
        private static IxVMLogger m_instance = new IxVMLogger("IxVM");

        #endregion

        #region Constructor

        private IxVMLogger(string i_moduleName)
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
