using System;

namespace Ixlevik.Licensing
{
    /// <summary>
    /// class contains API factory object
    /// </summary>
    internal static class LMAPIFactory
    {
        internal delegate ILMApi CreateDelegate(Guid clientId);

        /// <summary>
        /// When this is set, it replaces the real driver for every Create call, for example to
        /// supply a test implementation.
        /// </summary>
        internal static CreateDelegate CreateCallback;

        /// <summary>
        /// Factory method that returns interface object
        /// </summary>
        /// <returns></returns>
        public static ILMApi Create(Guid clientId)
        {
            if (CreateCallback != null)
            {
                return CreateCallback(clientId);
            }

            // Without a callback, a real driver is built, which opens a license handle
            // immediately.
            return new FNPDriver(clientId);
        }
    }
}
