using System;

namespace LoginApi.DataStructures
{
    /// <summary>
    /// Exceptions thrown because the user requested an operation that cannot be completed because the
    /// user is in offline mode.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class OfflineException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public OfflineException(string message)
            : base(message)
        {

        }
    }
}
