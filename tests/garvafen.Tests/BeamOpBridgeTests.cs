using BeamOp;
using garvafen.Model;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace garvafen.Tests
{
    public class BeamOpBridgeTests : NotificationTest
    {
        private bool Seen(params string[] expected)
        {
            lock (seen) return expected.All(name => seen.Any(p => p.PropertyName == name));
        }

        private static DeviceInfo Listed(List<DeviceInfo> list, string ip) => list?.FirstOrDefault(d => d.IP == ip);

        [Fact]
        public void AddedReceiverConnectsAndListsMoveWithIt()
        {
            string ip = "127.0.0.4";
            client.ManagedAddManualDevice(ip);
            Assert.True(Wait.For(() => Seen("OnDeviceAdded", "OnUpdateDeviceList") && Listed(MyBeamOpClient.Standby?.StandbyList, ip) != null));

            Assert.Equal(0, client.ManagedConnect(ip, 2000, "user", ip));
            Assert.Equal(-1, client.ManagedConnect(ip, 2000, "user", ip));
            Assert.True(Wait.For(() => Seen("OnWillConnectTo", "OnConnected", "OnSetPinCodeConfig")));

            client.ManagedLogIn(ip, "user", "", 0);
            Assert.True(Wait.For(() => Seen("OnLoggedIn") && Listed(MyBeamOpClient.Connected?.ConnectedList, ip) != null));
            Assert.Equal((byte)ManagedDeviceState.eCONNECTED, Listed(MyBeamOpClient.Connected.ConnectedList, ip).STATE);
            Assert.Null(Listed(MyBeamOpClient.Standby.StandbyList, ip));

            client.ManagedDisconnect(ip, 0);
            Assert.True(Wait.For(() => Seen("OnWillDisconnect", "OnDisconnected") && Listed(MyBeamOpClient.Standby.StandbyList, ip) != null));
            client.ManagedRemoveDevice(ip, ip, "", ip);
            Assert.True(Wait.For(() => Seen("OnDeviceRemoved") && Listed(MyBeamOpClient.Standby.StandbyList, ip) == null));
        }

        [Fact]
        public void ConnectToAnAddressNoReceiverHoldsFails()
        {
            client.ManagedConnect("127.0.0.6", 2000, "user", "127.0.0.6");
            Assert.True(Wait.For(() => Seen("OnConnectionFailed")));
        }
    }
}
