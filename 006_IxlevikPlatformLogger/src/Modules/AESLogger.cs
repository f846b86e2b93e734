/*
 * Holds the one logger for the "AES" module. The private constructor leaves the static Instance
 * property as the only way to reach it, and the module name goes unchanged to the IxLogger base
 * constructor.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;

using NLog;
using ILogger = Ixlevik.Platform.Logger.Interfaces.ILogger;
using NLog.Config;
using NLog.Targets;

namespace Ixlevik.Platform.Logger.Modules
{
    public class AESLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Built by the static initializer on first use of the type, so every caller shares this
        /// object.
        /// </summary>
        private static AESLogger m_instance = new AESLogger("AES");

        #endregion

        #region Constructor

        private AESLogger(string i_moduleName)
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
