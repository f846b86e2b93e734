/*
 * Holds the single logger for the "ChassisManager" module. The constructor is private, so Instance
 * is the only access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class ChassisManagerLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created once by the static initializer, before Instance can return it.
        /// </summary>
        private static ChassisManagerLogger m_instance = new ChassisManagerLogger("ChassisManager");

        #endregion

        #region Constructor

        private ChassisManagerLogger(string i_moduleName)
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
