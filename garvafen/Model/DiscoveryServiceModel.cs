/*
 * Shared state of receiver discovery: the port receivers listen on, the switch that turns
 * discovery off and on again (a refresh), and the list of discovered devices.
 */
using System.Collections.ObjectModel;

namespace garvafen.Model
{
    public static class DiscoveryServiceModel
    {
        /// <summary>
        /// The port a receiver accepts connections on, passed to ManagedConnect.
        /// </summary>
        public const ushort defaultPort = 48100;

        public static bool EnableDiscovery { get; set; } = true;

        public static ObservableCollection<DeviceItem> Devicelist { get; } = new ObservableCollection<DeviceItem>();
    }
}
