/*
 * One receiver as the device list shows it: its address, name, port and MAC, its status text,
 * whether it is a favourite or was added by hand, and the model name and protocol version it
 * reports.
 */
namespace garvafen.Model
{
    public class DeviceItem
    {
        public string DeviceIPv4 { get; set; }
        public string DeviceName { get; set; }
        public ushort DevicePort { get; set; }
        public string Macaddress { get; set; }
        public string Status { get; set; }
        public bool IsFavorite { get; set; }
        public bool IsManualCreated { get; set; }
        public string ModelName { get; set; }
        public string ProtoVer { get; set; }
    }
}
