using System.Globalization;

namespace Lorvara.Net
{
	public class HostnamePort
	{
		public string Hostname { get; private set; }

		public int Port { get; private set;	}

		private HostnamePort(int port)
		{
			Port = port;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Hostname, Port);
		}

		/// <summary>
		/// Splits "host:port"; without a port the default is kept. int.Parse throws on a
		/// non-numeric port.
		/// </summary>
		public static HostnamePort Parse(string hostnamePort, int defaultPort)
		{
			var hp = new HostnamePort(defaultPort);

			// Check for hostname:port... Ports are only numeric, so check for that.
			var portSep = hostnamePort.IndexOf(':');
			if(portSep >= 0)
			{
				// Example: "printer:2121" gives host "printer" and port 2121.
				if(portSep == hostnamePort.LastIndexOf(':'))
				{
					// Only one colon => a standard ipv4-hostname:port string.
					hp.Hostname = hostnamePort.Remove(portSep);
					hp.Port = int.Parse(hostnamePort.Substring(portSep+1));
				}
				else
				{
					// More than one => we're either in ipv6 notation or it is garbage.
					var lastPortSep = hostnamePort.LastIndexOf(':');
					var hostnameEnd = hostnamePort.LastIndexOfAny(new[] {'[', ']'});
					// Example: "[::1]:21" gives host "[::1]" and port 21; a bare "::1" is kept
					// whole as the host name.
					if(hostnameEnd >= 0 && lastPortSep > hostnameEnd)
					{
						// Last separator is outside [..], and thus after the ipv6-address.  Thus we're in ipv6-hostname:port notation.
						hp.Hostname = hostnamePort.Remove(lastPortSep);
						hp.Port = int.Parse(hostnamePort.Substring(lastPortSep + 1));
					}
					else
					{
						hp.Hostname = hostnamePort;
					}
				}
			}
			else
			{
				hp.Hostname = hostnamePort;
			}
			return hp;
		}
	}
}
