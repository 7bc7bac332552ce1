/*
 * Finds the MAC address that belongs to an IPv4 address: this machine's own interface when the
 * address is one of its own, otherwise the ARP answer Windows gets for it (SendARP). The MAC is
 * given as upper-case hex bytes joined by ':', as the program writes MACs elsewhere; an empty
 * string when the address is not valid or no MAC is found.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace garvafen.Helper
{
    public static class IPMacMapper
    {
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int destIp, int srcIp, byte[] macAddr, ref uint physicalAddrLen);

        public static string FindMacFromIPAddress(string ipAddress)
        {
            if (!IPAddress.TryParse(ipAddress, out IPAddress address) || address.AddressFamily != AddressFamily.InterNetwork)
            {
                return string.Empty;
            }

            foreach (NetworkInterface net in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (net.GetIPProperties().UnicastAddresses.Any(u => u.Address.Equals(address)))
                {
                    return FormatMac(net.GetPhysicalAddress().GetAddressBytes());
                }
            }

            byte[] mac = new byte[6];
            uint length = (uint)mac.Length;
            try
            {
                if (SendARP(BitConverter.ToInt32(address.GetAddressBytes(), 0), 0, mac, ref length) != 0)
                {
                    return string.Empty;
                }
            }
            catch (DllNotFoundException)
            {
                // Not Windows: no ARP helper.
                return string.Empty;
            }
            return FormatMac(mac.Take((int)length).ToArray());
        }

        private static string FormatMac(byte[] bytes)
        {
            return string.Join(":", bytes.Select(b => b.ToString("X2")));
        }
    }
}
