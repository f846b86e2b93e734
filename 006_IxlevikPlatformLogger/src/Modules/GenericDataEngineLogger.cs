/*
 * Keeps one shared logger for the "GenericDataEngine" module. The name is passed to the IxLogger
 * base constructor, and callers reach the object only through the static Instance property because
 * construction is private.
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
    public class GenericDataEngineLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created eagerly when the type initializes, so Instance never returns null.
        /// </summary>
        private static GenericDataEngineLogger m_instance = new GenericDataEngineLogger("GenericDataEngine");

        #endregion

        #region Constructor

        private GenericDataEngineLogger(string i_moduleName)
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
