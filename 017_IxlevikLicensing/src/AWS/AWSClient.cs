namespace Ixlevik.Licensing.AWS
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Web.Script.Serialization;

    /// <summary>
    /// Talks to the cloud gateways that ApplicationSettings names: JSON over HTTP, with the key
    /// AwsKey in the header x-api-key, through the proxy of licenseserver.settings when it is
    /// enabled. A failed call is logged and gives null, false or 0.
    /// </summary>
    internal class AWSClient
    {
        private const int TimeoutMs = 30000;

        private ApplicationSettings m_applicationSettings;
        private SettingsReader m_settings;
        private LicenseServerPlusSettingsReader m_licenseServerPlusSettingsReader;

        public AWSClient(ApplicationSettings applicationSettings, SettingsReader settings, LicenseServerPlusSettingsReader licenseServerPlusSettingsReader)
        {
            m_applicationSettings = applicationSettings;
            m_settings = settings;
            m_licenseServerPlusSettingsReader = licenseServerPlusSettingsReader;
        }

        /// <summary>
        /// The gateway's time in ms since 1970 (UTC), or 0.
        /// </summary>
        public long GetAlfedTime()
        {
            AlfredTimeResponse response = Send<AlfredTimeResponse>("GET", m_applicationSettings.AlfredGateway, null);
            return response == null ? 0 : response.epoch;
        }

        /// <summary>
        /// The owner e-mail of each activation code looked up is kept in the settings.
        /// </summary>
        public AwsAssetLookupResponse PostAssetLookup(AwsAssetLookupData data)
        {
            AwsAssetLookupResponse response = Send<AwsAssetLookupResponse>("POST", m_applicationSettings.AssetLookupGateway, data);
            if (response != null)
            {
                foreach (AwsAssetLookupResponseData asset in response.assets)
                {
                    if (!string.IsNullOrEmpty(asset.id) && !string.IsNullOrEmpty(asset.ownerEmail))
                    {
                        m_settings.AddActivationCode(asset.id, asset.ownerEmail);
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// On success the e-mails sent count as registered with the asset.
        /// </summary>
        public AwsAssetRegistrationResponse PostAssetRegistration(AwsAssetRegistration data)
        {
            AwsAssetRegistrationResponse response = Send<AwsAssetRegistrationResponse>("POST", m_applicationSettings.AwsAssetsGateway, data);
            if (response != null)
            {
                m_settings.AddAssetRegisteredEmails(data.ownerEmails);
            }
            return response;
        }

        /// <summary>
        /// On success the current meta version counts as sent for allocation data.
        /// </summary>
        public bool PostAllocationData(AwsFloatingData data)
        {
            if (Send<object>("POST", m_applicationSettings.AwsDSSGateway, data) == null)
            {
                return false;
            }
            m_settings.LastMetaVersionForAllocation = m_applicationSettings.AwsCurrentMetaVersion;
            return true;
        }

        /// <summary>
        /// On success the current meta version counts as sent for the installed licences.
        /// </summary>
        public bool PostRegisteredData(AwsRegisteredData data)
        {
            if (Send<object>("POST", m_applicationSettings.AwsDSSGateway, data) == null)
            {
                return false;
            }
            m_settings.LastMetaVersionForRegister = m_applicationSettings.AwsCurrentMetaVersion;
            return true;
        }

        /// <summary>
        /// Sends the body as JSON and reads the answer as T; null on any failure (an empty answer
        /// of a call that succeeded reads as a new object).
        /// </summary>
        private T Send<T>(string method, string url, object body) where T : class
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = method;
                request.Timeout = TimeoutMs;
                request.Accept = "application/json";
                request.Proxy = GetProxy();
                if (!string.IsNullOrEmpty(m_applicationSettings.AwsKey))
                {
                    request.Headers["x-api-key"] = m_applicationSettings.AwsKey;
                }

                if (body != null)
                {
                    string json = CustomJsonSerializer.Serialize(body);
                    WriteLog(method + " " + url + " " + json);
                    byte[] bytes = Encoding.UTF8.GetBytes(json);
                    request.ContentType = "application/json";
                    request.ContentLength = bytes.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                else
                {
                    WriteLog(method + " " + url);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string answer = reader.ReadToEnd();
                    WriteLog("Answer " + (int)response.StatusCode + " " + answer);
                    if (typeof(T) == typeof(object) || string.IsNullOrWhiteSpace(answer))
                    {
                        return (T)Activator.CreateInstance(typeof(T));
                    }
                    return new JavaScriptSerializer().Deserialize<T>(answer);
                }
            }
            catch (Exception ex)
            {
                if (IxLicenseSession.Logger != null)
                {
                    IxLicenseSession.Logger.WriteLine("AWS {0} {1} failed: {2}", method, url, ex.Message);
                }
                return null;
            }
        }

        /// <summary>
        /// The user-defined proxy of licenseserver.settings when it is enabled, else none.
        /// </summary>
        private IWebProxy GetProxy()
        {
            LicenseServerPlusSettings settings = m_licenseServerPlusSettingsReader.LicenseServerPlusSettings;
            if (settings != null && settings.proxySettings != null && settings.proxySettings.Enabled != 0
                && settings.proxySettings.UserDefined != null && !string.IsNullOrEmpty(settings.proxySettings.UserDefined.Server))
            {
                LicenseServerPlusUserDefinedSettings proxy = settings.proxySettings.UserDefined;
                return string.IsNullOrEmpty(proxy.Port) ? new WebProxy(proxy.Server) : new WebProxy(proxy.Server, int.Parse(proxy.Port));
            }
            return null;
        }

        /// <summary>
        /// Calls and answers are logged (raw, braces and all) when AwsLoggingLevel is above 0.
        /// </summary>
        private void WriteLog(string text)
        {
            if (m_applicationSettings.AwsLoggingLevel > 0 && IxLicenseSession.Logger != null)
            {
                IxLicenseSession.Logger.WriteLine("AWS " + text);
            }
        }
    }
}
