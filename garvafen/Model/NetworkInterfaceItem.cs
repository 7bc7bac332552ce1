/*
 * One IPv4 address of a network interface that is up: the interface's MAC and name, the address,
 * its subnet mask and its broadcast address, all as text.
 */
namespace garvafen.Model
{
    public class NetworkInterfaceItem
    {
        public string MAC { get; set; }
        public string NAME { get; set; }
        public string IP { get; set; }
        public string NETMASK { get; set; }
        public string BROADCAST { get; set; }
    }
}
