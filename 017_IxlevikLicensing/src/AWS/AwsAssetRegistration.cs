/*
 * Builds the registration record for this machine, either from defaults or by merging the entries
 * of an asset lookup reply. The constructor fills the machine-specific fields. FromLookupResponse
 * then adds the company, customer id and owner emails, and reports through hasConflicts whether
 * the entries disagreed.
 */
namespace Ixlevik.Licensing.AWS
{
    using System;
    using System.Collections.Generic;
    using static InstalledLicensesReader;

    internal class AwsAssetRegistration
    {
        /// <summary>
        /// Every new instance has type "license" and takes its name and address from the local
        /// machine, so callers only need to add owner data.
        /// </summary>
        public AwsAssetRegistration()
        {
            type = "license";
            ownerEmails = new List<string>();
            name = Environment.MachineName;
            address = Utils.GetMachineIPsAsString();
        }

        public static AwsAssetRegistration FromLookupResponse(AwsAssetLookupResponse lookupData, out bool hasConflicts)
        {
            hasConflicts = false;
            AwsAssetRegistration reg = new AwsAssetRegistration();
            string companyName = string.Empty;
            string oracleCustId = string.Empty;
            List<string> emails = new List<string>();
            
            // For company name and customer id, the last non-empty value wins. A later non-empty
            // value that differs from an earlier one sets hasConflicts. For example, companies
            // "A", "", "B" give companyName "B" and hasConflicts true. Empty values never cause a
            // conflict.
            foreach (AwsAssetLookupResponseData item in lookupData.assets)
            {
                if (!string.IsNullOrEmpty(item.companyName))
                {
                    if (!string.IsNullOrEmpty(companyName) && companyName != item.companyName)
                    {
                        hasConflicts = true;
                    }
                    companyName = item.companyName;
                }
                if (!string.IsNullOrEmpty(item.oracleCustomerId))
                {
                    if (!string.IsNullOrEmpty(oracleCustId) && oracleCustId != item.oracleCustomerId)
                    {
                        hasConflicts = true;
                    }
                    oracleCustId = item.oracleCustomerId;
                }

                // Emails are deduplicated by exact, case-sensitive match.
                if (!string.IsNullOrEmpty(item.ownerEmail) && !emails.Contains(item.ownerEmail))
                {
                    emails.Add(item.ownerEmail);
                }
            }

            reg.companyName = companyName;
            reg.oracleCustomerId = oracleCustId;
            reg.ownerEmails = emails;
            // With no customer id, the id still ends with the joining hyphen.
            reg.id = NodeId.Id + "-" + oracleCustId;
            return reg;
        }

        public string id { get; set; }
        public string type { get; set; }
        public List<string> ownerEmails { get; set; }
        public string companyName { get; set; }
        public string oracleCustomerId { get; set; } 
        public string address { get; set; }
        public string name { get; set; }
    }
}
