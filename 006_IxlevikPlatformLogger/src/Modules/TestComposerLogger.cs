/*
 * Holds the single logger for the "TestComposer" module. The private constructor makes Instance
 * the only access point.
 */
using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;

namespace Ixlevik.Platform.Logger.Modules
{
    public class TestComposerLogger : IxLogger
    {
        #region Fields

        /// <summary>
        /// Created by the static initializer on first use of the type.
        /// </summary>
        private static TestComposerLogger m_instance = new TestComposerLogger("TestComposer");

        #endregion

        #region Constructor

        private TestComposerLogger(string i_moduleName):
            base(i_moduleName)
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
