/*
 * The requests a device card makes once connected (create, start, pause, resume, mute, full
 * screen, split screen, stop), through MyBeamOpClient and the SDK stand-in: each ends in the
 * notification the card's view model waits for, for the card's client and stream id.
 */
using BeamOp;
using garvafen.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace garvafen.Tests
{
    public class CardStreamTests : NotificationTest
    {
        private int next;

        /// <summary>Waits for the first matching notification after the one found last.</summary>
        private BeamOpProperty Await(string name, Func<BeamOpProperty, bool> match)
        {
            int index = -1;
            Wait.For(() =>
            {
                lock (seen) index = seen.FindIndex(next, p => p.PropertyName == name && match(p));
                return index >= 0;
            });
            Assert.True(index >= 0, name);
            next = index + 1;
            lock (seen) return seen[index];
        }

        [Fact]
        public void StreamRequestsOfAConnectedCardReachTheCallbacksItWaitsFor()
        {
            string ip = "127.0.0.9";
            client.ManagedAddManualDevice(ip);
            Await("OnDeviceAdded", p => p.IpAddress == ip);
            client.ManagedConnect(ip, DiscoveryServiceModel.defaultPort, "user", ip);
            uint cid = Await("OnWillConnectTo", p => p.IpAddress == ip).ClientID;
            client.ManagedLogIn(ip, "user", "", 0);
            Await("OnLoggedIn", p => p.ClientID == cid);

            Assert.Equal(0, client.ManagedCreateStream(cid, "SCREEN", ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND, IntPtr.Zero));
            ManagedContentID id = Await("OnStreamOpened", p => p.ClientID == cid && p.streamDir == ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND).ContentID;
            bool Mine(BeamOpProperty p) => p.ContentID.cid == id.cid && p.ContentID.sid == id.sid;

            client.ManagedStartStream((byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE, id);
            Await("OnStreamStarted", Mine);
            // The card offers full screen only when the receiver shows more than one projection.
            Assert.True(Await("OnStreamLayoutChanged", Mine).ReturnNumofView > 1);

            client.ManagedPauseStream(id);
            Await("OnStreamPaused", Mine);
            client.ManagedResumeStream(id);
            Await("OnStreamResumed", Mine);
            client.ManagedMuteStream(id);
            Await("OnStreamMuted", Mine);
            client.ManagedUnmuteStream(id);
            Await("OnStreamUnmuted", Mine);
            client.ManagedSetStreamFullScreen(id.cid, id.sid);
            Assert.Equal(ManagedPresentationPositon.BEAMOP_POSITION_FULL, Await("OnStreamLayoutChanged", Mine).ReturnPosition);
            client.ManagedSetStreamAutoLayout(id.cid, id.sid);
            Assert.Equal(ManagedPresentationPositon.BEAMOP_POSITION_WIDE, Await("OnStreamLayoutChanged", Mine).ReturnPosition);

            client.ManagedStopStream(id);
            Await("OnStreamStopped", Mine);
            Assert.True(Wait.For(() => MyBeamOpClient.Connected?.ConnectedList?.FirstOrDefault(d => d.IP == ip)?.STATE == (byte)ManagedDeviceState.eCONNECTED));

            client.ManagedDisconnect(ip, cid);
            Await("OnDisconnected", p => p.ClientUID == ip);
            client.ManagedRemoveDevice(ip, ip, "", ip);
        }
    }
}
