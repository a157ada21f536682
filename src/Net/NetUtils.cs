/*
 * Reads the local machine's network identity: an IPv4 address, the DNS domain and a fully
 * qualified host name.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Linq;

namespace Quarelix.Core.Net
{
	public static class NetUtils
	{
		/// <summary>
		/// Returns loopback when no network is available; otherwise the first IPv4 address of this
		/// host, or null if it has none.
		/// </summary>
		public static IPAddress LocalIPAddress()
		{
			if (!NetworkInterface.GetIsNetworkAvailable())
			{
				return IPAddress.Loopback;
			}

			IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
			return host.AddressList.FirstOrDefault(ip => (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork));
		}

		public static String DomainName()
		{
			return IPGlobalProperties.GetIPGlobalProperties().DomainName;
		}

		/// <summary>
		/// "pc1" with domain "lan" gives "pc1.lan"; an empty domain leaves the name unchanged,
		/// since every string contains "".
		/// </summary>
		public static String GetFQDN()
		{
			String domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
			String hostName = Dns.GetHostName();
			if (!hostName.Contains(domainName))
				hostName = hostName + "." + domainName;
			return hostName;
		}
	}
}
