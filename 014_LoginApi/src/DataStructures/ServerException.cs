using System;

namespace LoginApi.DataStructures
{
    /// <summary>
    /// Server exceptions thrown when the server can't fulfill the request that would require the server to be online.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class ServerException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ServerException(string message)
            : base(message)
        {

        }
    }
}
