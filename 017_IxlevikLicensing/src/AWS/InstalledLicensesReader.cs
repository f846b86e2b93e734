namespace Ixlevik.Licensing.AWS
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Reads the licences installed on this machine: each is one JSON file (*.json, the fields of
    /// InstalledLicense) in the licence settings directory, the folder "licenses" beside the
    /// program. A licence counts as registered when its file was written; one whose
    /// ExpirationDate has passed is left out, and a text field that a file leaves out reads empty.
    /// </summary>
    internal class InstalledLicensesReader
    {
        public InstalledLicensesReader()
        {
            InstalledLicenses = new List<InstalledLicense>();
            LastRegisteredLicenseDate = DateTime.MinValue;
        }

        public List<InstalledLicense> InstalledLicenses { get; private set; }

        /// <summary>
        /// UTC write time of the newest licence file read.
        /// </summary>
        public DateTime LastRegisteredLicenseDate { get; private set; }

        public bool ReadAllLicenses()
        {
            return ReadAllLicenses(DateTime.UtcNow);
        }

        /// <summary>
        /// Reads every licence file again; false when the directory is missing.
        /// </summary>
        public bool ReadAllLicenses(DateTime utcNow)
        {
            string directory = Utils.getLicenseSettingsDirectory();
            if (!Directory.Exists(directory))
            {
                return false;
            }

            List<InstalledLicense> licenses = new List<InstalledLicense>();
            DateTime last = DateTime.MinValue;
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            foreach (string file in Directory.GetFiles(directory, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                try
                {
                    InstalledLicense license = serializer.Deserialize<InstalledLicense>(File.ReadAllText(file));
                    if (license == null || IsExpired(license.ExpirationDate, utcNow))
                    {
                        continue;
                    }
                    if (license.Features == null)
                    {
                        license.Features = new List<InstalledLicenseFeature>();
                    }
                    license.Product = license.Product ?? string.Empty;
                    license.PartNumber = license.PartNumber ?? string.Empty;
                    license.PartDescription = license.PartDescription ?? string.Empty;
                    license.Version = license.Version ?? string.Empty;
                    license.ActivationCode = license.ActivationCode ?? string.Empty;
                    licenses.Add(license);
                    DateTime written = File.GetLastWriteTimeUtc(file);
                    if (written > last)
                    {
                        last = written;
                    }
                }
                catch (Exception ex)
                {
                    if (IxLicenseSession.Logger != null)
                    {
                        IxLicenseSession.Logger.WriteLine("Licence file {0} can't be read: {1}", file, ex.Message);
                    }
                }
            }

            InstalledLicenses = licenses;
            LastRegisteredLicenseDate = last;
            return true;
        }

        /// <summary>
        /// True when a licence file was written after lastPush, or when a licence read before has
        /// expired by utcNow.
        /// </summary>
        public bool CheckNewLicensesWereInstalled(DateTime lastPush, DateTime utcNow)
        {
            string directory = Utils.getLicenseSettingsDirectory();
            if (Directory.Exists(directory))
            {
                foreach (string file in Directory.GetFiles(directory, "*.json"))
                {
                    if (File.GetLastWriteTimeUtc(file) > lastPush)
                    {
                        return true;
                    }
                }
            }
            return InstalledLicenses.Any(l => IsExpired(l.ExpirationDate, utcNow));
        }

        /// <summary>
        /// The lookup asks for the assets of every installed activation code, comma separated.
        /// </summary>
        public AwsAssetLookupData GetInstalledLicensesForLookup()
        {
            return new AwsAssetLookupData()
            {
                id = string.Join(",", InstalledLicenses.Select(l => l.ActivationCode).Where(c => !string.IsNullOrEmpty(c)).Distinct())
            };
        }

        /// <summary>
        /// The installed licences that hold the feature (names compared without case).
        /// </summary>
        public List<InstalledLicense> GetInstalledLicenseByFeature(string featureName)
        {
            return InstalledLicenses
                .Where(l => l.Features.Any(f => string.Compare(f.Name, featureName, true) == 0))
                .ToList();
        }

        private static bool IsExpired(string expirationDate, DateTime utcNow)
        {
            DateTime date;
            return DateTime.TryParse(expirationDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date)
                && date.Date.AddDays(1) <= utcNow;
        }

        internal static class Utils
        {
            /// <summary>
            /// The IPv4 addresses of this machine's interfaces that are up, loopback left out,
            /// comma separated.
            /// </summary>
            public static string GetMachineIPsAsString()
            {
                List<string> ips = new List<string>();
                try
                {
                    foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (nic.OperationalStatus != OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        {
                            continue;
                        }
                        foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                        {
                            if (address.Address.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(address.Address))
                            {
                                ips.Add(address.Address.ToString());
                            }
                        }
                    }
                }
                catch (NetworkInformationException)
                {
                }
                return string.Join(",", ips.Distinct());
            }

            /// <summary>
            /// The folder "licenses" beside the program: the installed licences and
            /// licenseserver.settings.
            /// </summary>
            public static string getLicenseSettingsDirectory()
            {
                string appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                return Path.Combine(appPath, "licenses");
            }
        }
    }
}
