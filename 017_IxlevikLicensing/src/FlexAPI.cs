/*
 * Wraps the native FlexAPIcpp licensing library in a single process-wide FlexAPI instance, and
 * adds a background watcher for the lmgrd process and two holders for slot requests and their
 * results. Each public FlexAPI method first hands the call to an injected IFlexAPI mock when one
 * is set. GetConfigs uses the separate IFNPConfigsMock instead. Otherwise the method turns the int
 * handle into an IntPtr and calls the matching native export. Native lists come back as
 * zero-terminated arrays of pointers, which the readers walk under one shared lock and copy into
 * managed objects. lmgrdMonitor polls for the lmgrd process every 30 seconds and raises
 * OnLmgrdChanged when its process id changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;


namespace Ixlevik.Licensing
{
    /// <summary>
    /// ECR-Floating6_0-F-0002 Implement FlexAPI wrapper
    /// </summary>
    public class FlexAPI : IFlexAPI
    {
        /// <summary>
        /// Numeric attribute codes passed to the native setters. eAttribute reuses these exact
        /// values, so a code must not change here without matching the native side.
        /// </summary>
        private const int LM_A_PROMPT_FOR_FILE = 71;
        private const int LM_A_USER_EXITCALL_EX = 101;
        private const int LM_A_LICENSE_DEFAULT = 56;
        private const int LM_A_CKOUT_INSTALL_LIC = 76;  //!< If set to 1, the Borrow or Offline checks out a corresponding local license from the floating license.
        private const int LM_A_TCP_TIMEOUT = 63;
        private const int LM_A_CHECK_BADDATE = 64;      //!< If set to 1, checks for bad system date 
        private const int LM_A_NORMAL_HOSTID = 11;      //!< Set the host ID. Must be the current machine's host ID.
        private const int LM_A_USER_OVERRIDE = 16;      //!< Override the user name on every checkout with a specified value (see LM_A_STRT_VALUE).
        private const int LM_A_HOST_OVERRIDE = 17;      //!< Override the host name on every checkout with a specified value (see LM_A_STRT_VALUE).
        private const int LM_A_CHECKOUT_DATA = 35;      //!< Sets an application-defined value to be used during the feature checkout. (see LM_A_STRT_VALUE).

        /// <summary>
        /// Static lock that serializes GetUserInfos, GetConfigs and FullFeatureList across all
        /// threads, so no two of those native calls and their buffer walks overlap.
        /// </summary>
        private static object LOCK = new object();
        
        /// <summary>
        /// When non-null, every public method except GetConfigs forwards here and never touches the
        /// native library.
        /// </summary>
        IFlexAPI m_mock;
        /// <summary>
        /// Consulted only by GetConfigs. Setting m_mock alone still lets GetConfigs reach the
        /// native library.
        /// </summary>
        IFNPConfigsMock m_configsMock;

        /// <summary>
        /// The static constructor builds the only instance before first use. Together with the
        /// private constructor, Instance is the single way to reach this class.
        /// </summary>
        static FlexAPI()
        {
            Instance = new FlexAPI();
        }

        private FlexAPI()
        {
        }

        /// <summary>
        /// Passing null switches the wrapper back to the native calls.
        /// </summary>
        public void SetMock(IFlexAPI mock)
        {
            m_mock = mock;
        }

        public void SetFNPConfigsMock(IFNPConfigsMock mock)
        {
            m_configsMock = mock;
        }

        public static FlexAPI Instance { get; private set; }

        /// <summary>
        /// Returned by the native exports as an int, so Success must stay 0 and Error 1.
        /// </summary>
        public enum eResult
        {            
            Success = 0,
            Error = 1,
        }      

        /// <summary>
        /// Each member carries the raw native attribute code, so the enum value passes straight
        /// through to _setAttribute1 and _setAttribute2.
        /// </summary>
        public enum eAttribute
        {            
            PromptForFile = LM_A_PROMPT_FOR_FILE,
            ExitCall = LM_A_USER_EXITCALL_EX,
            LicenseLocation = LM_A_LICENSE_DEFAULT,
            CheckoutInstallLic = LM_A_CKOUT_INSTALL_LIC,
            CheckBadDate = LM_A_CHECK_BADDATE,
            TcpTimeout = LM_A_TCP_TIMEOUT,
            HostId = LM_A_NORMAL_HOSTID,
            HostOverride = LM_A_HOST_OVERRIDE,
            UserOverride = LM_A_USER_OVERRIDE,
            CheckoutData = LM_A_CHECKOUT_DATA,
        }

        /// <summary>
        /// All imports use the Cdecl convention against the FlexAPIcpp library, which the runtime
        /// loads when one of them is first called.
        /// </summary>
        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        public static extern IntPtr _getHostId();

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern bool _checkLMGRDConnection();

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern void _setVendorId(IntPtr handle);
                
        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern void _setVendorString(string name);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern IntPtr _createHandle();

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern void _releaseHandle(IntPtr handle);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern eResult _checkout(IntPtr handle, string featureName, string featureVersion, int count);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern eResult _checkin1(IntPtr handle, string featureName);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern eResult _checkin2(IntPtr handle);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern eResult _setAttribute1(IntPtr handle, eAttribute attr, string value);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern eResult _setAttribute2(IntPtr handle, eAttribute attr, int value);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern IntPtr _getLastErrMsg(IntPtr handle);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern int _getExpireDays(IntPtr handle, IntPtr internalPos);

        /// <summary>
        /// The native side reports the number of entries through size. GetUserInfos uses it as an
        /// upper bound on the pointer array it walks.
        /// </summary>
        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern IntPtr _getUserInfos(IntPtr handle, string featureName, out int size);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern IntPtr _getConfigs(IntPtr handle, string featureName, out int size);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern IntPtr _getFeatureList(IntPtr handle);

        [DllImport("FlexAPIcpp", CallingConvention = CallingConvention.Cdecl, SetLastError = false)]
        private static extern void _registerLogCallback(LogCallback lcb);

        /// <summary>
        /// Signature of the function pointer handed to native code. Cdecl must match what the
        /// native logger calls.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void LogCallback(string text);
        
        /// <summary>
        /// Held in a field so the delegate stays reachable while native code keeps its function
        /// pointer. A local would let the garbage collector reclaim it.
        /// </summary>
        LogCallback LogCallbackInstance;
        /// <summary>
        /// Each call replaces the stored delegate and registers the new one with the native logger.
        /// </summary>
        public void EnableNativeLogging()
        {
            LogCallbackInstance = new LogCallback(LogHandler);
            _registerLogCallback(LogCallbackInstance);
        }

        /// <summary>
        /// Native log lines are dropped when no session logger is set.
        /// </summary>
        private void LogHandler(string text)
        {
            if (IxLicenseSession.Logger != null)
                IxLicenseSession.Logger.WriteLine(text);
        }

        /// <summary>
        /// Sequential layout with ANSI string pointers, so PtrToStructure fills name, node and
        /// count in field order from the native record.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public class FNPUserInfo
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            private string name;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)]
            private string node;
            private int count;
            public FNPUserInfo()
            {
            }
            public FNPUserInfo(string name, string node, int count)
            {
                this.Name = name;
                this.Node = node;
                this.Count = count;
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public string Node
            {
                get { return node; }
                set { node = value; }
            }

            public int Count
            {
                get { return count; }
                set { count = value; }
            }

        }

        /// <summary>
        /// Field order mirrors the native config record and must not be rearranged. The first two
        /// pointers are read before the strings and counts.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        private class FNPConfig : IFNPConfig
        {
            private IntPtr nextPtr;
            /// <summary>
            /// Native pointer to this config, kept so GetExpireDays can pass it back to
            /// _getExpireDays.
            /// </summary>
            private IntPtr configPtr;
            [MarshalAs(UnmanagedType.LPStr)]
            private string feature;
            [MarshalAs(UnmanagedType.LPStr)]
            private string version;
            [MarshalAs(UnmanagedType.LPStr)]
            private string hostId;
            [MarshalAs(UnmanagedType.LPStr)]
            private string expirationDate;
            private Int32 installedCount;
            private Int32 totalInUse;
            private Int32 numLic;
            public FNPConfig()
            {                
            }

            public IntPtr ConfigPtr 
            { 
                get { return configPtr; } 
            }
            public string Version
            {
                get { return version; }
            }
            public string HostID
            {
                // A null host id from native code is reported as an empty string, so IsNodeLocked
                // never sees null.
                get { return hostId == null ? string.Empty : hostId; }
            }            
            public string ExpirationDate
            {
                get
                {
                    // Splits on dashes, and a third part that parses to zero rewrites the cached
                    // field. For example, "1-jan-0" splits into "1", "jan" and "0", and becomes
                    // "permanent". "1-jan-2030" stays unchanged. Once rewritten, "permanent"
                    // splits into one part and is returned as it stands.
                    string[] strs = this.expirationDate.Split('-');
                    // if expire date is 0, then make it to "permanent"
                    // FNP - 2005-01-01 - N/A
                    if (strs.Length == 3 && string.IsNullOrEmpty(strs[2]) == false)
                    {
                        int varify = -1;
                        if (int.TryParse(strs[2], out varify) && (varify == 0))
                        {
                            this.expirationDate = "permanent";
                        }
                    }

                    return this.expirationDate;
                }                    
            }
            public int InstalledCount
            {
                // Negative native counts are clamped to 0 and the clamp is stored. A native -1
                // therefore reads as 0 and makes IsUncounted true.
                get { return installedCount > -1 ? installedCount : (installedCount = 0); }
                protected set { installedCount = value; }
            }
            public int TotalInUse
            {
                get { return totalInUse; }
            }
            public int NumLic
            {
                get { return numLic; }
            }
            public bool IsNodeLocked
            {
                // True when HostID is non-empty, so a config with a null or empty host id counts
                // as floating.
                get { return string.IsNullOrEmpty(this.HostID) ? false : true; }
            }
            public string FeatureName
            {
                get { return feature; }
            }
            public int AvailableCount
            {
                // Licenses minus those in use. For example, NumLic 10 and TotalInUse 3 give 7.
                // Nothing clamps the result, so it goes negative when in-use exceeds NumLic.
                get { return (NumLic - TotalInUse); }
            }
            public bool IsUncounted
            {
                // Built on the clamped InstalledCount, so both zero and negative native counts
                // mean uncounted.
                get { return InstalledCount == 0; }
            }

            public bool IsPermanent
            {
                // Reads ExpirationDate, so this can also trigger the rewrite to "permanent".
                get { return this.ExpirationDate == "permanent"; }
            }
        }

        /// <summary>
        /// Public view of a native config. Mocks return this interface, so callers never depend on
        /// the private FNPConfig layout.
        /// </summary>
        public interface IFNPConfig
        {                        
            IntPtr ConfigPtr { get; }
            bool IsNodeLocked { get; }
            bool IsUncounted { get; }
            bool IsPermanent { get; }
            string FeatureName { get; }
            string Version { get; }
            string HostID { get; }
            string ExpirationDate { get; }
            int InstalledCount { get; }
            int AvailableCount { get; }
        }

        /// <summary>
        /// Lets tests supply configs by feature name alone; no handle is needed.
        /// </summary>
        public interface IFNPConfigsMock
        {
            IList<IFNPConfig> GetConfigs(string featureName);
        }

        public string GetHostId()
        {
            if (m_mock != null)
            {
                return m_mock.GetHostId();
            }

            // A null native pointer yields an empty string. Otherwise the ANSI text is copied into
            // a managed string.
            IntPtr ptr = _getHostId();
            if (ptr != IntPtr.Zero)
            {
                return Marshal.PtrToStringAnsi(ptr);
            }

            return "";
        }

        public FlexAPI.eResult SetVendorID(int handle)
        {
            if (m_mock != null)
            {
                return m_mock.SetVendorID(handle);
            }

            // The native setter returns nothing, so the unmocked path always reports Success.
            _setVendorId(new IntPtr(handle));
            return eResult.Success;
        }

        public void SetVendorString(string name)
        {
            if (m_mock != null)
            {
                m_mock.SetVendorString(name);
                return;
            }

            _setVendorString(name);
        }

        public FlexAPI.eResult SetAttribute(int handle, eAttribute attr, string value)
        {
            if (m_mock != null)
            {
                return m_mock.SetAttribute(handle, attr, value);
            }

            return _setAttribute1(new IntPtr(handle), attr, value);
        }

        public FlexAPI.eResult SetAttribute(int handle, eAttribute attr, int value)
        {
            if (m_mock != null)
            {
                return m_mock.SetAttribute(handle, attr, value);
            }

            return _setAttribute2(new IntPtr(handle), attr, value);
        }

        /// <summary>
        /// Mocks receive a SetCheckoutData call, not SetAttribute. The native path is the string
        /// attribute setter with CheckoutData.
        /// </summary>
        public FlexAPI.eResult SetCheckoutData(int handle, string value)
        {
            if (m_mock != null)
            {
                return m_mock.SetCheckoutData(handle, value);
            }

            return _setAttribute1(new IntPtr(handle), eAttribute.CheckoutData, value);
        }

        public void ReleaseHandle(int handle)
        {
            if (m_mock != null)
            {
                m_mock.ReleaseHandle(handle);
                return;
            }

            _releaseHandle(new IntPtr(handle));
        }

        public int CreateHandle()
        {
            if (m_mock != null)
            {
                return m_mock.CreateHandle();
            }

            // Handles travel as int through this API. Every other method rebuilds the IntPtr from
            // that int before calling native code.
            return (int)_createHandle();
        }

        public FlexAPI.eResult Checkout(int handle, string featureName, string featureVersion, int count)
        {
            if (m_mock != null)
            {
                return m_mock.Checkout(handle, featureName, featureVersion, count);
            }

            return _checkout(new IntPtr(handle), featureName, featureVersion, count);
        }

        public FlexAPI.eResult Checkin(int handle, string featureName)
        {
            if (m_mock != null)
            {
                return m_mock.Checkin(handle, featureName);
            }

            // Checks in the named feature on the handle, while the overload below calls the native
            // check-in that takes only the handle.
            return _checkin1(new IntPtr(handle), featureName);
        }

        public FlexAPI.eResult Checkin(int handle)
        {
            if (m_mock != null)
            {
                return m_mock.Checkin(handle);
            }

            return _checkin2(new IntPtr(handle));
        }

        public string GetLastErrMsg(int handle)
        {
            if (m_mock != null)
            {
                return m_mock.GetLastErrMsg(handle);
            }

            // Same null-to-empty rule as GetHostId. The message is taken from the given handle.
            IntPtr ptr = _getLastErrMsg(new IntPtr(handle));
            if (ptr != IntPtr.Zero)
            {
                return Marshal.PtrToStringAnsi(ptr);
            }

            return "";
        }

        public List<FNPUserInfo> GetUserInfos(int handle, string featureName)
        {
            if (m_mock != null)
            {
                return m_mock.GetUserInfos(handle, featureName);
            }

            List<FNPUserInfo> list = new List<FNPUserInfo>();
            int total;

            IntPtr _ptr = IntPtr.Zero;
            lock (LOCK)
            {
                // Native returns an array of 4-byte entries, each the address of a user record,
                // plus the entry count in total.
                _ptr = _getUserInfos(new IntPtr(handle), featureName, out total);

                // A null array yields an empty list.
                if (_ptr == IntPtr.Zero)
                    return list;

                int offset = 0;
                int sub = 0;
                int count = 0;

                // Stops at the first zero entry or after total records, whichever comes first. For
                // example, total 2 and entries p1, p2, 0 give two users, while total 1 stops after
                // p1.
                while ((sub = Marshal.ReadInt32(_ptr, offset)) != 0 && count < total)
                {
                    FNPUserInfo u = new FNPUserInfo();
                    // Copies the native record into a new managed object, so the list does not
                    // point into native memory.
                    Marshal.PtrToStructure(new IntPtr(sub), u);
                    list.Add(u);

                    offset += 4;
                    count++;
                }
            }
            return list;
        }

        public int GetExpireDays(int handle, IFNPConfig config)
        {
            if (m_mock != null)
            {
                return m_mock.GetExpireDays(handle, config);
            }

            // Passes the native pointer saved in the config. A config built outside GetConfigs
            // must supply a ConfigPtr the native side accepts.
            return _getExpireDays(new IntPtr(handle), config.ConfigPtr);
        }
        
        public IList<IFNPConfig> GetConfigs(int handle, string featureName)
        {
            if (m_configsMock != null)
            {
                return m_configsMock.GetConfigs(featureName);
            }

            List<IFNPConfig> list = new List<IFNPConfig>();
            int total;

            IntPtr _ptr = IntPtr.Zero;
            lock (LOCK)
            {
                _ptr = _getConfigs(new IntPtr(handle), featureName, out total);

                // Unlike GetUserInfos, a reported count of zero also returns an empty list without
                // reading the array.
                if (_ptr == IntPtr.Zero || total == 0)
                    return list;

                int offset = 0;
                int sub = 0;
                int count = 0;

                // Same walk as GetUserInfos: 4-byte entries until a zero entry or until total
                // configs have been read.
                while ((sub = Marshal.ReadInt32(_ptr, offset)) != 0 && count < total)
                {
                    FNPConfig c = new FNPConfig();
                    Marshal.PtrToStructure(new IntPtr(sub), c);
                    list.Add(c);

                    offset += 4; 
                    count++;
                }
            }
            return list;
        }

        public HashSet<string> FullFeatureList(int handle)
        {
            if (m_mock != null)
            {
                return m_mock.FullFeatureList(handle);
            }

            HashSet<string> fl = new HashSet<string>();

            IntPtr _ptr = IntPtr.Zero;
            lock (LOCK)
            {
                // The feature list carries no count, so the zero entry alone ends the walk.
                _ptr = _getFeatureList(new IntPtr(handle));

                if (_ptr == IntPtr.Zero)
                    return fl;

                int offset = 0;
                int sub = 0;

                while ((sub = Marshal.ReadInt32(_ptr, offset)) != 0)
                {
                    // Each entry points to an ANSI name, and the HashSet keeps one copy of names
                    // that repeat.
                    fl.Add(Marshal.PtrToStringAnsi(new IntPtr(sub)));
                    offset += 4;
                }
            }
            return fl;
        }
        public bool CheckLMGRDConnection()
        {
            if (m_mock != null)
            {
                return m_mock.CheckLMGRDConnection();
            }

            // Returns the native connection check directly; this wrapper adds no timeout or retry.
            return _checkLMGRDConnection();
        }
    }

    /// <summary>
    /// Watches for a process named lmgrd on a background thread and reports when the id it sees
    /// changes. Start, Stop and the counters reset by Stop fix the call order.
    /// </summary>
    internal class lmgrdMonitor
    {
        /// <summary>
        /// Total milliseconds spent inside checks, summed across loop passes and reported with the
        /// check count.
        /// </summary>
        private long m_spendTime = 0;
        private int m_checkedCount = 0;
        /// <summary>
        /// seconds
        /// </summary>
        private int m_sleepBetweenCheck = 30;

        /// <summary>
        /// Last seen lmgrd process id, or 0 when none was found. It starts at 0, so the first pass
        /// that finds lmgrd raises OnLmgrdChanged.
        /// </summary>
        private int m_curId = 0;
        private Thread m_monitorThread = null;
        
        /// <summary>
        /// Captured once in the constructor; a later change to the session logger is not seen here.
        /// </summary>
        private LMShared.ILogger Logger { get; set; }
        public lmgrdMonitor()
        {
            Logger = IxLicenseSession.Logger;
        }

        /// <summary>
        /// Invoked asynchronously on each id change, including a change to 0 when lmgrd disappears.
        /// </summary>
        public Action OnLmgrdChanged { get; set; }

        public void Start()
        {
            // A thread is only created when none exists. Stop clears the field, so Start after
            // Stop gets a new thread instead of restarting a finished one.
            if (m_monitorThread == null)
            {
                m_monitorThread = new Thread(new ThreadStart(Run));
                m_monitorThread.Name = "LmgrdMonitor";
                // A background thread does not keep the process alive on exit.
                m_monitorThread.IsBackground = true;
                m_monitorThread.Priority = ThreadPriority.Lowest;
            }

            m_monitorThread.Start();
        }

        public void Stop()
        {
            if (m_monitorThread != null)
            {
                // Aborts the polling thread, then resets state, so a later Start begins with no
                // known id and fires the event again on first detection.
                m_monitorThread.Abort();
            }
            m_monitorThread = null;

            m_curId = 0;
            m_checkedCount = 0;
            m_spendTime = 0;
        }

        private void Run()
        {
            // Interval fixed when the loop starts: 30 seconds gives 30000 ms.
            int sleepMilsec = m_sleepBetweenCheck * 1000;
            while (true)
            {
                // Sleeps before each check, so the first check happens one full interval after
                // Start.
                Thread.Sleep(sleepMilsec);
                try
                {
                    Stopwatch sWatch = Stopwatch.StartNew();

                    m_checkedCount++;
                    int newId = GetProcessId();
                    // Any difference triggers the event, such as 0 to a new id at startup, one id
                    // to another after a restart, or an id to 0 on exit.
                    if (newId != m_curId)
                    {
                        m_curId = newId;
                        // The handler runs on a thread-pool thread. Without a handler this call
                        // throws and the catch below logs it, and m_curId has already been
                        // updated.
                        OnLmgrdChanged.BeginInvoke(null, null);
                    }

                    sWatch.Stop();
                    m_spendTime += sWatch.ElapsedMilliseconds;

                    // for counter
                    if (Logger != null && m_checkedCount % 1000 == 0)
                    {
                        // Written every 1000 checks. At 30 seconds apiece that is about every 8
                        // hours 20 minutes.
                        Logger.WriteLine("LmGrdMonitor checked = {0}, spend = {1}",
                            m_checkedCount,
                            m_spendTime);
                    }
                }
                catch (Exception ex)
                {
                    if (Logger != null)
                    {
                        Logger.Write(ex);
                    }
                }
            }
        }

        private int GetProcessId()
        {
            string name = "lmgrd";

            try
            {
                // When several lmgrd processes exist, the first entry in the returned array is
                // used.
                var p = Process.GetProcessesByName(name);
                if (p != null && p.Length > 0)
                {
                    return p[0].Id;
                }
            }
            catch (Exception) { }

            // Reached when no process matches or the lookup throws. Both cases look the same to
            // Run.
            return 0;
        }
    }

    /// <summary>
    /// This class contains information allowing a specific slot request 
    /// to be resolved.
    /// </summary>
    internal class SlotRequestInfo
    {
        /// <summary>
        /// Can be used to identify a specific request info instance as opposed to comparing 
        /// references.
        /// </summary>
        public Guid UserId { get; set; }
        /// <summary>
        /// ECR-Floating6_0-F-011 Filled in with UserVersion in FloatingProduct.Checkout
        /// </summary>
        public string UserVersion { get; set; }
        /// <summary>
        /// Feature name.
        /// </summary>
        public string FeatureName { get; set; }
        /// <summary>
        /// The number slot ids that need to be obtained.
        /// </summary>
        public List<int> SlotIds { get; private set; }
        /// <summary>
        /// The checkout order to be used for obtaining a given slot.
        /// </summary>
        public IxLicenseSessionSkeleton.eCheckoutOrder CheckoutOrder { get; set; }
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SlotRequestInfo()
        {
            // Default order is oldest first unless the caller sets another order.
            CheckoutOrder = IxLicenseSessionSkeleton.eCheckoutOrder.kOldestFirst;
            // Starts empty, and the private setter keeps this one list for the life of the
            // request. Callers add slot ids to it.
            SlotIds = new List<int>();
        }
    }


    /// <summary>
    /// Contains the result of a SlotRequestInfo.
    /// </summary>
    internal class SlotRequestInfoResponse
    {
        /// <summary>
        /// Gets the originating request, for reference purposes.
        /// </summary>
        public SlotRequestInfo Request { get; private set; }
        /// <summary>
        /// Feature version.
        /// </summary>
        public string FeatureVersion { get; set; }
        /// <summary>
        /// Slot id to whether the result was acquired or not.
        /// </summary>
        public Dictionary<int, bool> Granted { get; private set; }
        /// <summary>
        /// Constructor needs the request.
        /// </summary>
        public SlotRequestInfoResponse(SlotRequestInfo request)
        {
            // Starts as an empty string rather than null, until a version is filled in.
            FeatureVersion = string.Empty;
            Request = request;
            // Empty until results are recorded, keyed by slot id with true when that slot was
            // granted.
            Granted = new Dictionary<int, bool>();
        }
    }
}
