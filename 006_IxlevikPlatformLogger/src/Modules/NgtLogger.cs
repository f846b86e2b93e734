/*
 * Holds the single logger for the "Ngt" module. The private constructor makes Instance the only
 * access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class NgtLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created once by the static initializer.
        /// </summary>
        private static NgtLogger m_instance = new NgtLogger("Ngt");

        #endregion

        #region Constructor

        private NgtLogger(string i_moduleName)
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
