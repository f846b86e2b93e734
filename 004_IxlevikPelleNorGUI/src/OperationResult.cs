using Ixlevik.PelleNor.Interfaces;

namespace Ixlevik.PelleNor.GUI
{
    /// <summary>
    /// The result of an operation.
    /// </summary>
    public class OperationResult
    {
        /// <summary>
        /// The current status, indicating if the operation has succeeded or failed.
        /// </summary>
        public bool Status { get; set; }

        /// <summary>
        /// The name of the operation.
        /// </summary>
        public string Operation { get; set; }

        /// <summary>
        /// The license content of the operation.
        /// </summary>
        public string LicenseContent { get; set; }

        /// <summary>
        /// The formatted error returned by server for the failed operation.
        /// </summary>
        public FormattedServerError FormattedError { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public OperationResult()
        {
            // A new result counts as failed until Status is set, so callers must mark success
            // explicitly.
            this.Status = false;
            // Strings start empty rather than null, and a null FormattedError means no server
            // error is attached.
            this.Operation = string.Empty;
            this.FormattedError = null;
            this.LicenseContent = string.Empty;
        }
    }
}
