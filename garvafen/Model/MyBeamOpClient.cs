/*
 * Wraps the BeamOp client in one shared instance that turns the wrapper's callbacks into
 * BeamOpProperty messages and publishes them through a single PropertyChanged channel. Most
 * overrides build a message tagged with their own method name, copy in the arguments they forward,
 * and assign it to NotifyBeamOpPropertyChange. That setter raises PropertyChanged while holding
 * _lock, so subscribers filter on that property and then switch on the message's PropertyName. A
 * few callbacks first update static state: the device lists parsed from JSON, the IP-to-UID map
 * and the repeated-device records. Separately, the Bookmark property reads and writes a JSON
 * bookmark file at BookmarkListFileFullName, which has to be set before either accessor is used,
 * and a set of Notify properties expose individual signals for binding.
 */
using BeamOp;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace garvafen.Model
{
    using System.Runtime.InteropServices;
    using System.Windows;

    /// <summary>
    /// Sealed and built only through the private constructor, so the single Instance is the object
    /// that receives the base wrapper's events through the protected overrides below. Most of those
    /// overrides serialize their work on _lock.
    /// </summary>
    public sealed class MyBeamOpClient : BeamOp.BeamOpClientWrapper, IDisposable
    {

        #region Singleton
        /// <summary>
        /// Built by the static initializer, which the runtime runs once for the type, so every
        /// caller and every PropertyChanged subscriber share this one object. The private
        /// constructor below keeps other code from creating a second one.
        /// </summary>
        public static MyBeamOpClient Instance { get; } = new MyBeamOpClient();
        private MyBeamOpClient() { }

        public static ReaderWriterLock LOCKER { get; } = new ReaderWriterLock();

        /// <summary>
        /// Finalizer fallback for when Dispose() is never called. It passes false to the inherited
        /// Dispose(bool), the usual signal that the call comes from finalization rather than from
        /// an explicit Dispose().
        /// </summary>
        ~MyBeamOpClient()
        {
            Dispose(false);
        }
        #endregion

        #region PropertyChangedEvent
        /// <summary>
        /// Raised by SetProperty and RaiseHandler with the property's name. Subscribers run
        /// synchronously on the thread that set the property, and for NotifyBeamOpPropertyChange
        /// that happens while _lock is held.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region List of Devices
        /// <summary>
        /// Replaced as a whole by OnUpdateDeviceList each time a device list arrives, and null
        /// until the first update, so readers have to check for null. Connected on the next line
        /// follows the same rule.
        /// </summary>
        public static Standby Standby { get; private set; } = null;
        public static Connected Connected { get; private set; } = null;
        /// <summary>
        /// Created lazily by the first OnDeviceRepeated call and null before it. It maps a device
        /// UID to the devuid reported with it, and a later report for the same UID overwrites the
        /// earlier value.
        /// </summary>
        public static Dictionary<string, string> RepeatedDevice { get; private set; } = null;
        /// <summary>
        /// Guards the callback bodies, the static device records they touch and the
        /// NotifyBeamOpPropertyChange setter. It is a Monitor lock, so a callback that already
        /// holds it can enter it again through the setter on the same thread without blocking.
        /// </summary>
        private static readonly object _lock = new object();
        #endregion

        #region UID IP map
        /// <summary>
        /// Public, static and writable, keyed by IP address with a UID as the value.
        /// OnDeviceUIDChanged rewrites its values when a device's UID changes, and it checks the
        /// field for null because outside code can replace it.
        /// </summary>
        public static Dictionary<string, string> IPandUIDMap = new Dictionary<string, string>();
        #endregion

        #region BookmarkList file
        /// <summary>
        /// Shared cache behind the Bookmark property. The getter overwrites it after each
        /// successful read and falls back to it when a read fails; the setter stores the new list
        /// here before touching the file.
        /// </summary>
        private static Bookmark _bookmark;

        /// <summary>
        /// Path of the JSON bookmark file, which must be set before Bookmark is read or written.
        /// When it is null, File.ReadAllText and File.WriteAllText throw ArgumentNullException,
        /// which the accessors catch and log, while File.Exists simply returns false.
        /// </summary>
        public string BookmarkListFileFullName { get; set; }
        /// <summary>
        /// Get(Deserialize from file) or Set(Serialize to file) Bookmark list.
        /// </summary>
        public Bookmark Bookmark
        {
            // Reads the file again on every access instead of returning the cache, so edits made
            // to the file between reads are picked up, at the cost of disk I/O on each get.
            get
            {
                try
                {
                    _bookmark = JsonConvert.DeserializeObject<Bookmark>(
                        File.ReadAllText(this.BookmarkListFileFullName)
                        );
                }
                catch (Exception e)
                {
                    // Any failure, such as a missing file, a bad path or invalid JSON, is only
                    // written to the console, and _bookmark keeps the value from the last
                    // successful read or set. For example, after a set whose write failed, the
                    // next get finds no file and returns the list that was set.
                    System.Console.WriteLine("Exception {0}", e.Message);
                }
                // Guarantees a non-null result. When no read has ever succeeded, or the file holds
                // the JSON literal null, the caller gets an empty Bookmark, which is also cached.
                _bookmark = _bookmark ?? new Bookmark();
                return _bookmark;
            }
            set
            {
                // The cache is updated before any file work, so gets whose reads fail afterwards
                // still return this value.
                _bookmark = value;
                // The old file is removed before the new one is written. If serialization or
                // writing then throws, no bookmark file is left on disk and only the cache holds
                // the list.
                if (File.Exists(this.BookmarkListFileFullName))
                    File.Delete(this.BookmarkListFileFullName);

                try
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings();
                    // Keeps these runtime-only fields out of the file by JSON property name,
                    // matched exactly and case-sensitively. The resolver applies to every object
                    // in the serialized graph, so a nested type with a property of one of these
                    // names is dropped as well. A name added here disappears from saved files, but
                    // it is still read back from an older file that contains it, because the
                    // getter deserializes without this resolver.
                    settings.ContractResolver = new IgnorePropertiesResolver(new[] {
                                                                                        "UID",
                                                                                        "PORT",
                                                                                        "MANUAL",
                                                                                        "BOOKMARKED",
                                                                                        "MUTED",
                                                                                        "LOCKED",
                                                                                        "REMOTE_VIEW_ENABLED",
                                                                                        "STATE",
                                                                                        "STREAM_ID",
                                                                                        "STREAM_LAYOUT_POSITION",
                                                                                        "STREAM_LAYOUT_RECT_X",
                                                                                        "STREAM_LAYOUT_RECT_Y",
                                                                                        "STREAM_LAYOUT_RECT_WIDTH",
                                                                                        "STREAM_LAYOUT_RECT_HEIGHT",
                                                                                        "NUM_OF_PROJECTINGS",
                                                                                        "MODEL"
                                                                                    }
                                                                          );
                    // Writes the whole list in one call, creating the file again after the delete
                    // above. Errors are caught and logged the same way as in the getter.
                    File.WriteAllText(
                        this.BookmarkListFileFullName,
                        JsonConvert.SerializeObject(_bookmark, settings)
                        );
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Exception {0}", e.Message);
                }
            }
        }
        #endregion

        #region ViewModel BindingProperty
        /// <summary>
        /// Asks the engine through ManagedGetSourceEngineStatus on every read, with no caching.
        /// Nothing in this class raises PropertyChanged for it, so a bound view sees a new value
        /// only when it reads the property again.
        /// </summary>
        public bool IsSourceEngineStart => ManagedGetSourceEngineStatus();

        private BeamOpProperty notifyBeamOpPropertyChange;
        /// <summary>
        /// The single channel through which most callbacks publish their BeamOpProperty message.
        /// Listeners filter PropertyChanged on this property's name and then read the message's
        /// PropertyName to learn which callback fired.
        /// </summary>
        public BeamOpProperty NotifyBeamOpPropertyChange
        {
            get
            {
                return notifyBeamOpPropertyChange;
            }
            set
            {
                // The lock makes each assign-and-raise step atomic with respect to other
                // callbacks, so a listener that reads the getter inside its handler sees the
                // message that triggered it, unless that same thread sets another one. Because
                // handlers run inside the lock, a handler that waits for another thread which also
                // needs _lock would block both.
                lock (_lock)
                {
                    // RaiseHandler skips the equality check, so every message is announced even
                    // when a callback sends an object equal to the previous one.
                    this.RaiseHandler(ref notifyBeamOpPropertyChange, value, nameof(NotifyBeamOpPropertyChange));
                }
            }
        }

        private ulong notifyRequestDisconnect;
        public ulong NotifyRequestDisconnect
        {
            get { return notifyRequestDisconnect; }
            // Like most Notify properties below, this one passes bForce, so PropertyChanged fires
            // on every assignment, including one that repeats the current value. Each set
            // therefore acts as an event signal rather than only as a change of state.
            set { SetProperty(ref notifyRequestDisconnect, value, nameof(NotifyRequestDisconnect), bForce: true); }
        }

        /// <summary>
        /// ManagedContentID is a value type holding a client id in cid and a stream id in sid, as
        /// the stream callbacks fill it field by field. The request properties below carry it for
        /// their start, stop, pause, resume, mute and unmute signals.
        /// </summary>
        private ManagedContentID notifyRequestStart;
        public ManagedContentID NotifyRequestStart
        {
            get { return notifyRequestStart; }
            set { SetProperty(ref notifyRequestStart, value, nameof(NotifyRequestStart), bForce: true); }
        }

        private ManagedContentID notifyRequestStop;
        public ManagedContentID NotifyRequestStop
        {
            get { return notifyRequestStop; }
            set { SetProperty(ref notifyRequestStop, value, nameof(NotifyRequestStop), bForce: true); }
        }

        private ManagedContentID notifyRequestPause;
        public ManagedContentID NotifyRequestPause
        {
            get { return notifyRequestPause; }
            set { SetProperty(ref notifyRequestPause, value, nameof(NotifyRequestPause), bForce: true); }
        }

        private ManagedContentID notifyRequestResume;
        public ManagedContentID NotifyRequestResume
        {
            get { return notifyRequestResume; }
            set { SetProperty(ref notifyRequestResume, value, nameof(NotifyRequestResume), bForce: true); }
        }

        private ManagedContentID notifyRequestMute;
        public ManagedContentID NotifyRequestMute
        {
            get { return notifyRequestMute; }
            set { SetProperty(ref notifyRequestMute, value, nameof(NotifyRequestMute), bForce: true); }
        }

        private ManagedContentID notifyRequestUnmute;
        public ManagedContentID NotifyRequestUnmute
        {
            get { return notifyRequestUnmute; }
            set { SetProperty(ref notifyRequestUnmute, value, nameof(NotifyRequestUnmute), bForce: true); }
        }

        private ulong notifyOnClientID;
        public ulong NotifyOnClientID
        {
            get { return notifyOnClientID; }
            set { SetProperty(ref notifyOnClientID, value, nameof(NotifyOnClientID), bForce: true); }
        }

        private ManagedContentID notifyOnStreamID;
        public ManagedContentID NotifyOnStreamID
        {
            get { return notifyOnStreamID; }
            set { SetProperty(ref notifyOnStreamID, value, nameof(NotifyOnStreamID), bForce: true); }
        }

        private string notifyOnMacAddr;
        public string NotifyOnMacAddr
        {
            get { return notifyOnMacAddr; }
            set { SetProperty(ref notifyOnMacAddr, value, nameof(NotifyOnMacAddr), bForce: true); }
        }

        private bool notifyLoginCode;
        public bool NotifyLoginCode
        {
            get { return notifyLoginCode; }
            set { SetProperty(ref notifyLoginCode, value, nameof(NotifyLoginCode), bForce: true); }
        }

        private bool notifyConnected;
        public bool NotifyConnected
        {
            get { return notifyConnected; }
            // Unlike the forced signals, NotifyConnected, NotifyCreated and NotifyRVCreated raise
            // PropertyChanged only when the value actually changes, so setting true twice in a row
            // notifies once.
            set { SetProperty(ref notifyConnected, value, nameof(NotifyConnected)); }
        }

        /// <summary>
        /// Starts false explicitly; the other bool backing fields get the same default implicitly.
        /// </summary>
        private bool notifyCreated = false;
        public bool NotifyCreated
        {
            get { return notifyCreated; }
            set { SetProperty(ref notifyCreated, value, nameof(NotifyCreated)); }
        }

        private bool notifyRVCreated;
        public bool NotifyRVCreated
        {
            get { return notifyRVCreated; }
            set { SetProperty(ref notifyRVCreated, value, nameof(NotifyRVCreated)); }
        }

        private bool notifyStarted;
        public bool NotifyStarted
        {
            get { return notifyStarted; }
            set { SetProperty(ref notifyStarted, value, nameof(NotifyStarted), bForce: true); }
        }

        private bool notifyRVStarted;
        public bool NotifyRVStarted
        {
            get { return notifyRVStarted; }
            set { SetProperty(ref notifyRVStarted, value, nameof(NotifyRVStarted), bForce: true); }
        }

        private ManagedResults notifyConnectFailed;
        public ManagedResults NotifyConnectFailed
        {
            get { return notifyConnectFailed; }
            set { SetProperty(ref notifyConnectFailed, value, nameof(NotifyConnectFailed), bForce: true); }
        }

        private ManagedResults notifyCreateFailed;
        public ManagedResults NotifyCreateFailed
        {
            get { return notifyCreateFailed; }
            set { SetProperty(ref notifyCreateFailed, value, nameof(NotifyCreateFailed), bForce: true); }
        }

        private bool notifyMuted;
        public bool NotifyMuted
        {
            get { return notifyMuted; }
            set { SetProperty(ref notifyMuted, value, nameof(NotifyMuted), bForce: true); }
        }

        private bool notifyPaused;
        public bool NotifyPaused
        {
            get { return notifyPaused; }
            set { SetProperty(ref notifyPaused, value, nameof(NotifyPaused), bForce: true); }
        }

        private bool notifyLocked;
        public bool NotifyLocked
        {
            get { return notifyLocked; }
            set { SetProperty(ref notifyLocked, value, nameof(NotifyLocked), bForce: true); }
        }

        private ManagedPresentationPositon notifyPresentPos;
        public ManagedPresentationPositon NotifyPresentPos
        {
            get { return notifyPresentPos; }
            set { SetProperty(ref notifyPresentPos, value, nameof(NotifyPresentPos), bForce: true); }
        }

        private bool notifyEnableRemoteView;
        public bool NotifyEnableRemoteView
        {
            get { return notifyEnableRemoteView; }
            set { SetProperty(ref notifyEnableRemoteView, value, nameof(NotifyEnableRemoteView), bForce: true); }
        }

        /// <summary>
        /// Arrays compare by reference, so a newly allocated buffer would raise the event even
        /// without bForce. With bForce, assigning the same array object again also raises it.
        /// </summary>
        private byte[] notifyRViewBuffer;
        public byte[] NotifyRViewBuffer
        {
            get { return notifyRViewBuffer; }
            set { SetProperty(ref notifyRViewBuffer, value, nameof(NotifyRViewBuffer), bForce: true); }
        }

        private Tuple<int, int> notifyRViewWidthHeight;
        public Tuple<int, int> NotifyRViewWidthHeight
        {
            get
            {
                return notifyRViewWidthHeight;
            }
            // Requires a non-null value, because value.Item1 is read unconditionally. The field is
            // seeded with 1920 by 1080 on the first set, so a first assignment of 1920 by 1080
            // raises nothing, while 1280 by 720 differs in both items and is stored and announced.
            set
            {
                if(notifyRViewWidthHeight == null)
                {
                    // Because of this seeding, the getter returns null only until the first set.
                    notifyRViewWidthHeight = new Tuple<int, int>(1920, 1080);
                }
                // Comparing the items rather than the tuple references keeps a new Tuple with the
                // same width and height from raising a redundant notification. Only a real size
                // change reaches SetProperty, where bForce then makes the raise unconditional.
                if (notifyRViewWidthHeight.Item1 != value.Item1 || notifyRViewWidthHeight.Item2 != value.Item2)
                {
                    SetProperty(ref notifyRViewWidthHeight, value, nameof(NotifyRViewWidthHeight), bForce: true);
                }
            }
        }
        #endregion

        // Debug Function
        public void DebugOutput([CallerFilePath] string sourceFilePath = "",
                                [CallerMemberName] string memberName = "",
                                [CallerLineNumber] int lineNumber = 0)
        {
           Instance.ManagedLog(7, string.Format("============= {0}:{1} at {2}",
                      System.IO.Path.GetFileName(sourceFilePath), memberName, lineNumber));
        }
        /// <summary>
        /// Builds the same banner string as DebugOutput but returns it instead of logging it.
        /// Passing arguments explicitly replaces the call-site values the attributes would supply.
        /// </summary>
        public string DebugInformation([CallerFilePath] string sourceFilePath = "",
                                       [CallerMemberName] string memberName = "",
                                       [CallerLineNumber] int lineNumber = 0)
        {
            return string.Format("============= {0}:{1} at {2}",
                System.IO.Path.GetFileName(sourceFilePath), memberName, lineNumber);
        }

        /// <summary>
        /// Disposes through the inherited Dispose(bool) with true, then tells the GC to skip the
        /// finalizer so that Dispose(false) does not run later a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Shows the pattern the callbacks below share: take _lock, derive the message tag from the
        /// method's own name, fill in the forwarded arguments and publish. This one carries the
        /// fullest device record: IP, UID, device name and MAC, with PropertyValue true.
        /// </summary>
        protected override void OnDeviceAdded(string ip, string mac, string uid, string name)
        {
            lock (_lock)
            {
                // A new StackTrace is built for each event, and its frame 0 is the running method,
                // so PropertyName becomes "OnDeviceAdded" here. Renaming an override therefore
                // changes the string that listeners match on.
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    IpAddress = ip,
                    ClientUID = uid,
                    DeviceName = name,
                    MacAddress = mac
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Copies only the IP and UID into the message, with PropertyValue true; unlike
        /// OnDeviceAdded, the mac and name arguments are not carried.
        /// </summary>
        protected override void OnDeviceRemoved(string ip, string mac, string uid, string name)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    IpAddress = ip,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Same shape as OnDeviceRemoved: PropertyValue is true and only the IP and UID are sent,
        /// so the message names the device without its changed details.
        /// </summary>
        protected override void OnDeviceUpdated(string ip, string mac, string uid, string name)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    IpAddress = ip,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// PropertyValue carries the new bookmark flag itself, so one message name covers both
        /// bookmarking and unbookmarking.
        /// </summary>
        protected override void OnDeviceBookmarkChanged(string uid, bool aBookmarked)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = aBookmarked,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// OnDeviceMuted and OnDeviceUnmuted both send PropertyValue true with the same UID and
        /// stream id, so only PropertyName tells them apart.
        /// </summary>
        protected override void OnDeviceMuted(string uid, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientUID = uid,
                    StreamID = aStreamId
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnDeviceUnmuted(string uid, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientUID = uid,
                    StreamID = aStreamId
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Device-level lock and unlock send the same payload with PropertyValue true, so the
        /// method name is the only difference. The client-level OnLocked and OnUnlocked further
        /// down use true and false instead.
        /// </summary>
        protected override void OnDeviceLocked(string uid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnDeviceUnlocked(string uid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// PropertyValue mirrors aEnabled, so enabling and disabling remote view share one message
        /// name.
        /// </summary>
        protected override void OnDeviceRemoteViewChanged(string uid, bool aEnabled)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = aEnabled,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Sets no PropertyValue. The transition is described by oldState and newState together, so
        /// a listener can react to a specific move from one state to another and not just to the
        /// final state.
        /// </summary>
        protected override void OnDeviceStateChanged(string uid, ManagedDeviceState aOldState, ManagedDeviceState aNewState)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    oldState = aOldState,
                    newState = aNewState,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Forwards the UID with the stream id, position and rectangle as they arrive. The position
        /// stays a ManagedStreamLayoutPosition here, whereas the client-level OnStreamLayoutChanged
        /// converts it.
        /// </summary>
        protected override void OnDeviceStreamLayoutChanged(string uid, uint streamId, ManagedStreamLayoutPosition aPosition, ManagedStreamLayoutRect aRect, int aNumOfProjectings)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    StreamID = streamId,
                    layoutPos = aPosition,
                    layoutRect = aRect,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Publishes the rename first, then updates IPandUIDMap so that IPs mapped to the old UID
        /// follow the device to its new one.
        /// </summary>
        protected override void OnDeviceUIDChanged(string olduid, string newuid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    ClientUID = olduid,
                    ReplaceString = newuid
                };
                this.NotifyBeamOpPropertyChange = msg;

                if (MyBeamOpClient.IPandUIDMap != null)
                {
                    // An entry already pointing at newuid is removed first; only the first such
                    // entry goes. When nothing matches, FirstOrDefault yields a default pair whose
                    // Key is null, hence the check. Then every key still mapped to olduid is
                    // pointed at newuid. Example: {k1: A, k2: B} with olduid A and newuid B
                    // becomes {k1: B}.
                    var pair = MyBeamOpClient.IPandUIDMap.Where(i => i.Value == newuid).FirstOrDefault();
                    if (pair.Key != null)
                    {
                        MyBeamOpClient.IPandUIDMap.Remove(pair.Key);
                    }
                    // The keys are copied into a list first so that values can be reassigned
                    // inside the loop without enumerating the live dictionary.
                    List<string> keys = new List<string>(MyBeamOpClient.IPandUIDMap.Keys);
                    foreach (string key in keys)
                    {
                        if (MyBeamOpClient.IPandUIDMap[key] == olduid)
                        {
                            MyBeamOpClient.IPandUIDMap[key] = newuid;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// DeviceName carries the old name and ReplaceString the new one, so a listener can find
        /// the entry by either the UID or the old name before renaming it.
        /// </summary>
        protected override void OnDeviceNameChanged(string uid, string oldname, string newname)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    ClientUID = uid,
                    DeviceName = oldname,
                    ReplaceString = newname
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Records the UID-to-devuid pairing in RepeatedDevice before notifying, so a listener
        /// handling the message already sees the updated dictionary.
        /// </summary>
        protected override void OnDeviceRepeated(string uid, string devuid)
        {
            lock (_lock)
            {
                // The first call creates the dictionary. Later calls update an existing UID in
                // place and add a new one otherwise, so a repeated report for the same UID
                // replaces the earlier devuid instead of hitting a duplicate-key exception from
                // Add.
                if (MyBeamOpClient.RepeatedDevice == null)
                {
                    MyBeamOpClient.RepeatedDevice = new Dictionary<string, string>();
                    MyBeamOpClient.RepeatedDevice.Add(uid, devuid);
                }
                else
                {
                    string result;
                    if (MyBeamOpClient.RepeatedDevice.TryGetValue(uid, out result))
                    {
                        MyBeamOpClient.RepeatedDevice[uid] = devuid;
                    }
                    else
                    {
                        MyBeamOpClient.RepeatedDevice.Add(uid, devuid);
                    }
                }

                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    ClientUID = uid,
                    ReplaceString = devuid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Sent before a connection is made, carrying the target IP and port with cid as ClientID
        /// and PropertyValue true.
        /// </summary>
        protected override void OnWillConnectTo(uint cid, string ip, ushort port)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    IpAddress = ip,
                    Port = port,
                    ClientID = cid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// The failure is keyed by UID rather than client id, and the error code passes unchanged
        /// into ErrorCode.
        /// </summary>
        protected override void OnConnectionFailed(string uid, int aErrorCode)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ErrorCode = aErrorCode,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// OnConnected and OnWillDisconnect send PropertyValue true and OnDisconnected sends false.
        /// Each pairs the numeric client id with the device UID, which lets listeners link the
        /// ClientID used by later stream callbacks to a device.
        /// </summary>
        protected override void OnConnected(uint aUserClientId, string uid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnWillDisconnect(uint aUserClientId, string uid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnDisconnected(uint aUserClientId, string uid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// The message carries only the UID, with PropertyValue true.
        /// </summary>
        protected override void OnSetCapabilities(string uid, ManagedServerCapabilities s, string aServerCapabilitiesOpt)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientUID = uid
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// The timeout travels in PropertyValueUint, next to the PIN code configuration, the client
        /// id and the UID.
        /// </summary>
        protected override void OnSetPinCodeConfig(uint aUserClientId, ManagedPinCodeConfig aPinCodeConfig, string uid, uint aTimeout)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ClientUID = uid,
                    PinCodeConfig = aPinCodeConfig,
                    PropertyValueUint = aTimeout
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Login, logout and login failure are all keyed by client id only, and all three send
        /// PropertyValue true. The failure case adds the error code.
        /// </summary>
        protected override void OnLoggedIn(uint aUserClientId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnLoggedOut(uint aUserClientId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnLoginFailed(uint aUserClientId, int aErrorCode)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ErrorCode = aErrorCode
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Unlike most callbacks, this one does not take _lock itself. The
        /// NotifyBeamOpPropertyChange setter still locks, so the assign-and-raise step stays
        /// serialized, but building the message does not. PropertyValue mirrors bEnable.
        /// </summary>
        protected override void OnRemoteViewEnabled(uint aUserClientId, bool bEnable)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(0);
            var currentMethodName = sf.GetMethod();
            BeamOpProperty msg = new BeamOpProperty
            {
                PropertyName = currentMethodName.Name,
                PropertyValue = bEnable,
                ClientID = aUserClientId
            };
            this.NotifyBeamOpPropertyChange = msg;
        }
        /// <summary>
        /// Client-level lock state: OnLocked sends true and OnUnlocked sends false, so
        /// PropertyValue alone gives the new state.
        /// </summary>
        protected override void OnLocked(uint aUserClientId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnUnlocked(uint aUserClientId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Sends PropertyValue false with the reason code in Reason and the client id in ClientID.
        /// </summary>
        protected override void OnKickOut(uint aUserClientId, int aReason)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId,
                    Reason = aReason
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Replaces both static lists from the JSON strings before notifying, so listeners read the
        /// new Standby and Connected when the message arrives. This runs without _lock, and Standby
        /// is assigned before Connected. If either string fails to parse, the exception leaves the
        /// earlier lists fully or partly in place and no message is sent. A JSON literal null sets
        /// the matching list to null.
        /// </summary>
        protected override void OnUpdateDeviceList(string connectedListJsonString, string standbyListJsonString)
        {
            Standby = JsonConvert.DeserializeObject<Standby>(standbyListJsonString);
            Connected = JsonConvert.DeserializeObject<Connected>(connectedListJsonString);
            // MethodBase.GetCurrentMethod gives the same name the StackTrace frame gives
            // elsewhere, so the tag is "OnUpdateDeviceList".
            var currentMethodName = MethodBase.GetCurrentMethod();
            BeamOpProperty msg = new BeamOpProperty
            {
                PropertyName = currentMethodName.Name,
                PropertyValue = false
            };
            this.NotifyBeamOpPropertyChange = msg;
        }
        /// <summary>
        /// Forwards the bookmark JSON in bookmarkJsonString without touching the file; in this
        /// class the file is written only through the Bookmark setter.
        /// </summary>
        protected override void OnSaveBookmarkList(string bookmarkedListJsonString)
        {
            lock (_lock)
            {

                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    bookmarkJsonString = bookmarkedListJsonString
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnBookmark(string aUid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
            }
        }
        protected override void OnUnbookmark(string aUid)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
            }
        }
        /// <summary>
        /// The stream callbacks pack the client id and stream id into a ManagedContentID as cid and
        /// sid, so a message can be compared with the ManagedContentID values in the NotifyRequest
        /// properties. This one also carries the stream direction in streamDir.
        /// </summary>
        protected override void OnStreamOpened(uint aUserClientId, uint aStreamId, ManagedStreamDirection aDir)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ContentID = contentID,
                    streamDir = aDir
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Started, stopped, paused, resumed, muted and unmuted share this exact payload with
        /// PropertyValue true, so only PropertyName distinguishes them.
        /// </summary>
        protected override void OnStreamStarted(uint aUserClientId, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ContentID = contentID
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnStreamStopped(uint aUserClientId, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ContentID = contentID
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnStreamPaused(uint aUserClientId, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ContentID = contentID
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnStreamResumed(uint aUserClientId, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ContentID = contentID
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnStreamMuted(uint aUserClientId, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ContentID = contentID
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnStreamUnmuted(uint aUserClientId, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = true,
                    ClientID = aUserClientId,
                    ContentID = contentID
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Converts the position to ManagedPresentationPositon by numeric value through byte, so
        /// the two enums must use matching numbers, and only the low eight bits carry over. A
        /// position with value 3 arrives as the presentation position with value 3. The projection
        /// count goes into ReturnNumofView.
        /// </summary>
        protected override void OnStreamLayoutChanged(uint aUserClientId, uint aStreamId, ManagedStreamLayoutPosition aPosition, ManagedStreamLayoutRect aRect, uint aNumOfProjectings)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    ContentID = contentID,
                    ReturnPosition = (ManagedPresentationPositon)(byte)aPosition,
                    layoutRect = aRect,
                    ReturnNumofView = aNumOfProjectings,
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// ClientUID is filled with the mac argument, as is MacAddress, so this message is keyed by
        /// MAC. The hostname goes into DeviceName, and the model and vendor go into ModelName and
        /// Vendor.
        /// </summary>
        protected override void OnUpdateServerInformations(uint aUserClientId, string hostname, string mac, string model, string vendor)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    ClientID = aUserClientId,
                    DeviceName = hostname,
                    MacAddress = mac,
                    ModelName = model,
                    Vendor = vendor,
                    ClientUID = mac
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Sets no PropertyValue, leaving BeamOpProperty's default. The ContentID identifies which
        /// stream closed.
        /// </summary>
        protected override void OnStreamClosed(uint aUserClientId, uint aStreamId)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    ClientID = aUserClientId,
                    ContentID = contentID
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnReceivedRemoteViewBuffer(uint aUserClientId, uint aStreamId, byte[] pDst)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                // A null buffer produces no message at all. Otherwise ToArray copies the bytes, so
                // the message holds an array independent of pDst even if the caller reuses that
                // buffer.
                if (pDst != null)
                {
                    BeamOpProperty msg = new BeamOpProperty
                    {
                        PropertyName = currentMethodName.Name,
                        PropertyValue = false,
                        rvBuffer = pDst.ToArray()
                    };
                    this.NotifyBeamOpPropertyChange = msg;
                }
            }
        }
        /// <summary>
        /// The error callbacks send PropertyValue false with the code in ErrorCode. The source
        /// variants below add the stream id as a plain StreamID rather than a ContentID.
        /// </summary>
        protected override void OnClientError(uint aUserClientId, int aErrorCode)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId,
                    ErrorCode = aErrorCode
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnSourceError(uint aUserClientId, uint aStreamId, int aErrorCode)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId,
                    StreamID = aStreamId,
                    ErrorCode = aErrorCode
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnSourcePlayError(uint aUserClientId, uint aStreamId, int aErrorCode)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId,
                    StreamID = aStreamId,
                    ErrorCode = aErrorCode
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        protected override void OnSourceStopError(uint aUserClientId, uint aStreamId, int aErrorCode)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId,
                    StreamID = aStreamId,
                    ErrorCode = aErrorCode
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Unlike the source errors, a failed start carries a ContentID, which gives it the same
        /// shape as the NotifyRequestStart value, plus the error code.
        /// </summary>
        protected override void OnStartStreamFailed(uint aUserClientId, uint aStreamId, int aErrorCode)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                ManagedContentID contentID;
                contentID.cid = aUserClientId;
                contentID.sid = aStreamId;
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValue = false,
                    ClientID = aUserClientId,
                    ContentID = contentID,
                    ErrorCode = aErrorCode
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        /// <summary>
        /// Because PropertyName comes from the method itself, the lower-case name is what listeners
        /// must match. Like OnRemoteViewEnabled, this callback builds its message outside _lock.
        /// </summary>
        protected override void onModeratorEnabled(uint aUserClientId, bool aEnabled)
        {
            var currentMethodName = MethodBase.GetCurrentMethod();
            BeamOpProperty msg = new BeamOpProperty
            {
                PropertyName = currentMethodName.Name,
                PropertyValue = aEnabled,
                ClientID = aUserClientId
            };
            this.NotifyBeamOpPropertyChange = msg;
        }
        /// <summary>
        /// The status number travels in PropertyValueUint, and PropertyValue is left unset.
        /// </summary>
        protected override void onVCStatusChange(uint aUserClientId, uint Status)
        {
            lock (_lock)
            {
                var st = new StackTrace();
                var sf = st.GetFrame(0);
                var currentMethodName = sf.GetMethod();
                BeamOpProperty msg = new BeamOpProperty
                {
                    PropertyName = currentMethodName.Name,
                    PropertyValueUint = Status,
                    ClientID = aUserClientId
                };
                this.NotifyBeamOpPropertyChange = msg;
            }
        }
        private void HandleMessage(NotificationMessage msgobj)
        {
            var handle = (GCHandle)msgobj.MsgContent;
            string MethodName = msgobj.MsgName;
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged when the value differs under the type's
        /// default equality, or when bForce is true.
        /// </summary>
        private void SetProperty<T>(ref T field, T value,
                                    string name, bool bForce = false)
        {
            // The non-short-circuit | evaluates the comparison even when forced, which does not
            // change the result. Example: field false and value false raises only with bForce,
            // while field false and value true raises either way.
            if (!EqualityComparer<T>.Default.Equals(field, value) | bForce)
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Stores and raises unconditionally, with no equality check. It backs
        /// NotifyBeamOpPropertyChange, where each message counts as a new event even if it equals
        /// the last one.
        /// </summary>
        private void RaiseHandler<T>(ref T field, T value, string propertyname)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyname));
        }

        /// <summary>
        /// A Newtonsoft contract resolver that hides a fixed set of property names during
        /// serialization only. Deserialization still fills those properties when they are present.
        /// </summary>
        public class IgnorePropertiesResolver : DefaultContractResolver
        {
            private readonly HashSet<string> ignoreProps;
            public IgnorePropertiesResolver(IEnumerable<string> propNamesToIgnore)
            {
                // Copies the names into a HashSet with the default case-sensitive string comparer,
                // so a name that differs only in case is not ignored.
                this.ignoreProps = new HashSet<string>(propNamesToIgnore);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // Matches on property.PropertyName, the JSON name after any renaming attribute,
                // not the C# member name. A matching property stays in the contract, but its
                // ShouldSerialize always returns false, so its key is left out of the output.
                if (this.ignoreProps.Contains(property.PropertyName))
                {
                    property.ShouldSerialize = _ => false;
                }
                return property;
            }
        }
    }
}
