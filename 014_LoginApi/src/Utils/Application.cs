/*
 * Maps an application's name to its type, then resolves its client id and private key resource
 * name from two tables. Matching compares the lowercased name with each lowercased client id, so
 * "IxNetwork" and "IXNETWORK" both give IxNetwork, and "iot" gives IxlevikIoT.
 */
using LoginApi.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LoginApi.Utils
{
    class Application
    {
        private ApplicationType applicationType;
        private Version clientVersion;
        /// <summary>
        /// Manifest resource names. IxLoginTest shares the IxNetwork key file.
        /// </summary>
        private Dictionary<ApplicationType, string> keyPath = new Dictionary<ApplicationType, string>{
            { ApplicationType.IxLoad, @"LoginApi.Resources.ixload_private.xml" },
            { ApplicationType.IxNetwork, @"LoginApi.Resources.ixnetwork_private.xml" },
            { ApplicationType.IxLoginTest, @"LoginApi.Resources.ixnetwork_private.xml" },
            { ApplicationType.ILU, @"LoginApi.Resources.ilu_private.xml" },
            { ApplicationType.IxlevikIoT, @"LoginApi.Resources.Ixlevik-IoT_private.xml" }
        };
        private Dictionary<ApplicationType, string> clientId = new Dictionary<ApplicationType, string>{
            { ApplicationType.IxLoad, "ixload" },
            { ApplicationType.IxNetwork, "ixnetwork" },
            { ApplicationType.IxLoginTest, "IxLoginTest" },
            { ApplicationType.ILU, "ILU" },
            { ApplicationType.IxlevikIoT, "IoT" }
        };

        public Application(IApplicationInfo applicationType)
        {
            this.applicationType = GetAppTypeFromName(applicationType.ApplicationName.ToLower());
            clientVersion = applicationType.ApplicationVersion;
        }

        private ApplicationType GetAppTypeFromName(string name)
        {
            // With no match, FirstOrDefault yields a default pair, so the type becomes the enum's
            // default value.
            return clientId.FirstOrDefault(x => x.Value.ToLower() == name).Key;
        }

        public string ClientId {
            get
            {
                // The test application reports the IxNetwork client id, consistent with its shared
                // key file.
                if (applicationType == ApplicationType.IxLoginTest)
                    return clientId[ApplicationType.IxNetwork];

                return clientId[applicationType];
            }
        }

        public Version ClientVersion
        {
            get
            {
                return clientVersion;
            }
        }

        public string KeyPath
        {
            get
            {
                // The dictionary indexer throws KeyNotFoundException for a type with no entry.
                return keyPath[applicationType];
            }
        }
    }
}
