/*
 * Top-level logger type that adds nothing to IxLogger beyond passing the id to its constructor.
 */
using System.Collections.Concurrent;
using Ixlevik.Platform.Logger.Impl;

namespace Ixlevik.Platform.Logger.Impl
{
    public class TopModuleLogger : IxLogger
    {
        public TopModuleLogger(string i_loggerId)
            :base(i_loggerId)
        {
        }
    }
}
