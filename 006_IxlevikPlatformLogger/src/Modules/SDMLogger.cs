/*
 * Holds the single logger for a module whose name is "SDMLogger", suffix included. The private
 * constructor makes Instance the only access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class SDMLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created once by the static initializer.
        /// </summary>
        private static SDMLogger m_instance = new SDMLogger("SDMLogger");

        #endregion

        #region Constructor

        private SDMLogger(string i_moduleName)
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
