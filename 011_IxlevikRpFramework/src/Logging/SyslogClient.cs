namespace Ixlevik.RpFramework.Logging
{
    using System;
    using System.Text;
    using System.Diagnostics;
    using System.Net.Sockets;
    using System.Net;

    /// <summary>
    /// Sends log messages to a syslog server over UDP.
    /// </summary>
    public class SyslogClient
    {

        #region Private enums, constants and fields

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static SyslogClient ms_instance = new SyslogClient();

        /// <summary>
        /// Null until Connect is called; until then LogMessage sends nothing.
        /// </summary>
        private UdpClient m_udp = null;
        private string m_host = "";
        private int m_port = -1;
        private object m_lock = new object();
        private string m_hostname = "";
        /// <summary>
        /// Captured once at construction and sent as text in each message.
        /// </summary>
        private string m_processId = Process.GetCurrentProcess().Id.ToString();

        #endregion

        #region Public enums

        /// <summary>
        /// See RFC5424 Section 6.2.1
        /// </summary>
        public enum Severity
        {
            /// <summary>
            /// Emergency
            /// </summary>
            Emergency = 0,

            /// <summary>
            /// Alert
            /// </summary>
            Alert = 1,

            /// <summary>
            /// Critical
            /// </summary>
            Critical = 2,

            /// <summary>
            /// Error
            /// </summary>
            Error = 3,

            /// <summary>
            /// Warning
            /// </summary>
            Warning = 4,

            /// <summary>
            /// Notice
            /// </summary>
            Notice = 5,

            /// <summary>
            /// Informational
            /// </summary>
            Informational = 6,

            /// <summary>
            /// Debug
            /// </summary>
            Debug = 7
        }

        /// <summary>
        /// Bit flags, one per severity, so a mask can combine several; a severity's bit is 1
        /// shifted left by its Severity value.
        /// </summary>
        public enum SeverityFilter
        {
            /// <summary>
            /// Emergency
            /// </summary>
            Emergency = 1,

            /// <summary>
            /// Alert
            /// </summary>
            Alert = 2,

            /// <summary>
            /// Critical
            /// </summary>
            Critical = 4,

            /// <summary>
            /// Error
            /// </summary>
            Error = 8,

            /// <summary>
            /// Warning
            /// </summary>
            Warning = 16,

            /// <summary>
            /// Notice
            /// </summary>
            Notice = 32,

            /// <summary>
            /// Informational
            /// </summary>
            Informational = 64,

            /// <summary>
            /// Debug
            /// </summary>
            Debug = 128
        }

        /// <summary>
        /// See RFC5424 Section 6.2.1
        /// </summary>
        public enum Facility
        {
            /// <summary>
            /// Kernel messages
            /// </summary>
            Kernel = 0,

            /// <summary>
            /// User-level messages
            /// </summary>
            User = 1,

            /// <summary>
            /// Mail system
            /// </summary>
            mail = 2,

            /// <summary>
            /// System daemons
            /// </summary>
            SystemDaemons = 3,

            /// <summary>
            /// Security/authorization messages
            /// </summary>
            Security = 4,

            /// <summary>
            /// Messages generated internally by syslogd
            /// </summary>
            Internal = 5,

            /// <summary>
            /// Line printer subsystem
            /// </summary>
            Printer = 6,

            /// <summary>
            /// Network news subsystem
            /// </summary>
            NetNews = 7,

            /// <summary>
            /// UUCP subsystem
            /// </summary>
            UUCP = 8,

            /// <summary>
            /// Clock daemon
            /// </summary>
            Clock = 9,

            /// <summary>
            /// Security/authorization messages
            /// </summary>
            SecurityMessage = 10,

            /// <summary>
            /// FTP daemon
            /// </summary>
            FTP = 11,

            /// <summary>
            /// NTP subsystem
            /// </summary>
            NTP = 12,

            /// <summary>
            /// Log audit
            /// </summary>
            LogAudit = 13,

            /// <summary>
            /// Log alert
            /// </summary>
            LogAlert = 14,

            /// <summary>
            /// Clock daemon
            /// </summary>
            Clock2 = 15,

            /// <summary>
            /// Local use 0
            /// </summary>
            Local0 = 16,

            /// <summary>
            /// Local use 1
            /// </summary>
            Local1 = 17,

            /// <summary>
            /// Local use 2
            /// </summary>
            Local2 = 18,

            /// <summary>
            /// Local use 3
            /// </summary>
            Local3 = 19,

            /// <summary>
            /// Local use 4
            /// </summary>
            Local4 = 20,

            /// <summary>
            /// Local use 5
            /// </summary>
            Local5 = 21,

            /// <summary>
            /// Local use 6
            /// </summary>
            Local6 = 22,

            /// <summary>
            /// Local use 7
            /// </summary>
            Local7 = 23
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SyslogClient"/> class.
        /// </summary>
        public SyslogClient()
        {
            this.IncludeTimestamp = true;
            this.IncludeHostname = true;
            // Sent as the syslog app-name field of every message unless changed.
            this.Application = "IxNetwork";
            this.IncludeProcessId = true;
            // Debug and Informational are left out, so Info, Trace and Debug lines reach syslog
            // only if this mask is widened.
            this.SeverityMask = SeverityFilter.Alert | SeverityFilter.Critical |
                SeverityFilter.Emergency | SeverityFilter.Error | SeverityFilter.Notice |
                SeverityFilter.Warning;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating to include the timestamp in the message. Default is true.
        /// </summary>
        /// <value>
        ///   <c>true</c> if include the timestamp in the message otherwise, <c>false</c>.
        /// </value>
        public bool IncludeTimestamp { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the hostname in the message. Default is true.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to include the hostname in the message otherwise, <c>false</c>.
        /// </value>
        public bool IncludeHostname { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the process id in the message. Default is true.
        /// </summary>
        /// <value>
        ///   <c>true</c> if include the process id in the message otherwise, <c>false</c>.
        /// </value>
        public bool IncludeProcessId { get; set; }

        /// <summary>
        /// Gets or sets the application.
        /// </summary>
        /// <value>
        /// The application.
        /// </value>
        public string Application { get; set; }

        /// <summary>
        /// Gets or sets which messages to be send, based on severity. Default is Notice and more severe.
        /// </summary>
        /// <value>
        /// The severity mask.
        /// </value>
        public SeverityFilter SeverityMask
        {
            get;
            set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        /// <value>
        /// The singleton instance
        /// </value>
        public static SyslogClient Instance
        {
            get
            {
                return ms_instance;
            }
        }

        /// <summary>
        /// Connects the specified host.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="port">The port.</param>
        public void Connect(string host, int port = 514)
        {
            lock (m_lock)
            {
                if (m_udp != null)
                {
                    m_udp.Close();
                }
                // UdpClient with a host and port binds the socket to that target, so Send needs no
                // endpoint; a failed lookup throws and leaves the old client closed.
                m_udp = new UdpClient(host, port);
                m_host = host;
                m_port = port;
                // Setting DontFragment means datagrams larger than the path MTU are dropped
                // instead of split.
                this.m_udp.DontFragment = true;
            }
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            lock (m_lock)
            {
                if (m_udp != null)
                {
                    m_udp.Close();
                    m_udp.Dispose();
                    m_udp = null;
                }
            }
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <param name="t">The time.</param>
        /// <param name="s">The severity.</param>
        /// <param name="message">The message.</param>
        /// <param name="messageId">The message identifier.</param>
        /// <param name="f">The facility.</param>
        public void LogMessage(DateTime t, Severity s, string message, string messageId = "-", Facility f = Facility.User)
        {
            // Sending happens under m_lock, so concurrent callers are serialized with Connect and
            // Close.
            lock (m_lock)
            {
                if (m_udp != null)
                {
                    var messageSeverity = SeverityToFilter(s);
                    if ((messageSeverity & SeverityMask) == 0)
                    {
                        // the message severity is not in the mask
                        return;
                    }
                    // The caller's messageId becomes the eventID structured value; the syslog
                    // MSGID field is then always "-".
                    string eventId = messageId;
                    // A null messageId throws here, although LogFile passes string.Empty for
                    // untagged lines.
                    messageId = messageId.Trim();
                    if (string.IsNullOrEmpty(messageId))
                    {
                        // RFC requires messageId;
                        messageId = "-";
                    }

                    messageId = "-";

                    if (string.IsNullOrEmpty(eventId))
                    {
                        eventId = s.ToString();
                    }

                    // compose syslog message; the structured-data element needs an SD-ID of the
                    // form name@enterprise-number (RFC 5424 6.3.2), 32473 being the number set
                    // aside for examples (RFC 5612)
                    string m = string.Format("<{0}>1 {1} {2} {3} {4} {5} [event@32473 eventID=\"{6}\"] : {7}",
                        GetPrival(f, s), // the priority
                        GetTimestamp(t), // times
                        GetHostname(),  // hostname
                        this.Application, // application id
                        this.GetProcessId(), // process id
                        messageId, // messageid
                        eventId, // event id
                        message // message
                    );

                    // RFC requires message to be at most 1024 chars
                    byte[] data = Encoding.UTF8.GetBytes(m);

                    // The byte count is cut at 1024, which can split a multi-byte UTF-8 character
                    // at the end.
                    int len = data.Length;
                    if (len > 1024)
                    {
                        len = 1024;
                    }
                    try
                    {
                        // Send errors are swallowed so a missing syslog server never breaks local
                        // logging.
                        int ret = m_udp.Send(data, len);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        #endregion

        #region Private methods

        private static int GetPrival(Facility f, Severity s)
        {
            // Example: User (1) and Error (3) give 1*8+3 = 11, written as "<11>".
            return (int)f * 8 + (int)s;
        }

        private string GetTimestamp(DateTime t)
        {
            if (this.IncludeTimestamp)
            {
                if (t.Kind != DateTimeKind.Utc)
                {
                    t = t.ToUniversalTime();
                }
                // Local times are converted to UTC first so the trailing Z is correct; two
                // fraction digits give hundredths of a second.
                string ts = t.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'ffZ");
                return ts;
            }
            return "-";
        }

        private SeverityFilter SeverityToFilter(Severity s)
        {
            switch (s)
            {
                case Severity.Alert:
                    return SeverityFilter.Alert;
                case Severity.Critical:
                    return SeverityFilter.Critical;
                case Severity.Debug:
                    return SeverityFilter.Debug;
                case Severity.Emergency:
                    return SeverityFilter.Emergency;
                case Severity.Error:
                    return SeverityFilter.Error;
                case Severity.Informational:
                    return SeverityFilter.Informational;
                case Severity.Notice:
                    return SeverityFilter.Notice;
                case Severity.Warning:
                    return SeverityFilter.Warning;
                default:
                    // Any severity outside the enum maps to the Alert bit.
                    return SeverityFilter.Alert;
            }
        }

        private string GetHostname()
        {
            if (this.IncludeHostname)
            {
                // The host name is looked up once and cached; a failed lookup caches "-".
                if (string.IsNullOrEmpty(m_hostname))
                {
                    try
                    {
                        m_hostname = Dns.GetHostName();
                    }
                    catch (Exception)
                    {
                        m_hostname = "-";
                    }
                }
                return m_hostname;
            }
            return "-";
        }

        private string GetProcessId()
        {
            if (this.IncludeProcessId)
            {
                return this.m_processId;
            }
            return "-";
        }

        #endregion
    }
}
