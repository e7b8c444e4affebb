using System;
using System.Net;
using System.Text;
using System.Net.Sockets;
using System.Globalization;
using System.Threading;
using System.Linq;
using System.Diagnostics;
namespace Lorvara
{
    /// <summary>
    /// Static SysLog client.  Sends messages to a SysLog server via UDP in a fire and forget fashion.  No confirmation is possible.
    /// </summary>
    public static class SysLog
    {
        /// <summary>
        /// The name of the device or computer that is generating the log entries.
        /// </summary>
        private static string mDeviceName;

        /// <summary>
        /// The endpoint of the SysLog server of the format {IPAddress}:{Port}.
        /// </summary>
        static EndPoint mEndPoint;

        /// <summary>
        /// Current log filter.  Only entries that match the filter will be sent.
        /// </summary>
        public static Severity Severity { get; set; }

        /// <summary>
        /// The current Sort Counter
        /// </summary>
        static int mSortCount;

        /// <summary>
        /// Static Constructor.  Loads Default Values.
        /// </summary>
        static SysLog()
        {
            // Defaults apply until a caller changes them: this machine's name, the loopback
            // address on UDP port 514, and a filter that passes Alert, Critical, Error and
            // Warning.
            mDeviceName = System.Environment.MachineName;
            mEndPoint = new IPEndPoint(IPAddress.Loopback, 514);
            mSortCount = 0;
            // Severity is a flag set, so several levels are combined with bitwise OR. Emergency,
            // Notice, Informational and Debug are dropped by Log until they are added here.
            Severity = Severity.Alert | Severity.Critical | Severity.Error | Severity.Warning;
        }

        /// <summary>
        /// Sets the server to log to.
        /// </summary>
        /// <param name="hostname">The hostname to log to</param>
        /// <param name="port">The port to lot to.</param>
        public static void SetEndPoint(string hostname, int port)
        {
            // Only the first IPv4 address of the host is used, because Write always opens an
            // InterNetwork socket. A host with no IPv4 address makes First throw here, and a
            // failed lookup throws too. Neither is caught, unlike errors inside Write.
            SetEndPoint(Dns.GetHostAddresses(hostname).First(x => x.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork), port);
        }

        /// <summary>
        /// Sets the server to log to.
        /// </summary>
        /// <param name="address">The IP address to log to</param>
        /// <param name="port">The port to lot to.</param>
        public static void SetEndPoint(IPAddress address, int port)
        {
            SetEndPoint(new IPEndPoint(address, port));
        }

        /// <summary>
        /// Sets the server to log to.
        /// </summary>
        /// <param name="endpoint">The endpoint representing the destination.</param>
        public static void SetEndPoint(EndPoint endpoint)
        {
            // Write reads the endpoint on every call, so a change takes effect on the next
            // message. No socket is held open between calls.
            mEndPoint = endpoint;
        }

        /// <summary>
        /// Changes the name used to identify this device in the log.
        /// </summary>
        /// <param name="pName">The name to log as.</param>
        /// <remarks>Some servers do not handle spaces correctly.  If a space is passed they will be replaced by underscores.</remarks>
        public static void SetLoggingName(string pName)
        {
            // A null name falls back to the machine name. Spaces become underscores because the
            // device name is a single space-separated field in the message.
            mDeviceName = (pName == null ? System.Environment.MachineName : pName).Replace(' ', '_');
        }

        /// <summary>
        /// Checks the current log filter to see if entries of the specified severity will be logged.
        /// </summary>
        /// <param name="sev">The severity to check.</param>
        /// <returns>A bool representing if the severity will pass through the current filter.</returns>
        public static bool CheckSeverity(Severity sev)
        {
            // True when any bit of sev is also set in the filter. A sev of zero therefore never
            // passes.
            return (Severity & sev) != 0;
        }

        /// <summary>
        /// Writes a message to the SysLog server.
        /// </summary>
        /// <param name="pDateTime">The exact time to stamp with the log.</param>
        /// <param name="pSeverity">A standard log type to identify the messages priority.</param>
        /// <param name="pMessage">The message to log.</param>
        /// <remarks>If nothing is listening at <see cref="mEndPoint"/> then nothing will appear in the log.</remarks>
        public static void Write(DateTime pDateTime, Severity pSeverity, string pMessage)
        {
            // Every failure is swallowed, including formatting, encoding and send errors, so
            // logging can never throw into the caller. A lost message leaves no trace.
            try
            {
                // Only a single Severity value maps to a level. A value matching no case keeps
                // level 0, the Emergency priority.
                byte pLevel = 0;
                switch (pSeverity)
                {
                    case Severity.Emergency: pLevel = (0); break;
                    case Severity.Alert: pLevel = (1); break;
                    case Severity.Critical: pLevel = (2); break;
                    case Severity.Error: pLevel = (3); break;
                    case Severity.Warning: pLevel = (4); break;
                    case Severity.Notice: pLevel = (5); break;
                    case Severity.Informational: pLevel = (6); break;
                    case Severity.Debug: pLevel = (7); break;
                }

                // Layout is "<PRI> timestamp device pid-thread-sequence message". For example,
                // level 3 at 2:05 pm gives "<3> 2024-01-01T14:05:00.0000000 HOST 1234-7-00042
                // text". The "o" round-trip format keeps the DateTime kind, so a local time
                // carries its offset.
                byte[] pPayload = System.Text.UTF8Encoding.UTF8.GetBytes(
                    string.Format(CultureInfo.InvariantCulture,
                    "<{0}> {1:o} {2} {3}-{4}-{5} {6}",
                        pLevel,
                        pDateTime,
                        mDeviceName,
                        Process.GetCurrentProcess().Id,
                        Thread.CurrentThread.ManagedThreadId,
                        ((Interlocked.Increment(ref mSortCount) & 0xFFFF).ToString().PadLeft(5, '0')),
                        pMessage));

                // A new socket per message keeps Write free of shared socket state across threads.
                // The using block releases it right after the single send.
                using (Socket pSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // 4096 is the max payload size.
                    pSocket.SendTo(pPayload, pPayload.Length > 4096 ? 4096 : pPayload.Length, SocketFlags.None, mEndPoint);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes a message to the SysLog server.
        /// </summary>
        /// <param name="pSeverity">A standard log type to identify the messages priority.</param>
        /// <param name="pMessage">The message to log.</param>
        /// <remarks>If nothing is listening at <see cref="mEndPoint"/> then nothing will appear in the log.</remarks>
        public static void Write(Severity pSeverity, string pMessage)
        {
            // Write does no filtering. This overload only stamps the current local time.
            SysLog.Write(DateTime.Now, pSeverity, pMessage);
        }

        /// <summary>
        /// Formats and writes a message to the SysLog server.
        /// </summary>
        /// <param name="pDateTime">The exact time to stamp with the log.</param>
        /// <param name="pSeverity">A standard log type to identify the messages priority.</param>
        /// <param name="pFormat">The message format.</param>
        /// <param name="args">The parameters to insert into the message format.</param>
        /// <remarks>If nothing is listening at <see cref="mEndPoint"/> then nothing will appear in the log.</remarks>
        public static void ForceLog(DateTime pDateTime, Severity pSeverity, string pFormat, params object[] args)
        {
            // With no arguments the format string is sent as is. A message containing literal
            // braces then cannot fail string.Format.
            if (args == null || args.Length == 0)
                SysLog.Write(pDateTime, pSeverity, pFormat);
            else
                try
                {
                    // A malformed format, or too few arguments for it, throws FormatException
                    // here. It is swallowed, so the message is not sent.
                    SysLog.Write(pDateTime, pSeverity, string.Format(CultureInfo.InvariantCulture, pFormat, args));
                }
                catch (Exception) { }
        }

        /// <summary>
        /// Formats and writes a message to the SysLog server if it meets the log filter.
        /// </summary>
        /// <param name="pDateTime">The exact time to stamp with the log.</param>
        /// <param name="pSeverity">A standard log type to identify the messages priority.</param>
        /// <param name="pFormat">The message format.</param>
        /// <param name="args">The parameters to insert into the message format.</param>
        /// <remarks>If nothing is listening at <see cref="mEndPoint"/> then nothing will appear in the log.</remarks>
        public static void Log(DateTime pDateTime, Severity pSeverity, string pFormat, params object[] args)
        {
            // The filter is checked before formatting, so filtered-out messages cost no string
            // building or socket work.
            if (CheckSeverity(pSeverity))
                ForceLog(pDateTime, pSeverity, pFormat, args);
        }

        /// <summary>
        /// Formats and writes a message to the SysLog server.
        /// </summary>
        /// <param name="pSeverity">A standard log type to identify the messages priority.</param>
        /// <param name="pFormat">The message format.</param>
        /// <param name="args">The parameters to insert into the message format.</param>
        /// <remarks>If nothing is listening at <see cref="mEndPoint"/> then nothing will appear in the log.</remarks>
        public static void ForceLog(Severity pSeverity, string pFormat, params object[] args)
        {
            ForceLog(DateTime.Now, pSeverity, pFormat, args);
        }

        /// <summary>
        /// Formats and writes a message to the SysLog server if it meets the log filter.
        /// </summary>
        /// <param name="pSeverity">A standard log type to identify the messages priority.</param>
        /// <param name="pFormat">The message format.</param>
        /// <param name="args">The parameters to insert into the message format.</param>
        /// <remarks>If nothing is listening at <see cref="mEndPoint"/> then nothing will appear in the log.</remarks>
        public static void Log(Severity pSeverity, string pFormat, params object[] args)
        {
            // Same as the timed overload, but ForceLog supplies DateTime.Now only after the filter
            // passes.
            if (CheckSeverity(pSeverity))
                ForceLog(pSeverity, pFormat, args);
        }
    }
}
