using System.Collections.Generic;
using System.Linq;

namespace Ixlevik.PelleNor.Interfaces
{
    #region Migration response objects
    /// <summary>
    /// One registration number with its activation codes; public fields, both starting empty.
    /// </summary>
    public class MigrationActivations
    {
        public string RegistrationNumber;
        public List<string> ActivationCodesList;

        public MigrationActivations()
        {
            RegistrationNumber = "";
            ActivationCodesList = new List<string>();
        }
    }

    /// <summary>
    /// LastMigrationResult is pre-built, so callers can read it even when Status is false.
    /// </summary>
    public class MigrationResponse
    {
        public bool Status { get; set; }
        public MigrationResult LastMigrationResult { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public MigrationResponse()
        {
            Status = false;
            LastMigrationResult = new MigrationResult();
            FormattedError = new FormattedServerError();
        }
    }

    /// <summary>
    /// Carries its own Status and FormattedError apart from the wrapping MigrationResponse; the two
    /// lists are public fields.
    /// </summary>
    public class MigrationResult
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public List<MigrationActivations> RegistrationList;
        public List<string> FailedToMigrateList;
        public string MigrationFileLocation { get; set; }
        public string Messages { get; set; }
        public bool IsMigrated { get; set; }
        public bool IsRehosted { get; set; }
        public bool ShowMigrationReport { get; set; }

        public MigrationResult()
        {
            Status = false;
            FormattedError = new FormattedServerError();
            MigrationFileLocation = string.Empty;
            Messages = string.Empty;
            RegistrationList = new List<MigrationActivations>();
            FailedToMigrateList = new List<string>();
            IsMigrated = false;
            IsRehosted = false;
            // The report is shown by default; DisableMigrationReport is the switch to turn it off.
            ShowMigrationReport = true;
        }
    }

    /// <summary>
    /// Status says whether the query worked; IsHostMigrated holds the answer, and both start false.
    /// </summary>
    public class IsHostMigratedResponse
    {
        public bool Status { get; set; }
        public bool IsHostMigrated { get; set; }
        public FormattedServerError FormattedError { get; set; }

        public IsHostMigratedResponse()
        {
            Status = false;
            IsHostMigrated = false;
            FormattedError = new FormattedServerError();
        }
    }

    /// <summary>
    /// Data starts empty, not null.
    /// </summary>
    public class OfflineMigrationData
    {
        public bool Status { get; set; }
        public FormattedServerError FormattedError { get; set; }
        public string Data { get; set; }

        public OfflineMigrationData()
        {
            Status = false;
            FormattedError = new FormattedServerError();
            Data = string.Empty;
        }
    }

    #endregion

    #region License Service Interface
    /// <summary>
    /// Implements license migration API.
    /// </summary>
    public interface ILicenseMigration
    {

        /// <summary>
        /// Migrates the host with data found in the specified arhive file
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        /// <param name="offlineMigrationResponse">Response collected from the fulfillment portal</param>
        /// <returns>A response structure that contains processing result on success or error string on failure</returns>
        MigrationResponse MigrateHost(string dns, string offlineMigrationResponse);

        /// <summary>
        /// Force a completed migration. This will tell IXON.bin to switch to the CLSID of ixoslicensing instead of wirlessinterface
        /// This is designed to fix migration issues where dump.bin has been cleared due to reboots or conversion issues.
        /// </summary>
        /// <returns>Migration Response with a MigrationResult object result</returns>
        MigrationResponse ForceCompleteMigration();

        /// <summary>
        /// Gets the latest migration result. Will re-query the KBShell binaries and the XML files to retreive this data
        /// </summary>
        MigrationResponse GetLastMigrationResponse();

        /// <summary>
        /// Disables the migration report on completition. If the migration report fails to initialize, this will prevent multiple attempts.
        /// </summary>
        void DisableMigrationReport();

        /// <summary>
        /// Gets the legacy host ID of the local machine
        /// </summary>
        HostIdResponse GetIxlevikWinHostid();

        /// <summary>
        /// Gets the second version of the legacy host ID of the local machine
        /// </summary>
        HostIdResponse GetIxlevikWinHostidV2();

        /// <summary>
        /// Gets the data needed for an offline migration
        /// </summary>
        /// <param name="dns">Address (DNS name or IPV4/V6)</param>
        OfflineMigrationData GetOfflineMigrationData(string dns);
    }
    #endregion
}
