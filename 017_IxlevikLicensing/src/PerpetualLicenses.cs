/*
 * Keeps a process-wide cache of node-locked features grouped by host ID. The cache is filled from
 * the license manager and refreshed every six hours, and also whenever the lmgrd monitor reports a
 * change. PerpetualLicenses guards one static Licenses instance. Its constructor discards an
 * instance that found no features, so the next query rebuilds it, and Cleanup disposes the
 * instance. Refresh builds a new host-to-node map separately and then swaps it in under a lock.
 * UncountedFeatures returns one host's uncounted features sorted by name.
 */
using Ixlevik.Licensing;
using System;
using System.Collections.Generic;
using System.Timers;

namespace Ixlevik.Licensing
{
    /// <summary>
    /// All uncounted or node-locked features.
    /// </summary>
    internal class PerpetualNode
    {
        public string HostId { get; private set; }

        /// <summary>
        /// features aka products
        /// </summary>
        private Dictionary<string, IFeatureInfo> m_features =
            new Dictionary<string, IFeatureInfo>();

        /// <summary>
        /// Exposes the dictionary's values directly rather than a copy.
        /// </summary>
        public IEnumerable<IFeatureInfo> Features
        {
            get { return m_features.Values; }
        }

        /// <summary>
        /// Sorts a copy of the values, so the stored dictionary is not changed; names are compared
        /// with string.CompareTo.
        /// </summary>
        public List<IFeatureInfo> FeaturesSorted()
        {
            var sorted = new List<IFeatureInfo>(m_features.Values);
            sorted.Sort((a, b) => a.FeatureName.CompareTo(b.FeatureName));
            return sorted;
        }

        private object Sync = new object();
        public PerpetualNode(string hostid)
        {
            HostId = hostid;
        }

        /// <summary>
        /// Features are keyed by name, so a second feature with the same name replaces the first; a
        /// null name throws from the dictionary indexer.
        /// </summary>
        public void Add(IFeatureInfo feature)
        {
            lock (Sync)
            {
                m_features[feature.FeatureName] = feature;
            }
        }
    }

}

namespace Ixlevik.Licensing
{
    public class PerpetualLicenses
    {

        /// <summary>
        /// This single lock is shared by every PerpetualLicenses object and guards the static
        /// instance field.
        /// </summary>
        private static object Sync = new object();
        /// <summary>
        /// The instance is built when the type is first used, which runs a full Refresh and starts
        /// the timer and the monitor.
        /// </summary>
        static Licenses m_instance = new Licenses();

        /// <summary>
        /// If the current instance holds no features, it is disposed and cleared here, so the next
        /// UncountedFeatures call creates a fresh instance and queries again.
        /// </summary>
        public PerpetualLicenses()
        {
            lock (Sync)
            {
                if (m_instance != null && !m_instance.AnyFeatures())
                {
                    Cleanup();
                }
            }
        }

        /// <summary>
        /// Rebuilds the instance after Cleanup while holding the static lock, so concurrent callers
        /// trigger only one construction and one initial Refresh.
        /// </summary>
        public List<IFeatureInfo> UncountedFeatures(string hostid)
        {
            lock (Sync)
            {
                if (m_instance == null)
                {
                    m_instance = new Licenses();
                }
                return m_instance.UncountedFeatures(hostid);
            }
        }

        /// <summary>
        /// Setting the field to null after disposal is what makes the next query rebuild the cache.
        /// </summary>
        internal static void Cleanup()
        {
            lock (Sync)
            {
                if (m_instance != null)
                {
                    m_instance.Dispose();
                }
                m_instance = null;
            }
        }

        class Licenses : IDisposable
        {
            private LMShared.ILogger Logger { get; set; }
            /// <summary>
            /// Six hours in milliseconds: 6 × 3600 × 1000 = 21,600,000.
            /// </summary>
            double m_refreshTime = 6 * 3600 * 1000;

            private object Sync = new object();
            private Dictionary<string, PerpetualNode> m_nodes =
                new Dictionary<string, PerpetualNode>();
            private System.Timers.Timer m_refreshTimer;
            private lmgrdMonitor m_lmgrdMonitor;

            /// <summary>
            /// The order matters here. The first Refresh fills m_nodes before DumpFeatures logs it,
            /// and the timer and monitor start only afterwards, so no callback can run Refresh
            /// during construction.
            /// </summary>
            public Licenses()
            {
                Logger = IxLicenseSession.Logger;
                Refresh();
                DumpFeatures();

                m_refreshTimer = new System.Timers.Timer();
                m_refreshTimer.Interval = m_refreshTime;

                m_refreshTimer.Elapsed +=
                    new ElapsedEventHandler(OnTimerCallback);
                m_refreshTimer.Start();

                // start monitoring the lmgrd
                m_lmgrdMonitor = new lmgrdMonitor();
                m_lmgrdMonitor.OnLmgrdChanged = OnLmgrdChanged;
                m_lmgrdMonitor.Start();
            }

            /// <summary>
            /// Clearing the timer field makes any callback that still fires return early in
            /// OnTimerCallback.
            /// </summary>
            public void Dispose()
            {
                Logger.WriteLine("Perpetual cleanup");
                if (m_refreshTimer != null)
                {
                    m_refreshTimer.Dispose();
                }
                if (m_lmgrdMonitor != null)
                {
                    m_lmgrdMonitor.Stop();
                }
                m_lmgrdMonitor = null;
                m_refreshTimer = null;
            }

            internal bool AnyFeatures()
            {
                return m_nodes.Count > 0;
            }

            /// <summary>
            /// Forces an immediate refresh through the timer callback, which also restarts the
            /// timer, so the next periodic refresh comes a full interval later.
            /// </summary>
            private void OnLmgrdChanged()
            {
                Logger.WriteLine(">>OnLmgrdChanged");
                OnTimerCallback(null, null);
                Logger.WriteLine("<<OnLmgrdChanged");
            }

            /// <summary>
            /// The timer is stopped while Refresh runs, so a slow query cannot overlap the next
            /// tick; restarting it begins a new full interval.
            /// </summary>
            private void OnTimerCallback(object sender, ElapsedEventArgs e)
            {
                if (m_refreshTimer == null)
                {
                    return;
                }
                m_refreshTimer.Stop();
                Refresh();
                m_refreshTimer.Start();
            }

            /// <summary>
            /// Only the map lookup is locked. The node that is found is then read without the lock;
            /// Refresh replaces nodes but never changes them. Both permanent and expiring uncounted
            /// features are returned, and an unknown host gives an empty list.
            /// </summary>
            public List<IFeatureInfo> UncountedFeatures(string hostid)
            {
                var features = new List<IFeatureInfo>();
                PerpetualNode node = null;
                lock (Sync)
                {
                    m_nodes.TryGetValue(hostid, out node);
                }
                if (node != null)
                {
                    foreach (var f in node.Features)
                    {
                        if (false == f.IsUncounted)
                        {
                            continue;
                        }
                        if (f.IsPermanent)
                        {
                            features.Add(f);
                        }
                        else
                        {
                            features.Add(f);
                        }
                    }
                }
                features.Sort((a, b) => a.FeatureName.CompareTo(b.FeatureName));
                return features;
            }

            /// <summary>
            /// Any exception is logged and the current map is kept, so a failed query leaves the
            /// last good data in place. For example, features A and B on host H1 and C on host H2
            /// give two nodes and nof = 3.
            /// </summary>
            public void Refresh()
            {
                Logger.WriteLine(">>Retrieving NodeLocked Uncounted features");
                var nodes = new Dictionary<string, PerpetualNode>();
                try
                {

                    using (var lm = LMAPIFactory.Create(Guid.NewGuid()))
                    {
                        var features = lm.GetNodeLockedFeatures();
                        PerpetualNode node;
                        int nof = 0;
                        foreach (var f in features)
                        {
                            // Creates a node the first time a host ID appears.
                            if (!nodes.TryGetValue(f.HostID, out node))
                            {
                                node = new PerpetualNode(f.HostID);
                                nodes[f.HostID] = node;
                            }
                            node.Add(f);
                            nof++;
                        }
                        // The whole map is swapped in one assignment, so readers never see a
                        // partly built map.
                        lock (Sync)
                        {
                            m_nodes = nodes;
                        }
                        Logger.WriteLine("<<Retrieving NodeLocked Uncounted features, no of features = {0}", nof);
                    }
                }
                catch (Exception x)
                {
                    Logger.Write(x);
                }
            }

            private void DumpFeatures()
            {
                lock (Sync)
                {
                    if (m_nodes == null || m_nodes.Count == 0)
                    {
                        Logger.WriteLine("No NodeLocked Uncounted features available");
                        return;
                    }
                    Logger.WriteLine(">>Dump NodeLocked Uncounted features");
                    // The lock is held for the whole dump, so Refresh cannot swap the map while it
                    // is being logged.
                    foreach (var key in m_nodes)
                    {
                        Logger.WriteLine("NodeID = " + key.Key);
                        foreach (var f in key.Value.FeaturesSorted())
                        {
                            Logger.WriteLine("\t{0}", f.FeatureName);
                        }
                    }
                    Logger.WriteLine("<<Dump NodeLocked Uncounted features");
                }
            }

        }

    }

}
