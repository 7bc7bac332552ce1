/*
 * Main window view model: the constructor first counts running processes of the same name to
 * decide this instance's role. The first instance starts an IPC server whose commands reach
 * CLListener and then ParseCommandLineEx. Any later instance sends its comma-joined command line
 * to the first instance and exits the process. The first instance then starts the native client
 * singleton, logs machine details and loads the portable settings file. It also starts one-shot
 * dispatcher timers for later startup work and reports whether any usable IPv4 interface exists.
 * The rest of the class exposes bindable state, including a filtered view of discovered devices
 * whose TextFilter setter refreshes the view and sets NoFoundDevice.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;
using garvafen.Model;
using System.Windows.Data;
using System.Windows.Shell;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Threading;
using System.Runtime.Remoting.Messaging;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using IPCService;
using BeamOpWrapper;
using garvafen.Views;
using System.Windows.Interop;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.CSharp;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Policy;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Runtime.InteropServices.ComTypes;
using System.Management;
using Bluegrams.Application;
using System.IO;
using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;
using System.Reflection;
using System.Text.RegularExpressions;


namespace garvafen.ViewModel
{
    partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Field initializers run before the constructor body applies the portable settings
        /// provider, so this first value comes from the default provider; the constructor reads the
        /// setting again after the provider is switched.
        /// </summary>
        public bool IsShowFavotireOnly { get; set; } = global::garvafen.Properties.Settings.Default.showFavoriteOnly;


        //---2025/05/07 virtual speaker
        public bool IsEnableVirtualSpeaker { get; set; } = global::garvafen.Properties.Settings.Default.enableVirtualSpeaker;

        /// <summary>
        /// Set from the client's ManagedVirtualSpeakerAvailable query during construction.
        /// </summary>
        bool IsVirtualSpeakerAvailable = false;
        /// <summary>
        /// Holds the result of ManagedUseVirtualSpeaker, which is only called when the setting is
        /// on and the speaker is available; in every other case this stays false.
        /// </summary>
        bool IsEnabledVirtualSpeaker = false;

        /// <summary>
        /// Starts collapsed; the setter raises a change notification on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        private Visibility _IsShowMoveToTop = Visibility.Collapsed;
        public Visibility IsShowMoveToTop
        {
            get => _IsShowMoveToTop;
            set 
            {
                _IsShowMoveToTop = value;
                OnPropertyChanged("IsShowMoveToTop");
            }
        }
        private string _CONNECTION_COUNT = "";
        public string CONNECTION_COUNT 
        {
            get => _CONNECTION_COUNT;
            set 
            {
                _CONNECTION_COUNT = value;
                OnPropertyChanged("CONNECTION_COUNT");
            }
        }
        /// <summary>
        /// Built once, when the view model is created, from a relative resource URI.
        /// </summary>
        public ImageSource loadingAnimUriSource = new BitmapImage(new Uri("/wivia R+;component/Resources/loading_animation.gif", UriKind.Relative));
        public bool _isMainUIEnable;
        public bool _isSearchFocused;

        /// <summary>
        /// Ends with a separator so file names can be appended directly; the constructor creates
        /// the folder when it is missing and passes it to ManagedSetLogPath.
        /// </summary>
        readonly string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\BeamOp" + @"\logs" + @"\";

        /// <summary>
        /// Named manual-reset event opened in the constructor; its createNew flag shows whether
        /// another process already holds the same name.
        /// </summary>
        private static EventWaitHandle s_event;

        /// <summary>
        /// FindResource throws when the key is absent from the application resources, so a missing
        /// entry fails construction of the view model.
        /// </summary>
        readonly string _searchTitleName = (string)Application.Current.FindResource("NEARBY_ASTROS");


        /// <summary>
        /// Static, so every instance shares it; assigned from DiscoveryServiceModel.Devicelist in
        /// the constructor.
        /// </summary>
        private static ObservableCollection<DeviceItem> _devicelist;

        /// <summary>
        /// Hidden message window; the constructor forwards each of its WndProcCalled events to
        /// ProcessMessage.
        /// </summary>
        readonly SpongeWindow _sponge;

        readonly RelayCommand<CancelEventArgs> _closingCommand;

        private ObservableCollection<ClientControl> _deviceusercontrol;
        private ObservableCollection<ClientControl> _connecteddeviceusercontrol;
        private ObservableCollection<ClientControl> _gc_deviceusercontrol;

        /// <summary>
        /// One-shot 10 ms timer that sorts the device list; the constructor creates it without
        /// starting it.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// One-shot 50 ms timer that runs AppStartupMainAQJ on the UI thread once the constructor
        /// has returned and the dispatcher runs.
        /// </summary>
        private DispatcherTimer _AQJChkTimer;
        /// <summary>
        /// One-shot timer that runs CheckOTA 10 seconds after construction.
        /// </summary>
        private DispatcherTimer _OTAChkTimer;
        /// <summary>
        /// When it ticks, it shows the spinner and disables the main UI; the constructor creates it
        /// but does not start it.
        /// </summary>
        private DispatcherTimer _BusyTimeoutTimer;
        /// <summary>
        /// One-shot 500 ms timer that opens the streaming source and applies the saved audio and
        /// quality settings.
        /// </summary>
        private DispatcherTimer _StartSourceEngineTimer;
        private ICollectionView _deviceControlView;
        private ICollectionView _connectedDeviceControlView;
        private IntPtr _hMonitorOn;
        MyBeamOpClient mybeamopclient;

        readonly bool bEnableBroadcast = true;

        bool _refreshing = false;

        bool _isUpdateAvailable = false;
        /// <summary>
        /// Readonly, so this and the two IPC flags below can only be assigned inside the
        /// constructor, which is where the retry loops set them.
        /// </summary>
        readonly bool IsCommandlineMode = false;
        readonly bool IsIPCServerOn = false;
        readonly bool IsIPCClientOn = false;

        bool _isClosing = false;


        /// <summary>
        /// Used only by a second instance, which sends its arguments through it; the first instance
        /// leaves this null.
        /// </summary>
        IPCService.CommandlineComm IPCClient = null;
        /// <summary>
        /// Used only by the first instance; its received commands are handed to
        /// CLListener.AddCommandEx.
        /// </summary>
        IPCService.CommandlineComm IPCServer = null;

        /// <summary>
        /// Legacy settings file name; if only this file exists, it is copied to the new name once
        /// and never overwritten afterwards.
        /// </summary>
        readonly string strOldSysCfgName = "portable.config";

        readonly string strNewSysCfgName = "setting.config";

        readonly string strBookmarkListFullName = "FavoriteList.json";

        /// <summary>
        /// Desktop window handle, taken when the field initializers run.
        /// </summary>
        readonly IntPtr _monitor_window_handle = User32.GetDesktopWindow();

        CommandlineListener CLListener = null;

        List<System.Threading.Thread> ThreadList = new List<System.Threading.Thread>();

        /// <summary>
        /// Filled in the constructor with one entry per IPv4 address that is not loopback, belongs
        /// to an interface that is up and has a subnet mask that can be found.
        /// </summary>
        private List<NetworkInterfaceItem> _NetworkInterfaceItems;



        private Connected _connectedList;
        private Standby _standbyList;

        bool _clearSearchTextVisible;

        bool _isLoadingSpinnerEnable;
        bool _isBusy;

        double _speedRatio;

        string _settingButtonActiveImageSource = SettingButtonActiveSource;
        string _settingButtonClickImageSource = SettingButtonClickSource;

        private WindowState _windowState = WindowState.Normal;


        /// <summary>
        /// Backing field for SelectedUserControl; the setter ignores null, so once set it cannot be
        /// cleared through the property.
        /// </summary>
        private ClientControl selectUserControl;

        string _manualConnectIP = string.Empty;


        private string _textWaterMark;

        string _textNoSuchDevice;

        bool _noFoundDevice;

        string _textFilter;

        
        bool _bkgBlurEffectValue;

        bool _IsMainUIVisible = false;
        /// <summary>
        /// Lazy quantifier takes the shortest text between braces: "a {x} b {y}" yields captures
        /// "x" and "y" rather than one match spanning "x} b {y".
        /// </summary>
        Regex curlyBracketRegex = new Regex(@"\{(.+?)\}");

        public bool IsMainUIVisible
        {
            get 
            {
                return _IsMainUIVisible;
            }
            set 
            {
                _IsMainUIVisible = value;
                OnPropertyChanged("IsMainUIVisible");
            }
        }

        public RelayCommand<CancelEventArgs> ClosingCommand { get { return _closingCommand; } }
        public string SettingButtonActiveImageSource { get { return _settingButtonActiveImageSource; } set { _settingButtonActiveImageSource = value; OnPropertyChanged("SettingButtonActiveImageSource"); } }
        public string SettingButtonClickImageSource { get { return _settingButtonClickImageSource; } set { _settingButtonClickImageSource = value; OnPropertyChanged("SettingButtonClickImageSource"); } }

        /// <summary>
        /// Lazily takes the default view of DiscoveryUserControl, which WPF shares with every
        /// binding to that same collection, so the filter applies wherever that view is shown.
        /// </summary>
        public ICollectionView DeviceControlView
        {
            get
            {
                if (_deviceControlView == null)
                {
                    _deviceControlView = CollectionViewSource.GetDefaultView(DiscoveryUserControl);
                    // Items that are not ClientControl reach Filter as null.
                    _deviceControlView.Filter = o => Filter(o as ClientControl);
                }
                return _deviceControlView;
            }
            // The filter is installed only when the getter creates the view; a view assigned here
            // is stored as given, and replacing DiscoveryUserControl does not reset the cached
            // view.
            set
            {
                ICollectionView tempView = _deviceControlView;
                _deviceControlView = value;
                OnPropertyChangedExt("DeviceControlView", tempView, value);
            }
        }

        public ICollectionView ConnectedDeviceControlView
        {
            get
            {
                if (_connectedDeviceControlView == null)
                {
                    // Unlike the discovery view, this one has no filter, so every connected
                    // control is shown.
                    _connectedDeviceControlView = CollectionViewSource.GetDefaultView(ConnectedDeviceUserControl);
                }
                return _connectedDeviceControlView;
            }
            set
            {
                _connectedDeviceControlView = value;
                OnPropertyChanged("ConnectedDeviceControlView");
            }
        }


        public bool IsUpdateAvailAble { get{ return _isUpdateAvailable; } set { _isUpdateAvailable = value; OnPropertyChanged("IsUpdateAvailAble"); } }
        public bool Refreshing { get { return _refreshing; } set { _refreshing = value; OnPropertyChanged("Refreshing"); } }
        public bool ClearSearchTextVisible { get { return _clearSearchTextVisible; } set { _clearSearchTextVisible = value; OnPropertyChanged("ClearSearchTextVisible"); } }
        public bool IsLoadingSpinnerEnable { get { return _isLoadingSpinnerEnable; } set { _isLoadingSpinnerEnable = value; OnPropertyChanged("IsLoadingSpinnerEnable"); } }
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; OnPropertyChanged("IsBusy"); } }
        public double SpeedRatio { get{ return _speedRatio; } set { _speedRatio = value; OnPropertyChanged("SpeedRatio"); } }
        public bool IsMainUIEnable { get { return _isMainUIEnable; } set { _isMainUIEnable = value; OnPropertyChanged("IsMainUIEnable"); } }
        public bool IsSearchFocused { get { return _isSearchFocused; } set { _isSearchFocused = value; OnPropertyChanged("IsSearchFocused"); } }
        
        
        /// <summary>
        /// Never returns null: if the collection was set to null, the next read creates a fresh
        /// empty collection.
        /// </summary>
        public ObservableCollection<ClientControl> DiscoveryUserControl
        {
            get
            {
                if (_deviceusercontrol == null)
                {
                    _deviceusercontrol = new ObservableCollection<ClientControl>();
                }
                return _deviceusercontrol;
            }
            set
            {
                ObservableCollection<ClientControl> tempList = _deviceusercontrol;
                _deviceusercontrol = value;
                // Passes the old and new collections so listeners can see both.
                OnPropertyChangedExt("DiscoveryUserControl", tempList, value);
            }
        }

        public ObservableCollection<ClientControl> ConnectedDeviceUserControl
        {
            get
            {
                if (_connecteddeviceusercontrol == null)
                {
                    _connecteddeviceusercontrol = new ObservableCollection<ClientControl>();
                }
                return _connecteddeviceusercontrol;
            }
            set
            {
                _connecteddeviceusercontrol = value;
                OnPropertyChanged("ConnectedDeviceUserControl");
            }
        }

        public ObservableCollection<ClientControl> GC_DeviceUserControl
        {
            get
            {
                if (_gc_deviceusercontrol == null)
                {
                    _gc_deviceusercontrol = new ObservableCollection<ClientControl>();
                }
                return _gc_deviceusercontrol;
            }
            set
            {
                _gc_deviceusercontrol = value;
                OnPropertyChanged("GC_DeviceUserControl");
            }
        }

        public ClientControl SelectedUserControl
        {
            get
            {
                return selectUserControl;
            }
            set
            {
                // Null assignments are dropped with no notification, so a cleared selection in the
                // UI leaves the previous control selected here.
                if (value == null) return;
                selectUserControl = value;
                OnPropertyChanged("SelectedUserControl");
            }
        }
        
        public string TextWaterMark { get { return _textWaterMark; } set { _textWaterMark = value; OnPropertyChanged("TextWaterMark"); } }
        public string TextNoSuchDevice { get { return _textNoSuchDevice; } set { _textNoSuchDevice = value; OnPropertyChanged("TextNoSuchDevice"); } }
        public bool NoFoundDevice { get { return _noFoundDevice; } set { _noFoundDevice = value; OnPropertyChanged("NoFoundDevice"); } }

        /// <summary>
        /// Order matters: the new text is stored before Refresh so Filter sees it, and the
        /// notification is raised last with the old and new values.
        /// </summary>
        public string TextFilter
        {
            get { return _textFilter; }
            set
            {
                string tempStr = _textFilter;
                _textFilter = value;

                // Reading DeviceControlView ensures the view exists, so the backing field used on
                // the next line is not null.
                DeviceControlView.Refresh();
                // Enumerating the view counts only items that pass the filter; for example, a text
                // that matches none of five controls gives 0, so NoFoundDevice becomes true.
                int itemcount = _deviceControlView.Cast<Object>().Count();
                if (itemcount == 0) NoFoundDevice = true; else NoFoundDevice = false;
                OnPropertyChangedExt("TextFilter", tempStr, value);
            }
        }

        public string SearchTitleName { get { return _searchTitleName; } }
        /// <summary>
        /// Plain auto-property; changing it raises no notification, so bindings only read its value
        /// when they first evaluate.
        /// </summary>
        public int BkgBlurRadius { get; set; } 

        public bool BkgBlurEffectValue { get { return _bkgBlurEffectValue; } set { _bkgBlurEffectValue = value; OnPropertyChanged("BkgBlurEffectValue"); } }

        /// <summary>
        /// Each read creates a new command object, so state held by a command is not shared between
        /// two reads of the property.
        /// </summary>
        public IAsyncCommand RefrechDiscovery { get { return new AsyncCommand(RefrechDiscovery_Execute, RefrechDiscovery_CanExecute); } }
        public ICommand ClearSearchText { get { return new RelayCommand(ClearSearchText_Execute, ClearSearchText_CanExecute); } }
        public ICommand AddIpList { get { return new RelayCommand(AddIpList_Execute, AddIpList_CanExecute); } }
        public ICommand Settings { get { return new RelayCommand(Settings_Execute, Settings_CanExecute); } }

        public ICommand FilterTextChangedCommand { get { return new RelayCommand(FilterTextChangedCommand_Execute, FilterTextChangedCommand_CanExecute); } }
        public ICommand MainUIMouseDown { get { return new RelayCommand(MainUIMouseDown_Execute, MainUIMouseDown_CanExecute); } }
        public ICommand FilterTextEnterPressedCmd { get { return new RelayCommand(FilterTextEnterPressedCmd_Execute, FilterTextEnterPressedCmd_CanExecute); } }
        public ICommand WindowLoaded { get { return new RelayCommand(WindowLoaded_Execute, WindowLoaded_CanExecute); } }

        public ICommand WindowClosing { get { return new RelayCommand(WindowClosing_Execute, WindowClosing_CanExecute); } }
        public ICommand NotifyIconOpenCommand { get { return new RelayCommand(NotifyIconOpen_Execute, NotifyIconOpen_CanExecute); } }
        public ICommand NotifyIconExitCommand { get { return new RelayCommand(NotifyIconExit_Execute, NotifyIconExit_CanExecute); } }
        public ICommand ScrollToTop { get { return new RelayCommand(ScrollToTop_Execute, ScrollToTop_CanExecute); } }


        public WindowState WindowState { get { return _windowState; } set { _windowState = value; OnPropertyChanged("WindowState"); } }

        /// <summary>
        /// The instance check must run before any setup: a second process forwards its arguments
        /// and calls Environment.Exit, so none of the later initialization happens there.
        /// </summary>
        public MainViewModel()
        {
            mybeamopclient = MyBeamOpClient.Instance;


            Process currentproc = Process.GetCurrentProcess();
            // The result includes this process, so a count of 1 means no other copy with the same
            // process name is running.
            Process[] alreadyRunningProcs = Process.GetProcessesByName(currentproc.ProcessName);

            string[] cmdArgs = Environment.GetCommandLineArgs();

            int RetryCount = 0;


            IsCommandlineMode = IsCommandLineMode(cmdArgs);

            logInfo($"The number of Process wivia+ {alreadyRunningProcs.Count()}");

            if (alreadyRunningProcs.Count() == 1)
            {
                CLListener = new CommandlineListener();

                // Commands received by the IPC server go through CLListener.AddCommandEx and are
                // parsed by ParseCommandLineEx.
                CLListener.PCLD = new CommandlineListener.ParseCommandLineDelegate(ParseCommandLineEx);


                IPCServer = new IPCService.CommandlineComm(CommandlineComm.Globals.IPC_SERVICE_SERVER);

                IPCServer.ACD = new CommandlineComm.AddCommandDelegate(CLListener.AddCommandEx);
                // Up to 3 attempts, with 200 ms between them; if all fail, IsIPCServerOn stays
                // false and startup continues, only logging the failure below.
                RetryCount = 3;

                while (RetryCount > 0)
                {
                    if (IPCServer.StartServer())
                    {
                        IsIPCServerOn = true;
                        break;
                    }

                    RetryCount--;

                    System.Threading.Thread.Sleep(200);
                }



                // Started whether or not the server came up; threads are foreground by default, so
                // the process keeps running until AddCommand returns.
                Thread ipcThread4AddCmd = new Thread(new ThreadStart(AddCommand));

                ipcThread4AddCmd.Start();
            }
            else
            {
                RetryCount = 3;

                // With only the executable path present, "-G" is appended so the running instance
                // still gets a command; for example, ["app.exe"] becomes the message "app.exe,-G".
                if (cmdArgs.Count() == 1)
                {
                    cmdArgs = cmdArgs.Concat(new string[] { "-G" }).ToArray<string>();
                }

                // Arguments are joined with commas, so an argument that itself contains a comma
                // cannot be told apart from two arguments on the receiving side.
                string IPCMessage = string.Join(",", cmdArgs);

                IPCClient = new IPCService.CommandlineComm(CommandlineComm.Globals.IPC_SERVICE_CLIENT);

                // Up to 3 attempts, with 100 ms between them; SendMessage is called afterwards
                // whether or not InitClient succeeded.
                while (RetryCount > 0)
                {
                    if (IPCClient.InitClient())
                    {
                        IsIPCClientOn = true;
                        break;
                    }

                    RetryCount--;

                    System.Threading.Thread.Sleep(100);
                }

                IPCClient.SendMessage(IPCMessage);

                // For a kill command, polls up to 10 times at 100 ms intervals, about one second,
                // until only this process is left.
                if (IsKillCommnad(cmdArgs) == true)
                {
                    RetryCount = 10;

                    do
                    {
                        alreadyRunningProcs = Process.GetProcessesByName(currentproc.ProcessName);
                        RetryCount--;

                        System.Threading.Thread.Sleep(100);
                    }
                    while (alreadyRunningProcs.Count() != 1 && RetryCount > 0);
                }

                logInfo("Another Process is kill. The Remaining is One");


                // Ends the process at once, so the return below is never reached.
                System.Environment.Exit(0);

                return;
            }

            string logmsg = String.Empty;

            if (IsIPCServerOn)
            {
                logmsg = "IPC Server is Running Successfully";
            }
            else
            {
                logmsg = "IPC Server didn't Running";
            }


            logInfo(logmsg);


            _closingCommand = new RelayCommand<CancelEventArgs>(OnClosingCommand);
            
            
            // Command-line values are cleared, with -1 as the layout's reset value, and saved at
            // each first-instance start so values from an earlier run are not read as current;
            // this save runs before the portable provider is applied further down.
            Properties.Settings.Default.cmdlineusername = string.Empty;
            Properties.Settings.Default.cmdlineuserlogincode = string.Empty;
            Properties.Settings.Default.cmdlineip = string.Empty;
            Properties.Settings.Default.cmdlinelayout = -1;
            Properties.Settings.Default.Save();

            string mainmodulepath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

            string mainmoduleFolder = System.IO.Path.GetDirectoryName(mainmodulepath);

            DirectoryInfo di_garvafen_exe_folder = new DirectoryInfo(mainmoduleFolder);

            // Marker files beside the executable: only their presence is checked, and their
            // contents are never read.
            FileInfo[] multicastmodelist = di_garvafen_exe_folder.GetFiles("multicast.only");

            FileInfo[] broadcastmodelist = di_garvafen_exe_folder.GetFiles("broadcast.only");

            FileInfo[] discoverdumpmodelist = di_garvafen_exe_folder.GetFiles("discovery.dump");




            bool controlpanelvisible = false;

            bool multicastmode = multicastmodelist.Length != 0;
            bool broadcastmode = broadcastmodelist.Length != 0;

            bool discoverdump = discoverdumpmodelist.Length != 0;

            

            // Passes the assembly version string and the three mode flags to the native client;
            // the control panel flag is always false here.
            mybeamopclient.ManagedInitDeviceManager(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), controlpanelvisible, multicastmode, broadcastmode, discoverdump);

            mybeamopclient.PropertyChanged += OnBeamOpModelPropertyChanged;

            PropertyChanged += OnMainViewModelPropertyChanged;
            DiscoveryUserControl.CollectionChanged += OnDiscoveryUserControl_CollectionChanged;
            

            // listen to messages
            Microsoft.Win32.SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;



            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(appDataFolder))
            {
                System.IO.Directory.CreateDirectory(appDataFolder);
            }
            
            if (mybeamopclient != null)
            {
                mybeamopclient.ManagedSetLogPath(appDataFolder);

                

// Create a ManagementObjectSearcher object
                    SelectQuery query = new SelectQuery("Select * from Win32_ComputerSystem");

                    // Queries WMI for the computer system; for each result, the manufacturer and
                    // model line and the OS version line are both logged.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                    {
                        // Loop through the results
                        foreach (ManagementObject queryObj in searcher.Get())
                        {
                            // Fetches the object's properties before they are read.
                            queryObj.Get();
                            // Log the computer system information
                            string logmessage = String.Format("{0} {1}", queryObj["Manufacturer"], queryObj["Model"]);

                    
                    
                    OperatingSystem os = Environment.OSVersion;
                    String osVersionMessage = String.Format("{0}", os.ToString());

                    mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, logmessage);
                    mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, osVersionMessage);
                }
                    }

                // Primary screen bounds from Windows Forms are logged as width by height, for
                // example "1920x1080".
                string Screen_width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width.ToString();

                string Screen_height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height.ToString();

                string screenSizeMessage = String.Format("{0}x{1}", Screen_width, Screen_height);

                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, screenSizeMessage);




                // Walks every video controller and every property of the class, but logs only
                // Description.
                ManagementClass management = new ManagementClass("Win32_VideoController");

                PropertyDataCollection properties = management.Properties;

                ManagementObjectCollection mCollection = management.GetInstances();

                foreach (ManagementObject mo in mCollection)
                {
                    foreach (PropertyData property in properties)
                    {
                        // A controller whose Description value is null makes ToString throw; the
                        // empty catch skips that controller's line instead of ending the loop.
                        try
                        {
                            if (property.Name == "Description")
                            {
                                string videoControllerMessage = String.Format("{0}", mo.Properties[property.Name].Value.ToString());
                                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, videoControllerMessage);
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Each management object is disposed after use, and the collection and class
                    // after the loop.
                    mo.Dispose();
                }
                mCollection.Dispose();
                management.Dispose();
            }
                // Create a SpongeWindow instance. This object will receive windows messages.
            _sponge = new SpongeWindow();
            _sponge.WndProcCalled += (s, e) => ProcessMessage(e);


            //We need this to recover from standbys

    
            registerMonitorNotification();

            IsMainUIEnable = true;

            SpeedRatio = 1;

            // createNew is false when another process already created an event with this name.
            s_event = new EventWaitHandle(false, EventResetMode.ManualReset, "GarvafenClient#startup", out bool createNew);

            // The two conditions are exact opposites, so one branch always runs; Shutdown does not
            // stop this constructor, which still goes on to ShowVersion at the end.
            if ((!createNew) && (!AppTraceSources.IsMultiInstanceFileExist()))
            {
                // Already another instance
                Application.Current.Shutdown();
            }
            else
            if ((createNew) || (AppTraceSources.IsMultiInstanceFileExist()))
            {
                // No other instance

                string strFriendlyName = System.AppDomain.CurrentDomain.FriendlyName;
                // Spaces are removed and the extension is stripped, so a friendly name of "My
                // App.exe" gives a folder named "MyApp" under the user's documents folder.
                string spaceSubtractedName = Path.GetFileNameWithoutExtension(strFriendlyName.Replace(@" ", string.Empty));

                string appSettingDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + spaceSubtractedName;

                if (!Directory.Exists(appSettingDir))
                {
                    System.IO.Directory.CreateDirectory(appSettingDir);
                }

                FileInfo fi_ocf = new FileInfo(appSettingDir + @"\" + strOldSysCfgName);
                FileInfo fi_ncf = new FileInfo(appSettingDir + @"\" + strNewSysCfgName);

                // Migration copies only when the old file exists and the new one does not, so an
                // existing new file is never overwritten.
                if (fi_ocf.Exists && !fi_ncf.Exists)
                {
                    File.Copy(fi_ocf.FullName, fi_ncf.FullName);
                }

                // These three steps must come before any settings read that should use the file in
                // appSettingDir; that is why the virtual speaker and favorites settings are read
                // again just below.
                PortableSettingsProviderBase.SettingsDirectory = appSettingDir;
                PortableSettingsProvider.SettingsFileName = strNewSysCfgName;
                PortableSettingsProvider.ApplyProvider(Properties.Settings.Default);

                IsEnableVirtualSpeaker = Properties.Settings.Default.enableVirtualSpeaker;



                IsVirtualSpeakerAvailable = mybeamopclient.ManagedVirtualSpeakerAvailable();

                // The switch is made only when the user enabled it and the client reports the
                // speaker as available.
                if (IsEnableVirtualSpeaker && IsVirtualSpeakerAvailable) IsEnabledVirtualSpeaker = mybeamopclient.ManagedUseVirtualSpeaker();

                IsShowFavotireOnly = Properties.Settings.Default.showFavoriteOnly;

                FileInfo fi_bookmarkfile = new FileInfo(appSettingDir + @"\" + strBookmarkListFullName);

                // The bookmark file path is given to the client before RestoreBookmark runs below.
                mybeamopclient.BookmarkListFileFullName = fi_bookmarkfile.FullName;

                _NetworkInterfaceItems = new List<NetworkInterfaceItem>();


                _devicelist = DiscoveryServiceModel.Devicelist;

                TextWaterMark =
                    TryParseResource("SEARCH_WATERMARK", nameof(MainViewModel));
                TextNoSuchDevice =
                    TryParseResource("EMPTY_STRING", nameof(MainViewModel));



                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(10);
                // The tick sorts once and then stops, so each Start gives a single sort.
                _timer.Tick += (sender, args) =>
                {
                    SortDeviceList();

                    _timer.Stop();
                };

                RestoreBookmark();


                _AQJChkTimer = new DispatcherTimer();
                _AQJChkTimer.Interval = TimeSpan.FromMilliseconds(50);

                _AQJChkTimer.Tick += (sender, args) =>
                {
                    AppStartupMainAQJ();
                    _AQJChkTimer.Stop();
                };
                _AQJChkTimer.Start();

                _BusyTimeoutTimer = new DispatcherTimer();
                _BusyTimeoutTimer.Interval = TimeSpan.FromMilliseconds(50);

                _BusyTimeoutTimer.Tick += (sender, args) =>
                {
                    IsLoadingSpinnerEnable = true;
                    IsBusy = true;
                    IsMainUIEnable = false;
                    _BusyTimeoutTimer.Stop();
                };

                // The 500 ms delay lets the window come up before the streaming source opens.
                _StartSourceEngineTimer = new DispatcherTimer();
                _StartSourceEngineTimer.Interval = TimeSpan.FromMilliseconds(500);
                _StartSourceEngineTimer.Tick += (sender, args) =>
                {
                    // Stopping first means an exception in the calls below cannot make the timer
                    // fire again.
                    _StartSourceEngineTimer.Stop();

                    if (mybeamopclient != null)
                    {
                        int retvalue = mybeamopclient.ManagedOpenSource();
                        // A non-zero result is only logged; mute, source limit and video quality
                        // are still applied.
                        if (retvalue != 0) { mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_ERROR, string.Format("OpenSource failed {0}", retvalue)); }

                        if (Properties.Settings.Default.muteaudio)
                        {
                            mybeamopclient.ManagedMutePCVolume();
                        }

                        // Because some misbehaving controls managed present more than one video
                        //

                        mybeamopclient.ManagedSetMaxNumOfSource((int)MAX_NUM_OF_STREAMING.MAX_NUM_OF_STREAMING);

                        int videoquality = Properties.Settings.Default.videoquality;

                        mybeamopclient.ManagedSetVideoQuality(videoquality);
                    }

                    // Runs even when the client is null.
                    BringMainWindowBacktoFront();
                };
                _StartSourceEngineTimer.Start();


                _OTAChkTimer = new DispatcherTimer();
                _OTAChkTimer.Interval = TimeSpan.FromMilliseconds(10000);

                _OTAChkTimer.Tick += (sender, args) =>
                {
                    CheckOTA();
                    _OTAChkTimer.Stop();
                };
                _OTAChkTimer.Start();


                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, "Set Timer for Check OTA Server");

                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface item in interfaces)
                {
                    foreach (IPAddressInformation ad in item.GetIPProperties().UnicastAddresses)
                    {
                        // The status check sits inside the address loop, so every address of an
                        // interface that is not up is skipped one by one.
                        if (item.OperationalStatus != OperationalStatus.Up)
                        {
                            continue;
                        }
                        if (IPAddress.IsLoopback(ad.Address))
                        {
                            continue;
                        }
                        if (ad.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                        {
                            continue;
                        }
                        else
                        {
                            IPAddress curDevIPaddr = ad.Address;
                            // The address bytes are in network order; because OR and NOT work bit
                            // by bit and GetBytes reverses the same conversion, host byte order
                            // does not change the result.
                            int intIP = BitConverter.ToInt32(curDevIPaddr.GetAddressBytes(), 0);
                            IPAddress curDevSubnetMask = GetSubnetMask(curDevIPaddr);
                            // IPAddress does not overload ==, so this compares references and
                            // matches exactly the IPAddress.None instance that GetSubnetMask
                            // returns when no adapter has the address.
                            if (curDevSubnetMask == IPAddress.None)
                            {
                                continue;
                            }

                            int intSubnetMask = BitConverter.ToInt32(curDevSubnetMask.GetAddressBytes(), 0);
                            int intBoradcast = intIP | ~intSubnetMask;

                            IPAddress curDevBoradcastIPaddr = new IPAddress(BitConverter.GetBytes(intBoradcast));

                            // Each MAC byte becomes two uppercase hex digits joined by colons, for
                            // example "00:1A:2B:3C:4D:5E"; an interface with no physical address
                            // gives an empty string.
                            string curDevMacAddr = string.Join(":", (from z in item.GetPhysicalAddress().GetAddressBytes() select z.ToString("X2")).ToArray());

                            NetworkInterfaceItem NIItem = new NetworkInterfaceItem();
                            NIItem.MAC = curDevMacAddr;
                            NIItem.NAME = item.Name;
                            NIItem.IP = curDevIPaddr.ToString();
                            NIItem.NETMASK = curDevSubnetMask.ToString();
                            NIItem.BROADCAST = curDevBoradcastIPaddr.ToString();
                            // One entry is added per address, so an interface with two IPv4
                            // addresses adds two items.
                            _NetworkInterfaceItems.Add(NIItem);

                            NIItem = null;
                        }
                    }
                }


                // The client is told the network is available when at least one usable IPv4
                // address was found.
                if (_NetworkInterfaceItems.Count() > 0)
                {
                    mybeamopclient.ManagedSetNetworkAvailable(true);
                    mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, " ManagedSetNetworkAvailable on");
                }
                else
                {
                    mybeamopclient.ManagedSetNetworkAvailable(false);
                    mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, " ManagedSetNetworkAvailable off");

                }

                Messenger.Default.Register<NotificationMessage>(this, HandleMessage);


                // Availability changes trigger onNetworkAddressChanged; the address-change handler
                // below is subscribed but has an empty body.
                NetworkChange.NetworkAvailabilityChanged += new
                NetworkAvailabilityChangedEventHandler(
                (s1, e1) =>
                {
                    onNetworkAddressChanged();
                }
                );


                NetworkChange.NetworkAddressChanged += new
                     NetworkAddressChangedEventHandler(
                     (s, e) =>
                     {
                     }
                         );



            }

            // Reached by the first instance in both branches of the startup-event check; a second
            // instance has already exited before this point.
            ShowVersion();
            mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, "MainViewModel Constructor Over");

            return;
        }


        /// <summary>
        /// Returns the position in the view's current order, after filtering and sorting, or -1
        /// when the item is absent; object.Equals lets item be null.
        /// </summary>
        public static int IndexOf(ICollectionView view, object item)
        {
            IEnumerator enumerator = view.GetEnumerator();
            for (int i = 0; enumerator.MoveNext(); ++i)
            {
                if (object.Equals(item, enumerator.Current))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Scans every adapter's IPv4 unicast addresses and returns the mask of the first one equal
        /// to address; IPv6 entries are ignored, and IPAddress.None is returned when nothing
        /// matches.
        /// </summary>
        public static IPAddress GetSubnetMask(IPAddress address)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            return IPAddress.None;
        }
    }
}
