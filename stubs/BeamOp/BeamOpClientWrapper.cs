/*
 * STAND-IN for the vendor SDK's client (BeamOp.BeamOpClientWrapper): the native library and the
 * receivers behind it can't be had here. Its network is the file receivers.txt beside the program,
 * one receiver a line: <IPv4 address> <name> [<login code>]; ManagedInitDeviceManager finds those
 * receivers, and the program may add others by address (ManagedAddManualDevice). It keeps the
 * receivers found or added in memory. Each request that the program waits on is answered from one
 * worker thread, in order, with the callbacks the native library would send, and every change of a
 * receiver is followed by OnUpdateDeviceList with the connected and standby lists as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace BeamOp
{
    public class BeamOpClientWrapper
    {
        /// <summary>One receiver, serialised with the field names of the device lists.</summary>
        private class Receiver
        {
            public string Name { get; set; }
            public string IP { get; set; }
            public ushort PORT { get; set; }
            public string MAC { get; set; }
            public string UID { get; set; }
            public bool MANUAL { get; set; } = true;
            public bool BOOKMARKED { get; set; }
            public bool MUTED { get; set; }
            public bool LOCKED { get; set; }
            public bool REMOTE_VIEW_ENABLED { get; set; }
            public byte STATE { get; set; }
            public uint STREAM_ID { get; set; }
            public int STREAM_LAYOUT_POSITION { get; set; }
            public int STREAM_LAYOUT_RECT_X { get; set; }
            public int STREAM_LAYOUT_RECT_Y { get; set; }
            public int STREAM_LAYOUT_RECT_WIDTH { get; set; }
            public int STREAM_LAYOUT_RECT_HEIGHT { get; set; }
            public int NUM_OF_PROJECTINGS { get; set; }
            public string MODEL { get; set; } = "Receiver stand-in";
            [JsonIgnore] public uint Cid;
            /// <summary>The code the receiver asks for at log-in; null where it asks for none.</summary>
            [JsonIgnore] public string LoginCode;
            [JsonIgnore] public readonly Dictionary<uint, ManagedStreamDirection> Streams = new Dictionary<uint, ManagedStreamDirection>();
        }

        private readonly List<Receiver> receivers = new List<Receiver>();
        /// <summary>The receivers that receivers.txt lists by address: name and login code (or null).</summary>
        private readonly Dictionary<string, string[]> network = new Dictionary<string, string[]>();
        private readonly object gate = new object();
        private readonly BlockingCollection<Action> callbacks = new BlockingCollection<Action>();
        private uint lastCid;
        private uint lastSid;
        private string logPath;
        private bool sourceOpen;

        public BeamOpClientWrapper()
        {
            Thread worker = new Thread(() =>
            {
                foreach (Action callback in callbacks.GetConsumingEnumerable())
                {
                    try { callback(); }
                    catch (Exception e) { ManagedLog(3, "callback failed: " + e.Message); }
                }
            });
            worker.IsBackground = true;
            worker.Start();
        }

        protected virtual void Dispose(bool disposing)
        {
            callbacks.CompleteAdding();
        }

        #region Callbacks
        protected virtual void OnDeviceAdded(string ip, string mac, string uid, string name) { }
        protected virtual void OnDeviceRemoved(string ip, string mac, string uid, string name) { }
        protected virtual void OnDeviceUpdated(string ip, string mac, string uid, string name) { }
        protected virtual void OnDeviceBookmarkChanged(string uid, bool aBookmarked) { }
        protected virtual void OnDeviceMuted(string uid, uint aStreamId) { }
        protected virtual void OnDeviceUnmuted(string uid, uint aStreamId) { }
        protected virtual void OnDeviceLocked(string uid) { }
        protected virtual void OnDeviceUnlocked(string uid) { }
        protected virtual void OnDeviceRemoteViewChanged(string uid, bool aEnabled) { }
        protected virtual void OnDeviceStateChanged(string uid, ManagedDeviceState aOldState, ManagedDeviceState aNewState) { }
        protected virtual void OnDeviceStreamLayoutChanged(string uid, uint streamId, ManagedStreamLayoutPosition aPosition, ManagedStreamLayoutRect aRect, int aNumOfProjectings) { }
        protected virtual void OnDeviceUIDChanged(string olduid, string newuid) { }
        protected virtual void OnDeviceNameChanged(string uid, string oldname, string newname) { }
        protected virtual void OnDeviceRepeated(string uid, string devuid) { }
        protected virtual void OnWillConnectTo(uint cid, string ip, ushort port) { }
        protected virtual void OnConnectionFailed(string uid, int aErrorCode) { }
        protected virtual void OnConnected(uint aUserClientId, string uid) { }
        protected virtual void OnWillDisconnect(uint aUserClientId, string uid) { }
        protected virtual void OnDisconnected(uint aUserClientId, string uid) { }
        protected virtual void OnSetCapabilities(string uid, ManagedServerCapabilities s, string aServerCapabilitiesOpt) { }
        protected virtual void OnSetPinCodeConfig(uint aUserClientId, ManagedPinCodeConfig aPinCodeConfig, string uid, uint aTimeout) { }
        protected virtual void OnLoggedIn(uint aUserClientId) { }
        protected virtual void OnLoggedOut(uint aUserClientId) { }
        protected virtual void OnLoginFailed(uint aUserClientId, int aErrorCode) { }
        protected virtual void OnRemoteViewEnabled(uint aUserClientId, bool bEnable) { }
        protected virtual void OnLocked(uint aUserClientId) { }
        protected virtual void OnUnlocked(uint aUserClientId) { }
        protected virtual void OnKickOut(uint aUserClientId, int aReason) { }
        protected virtual void OnUpdateDeviceList(string connectedListJsonString, string standbyListJsonString) { }
        protected virtual void OnSaveBookmarkList(string bookmarkedListJsonString) { }
        protected virtual void OnBookmark(string aUid) { }
        protected virtual void OnUnbookmark(string aUid) { }
        protected virtual void OnStreamOpened(uint aUserClientId, uint aStreamId, ManagedStreamDirection aDir) { }
        protected virtual void OnStreamStarted(uint aUserClientId, uint aStreamId) { }
        protected virtual void OnStreamStopped(uint aUserClientId, uint aStreamId) { }
        protected virtual void OnStreamPaused(uint aUserClientId, uint aStreamId) { }
        protected virtual void OnStreamResumed(uint aUserClientId, uint aStreamId) { }
        protected virtual void OnStreamMuted(uint aUserClientId, uint aStreamId) { }
        protected virtual void OnStreamUnmuted(uint aUserClientId, uint aStreamId) { }
        protected virtual void OnStreamLayoutChanged(uint aUserClientId, uint aStreamId, ManagedStreamLayoutPosition aPosition, ManagedStreamLayoutRect aRect, uint aNumOfProjectings) { }
        protected virtual void OnUpdateServerInformations(uint aUserClientId, string hostname, string mac, string model, string vendor) { }
        protected virtual void OnStreamClosed(uint aUserClientId, uint aStreamId) { }
        protected virtual void OnReceivedRemoteViewBuffer(uint aUserClientId, uint aStreamId, byte[] pDst) { }
        protected virtual void OnClientError(uint aUserClientId, int aErrorCode) { }
        protected virtual void OnSourceError(uint aUserClientId, uint aStreamId, int aErrorCode) { }
        protected virtual void OnSourcePlayError(uint aUserClientId, uint aStreamId, int aErrorCode) { }
        protected virtual void OnSourceStopError(uint aUserClientId, uint aStreamId, int aErrorCode) { }
        protected virtual void OnStartStreamFailed(uint aUserClientId, uint aStreamId, int aErrorCode) { }
        protected virtual void onModeratorEnabled(uint aUserClientId, bool aEnabled) { }
        protected virtual void onVCStatusChange(uint aUserClientId, uint Status) { }
        #endregion

        #region Receivers
        private void Post(Action callback)
        {
            if (!callbacks.IsAddingCompleted)
            {
                callbacks.Add(callback);
            }
        }

        private Receiver Find(string uid, string ip = null)
        {
            lock (gate)
            {
                return receivers.FirstOrDefault(r => r.UID == uid) ?? receivers.FirstOrDefault(r => ip != null && r.IP == ip);
            }
        }

        private Receiver FindByCid(uint cid)
        {
            lock (gate)
            {
                return receivers.FirstOrDefault(r => r.Cid != 0 && r.Cid == cid);
            }
        }

        /// <summary>Sets a receiver's state and queues the state change and the new lists.</summary>
        private void ChangeState(Receiver receiver, ManagedDeviceState state)
        {
            ManagedDeviceState old = (ManagedDeviceState)receiver.STATE;
            receiver.STATE = (byte)state;
            Post(() => OnDeviceStateChanged(receiver.UID, old, state));
            PostDeviceList();
        }

        private void PostDeviceList()
        {
            string connected, standby;
            lock (gate)
            {
                connected = JsonConvert.SerializeObject(new { ConnectedList = receivers.Where(r => r.STATE >= (byte)ManagedDeviceState.eCONNECTED) });
                standby = JsonConvert.SerializeObject(new { StandbyList = receivers.Where(r => r.STATE < (byte)ManagedDeviceState.eCONNECTED) });
            }
            Post(() => OnUpdateDeviceList(connected, standby));
        }

        private static string MacFromAddress(string ip)
        {
            byte[] bytes = IPAddress.TryParse(ip, out IPAddress address)
                ? address.GetAddressBytes()
                : BitConverter.GetBytes(ip.GetHashCode());
            return "02:00:" + string.Join(":", bytes.Skip(bytes.Length - 4).Select(b => b.ToString("X2")));
        }

        public void ManagedInitDeviceManager(string version, bool controlPanelVisible, bool multicastOnly, bool broadcastOnly, bool dump)
        {
            ManagedLog(7, $"InitDeviceManager {version}");
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "receivers.txt");
            if (!File.Exists(file))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                network[fields[0]] = new[] { fields.Length > 1 ? fields[1] : fields[0], fields.Length > 2 ? fields[2] : null };
                Add(fields[0], false);
            }
        }

        public int ManagedAddManualDevice(string ip)
        {
            Add(ip, true);
            return 0;
        }

        /// <summary>
        /// Adds the receiver at the address, with its name and login code where the network lists
        /// it, and reports it; one already there is returned as it is.
        /// </summary>
        private Receiver Add(string ip, bool manual)
        {
            Receiver receiver;
            lock (gate)
            {
                receiver = receivers.FirstOrDefault(r => r.IP == ip);
                if (receiver != null)
                {
                    return receiver;
                }
                network.TryGetValue(ip, out string[] listed);
                receiver = new Receiver { Name = listed?[0] ?? ip, IP = ip, UID = ip, MAC = MacFromAddress(ip), MANUAL = manual, LoginCode = listed?[1] };
                receivers.Add(receiver);
            }
            Post(() => OnDeviceAdded(receiver.IP, receiver.MAC, receiver.UID, receiver.Name));
            PostDeviceList();
            return receiver;
        }

        public int ManagedRemoveDevice(string name, string ip, string mac, string uid)
        {
            Receiver receiver = Find(uid, ip);
            if (receiver == null)
            {
                return -1;
            }
            lock (gate)
            {
                receivers.Remove(receiver);
            }
            Post(() => OnDeviceRemoved(receiver.IP, receiver.MAC, receiver.UID, receiver.Name));
            PostDeviceList();
            return 0;
        }

        public int ManagedBookmark(string uid) => SetBookmark(uid, true);

        public int ManagedUnBookmark(string uid) => SetBookmark(uid, false);

        private int SetBookmark(string uid, bool bookmarked)
        {
            Receiver receiver = Find(uid);
            if (receiver == null)
            {
                return -1;
            }
            receiver.BOOKMARKED = bookmarked;
            Post(() => OnDeviceBookmarkChanged(uid, bookmarked));
            PostDeviceList();
            return 0;
        }
        #endregion

        #region Connection
        public int ManagedConnect(string ip, ushort port, string user, string uid, string option = null)
        {
            Receiver receiver = Find(uid, ip) ?? (network.ContainsKey(ip) ? Add(ip, false) : null);
            if (receiver == null)
            {
                Post(() => OnConnectionFailed(uid, -1));
                return 0;
            }
            if (receiver.Cid != 0)
            {
                return -1;
            }
            receiver.Cid = ++lastCid;
            receiver.PORT = port;
            uint cid = receiver.Cid;
            Post(() => OnWillConnectTo(cid, receiver.IP, port));
            ChangeState(receiver, ManagedDeviceState.eCONNECTED_FROM_MASTER);
            Post(() => OnConnected(cid, receiver.UID));
            AskForLogin(receiver);
            return 0;
        }

        /// <summary>Asks for the login code where the receiver has one, else for a plain log-in.</summary>
        private void AskForLogin(Receiver receiver)
        {
            uint cid = receiver.Cid;
            ManagedPinCodeConfig config = new ManagedPinCodeConfig
            {
                pinCodeType = receiver.LoginCode == null ? ManagedPinCodeType.BEAMOP_PINCODE_TYPE_STREAMING : ManagedPinCodeType.BEAMOP_PINCODE_TYPE_LOGIN
            };
            Post(() => OnSetPinCodeConfig(cid, config, receiver.UID, 60));
        }

        public int ManagedLogIn(string uid, string host, string code, ushort len)
        {
            Receiver receiver = Find(uid);
            if (receiver == null || receiver.Cid == 0)
            {
                return -1;
            }
            uint cid = receiver.Cid;
            if (receiver.LoginCode != null && code != receiver.LoginCode)
            {
                // -998: the program's code for a wrong login code; the receiver then asks again.
                Post(() => OnLoginFailed(cid, -998));
                AskForLogin(receiver);
                return 0;
            }
            Post(() => OnLoggedIn(cid));
            receiver.REMOTE_VIEW_ENABLED = true;
            Post(() => OnRemoteViewEnabled(cid, true));
            ChangeState(receiver, ManagedDeviceState.eCONNECTED);
            return 0;
        }

        public int ManagedDisconnect(string uid, uint cid) => Disconnect(Find(uid) ?? FindByCid(cid));

        public int ManagedDisconnect(ulong cid) => Disconnect(FindByCid((uint)cid));

        private int Disconnect(Receiver receiver)
        {
            if (receiver == null || receiver.Cid == 0)
            {
                return -1;
            }
            uint cid = receiver.Cid;
            Post(() => OnWillDisconnect(cid, receiver.UID));
            foreach (uint sid in receiver.Streams.Keys.ToList())
            {
                ManagedCloseStream(new ManagedContentID { cid = cid, sid = sid });
            }
            receiver.Cid = 0;
            receiver.MUTED = false;
            Post(() => OnDisconnected(cid, receiver.UID));
            ChangeState(receiver, ManagedDeviceState.eSEARCHING_FOR_VISIBLE_DEVICES);
            return 0;
        }

        public void ManagedReleaseClientResource(ulong cid) { }

        public void ManagedCloseVCDevice() { }
        #endregion

        #region Streams
        public int ManagedCreateStream(uint cid, string name, ManagedStreamDirection dir, IntPtr hwnd, int width = 1920, int height = 1080)
        {
            Receiver receiver = FindByCid(cid);
            if (receiver == null)
            {
                return -1;
            }
            uint sid = ++lastSid;
            receiver.Streams[sid] = dir;
            Post(() => OnStreamOpened(cid, sid, dir));
            return 0;
        }

        /// <summary>Finds the receiver that holds the stream, or null.</summary>
        private Receiver Stream(ManagedContentID id)
        {
            Receiver receiver = FindByCid(id.cid);
            return receiver != null && receiver.Streams.ContainsKey(id.sid) ? receiver : null;
        }

        private bool IsSending(Receiver receiver, ManagedContentID id) =>
            receiver.Streams[id.sid] == ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND;

        /// <summary>The receiver's screen as RemoteViewWindow draws it: 1920 x 1080, Rgb24.</summary>
        private const int RemoteViewWidth = 1920, RemoteViewHeight = 1080, RemoteViewBytesPerPixel = 3;
        /// <summary>Started receiving streams by stream id, each with the signal that stops its frames.</summary>
        private readonly Dictionary<uint, CancellationTokenSource> remoteViews = new Dictionary<uint, CancellationTokenSource>();

        /// <summary>
        /// Sends the receiving stream a generated frame about five times a second from its own
        /// thread, through the callback queue, until StopRemoteView; a frame is skipped while the
        /// previous one is still queued.
        /// </summary>
        private void StartRemoteView(ManagedContentID id)
        {
            CancellationTokenSource stop = new CancellationTokenSource();
            lock (remoteViews)
            {
                if (remoteViews.ContainsKey(id.sid))
                {
                    return;
                }
                remoteViews[id.sid] = stop;
            }
            int queued = 0;
            Thread sender = new Thread(() =>
            {
                for (int frame = 0; !stop.Token.WaitHandle.WaitOne(frame == 0 ? 0 : 200) && !callbacks.IsAddingCompleted; frame++)
                {
                    byte[] pixels = RemoteViewFrame(frame);
                    lock (remoteViews)
                    {
                        if (!stop.IsCancellationRequested && Interlocked.Exchange(ref queued, 1) == 0)
                        {
                            Post(() => { queued = 0; OnReceivedRemoteViewBuffer(id.cid, id.sid, pixels); });
                        }
                    }
                }
            });
            sender.IsBackground = true;
            sender.Start();
        }

        /// <summary>Ends the stream's frames; none is queued after this returns.</summary>
        private void StopRemoteView(uint sid)
        {
            lock (remoteViews)
            {
                if (remoteViews.TryGetValue(sid, out CancellationTokenSource stop))
                {
                    stop.Cancel();
                    remoteViews.Remove(sid);
                }
            }
        }

        /// <summary>A plain picture: a grey-blue gradient with a light bar that moves on each frame.</summary>
        private static byte[] RemoteViewFrame(int frame)
        {
            byte[] pixels = new byte[RemoteViewWidth * RemoteViewHeight * RemoteViewBytesPerPixel];
            int bar = frame * 32 % RemoteViewWidth;
            for (int y = 0; y < RemoteViewHeight; y++)
            {
                byte shade = (byte)(40 + y * 80 / RemoteViewHeight);
                for (int x = 0; x < RemoteViewWidth; x++)
                {
                    int i = (y * RemoteViewWidth + x) * RemoteViewBytesPerPixel;
                    bool lit = x >= bar && x < bar + 96;
                    pixels[i] = pixels[i + 1] = lit ? (byte)220 : shade;
                    pixels[i + 2] = lit ? (byte)230 : (byte)(shade + 60);
                }
            }
            return pixels;
        }

        public int ManagedStartStream(byte layout, ManagedContentID id)
        {
            Receiver receiver = Stream(id);
            if (receiver == null)
            {
                return -1;
            }
            Post(() => OnStreamStarted(id.cid, id.sid));
            if (IsSending(receiver, id))
            {
                receiver.STREAM_ID = id.sid;
                // The receiver shows this PC's stream beside one other presenter's, so that the
                // card offers full screen and split screen (it does only for more than one).
                receiver.NUM_OF_PROJECTINGS = 2;
                ChangeState(receiver, ManagedDeviceState.eSENDER);
                SetLayout(receiver, id, layout == (byte)ManagedStreamLayout.BEAMOP_LAYOUT_TALL
                    ? ManagedStreamLayoutPosition.BEAMOP_POSITION_TALL : ManagedStreamLayoutPosition.BEAMOP_POSITION_WIDE);
            }
            else
            {
                StartRemoteView(id);
            }
            return 0;
        }

        private void SetLayout(Receiver receiver, ManagedContentID id, ManagedStreamLayoutPosition position)
        {
            ManagedStreamLayoutRect rect = new ManagedStreamLayoutRect { width = 1920, height = 1080 };
            receiver.STREAM_LAYOUT_POSITION = (int)position;
            receiver.STREAM_LAYOUT_RECT_WIDTH = rect.width;
            receiver.STREAM_LAYOUT_RECT_HEIGHT = rect.height;
            uint count = (uint)receiver.NUM_OF_PROJECTINGS;
            Post(() => OnStreamLayoutChanged(id.cid, id.sid, position, rect, count));
            Post(() => OnDeviceStreamLayoutChanged(receiver.UID, id.sid, position, rect, (int)count));
            PostDeviceList();
        }

        public int ManagedStopStream(ManagedContentID id)
        {
            Receiver receiver = Stream(id);
            if (receiver == null)
            {
                return -1;
            }
            StopRemoteView(id.sid);
            Post(() => OnStreamStopped(id.cid, id.sid));
            if (IsSending(receiver, id) && receiver.STATE >= (byte)ManagedDeviceState.eSENDER)
            {
                receiver.NUM_OF_PROJECTINGS = 0;
                ChangeState(receiver, ManagedDeviceState.eCONNECTED);
            }
            return 0;
        }

        public int ManagedPauseStream(ManagedContentID id)
        {
            Receiver receiver = Stream(id);
            if (receiver == null)
            {
                return -1;
            }
            Post(() => OnStreamPaused(id.cid, id.sid));
            ChangeState(receiver, ManagedDeviceState.ePAUSED);
            return 0;
        }

        public int ManagedResumeStream(ManagedContentID id) => ManagedResumeStream(id, (byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE);

        public int ManagedResumeStream(ManagedContentID id, byte layout)
        {
            Receiver receiver = Stream(id);
            if (receiver == null)
            {
                return -1;
            }
            Post(() => OnStreamResumed(id.cid, id.sid));
            ChangeState(receiver, ManagedDeviceState.eSENDER);
            return 0;
        }

        public int ManagedMuteStream(ManagedContentID id) => SetMute(id, true);

        public int ManagedUnmuteStream(ManagedContentID id) => SetMute(id, false);

        private int SetMute(ManagedContentID id, bool muted)
        {
            Receiver receiver = Stream(id);
            if (receiver == null)
            {
                return -1;
            }
            receiver.MUTED = muted;
            if (muted)
            {
                Post(() => OnStreamMuted(id.cid, id.sid));
                Post(() => OnDeviceMuted(receiver.UID, id.sid));
            }
            else
            {
                Post(() => OnStreamUnmuted(id.cid, id.sid));
                Post(() => OnDeviceUnmuted(receiver.UID, id.sid));
            }
            PostDeviceList();
            return 0;
        }

        public int ManagedSetStreamFullScreen(uint cid, uint sid) => SetLayout(cid, sid, ManagedStreamLayoutPosition.BEAMOP_POSITION_FULL);

        public int ManagedSetStreamAutoLayout(uint cid, uint sid) => SetLayout(cid, sid, ManagedStreamLayoutPosition.BEAMOP_POSITION_WIDE);

        private int SetLayout(uint cid, uint sid, ManagedStreamLayoutPosition position)
        {
            ManagedContentID id = new ManagedContentID { cid = cid, sid = sid };
            Receiver receiver = Stream(id);
            if (receiver == null)
            {
                return -1;
            }
            SetLayout(receiver, id, position);
            return 0;
        }

        public int ManagedCloseStream(ManagedContentID id)
        {
            Receiver receiver = Stream(id);
            if (receiver == null)
            {
                return -1;
            }
            if (receiver.STREAM_ID == id.sid)
            {
                ManagedStopStream(id);
                receiver.STREAM_ID = 0;
            }
            StopRemoteView(id.sid);
            receiver.Streams.Remove(id.sid);
            Post(() => OnStreamClosed(id.cid, id.sid));
            return 0;
        }

        public int ManagedReleaseStream(ManagedContentID id) => 0;

        public int ManagedForwardMessage(ManagedContentID id, string json) => Stream(id) == null ? -1 : 0;
        #endregion

        #region Source engine (the capture of this PC)
        public int ManagedOpenSource()
        {
            sourceOpen = true;
            return 0;
        }

        public int ManagedCloseSource()
        {
            sourceOpen = false;
            return 0;
        }

        public bool ManagedGetSourceEngineStatus() => sourceOpen;

        public int ManagedStopSource(uint sid) => 0;

        public int ManagedPlaySource(uint sid) => 0;

        public int ManagedPauseSource(uint sid) => 0;

        public int ManagedResumeSource(uint sid) => 0;

        public int ManagedChangeTargetWindow(IntPtr hwnd, uint sid) => 0;

        public int ManagedRequestSourceEngineMetaData(IntPtr hwnd) => 0;

        public void ManagedSetMaxNumOfSource(int count) { }

        public void ManagedSetVideoQuality(int quality) { }

        public void ManagedSetAdapterInfo(uint low, int high, uint vendorId, uint deviceId) { }

        public void ManagedSetSystemId(ulong id) { }

        public void ManagedSetNetworkAvailable(bool available) { }

        public bool ManagedVirtualSpeakerAvailable() => false;

        public bool ManagedUseVirtualSpeaker() => false;

        public void ManagedMutePCVolume() { }

        /// <summary>The stand-in holds no vendor key, so no signature is ever valid.</summary>
        public bool ManagedVerifySignature(IntPtr data, int length, IntPtr signature, int signatureLength) => false;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hwnd);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);

        /// <summary>The visible top-level windows of this PC; none where there is no Win32.</summary>
        private static List<IntPtr> VisibleWindows()
        {
            List<IntPtr> windows = new List<IntPtr>();
            try
            {
                EnumWindows((hwnd, lParam) =>
                {
                    if (IsWindowVisible(hwnd))
                    {
                        windows.Add(hwnd);
                    }
                    return true;
                }, IntPtr.Zero);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
            }
            return windows;
        }

        public int ManagedGetWindowListLength() => VisibleWindows().Count;

        public int ManagedGetWindowList(IntPtr[] list)
        {
            List<IntPtr> windows = VisibleWindows();
            int count = Math.Min(list.Length, windows.Count);
            windows.CopyTo(0, list, 0, count);
            return count;
        }

        public bool ManagedGetCaptureWindowProperty(IntPtr hwnd, WindowCaptureProperty size, WindowCaptureProperty position)
        {
            try
            {
                if (!GetWindowRect(hwnd, out RECT rect) || rect.Right <= rect.Left || rect.Bottom <= rect.Top)
                {
                    return false;
                }
                size.hwnd = position.hwnd = hwnd;
                size.widthInPixels = rect.Right - rect.Left;
                size.heightInPixels = rect.Bottom - rect.Top;
                position.widthInPixels = rect.Left;
                position.heightInPixels = rect.Top;
                return true;
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                return false;
            }
        }
        #endregion

        #region Log
        public void ManagedSetLogPath(string path)
        {
            logPath = path;
        }

        public void ManagedLog(int level, string message)
        {
            if (string.IsNullOrEmpty(logPath))
            {
                return;
            }
            try
            {
                lock (gate)
                {
                    Directory.CreateDirectory(logPath);
                    File.AppendAllText(Path.Combine(logPath, "BeamOp.log"),
                        $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
                }
            }
            catch (IOException)
            {
            }
        }

        public void ManagedLogOp(int operation)
        {
            ManagedLog(7, $"Operation {operation}");
        }
        #endregion
    }
}
