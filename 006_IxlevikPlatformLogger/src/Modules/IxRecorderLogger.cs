/*
 * Logs for the "IxRecorder" module and tags every event with the id of the IxNetwork process that
 * owns the current process. That id is looked up once, at type initialization, by walking the
 * child-process tree of each running IxNetwork process through WMI. Both write overrides build an
 * NLog LogEventInfo by hand and turn the parameters into strings. They attach TopLevelLogger and
 * ParentProcessId, plus Channel for channel messages, as event properties, then pass the event to
 * the inherited m_logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;

using Ixlevik.Platform.Logger.Impl;
using Ixlevik.Platform.Logger.Interfaces;
using Ixlevik.Platform.Logger.Utils;

using NLog;
using ILogger = Ixlevik.Platform.Logger.Interfaces.ILogger;
using NLog.Config;
using NLog.Targets;

namespace Ixlevik.Platform.Logger.Modules
{
    public class IxRecorderLogger : IxLogger
    {
        private static IxRecorderLogger m_instance = new IxRecorderLogger("IxRecorder");
        /// <summary>
        /// Static initializers run in declaration order, so this lookup runs after m_instance is
        /// built. A value of -1 means no owning IxNetwork process was found.
        /// </summary>
        private static int m_applicationProcessId = GetParentProcessId();

        public static ILogger Instance
        {
            get
            {
                return m_instance;
            }
        }

        private IxRecorderLogger(string i_moduleName)
            : base(i_moduleName)
        {
        } 

        #region Methods

        /// <summary>
        /// Parameters are stringified when the call is made, and nulls stay null, so later
        /// formatting sees the values as they were at logging time. TimeStamp is in local time.
        /// </summary>
        protected override void writeMessage(string i_message, NLog.LogLevel i_logLevel, params object[] i_parameters)
        {
            LogEventInfo eventInfo = new LogEventInfo();
            eventInfo.Message = i_message;
            eventInfo.LoggerName = m_logger.Name;
            eventInfo.Level = i_logLevel;
            eventInfo.TimeStamp = DateTime.Now;

            if (i_parameters != null)
            {
                eventInfo.Parameters = i_parameters.Select(x => 
                { 
                    if (x == null)
                    {
                        return null;
                    }

                    return x.ToString(); 
                }).ToArray();
            }

            eventInfo.Properties["TopLevelLogger"] = m_topLevelLoggerId;
            eventInfo.Properties["ParentProcessId"] = m_applicationProcessId;

            m_logger.Log(eventInfo);
        }

        protected override void writeChannelMessage(string i_message, string i_channel, NLog.LogLevel i_logLevel, params object[] i_parameters)
        {
            LogEventInfo eventInfo = new LogEventInfo();
            eventInfo.Message = i_message;
            eventInfo.LoggerName = m_logger.Name;
            eventInfo.Level = i_logLevel;
            eventInfo.TimeStamp = DateTime.Now;

            if (i_parameters != null)
            {
                eventInfo.Parameters = i_parameters.Select(x => (x == null) ? null : x.ToString()).ToArray();
            }

            // This property is what the ${event-context:item=Channel} parameter created in
            // NLogTargetFactory reads.
            eventInfo.Properties["Channel"] = i_channel;
            eventInfo.Properties["TopLevelLogger"] = m_topLevelLoggerId;
            eventInfo.Properties["ParentProcessId"] = m_applicationProcessId;

            m_logger.Log(eventInfo);
        }

        /// <summary>
        /// Searches the process tree under pid depth-first for currentPid, querying WMI for the
        /// direct children at each level. processesVerified records visited ids so no process is
        /// searched twice, which also stops endless loops if ids repeat. Any exception, such as a
        /// WMI failure, ends that branch with false.
        /// </summary>
        private static bool ChildProcesses(int pid, int currentPid, ref List<int> processesVerified)
        {
            try
            {
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(string.Concat("Select * From Win32_Process Where ParentProcessID=", pid)))
                {
                    using (ManagementObjectCollection moc = mos.Get())
                    {
                        foreach (ManagementObject mo in moc)
                        {
                            if (currentPid == Convert.ToInt32(mo["ProcessID"]))
                            {
                                return true;
                            }

                            int value = Convert.ToInt32(mo["ProcessID"]);

                            if (!processesVerified.Contains(value))
                            {
                                processesVerified.Add(value);

                                if (ChildProcesses(value, currentPid, ref processesVerified))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// If the current process is named exactly "IxNetwork" (case-sensitive), returns its own
        /// id. Otherwise returns the first IxNetwork process whose descendants include the current
        /// one. Example: IxNetwork 100 starts process 200, which starts the current process 300.
        /// ChildProcesses(100, 300) finds child 200, recurses into it, finds 300 and returns true,
        /// so the result is 100. If nothing matches or an exception occurs, the result is -1.
        /// </summary>
        private static int GetParentProcessId()
        {
            try
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("IxNetwork"))
                {
                    return Process.GetCurrentProcess().Id;
                }
                else if ((Process.GetProcessesByName("IxNetwork") != null) && (Process.GetProcessesByName("IxNetwork").Count() > 0))
                {
                    List<int> processesVerified = new List<int>();

                    foreach (Process ixProcess in Process.GetProcessesByName("IxNetwork"))
                    {
                        processesVerified.Add(ixProcess.Id);

                        if (ChildProcesses(ixProcess.Id, Process.GetCurrentProcess().Id, ref processesVerified))
                        {
                            return ixProcess.Id;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return -1;
        }

        #endregion
    }
}
