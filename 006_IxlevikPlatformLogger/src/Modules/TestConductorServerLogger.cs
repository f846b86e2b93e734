/*
 * Holds the single logger for the "TestConductorServer" module. The private constructor makes
 * Instance the only access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class TestConductorServerLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created by the static initializer on first use of the type, so it is never null.
        /// </summary>
        private static TestConductorServerLogger m_instance = new TestConductorServerLogger("TestConductorServer");

        #endregion

        #region Constructor

        private TestConductorServerLogger(string i_moduleName)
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
