/*
 * When AWS integration is enabled in the application settings, a background thread periodically
 * measures a clock offset against an AWS time source and registers this machine as an asset. It
 * then pushes installed-license snapshots, floating-license usage and host changes to AWS. License
 * sessions reach it through SessionCreated and SessionRemoved: successful checkouts raise a
 * volatile change flag, and failed checkouts are queued; both are consumed on the loop's next
 * cycle. Persisted values in the SettingsReader decide which pushes run, such as the asset id,
 * registration state, last push date, IP and host name. Floating usage is grouped per host and
 * user, mapped onto installed part numbers with the most restricted first, and then posted.
 */
using Ixlevik.LMShared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixlevik.Licensing.AWS
{
    /// <summary>
    /// Class that manages the AWS integration
    /// </summary>
    internal class AWSLicenseManager
    {
        /// <summary>
        /// Started by the constructor and runs AwsRun for the life of the process, unless AWS is
        /// disabled, in which case it ends at once.
        /// </summary>
        private Thread m_publishThread;

        /// <summary>
        /// Set by session event handlers on other threads and cleared by the publish loop. Volatile
        /// so the loop sees the change without locking; a failed push sets it again so the data is
        /// resent on a later cycle.
        /// </summary>
        private volatile bool m_licenseChanged;

        /// <summary>
        /// object used to read the license items installed on this machine
        /// </summary>
        private InstalledLicensesReader m_installedLicenseReader;

        /// <summary>
        /// object to access the configuration values from the AWS integration
        /// </summary>
        private ApplicationSettings m_applicationSettings;

        /// <summary>
        /// object to access the settings files
        /// </summary>
        private SettingsReader m_settings;

        /// <summary>
        /// object to access the standard settings
        /// </summary>
        private LicenseServerPlusSettingsReader m_licenseServerplusSettingsReader;

        /// <summary>
        /// object used to access AWS services
        /// </summary>
        private AWSClient m_awsClient;

        /// <summary>
        /// used to get the repository data
        /// </summary>
        private ILMApi m_driver;

        /// <summary>
        /// maintains the AWS users. When AWS user is found to be connected the name of the connected user will be used without domain information.
        /// </summary>
        private List<string> m_awsUsers;

        /// <summary>
        /// collection that keeps data about features that failed checkout for session
        /// </summary>
        private ConcurrentQueue<FailedLicenseData> m_failedLicenses;

        /// <summary>
        /// time difference between actual time and time used in AWS
        /// </summary>
        private long m_awsTimeDiff;

        /// <summary>
        /// gets object to access AWS services
        /// </summary>
        public AWSClient AwsClient { get { return m_awsClient; } }

        /// <summary>
        /// constructor of the AWS manager
        /// </summary>
        public AWSLicenseManager()
        {
            // create the thread that does the AWS work
            m_awsUsers = new List<string>();
            // Concurrent because session handlers enqueue failed checkouts while the publish
            // thread drains them in PushFloatingDataToAWS.
            m_failedLicenses = new ConcurrentQueue<FailedLicenseData>();

            // The thread starts during construction, so settings, client and reader fields stay
            // null until AwsRun creates them; AwsClient returns null before that and stays null
            // when AWS is disabled.
            m_publishThread = new Thread(AwsRun);
            // A background thread does not keep the process alive at shutdown.
            m_publishThread.IsBackground = true;
            m_publishThread.Name = "AWS Publish Thread";
            m_publishThread.Start();
        }

        /// <summary>
        /// Subscribes so checkouts mark floating data as changed and failures are queued for the
        /// next push. Non-empty user names are recorded so PushFloatingDataToAWS reports them
        /// without the host prefix; the same name can be added more than once.
        /// </summary>
        public void SessionCreated(IxLicenseSession session)
        {
            session.FloatingLicenseChecked += Session_FloatingLicenseChecked;
            session.FloatingLicenseCheckedFailed += Session_FloatingLicenseCheckedFailed;
            if (!String.IsNullOrEmpty(session.UserName))
                m_awsUsers.Add(session.UserName);
        }

        /// <summary>
        /// Must receive the same session that was passed to SessionCreated to detach its handlers.
        /// List.Remove drops one occurrence of the user name per call.
        /// </summary>
        public void SessionRemoved(IxLicenseSession session)
        {
            session.FloatingLicenseChecked -= Session_FloatingLicenseChecked;
            session.FloatingLicenseCheckedFailed -= Session_FloatingLicenseCheckedFailed;
            if (!String.IsNullOrEmpty(session.UserName))
                m_awsUsers.Remove(session.UserName);
        }

        /// <summary>
        /// Only raises the flag; the actual usage is read from the driver on the next cycle, so
        /// several checkouts within one interval produce a single push.
        /// </summary>
        private void Session_FloatingLicenseChecked()
        {
            m_licenseChanged = true;
        }

        /// <summary>
        /// Queued items are merged only when a floating push runs, which happens when the change
        /// flag is set and an asset id exists.
        /// </summary>
        private void Session_FloatingLicenseCheckedFailed(FailedLicenseData obj)
        {
            m_failedLicenses.Enqueue(obj);
        }

        /// <summary>
        /// Local UTC shifted by the measured offset in milliseconds. With an offset of 1500, a
        /// local 12:00:00.000 reads as 12:00:01.500.
        /// </summary>
        private DateTime UtcTime
        {
            get
            {
                DateTime utcTime = DateTime.UtcNow.AddMilliseconds(m_awsTimeDiff);
                return utcTime;
            }
        }

        private string UtcTimeAsString
        {
            get
            {
                // The "o" round-trip format yields ISO 8601 with fractional seconds and a trailing
                // Z, because AddMilliseconds keeps the Utc kind of UtcNow.
                return UtcTime.ToString("o");
            }
        }

        /// <summary>
        /// aws thread that is run and manages the integration
        /// </summary>
        private void AwsRun()
        {
            // Catches setup failures, such as settings construction, and logs them; the thread
            // then ends with no retry.
            try
            {
                m_applicationSettings = new ApplicationSettings();
                // When disabled, the thread returns here and none of the other fields are created.
                if (!m_applicationSettings.AwsEnabled)
                {
                    return;
                }
                // read the settings
                m_settings = new SettingsReader();

                m_installedLicenseReader = new InstalledLicensesReader();
                m_licenseServerplusSettingsReader = new LicenseServerPlusSettingsReader();

                m_awsClient = new AWSClient(m_applicationSettings, m_settings, m_licenseServerplusSettingsReader);

                // MinValue marks "never synced", so the first cycle always fetches the AWS time.
                DateTime lastSyncUtcTime = DateTime.MinValue;
                // Starting at 100 means the first registered cycle increments it to 101 and checks
                // the IP at once. After the reset to 0, the check runs again every 101 cycles.
                int cyclesToCheckIp = 100;

                // get all the items installed on the machine
                m_installedLicenseReader.ReadAllLicenses();
                
                // Runs forever. The inner catch logs and continues, so one failing cycle does not
                // stop publishing; only ThreadAbortException leaves the loop.
                while (true)
                {
                    try
                    {
                        // Sleeping first means the first work happens one interval after start.
                        // The interval is in milliseconds, as Thread.Sleep and the comparison
                        // below use it.
                        Thread.Sleep(m_applicationSettings.AwsPushInterval);

                        // Resyncs when never synced or when more than two intervals passed since
                        // the previous cycle. For example, with a 60000 ms interval, a gap above
                        // 120000 ms, as after a long cycle or suspend, forces a new fetch. Abs
                        // covers a clock that moved backwards.
                        if ((lastSyncUtcTime == DateTime.MinValue) || Math.Abs((DateTime.Now - lastSyncUtcTime).TotalMilliseconds) > m_applicationSettings.AwsPushInterval * 2)
                        {                            
                            // Milliseconds since the Unix epoch; a value of zero or below is
                            // treated as failure.
                            long utcTime = m_awsClient.GetAlfedTime();
                            if (utcTime > 0)
                            {
                                // Local UTC is converted to epoch milliseconds in the same way, so
                                // the difference is the offset. An AWS clock 1000 ms ahead gives
                                // m_awsTimeDiff = 1000.
                                TimeSpan t = DateTime.UtcNow - new DateTime(1970, 1, 1);
                                long localTime = (long)t.TotalMilliseconds;
                                m_awsTimeDiff = utcTime - localTime;
                                IxLicenseSession.Logger.WriteLine("Getting alfred time: " + UtcTimeAsString + " local time is: " + DateTime.UtcNow.ToString("o") + " ms dif is: " + m_awsTimeDiff);
                            }
                            else
                            {
                                // With the offset reset, UtcTime falls back to the plain local
                                // clock.
                                m_awsTimeDiff = 0;
                                IxLicenseSession.Logger.WriteLine("Getting alfred time failed. Using local time instead: " + UtcTimeAsString);
                            }
                        }
                        // Updated on every cycle, not only after a resync, so the check above
                        // measures the gap between consecutive cycles.
                        lastSyncUtcTime = DateTime.Now;

                        // read any new licenses that were installed
                        bool newInstalledLicenses = m_installedLicenseReader.CheckNewLicensesWereInstalled(m_settings.LastPushOfInstalledLicenses, this.UtcTime);
                        // Rereads the whole set, stamped with the adjusted time, only when the
                        // reader reports installs newer than the last successful push.
                        if (newInstalledLicenses)
                        {
                            m_installedLicenseReader.ReadAllLicenses(this.UtcTime);
                        }

                        // if we haven't been registered with aws send data to aws lookup
                        if (String.IsNullOrEmpty(m_settings.AssetId))
                        {
                            // Runs only while no asset id is stored. The installed licenses are
                            // looked up, a registration is built from the response, and the result
                            // is persisted, so after success this block is skipped.
                            AwsAssetLookupResponse response = m_awsClient.PostAssetLookup(m_installedLicenseReader.GetInstalledLicensesForLookup());
                            if (response != null)
                            {
                                //register the response
                                bool hasMoreLicensesInfo;
                                // The flag reports lookup conflicts; they are logged, but
                                // registration still proceeds with the built data.
                                var ard = AwsAssetRegistration.FromLookupResponse(response, out hasMoreLicensesInfo);
                                // The configured suffix is appended to the id proposed by the
                                // lookup.
                                ard.id = ard.id + m_applicationSettings.AwsHostSuffix;
                                if (hasMoreLicensesInfo)
                                {
                                    // Braces are doubled, the String.Format escape, so the JSON is
                                    // not read as placeholders by the formatting WriteLine used
                                    // elsewhere in this class.
                                    IxLicenseSession.Logger.WriteLine("AWS lookup service has conflicts: " + CustomJsonSerializer.Serialize(response).Replace("{", "{{").Replace("}", "}}"));
                                }
                                // Stored before registering, so these values persist even if
                                // registration fails; PushUsersIntoAssetRegistration later builds
                                // a fallback id from OracleCustomerId.
                                m_settings.CompanyName = ard.companyName;
                                m_settings.OracleCustomerId = ard.oracleCustomerId;
                                // On success the asset id is saved. A pending registration is
                                // stored as not registered, which makes later pushes also send
                                // owner emails through PushUsersIntoAssetRegistration.
                                AwsAssetRegistrationResponse registration = m_awsClient.PostAssetRegistration(ard);
                                if (registration != null)
                                {
                                    m_settings.AssetId = registration.id;
                                    m_settings.AssetIsRegistered = !registration.isPendingRegistration;
                                    m_settings.MachineIp = ard.address;
                                    m_settings.MachineHostName = ard.name;
                                    IxLicenseSession.Logger.WriteLine("LicenseServer was registered in AWS with id: {0} company: {1} dbid: {2}", m_settings.AssetId, ard.companyName, ard.oracleCustomerId);
                                }
                            }
                        }

                        // the device was registered 
                        if (!String.IsNullOrEmpty(m_settings.AssetId))
                        {
                            // send any new licenses that were installed in aws
                            if (newInstalledLicenses)
                            {
                                // Pushes when a license is newer than the last successful push or
                                // when the configured metadata version exceeds the one last
                                // registered.
                                if (m_installedLicenseReader.LastRegisteredLicenseDate > m_settings.LastPushOfInstalledLicenses ||
                                    m_applicationSettings.AwsCurrentMetaVersion > m_settings.LastMetaVersionForRegister)
                                {
                                    PushInstalledLicensesToAWS();
                                }
                            }

                            // send any new changes regarding floating checkout to AWS
                            if (m_licenseChanged)
                            {
                                // Cleared before the push so checkouts arriving during it set the
                                // flag again; restored when the post fails.
                                m_licenseChanged = false;
                                if (!PushFloatingDataToAWS())
                                    m_licenseChanged = true;
                            }

                            // Counts only cycles that have an asset id, so the IP check waits for
                            // registration.
                            cyclesToCheckIp++;
                            if (cyclesToCheckIp > 100)
                            {
                                cyclesToCheckIp = 0;
                                PushMachineIpIntoAmazon();
                            }
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        break;
                    }
                    catch (Exception x)
                    {
                        IxLicenseSession.Logger.Write(x);
                    }
                }
            }
            catch (Exception x)
            {
                IxLicenseSession.Logger.Write(x);
            }
        }

        /// <summary>
        /// pushes the currently used floating licenses into AWS
        /// </summary>
        private bool PushFloatingDataToAWS()
        {
            // Created lazily on the first floating push with a fresh GUID and reused afterwards.
            if (m_driver == null)
                m_driver = LMAPIFactory.Create(Guid.NewGuid());
            // Current usage is read from the driver; the events only signal that it changed.
            List<IFeatureInfo> features = m_driver.GetFloatingLicenseStats();

            AwsFloatingData data = new AwsFloatingData(m_settings.AssetId, this.UtcTimeAsString);
            Dictionary<string, List<AwsFloatingStat>> dictionaryPerHost = new Dictionary<string, List<AwsFloatingStat>>();
            // Features named here are left out of both usage and denied-checkout reporting.
            List<String> skipReport = new List<string>() { "VM-PORT-TIER-1GBPS" };

            // Groups usage into buckets keyed by host and user. Within a bucket there is one stat
            // per feature and reported user, matched without regard to case, with counts summed.
            foreach (var feature in features)
            {
                if (skipReport.Contains(feature.FeatureName))
                    continue;

                foreach (var userInfo in feature.Users)
                {
                    // Bucket key such as "pc1//bob"; the reported user below is either "bob" when
                    // bob is a session user, or "pc1\bob".
                    string hostUserName =  userInfo.Host + "//" + userInfo.User;
                    if (!dictionaryPerHost.ContainsKey(hostUserName))
                    {
                        dictionaryPerHost.Add(hostUserName, new List<AwsFloatingStat>());
                    }
                    // if the user name is part of the AWS accounts use the connected user name and skip the domain information
                    string specialUserName = m_awsUsers.Contains(userInfo.User) ? userInfo.User : userInfo.Host + "\\" + userInfo.User;
                    var stat = GetFloatingStatByFeatureAndUser(dictionaryPerHost[hostUserName], feature.FeatureName, specialUserName);
                    if (stat == null)
                    {
                        AwsFloatingStat floatingStat = new AwsFloatingStat()
                        {
                            feature = feature.FeatureName,
                            user = specialUserName,
                            count = userInfo.Count,
                            possibleInstalledLicenses = m_installedLicenseReader.GetInstalledLicenseByFeature(feature.FeatureName)
                        };
                        dictionaryPerHost[hostUserName].Add(floatingStat);
                    }
                    else
                    {
                        // A repeat of the same feature and user in one bucket adds its count to
                        // the existing stat.
                        stat.count += userInfo.Count;
                    }
                }
            }

            FailedLicenseData failedItem;
            // Drains every failure queued since the last push. These use
            // FailedLicenseData.FullHostName as the bucket key instead of the host//user key built
            // above.
            while (m_failedLicenses.TryDequeue(out failedItem))
            {
                foreach (string feature in failedItem.Features)
                {
                    if (skipReport.Contains(feature))
                        continue;

                    if (!dictionaryPerHost.ContainsKey(failedItem.FullHostName))
                    {
                        dictionaryPerHost.Add(failedItem.FullHostName, new List<AwsFloatingStat>());
                    }
                    string specialUserName = m_awsUsers.Contains(failedItem.User) ? failedItem.User : failedItem.Host + "\\" + failedItem.User;
                    var floatingStat = GetFloatingStatByFeatureAndUser(dictionaryPerHost[failedItem.FullHostName], feature, specialUserName);
                    if (floatingStat == null)
                    {
                        // Count is 0, so this stat contributes only denials.
                        AwsFloatingStat floatingStatFailed = new AwsFloatingStat()
                        {
                            feature = feature,
                            user = specialUserName,
                            count = 0,
                            deniedCount = failedItem.DeniedCount,
                            possibleInstalledLicenses = m_installedLicenseReader.GetInstalledLicenseByFeature(feature)
                        };
                        dictionaryPerHost[failedItem.FullHostName].Add(floatingStatFailed);
                    }
                    else
                    {
                        // A failure for a feature already in the bucket adds to its denied count.
                        floatingStat.deniedCount += failedItem.DeniedCount;
                    }
                }
            }

            foreach (var hostAndList in dictionaryPerHost.Values)
            {
                // OrderBy sorts each bucket by how many installed licenses could serve the
                // feature, fewest first, so the most restricted features claim licenses first.
                var fixedHostAndList = hostAndList.OrderBy(o => o.possibleInstalledLicenses.Count).ToList();
                for (int index = 0; index < fixedHostAndList.Count; index++)
                {
                    // Skips entries with no use and no denials, including ones brought to zero or
                    // below by the subtraction further down.
                    if ((fixedHostAndList[index].count <= 0) && (fixedHostAndList[index].deniedCount <= 0))
                        continue;

                    // Candidate installed licenses for this feature; the first entry is the
                    // license used to detect shared checkouts.
                    var mostRestrictedLicenShips = fixedHostAndList[index].GetMostRestrictedLicenses();
                    if (mostRestrictedLicenShips != null && mostRestrictedLicenShips.Count > 0)
                    {
                        // workaround to get rid of double checkouts. 
                        // for example TRIAL and CH-3-10G get checkout. 
                        // TRIAL has all ports and the checkout will be delivered to TRIAL partnumber(incorrect). 
                        // The workaround is to remove TRIAL from the items that have a common license. If a license was checked out and it was 
                        // checked out by a more restricted license(CH-3-10G) ignore the TRIAL checkout without increasing the count.
                        for (int nxt = index + 1; nxt < fixedHostAndList.Count; nxt++)
                        {
                            // Later, less restricted entries that also list that license lose this
                            // entry's counts. Example: feature A (count 3) served only by license
                            // L, feature B (count 5) served by L and a broader one; B drops to 2.
                            if (fixedHostAndList[nxt].possibleInstalledLicenses.Contains(mostRestrictedLicenShips[0]))
                            {
                                fixedHostAndList[nxt].count -= fixedHostAndList[index].count;
                                fixedHostAndList[nxt].deniedCount -= fixedHostAndList[index].deniedCount;
                            }
                        }

                        // Remaining usage, spread across the candidate licenses in order.
                        int count = fixedHostAndList[index].count;

                        for (int i = 0; i < mostRestrictedLicenShips.Count; i++)
                        {
                            // Each license takes at most its installed Count. Example: count 7
                            // with licenses of Count 5 and 4 gives 5 and 2; anything beyond total
                            // capacity is not reported.
                            int countInstalled = Math.Min(mostRestrictedLicenShips[i].Count, count);
                            count -= countInstalled;
                            int failedCount = 0;
                            // Denials are charged only to the first, most restricted license.
                            if (i == 0)
                            {
                                failedCount = fixedHostAndList[index].deniedCount;
                            }

                            if (countInstalled > 0 || failedCount > 0)
                            {
                                // Merges by part number and user, so the same license reached
                                // through several features or buckets is summed into one entry.
                                var licenseStat = data.GetFloatingStatByUserAndPartNumber(mostRestrictedLicenShips[i].PartNumber, fixedHostAndList[index].user);
                                if (licenseStat == null)
                                {
                                    AwsFloatingStat floatingStat = new AwsFloatingStat()
                                    {
                                        partNumber = mostRestrictedLicenShips[i].PartNumber,
                                        user = fixedHostAndList[index].user,
                                        deniedCount = failedCount,
                                        count = countInstalled
                                    };
                                    data.licenses.Add(floatingStat);
                                }
                                else
                                {
                                    licenseStat.count += countInstalled;
                                    licenseStat.deniedCount += failedCount;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Features with no matching installed license are reported under "unknown:
                        // " plus the feature name, merged by user the same way.
                        var floatingStat = data.GetFloatingStatByUserAndPartNumber("unknown: " + fixedHostAndList[index].feature, fixedHostAndList[index].user);
                        if (floatingStat == null)
                        {
                            AwsFloatingStat floatingStatNewData = new AwsFloatingStat()
                            {
                                partNumber = "unknown: " + fixedHostAndList[index].feature,
                                user = fixedHostAndList[index].user,
                                deniedCount = fixedHostAndList[index].deniedCount,
                                count = fixedHostAndList[index].count,
                            };
                            data.licenses.Add(floatingStatNewData);
                        }
                        else
                        {
                            floatingStat.count += fixedHostAndList[index].count;
                            floatingStat.deniedCount += fixedHostAndList[index].deniedCount;
                        }
                    }
                }
            }

            // While registration is pending, owner emails found in this usage data are sent as
            // well.
            if (!m_settings.AssetIsRegistered)
            {
                PushUsersIntoAssetRegistration(data.GetUserEmails());
            }

            // The post result becomes the return value; false makes the loop set the change flag
            // again.
            return m_awsClient.PostAllocationData(data);
        }

        /// <summary>
        /// Linear search, case-insensitive on both feature and user; returns null when no entry
        /// matches.
        /// </summary>
        private AwsFloatingStat GetFloatingStatByFeatureAndUser(List<AwsFloatingStat> list, string featureName, string userName)
        {
            foreach (var ele in list)
            {
                if ((String.Compare(ele.feature, featureName, true) == 0) && (String.Compare(ele.user, userName, true) == 0))
                    return ele;
            }
            return null;
        }

        /// <summary>
        /// pushes the installled licenses data in AWS
        /// </summary>
        private bool PushInstalledLicensesToAWS()
        {
            // Builds a full snapshot of every installed license, not only the new ones.
            AwsRegisteredData item = new AwsRegisteredData(m_settings.AssetId, this.UtcTimeAsString);

            foreach (var license in m_installedLicenseReader.InstalledLicenses)
            {
                AwsRegisteredStat vs = new AwsRegisteredStat();
                vs.product = license.Product;
                vs.partNumber = license.PartNumber;
                vs.partDescription = license.PartDescription;
                vs.expirationDate = license.ExpirationDate;
                vs.count = license.Count;
                vs.activationCode = license.ActivationCode;
                // The owner email comes from the stored mapping by activation code. Otherwise AWS
                // is looked up by activation code and the first asset's owner is used, one call
                // per uncached license, and "unknown" is used when both fail.
                string email = m_settings.GetActivationCodeEmail(license.ActivationCode);
                if (String.IsNullOrEmpty(email))
                {
                    var response = m_awsClient.PostAssetLookup(new AwsAssetLookupData() { id = license.ActivationCode });
                    if (response != null && response.assets.Count > 0)
                        email = response.assets[0].ownerEmail;
                }
                if (!String.IsNullOrEmpty(email))
                    vs.owner = email;
                else
                    vs.owner = "unknown";
                item.licenses.Add(vs);
            }

            // if we are not registered to AWS and all alfred was able to do was to lookup, do additional registration
            if (!m_settings.AssetIsRegistered)
            {
                // While registration is pending, the owner emails of the snapshot are also sent.
                PushUsersIntoAssetRegistration(item.GetUserEmails());
            }
            bool postResult = m_awsClient.PostRegisteredData(item);
            // The push date advances only on success, so a failed post is retried on a later cycle
            // when the reader again reports licenses newer than it.
            if (postResult)
                m_settings.LastPushOfInstalledLicenses = m_installedLicenseReader.LastRegisteredLicenseDate;
            return postResult;
        }

        /// <summary>
        /// Sends a registration only if at least one email is not already recorded as registered.
        /// </summary>
        private void PushUsersIntoAssetRegistration(List<string> emails)
        {
            List<String> storeThem = new List<string>();
            foreach (string mail in emails)
            {
                // push only the not found registrations
                if (!m_settings.ConainsAssetRegisteredEmail(mail))
                {                    
                    storeThem.Add(mail);
                }
            }

            if (storeThem.Count > 0)
            {
                AwsAssetRegistration newRegistration = new AwsAssetRegistration();
                // The request carries the full email list; the filter above only decides whether
                // to send.
                newRegistration.ownerEmails = emails;

                if (!String.IsNullOrEmpty(m_settings.AssetId))
                {
                    newRegistration.id = m_settings.AssetId;
                }
                else
                {
                    // Without an asset id, the id is built from NodeId.Id, the stored customer id
                    // and the host suffix.
                    newRegistration.id = NodeId.Id + "-" + m_settings.OracleCustomerId + m_applicationSettings.AwsHostSuffix;
                }

                AwsAssetRegistrationResponse registration = m_awsClient.PostAssetRegistration(newRegistration);
                // On success the asset id and registration state are stored, and a non-pending
                // response stops further email pushes.
                if (registration != null)
                {
                    m_settings.AssetId = registration.id;
                    m_settings.AssetIsRegistered = !registration.isPendingRegistration;
                }
            }
        }

        /// <summary>
        /// pushes the machine IP if it is different from the one already in AWS
        /// </summary>
        private void PushMachineIpIntoAmazon()
        {
            // Compared with the IP and host name stored at registration.
            string ipAddress = InstalledLicensesReader.Utils.GetMachineIPsAsString();
            string hostName = Environment.MachineName;
            if (ipAddress != m_settings.MachineIp || hostName != m_settings.MachineHostName)
            {
                IxLicenseSession.Logger.WriteLine("Detected that machine IP or HostName has changed. Refreshing the data in the cloud...");
                // A change is pushed by resending the full installed-license snapshot.
                PushInstalledLicensesToAWS();
            }
        }
    }
}
