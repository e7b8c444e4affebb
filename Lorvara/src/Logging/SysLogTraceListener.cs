/*
 * Sends each trace message as a single UDP datagram in syslog-style text to a fixed IPv4 endpoint,
 * by default the loopback address on port 514. Host names are resolved once, at construction, to
 * their first IPv4 address. A socket is opened and closed for each message, and any failure while
 * sending is swallowed.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Lorvara.Logging {
    public class SysLogTraceListener : TraceListener {
        private IPEndPoint mEndPoint;

        public SysLogTraceListener() : this(IPAddress.Loopback) {
        }

        /// <summary>
        /// First throws InvalidOperationException when the host has no IPv4 address, so
        /// construction fails.
        /// </summary>
        public SysLogTraceListener(string hostname) : this(Dns.GetHostAddresses(hostname).First(x => x.AddressFamily == AddressFamily.InterNetwork)) {

        }

        public SysLogTraceListener(IPAddress address) : this(address, 514) {
        }

        public SysLogTraceListener(string hostname, int port) : this(Dns.GetHostAddresses(hostname).First(x => x.AddressFamily == AddressFamily.InterNetwork), port) {

        }

        public SysLogTraceListener(IPAddress address, int port) : this(new System.Net.IPEndPoint(address, port)) {
        }

        public SysLogTraceListener(IPEndPoint ep) {
            mEndPoint = ep;
        }

        protected override void Trace(TraceEventType eventType, string message) {
            try {
                byte level;
                // Flags are tested from most to least severe. The numbers are syslog severities: 2
                // critical, 3 error, 4 warning, 6 informational, 7 debug. Verbose and the start,
                // stop and similar activity types fall through to 7.
                if ((eventType & TraceEventType.Critical) == TraceEventType.Critical) {
                    level = 2;
                } else if ((eventType & TraceEventType.Error) == TraceEventType.Error) {
                    level = 3;
                } else if ((eventType & TraceEventType.Warning) == TraceEventType.Warning) {
                    level = 4;
                } else if ((eventType & TraceEventType.Information) == TraceEventType.Information) {
                    level = 6;
                } else
                    level = 7;

                // The priority value carries only the severity, which amounts to facility 0. It is
                // followed by a round-trip "o" timestamp, the machine name and the message.
                var bytes = Encoding.UTF8.GetBytes(string.Format(CultureInfo.InvariantCulture, "<{0}> {1:o} {2} {3}",
                    level, System.DateTime.Now, Environment.MachineName, message));
                using (var sock = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
                    // Datagrams are cut at 4096 bytes, which can split a multi-byte UTF-8
                    // character at the end.
                    sock.SendTo(bytes, bytes.Length > 4096 ? 4096 : bytes.Length, SocketFlags.None, mEndPoint);
                }
            } catch (Exception) {
            }
        }
    }
}
