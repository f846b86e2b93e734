/*
 * Holds the single logger for the "TestConductorAgent" module. The private constructor makes
 * Instance the only access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class TestConductorAgentLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created by the static initializer on first use of the type, so it is never null.
        /// </summary>
        private static TestConductorAgentLogger m_instance = new TestConductorAgentLogger("TestConductorAgent");

        #endregion

        #region Constructor

        private TestConductorAgentLogger(string i_moduleName)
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
