/*
 * Drives one device card: it holds the card's bindable state, turns button commands, tray messages
 * and command-line messages into calls on the shared MyBeamOpClient singleton, and turns that
 * client's broadcast events back into state. Work runs as a chain of property changes. OnLoggedIn
 * sets IsConnected, whose handler calls DefaultCaptureCmd. OnStreamOpened sets CID and IsCreated,
 * whose handler may call Start_Execute. OnStreamStarted sets IsStarted, which swaps the button
 * images. The client and the Messenger reach every card, so handlers first filter by
 * ClientControlUID, IpAddrv4, ClientID or CID. A WinHandle equal to the desktop window means
 * whole-screen sharing; any other handle means one shared window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using garvafen.Model;
using garvafen.Views;
using BeamOp;
using BeamOpWrapper;
using GalaSoft.MvvmLight.Messaging;
using NotificationMessage = garvafen.Model.NotificationMessage;


namespace garvafen.ViewModel
{

    internal class ClientControlViewModel : ViewModelBase, INotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// Button images come in active/click pairs. While the device is locked,
        /// SetButtonsImageResource makes the click image equal to the active image, so a press
        /// shows no visual change.
        /// </summary>
        private static readonly string PauseButtonActiveSource = "/wivia R+;component/Resources/button_pause_active.png";
        private static readonly string PauseButtonClickSource = "/wivia R+;component/Resources/button_pause_click.png";
        private static readonly string UFScreenButtonActiveSource = "/wivia R+;component/Resources/button_UFscreen_active.png";
        private static readonly string UFScreenButtonClickSource = "/wivia R+;component/Resources/button_UFscreen_click.png";
        private static readonly string StopButtonActiveSource = "/wivia R+;component/Resources/button_stop_active.png";
        private static readonly string StopButtonClickSource = "/wivia R+;component/Resources/button_stop_click.png";
        private static readonly string MuteButtonActiveSource = "/wivia R+;component/Resources/button_mute_active.png";
        private static readonly string MuteButtonClickSource = "/wivia R+;component/Resources/button_mute_click.png";
        private static readonly string UnMuteButtonActiveSource = "/wivia R+;component/Resources/button_unmute_active.png";
        private static readonly string UnMuteButtonClickSource = "/wivia R+;component/Resources/button_unmute_click.png";


        private static readonly string RViewButtonHoverSource = "/wivia R+;component/Resources/button_Rview_hover.png";
        private static readonly string RViewButtonActiveSource = "/wivia R+;component/Resources/button_Rview_active.png";

        private static readonly string WinSharButtonActiveSource = "/wivia R+;component/Resources/button_window_sharing.png";
        private static readonly string WinSharButtonClickSource = "/wivia R+;component/Resources/button_window_sharing_click.png";




        /// <summary>
        /// The constructor binds the Play and Fscreen images to the Start and FullScreen buttons as
        /// defaults. The IsStarted, IsPaused and Position handlers later swap them with the Pause
        /// and UFScreen pairs.
        /// </summary>
        private static string PlayButtonActiveSource = "/wivia R+;component/Resources/button_play_active.png";
        private static string PlayButtonClickSource = "/wivia R+;component/Resources/button_play_click.png";

        private static string FScreenButtonActiveSource = "/wivia R+;component/Resources/button_Fscreen_active.png";
        private static string FScreenButtonClickSource = "/wivia R+;component/Resources/button_Fscreen_click.png";


        /// <summary>
        /// This is the folder where the command-line result files &lt;ip&gt;.error and
        /// &lt;ip&gt;.finish are written and deleted. It ends in a backslash so an IP can be
        /// appended directly.
        /// </summary>
        private readonly string appDataFolder =
          Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\BeamOp\logs\";

        private static readonly object _lock = new object();
        /// <summary>
        /// A single generator shared by every instance; only rnd16 reads it.
        /// </summary>
        private static Random rand = new Random();

        private string _deviceName;
        /// <summary>
        /// Starts as "@" and stays that way until a receive stream opens and OnStreamOpened copies
        /// DeviceName into it.
        /// </summary>
        private string _rvdevicename = "@";
        /// <summary>
        /// The text shown on the card. Later it is always set from the localized resource whose key
        /// is ClientStatus in upper case.
        /// </summary>
        private string _statusUpdate = "Standby";

        private bool _is_connected = false;

        /// <summary>
        /// ShrinkConnectedDeviceUI toggles this only while connected. Connecting and disconnecting
        /// force it back to false.
        /// </summary>
        private bool _is_shrink = false;
        public bool IsShrink
        {
            get { return _is_shrink; }
            set
            {
                _is_shrink = value;
                OnPropertyChanged("IsShrink");
            }
        }

        /// <summary>
        /// Set true only by OnStreamStarted for a send stream, or by PerformStart on a remote
        /// request. Stream stop, stream close, start-failure and abnormal-disconnect paths set it
        /// false. Its handler turns the value into button images, status text and the full-screen
        /// state.
        /// </summary>
        private bool _is_started = false;
        public bool IsStarted
        {
            get
            {
                return _is_started;
            }
            set
            {
                _is_started = value;
                OnPropertyChanged("IsStarted");
            }
        }

        /// <summary>
        /// Set when the capture target changes while a stream exists. Start_Execute then resumes or
        /// re-lays-out instead of starting fresh. Clearing it also clears IsStarting through the
        /// handler.
        /// </summary>
        private bool _is_source_changed = false;
        public bool IsSourceChanged
        {
            get
            {
                return _is_source_changed;
            }
            set
            {
                _is_source_changed = value;
                OnPropertyChanged("IsSourceChanged");

            }
        }

        /// <summary>
        /// True only after OnStreamOpened reports this card's send stream. OnDisconnected clears
        /// the backing field directly, so no change is raised at that point.
        /// </summary>
        private bool _is_created = false;
        public bool IsCreated
        {
            get { return _is_created; }
            set
            {
                _is_created = value;
                OnPropertyChanged("IsCreated");
            }
        }


        /// <summary>
        /// Follows the SDK's paused and resumed events. The handler swaps the Start button between
        /// the play image and the pause image, and sets the status to Paused or Projecting.
        /// </summary>
        private bool _is_paused = false;
        public bool IsPaused
        {
            get { return _is_paused; }
            set
            {
                _is_paused = value;
                OnPropertyChanged("IsPaused");
            }
        }

        /// <summary>
        /// True while the device shows this stream minimized. OnStreamLayoutChanged pauses the
        /// capture source when it turns true and resumes the source when the stream leaves that
        /// state.
        /// </summary>
        private bool _is_hide = false;
        public bool IsHide
        {
            get { return _is_hide; }
            set
            {
                _is_hide = value;
                OnPropertyChanged("IsHide");
            }
        }


        /// <summary>
        /// Follows the device's OnLocked/OnUnlocked events. While it is true, Start, Mute and most
        /// command-line requests are refused, and the card's mute flag is forced on.
        /// </summary>
        private bool _is_locked = false;
        public bool IsLocked
        {
            get { return _is_locked; }
            set
            {
                _is_locked = value;
                OnPropertyChanged("IsLocked");
            }
        }


        /// <summary>
        /// Shown once a stream exists, and hidden whenever a disconnect begins.
        /// </summary>
        private bool _is_start_button_visible = false;
        public bool IsStartButtonVisible
        {
            get { return _is_start_button_visible; }
            set
            {
                _is_start_button_visible = value;
                OnPropertyChanged("IsStartButtonVisible");
            }
        }


        /// <summary>
        /// The value is stored as a bool but exposed as InvertableBool. This relies on that type
        /// converting to and from bool, as the IsConnecting group below also does.
        /// </summary>
        private bool _is_start_button_locked = false;
        public InvertableBool IsStartButtonLocked
        {
            get { return _is_start_button_locked; }
            set
            {
                _is_start_button_locked = value;
                OnPropertyChanged("IsStartButtonLocked");
            }
        }


        /// <summary>
        /// Recomputed in several handlers from IsStarted, IsStartButtonLocked, IsLocked and
        /// NumofView. Full screen is offered only for a started, unlocked stream on a device
        /// showing more than one view.
        /// </summary>
        private bool _is_fullscreen_enabled = false;
        public bool IsFullScreenEnabled
        {
            get
            {
                return _is_fullscreen_enabled;
            }
            set
            {
                _is_fullscreen_enabled = value;
                OnPropertyChanged("IsFullScreenEnabled");
            }
        }


        /// <summary>
        /// Starts unset, but the constructor sets IsMuted to true, so every card begins muted.
        /// </summary>
        private bool _is_muted;

        private bool _is_logincode = false;



        /// <summary>
        /// The last SDK failure reason. Every connect attempt resets it to success before calling
        /// the SDK.
        /// </summary>
        private BeamOp.ManagedResults _fail_reason = BeamOp.ManagedResults.BEAMOP_SUCCESS;
        /// <summary>
        /// Set by the FailReason handler and polled by WaitFailReasonUpdated. Connect attempts and
        /// login resets clear it.
        /// </summary>
        private bool _is_fail_reason_updated = false;





        /// <summary>
        /// While this is true, OnClientControlViewModelPropertyChanged ignores every change.
        /// </summary>
        private bool _is_closing = false;
        private bool _disconnecting = false;
        /// <summary>
        /// Set when the background ManagedDisconnect call returns non-zero. When
        /// OnUpdateServerInformations next arrives during a disconnect, it retries the disconnect
        /// addressed by the device MAC and clears this flag.
        /// </summary>
        private bool _disconnecting_fail = false;

        /// <summary>
        /// Raised when the device asks for a login code. Dropping it back to false makes the
        /// handler close any open login dialog.
        /// </summary>
        private bool _is_logincodewindow_enable = false;


        /// <summary>
        /// Receives the login dialog's outcome in OnSetPinCodeConfig.
        /// </summary>
        private bool? dialogResult = null;


        //BeamOp Begin
        private int _connect_result = 0;

        /// <summary>
        /// Busy flags. Each one guards its command against re-entry. Most are cleared by a later
        /// property handler or SDK event rather than by the command that set them.
        /// WindowCapture_Execute and RemoteView_Execute clear IsCreating themselves.
        /// </summary>
        private bool _is_connecting = false;
        private bool _is_starting = false;
        private bool _is_stopping = false;
        private bool _is_creating = false;

        private bool _is_fullscreening = false;




        /// <summary>
        /// A content id pairs a client id (cid) with a stream id (sid). CID is this card's send
        /// stream, set in OnStreamOpened. RVID is the receive stream used for the remote view.
        /// </summary>
        private BeamOp.ManagedContentID _cid;
        private BeamOp.ManagedContentID _request_cid;
        private BeamOp.ManagedContentID _rvid;
        //BeamOp End


        private bool _is_remote_view_enabled = false;
        /// <summary>
        /// Both remote-view flags are always set together from the device's remote-view events.
        /// </summary>
        private bool _is_remote_view_visible = false;
        /// <summary>
        /// Debounce flag. RemoteView_Execute sets it and a one-second timer clears it, so repeated
        /// clicks within that second return early.
        /// </summary>
        private bool _is_remote_view_botton_pressed = false;


        /// <summary>
        /// Where the device shows this stream. OnStreamLayoutChanged sets it, and the Position
        /// handler switches the full-screen images to match.
        /// </summary>
        private BeamOp.ManagedPresentationPositon _position;

        private bool _is_blur_enable = false;
        private bool _is_left_menu_show = false;

        /// <summary>
        /// Set on a kick-out or a remote disconnect request. It keeps the IsCreated handler from
        /// waiting on a disconnect, and OnDisconnected clears the field.
        /// </summary>
        private bool _is_kicked = false;

        /// <summary>
        /// Setting this true makes the handler reset the target, disconnect, write a command-line
        /// result and show the unexpected-disconnect warning.
        /// </summary>
        private bool _is_abnormal_disconnect = false;


        private bool _is_drop_toast_visible = false;

        private BeamOp.ManagedStreamLayoutRect _layout_rect;
        /// <summary>
        /// The capture target. The desktop window handle means screen sharing, and every fallback
        /// path resets the target to GetDesktopWindow().
        /// </summary>
        private IntPtr _winhandle = User32.GetDesktopWindow();
        /// <summary>
        /// Maps a stream id (sid) to its direction for this client, and is filled by
        /// OnStreamOpened. Start, stop and close events use it to tell the remote-view receive
        /// stream from the send stream. It is emptied on connect, disconnect and failure, and stays
        /// null until first created.
        /// </summary>
        private Dictionary<uint, BeamOp.ManagedStreamDirection> StreamMap;
        private BeamOp.ManagedStreamSourceType _sharing_type = default(BeamOp.ManagedStreamSourceType);
        /// <summary>
        /// The application-wide client instance. Closing or disposing the card sets this to null,
        /// after which most methods skip their SDK work.
        /// </summary>
        private MyBeamOpClient mybeamopclient;

        /// <summary>
        /// Updated from the reported model name in OnUpdateServerInformations.
        /// </summary>
        private bool _is_model_201 = true;

        private bool disposed = false;

        string _loginCodeWinStatus = String.Empty;

        /// <summary>
        /// Set when the 93-second login-code timer fires.
        /// </summary>
        bool _is_login_code_timeout = false;

        /// <summary>
        /// Remembers that the shared window is minimized. With it, MonitorWindowHandle stops the
        /// source once on minimize and replays it once on restore, instead of acting on every tick.
        /// </summary>
        private bool _isWindowIconic = false;

        /// <summary>
        /// Handle of the full-screen window the source was switched to. It is zero when the card is
        /// not following a full-screen application.
        /// </summary>
        private IntPtr gfullScrnHandle = IntPtr.Zero;

        /// <summary>
        /// Set by OnDeviceRepeated. The next OnSetPinCodeConfig for this client then disconnects
        /// and removes the device instead of logging in.
        /// </summary>
        private bool _is_repeated = false;

        private string _repeated_uid = string.Empty;

        bool _login_code_dlg_result = false;


        /// <summary>
        /// The last layout rectangle reported by OnStreamLayoutChanged.
        /// </summary>
        public BeamOp.ManagedStreamLayoutRect LayoutRect
        {
            get { return _layout_rect; }
            set
            {
                _layout_rect = value;
                OnPropertyChanged("LayoutRect");
            }
        }

        private string _startButtonActiveImageSource;
        public string StartButtonActiveImageSource
        {
            get { return _startButtonActiveImageSource; }
            set
            {
                _startButtonActiveImageSource = value;
                this.OnPropertyChanged("StartButtonActiveImageSource");
            }
        }

        private string _startButtonClickImageSource;
        public string StartButtonClickImageSource
        {
            get { return _startButtonClickImageSource; }
            set
            {
                _startButtonClickImageSource = value;
                OnPropertyChanged("StartButtonClickImageSource");
            }
        }

        private string _fullscreenButtonActiveImageSource;
        public string FullScreenButtonActiveImageSource
        {
            get { return _fullscreenButtonActiveImageSource; }
            set
            {
                _fullscreenButtonActiveImageSource = value;
                OnPropertyChanged("FullScreenButtonActiveImageSource");
            }
        }

        private string _fullscreenButtonClickImageSource;
        public string FullScreenButtonClickImageSource
        {
            get { return _fullscreenButtonClickImageSource; }
            set
            {
                _fullscreenButtonClickImageSource = value;
                OnPropertyChanged("FullScreenButtonClickImageSource");
            }
        }

        private string _stopButtonActiveImageSource = StopButtonActiveSource;
        public string StopButtonActiveImageSource
        {
            get { return _stopButtonActiveImageSource; }
            set
            {
                _stopButtonActiveImageSource = value;
                OnPropertyChanged("StopButtonActiveImageSource");
            }
        }

        private string _stopButtonClickImageSource = StopButtonClickSource;
        public string StopButtonClickImageSource
        {
            get { return _stopButtonClickImageSource; }
            set
            {
                _stopButtonClickImageSource = value;
                OnPropertyChanged("StopButtonClickImageSource");
            }
        }

        private string _muteButtonActiveImageSource;
        public string MuteButtonActiveImageSource
        {
            get { return _muteButtonActiveImageSource; }
            set
            {
                _muteButtonActiveImageSource = value;
                OnPropertyChanged("MuteButtonActiveImageSource");
            }
        }

        private string _muteButtonClickImagesource;
        public string MuteButtonClickImageSource
        {
            get { return _muteButtonClickImagesource; }
            set
            {
                _muteButtonClickImagesource = value;
                OnPropertyChanged("MuteButtonClickImageSource");
            }
        }

        private string _rviewButtonActiveImageSource = RViewButtonActiveSource;
        public string RViewButtonActiveImageSource
        {
            get { return _rviewButtonActiveImageSource; }
            set
            {
                _rviewButtonActiveImageSource = value;
                OnPropertyChanged("RViewButtonActiveImageSource");
            }
        }


        private string _rviewButtonHoverImageSource = RViewButtonHoverSource;
        public string RViewButtonHoverImageSource
        {
            get { return _rviewButtonHoverImageSource; }
            set
            {
                _rviewButtonHoverImageSource = value;
                OnPropertyChanged("RViewButtonHoverImageSource");
            }
        }


        private string _winSharButtonActiveImageSource = WinSharButtonActiveSource;
        public string WinSharButtonActiveImageSource
        {
            get { return _winSharButtonActiveImageSource; }
            set
            {
                _winSharButtonActiveImageSource = value;
                OnPropertyChanged("WinSharButtonActiveImageSource");
            }
        }

        private string _winSharButtonClickImageSource = WinSharButtonClickSource;
        public string WinSharButtonClickImageSource
        {
            get { return _winSharButtonClickImageSource; }
            set
            {
                _winSharButtonClickImageSource = value;
                OnPropertyChanged("WinSharButtonClickImageSource");
            }
        }


        #region DeviceInfo
        public bool IsModel201
        {
            get { return _is_model_201; }
            set { _is_model_201 = value; OnPropertyChanged("IsModel201"); }
        }

        /// <summary>
        /// The device identity members here are plain auto-properties and raise no change
        /// notification.
        /// </summary>
        public string IpAddrv4 { get; set; }
        public UInt16 Port { get; set; }
        public string MacAddr { get; set; }
        public string DevName { get; set; }
        public string DeviceNameIgnoreCase { get; set; }
        public bool IsDeviceVisible { get; set; }
        public uint NumofView { get; set; }

        /// <summary>
        /// The device UID used to match SDK events. OnDeviceUIDChanged rewrites it together with
        /// MacAddr, and bookmarks are looked up by MacAddr.
        /// </summary>
        public string ClientControlUID { get; set; }

        public string ModelName { get; set; }

        public string ProtoVer { get; set; }

        public bool ManualCreated { get; set; }

        /// <summary>
        /// Assigned in OnWillConnectTo and zeroed in OnDisconnected. Most SDK events are filtered
        /// against this value, so it must be set before those events arrive.
        /// </summary>
        public uint ClientID { get; set; }

        /// <summary>
        /// Mirrors the main window's visibility from the UpdateMainUIVisible message. When it is
        /// false, a login-code prompt is abandoned instead of shown.
        /// </summary>
        public bool MainUIVisible { get; set; }

        /// <summary>
        /// Device state byte that OnWillConnectTo, OnConnected and OnWillDisconnect compare against
        /// fixed values.
        /// </summary>
        public byte State { get; set; }


        private string _clientStatus;
        public string ClientStatus
        {
            get { return _clientStatus; }
            set { _clientStatus = value; OnPropertyChanged("ClientStatus"); }
        }


        public int IndexOfDev { get; set; }
        public bool RemovedLater { get; set; }



        #endregion

        #region BeamOp begin


        public InvertableBool IsConnecting
        {
            get { return _is_connecting; }
            set
            {
                _is_connecting = value; OnPropertyChanged("IsConnecting");
            }
        }

        public InvertableBool IsStarting
        {
            get { return _is_starting; }
            set { _is_starting = value; OnPropertyChanged("IsStarting"); }
        }

        public InvertableBool IsStopping
        {
            get { return _is_stopping; }
            set { _is_stopping = value; OnPropertyChanged("IsStopping"); }
        }

        public InvertableBool IsFullScreening
        {
            get { return _is_fullscreening; }
            set { _is_fullscreening = value; OnPropertyChanged("IsFullScreening"); }
        }

        public InvertableBool IsCreating
        {
            get { return _is_creating; }
            set { _is_creating = value; OnPropertyChanged("IsCreating"); }
        }

        /// <summary>
        /// Changing the name makes the handler look this device up in the bookmarks by MacAddr.
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        public string RVDeviceName
        {
            get { return _rvdevicename; }
            set
            {
                _rvdevicename = value;
                OnPropertyChanged("RVDeviceName");
            }
        }

        public string StatusUpdate
        {
            get { return _statusUpdate; }
            set
            {
                _statusUpdate = value;
                OnPropertyChanged("StatusUpdate");
            }
        }

        public bool IsLoginCodeWindowEnable
        {
            get { return _is_logincodewindow_enable; }
            set { _is_logincodewindow_enable = value; OnPropertyChanged("IsLoginCodeWindowEnable"); }
        }

        public IntPtr WinHandle
        {
            get { return _winhandle; }
            set
            {
                _winhandle = value;
                OnPropertyChanged("WinHandle");
            }
        }

        public BeamOp.ManagedContentID CID
        {
            get { return _cid; }
            set
            {
                _cid = value;
                OnPropertyChanged("CID");
            }
        }

        public BeamOp.ManagedContentID RVID
        {
            get { return _rvid; }
            set
            {
                _rvid = value;
                OnPropertyChanged("RVID");
            }
        }

        public BeamOp.ManagedContentID RequestCID
        {
            get { return _request_cid; }
            set { _request_cid = value; OnPropertyChanged("RequestCID"); }
        }


        public bool Disconnecting
        {
            get { return _disconnecting; }
            set
            {
                _disconnecting = value;
                OnPropertyChanged("Disconnecting");
            }
        }


        public bool IsClosing
        {
            get { return _is_closing; }
            set
            {
                _is_closing = value;
                OnPropertyChanged("IsClosing");
            }
        }

        public bool IsConnected
        {
            get { return _is_connected; }
            set
            {
                _is_connected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        /// <summary>
        /// Raised through OnPropertyChangedExt with the old and new values. The FailReason case
        /// reads them from PropertyChangedExtendedEventArgs.
        /// </summary>
        public BeamOp.ManagedResults FailReason
        {
            get { return _fail_reason; }
            set
            {
                ManagedResults oldVal = _fail_reason;
                _fail_reason = value;
                OnPropertyChangedExt("FailReason", oldVal, value);
            }
        }

        /// <summary>
        /// Also raised with the old and new values, but its case in the handler does nothing.
        /// </summary>
        public BeamOp.ManagedStreamSourceType StreamSource
        {
            get { return _sharing_type; }
            set
            {
                BeamOp.ManagedStreamSourceType oldVal = _sharing_type;
                _sharing_type = value;
                OnPropertyChangedExt("StreamSource", oldVal, value);
            }
        }

        public bool IsMuted
        {
            get { return _is_muted; }
            set { _is_muted = value; OnPropertyChanged("IsMuted"); }
        }

        private bool _is_favorite = false;
        public bool IsFavorite
        {
            get { return _is_favorite; }
            set { _is_favorite = value; OnPropertyChanged("IsFavorite"); }
        }

        public bool IsLoginCode
        {
            get { return _is_logincode; }
            set { _is_logincode = value; OnPropertyChanged("IsLoginCode"); }
        }
        /// <summary>
        /// Set by the login dialog callback or by the LoginCode message. A value of "@" takes the
        /// abandon path in CallBack and ends WaitFailReasonUpdated.
        /// </summary>
        public string LoginCode { get; set; }




        public int ConnectResult
        {
            get { return _connect_result; }
            set
            {
                _connect_result = value;
                OnPropertyChanged("ConnectResult");
            }
        }


        private ConnectTabColor _tabColor;
        public ConnectTabColor TabColor
        {
            get
            {
                return _tabColor;
            }
            set
            {
                _tabColor = value;
                OnPropertyChanged("TabColor");
            }
        }

        public BeamOp.ManagedPresentationPositon Position
        {
            get { return _position; }
            set
            {
                _position = value;
                OnPropertyChanged("Position");
            }
        }

        public bool IsRemoteViewEnabled
        {
            get { return _is_remote_view_enabled; }
            set { _is_remote_view_enabled = value; OnPropertyChanged("IsRemoteViewEnabled"); }
        }

        public bool IsRemoteViewVisible
        {
            get { return _is_remote_view_visible; }
            set { _is_remote_view_visible = value; OnPropertyChanged("IsRemoteViewVisible"); }
        }



        private bool _is_add_favorite_enabled = false;
        public bool IsAddFavoriteEnabled
        {
            get
            {
                return _is_add_favorite_enabled;
            }
            set
            {
                _is_add_favorite_enabled = value;
                OnPropertyChanged("IsAddFavoriteEnabled");
            }
        }

        /// <summary>
        /// Set by Start_Execute when it pauses a whole-screen share. The next minimize message then
        /// sends the actual pause.
        /// </summary>
        bool _is_waiting_minimized = false;
        public bool IsWaitingMinimized
        {
            get => _is_waiting_minimized;
            set
            {
                _is_waiting_minimized = value;
                OnPropertyChanged("IsWaitingMinimized");
            }
        }

        private bool _is_maximum_device_reached = false;
        /// <summary>
        /// Set by every OnStartStreamFailed except the ignored code. The IsCreated false branch
        /// then skips the disconnect wait and clears the flag.
        /// </summary>
        public bool IsMaximumDeviceReached
        {
            get
            {
                return _is_maximum_device_reached;
            }
            set
            {
                _is_maximum_device_reached = value;
                OnPropertyChanged("IsMaximumDeviceReached");
            }
        }

        /// <summary>
        /// True while a command-line request for this device is pending. The outcome goes to the
        /// result files and the flag is cleared.
        /// </summary>
        public bool IsFromCommandLine
        {
            get { return _is_from_command_line; }
            set { _is_from_command_line = value; OnPropertyChanged("IsFromCommandLine"); }
        }

        public bool LoginCodeDlgResult
        {
            get { return _login_code_dlg_result; }
            set
            {
                _login_code_dlg_result = value; OnPropertyChanged("LoginCodeDlgResult");
            }
        }

        private bool _is_from_command_line = false;
        /// <summary>
        /// Set by CmdLineStartStream so that the next layout change or start failure writes a
        /// result file.
        /// </summary>
        private bool _command_line_presentation = false;
        /// <summary>
        /// _isCancelDisconnect is set when ManagedDisconnect refuses. _isCancelConnect is set by
        /// ForceStopConnect and by login failures, and it makes OnClientError and
        /// WaitFailReasonUpdated give up.
        /// </summary>
        private bool _isCancelDisconnect = false;
        private bool _isCancelConnect = false;


        #endregion


        /// <summary>
        /// True while a modal overlay covers the view; FullScreen, AddFavorite, RemoteView and
        /// DropToast return early while it is set. The BlurStatus message updates it.
        /// </summary>
        public bool BlurStatus
        {
            get { return _is_blur_enable; }
            set { _is_blur_enable = value; OnPropertyChanged("BlurStatus"); }
        }


        public bool IsLeftMenuShow
        {
            get { return _is_left_menu_show; }
            set { _is_left_menu_show = value; OnPropertyChanged("IsLeftMenuShow"); }
        }


        public bool IsKicked
        {
            get { return _is_kicked; }
            set { _is_kicked = value; OnPropertyChanged("IsKicked"); }
        }

        public bool IsAbnormalDisconnect
        {
            get { return _is_abnormal_disconnect; }
            set { _is_abnormal_disconnect = value; OnPropertyChanged("IsAbnormalDisconnect"); }
        }



        public bool IsDropToastVisible
        {
            get { return _is_drop_toast_visible; }
            set { _is_drop_toast_visible = value; this.OnPropertyChanged("IsDropToastVisible"); }
        }




        #region RelayCommands
        /// <summary>
        /// Each getter builds a new command object on every read, and the async ones wrap
        /// Task-returning methods. Every CanExecute method returns true, so all gating happens
        /// inside the Execute methods.
        /// </summary>
        public ICommand ClientControlClosing { get { return new RelayCommand(ClientControlClosing_Execute, ClientControlClosing_CanExecute); } }
        public ICommand ShrinkConnectedDeviceUI { get { return new RelayCommand(ShrinkConnectedDeviceUI_Execute, ShrinkConnectedDeviceUI_CanExecute); } }

        public IAsyncCommand Connect { get { return new AsyncCommand(Connect_Execute, Connect_CanExecute); } }



        public ICommand ShowHiddenMenuCmd { get { return new RelayCommand(ShowHiddenMenuCmd_Execute, ShowHiddenMenuCmd_CanExecute); } }



        public IAsyncCommand Start { get { return new AsyncCommand(Start_Execute, Start_CanExecute); } }
        public IAsyncCommand Stop { get { return new AsyncCommand(Stop_Execute, Stop_CanExecute); } }
        public IAsyncCommand FullScreen { get { return new AsyncCommand(FullScreen_Execute, FullScreen_CanExecute); } }
        public IAsyncCommand Mute { get { return new AsyncCommand(Mute_Execute, Mute_CanExecute); } }

        public IAsyncCommand AddFavorite { get { return new AsyncCommand(AddFavoriteExecute, AddFavorite_CanExecute); } }
        public IAsyncCommand WindowCapture { get { return new AsyncCommand(WindowCapture_Execute, WindowCapture_CanExecute); } }
        public IAsyncCommand RemoteView { get { return new AsyncCommand(RemoteView_Execute, RemoteView_CanExecute); } }
        public IAsyncCommand DropToast { get { return new AsyncCommand(DropToast_Execute, DropToast_CanExecute); } }

        #endregion


        /// <summary>
        /// Fires once after 93 seconds: it closes the login dialog, flags the timeout and stops
        /// itself.
        /// </summary>
        DispatcherTimer _LoginCodeTimeoutTimer;

        /// <summary>
        /// Ticks every 100 ms to run MonitorWindowHandle while a window, rather than the screen, is
        /// shared.
        /// </summary>
        DispatcherTimer _WindowHwndTimer;




        public ClientControlViewModel()
        {
            // Subscribing to the singleton's PropertyChanged is what delivers SDK events to this
            // card. ClientControlClosing_Execute, Dispose and the RemoveHandler message remove the
            // subscription.
            mybeamopclient = MyBeamOpClient.Instance;
            mybeamopclient.PropertyChanged += OnBeamOpModelPropertyChanged;
            // Listening to its own changes lets plain setters trigger side effects. It is attached
            // before IsMuted is set, so the handler fills in the mute images below.
            PropertyChanged += OnClientControlViewModelPropertyChanged;


            IsMuted = true;
            // Every card receives every NotificationMessage, so HandleMessage does the filtering.
            Messenger.Default.Register<NotificationMessage>(this, HandleMessage);
            StartButtonActiveImageSource = PlayButtonActiveSource;
            StartButtonClickImageSource = PlayButtonClickSource;
            FullScreenButtonActiveImageSource = FScreenButtonActiveSource;
            FullScreenButtonClickImageSource = FScreenButtonClickSource;


            _LoginCodeTimeoutTimer = new DispatcherTimer();
            _LoginCodeTimeoutTimer.Interval = TimeSpan.FromSeconds(93);
            _LoginCodeTimeoutTimer.Tick += (sender, args) =>
            {
                CloseLoginCodeWindow();
                _is_login_code_timeout = true;
                _LoginCodeTimeoutTimer.Stop();
            };

            _WindowHwndTimer = new DispatcherTimer();
            _WindowHwndTimer.Interval = TimeSpan.FromMilliseconds(100);
            _WindowHwndTimer.Tick += (sender, args) =>
            {
                MonitorWindowHandle();
            };
            // The timer starts here, but its first tick stops it again because WinHandle is still
            // the desktop window.
            _WindowHwndTimer.Start();

            WinHandle = User32.GetDesktopWindow();


            // Requires the main window to be open with a MainViewModel as its DataContext. The
            // favorites button is disabled while only favorites are listed.
            MainWindow mwindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            MainViewModel viewmodel = (MainViewModel)mwindow.DataContext;

            IsAddFavoriteEnabled = !viewmodel.IsShowFavotireOnly;
        }



        /// <summary>
        /// The finalizer path only marks the instance as disposed and does not touch the client.
        /// </summary>
        ~ClientControlViewModel()
        {
            Dispose(false);
        }



        /// <summary>
        /// Shows, restores and activates the main window synchronously on the UI thread.
        /// </summary>
        void BringMainWindowBacktoFront()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                Window win = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow);

                if (!win.IsVisible)
                {
                    win.Show();
                }

                if (win.WindowState == WindowState.Minimized)
                {
                    win.WindowState = WindowState.Normal;
                }

                win.Activate();
                // Switching Topmost on and then off lifts the window above the others without
                // leaving it pinned on top.
                win.Topmost = true;  // important
                win.Topmost = false; // important
                win.Focus();
            }));
        }

        public delegate object MyDelegate();

        /// <summary>
        /// Asks the UI thread whether a window named WarningWin or WarningWinWithCancel is open.
        /// Invoke blocks until the answer comes back as a boxed bool, which is then unboxed.
        /// </summary>
        public bool CheckWarningWWindowOpen()
        {
            object result = Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new MyDelegate(delegate
            {
                Task.Delay(250);
                Window win = Application.Current.Windows.Cast<System.Windows.Window>()
                .FirstOrDefault(window => window.Name.Equals("WarningWin") || window.Name.Equals("WarningWinWithCancel"));

                if (win == null) return false;
                else return true;

            }));

            return (bool)result;
        }


        /// <summary>
        /// Shows the modal login-code dialog on the UI thread and blocks the caller until it
        /// closes. The result is true only when ShowDialog returns true. OnSetPinCodeConfig calls
        /// this from a pool thread, so only that thread waits. CallBack receives the code the user
        /// enters.
        /// </summary>
        public bool ShowLoginCodeWindow(string strStatus, string devicename, uint timeout)
        {
     
            bool result = false;


            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
             {
                 // MoveToView first pulls the main window back onto the screen, because the dialog
                 // is created with it as owner.
                 MoveToView();

                 Window mwindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow);
                 mwindow.WindowState = WindowState.Normal;

                 LoginCodeDialog dlg = new LoginCodeDialog(new Action<string>(CallBack), strStatus, mwindow, devicename, timeout);
                 bool? dialogResult = dlg.ShowDialog();

                 if (dialogResult == true)
                 {
                     result = true;
                 }
                 else
                 {
                     result = false;
                 }
             }));

            return result;
        }

        /// <summary>
        /// Status text reaches an open dialog only as a LoginCodeStatusUpdate message. With no
        /// dialog open, the text is dropped.
        /// </summary>
        public void UpdateLoginCodeWindowStatus(string strStatus)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window logincodewin = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is LoginCodeDialog);

                if (logincodewin == null)
                {
                    return;
                }
                else
                {
                    SendNotificationMessage(strStatus, "LoginCodeStatusUpdate", NotificationMessage.eMsgType.eString);
                }
            }));
        }

        /// <summary>
        /// Blurs the main view, then asks the warning behavior through the Messenger to show the
        /// message. Other code paths remove the blur.
        /// </summary>
        public void ShowWarningWindow(WarningMsgWinType type, String strMsg)
        {
            SendBlurMsg(true);

            Tuple<WarningMsgWinType, string> pt = new Tuple<WarningMsgWinType, string>(type, strMsg);
            SendNotificationMessage(pt, "WarningBehavior", NotificationMessage.eMsgType.eTuple);
        }

        /// <summary>
        /// Runs the window-picker dialog modally on the UI thread, and the caller blocks until it
        /// closes.
        /// </summary>
        public bool ShowWindowCaptureWindow()
        {
            bool result = false;


            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window mwindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow);


                // The picker opens on page 0 for screen sharing and on page 1 when a window is
                // already the target.
                int idx = WinHandle == User32.GetDesktopWindow() ? 0 : 1;

                WindowCaptureView dlg = new WindowCaptureView(mwindow, ClientID, ClientStatus);
                dlg.SetValue(WindowCaptureView.PageProperty, idx);

                // Both messages are sent after the dialog is built but before ShowDialog. They
                // carry this card's tab color and its current client id and target.
                SendNotificationMessage(TabColor, "BkgBrush", NotificationMessage.eMsgType.eInt);

                var arg = new Tuple<uint, IntPtr>(ClientID, WinHandle);
                SendNotificationMessage(arg, "UpdateCaptureHwnd", NotificationMessage.eMsgType.eTuple);

                bool? dialogResult = dlg.ShowDialog();

                if (dialogResult == true)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }));

            return result;
        }

        /// <summary>
        /// When the target is minimized, it is restored and the capture source is stopped and
        /// replayed, so capture restarts on the restored window.
        /// </summary>
        public void BringWindowToFront(IntPtr hwnd)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                if (User32.IsIconic(hwnd))
                {
                    User32.ShowWindowAsync(new HandleRef(null, hwnd), 9); // SW_RESTORE
                    User32.SetForegroundWindow(hwnd);

                    mybeamopclient.ManagedStopSource(CID.sid);
                    mybeamopclient.ManagedPlaySource(CID.sid);
                }
                else
                {
                    User32.SetForegroundWindow(hwnd);
                }
            }));
        }


        /// <summary>
        /// Reuses a remote-view window that is already open. The name is used only when a new
        /// window has to be created.
        /// </summary>
        public void ShowRemoteViewWindow(string name)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                RemoteViewWindow dlg = Application.Current.Windows.OfType<RemoteViewWindow>().FirstOrDefault();
                if (dlg == null)
                {
                    dlg = new RemoteViewWindow(name);
                }

                dlg.Show();
            }));
        }

        #region SHOW/CLOSE_DIALOG

        /// <summary>
        /// Synchronous UI-thread lookup that returns true if any LoginCodeDialog is open.
        /// </summary>
        public bool FindLoginCodeWindow()
        {
            bool bRet = false;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window loginwindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is LoginCodeDialog);

                if (loginwindow == null)
                {
                    bRet = false;
                }
                else
                {
                    bRet = true;
                }
            }));

            return bRet;
        }

        /// <summary>
        /// The same lookup, for a RemoteViewWindow.
        /// </summary>
        public bool FindRemoteViewWindow()
        {
            bool bRet = false;

            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window rvwindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is RemoteViewWindow);

                if (rvwindow == null)
                {
                    bRet = false;
                }
                else
                {
                    bRet = true;
                }
            }));

            return bRet;
        }

        /// <summary>
        /// Closes the window-picker dialog only if it belongs to this card, judged by its
        /// ClientIDProperty. Only the first open picker is checked.
        /// </summary>
        public void CloseContentSharingWindow()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window win = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is WindowCaptureView);

                if (win != null)
                {
                    uint idx = (uint)win.GetValue(WindowCaptureView.ClientIDProperty);

                    if (idx == ClientID)
                    {
                        win.Close();
                    }
                }
            }));
        }

        /// <summary>
        /// Closes the first open remote-view window, whichever card opened it.
        /// </summary>
        public void CloseRemoteViewWindow()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window win = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is RemoteViewWindow);

                if (win != null)
                {
                    win.Close();
                }
            }));
        }

        /// <summary>
        /// Closes the first open login dialog; with none open it does nothing.
        /// </summary>
        public void CloseLoginCodeWindow()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window win = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is LoginCodeDialog);

                if (win != null)
                {
                    win.Close();
                }
            }));
        }
        #endregion


        #region ConnectDisconnect

        //ManualDevice call
        public void ConnectManualDevice(string ip, UInt16 port, string macaddr)
        {
            // Refuses re-entry while a connect is already under way.
            if ((bool)IsConnecting) return;

            IsConnecting = true;
            IsAbnormalDisconnect = false;

            SendBlurMsg(true);

            if (!IsConnected)
            {
                var connectlist = AppSettings.Instance.ConnectList;
                // With exactly 8 entries already in the connected list, a warning is shown instead
                // and the blur and busy flag are undone.
                if (connectlist.Count() == 8)
                {
                    ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "ConnectManualDevice"));

                    if (BlurStatus)
                    {
                        SendBlurMsg(false);
                    }

                    IsConnecting = false;
                }
                else
                {

                    // machineuid is the IP itself, so the device is identified by its address in
                    // the connect call.
                    string machineuid = ip;

                    Disconnecting = false;
                    IsShrink = false;
                    string hostname = Properties.Settings.Default.displayedname;
                    if (string.IsNullOrEmpty(hostname))
                    {
                        hostname = GetAccountFullName.GetUserNameFromWTS();
                    }

                    // Reset before connecting, so a stale failure from an earlier attempt cannot
                    // be read as the result of this one.
                    FailReason = ManagedResults.BEAMOP_SUCCESS;

                    _is_fail_reason_updated = false;

                    ConnectResult = 0;

                    // The status text is always the resource looked up by the upper-cased
                    // ClientStatus, here CONNECTING.
                    ClientStatus = "Connecting";
                    StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "ConnectManualDevice");

                    if (mybeamopclient != null)
                    {
                        mybeamopclient.ManagedLogOp(3);

                        if (ManualCreated && macaddr == "")
                        {
                            mybeamopclient.ManagedConnect(ip, port, hostname, ip);
                        }
                        else
                        {
                            mybeamopclient.ManagedConnect(ip, port, hostname, machineuid);
                        }
                    }
                    else
                    {
                        Disconnecting = true;
                        IsStartButtonVisible = false;
                        ClientStatus = "Disconnecting";
                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "ConnectManualDevice");

                        FailReason = ManagedResults.BEAMOP_SUCCESS;
                        if (AppSettings.Instance.RemoteViewContentID.cid == ClientID)
                        {
                            CloseRemoteViewStream(AppSettings.Instance.RemoteViewContentID);
                            if (FindRemoteViewWindow())
                            {
                                SendNotificationMessage(true, "StopRVStreamUnexpected", NotificationMessage.eMsgType.eBoolean);
                            }
                        }

                        int iRet = mybeamopclient.ManagedStopSource(CID.sid);
                        WinHandle = User32.GetDesktopWindow();
                        mybeamopclient.ManagedChangeTargetWindow(WinHandle, CID.sid);
                        StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_SCREEN;

                        _disconnecting_fail = false;

                        mybeamopclient.ManagedLogOp(5);

                        Task.Factory.StartNew(() =>
                        {
                            int iret = mybeamopclient.ManagedDisconnect(ClientControlUID, ClientID);

                            if (iret != 0)
                            {
                                _disconnecting_fail = true;
                            }
                        });

                    }
                }

            }
        }

        /// <summary>
        /// Marks the card as disconnecting. It disconnects only when a client id has been assigned
        /// and the link is up.
        /// </summary>
        public void CloseandReleaseAllStream(bool iskicked = false)
        {
            if (mybeamopclient != null)
            {
                Disconnecting = true;
                IsStartButtonVisible = false;
                ClientStatus = "Disconnecting";
                StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "CloseandReleaseAllStream");

                if (ClientID != 0)
                {
                    if (IsConnected)
                    {
                        mybeamopclient.ManagedDisconnect(ClientControlUID, ClientID);
                    }
                }


            }
        }

        /// <summary>
        /// Closes the given stream, normally the single remote-view id kept in AppSettings.
        /// </summary>
        public void CloseRemoteViewStream(BeamOp.ManagedContentID rvid)
        {
            if (mybeamopclient != null)
            {
                mybeamopclient.ManagedCloseStream(rvid);
            }
        }

        #endregion

        //Close ClientControl, and release CID, Beamop Handler and BeamOp.
        public void ClientControlClosing_Execute()
        {

            // Detaching before nulling the field stops further SDK events from reaching this card.
            // Later calls see a null client and skip their SDK work.
            if (mybeamopclient != null)
            {
                mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;
                mybeamopclient = null;
                // Its ticks call the client: they end with it.
                _WindowHwndTimer.Stop();

                if (StreamMap != null)
                {
                    StreamMap.Clear();
                }
            }
        }

        public bool ClientControlClosing_CanExecute()
        {
            return true;
        }



        /// <summary>
        /// Collapsing the card is allowed only while connected; otherwise it is forced open.
        /// </summary>
        public void ShrinkConnectedDeviceUI_Execute()
        {
            if (IsConnected)
            {
                IsShrink = !IsShrink;
            }
            else
            {
                IsShrink = false;
            }

        }

        public bool ShrinkConnectedDeviceUI_CanExecute()
        {
            return true;
        }

        public ProtoVerCompare ComparewithDeviceProtoVer(string dll_ver_major)
        {


            Regex PVersion = new Regex(@"(\d+)\.(\d+)\.(\d+)\.(\d+)$");
            ProtoVerCompare result = ProtoVerCompare.INFO_MISSED;


            string deviceprotoversionmajor = string.Empty;

            if (ProtoVer == null)
            {
                return result;
            }

            if (PVersion.IsMatch(ProtoVer))
            {
                deviceprotoversionmajor = ProtoVer.Split('.')[0];
            }
            else
            {
                return result;
            }

            int device_major = Convert.ToInt32(deviceprotoversionmajor);
            // dll_ver_major must be a decimal integer string, or Convert.ToInt32 throws.
            int dllmajorver = Convert.ToInt32(dll_ver_major);

            if (device_major > dllmajorver)
            {
                result = ProtoVerCompare.UPDATE_APP;
            }
            else if (device_major < dllmajorver)
            {
                result = ProtoVerCompare.UPDATE_WPS;
            }
            else if (device_major == dllmajorver)
            {
                result = ProtoVerCompare.OK;
            }

            return result;

        }

        //Connect button Pressed, connects when disconnected and disconnects when connected
        public async Task Connect_Execute()
        {
            // Toggles the connection: it connects when disconnected and disconnects when
            // connected.
            IsAbnormalDisconnect = false;
            _isCancelConnect = false;

            SendBlurMsg(true);

            if (!IsConnected)
            {
                IsConnecting = true;

                // The same 8-entry check as in ConnectManualDevice.
                if (AppSettings.Instance.ConnectList.Count() == 8)
                {
                    await Task.Factory.StartNew(() =>
                    {
                        // The warning is sent from a pool thread, and the method waits for that
                        // send before removing the blur.
                        ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "Connect_Execute"));
                    });

                    if (BlurStatus)
                    {
                        SendBlurMsg(false);
                    }

                    IsConnecting = false;
                    return;
                }

                string ip = IpAddrv4;
                ushort port = Port;
                string macaddr = MacAddr;
                string uid = ClientControlUID;

                Disconnecting = false;
                IsShrink = false;
                _isCancelConnect = false;

                string hostname = Properties.Settings.Default.displayedname;
                if (string.IsNullOrEmpty(hostname))
                {
                    hostname = GetAccountFullName.GetUserNameFromWTS();
                }

                FailReason = ManagedResults.BEAMOP_SUCCESS;

                _is_fail_reason_updated = false;

                ConnectResult = 0;

                ClientStatus = "Connecting";
                StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "Connect_Execute");

                if (mybeamopclient != null)
                {
                    mybeamopclient.ManagedLogOp(3);

                    // Favorites and discovered devices connect with their UID, and a manual device
                    // without a MAC connects with its IP as the identifier. Task.FromResult does
                    // not move the call off this thread, so ManagedConnect runs to completion
                    // before the await. The outcome arrives later as OnWillConnectTo,
                    // OnSetPinCodeConfig and OnLoggedIn events.
                    if (IsFavorite)
                    {
                        await Task.FromResult(mybeamopclient.ManagedConnect(ip, port, hostname, uid));
                    }
                    else if (ManualCreated)
                    {
                        if (macaddr != "")
                        {
                            await Task.FromResult(mybeamopclient.ManagedConnect(ip, port, hostname, uid));
                        }
                        else
                        {
                            await Task.FromResult(mybeamopclient.ManagedConnect(ip, port, hostname, ip));
                        }
                    }
                    else
                    {
                        await Task.FromResult(mybeamopclient.ManagedConnect(ip, port, hostname, uid));
                    }
                }
            }
            else
            {
                if (mybeamopclient != null)
                {
                    Disconnecting = true;
                    IsStartButtonVisible = false;
                    ClientStatus = "Disconnecting";
                    StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "Connect_Execute");

                    FailReason = ManagedResults.BEAMOP_SUCCESS;
                    // If this card owns the remote view, the stream is closed and the viewer is
                    // told to stop before the link goes down.
                    if (AppSettings.Instance.RemoteViewContentID.cid == ClientID)
                    {
                        CloseRemoteViewStream(AppSettings.Instance.RemoteViewContentID);
                        if (FindRemoteViewWindow())
                        {
                            SendNotificationMessage(true, "StopRVStreamUnexpected", NotificationMessage.eMsgType.eBoolean);
                        }
                    }

                    // Capture is reset to the desktop, so the next connect starts as a screen
                    // share.
                    int iRet = mybeamopclient.ManagedStopSource(CID.sid);
                    WinHandle = User32.GetDesktopWindow();
                    mybeamopclient.ManagedChangeTargetWindow(WinHandle, CID.sid);
                    StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_SCREEN;

                    _disconnecting_fail = false;

                    mybeamopclient.ManagedLogOp(5);

                    // The disconnect runs on a pool thread. A non-zero result sets
                    // _disconnecting_fail, and the disconnect is retried by MAC when
                    // OnUpdateServerInformations next arrives.
                    await Task.Factory.StartNew(() =>
                    {
                        int iret = mybeamopclient.ManagedDisconnect(ClientControlUID, ClientID);

                        if (iret != 0)
                        {
                            _disconnecting_fail = true;
                        }
                    });
                }
            }
        }

        public bool Connect_CanExecute()
        {
            return true;
        }

        public void ShowHiddenMenuCmd_Execute()
        {
            IsLeftMenuShow = !IsLeftMenuShow;
        }

        public bool ShowHiddenMenuCmd_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Polls IsCreated every 50 ms, at most 20 times, so it gives up after about one second
        /// without reporting anything. Callers test IsCreated afterwards.
        /// </summary>
        public async Task WaitStreamIsCreated()
        {
            int timeout = 20;

            while (!IsCreated && timeout > 0)
            {
                await Task.Delay(50);

                if (IsCreated)
                {
                    break;
                }

                timeout--;
            }
        }

        //Start button Pressed 
        public async Task Start_Execute()
        {
            // Returns at once while a stream is being created, a start is in progress, or the
            // device is locked.
            if (IsCreating || IsStarting || IsLocked)
                return;

            IsStarting = true;

            if (mybeamopclient != null)
            {
                // Without a stream, one is created first. DefaultCaptureCmd is async void, so
                // awaiting this task does not wait for creation; WaitStreamIsCreated covers that
                // gap.
                if (!IsCreated)
                {
                    await Task.Factory.StartNew(() =>
                    {
                        // A screen share first needs metadata from the source engine. A failure
                        // warns, clears the busy flags and skips creation, so IsCreated stays
                        // false and nothing below starts.
                        if (WinHandle.ToInt64() == User32.GetDesktopWindow().ToInt64())
                        {
                            int ret = WaitGetMetadata(WinHandle);

                            if (ret != (int)ManagedResults.BEAMOP_SUCCESS)
                            {
                                ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "Start_Execute"), ret));
                                IsStarting = false;
                                IsCreating = false;
                                return;
                            }
                        }

                        DefaultCaptureCmd();
                    });

                    await WaitStreamIsCreated();
                }


                // IsStarted is not set here. It follows when the SDK raises OnStreamStarted for
                // the send stream, and start failures come back as OnStartStreamFailed.
                if (!IsStarted && IsCreated)
                {

                    // A minimized target is restored first, and a handle that no longer exists
                    // falls back to the desktop.
                    if (WinHandle != User32.GetDesktopWindow() && User32.IsIconic(WinHandle))
                    {
                        BringWindowToFront(WinHandle);
                    }

                    if (!User32.IsWindow(WinHandle))
                    {
                        WinHandle = User32.GetDesktopWindow();
                    }

                    // The source is stopped and pointed at the current target before starting, so
                    // the stream starts on WinHandle.
                    mybeamopclient.ManagedStopSource(CID.sid);
                    mybeamopclient.ManagedChangeTargetWindow(WinHandle, CID.sid);

                    byte layout = (byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE;

                    // A pending command-line request for this IP picks the layout: 0 gives wide, 1
                    // gives tall, and any other value keeps wide. Both settings are then cleared
                    // and saved, so they apply to one start only.
                    if (IpAddrv4 == Properties.Settings.Default.cmdlineip)
                    {
                        if (Properties.Settings.Default.cmdlinelayout >= 0)
                        {
                            if (Properties.Settings.Default.cmdlinelayout == 0)
                            {
                                layout = (byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE;
                            }

                            if (Properties.Settings.Default.cmdlinelayout == 1)
                            {
                                layout = (byte)ManagedStreamLayout.BEAMOP_LAYOUT_TALL;
                            }

                            Properties.Settings.Default.cmdlinelayout = -1;
                        }

                        Properties.Settings.Default.cmdlineip = string.Empty;
                        Properties.Settings.Default.Save();

                    }

                    mybeamopclient.ManagedLogOp(6);
                    int ret = await Task.FromResult(mybeamopclient.ManagedStartStream(layout, CID));

                }

                // After a target change on a running stream, Start means resume and re-layout. A
                // paused stream resumes, tall when the device shows a single view or full screen,
                // and a hidden one gets auto layout. IsSourceChanged is then cleared and the
                // method returns.
                if (IsStarted && IsSourceChanged)
                {

                    if (IsPaused)
                    {
                        if (NumofView == 1 || Position == ManagedPresentationPositon.BEAMOP_POSITION_FULL)
                        {
                            mybeamopclient.ManagedLogOp(9);
                            await Task.FromResult(mybeamopclient.ManagedResumeStream(CID, (byte)ManagedStreamLayout.BEAMOP_LAYOUT_TALL));
                        }
                        else
                        {
                            mybeamopclient.ManagedLogOp(9);
                            await Task.FromResult(mybeamopclient.ManagedResumeStream(CID));
                        }

                    }

                    if (IsHide)
                    {
                        mybeamopclient.ManagedLogOp(13);

                        await Task.FromResult(mybeamopclient.ManagedSetStreamAutoLayout(CID.cid, CID.sid));

                    }

                    IsSourceChanged = false;

                    return;
                }

                // With the stream running, the current Start image decides the action: the pause
                // image pauses and the play image resumes.
                if (IsStarted)
                {
                    if (StartButtonActiveImageSource == PauseButtonActiveSource)
                    {
                        // A whole-screen pause is not sent here. OnPauseButtonPressed is raised
                        // instead, and HandleMessage sends the pause when the minimize message
                        // arrives while IsWaitingMinimized is set.
                        if (WinHandle.ToInt64() == User32.GetDesktopWindow().ToInt64())
                        {
                            IsWaitingMinimized = true;
                            SendNotificationMessage(1, "OnPauseButtonPressed", NotificationMessage.eMsgType.eInt);
                        }
                        else
                        {
                            mybeamopclient.ManagedLogOp(8);
                            await Task.FromResult(mybeamopclient.ManagedPauseStream(CID));
                        }

                    }
                    else if (StartButtonActiveImageSource == PlayButtonActiveSource)
                    {
                        if (!IsSourceChanged)
                        {
                            // A single view or the full-screen position resumes with the tall
                            // layout. Otherwise the device keeps its current layout.
                            if (NumofView == 1 || Position == ManagedPresentationPositon.BEAMOP_POSITION_FULL)
                            {
                                mybeamopclient.ManagedLogOp(9);
                                await Task.FromResult(mybeamopclient.ManagedResumeStream(CID, (byte)ManagedStreamLayout.BEAMOP_LAYOUT_TALL));
                            }
                            else
                            {
                                mybeamopclient.ManagedLogOp(9);
                                await Task.FromResult(mybeamopclient.ManagedResumeStream(CID));
                            }
                        }
                        else if (WinHandle != User32.GetDesktopWindow() && IsSourceChanged)
                        {
                            // Replays the new window source. On failure the stream is stopped, the
                            // target falls back to the desktop and a warning is shown.
                            int iRet = mybeamopclient.ManagedPlaySource(CID.sid);

                            if (iRet != (int)ManagedResults.BEAMOP_SUCCESS)
                            {
                                mybeamopclient.ManagedStopStream(CID);
                                IsCreating = false;
                                IsStarting = false;
                                WinHandle = User32.GetDesktopWindow();

                                await Task.Factory.StartNew(() =>
                                {
                                    ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "Start_Execute"), iRet));
                                });

                                return;
                            }

                        }
                        else
                        {
                            if (NumofView == 1 || Position == ManagedPresentationPositon.BEAMOP_POSITION_FULL)
                            {
                                mybeamopclient.ManagedLogOp(9);
                                await Task.FromResult(mybeamopclient.ManagedResumeStream(CID, (byte)ManagedStreamLayout.BEAMOP_LAYOUT_TALL));
                            }
                            else
                            {
                                mybeamopclient.ManagedLogOp(9);
                                await Task.FromResult(mybeamopclient.ManagedResumeStream(CID));
                            }
                        }
                    }
                }
            }

        }

        public bool Start_CanExecute()
        {
            return true;
        }

        public async Task Stop_Execute()
        {
            // IsStopping is cleared later by the IsStarted or IsPaused handler.
            IsStopping = true;

            if (mybeamopclient != null)
            {


                if (IsStarted)
                {
                    mybeamopclient.ManagedLogOp(7);
                    await Task.FromResult(mybeamopclient.ManagedStopStream(CID));

                    // Unless the device has the stream minimized, auto layout is requested after
                    // stopping.
                    if (!IsHide)
                    {
                        mybeamopclient.ManagedLogOp(13);

                        await Task.FromResult(mybeamopclient.ManagedSetStreamAutoLayout(ClientID, CID.sid));
                    }


                    // A window share also stops its 100 ms monitor timer.
                    if (WinHandle != User32.GetDesktopWindow())
                    {
                        if (_WindowHwndTimer.IsEnabled)
                        {
                            _WindowHwndTimer.Stop();
                        }

                    }
                }
            }
        }

        public bool Stop_CanExecute()
        {
            return true;
        }

        public async Task FullScreen_Execute()
        {
            // Returns early while a stream is being created, a toggle is already pending, or an
            // overlay is up. The Position handler clears IsFullScreening when the device reports
            // the new layout.
            if (IsCreating || IsFullScreening || BlurStatus)
                return;

            IsFullScreening = true;

            if (mybeamopclient != null)
            {
                if (IsStarted)
                {
                    // Toggles on the current Position: any position except full screen goes to
                    // full screen, and full screen goes back to auto layout.
                    if (Position != ManagedPresentationPositon.BEAMOP_POSITION_FULL)
                    {
                        mybeamopclient.ManagedLogOp(12);
                        await Task.FromResult(mybeamopclient.ManagedSetStreamFullScreen(CID.cid, CID.sid));
                    }
                    else
                    {
                        mybeamopclient.ManagedLogOp(13);
                        await Task.FromResult(mybeamopclient.ManagedSetStreamAutoLayout(CID.cid, CID.sid));
                    }
                }
            }
        }

        public bool FullScreen_CanExecute()
        {
            return true;
        }

        public async Task Mute_Execute()
        {
            // This only sends the request; IsMuted changes when OnStreamMuted or OnStreamUnmuted
            // arrives.
            if (IsLocked)
            {
                return;
            }

            if (IsMuted)
            {
                mybeamopclient.ManagedLogOp(11);
                await Task.FromResult(mybeamopclient.ManagedUnmuteStream(CID));
            }
            else
            {
                mybeamopclient.ManagedLogOp(10);
                await Task.FromResult(mybeamopclient.ManagedMuteStream(CID));
            }

        }

        public bool Mute_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Toggles this device in the bookmark list, matched by MacAddr. The list is written back
        /// through MyBeamOpClient.Instance.Bookmark, a re-sort of the device list is requested, and
        /// the SDK is told on a pool thread.
        /// </summary>
        public async Task AddFavoriteExecute()
        {
            if (IsCreating || BlurStatus) return;

            Window mainWin = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow);

            MainViewModel viewmodel = (MainViewModel)mainWin.DataContext;

            if (viewmodel.IsShowFavotireOnly)
                return;

            List<String> connectlist = AppSettings.Instance.ConnectList;

            // FindIndex returns -1 when the MAC is not bookmarked, which leads to the add branch.
            int index = mybeamopclient.Bookmark.BookmarkList.FindIndex(item => item.MAC == MacAddr);
            if (index != -1)
            {
                IsFavorite = false;
                Bookmark bookmark = mybeamopclient.Bookmark;
                bookmark.BookmarkList.RemoveAt(index);
                MyBeamOpClient.Instance.Bookmark = bookmark;

                await Task.Run(() =>
                {
                    Task.Delay(10);
                    SendNotificationMessage(true, "SortDeviceList", NotificationMessage.eMsgType.eBoolean);
                });

                if (mybeamopclient != null)
                {
                    mybeamopclient.ManagedLogOp(2);
                    await Task.Factory.StartNew(() => mybeamopclient.ManagedUnBookmark(ClientControlUID));
                }

                // An unbookmarked device that is offline and absent from the connected list has
                // its card removed by UID.
                if (!connectlist.Exists(x => x == MacAddr))
                {
                    if (ClientStatus == "Offline")
                    {
                        SendNotificationMessage(ClientControlUID, "RemoveDeviceByUID", NotificationMessage.eMsgType.eString);
                    }
                }

            }
            else
            {
                IsFavorite = true;

                DeviceInfo info = new DeviceInfo();
                info.MAC = MacAddr;
                info.IP = IpAddrv4;
                info.NAME = DeviceName;

                Bookmark bookmark = mybeamopclient.Bookmark;
                bookmark.BookmarkList.Add(info);
                MyBeamOpClient.Instance.Bookmark = bookmark;

                // The sort request is sent from a pool thread after a 10 ms wait.
                await Task.Run(async () =>
                {
                    await Task.Delay(10);
                    SendNotificationMessage(true, "SortDeviceList", NotificationMessage.eMsgType.eBoolean);
                });

                if (mybeamopclient != null)
                {
                    mybeamopclient.ManagedLogOp(1);

                    await Task.Factory.StartNew(() => mybeamopclient.ManagedBookmark(ClientControlUID));
                }

            }
        }

        public bool AddFavorite_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Creates the send stream once connected. A screen target must pass the metadata request
        /// first. A window target has its size read and gets a window stream of that size, and if
        /// the window cannot be queried, ChangeContentSource falls back to the desktop. Success
        /// shows up later as OnStreamOpened. Being async void, this method cannot be awaited.
        /// </summary>
        public async void DefaultCaptureCmd() //Create Stream
        {
            if (mybeamopclient != null)
            {
                if (IsConnected && !IsCreated)
                {
                    await Task.Run(async () =>
                    {
                        if (WinHandle.ToInt64() == User32.GetDesktopWindow().ToInt64())
                        {
                            int ret = WaitGetMetadata(WinHandle);

                            if (ret != (int)ManagedResults.BEAMOP_SUCCESS)
                            {
                                await Task.Factory.StartNew(() =>
                                {
                                    ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "DefaultCaptureCmd"), ret));
                                    IsCreated = false;
                                });

                            }
                            else
                            {
                                StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_SCREEN;
                                CreateStream("SCREEN", true);
                            }
                        }
                        else
                        {
                            StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_WINDOW;
                            WindowCaptureProperty szProperty = new WindowCaptureProperty { hwnd = WinHandle };
                            WindowCaptureProperty posProperty = new WindowCaptureProperty { hwnd = WinHandle };

                            bool bRet = mybeamopclient.ManagedGetCaptureWindowProperty(WinHandle, szProperty, posProperty);

                            if (bRet)
                            {
                                await Task.FromResult(CreateWindowSharingStream("WINDOW", szProperty, false));
                            }
                            else
                            {
                                await ChangeContentSource(User32.GetDesktopWindow());
                            }
                        }
                    });

                }
            }
        }

        /// <summary>
        /// IsCreating stays true while the window picker is open, because the pool-thread call
        /// blocks until the dialog closes. FullScreen, AddFavorite and RemoteView return early in
        /// the meantime.
        /// </summary>
        public async Task WindowCapture_Execute()
        {
            if (IsCreating)
                return;

            IsCreating = true;

            if (mybeamopclient != null)
            {

                mybeamopclient.ManagedLogOp(17);
                await Task.Factory.StartNew(() => ShowWindowCaptureWindow());
            }

            IsCreating = false;

        }

        public bool WindowCapture_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens a remote view of the device's screen. The active remote view is tracked as a
        /// single id in AppSettings.RemoteViewContentID.
        /// </summary>
        public async Task RemoteView_Execute()
        {

            if (mybeamopclient != null)
            {
                mybeamopclient.ManagedLogOp(14);
            }

            if (IsCreating || BlurStatus)
                return;

            if (_is_remote_view_botton_pressed) return;


            // Re-arms the debounce: for one second after a click, further clicks return early.
            DispatcherTimer _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += (sender, args) =>
            {
                _is_remote_view_botton_pressed = false;
                _timer.Stop();
            };
            _timer.Start();
            _is_remote_view_botton_pressed = true;


            IsCreating = true;

            // This device already has a live remote view shown in an open window, so there is
            // nothing to do.
            if (AppSettings.Instance.RemoteViewContentID.cid == ClientID
                && AppSettings.Instance.RemoteViewContentID.sid != 0 && FindRemoteViewWindow())
            {
                IsCreating = false;
                return;
            }

            if (mybeamopclient != null)
            {
                // Another remote view is active: the viewer is notified and that stream is closed
                // before the new one is created.
                if (AppSettings.Instance.RemoteViewContentID.cid != 0 || AppSettings.Instance.RemoteViewContentID.sid != 0)
                {
                    SendNotificationMessage(true, "StartRVStreambyServer", NotificationMessage.eMsgType.eBoolean);
                    await Task.Factory.StartNew(() => CloseRemoteViewStream(AppSettings.Instance.RemoteViewContentID));
                }

                // Creates a 1920x1080 receive stream. OnStreamOpened with direction RECV then
                // records RVID and starts the stream.
                await Task.FromResult(ManagedCreateRemoteStream("RemoteView"));

                // The window opens right after the create call, before the receive stream has
                // started.
                ShowRemoteViewWindow(DeviceName);

                BeamOpProperty prop = new BeamOpProperty { PropertyName = "UpdateRVDeviceName", DeviceName = DeviceName };
                mybeamopclient.NotifyBeamOpPropertyChange = prop;
            }

            IsCreating = false;
        }

        public bool RemoteView_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Forwards a fixed JSON method request to the device over the send stream CID.
        /// </summary>
        public async Task DropToast_Execute()
        {
            if (BlurStatus)
            {
                return;
            }

            if (mybeamopclient != null)
            {
                mybeamopclient.ManagedForwardMessage(CID, "{\"method\":\"ToastReceiverInfo\"}");
            }
        }

        public bool DropToast_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Reopens the remote-view window for a matching client id, then tells the client and other
        /// listeners the device name.
        /// </summary>
        public void StartRemoteView(uint clientid)
        {

            if (ClientID != clientid) return;

            IsCreating = true;

            if (mybeamopclient != null)
            {
                ShowRemoteViewWindow(DeviceName);

                BeamOpProperty prop = new BeamOpProperty { PropertyName = "UpdateRVDeviceName", DeviceName = DeviceName };
                mybeamopclient.NotifyBeamOpPropertyChange = prop;

                SendNotificationMessage(DeviceName, "UpdateRVDeviceName", NotificationMessage.eMsgType.eString);
            }
        }

        /// <summary>
        /// Standard dispose pattern. Detaching from the shared client happens only on the Dispose
        /// path, and the flag makes repeated calls no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (mybeamopclient != null)
                    {
                        // The client is the program's one shared SDK client: only this card lets go of it.
                        mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;
                        mybeamopclient = null;
                    }
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Builds a 16-bit random value from a 14-bit draw and a 2-bit draw. rand.Next(16384)
        /// &lt;&lt; 2 gives 0 to 65532 in steps of 4, and | rand.Next(4) fills the two low bits, so
        /// 16383 and 3 give 65535.
        /// </summary>
        private static uint rnd16()
        {
            return (uint)(rand.Next(16384) << 2 | rand.Next(4));
        }

        /// <summary>
        /// Whole seconds since the Unix epoch in UTC. Convert.ToUInt32 rounds the double to the
        /// nearest integer and throws OverflowException if the value does not fit.
        /// </summary>
        private static uint getTimeStamp()
        {
            return Convert.ToUInt32(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
        }

        /// <summary>
        /// Callback from the login dialog. A code of "@" abandons the login: status returns to
        /// Standby, the connect flags are cleared and the device is disconnected. Any other string
        /// is sent as the login code.
        /// </summary>
        private void CallBack(string logincode)
        {
            LoginCode = logincode;

            if (LoginCode == "@")
            {

                SendBlurMsg(false);
                ClientStatus = "Standby";
                StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "CallBack");
                ConnectResult = 0;
                IsConnecting = false;
                IsLoginCodeWindowEnable = false;
                _loginCodeWinStatus = String.Empty;
                _is_fail_reason_updated = false;

                IsStartButtonVisible = false;

                FailReason = ManagedResults.BEAMOP_SUCCESS;

                if (mybeamopclient != null)
                {
                    Disconnecting = true;
                    mybeamopclient.ManagedLogOp(5);
                    mybeamopclient.ManagedDisconnect(ClientControlUID, ClientID);
                }

                if (!MainUIVisible)
                {
                    // When the main UI is hidden, the abandoned login is recorded in the result
                    // file with code -2.
                    WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, -2);
                    if (IsFromCommandLine)
                    {
                        IsFromCommandLine = false;
                    }
                }
            }
            else //send login code
            {

                if (mybeamopclient != null)
                {
                    string hostname = Properties.Settings.Default.displayedname;
                    string cmdLineUserName = Properties.Settings.Default.cmdlineusername;

                    // A stored command-line user name that differs from the display name wins for
                    // this login, and the display name is stored in its place. Display "A" with
                    // command-line "B" logs in as "B" and leaves cmdlineusername as "A". The
                    // setting is not saved here.
                    if (hostname != cmdLineUserName && cmdLineUserName != string.Empty)
                    {

                        Properties.Settings.Default.cmdlineusername = hostname;


                        hostname = cmdLineUserName;
                    }

                    if (string.IsNullOrEmpty(hostname))
                    {
                        hostname = GetAccountFullName.GetUserNameFromWTS();
                    }

                    mybeamopclient.ManagedLogOp(4);
                    mybeamopclient.ManagedLogIn(ClientControlUID, hostname, logincode, (ushort)logincode.Length);
                }

            }
        }

        /// <summary>
        /// Copies the mute flag into ClientControl.IsMuteProperty on the UI thread; Invoke blocks
        /// until that is done.
        /// </summary>
        private void SaveMuteStatus(bool bMute)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.SetValue(ClientControl.IsMuteProperty, bMute);
            }));
        }

        /// <summary>
        /// Asks listeners, by message, to show this device.
        /// </summary>
        private void SetDeviceVisible()
        {
            SendNotificationMessage(true, "SetDeviceVisible", NotificationMessage.eMsgType.eBoolean);
        }

        private void SetDeviceInVisible()
        {
            SendNotificationMessage(true, "SetDeviceInVisible", NotificationMessage.eMsgType.eBoolean);
        }

        /// <summary>
        /// Publishes the UID and client-id pair so listeners can map the card to its SDK client.
        /// </summary>
        private void SetClientID(uint cid)
        {
            Tuple<string, uint> pt = new Tuple<string, uint>(ClientControlUID, cid);
            SendNotificationMessage(pt, "SetClientID", NotificationMessage.eMsgType.eTuple);
        }

        /// <summary>
        /// Reads the mute flag back from the same property on the UI thread.
        /// </summary>
        private void RestoreMuteStatus()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                IsMuted = (bool)this.GetValue(ClientControl.IsMuteProperty);
            }));
        }


        #region ProtoConvert



        /// <summary>
        /// The kick-out text is formatted with the device name.
        /// </summary>
        private void ShowKickMsg()
        {
            string str = string.Format(TryParseResource("KICK_OUT", "ShowKickMsg"), DeviceName);
            ShowWarningWindow(WarningMsgWinType.Warning, str);
        }

        /// <summary>
        /// Resets the card after an unexpected drop. The remote viewer is told to stop right away.
        /// A pool task clears IsStarted, waits three seconds, then closes the remote-view window
        /// and removes the send stream id from the map.
        /// </summary>
        private void ShowAbnormalDisconnectMsg()
        {
            ClientStatus = "Standby";
            StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "ShowAbnormalDisconnectMsg");
            if (AppSettings.Instance.RemoteViewContentID.cid == ClientID)
            {

                if (FindRemoteViewWindow())
                {
                    SendNotificationMessage(true, "StopRVStreamUnexpected", NotificationMessage.eMsgType.eBoolean);
                }
            }

            Task.Factory.StartNew(() =>
            {
                IsStarted = false;

                Thread.Sleep(3000);

                if (AppSettings.Instance.RemoteViewContentID.cid == ClientID)
                {
                    CloseRemoteViewWindow();
                }

                if (StreamMap != null)
                {
                    if (StreamMap.ContainsKey(CID.sid))
                    {
                        StreamMap.Remove(CID.sid);
                    }
                }
            });

            ShowWarningWindow(WarningMsgWinType.Error, TryParseResource("DEVICE_DISCONNECTED_UNEXPECTEDLY", "ShowAbnormalDisconnectMsg"));

            // Resetting the flag re-enters the handler, whose false branch does nothing.
            IsAbnormalDisconnect = false;
        }

        /// <summary>
        /// Reacts to this instance's own property changes. Each case reads the new value by
        /// reflection, so the name must be a public property of this class. Setters called here
        /// raise further changes that re-enter this method, while fields set directly, such as
        /// _is_started or _is_connecting, do not.
        /// </summary>
        private async void OnClientControlViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsClosing)
                return;

            object propertyValue = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);

            switch (e.PropertyName)
            {
                case "StreamSource":
                    break;

                case "ClientStatus":

                    // An empty status is not pushed to the control.
                    if (String.IsNullOrEmpty((string)propertyValue))
                    {
                        return;
                    }


                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.SetValue(ClientControl.ClientStatusProperty, (string)propertyValue);
                    }));


                    break;

                case "IsFavorite":

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.SetValue(ClientControl.IsFavoriteProperty, (bool)propertyValue);
                    }));

                    break;


                case "IsMuted":

                    if ((bool)propertyValue) // true --> muted
                    {
                        // While locked, the click image equals the active image, so a press shows
                        // nothing.
                        if (IsLocked)
                        {
                            MuteButtonActiveImageSource = MuteButtonActiveSource;
                            MuteButtonClickImageSource = MuteButtonActiveSource;
                        }
                        else
                        {
                            MuteButtonActiveImageSource = MuteButtonActiveSource;
                            MuteButtonClickImageSource = MuteButtonClickSource;
                        }

                    }
                    else //false -->unmute
                    {
                        if (IsLocked)
                        {
                            MuteButtonActiveImageSource = UnMuteButtonActiveSource;
                            MuteButtonClickImageSource = UnMuteButtonActiveSource;
                        }
                        else
                        {
                            MuteButtonActiveImageSource = UnMuteButtonActiveSource;
                            MuteButtonClickImageSource = UnMuteButtonClickSource;
                        }
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.SetValue(ClientControl.IsMuteProperty, (bool)propertyValue);
                    }));

                    break;

                case "DeviceName":
                    if (String.IsNullOrEmpty((string)propertyValue))
                    {
                        return;
                    }

                    // Marks the card a favorite if its MAC is bookmarked. The field is set
                    // directly, so no change is raised.
                    Bookmark bookmark = mybeamopclient.Bookmark;

                    DeviceInfo info = bookmark.BookmarkList.Find(device => device.MAC == MacAddr);

                    if (info != null)
                    {
                        _is_favorite = true;
                    }

                    break;

                case "IsLoginCode":

                    // A login-code request enables the login window; a false value is ignored
                    // here.
                    if (!(bool)propertyValue)
                    {
                        return;
                    }

                    IsLoginCodeWindowEnable = true;

                    break;

                case "IsLoginCodeWindowEnable":
                    if ((bool)propertyValue)
                        break;

                    CloseLoginCodeWindow();
                    break;
                case "IsCreated":

                    // Stream created: the card shows Connected with a Start button and may start
                    // at once.
                    if ((bool)propertyValue)
                    {
                        ClientStatus = "Connected";
                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnClientControlViewModelPropertyChanged");

                        IsStartButtonVisible = true;
                        IsCreating = false;

                        SetButtonsImageResource(IsLocked);

                        // Auto start follows the autoproject setting, unless a command-line
                        // request for this IP is pending; then that request's own flag decides.
                        // The flag is one-shot. When it says no, the pending IP is dropped and a
                        // no-error result is written.
                        bool autoStart = Properties.Settings.Default.autoproject;

                        if (IpAddrv4 == Properties.Settings.Default.cmdlineip)
                        {
                            autoStart = Properties.Settings.Default.cmdlineautoproject;
                            if (!autoStart)
                            {
                                Properties.Settings.Default.cmdlineip = string.Empty;
                                IsFromCommandLine = false;

                                WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.NOERROR));

                            }
                            Properties.Settings.Default.cmdlineautoproject = false;
                            Properties.Settings.Default.Save();
                        }

                        // A locked device cannot auto start. A pending command-line request
                        // records Locked, the moderator warning is shown, and the pending IP is
                        // cleared.
                        if (IsLocked & autoStart)
                        {
                            if (IsFromCommandLine)
                            {
                                WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.Locked));
                                IsFromCommandLine = false;

                            }

                            ShowModeratorMsg();
                            Properties.Settings.Default.cmdlineip = string.Empty;
                            Properties.Settings.Default.Save();
                            return;
                        }

                        // Otherwise the stream starts when auto start is on, or when a target
                        // change arrived before the stream existed.
                        if (autoStart && !IsLocked)
                        {
                            await Start_Execute();
                        }
                        else if (IsSourceChanged)
                        {
                            await Start_Execute();
                        }

                        if (BlurStatus)
                        {
                            SendBlurMsg(false);
                        }

                    }
                    else
                    {
                        // If the stream is gone while projecting, or without a disconnect in
                        // progress, the card disconnects and waits, unless IsKicked or
                        // IsMaximumDeviceReached is set. During a disconnect with no stream
                        // running, it only waits and then returns.
                        if (IsStarted || !Disconnecting)
                        {
                            if (mybeamopclient != null && !IsKicked && !IsMaximumDeviceReached)
                            {
                                // Waits until OnDisconnected clears IsConnected; _is_started is
                                // then cleared directly, without raising a change.
                                await WaitManagedDisconnect();
                                _is_started = false;
                            }
                        }
                        else
                        {
                            if (mybeamopclient != null && Disconnecting)
                            {
                                await WaitManagedDisconnect();
                                return;
                            }
                        }

                        StreamSource = default(BeamOp.ManagedStreamSourceType);

                        if (IsMaximumDeviceReached)
                        {
                            IsMaximumDeviceReached = false;
                        }
                    }

                    // && binds before ||. The blur is removed when (blurred and autoproject is
                    // off) or locked, and never while connecting.
                    if ((BlurStatus && !Properties.Settings.Default.autoproject || IsLocked) && !IsConnecting)
                    {
                        SendBlurMsg(false);
                    }

                    break;
 
                case "IsAbnormalDisconnect":

                    if ((bool)propertyValue)
                    {

                        // The target is reset, the link dropped, a result with code -7 written for
                        // this IP, and the warning shown.
                        WinHandle = User32.GetDesktopWindow();
                        mybeamopclient.ManagedLogOp(5);
                        mybeamopclient.ManagedDisconnect(ClientControlUID, ClientID);
                        WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, -7);
                        ShowAbnormalDisconnectMsg();
                    }

                    break;

                case "IsConnected":
                    // Logged in: the busy fields are cleared without notification, and stream
                    // creation begins.
                    if ((bool)propertyValue)
                    {
                        ClientStatus = "Connected";
                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnClientControlViewModelPropertyChanged");

                        _is_connecting = false;
                        _disconnecting = false;
                        IsShrink = false;

                        IsStarting = false;

                        if (!IsDeviceVisible)
                        {
                            SetDeviceVisible();
                            IsDeviceVisible = true;
                        }

                        // DefaultCaptureCmd is async void, so this handler continues at once;
                        // IsCreated arrives later with OnStreamOpened.
                        DefaultCaptureCmd();
                    }

                    break;

                case "IsStarted":
                    // Projecting: the play image becomes the pause image, and the Start button is
                    // shown, locked if the device is locked.
                    if ((bool)propertyValue)
                    {
                        IsPaused = false;

                        StartButtonActiveImageSource = PauseButtonActiveSource;
                        StartButtonClickImageSource = PauseButtonClickSource;

                        SetButtonsImageResource(IsLocked);

                        if (IsLocked)
                        {
                            IsStartButtonVisible = true;
                            IsStartButtonLocked = true;

                        }
                        else
                        {
                            IsStartButtonVisible = true;
                            IsStartButtonLocked = false;
                        }

                        //remoteview return true in the beginning of starting
                        if (CID.sid != RVID.sid)
                        {
                            // Status and busy flags change only for the send stream. If the device
                            // has the stream minimized, the capture source is paused and the rest
                            // of this case is skipped, including blur removal and the full-screen
                            // update.
                            ClientStatus = "Projecting";
                            StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnClientControlViewModelPropertyChanged");

                            _is_stopping = false;
                            _is_starting = false;

                            if (mybeamopclient != null)
                            {
                                if (IsHide)
                                {
                                    if (mybeamopclient != null)
                                    {
                                        mybeamopclient.ManagedPauseSource(CID.sid);
                                    }

                                    break;
                                }
                            }
                        }

                        SendBlurMsg(false);


                        // A new target chosen while running is brought to the front and the change
                        // is consumed.
                        if (IsSourceChanged)
                        {
                            BringWindowToFront(WinHandle);
                            IsSourceChanged = false;
                        }
                    }
                    else
                    {
                        // Stopped: the images go back to play and enter-full-screen, the status
                        // shows Disconnecting or Connected, and the mute flag is saved. During a
                        // disconnect, a created stream is also released.
                        IsPaused = false;
                        Position = BeamOp.ManagedPresentationPositon.BEAMOP_POSITION_WIDE;

                        StartButtonActiveImageSource = PlayButtonActiveSource;
                        StartButtonClickImageSource = PlayButtonClickSource;
                        FullScreenButtonActiveImageSource = FScreenButtonActiveSource;
                        FullScreenButtonClickImageSource = FScreenButtonClickSource;

                        SetButtonsImageResource(IsLocked);

                        if (Disconnecting)
                        {
                            ClientStatus = "Disconnecting";
                        }
                        else
                        {
                            ClientStatus = "Connected";
                        }

                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnClientControlViewModelPropertyChanged");

                        _is_starting = false;
                        _is_stopping = false;

                        SaveMuteStatus(IsMuted);

                        if (Disconnecting && IsCreated)
                        {
                            if (mybeamopclient != null)
                            {
                                await WaitManagedReleaseStream(CID);
                            }

                        }


                    }

                    // Full screen is offered only while started. A locked Start button disables
                    // it, more than one view enables it, and a single view leaves it as it was.
                    if (!IsStarted)
                    {
                        IsFullScreenEnabled = false;
                        return;
                    }

                    if (IsStartButtonLocked && IsStarted)
                    {
                        IsFullScreenEnabled = false;
                    }
                    else if (NumofView > 1 && IsStarted)
                    {
                        IsFullScreenEnabled = true;
                    }

                    break;

                case "FailReason":
                    // Needs the extended args from OnPropertyChangedExt. Any non-success reason
                    // returns the card to Standby and closes the login window.
                    PropertyChangedExtendedEventArgs evtargs = (e as PropertyChangedExtendedEventArgs);
                    _is_fail_reason_updated = true;

                    if (evtargs.NewValue != null)
                    {
                        if ((BeamOp.ManagedResults)evtargs.NewValue != ManagedResults.BEAMOP_SUCCESS)
                        {
                            ClientStatus = "Standby";
                            StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnClientControlViewModelPropertyChanged");
                            _is_connecting = false;
                            IsLoginCodeWindowEnable = false;
                        }
                    }

                    break;

                case "IsLocked":

                    // Locking the device forces mute and locks the Start button; unlocking unlocks
                    // it.
                    if ((bool)propertyValue)
                    {

                        IsStartButtonLocked = true;

                        if (!IsMuted)
                        {
                            IsMuted = true;
                        }

                    }
                    else
                    {
                        IsStartButtonLocked = false;
                    }

                    if (IsStartButtonLocked && IsStarted)
                    {
                        IsFullScreenEnabled = false;
                    }
                    else if (NumofView > 1 && IsStarted)
                    {
                        IsFullScreenEnabled = true;
                    }


                    SetButtonsImageResource(IsLocked);

                    break;

                case "IsPaused":
                    // A pause shows the play image and Paused; a resume shows the pause image and
                    // Projecting.
                    if ((bool)propertyValue)
                    {
                        StartButtonActiveImageSource = PlayButtonActiveSource;
                        StartButtonClickImageSource = PlayButtonClickSource;

                        SetButtonsImageResource(IsLocked);

                        ClientStatus = "Paused";
                        _is_starting = false;
                        _is_stopping = false;
                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnClientControlViewModelPropertyChanged");
                    }
                    else
                    {
                        StartButtonActiveImageSource = PauseButtonActiveSource;
                        StartButtonClickImageSource = PauseButtonClickSource;

                        SetButtonsImageResource(IsLocked);

                        ClientStatus = "Projecting";
                        _is_starting = false;
                        _is_stopping = false;
                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnClientControlViewModelPropertyChanged");
                    }
                    break;

                case "Position":

                    // Full screen shows the leave-full-screen images and any other position shows
                    // the enter images. The change also ends the IsFullScreening guard.
                    BeamOp.ManagedPresentationPositon pos = (BeamOp.ManagedPresentationPositon)propertyValue;

                    if (pos == BeamOp.ManagedPresentationPositon.BEAMOP_POSITION_FULL)
                    {
                        FullScreenButtonActiveImageSource = UFScreenButtonActiveSource;
                        FullScreenButtonClickImageSource = UFScreenButtonClickSource;
                    }
                    else
                    {
                        FullScreenButtonActiveImageSource = FScreenButtonActiveSource;
                        FullScreenButtonClickImageSource = FScreenButtonClickSource;
                    }

                    IsFullScreening = false;

                    SetButtonsImageResource(IsLocked);
                    break;

                case "IsStartButtonLocked":

                    // The InvertableBool is converted back to bool to pick the locked or unlocked
                    // image set.
                    if ((bool)(InvertableBool)propertyValue)
                    {
                        SetButtonsImageResource(true);
                    }
                    else
                    {
                        SetButtonsImageResource(false);
                    }
                    break;

                case "IsSourceChanged":
                    // Consuming a source change also ends the starting state.
                    if (!(bool)propertyValue)
                    {
                        IsStarting = false;
                    }

                    break;

                default:
                    break;
            }


        }

        /// <summary>
        /// On a pool thread, brings the main window of the first process with this process's name
        /// to the front, then shows the moderator warning.
        /// </summary>
        private void ShowModeratorMsg()
        {
            Task.Factory.StartNew(() =>
            {
                Process currentproc = Process.GetCurrentProcess();
                Process[] procforegroundapp = Process.GetProcessesByName(currentproc.ProcessName);
                foreach (Process proc in procforegroundapp)
                {
                    IntPtr Hwnd = proc.MainWindowHandle;
                    BringWindowToFront(Hwnd);
                    break;
                }
                ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("MODERATOR_MODE_WARNING", "ShowModeratorMsg"));
            });
        }

        /// <summary>
        /// With bLock true, each button's click image is set equal to its active image, so presses
        /// show no feedback; false restores the distinct click images. The Start and full-screen
        /// buttons keep whichever state their active image shows. The window-sharing button gets
        /// the same pair either way.
        /// </summary>
        private void SetButtonsImageResource(bool bLock)
        {
            if (bLock)
            {
                if (StartButtonActiveImageSource == PlayButtonActiveSource)
                {
                    StartButtonClickImageSource = PlayButtonActiveSource;
                }
                else if (StartButtonActiveImageSource == PauseButtonActiveSource)
                {
                    StartButtonClickImageSource = PauseButtonActiveSource;
                }

                StopButtonActiveImageSource = StopButtonActiveSource;
                StopButtonClickImageSource = StopButtonActiveSource;

                WinSharButtonActiveImageSource = WinSharButtonActiveSource;
                WinSharButtonClickImageSource = WinSharButtonClickSource;

                if (FullScreenButtonActiveImageSource == FScreenButtonActiveSource)
                {
                    FullScreenButtonClickImageSource = FScreenButtonActiveSource;
                }
                else if (FullScreenButtonActiveImageSource == UFScreenButtonActiveSource)
                {
                    FullScreenButtonClickImageSource = UFScreenButtonActiveSource;
                }


                if (IsMuted)
                {
                    MuteButtonActiveImageSource = MuteButtonActiveSource;
                    MuteButtonClickImageSource = MuteButtonActiveSource;
                }
                else
                {
                    MuteButtonActiveImageSource = UnMuteButtonActiveSource;
                    MuteButtonClickImageSource = UnMuteButtonActiveSource;
                }
            }
            else
            {
                if (StartButtonActiveImageSource == PlayButtonActiveSource)
                {
                    StartButtonClickImageSource = PlayButtonClickSource;
                }
                else if (StartButtonActiveImageSource == PauseButtonActiveSource)
                {
                    StartButtonClickImageSource = PauseButtonClickSource;
                }

                StopButtonActiveImageSource = StopButtonActiveSource;
                StopButtonClickImageSource = StopButtonClickSource;

                WinSharButtonActiveImageSource = WinSharButtonActiveSource;
                WinSharButtonClickImageSource = WinSharButtonClickSource;

                if (FullScreenButtonActiveImageSource == FScreenButtonActiveSource)
                {
                    FullScreenButtonClickImageSource = FScreenButtonClickSource;
                }
                else if (FullScreenButtonActiveImageSource == UFScreenButtonActiveSource)
                {
                    FullScreenButtonClickImageSource = UFScreenButtonClickSource;
                }

                if (IsMuted)
                {
                    MuteButtonActiveImageSource = MuteButtonActiveSource;
                    MuteButtonClickImageSource = MuteButtonClickSource;
                }
                else
                {
                    MuteButtonActiveImageSource = UnMuteButtonActiveSource;
                    MuteButtonClickImageSource = UnMuteButtonClickSource;
                }
            }
        }
        #endregion


        /// <summary>
        /// Creates a send stream on WinHandle, sized to the window's width and height in pixels.
        /// The stream id arrives later in OnStreamOpened.
        /// </summary>
        private int CreateWindowSharingStream(string name, WindowCaptureProperty prop, bool IsScreen)
        {
            return mybeamopclient.ManagedCreateStream(ClientID, name, BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND,
                    WinHandle, prop.widthInPixels, prop.heightInPixels);
        }

        /// <summary>
        /// Creates a send stream on WinHandle at the SDK's default size.
        /// </summary>
        private int CreateStream(string name, bool IsScreen)
        {
            BeamOp.ManagedStreamDirection type = BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND;
            if (IsScreen)
            {
                type = BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND;
            }

            return mybeamopclient.ManagedCreateStream(ClientID, name, type, WinHandle);
        }

        /// <summary>
        /// Creates a 1920x1080 receive stream with no target window, used for the remote view.
        /// </summary>
        private int ManagedCreateRemoteStream(string name)
        {

            IntPtr hwnd = IntPtr.Zero;

            return mybeamopclient.ManagedCreateStream(ClientID, name, BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV,
                    hwnd, 1920, 1080);
        }

        /// <summary>
        /// Creates a receive stream with no target window and returns the SDK result.
        /// </summary>
        private async Task<int> WaitManagedCreateRemoteStream(string name)
        {
            BeamOp.ManagedStreamProperties_t managed_t = new ManagedStreamProperties_t();
            managed_t.isScreenStream = true;
            managed_t.direction = BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV;
            managed_t.video_profile.format = BeamOp.ManagedVideoCodec.BEAMOP_VIDEO_H264;
            managed_t.video_profile.fps = 30;
            managed_t.video_profile.width = 1920;
            managed_t.video_profile.height = 1080;
            managed_t.video_profile.cipher_type = ManagedCipherEnum.BEAMOP_CIPHER_DEFAULT;
            managed_t.audio_profile.format = BeamOp.ManagedAudioCodec.BEAMOP_AUDIO_NONE;

            IntPtr hwnd = IntPtr.Zero;

            int rtn = await Task.FromResult(mybeamopclient.ManagedCreateStream(ClientID, name, BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV, hwnd));

            return rtn;
        }

        /// <summary>
        /// Connects using the display name, or the logged-on user's name when that setting is
        /// empty.
        /// </summary>
        private async Task<int> WaitManagedConnect(string ip, ushort port, string macaddr)
        {
            string hostname = Properties.Settings.Default.displayedname;
            if (string.IsNullOrEmpty(hostname))
            {
                hostname = GetAccountFullName.GetUserNameFromWTS();
            }

            int rtn = await Task.FromResult(mybeamopclient.ManagedConnect(ip, port, hostname, macaddr, bool.FalseString));

            return rtn;
        }

        /// <summary>
        /// Disconnects by client id, then waits with no time limit, polling every 20 ms, until
        /// IsConnected goes false (set by OnDisconnected) or the SDK refused. A refusal during a
        /// user disconnect sets IsConnected false here.
        /// </summary>
        private async Task<int> WaitManagedDisconnect()
        {
            await Task.Delay(5);

            int rtn = await Task.FromResult(mybeamopclient.ManagedDisconnect((ulong)ClientID));
            // A refused request brings no disconnect to wait for.
            _isCancelDisconnect = rtn != 0;

            bool succeeded = false;
            while (!succeeded)
            {
                if (!IsConnected || _isCancelDisconnect)
                    succeeded = true;
                else
                    await Task.Delay(20);
            }

            if (_isCancelDisconnect && Disconnecting)
            {
                IsConnected = false;
            }

            return rtn;
        }

        /// <summary>
        /// Releases the stream, then waits 5 ms before returning the SDK result.
        /// </summary>
        private async Task<int> WaitManagedReleaseStream(ManagedContentID cid)
        {
            var rtn = await Task.FromResult(mybeamopclient.ManagedReleaseStream(cid));

            await Task.Delay(5);
            return rtn;
        }

        /// <summary>
        /// Starts the given stream in the wide layout after a 5 ms delay.
        /// </summary>
        private async Task<int> WaitManagedStartStream(ManagedContentID cid)
        {
            await Task.Delay(5);
            int rtn = await Task.FromResult(mybeamopclient.ManagedStartStream((byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE, cid));

            return rtn;
        }

        /// <summary>
        /// Polls every 20 ms until the login window is enabled, the link is up, or a failure reason
        /// is set, since !(!A &amp;&amp; !B) equals A || B. It always returns 0.
        /// </summary>
        private async Task<int> WaitLoginCodeWindowEnable()
        {
            bool succeeded = false;
            while (!succeeded)
            {
                if (!(!IsLoginCodeWindowEnable && !IsConnected) || FailReason != ManagedResults.BEAMOP_SUCCESS)
                    succeeded = true;
                else
                    await Task.Delay(20);
            }

            return 0;
        }

        /// <summary>
        /// Polls on a pool thread every 200 ms, with no time limit. It stops when a failure reason
        /// was recorded, the link is up, the login was abandoned with "@", or the connect was
        /// cancelled.
        /// </summary>
        private async Task WaitFailReasonUpdated()
        {
            await Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(200);
                    if (!(!_is_fail_reason_updated && !IsConnected && LoginCode != "@") || _isCancelConnect)
                    {
                        break;
                    }

                }
            });
        }

        /// <summary>
        /// Runs on each 100 ms tick while a window is shared. It follows the window into and out of
        /// full-screen mode, falls back to the desktop when the window disappears, and stops the
        /// source while the window is minimized, replaying it on restore. A failed replay stops the
        /// stream, returns to screen sharing and warns.
        /// </summary>
        void MonitorWindowHandle()
        {
            if (WinHandle.ToInt64() == User32.GetDesktopWindow().ToInt64())
            {
                _WindowHwndTimer.Stop();
                return;
            }

            #region FULLSCREEN MODE
            //if app change to fullscreen mode , switch to fullscreen handle
            if (User32.IsForegroundFullScreen())
            {
                // The switch to the full-screen handle happens once per full-screen session,
                // because gfullScrnHandle is non-zero afterwards.
                IntPtr fullscreenhandle;
                bool result = User32.GetFullScreenHandle(WinHandle, out fullscreenhandle);

                if (result && gfullScrnHandle == IntPtr.Zero && mybeamopclient != null)
                {
                    mybeamopclient.ManagedStopSource(CID.sid);
                    mybeamopclient.ManagedChangeTargetWindow(fullscreenhandle, CID.sid);
                    int ret = mybeamopclient.ManagedPlaySource(CID.sid);

                    if (ret != (int)ManagedResults.BEAMOP_SUCCESS)
                    {
                        mybeamopclient.ManagedStopSource(CID.sid);
                        if (IsStarted)
                        {
                            mybeamopclient.ManagedStopStream(CID);
                        }


                        _isWindowIconic = false;
                        WinHandle = User32.GetDesktopWindow();

                        Task.Factory.StartNew(() =>
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "MonitorWindowHandle"), ret));
                        });
                    }


                    // The handle is recorded even after a failure, so a failed switch is not
                    // retried on every tick.
                    gfullScrnHandle = fullscreenhandle;
                }
            }
            else
            {
                #region when leaving fullscreen mode, switch back to the original handle
                // Leaving full screen. The loop checks three times, 10 ms apart and blocking the
                // UI thread (counter 2 to 1, 1 to 0, 0 to -1), whether the original window is
                // minimized. If it is, the full-screen handle is forgotten without retargeting.
                if (gfullScrnHandle != IntPtr.Zero)
                {
                    AppTraceSources.Instance.AppSource.WriteLine("MonitorWindowHandle, switchback , org handle {0}, full handle {1}", WinHandle, gfullScrnHandle);

                    int counter = 2;
                    do
                    {
                        counter--;
                        Task.Delay(10).Wait();

                        if (User32.IsIconic(WinHandle))
                        {
                            gfullScrnHandle = IntPtr.Zero;
                            return;
                        }

                    } while (counter >= 0);

                    // Otherwise the source returns to the original window.
                    mybeamopclient.ManagedStopSource(CID.sid);
                    mybeamopclient.ManagedChangeTargetWindow(WinHandle, CID.sid);
                    int ret = mybeamopclient.ManagedPlaySource(CID.sid);

                    if (ret != (int)ManagedResults.BEAMOP_SUCCESS && ret != -1093)
                    {
                        mybeamopclient.ManagedStopSource(CID.sid);
                        mybeamopclient.ManagedStopStream(CID);

                        _isWindowIconic = false;
                        WinHandle = User32.GetDesktopWindow();
                        gfullScrnHandle = IntPtr.Zero;

                        Task.Factory.StartNew(() =>
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "MonitorWindowHandle"), ret));
                        });
                    }

                    gfullScrnHandle = IntPtr.Zero;
                }
                #endregion
            }
            #endregion


            // A destroyed window sends the source back to the desktop and stops the stream if it
            // was running.
            if (!User32.IsWindow(WinHandle))
            {
                WinHandle = User32.GetDesktopWindow();
                mybeamopclient.ManagedStopSource(CID.sid);
                mybeamopclient.ManagedChangeTargetWindow(WinHandle, CID.sid);

                if (IsStarted)
                {
                    mybeamopclient.ManagedStopStream(CID);
                }

                _isWindowIconic = false;


            }
            else if (User32.IsIconic(WinHandle))
            {
                // The first tick in a minimized state stops the source; later ticks do nothing
                // until the window is restored.
                if (_isWindowIconic)
                {
                    return;
                }

                if (mybeamopclient != null)
                {
                    int ret = mybeamopclient.ManagedStopSource(CID.sid);
                }

                _isWindowIconic = true;
            }
            else
            {

                // After a minimize, the restored window has its source replayed once.
                if (!_isWindowIconic)
                {
                    return;
                }

                if (mybeamopclient != null)
                {
                    int ret = mybeamopclient.ManagedPlaySource(CID.sid);
                    //-1093: window size unacceptable, keep sharing

                    if (ret != (int)ManagedResults.BEAMOP_SUCCESS && ret != -1093)
                    {
                        mybeamopclient.ManagedStopSource(CID.sid);
                        if (IsStarted)
                        {
                            mybeamopclient.ManagedStopStream(CID);
                        }


                        _isWindowIconic = false;
                        WinHandle = User32.GetDesktopWindow();
                        gfullScrnHandle = IntPtr.Zero;

                        Task.Factory.StartNew(() =>
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "MonitorWindowHandle"), ret));
                        });
                    }
                }

                _isWindowIconic = false;
            }
        }

        /// <summary>
        /// A remote disconnect request for this client id, or for the send stream's cid, marks the
        /// card kicked and disconnects.
        /// </summary>
        private void RequestDisconnect(ulong cid)
        {
            if (CID.cid == cid || ClientID == cid)
            {
                CloseandReleaseAllStream(true);
                IsKicked = true;
            }
        }


        /// <summary>
        /// Remote start, stop, mute and pause requests act only on the matching send stream,
        /// compared by both cid and sid.
        /// </summary>
        private void RequestStart(ManagedContentID cid)
        {
            if (CID.cid == cid.cid && CID.sid == cid.sid)
            {
                PerformStart(true);
            }
        }

        private void RequestStop(ManagedContentID cid)
        {
            if (CID.cid == cid.cid && CID.sid == cid.sid)
            {
                PerformStart(false);
            }
        }

        private void RequestMute(ManagedContentID cid)
        {
            if (CID.cid == cid.cid && CID.sid == cid.sid)
            {
                PerformMute(true);
            }
        }

        private void RequestUnmute(ManagedContentID cid)
        {
            if (CID.cid == cid.cid && CID.sid == cid.sid)
            {
                PerformMute(false);
            }
        }

        private void RequestPause(ManagedContentID cid)
        {
            if (CID.cid == cid.cid && CID.sid == cid.sid)
            {
                PerformPause(true);
            }
        }

        private void RequestResume(ManagedContentID cid)
        {
            if (CID.cid == cid.cid && CID.sid == cid.sid)
            {
                PerformPause(false);
            }
        }

        /// <summary>
        /// Ignored unless started. It calls the SDK, and when bUIChange is true it also sets
        /// IsPaused without waiting for the SDK event.
        /// </summary>
        private void PerformPause(bool bEnable, bool bUIChange = true)
        {
            if (!IsStarted)
                return;

            if (mybeamopclient != null)
            {
                if (!bEnable)
                {
                    mybeamopclient.ManagedResumeStream(CID);
                    if (bUIChange)
                    {
                        IsPaused = false;
                    }
                }
                else
                {
                    mybeamopclient.ManagedPauseStream(CID);
                    if (bUIChange)
                    {
                        IsPaused = true;
                    }
                }
            }
        }

        /// <summary>
        /// Ends the session stepwise: a created but idle stream is released, a running one is
        /// stopped, and with neither the disconnect is requested and awaited.
        /// </summary>
        private async void PerformDisconnect(ulong cid)
        {
            if (IsConnected)
            {
                if (mybeamopclient != null)
                {
                    Disconnecting = true;
                    IsStartButtonVisible = false;
                    ClientStatus = "Disconnecting";
                    StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "PerformDisconnect");

                    if (!IsStarted && IsCreated)
                    {
                        await WaitManagedReleaseStream(CID);
                    }
                    else if (IsStarted)
                    {
                        mybeamopclient.ManagedStopStream(CID);
                    }
                    else
                    {
                        await WaitManagedDisconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Only sets IsStarted and lets its handler update the card; no SDK call is made. A start
        /// applies only to a created, idle stream.
        /// </summary>
        private void PerformStart(bool bEnable)
        {

            if (mybeamopclient != null)
            {
                if ((!IsStarted && IsCreated) && bEnable)
                {
                    IsStarted = true;
                }
                else if (!bEnable)
                {
                    IsStarted = false;
                }
            }
        }

        /// <summary>
        /// Sends the mute request straight to the SDK; IsMuted follows from the muted or unmuted
        /// event.
        /// </summary>
        private void PerformMute(bool bEnable)
        {
            if (mybeamopclient != null)
            {
                if (!bEnable)
                {
                    mybeamopclient.ManagedUnmuteStream(CID);
                }
                else
                {
                    mybeamopclient.ManagedMuteStream(CID);
                }
            }
        }



        /// <summary>
        /// Asks the source engine for metadata about the given window, treating a zero handle as
        /// the desktop, and returns the SDK result code.
        /// </summary>
        private int WaitGetMetadata(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
            {
                hwnd = User32.GetDesktopWindow();
            }

            return mybeamopclient.ManagedRequestSourceEngineMetaData(hwnd);
        }

        private void WaitReleaseClientResource()
        {
            if (mybeamopclient != null)
            {
                mybeamopclient.ManagedReleaseClientResource((ulong)ClientID);
            }
        }

        /// <summary>
        /// Receives every event the shared client raises, for all cards, reading the value by
        /// reflection under the raised property name. NotifyBeamOpPropertyChange carries a
        /// BeamOpProperty whose PropertyName selects a case, and each case first checks that the
        /// event belongs to this card. The request notifications carry a content id or a client id.
        /// </summary>
        private void OnBeamOpModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (mybeamopclient == null)
            {
                return;
            }

            object property = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);


            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(0);
            MethodBase info = sf.GetMethod();


            if (e.PropertyName == "NotifyBeamOpPropertyChange")
            {
                BeamOpProperty beamOpProperty = property as BeamOpProperty;

                BeamOp.ManagedResults result = beamOpProperty.ReturnResult;
                string name = beamOpProperty.PropertyName;

                switch (name)
                {
                    case "OnDeviceRepeated":
                        // The device repeats one already connected. The connect is cancelled, the
                        // card reset, and _is_repeated set so that OnSetPinCodeConfig drops the
                        // device.
                        if (beamOpProperty.ClientUID != ClientControlUID)
                        {
                            break;
                        }

                        if (BlurStatus)
                        {
                            SendBlurMsg(false);
                        }

                        _isCancelConnect = true;
                        ConnectResult = 0;
                        IsConnecting = false;
                        IsLoginCodeWindowEnable = false;
                        ClientStatus = "Standby";
                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnBeamOpModelPropertyChanged");
                        _loginCodeWinStatus = String.Empty;
                        _is_fail_reason_updated = false;
                        _is_repeated = true;
                        _repeated_uid = beamOpProperty.ReplaceString;

                        break;

                    case "OnWillConnectTo":
                        // The first event carrying the client id for a connect. The card matched
                        // by IP adopts and publishes the id, unless State is above 3.
                        if (beamOpProperty.IpAddress != IpAddrv4)
                        {
                            break;
                        }

                        if (State > 3)
                            break;

                        if (Properties.Settings.Default.cmdlineip == IpAddrv4)
                        {
                            IsFromCommandLine = true;
                        }

                        ClientID = beamOpProperty.ClientID;
                        SetClientID(ClientID);
                        break;


                    case "OnConnectionFailed":

                        if (beamOpProperty.ClientUID != ClientControlUID)
                        {
                            break;
                        }

                        // Only an attempt this card started is reported: a failure result for a
                        // command-line request, the pending IP cleared and a warning. Cards whose
                        // UID equals their IP, and favorites, are removed from the list.
                        if (IsConnecting)
                        {
                            if (IsFromCommandLine)
                            {
                                WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, -1);
                                IsFromCommandLine = false;
                            }

                            Properties.Settings.Default.cmdlineip = string.Empty;
                            Properties.Settings.Default.Save();

                            ShowWarningWindow(WarningMsgWinType.Error, TryParseResource("CONNECT_TO_DEVICE_FAILED", "OnBeamOpModelPropertyChanged"));

                            if (ClientControlUID == IpAddrv4 || IsFavorite)
                            {
                                SendNotificationMessage(ClientControlUID, "RemoveDeviceByUID", NotificationMessage.eMsgType.eString);
                            }

                            ConnectResult = 0;
                            IsConnecting = false;
                            IsLoginCodeWindowEnable = false;
                            ClientStatus = "Standby";
                            StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnBeamOpModelPropertyChanged");
                            _loginCodeWinStatus = String.Empty;
                            _is_fail_reason_updated = false;
                            _isCancelConnect = false;
                        }

                        if (StreamMap != null)
                        {
                            StreamMap.Clear();
                        }

                        break;

                    case "OnConnected":
                        if (beamOpProperty.ClientUID != ClientControlUID)
                        {
                            break;
                        }

                        // Acts only when State is 3. The stream map is created if needed and
                        // emptied for the new session.
                        if (State != 3)
                        {
                            break;
                        }

                        if (StreamMap == null)
                        {
                            StreamMap = new Dictionary<uint, BeamOp.ManagedStreamDirection>();
                        }

                        if (StreamMap != null)
                        {
                            StreamMap.Clear();
                        }

                        IsFullScreenEnabled = false;

                        break;

                    case "OnWillDisconnect":

                        if (beamOpProperty.ClientUID != ClientControlUID)
                        {
                            break;
                        }

                        // Only device states 1 and 5 blur the view ahead of the disconnect.
                        if (State != 1 && State != 5)
                        {         
                            break;
                        }

                        if (!BlurStatus)
                        {
                            SendBlurMsg(true);
                        }

                        break;

                    case "OnDisconnected":

                        // Matched by UID, or by client id when the UID differs.
                        if (beamOpProperty.ClientUID != ClientControlUID)
                        {
                            if (beamOpProperty.ClientID != ClientID)
                            {
                                break;
                            }
                        }

                        IsConnected = false;

                        if (Disconnecting)
                        {
                            Disconnecting = false;
                            IsShrink = false;
                            IsLeftMenuShow = false;
                        }

                        // The connected list drops this device. The third item tells listeners
                        // whether the drop was abnormal ("1") or not ("0").
                        List<String> parameters = new List<string>() { MacAddr, IpAddrv4, IsAbnormalDisconnect ? "1" : "0" };

                        SendNotificationMessage(parameters, "ConnectListRemoveOne", NotificationMessage.eMsgType.eString);

                        if (StreamMap != null)
                        {
                            StreamMap.Clear();
                        }

                        // The old id is kept because ClientID is zeroed next, but the remote-view
                        // check below still needs it.
                        uint ClientIDBackup = ClientID;



                        ClientID = 0;
                        SetClientID(ClientID);



                        ClientStatus = "Standby";

                        IsConnecting = false;
                        StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnBeamOpModelPropertyChanged");
                        _isCancelConnect = false;

                        // The card returns muted with no stream. _is_created is cleared directly,
                        // so the IsCreated handler does not run again.
                        IsMuted = true;
                        SaveMuteStatus(IsMuted);

                        IsFullScreenEnabled = false;

                        _is_created = false;

                        StreamSource = default(BeamOp.ManagedStreamSourceType);

                        // Kicked or not, a remote view that belonged to this client is closed and
                        // the shared remote-view id reset to zero. A kick also clears IsKicked.
                        if (IsKicked)
                        {
                            _is_kicked = false;

                            if (AppSettings.Instance.RemoteViewContentID.cid == ClientIDBackup)
                            {
                                CloseRemoteViewStream(AppSettings.Instance.RemoteViewContentID);
                                if (FindRemoteViewWindow())
                                {
                                    SendNotificationMessage(true, "StopRVStreamUnexpected", NotificationMessage.eMsgType.eBoolean);
                                    ManagedContentID cid = new ManagedContentID { cid = 0, sid = 0 };
                                    AppSettings.Instance.RemoteViewContentID = cid;
                                    RVID = cid;
                                }
                            }

                        }
                        else
                        {

                            if (AppSettings.Instance.RemoteViewContentID.cid == ClientIDBackup)
                            {
                                CloseRemoteViewStream(AppSettings.Instance.RemoteViewContentID);
                                if (FindRemoteViewWindow())
                                {
                                    SendNotificationMessage(true, "StopRVStreamUnexpected", NotificationMessage.eMsgType.eBoolean);
                                    ManagedContentID cid = new ManagedContentID { cid = 0, sid = 0 };
                                    AppSettings.Instance.RemoteViewContentID = cid;
                                    RVID = cid;
                                }
                            }

                        }

                        SetDeviceVisible();

                        if (BlurStatus)
                        {
                            SendBlurMsg(false);
                        }


                        break;


                    #region Beamop_Beta_Version
                    case "OnSetPinCodeConfig":
                        // A zero ClientID means no connect is in progress for this card.
                        if (ClientID == 0)
                        {
                            break;
                        }

                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        // A repeated device is disconnected and removed instead of being logged
                        // in.
                        if (_is_repeated)
                        {

                            mybeamopclient.ManagedDisconnect((ulong)ClientID);

                            mybeamopclient.ManagedRemoveDevice(DeviceName, IpAddrv4, "", ClientControlUID);
                            ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "OnBeamOpModelPropertyChanged"));
                            break;
                        }


                        // A streaming-type pin config logs in with an empty code, using the same
                        // command-line user-name swap as CallBack. Any stored command-line login
                        // code is discarded.
                        if (beamOpProperty.PinCodeConfig.pinCodeType == BeamOp.ManagedPinCodeType.BEAMOP_PINCODE_TYPE_STREAMING)
                        {
                            string hostname = Properties.Settings.Default.displayedname;
                            string cmdLineUserName = Properties.Settings.Default.cmdlineusername;

                            Properties.Settings.Default.cmdlineuserlogincode = string.Empty;

                            if (hostname != cmdLineUserName && cmdLineUserName != string.Empty)// Commandline_Scenario
                            {
                                // Save_Accountname
                                Properties.Settings.Default.cmdlineusername = hostname;
                                // From_Commandline_Scenario
                                hostname = cmdLineUserName;
                            }

                            if (string.IsNullOrEmpty(hostname))
                            {
                                hostname = GetAccountFullName.GetUserNameFromWTS();
                            }

                            mybeamopclient.ManagedLogOp(4);
                            mybeamopclient.ManagedLogIn(ClientControlUID, hostname, "", 0);
                        }
                        else
                        {
                            // Otherwise a code is needed. A command-line code is used once and
                            // cleared. A hidden main window abandons the login through
                            // CallBack("@"). Otherwise the dialog is shown from a pool thread, so
                            // this handler does not block, with _loginCodeWinStatus as its status
                            // line.
                            string hostcode = Properties.Settings.Default.cmdlineuserlogincode;
                            if (!string.IsNullOrEmpty(hostcode) && IsFromCommandLine)
                            {
                                string hostname = Properties.Settings.Default.displayedname;
                                string cmdLineUserName = Properties.Settings.Default.cmdlineusername;

                                Properties.Settings.Default.cmdlineuserlogincode = string.Empty;

                                if (hostname != cmdLineUserName && cmdLineUserName != string.Empty)
                                {
                                    Properties.Settings.Default.cmdlineusername = hostname;
                                    hostname = cmdLineUserName;
                                }

                                if (string.IsNullOrEmpty(hostname))
                                {
                                    hostname = GetAccountFullName.GetUserNameFromWTS();
                                }

                                mybeamopclient.ManagedLogOp(4);
                                mybeamopclient.ManagedLogIn(ClientControlUID, hostname, hostcode, (ushort)hostcode.Length);
                            }
                            else
                            {
                                if (!MainUIVisible)
                                {
                                    CallBack("@");
                                    break;
                                }

                                SendBlurMsg(true);
                                Task.Factory.StartNew(() =>
                                {
                                    // After the dialog returns, dropping IsLoginCodeWindowEnable
                                    // makes the handler close any login dialog still open.
                                    dialogResult = ShowLoginCodeWindow(_loginCodeWinStatus, DeviceName, beamOpProperty.PropertyValueUint);
                                    IsLoginCodeWindowEnable = false;

                                    //Just Close Login Code Window
                                    _loginCodeWinStatus = String.Empty;
                                });
                            }
                        }

                        break;

                    case "OnLoginFailed":
                        // Each handled code either ends the attempt (card reset, blur removed,
                        // warning shown) or, for -998, only sets the text the next login dialog
                        // shows.
                        if (beamOpProperty.ClientID == ClientID) // non-self projector
                        {
                            if (beamOpProperty.ErrorCode == -991)  //wrong pass 3
                            {

                                if (BlurStatus)
                                {
                                    SendBlurMsg(false);
                                }

                                _isCancelConnect = true;
                                ConnectResult = 0;
                                IsConnecting = false;
                                IsLoginCodeWindowEnable = false;
                                ClientStatus = "Standby";
                                StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnBeamOpModelPropertyChanged");
                                _loginCodeWinStatus = String.Empty;
                                _is_fail_reason_updated = false;

                                Properties.Settings.Default.Save();

                                ShowWarningWindow(WarningMsgWinType.Error, TryParseResource("CONNECT_TO_DEVICE_FAILED", "OnBeamOpModelPropertyChanged"));
                            }
                            else if (beamOpProperty.ErrorCode == -998) // enter wrong login code
                            {
                                // Only the text is set here; the dialog opened by the next
                                // OnSetPinCodeConfig displays it.
                                _loginCodeWinStatus = TryParseResource("WRONG_LOGIN_CODE", "OnBeamOpModelPropertyChanged");
                            }
                            else if (beamOpProperty.ErrorCode == -992)  //login timeout.
                            {
                                // A timeout is reported only while still connecting.
                                if (IsConnecting)
                                {
                                    if (BlurStatus)
                                    {
                                        SendBlurMsg(false);
                                    }

                                    _isCancelConnect = true;
                                    ConnectResult = 0;
                                    IsConnecting = false;
                                    IsLoginCodeWindowEnable = false;
                                    ClientStatus = "Standby";
                                    StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnBeamOpModelPropertyChanged");
                                    _loginCodeWinStatus = String.Empty;
                                    _is_fail_reason_updated = false;

                                    //Clear CmdLine Data, avoid more than 1 warning window popup
                                    Properties.Settings.Default.cmdlineip = string.Empty;
                                    Properties.Settings.Default.Save();

                                    ShowWarningWindow(WarningMsgWinType.Error, TryParseResource("LOGIN_TIMEOUT", "OnBeamOpModelPropertyChanged"));
                                }
                            }
                            else if (beamOpProperty.ErrorCode == -986)  //A user is already connected to this device error
                            {
                                if (BlurStatus)
                                {
                                    SendBlurMsg(false);
                                }

                                _isCancelConnect = true;
                                ConnectResult = 0;
                                IsConnecting = false;
                                IsLoginCodeWindowEnable = false;
                                ClientStatus = "Standby";
                                StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnBeamOpModelPropertyChanged");
                                _loginCodeWinStatus = String.Empty;
                                _is_fail_reason_updated = false;

                                //Clear CmdLine Data, avoid more than 1 warning window popup
                                Properties.Settings.Default.cmdlineip = string.Empty;
                                Properties.Settings.Default.Save();

                                ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "OnBeamOpModelPropertyChanged"));
                                // Here the disconnect is addressed with the client id's decimal
                                // text as the UID.
                                mybeamopclient.ManagedDisconnect(ClientID.ToString(), ClientID);

                            }
                        }

                        break;

                    case "OnLoggedIn":
                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        // Login done. IsConnected starts stream creation through the property
                        // handler, and the device joins the connected list.
                        IsConnected = true;
                        SendNotificationMessage(MacAddr, "ConnectListAddOne", NotificationMessage.eMsgType.eString);
                        IsConnecting = false;
                        SendBlurMsg(false);

                        break;
                    #endregion

                    case "OnDeviceNameChanged":

                        if (beamOpProperty.ClientUID == ClientControlUID)
                        {
                            DeviceName = beamOpProperty.ReplaceString;
                        }

                        break;

                    case "OnDeviceUIDChanged":
                        if (ClientControlUID != beamOpProperty.ClientUID)
                        {
                            break;
                        }

                        // Bookmarks store the UID in their MAC field, so the entry is found by the
                        // old UID and rewritten to the new one.
                        Bookmark bookmark = mybeamopclient.Bookmark;

                        //uidchange need update this device info contain MacAddr
                        DeviceInfo di = bookmark.BookmarkList.Find(device => device.MAC == ClientControlUID);
                        if (di != null)
                        {
                            di.MAC = beamOpProperty.ReplaceString;
                            MyBeamOpClient.Instance.Bookmark = bookmark;
                        }

                        // The UID and MacAddr change together to keep that match.
                        ClientControlUID = beamOpProperty.ReplaceString;
                        MacAddr = beamOpProperty.ReplaceString;

                        break;

                    case "OnLocked":
                    case "OnUnlocked":
                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        // PropertyValue carries the lock state for both events.
                        IsLocked = beamOpProperty.PropertyValue;

                        break;

                    case "OnKickOut":
                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        // Reason 2 ends the connect with the maximum-connections outcome: the card
                        // is reset and disconnected, then a command-line result or a warning is
                        // written. Other reasons call Connect_Execute, which takes its disconnect
                        // branch while still connected, and show the kick message.
                        if (beamOpProperty.Reason == 2)
                        {
                            if (BlurStatus)
                            {
                                SendBlurMsg(false);
                            }

                            ConnectResult = 0;
                            IsConnecting = false;
                            IsLoginCodeWindowEnable = false;
                            ClientStatus = "Standby";
                            StatusUpdate = TryParseResource(ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnBeamOpModelPropertyChanged");
                            _loginCodeWinStatus = String.Empty;
                            _is_fail_reason_updated = false;
                            _isCancelConnect = false;

                            if (mybeamopclient != null)
                            {
                                mybeamopclient.ManagedDisconnect(ClientControlUID, ClientID);
                            }

                            if (IsFromCommandLine || _command_line_presentation)
                            {
                                WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.CurrentlyConnectedToMaximumDevices));
                                IsFromCommandLine = false;
                                _command_line_presentation = false;
                                break;
                            }

                            ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("MAXIMUM_CONNECTION_REACHED", "OnBeamOpModelPropertyChanged"));
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                CloseContentSharingWindow();
                                // Not awaited, so the pool task moves on to the next steps without
                                // waiting for the disconnect.
                                Connect_Execute();
                                BringMainWindowBacktoFront();
                                ShowKickMsg();
                            });

                            IsKicked = true;
                        }

                        break;

                    #region REMOTE_VIEW
                    case "OnRemoteViewEnabled":
                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        // When this card's remote view is the application's active one and the
                        // device turns remote view off, the viewer is told and the stream is
                        // closed. The shared id keeps the client id with sid 0.
                        if (RVID.cid == AppSettings.Instance.RemoteViewContentID.cid
                            && RVID.sid == AppSettings.Instance.RemoteViewContentID.sid)
                        {
                            if (!beamOpProperty.PropertyValue)
                            {
                                SendNotificationMessage(true, "StopRVStreambyServer", NotificationMessage.eMsgType.eBoolean);

                                mybeamopclient.ManagedCloseStream(RVID);
                                ManagedContentID cid = new ManagedContentID { cid = ClientID, sid = 0 };
                                AppSettings.Instance.RemoteViewContentID = cid;
                                RVID = cid;
                            }

                        }

                        // The two flags are set from a pool thread.
                        Task.Factory.StartNew(() =>
                        {
                            IsRemoteViewEnabled = IsRemoteViewVisible = beamOpProperty.PropertyValue;
                        });

                        break;

                    case "OnDeviceRemoteViewChanged":

                        if (beamOpProperty.ClientUID != ClientControlUID)
                        {
                            break;
                        }

                        if (RVID.cid == AppSettings.Instance.RemoteViewContentID.cid
                            && RVID.sid == AppSettings.Instance.RemoteViewContentID.sid)
                        {
                            if (!beamOpProperty.PropertyValue)
                            {
                                SendNotificationMessage(true, "StopRVStreambyServer", NotificationMessage.eMsgType.eBoolean);

                                mybeamopclient.ManagedCloseStream(RVID);
                                ManagedContentID cid = new ManagedContentID { cid = ClientID, sid = 0 };
                                AppSettings.Instance.RemoteViewContentID = cid;
                                RVID = cid;
                            }
                        }

                        Task.Factory.StartNew(() =>
                        {
                            IsRemoteViewEnabled = IsRemoteViewVisible = beamOpProperty.PropertyValue;
                        });

                        break;

                    #endregion REMOTE_VIEW
                    case "OnStreamOpened":

                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }


                        // A send stream is accepted only while the card shows Connected. It
                        // becomes CID and sets IsCreated, which continues the start chain. A
                        // receive stream becomes the remote view and is started at once in the
                        // wide layout.
                        if (beamOpProperty.streamDir == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND) //SEND
                        {
                            if (ClientStatus != "Connected")
                            {
                                break;
                            }
                            CID = beamOpProperty.ContentID;
                            IsCreated = true;
                        }
                        else if (beamOpProperty.streamDir == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV)
                        {
                            RVID = beamOpProperty.ContentID;

                            AppSettings.Instance.RemoteViewContentID = RVID;
                            RVDeviceName = DeviceName;
                            mybeamopclient.ManagedStartStream((byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE, RVID);
                        }

                        // The direction is recorded, or overwritten, by stream id so that later
                        // start, stop and close events can be classified.
                        if (StreamMap != null)
                        {
                            if (StreamMap.ContainsKey(beamOpProperty.ContentID.sid))
                            {
                                StreamMap[beamOpProperty.ContentID.sid] = beamOpProperty.streamDir;
                            }
                            else
                            {
                                StreamMap.Add(beamOpProperty.ContentID.sid, beamOpProperty.streamDir);
                            }
                        }
                        else
                        {
                            // The map is created here if no connect event created it.
                            StreamMap = new Dictionary<uint, BeamOp.ManagedStreamDirection>();
                            StreamMap.Add(beamOpProperty.ContentID.sid, beamOpProperty.streamDir);
                        }

                        break;

                    case "OnStreamStarted":

                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        // Starting a window share restarts the 100 ms window monitor.
                        if (WinHandle != User32.GetDesktopWindow())
                        {
                            if (!_WindowHwndTimer.IsEnabled)
                            {
                                _WindowHwndTimer.Start();
                            }
                        }


                        if (StreamMap != null)
                        {
                            if (StreamMap.ContainsKey(beamOpProperty.ContentID.sid))
                            {
                                BeamOp.ManagedStreamDirection sendrecvtype = StreamMap[beamOpProperty.ContentID.sid];

                                if (sendrecvtype == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV)
                                {
                                    AppSettings.Instance.RemoteViewContentID = beamOpProperty.ContentID;
                                    RVID = beamOpProperty.ContentID;
                                }
                                else if (sendrecvtype == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND)
                                {
                                    // The send stream running sets IsStarted, and the card's mute
                                    // flag is reapplied so the device matches it.
                                    IsStarted = true;

                                    if (IsMuted)
                                    {
                                        mybeamopclient.ManagedLogOp(10);
                                        mybeamopclient.ManagedMuteStream(CID);
                                    }
                                    else
                                    {
                                        mybeamopclient.ManagedLogOp(11);
                                        mybeamopclient.ManagedUnmuteStream(CID);
                                    }

                                }

                            }

                        }

                        break;

                    case "OnStreamStopped":

                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        if (StreamMap != null)
                        {
                            if (StreamMap.ContainsKey(beamOpProperty.ContentID.sid))
                            {
                                BeamOp.ManagedStreamDirection sendrecvtype = StreamMap[beamOpProperty.ContentID.sid];

                                if (sendrecvtype == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_RECV)
                                {

                                    // A stopped receive stream with no window showing it is
                                    // closed, and the shared remote-view id is cleared.
                                    if (mybeamopclient != null && !FindRemoteViewWindow())
                                    {
                                        mybeamopclient.ManagedCloseStream(beamOpProperty.ContentID);

                                        ManagedContentID cid = new ManagedContentID { cid = 0, sid = 0 };
                                        AppSettings.Instance.RemoteViewContentID = cid;
                                    }

                                }
                                else if (sendrecvtype == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND)
                                {
                                    IsStarted = false;

                                }
                            }

                        }

                        break;

                    case "OnStreamClosed":

                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        if (StreamMap != null)
                        {
                            if (StreamMap.ContainsKey(beamOpProperty.ContentID.sid))
                            {
                                BeamOp.ManagedStreamDirection closedtype = StreamMap[beamOpProperty.ContentID.sid];

                                // Closing the send stream ends IsStarted; the map entry is removed
                                // either way.
                                if (closedtype == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND)
                                {
                                    IsStarted = false;
                                }

                                StreamMap.Remove(beamOpProperty.ContentID.sid);
                            }
                        }

                        break;

                    case "OnStreamPaused":
                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        IsPaused = true;


                        break;

                    case "OnStreamResumed":
                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        // The mute flag is reapplied after every resume.
                        IsPaused = false;

                        if (IsMuted)
                        {
                            mybeamopclient.ManagedLogOp(10);
                            mybeamopclient.ManagedMuteStream(CID);
                        }
                        else
                        {
                            mybeamopclient.ManagedLogOp(11);
                            mybeamopclient.ManagedUnmuteStream(CID);
                        }


                        break;
                    case "OnStreamMuted":

                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        IsMuted = true;

                        break;
                    case "OnStreamUnmuted":
                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        IsMuted = false;

                        break;


                    case "OnStreamLayoutChanged":
                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }

                        // Only layout changes for this card's send stream are handled.
                        if (CID.sid != beamOpProperty.ContentID.sid)
                        {
                            break;
                        }

                        uint numofview = beamOpProperty.ReturnNumofView;
                        BeamOp.ManagedPresentationPositon position = beamOpProperty.ReturnPosition;

                        // A single view that is not minimized is treated as wide. One view at the
                        // full position gives WIDE, while two views at full keep full.
                        if (numofview == 1 && position != ManagedPresentationPositon.BEAMOP_POSITION_MINIMIZED)
                        {
                            Position = BeamOp.ManagedPresentationPositon.BEAMOP_POSITION_WIDE;
                        }
                        else
                        {
                            Position = beamOpProperty.ReturnPosition;
                        }

                        NumofView = beamOpProperty.ReturnNumofView;
                        LayoutRect = beamOpProperty.layoutRect;


                        // Full screen is disabled when the Start button is locked or there is one
                        // view, and enabled for a started stream on a split device. IsLocked then
                        // overrides everything.
                        if (IsStartButtonLocked && IsStarted)
                        {
                            IsFullScreenEnabled = false;
                        }
                        else if (NumofView == 1)
                        {
                            IsFullScreenEnabled = false;
                        }
                        else if (IsStarted)
                        {
                            IsFullScreenEnabled = true;
                        }

                        if (IsLocked)
                        {
                            IsFullScreenEnabled = false;
                        }

                        // When the device minimizes the stream, the capture source is paused and
                        // IsHide set. Leaving that state resumes the source if it was hidden.
                        if (Position == ManagedPresentationPositon.BEAMOP_POSITION_MINIMIZED)
                        {
                            mybeamopclient.ManagedPauseSource(CID.sid);
                            IsHide = true;
                        }
                        else
                        {
                            if (IsHide)
                            {
                                mybeamopclient.ManagedResumeSource(CID.sid);
                            }
                            IsHide = false;
                        }

                        // The device's view count is published to other listeners.
                        SendNotificationMessage(beamOpProperty.ReturnNumofView, "SetNumofView", NotificationMessage.eMsgType.eInt);

                        // A layout change after a command-line request counts as success in the
                        // result file.
                        if (IsFromCommandLine)
                        {
                            WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.NOERROR));
                            IsFromCommandLine = false;
                        }

                        if (_command_line_presentation)
                        {
                            WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.NOERROR));
                            _command_line_presentation = false;
                        }

                        break;

                    case "OnUpdateServerInformations":
                        if (ClientID != beamOpProperty.ClientID)
                        {
                            break;
                        }

                        // IsModel201 turns false when the reported model name contains the tested
                        // substring.
                        IsModel201 = !beamOpProperty.ModelName.Contains("AS-101");

                        // A disconnect that failed earlier is retried, now addressed by the device
                        // MAC.
                        if (Disconnecting && _disconnecting_fail)
                        {
                            mybeamopclient.ManagedDisconnect(beamOpProperty.MacAddress, ClientID);
                            _disconnecting_fail = false;
                        }

                        break;
                    case "OnClientError":
                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        // Errors during a cancelled connect are ignored.
                        if (_isCancelConnect)
                        {
                            return;
                        }

                        CloseContentSharingWindow();
                        Disconnecting = true;
                        // IsAbnormalDisconnect drives the disconnect and the warning in the
                        // property handler.
                        IsAbnormalDisconnect = true;

                        break;

                    case "OnSourceError":

                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        // Source errors are shown as warnings with the raw code, from a pool
                        // thread.
                        Task.Factory.StartNew(() =>
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, String.Format("Source Error {0}", beamOpProperty.ErrorCode));
                        });

                        break;
                    case "OnSourcePlayError":
                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        Task.Factory.StartNew(() =>
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, String.Format("Source Play Error {0}", beamOpProperty.ErrorCode));
                        });
                        break;
                    case "OnSourceStopError":
                        if (beamOpProperty.ClientID != ClientID)
                        {
                            break;
                        }

                        Task.Factory.StartNew(() =>
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, String.Format("Source Stop Error {0}", beamOpProperty.ErrorCode));
                        });
                        break;

                    case "OnStartStreamFailed":

                        if (ClientID != beamOpProperty.ContentID.cid)
                        {
                            break;
                        }
                        if (CID.sid != beamOpProperty.ContentID.sid)
                        {
                            break;
                        }
                        // This code is ignored entirely. Any other code sets
                        // IsMaximumDeviceReached, which later keeps the IsCreated handler from
                        // waiting on a disconnect.
                        if (beamOpProperty.ErrorCode == -992)
                        {
                            return;
                        }

                        IsMaximumDeviceReached = true;
                        int cmdLineErrorCode = Convert.ToInt32(ParameterErrorCode.NOERROR);
                        String strError = String.Empty; //warning window message

                        // -1093 closes the stream and returns to screen sharing, and -985 closes
                        // it after the warning. -986 uses the start-failed text cut at its first
                        // '(', so "Failed ({0})" becomes "Failed ". -978 and -974 use their own
                        // texts and command-line codes. Other codes leave the message empty.
                        if (beamOpProperty.ErrorCode == -1093)
                        {

                            strError = TryParseResource("START_STREAM_FAILED", "OnBeamOpModelPropertyChanged");

                            strError = String.Format(strError, beamOpProperty.ErrorCode);

                            mybeamopclient.ManagedCloseStream(CID);
                            IsCreated = false;
                            WinHandle = User32.GetDesktopWindow();
                        }

                        if (beamOpProperty.ErrorCode == -985)
                        {
                            strError = TryParseResource("START_STREAM_FAILED", "OnBeamOpModelPropertyChanged");
                            strError = String.Format(strError, beamOpProperty.ErrorCode);
                        }
                        else if (beamOpProperty.ErrorCode == -986)
                        {
                            strError = TryParseResource("START_STREAM_FAILED", "OnBeamOpModelPropertyChanged");
                            strError = String.Format(strError, "").Split('(')[0];
                        }
                        else if (beamOpProperty.ErrorCode == -978)
                        {
                            strError = TryParseResource("AIRPLAY_IS_STREAMING", "OnBeamOpModelPropertyChanged");
                            cmdLineErrorCode = -5;
                        }
                        else if (beamOpProperty.ErrorCode == -974)
                        {
                            strError = TryParseResource("MAXIMUM_PROJECTION_REACHED", "OnBeamOpModelPropertyChanged");
                            cmdLineErrorCode = Convert.ToInt32(ParameterErrorCode.CurrentlyConnectedToMaximumDevices);
                        }

                        // All start state is cleared, a pending command-line request gets its
                        // result code, and the pending IP is dropped.
                        IsStarted = false;
                        IsStarting = false;
                        IsCreating = false;
                        IsSourceChanged = false;

                        if (IsFromCommandLine || _command_line_presentation)
                        {
                            WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, cmdLineErrorCode);
                            IsFromCommandLine = false;
                            _command_line_presentation = false;
                        }

                        Properties.Settings.Default.cmdlineip = string.Empty;
                        Properties.Settings.Default.Save();

                        // The stop and the warning run on a pool thread after the flags above are
                        // already cleared.
                        Task.Factory.StartNew(() =>
                        {

                            mybeamopclient.ManagedStopStream(CID);
                            ShowWarningWindow(WarningMsgWinType.Warning, strError);

                            if (beamOpProperty.ErrorCode == -985)
                            {
                                mybeamopclient.ManagedCloseStream(CID);
                                IsCreated = false;
                            }
                        });

                        break;
                    default:
                        break;

                }
            }
            else if (e.PropertyName == "NotifyRViewWidthHeight")
            {
                // The remote-view frame size is forwarded as a message.
                Tuple<int, int> rview_rect = (Tuple<int, int>)property;
                property = null;


                SendNotificationMessage(rview_rect, "UpdateRViewWidthHeight", NotificationMessage.eMsgType.eTuple);
            }
            else
            {
                string name = e.PropertyName;


                switch (name)
                {
                    case "NotifyRequestStart":
                        RequestStart((ManagedContentID)property);
                        break;

                    case "NotifyRequestStop":
                        RequestStop((ManagedContentID)property);
                        break;

                    case "NotifyRequestPause":
                        RequestPause((ManagedContentID)property);
                        break;

                    case "NotifyRequestResume":
                        RequestResume((ManagedContentID)property);
                        break;

                    case "NotifyRequestMute":
                        RequestMute((ManagedContentID)property);
                        break;

                    case "NotifyRequestUnmute":
                        RequestUnmute((ManagedContentID)property);
                        break;

                    case "NotifyRequestDisconnect":
                        // The payload is unboxed as ulong, so the sender must box exactly a ulong.
                        if (ClientID == (ulong)property)
                        {
                            RequestDisconnect((ulong)property);
                        }
                        break;


                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Switches the capture target to HWND, then calls Start_Execute. A running stream is
        /// stopped, retargeted and replayed, an idle one is retargeted, and without a stream one is
        /// created. For a window target the window is raised and measured first, and if measuring
        /// fails the previous target stays. IsSourceChanged tells Start_Execute to resume or
        /// re-lay-out rather than start.
        /// </summary>
        private async Task ChangeContentSource(System.IntPtr HWND)
        {
            IntPtr previousHwnd = WinHandle;

            // Locked with an idle stream: the target changes silently, IsSourceChanged stays false
            // and the moderator warning is shown. Nothing starts.
            if (IsLocked && !IsStarted && IsCreated)
            {
                IsCreating = false;
                IsStarting = false;

                if (HWND != User32.GetDesktopWindow())
                {
                    if (_WindowHwndTimer.IsEnabled)
                    {
                        _WindowHwndTimer.Stop();
                    }
                }

                mybeamopclient.ManagedStopSource(CID.sid);
                mybeamopclient.ManagedChangeTargetWindow(HWND, CID.sid);

                IsSourceChanged = false;
                WinHandle = HWND;

                ShowModeratorMsg();

                return;
            }

            if (HWND.ToInt64() != User32.GetDesktopWindow().ToInt64())
            {
                BringWindowToFront(HWND);
                WindowCaptureProperty szProperty = new WindowCaptureProperty { hwnd = HWND };
                WindowCaptureProperty posProperty = new WindowCaptureProperty { hwnd = HWND };

                bool bRet = mybeamopclient.ManagedGetCaptureWindowProperty(HWND, szProperty, posProperty);

                if (bRet)
                {

                    // Running, and on another window: stop, retarget and replay. A failed replay
                    // stops the stream.
                    if (IsStarted)
                    {
                        if (HWND != previousHwnd)
                        {
                            if (mybeamopclient != null)
                            {
                                int iRet = mybeamopclient.ManagedStopSource(CID.sid);

                                iRet = mybeamopclient.ManagedChangeTargetWindow(HWND, CID.sid);
                                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $"ManagedChangeTargetWindow ({HWND.ToInt64()}, {CID.sid}) : {iRet}");

                                iRet = mybeamopclient.ManagedPlaySource(CID.sid);
                                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $"ManagedPlaySource ({CID.sid}) : {iRet}");

                                if (iRet != (int)ManagedResults.BEAMOP_SUCCESS)
                                {
                                    mybeamopclient.ManagedStopSource(CID.sid);
                                    mybeamopclient.ManagedStopStream(CID);


                                    IsCreating = false;
                                    IsStarting = false;

                                    await Task.Factory.StartNew(() =>
                                    {
                                        ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "ChangeContentSource"), iRet));
                                    });
                                }
                                else
                                {
                                    IsSourceChanged = true;
                                }
                            }
                        }
                    }
                    else if (!IsStarted && IsCreated)
                    {
                        if (HWND != previousHwnd)
                        {
                            if (mybeamopclient != null)
                            {
                                int iRet = mybeamopclient.ManagedStopSource(CID.sid);
                                iRet = mybeamopclient.ManagedChangeTargetWindow(HWND, CID.sid);
                                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $"ManagedChangeTargetWindow ({HWND.ToInt64()}, {CID.sid}) : {iRet}");


                                if (iRet != (int)ManagedResults.BEAMOP_SUCCESS)
                                {
                                    mybeamopclient.ManagedStopSource(CID.sid);
                                    mybeamopclient.ManagedStopStream(CID);


                                    IsCreating = false;
                                    IsStarting = false;

                                    await Task.Factory.StartNew(() =>
                                    {
                                        ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "ChangeContentSource"), iRet));
                                    });
                                }
                            }
                        }
                    }
                    else if (!IsCreated)
                    {
                        StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_SCREEN;
                        WinHandle = HWND;
                        CreateWindowSharingStream("WINDOW", szProperty, false);
                    }


                    // Whichever branch ran, the target becomes HWND and the window monitor starts.
                    StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_WINDOW;
                    WinHandle = HWND;
                    IsSourceChanged = true;

                    if (IsStarted)
                    {
                        BringWindowToFront(WinHandle);
                    }

                    _WindowHwndTimer.Start();
                }
                else
                {
                    // The window could not be measured, so the previous target is kept and
                    // reapplied.
                    WinHandle = previousHwnd;
                    IsSourceChanged = true;
                    mybeamopclient.ManagedChangeTargetWindow(WinHandle, CID.sid);
                }

            }
            else
            {
                // Desktop target: the same state-dependent steps, without measuring and without
                // the window monitor.
                if (IsStarted)
                {
                    if (HWND != previousHwnd)
                    {
                        if (mybeamopclient != null)
                        {
                            int iRet = mybeamopclient.ManagedStopSource(CID.sid);

                            iRet = mybeamopclient.ManagedChangeTargetWindow(HWND, CID.sid);
                            mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $"ManagedChangeTargetWindow ({HWND.ToInt64()}, {CID.sid}) : {iRet}");

                            iRet = mybeamopclient.ManagedPlaySource(CID.sid);
                            mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $"ManagedPlaySource ({CID.sid}) : {iRet}");

                            if (iRet != (int)ManagedResults.BEAMOP_SUCCESS)
                            {
                                mybeamopclient.ManagedStopSource(CID.sid);
                                mybeamopclient.ManagedStopStream(CID);


                                IsCreating = false;
                                IsStarting = false;

                                await Task.Factory.StartNew(() =>
                                {
                                    ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "ChangeContentSource"), iRet));
                                });
                            }
                            else
                            {
                                WinHandle = HWND;
                                IsSourceChanged = true;
                            }
                        }
                    }
                }
                else if (!IsStarted && IsCreated)
                {
                    if (HWND != previousHwnd)
                    {
                        if (mybeamopclient != null)
                        {
                            int iRet = mybeamopclient.ManagedStopSource(CID.sid);
                            iRet = mybeamopclient.ManagedChangeTargetWindow(HWND, CID.sid);
                            mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $"ManagedChangeTargetWindow ({HWND.ToInt64()}, {CID.sid}) : {iRet}");

                            iRet = mybeamopclient.ManagedPlaySource(CID.sid);
                            mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $"ManagedPlaySource ({CID.sid}) : {iRet}");

                            if (iRet != (int)ManagedResults.BEAMOP_SUCCESS)
                            {
                                mybeamopclient.ManagedStopSource(CID.sid);
                                mybeamopclient.ManagedStopStream(CID);


                                IsCreating = false;
                                IsStarting = false;

                                await Task.Factory.StartNew(() =>
                                {
                                    ShowWarningWindow(WarningMsgWinType.Warning, String.Format(TryParseResource("START_STREAM_FAILED", "ChangeContentSource"), iRet));
                                });
                            }
                            else
                            {
                                WinHandle = HWND;
                                IsSourceChanged = true;
                            }
                        }
                    }

                }
                else if (!IsCreated)
                {
                    StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_SCREEN;
                    WinHandle = HWND;
                    CreateStream("SCREEN", true);
                }


                StreamSource = BeamOp.ManagedStreamSourceType.BEAMOP_SOURCE_SCREEN;
                WinHandle = HWND;
                IsSourceChanged = true;
            }



            // The busy flags are cleared so the guard at the top of Start_Execute lets this call
            // through.
            IsCreating = false;
            IsStarting = false;

            await Start_Execute();
        }


        /// <summary>
        /// Maps the SDK device state to the card's state byte: login 5, receive 0, send 1, auth 2,
        /// error 3, in use 4, anything else 6.
        /// </summary>
        private byte ConvertState(byte state)
        {
            switch ((BeamOp.ManagedDeviceState)state)
            {
                case BeamOp.ManagedDeviceState.BEAMOP_DE_LOGIN:
                    return 5;

                case BeamOp.ManagedDeviceState.BEAMOP_DE_RECV:
                    return 0;

                case BeamOp.ManagedDeviceState.BEAMOP_DE_SEND:
                    return 1;

                case BeamOp.ManagedDeviceState.BEAMOP_DE_AUTH:
                    return 2;

                case BeamOp.ManagedDeviceState.BEAMOP_DE_ERROR:
                    return 3;

                case BeamOp.ManagedDeviceState.BEAMOP_DE_IN_USE:
                    return 4;

                default:
                    return 6;

            }
        }

        /// <summary>
        /// Maps a layout position to 0 (wide, split or minimized) or 1 (tall), and to -1 otherwise.
        /// pos is cut to its low byte first, so 256 is read as 0.
        /// </summary>
        private int ConvertLayoutPosition(int pos)
        {
            switch ((BeamOp.ManagedStreamLayoutPosition)(byte)pos)
            {
                case BeamOp.ManagedStreamLayoutPosition.BEAMOP_POSITION_WIDE:
                    return 0;

                case BeamOp.ManagedStreamLayoutPosition.BEAMOP_POSITION_TALL:
                    return 1;

                case BeamOp.ManagedStreamLayoutPosition.BEAMOP_POSITION_WIDE_LEFT:
                case BeamOp.ManagedStreamLayoutPosition.BEAMOP_POSITION_WIDE_RIGHT:
                case BeamOp.ManagedStreamLayoutPosition.BEAMOP_POSITION_TALL_LEFT:
                case BeamOp.ManagedStreamLayoutPosition.BEAMOP_POSITION_TALL_RIGHT:
                case BeamOp.ManagedStreamLayoutPosition.BEAMOP_POSITION_MINIMIZED:
                    return 0;

                default:
                    return -1;

            }
        }


        #region Cmdline_Tool
        /// <summary>
        /// Writes the command-line result for one IP. Old .error and .finish files are deleted, a
        /// one-line state goes to &lt;ip&gt;.error, and after 200 ms an empty &lt;ip&gt;.finish
        /// follows. A layout of -1 omits the LAYOUT field, and NAME is left out when empty or equal
        /// to the IP. For example, ip "X", name "Y" and err 0 give "State: IP=X, NAME=Y, ERROR=0".
        /// </summary>
        private void WriteCmdLineErrLog(string ip, string name, int layout, int err)
        {
            const string ErrFmt0 = "State: IP={0}, ERROR={1}";
            const string ErrFmt1 = "State: IP={0}, NAME={2}, ERROR={1}";
            const string ErrFmt2 = "State: IP={0}, NAME={3}, LAYOUT={1}, ERROR={2}";

            string result = String.Empty;

            if (ip != "")
            {
                DeleteCmdLineLog(ip);
            }

            if (layout == -1)
            {
                if (String.IsNullOrEmpty(name) || ip == name)
                {
                    result = String.Format(ErrFmt0, ip, err);
                }
                else
                {
                    result = String.Format(ErrFmt1, ip, err, name);
                }
            }
            else
            {
                result = String.Format(ErrFmt2, ip, layout, err, name);
            }

            String statefile = appDataFolder + ip + ".error";

            CommandlineListener.OutputMessage("[WriteCmdLineErrLog] Start: " + statefile);

            StreamWriter streamfile = null;
            // Write failures are only logged, and the finish file is still attempted.
            try
            {
                using (streamfile = new StreamWriter(statefile, false))
                {
                    streamfile.WriteLine(result);
                    CommandlineListener.OutputMessage("[WriteCmdLineErrLog] Write: " + result);
                }

            }
            catch (Exception ex)
            {
                CommandlineListener.OutputMessage("[WriteCmdLineErrLog] Exception Err:" + ex.Message);
            }
            finally
            {
                if (streamfile != null)
                {
                    streamfile.Close();
                    CommandlineListener.OutputMessage("[WriteCmdLineErrLog] Close: " + statefile);
                }
            }

            // The finish file follows the error file after a 200 ms pause.
            Thread.Sleep(200);

            WriteCmdLineFinishLog(ip);
        }

        /// <summary>
        /// Writes an empty line to &lt;ip&gt;.finish, replacing any existing file.
        /// </summary>
        private void WriteCmdLineFinishLog(string ip)
        {
            String statefile = appDataFolder + ip + ".finish";

            CommandlineListener.OutputMessage("[WriteCmdLineFinishLog] Start: " + statefile);

            StreamWriter streamfile = null;
            try
            {
                using (streamfile = new StreamWriter(statefile, false))
                {
                    streamfile.WriteLine(String.Empty);
                    CommandlineListener.OutputMessage("[WriteCmdLineFinishLog] Write");
                }

            }
            catch (Exception ex)
            {
                CommandlineListener.OutputMessage("[WriteCmdLineFinishLog] Exception Err:" + ex.Message);
            }
            finally
            {
                if (streamfile != null)
                {
                    streamfile.Close();
                    CommandlineListener.OutputMessage("[WriteCmdLineFinishLog] Close: " + statefile);
                }
            }
        }

        /// <summary>
        /// Deletes both result files for the IP if they exist; errors are logged and swallowed.
        /// </summary>
        private void DeleteCmdLineLog(string ip)
        {

            string errfile = appDataFolder + ip + ".error";
            string finishfile = appDataFolder + ip + ".finish";


            CommandlineListener.OutputMessage($"[DeleteCmdLineLog] Start");

            try
            {
                if (File.Exists(errfile))
                {
                    File.Delete(errfile);
                    CommandlineListener.OutputMessage($"[DeleteCmdLineLog] Deleted: {errfile}");
                }

                if (File.Exists(finishfile))
                {
                    File.Delete(finishfile);
                    CommandlineListener.OutputMessage($"[DeleteCmdLineLog] Deleted: {finishfile}");
                }


            }
            catch (Exception ex)
            {
                CommandlineListener.OutputMessage("[DeleteCmdLineLog] Exception Err:" + ex.Message);
            }

            CommandlineListener.OutputMessage($"[DeleteCmdLineLog] End");

        }

        #endregion

        /// <summary>
        /// Handles Messenger notifications, which reach every card. MsgContent holds a GCHandle as
        /// an IntPtr, and its Target is the payload: a UID, an IP, a client id, a tuple or a flag.
        /// Most cases first compare the payload with this card's UID, IP or client id.
        /// </summary>
        private async void HandleMessage(NotificationMessage msgobj)
        {
            GCHandle handle = (GCHandle)msgobj.MsgContent;

            switch (msgobj.MsgName)
            {
                case "TrayPlay":

                    // Tray actions go straight to the SDK for the matching card, and the card's
                    // state follows from the resulting stream events.
                    if (ClientControlUID != (String)handle.Target) break;


                    mybeamopclient.ManagedStartStream((byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE, CID);



                    break;

                case "TrayPause":

                    if (ClientControlUID != (String)handle.Target) break;

                    // The pause is sent 500 ms after the tray request.
                    await Task.Delay(500);
                    mybeamopclient.ManagedPauseStream(CID);

                    break;

                case "TrayResume":

                    if (ClientControlUID != (String)handle.Target) break;

                    if (NumofView == 1 || Position == ManagedPresentationPositon.BEAMOP_POSITION_FULL)
                    {
                        mybeamopclient.ManagedLogOp(9);
                        await Task.FromResult(mybeamopclient.ManagedResumeStream(CID, (byte)ManagedStreamLayout.BEAMOP_LAYOUT_TALL));
                    }
                    else
                    {
                        mybeamopclient.ManagedLogOp(9);
                        await Task.FromResult(mybeamopclient.ManagedResumeStream(CID));
                    }


                    break;

                case "TrayStop":

                    if (ClientControlUID != (String)handle.Target) break;


                    mybeamopclient.ManagedStopStream(CID);


                    break;
                case "TrayMute":
                case "TrayUnmute":

                    if (ClientControlUID != (String)handle.Target) break;

                    await Mute_Execute();


                    break;

                case "TrayFScreen":

                    if (ClientControlUID != (String)handle.Target) break;

                    await Task.FromResult(mybeamopclient.ManagedSetStreamFullScreen(CID.cid, CID.sid));
                    break;

                case "TrayUFScreen":

                    if (ClientControlUID != (String)handle.Target) break;

                    await Task.FromResult(mybeamopclient.ManagedSetStreamAutoLayout(CID.cid, CID.sid));

                    break;

                case "UpdateMainUIVisible":


                    // Kept for login handling: while the UI is hidden, code prompts are abandoned.
                    MainUIVisible = (bool)handle.Target;

                    break;

                case "CmdLineStartStream":

                    Tuple<String, int> startArgs = (Tuple<String, int>)handle.Target;

                    if (ClientControlUID == startArgs.Item1)
                    {
                        CommandlineListener.OutputMessage("CmdLineStartStream start: " + startArgs.Item1);

                        // Starts only a created, idle, unlocked stream, where layout 1 is tall and
                        // any other value wide. _command_line_presentation makes the resulting
                        // layout change or failure write the result file. A locked device writes
                        // the Locked result instead.
                        if (IsCreated && !IsStarted && !IsLocked)
                        {
                            byte startlayout = (byte)startArgs.Item2;

                            _command_line_presentation = true;

                            if (startlayout == 1)
                            {
                                mybeamopclient.ManagedStartStream((byte)ManagedStreamLayout.BEAMOP_LAYOUT_TALL, CID);
                                CommandlineListener.OutputMessage($"CmdLineStartStream ManagedStartStream: {startlayout}");
                            }
                            else
                            {
                                mybeamopclient.ManagedStartStream((byte)ManagedStreamLayout.BEAMOP_LAYOUT_WIDE, CID);
                                CommandlineListener.OutputMessage($"CmdLineStartStream ManagedStartStream: {startlayout}");
                            }
                        }
                        else if (IsCreated && IsLocked)
                        {
                            WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.Locked));
                            IsFromCommandLine = false;
                        }

                        CommandlineListener.OutputMessage("CmdLineStartStream end: " + startArgs.Item1);

                    }


                    break;

                case "CmdLineResumeStream":

                    Tuple<String, int, bool> resumeArgs = (Tuple<String, int, bool>)handle.Target;

                    if (ClientControlUID == resumeArgs.Item1)
                    {
                        if (!IsLocked)
                        {
                            byte resumelayout = (byte)resumeArgs.Item2;
                            bool restore = resumeArgs.Item3;

                            // Layout mapping. With restore, 7 and 2 pass through and anything else
                            // becomes 1. Without restore, 1 becomes 2 and anything else 1. So
                            // (restore, 3) gives 1, (no restore, 1) gives 2, and (no restore, 5)
                            // gives 1.
                            if (restore)
                            {
                                if (resumelayout != 7 && resumelayout != 2)
                                {
                                    resumelayout = 1;
                                }
                            }
                            else if (resumelayout == 1)
                            {
                                resumelayout = 2;
                            }
                            else
                            {
                                resumelayout = 1;
                            }

                            mybeamopclient.ManagedResumeStream(CID, resumelayout);
                            WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.NOERROR));
                        }
                    }


                    break;

                case "CmdLinePauseStream":

                    if (ClientControlUID == (String)handle.Target && !IsLocked)
                    {
                        mybeamopclient.ManagedPauseStream(CID);
                    }

                    break;

                case "CmdLineSetStreamLayout":

                    Tuple<String, int> layoutArgs = (Tuple<String, int>)handle.Target;

                    if (ClientControlUID == layoutArgs.Item1)
                    {
                        if (!IsLocked)
                        {
                            byte setlayout = (byte)layoutArgs.Item2;

                            // 1 asks for full screen and any other value for auto layout. Success
                            // is written to the result file at once.
                            if (setlayout == 1)
                            {
                                mybeamopclient.ManagedSetStreamFullScreen(CID.cid, CID.sid);
                            }
                            else
                            {
                                mybeamopclient.ManagedSetStreamAutoLayout(CID.cid, CID.sid);
                            }

                            WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.NOERROR));
                        }
                    }

                    break;

                case "CmdLineStopStream":

                    if (ClientControlUID == (String)handle.Target)
                    {

                        mybeamopclient.ManagedStopStream(CID);

                    }

                    break;

                case "CmdLineMuteStream":

                    Tuple<String, int> muteArgs = (Tuple<String, int>)handle.Target;

                    if (ClientControlUID == muteArgs.Item1)
                    {
                        int toggle = muteArgs.Item2;

                        // 0 mutes and any other value unmutes.
                        if (toggle == 0)
                        {
                            mybeamopclient.ManagedMuteStream(CID);
                        }
                        else
                        {
                            mybeamopclient.ManagedUnmuteStream(CID);
                        }

                        WriteCmdLineErrLog(IpAddrv4, DeviceName, -1, Convert.ToInt32(ParameterErrorCode.NOERROR));

                    }

                    break;

                case "UpdateConnected":

                    if (ClientControlUID != (String)handle.Target) break;

                    // Re-raising IsLocked reruns its handler, which refreshes the Start lock, mute
                    // and images. The stream map is emptied for the session.
                    OnPropertyChanged("IsLocked");

                    if (StreamMap == null)
                    {
                        StreamMap = new Dictionary<uint, BeamOp.ManagedStreamDirection>();
                    }

                    if (StreamMap != null)
                    {
                        StreamMap.Clear();
                    }

                    IsFullScreenEnabled = false;

                    break;

                case "RestartSourceEngine":

                    // Each send stream of this card has its source paused and resumed, iterating a
                    // copy of the keys.
                    if (WinHandle == IntPtr.Zero) break;

                    if (StreamMap != null)
                    {
                        List<uint> StreamIdList = new List<uint>(StreamMap.Keys);

                        foreach (uint id in StreamIdList)
                        {
                            BeamOp.ManagedStreamDirection dir = StreamMap[id];

                            if (dir == BeamOp.ManagedStreamDirection.BEAMOP_STREAM_DIRECTION_SEND)
                            {
                                mybeamopclient.ManagedPauseSource(id);
                                mybeamopclient.ManagedResumeSource(id);
                            }
                        }
                    }

                    break;

                case "RemoveHandler":

                    if (ClientControlUID != (String)handle.Target) break;

                    // A card removed while still connecting first reports the failed connect.
                    if (IsConnecting)
                    {
                        SendBlurMsg(false);

                        ShowWarningWindow(WarningMsgWinType.Error, TryParseResource("CONNECT_TO_DEVICE_FAILED", "HandleMessage"));

                        if (StreamMap != null)
                        {
                            StreamMap.Clear();
                        }
                    }

                    // Detaching from the client and from the Messenger happens on a 500 ms timer
                    // tick rather than during this message.
                    DispatcherTimer _timer = new DispatcherTimer();
                    _timer.Interval = TimeSpan.FromMilliseconds(500);
                    _timer.Tick += (sender, args) =>
                    {
                        mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;
                        Messenger.Default.Unregister(this);
                        _timer.Stop();
                    };
                    _timer.Start();

                    break;
                case "TriggerConnect":

                    if (IpAddrv4 != (String)handle.Target) break;

                    Connect_Execute();

                    break;

                case "ForceStopConnect":
                    if (IpAddrv4 != (String)handle.Target) break; //IP Address
                    // This makes OnClientError and WaitFailReasonUpdated give up on the current
                    // connect.
                    _isCancelConnect = true;

                    break;

                case "SourceContentHwndClosed":
                    // Not filtered by card: every card that is projecting stops and removes its
                    // source.
                    if (IsStarted)
                    {
                        Stop_Execute();
                        int iRet = mybeamopclient.ManagedStopSource(CID.sid);

                        if (iRet != (int)ManagedResults.BEAMOP_SUCCESS)
                        {
                            mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_ERROR, $"Remove Source Failed {iRet}");
                        }
                    }

                    break;
                case "GetWindowListDone":
                    // The picker has listed the windows for this client, so the blur is removed.
                    uint cid = (uint)handle.Target;

                    if (cid != ClientID)
                        break;

                    SendBlurMsg(false);

                    break;

                case "UpdateCaptWinInfoToClientControl":

                    // The window chosen in the picker becomes the new target through
                    // ChangeContentSource.
                    Tuple<uint, IntPtr> pWinInfo = (Tuple<uint, IntPtr>)handle.Target;

                    if (pWinInfo.Item1 != ClientID)
                        break;



                    if (mybeamopclient != null)
                    {
                        IntPtr HWND = pWinInfo.Item2;
                        await ChangeContentSource(HWND);
                    }
                    break;
                case "StopRVStream":

                    //Service Side Rvew Close
                    if (AppSettings.Instance.RemoteViewContentID.cid == ClientID)
                    {
                        // The remote view owned by this client was closed on the server side.
                        IsRemoteViewVisible = false;
                        CloseRemoteViewStream(AppSettings.Instance.RemoteViewContentID);
                        SendNotificationMessage(true, "StopRVStreambyServer", NotificationMessage.eMsgType.eBoolean);
                    }
                    break;
                case "StartRVStream":

                    if (AppSettings.Instance.RemoteViewContentID.cid == ClientID)
                    {
                        uint requestedClientId = (uint)handle.Target;

                        await Task.Factory.StartNew(() => StartRemoteView(requestedClientId));
                    }

                    break;
                case "BlurStatus":
                    BlurStatus = (bool)handle.Target;

                    break;

                case "LoginCodeDlgResult":
                    LoginCodeDlgResult = (bool)handle.Target;

                    break;

                case "LoginCode":
                    LoginCode = handle.Target as string;
                    break;

                case "CloseRVWindow":

                    // The viewer closed: the stream is closed, and both the shared id and RVID are
                    // reset to zero.
                    if (AppSettings.Instance.RemoteViewContentID.cid == ClientID)
                    {
                        CloseRemoteViewStream(AppSettings.Instance.RemoteViewContentID);
                        ManagedContentID rvcid = AppSettings.Instance.RemoteViewContentID;
                        rvcid.sid = 0;
                        rvcid.cid = 0;
                        AppSettings.Instance.RemoteViewContentID = RVID = rvcid;
                    }
                    break;

                case "ConnectSelectedDevice":

                    List<String> deviceinfo = handle.Target as List<String>;


                    // Either the (name, UID) pair or the (IP, MAC) pair must match the two-item
                    // list.
                    if (!IsConnected && deviceinfo[0] == DeviceName && deviceinfo[1] == ClientControlUID)
                    {
                        Connect_Execute();
                    }
                    else if (!IsConnected && deviceinfo[0] == IpAddrv4 && deviceinfo[1] == MacAddr)
                    {
                        Connect_Execute();
                    }

                    break;

                case "UpdateManualDeviceConnecting":
                    String uid = (String)handle.Target;

                    if (ClientControlUID != uid) break;

                    IsConnecting = true;

                    break;

                case "ConnectManualDevice":
                    String ip = (string)handle.Target; //IP Address

                    if (!IsConnected && ip == IpAddrv4)
                    {
                        // Manual devices pass the IP as the MAC and use the discovery default
                        // port.
                        ConnectManualDevice(ip, DiscoveryServiceModel.defaultPort, ip);
                    }
                    break;

                case "OnWM_SIZE_CHANGE":

                    int sizeType = (int)handle.Target;

                    switch (sizeType)
                    {
                        case 1: // SIZE_MINIMIZED

                            // The minimize requested by a whole-screen pause. The pause is sent at
                            // ApplicationIdle priority, and after 200 ms the main window is
                            // restored. Clearing IsWaitingMinimized makes this happen once per
                            // request.
                            if (StartButtonActiveImageSource == PauseButtonActiveSource)
                            {
                                if (IsWaitingMinimized)
                                {
                                    IsWaitingMinimized = false;
                                    await Dispatcher.InvokeAsync(async () =>
                                    {
                                        mybeamopclient.ManagedLogOp(8);
                                        await Task.FromResult(mybeamopclient.ManagedPauseStream(CID));
                                    }, DispatcherPriority.ApplicationIdle);



                                    await Task.Delay(200);
                                    await Dispatcher.InvokeAsync(() =>
                                    {
                                        Application.Current.MainWindow.WindowState = WindowState.Normal;
                                    });


                                }
                            }

                            break;
                    }
                    break;




                default:
                    break;
            }
        }

        /// <summary>
        /// The blur travels through the client's NotifyBeamOpPropertyChange as a BlurEffect
        /// property.
        /// </summary>
        private void SendBlurMsg(bool bEnable)
        {
            BeamOpProperty blurProperty = new BeamOpProperty();
            blurProperty.PropertyName = "BlurEffect";
            blurProperty.PropertyValue = bEnable;

            mybeamopclient.NotifyBeamOpPropertyChange = blurProperty;
        }

        private void StartSourceEngine(IntPtr hwnd, bool bEnable)
        {

        }

        private void PauseSourceEngine()
        {
        }

        private void ResumeSourceEngine()
        {
        }
        /// <summary>
        /// Pulls the main window back inside the desktop window's rectangle, converting device
        /// pixels to window units with the composition transform. At scale 1.5, a right edge of
        /// 2880 px is 1920 units; with Width 800 the largest Left is 1120, so a Left of 1500
        /// becomes the smaller of 1120 and the window's screen X, and never below 0.
        /// </summary>
        void MoveToView()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                MainWindow mwindow = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

                if (mwindow == null)
                {
                    return;
                }

                var source = PresentationSource.FromVisual(mwindow);




                if (source == null)
                {
                    return;
                }

                double m11 = source.CompositionTarget.TransformToDevice.M11;
                double m22 = source.CompositionTarget.TransformToDevice.M22;

                Point pos = mwindow.PointToScreen(new Point(0, 0));

                Rect rct = new Rect(new Point(pos.X * m11, pos.Y * m22), new Size(mwindow.Width * m11, mwindow.Height * m22));

                User32.RECT activeWorkspaceMonitorRect = new User32.RECT();

                User32.GetWindowRect(User32.GetDesktopWindow(), ref activeWorkspaceMonitorRect);


                if (mwindow.Left < 0 || mwindow.Left > activeWorkspaceMonitorRect.right / m11 - mwindow.Width)
                {
                    mwindow.Left = Math.Max(0, Math.Min(activeWorkspaceMonitorRect.right / m11 - mwindow.Width, rct.Left / m11));
                }

                if (mwindow.Top < 0 || mwindow.Top > activeWorkspaceMonitorRect.bottom / m22 - mwindow.Height)
                {
                    mwindow.Top = Math.Max(0, Math.Min(activeWorkspaceMonitorRect.bottom / m22 - mwindow.Height, rct.Top / m22));
                }


            }));
        }

        /// <summary>
        /// Wraps the target in a GCHandleProvider that is disposed right after the Messenger send,
        /// so receivers read Target during delivery. Errors are written to the console.
        /// </summary>
        private void SendNotificationMessage(object target, string msgName,
            NotificationMessage.eMsgType msgType = NotificationMessage.eMsgType.eObject)
        {
            try
            {
                using (var gch = new GCHandleProvider(target))
                {
                    var message = new NotificationMessage()
                    {
                        MsgName = msgName,
                        MsgType = msgType,
                        MsgContent = gch.Pointer
                    };
                    Messenger.Default.Send(message);
                }

            }
            catch (Exception ex)
            {

                Console.WriteLine($"SendNotificationMessage exception:{ex.Message}");
            }

        }


        /// <summary>
        /// Looks up a localized string. A missing key is logged with the caller's name and yields
        /// an empty string, which also empties any String.Format result built from it.
        /// </summary>
        private string TryParseResource(string resourceName, string sClass)
        {
            string value = string.Empty;
            try
            {
                value = (string)Application.Current.FindResource(resourceName);
            }
            catch (Exception ex)
            {
                mybeamopclient.ManagedLog(4, "[" + sClass + "][TryParseResource]" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return value;
        }
    }
}
