/*
 * Job 17 (remote view): a started receiving stream brings the receiver's screen as
 * OnReceivedRemoteViewBuffer notifications of the window's frame size, until it is stopped.
 */
using BeamOp;
using garvafen.Model;
using System;
using System.ComponentModel;
using System.Threading;
using Xunit;

namespace garvafen.Tests
{
    public class RemoteViewTests : IDisposable
    {
        private const string ip = "127.0.0.8";
        private readonly MyBeamOpClient client = MyBeamOpClient.Instance;
        private uint cid;
        private ManagedContentID rvid;
        private bool started, stopped;
        private int frames, frameLength;

        public RemoteViewTests()
        {
            client.PropertyChanged += Record;
        }

        public void Dispose()
        {
            client.PropertyChanged -= Record;
        }

        private void Record(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(MyBeamOpClient.NotifyBeamOpPropertyChange))
            {
                return;
            }
            BeamOpProperty p = client.NotifyBeamOpPropertyChange;
            switch (p.PropertyName)
            {
                case "OnWillConnectTo" when p.IpAddress == ip: cid = p.ClientID; break;
                case "OnStreamOpened" when p.ClientID == cid && p.streamDir == ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV: rvid = p.ContentID; break;
                case "OnStreamStarted" when p.ContentID.sid == rvid.sid: started = true; break;
                case "OnStreamStopped" when p.ContentID.sid == rvid.sid: stopped = true; break;
                case "OnReceivedRemoteViewBuffer": frameLength = p.rvBuffer.Length; Interlocked.Increment(ref frames); break;
            }
        }

        [Fact]
        public void StartedReceivingStreamSendsFramesUntilStopped()
        {
            client.ManagedAddManualDevice(ip);
            client.ManagedConnect(ip, 2000, "user", ip);
            Assert.True(Wait.For(() => cid != 0));
            client.ManagedLogIn(ip, "user", "", 0);

            Assert.Equal(0, client.ManagedCreateStream(cid, "RemoteView", ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV, IntPtr.Zero, 1920, 1080));
            Assert.True(Wait.For(() => rvid.sid != 0));
            client.ManagedStartStream((byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE, rvid);
            Assert.True(Wait.For(() => started && frames >= 2));
            Assert.Equal(1920 * 1080 * 3, frameLength);

            client.ManagedStopStream(rvid);
            Assert.True(Wait.For(() => stopped));
            int afterStop = frames;
            Thread.Sleep(500);
            Assert.Equal(afterStop, frames);

            client.ManagedDisconnect(ip, cid);
            client.ManagedRemoveDevice(ip, ip, "", ip);
        }
    }
}
