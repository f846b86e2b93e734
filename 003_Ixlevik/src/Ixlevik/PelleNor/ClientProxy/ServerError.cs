using System.Collections.Generic;

namespace Ixlevik.PelleNor.ClientProxy
{
    /// <summary>
    /// An error raised on the client side, formatted by ErrorFormatting from the embedded catalog
    /// (resources/errorMessages.xml, one errorMessage per code). Each key below is a placeholder
    /// that the catalog's texts may hold; it is replaced by the value set here, or by nothing.
    /// </summary>
    public class ServerError
    {
        public enum eErrorCode
        {
            Exception,
            IxLicensingServiceConnectError,
            DiagnosticActivServiceError,
            INVALID_OUTPUT_FOLDER,
            INVALID_OUTPUT_PATH,
            INVALID_OUTPUT_ARCHIVE
        }

        private const string LIC_LOCATION = "{LicLocation}";
        private const string ZIP_FILE_LOCATION = "{ZipFileLocation}";

        private Dictionary<string, string> m_values = new Dictionary<string, string>()
        {
            { LIC_LOCATION, string.Empty },
            { ZIP_FILE_LOCATION, string.Empty }
        };

        public ServerError(eErrorCode error)
        {
            Error = error;
        }

        public eErrorCode Error { get; private set; }

        /// <summary>
        /// The licence server (host name) the failed call was meant for.
        /// </summary>
        public string LicLocation
        {
            get { return m_values[LIC_LOCATION]; }
            set { m_values[LIC_LOCATION] = value; }
        }

        /// <summary>
        /// The diagnostics archive path that was refused.
        /// </summary>
        public string ZipFileLocation
        {
            get { return m_values[ZIP_FILE_LOCATION]; }
            set { m_values[ZIP_FILE_LOCATION] = value; }
        }

        public IEnumerable<string> GetKeys()
        {
            return m_values.Keys;
        }

        public string GetValue(string key)
        {
            return m_values[key] ?? string.Empty;
        }
    }
}
