/*
 * Keeps one shared logger for the licensing module. It is reached only through Instance, and it is
 * built once by a static initializer with a private constructor.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;

using NLog;
using ILogger = Ixlevik.Platform.Logger.Interfaces.ILogger;
using NLog.Config;
using NLog.Targets;
using System.Runtime.Remoting.Contexts;

namespace Ixlevik.Platform.Logger.Modules
{
    public class IxLicensingLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// The module name passed here is "Licensing", not the class name.
        /// </summary>
        private static IxLicensingLogger m_instance = new IxLicensingLogger("Licensing");

        #endregion

        #region Constructor

        private IxLicensingLogger(string i_moduleName)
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
