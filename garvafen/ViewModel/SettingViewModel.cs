using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.Windows;
using System.Runtime.InteropServices;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Net;
using System.Linq.Expressions;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Threading;

using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;
using Microsoft.Win32;
using garvafen.Model;
using garvafen.Properties;
using System.Diagnostics;
using SysIO = System.IO;
using System.IO.Compression;

namespace garvafen.ViewModel
{
    class SettingViewModel : ViewModelBase, INotifyPropertyChanged
    {
        bool? _dialogResult = null;
        bool IsOTAAvilible = false;
        private string _closeToTrayString;
        private bool _closeToTray;
        private int _index;
        private string _versionHistory;
        private int _upgradestate;
        private string _eula;
        private Thickness _eula_button_margin;
        private string _checkUpdate;
        private string _tabGeneral;
        private string _tabFavorite;
        private string _tabAbout;
        private string _dispNametextWaterMark;
        private string _settingDispName;
        private string _displayedName;
        private string _appinfoText;
        private string _updateMsg;
        private Thickness _updateStatusMargin;
        private string _updateMsgTypeImgSource;
        private WarningMsgWinType _updateMsgType;
        private SettingTabColor _tab_color = SettingTabColor.Tab_General;
        public SettingTabColor SettingTabColor
        {
            get { return _tab_color; }
            set
            {
                _tab_color = value;
                OnPropertyChanged("SettingTabColor");
            }
        }

        public int SelectedIndex
        {
            get { return _index; }
            set
            {
                _index = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        private readonly string _versionText = (string)App.Current.FindResource("SETTINGS_TAB_ABOUT_VERSION");
        public string AppVer{
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }
        public string AppVersion
        {
            get { return VersionText + AppVer; }
        }
        public string VersionText
        {
            get { return _versionText; }
        }

        byte[] _downloadData;
        bool _downloadOTAComplete;

        // For OTA state handling.
        public int UpgradeState
        {
            get { return _upgradestate; }
            set
            {
                _upgradestate = value;
                OnPropertyChanged("UpgradeState");
            }
        }

        public string VersionHistory
        {
            get { return _versionHistory; }
            set
            {
                _versionHistory = value;
                OnPropertyChanged("VersionHistory");
            }
        }

        public string EULA
        {
            get { return _eula; }
            set
            {
                _eula = value;
                OnPropertyChanged("EULA");
            }
        }

        public Thickness EULA_BUTTON_MARGIN
        {
            get { return _eula_button_margin; }
            set
            {
                _eula_button_margin = value;
                OnPropertyChanged("EULA_BUTTON_MARGIN");
            }
        }

        public string CheckUpdate
        {
            get { return _checkUpdate; }
            set
            {
                _checkUpdate = value;
                OnPropertyChanged("CheckUpdate");
            }
        }

        public string TabGeneral
        {
            get { return _tabGeneral; }
            set
            {
                _tabGeneral = value;
                OnPropertyChanged("TabGeneral");
            }
        }

        public string TabFavorite
        {
            get { return _tabFavorite; }
            set
            {
                _tabFavorite = value;
                OnPropertyChanged("TabFavorite");
            }
        }

        public string TabAbout
        {
            get { return _tabAbout; }
            set
            {
                _tabAbout = value;
                OnPropertyChanged("TabAbout");
            }
        }

        public string DispNameTextWaterMark
        {
            get { return _dispNametextWaterMark; }
            set
            {
                _dispNametextWaterMark = value;
                OnPropertyChanged("DispNameTextWaterMark");
            }
        }

        public string SettingDispName
        {
            get { return _settingDispName; }
            set
            {
                var oldValue = _settingDispName;
                _settingDispName = value;
                OnPropertyChangedExt("SettingDispName", oldValue, value);
            }
        }

        public static readonly DependencyProperty DisplayedNameFocusedProperty =
            DependencyProperty.Register("DisplayedNameFocused", typeof(bool), typeof(SettingViewModel), new PropertyMetadata(false));

        public bool DisplayedNameFocused
        {
            get { return (bool)GetValue(DisplayedNameFocusedProperty); }
            set { SetValue(DisplayedNameFocusedProperty, value); }
        }

        private static string CheckUpdateButtonActiveSource = "/wivia R+;component/Resources/setting_about_check_update.png";
        private static string CheckUpdateButtonClickSource = "/wivia R+;component/Resources/setting_about_check_update_click.png";

        public string ChkUpdateActiveImageSource
        {
            get { return _chkUpdateActiveImageSource; }
            set
            {
                _chkUpdateActiveImageSource = value;
                OnPropertyChanged("ChkUpdateActiveImageSource");
            }
        }

        private string _chkUpdateActiveImageSource = CheckUpdateButtonActiveSource;

        public string ChkUpdateClickImageSource
        {
            get { return _chkUpdateClickImageSource; }
            set
            {
                _chkUpdateClickImageSource = value;
                OnPropertyChanged("ChkUpdateClickImageSource");
            }
        }

        private string _chkUpdateClickImageSource = CheckUpdateButtonClickSource;
        public string CloseToTrayString
        {
            get { return _closeToTrayString; }
            set
            {
                _closeToTrayString = value;
                OnPropertyChanged("CloseToTrayString");
            }
        }
        public bool CloseToTray
        {
            get { return _closeToTray; }
            set
            {
                _closeToTray = value;
                OnPropertyChanged("CloseToTray");
            }
        }
        bool _startProjection;
        public bool StartProjection
        {
            get { return _startProjection; }
            set
            {
                _startProjection = value;
                OnPropertyChanged("StartProjection");
            }
        }

        public bool _mutePCAudio;
        public bool MutePCAudio
        {
            get { return _mutePCAudio; }
            set
            {
                _mutePCAudio = value;
                OnPropertyChanged("MutePCAudio");
            }
        }

        public string StartProjectionString
        {
            get { return _startProjectionString; }
            set
            {
                _startProjectionString = value;
                OnPropertyChanged("StartProjectionString");
            }
        }
        public string MutePCAudioString
        {
            get { return _mutePCAudioString; }
            set
            {
                _mutePCAudioString = value;
                OnPropertyChanged("MutePCAudioString");
            }
        }
        public string ShowFavoriteOnlyString
        {
            get { return _ShowFavoriteOnlyString; }
            set
            {
                _ShowFavoriteOnlyString = value;
                OnPropertyChanged("ShowFavoriteOnlyString");
            }
        }
        public bool ShowFavoriteOnly
        {
            get { return _showFavoriteOnly; }
            set
            {
                _showFavoriteOnly = value;
                OnPropertyChanged("ShowFavoriteOnly");
            }
        }

        public string EnableVirtualSpeakerString
        {
            get { return _EnableVirtualSpeakerString; }
            set
            {
                _EnableVirtualSpeakerString = value;
                OnPropertyChanged("EnableVirtualSpeakerString");
            }
        }
        public bool EnableVirtualSpeaker
        {
            get { return _EnableVirtualSpeaker; }
            set
            {
                _EnableVirtualSpeaker = value;
                OnPropertyChanged("EnableVirtualSpeaker");
            }
        }
        private string _startProjectionString;
        private string _mutePCAudioString;
        private string _ShowFavoriteOnlyString;
        private bool _showFavoriteOnly;

        private string _EnableVirtualSpeakerString;
        private bool _EnableVirtualSpeaker;
        public bool VCOption {
            get => _vcOption;
            set {
                _vcOption = value;
                OnPropertyChanged("VCOption");
            } 
        }
        private bool _vcOption;

        public string DisplayedName
        {
            get { return _displayedName; }
            set
            {
                _displayedName = value;
                OnPropertyChanged("DisplayedName");
            }
        }

        public string AppInfoText
        {
            get { return _appinfoText; }
            set
            {
                _appinfoText = value;
                OnPropertyChanged("AppInfoText");
            }
        }
        public string UpdateStatusString
        {
            get { return _updateMsg; }
            set
            {
                _updateMsg = value;
                OnPropertyChanged("UpdateStatusString");
            }
        }

        public Thickness UpdateStatusMargin
        {
            get { return _updateStatusMargin; }
            set
            {
                _updateStatusMargin = value;
                OnPropertyChanged("UpdateStatusMargin");
            }
        }

        private static string msg_dlg_warn = "/wivia R+;component/Resources/msg_dlg_warn.png";
        private static string msg_dlg_ok = "/wivia R+;component/Resources/msg_dlg_ok.png";

        public string UpdateMsgTypeImgSource
        {
            get { return _updateMsgTypeImgSource; }
            set
            {
                _updateMsgTypeImgSource = value;
                OnPropertyChanged("UpdateMsgTypeImgSource");
            }
        }

        public WarningMsgWinType UpdateMsgType
        {
            get { return _updateMsgType; }
            set
            {
                _updateMsgType = value;
                OnPropertyChanged("UpdateMsgType");
            }
        }


        private bool _isNormalInstalledVersion = true;
        public bool IsNormalInstalledVersion
        {
            get { return _isNormalInstalledVersion; }
            set
            {
                _isNormalInstalledVersion = value;
                OnPropertyChanged("IsNormalInstalledVersion");
            }
        }

        private bool _isUpdateStatusVisible = false;
        public bool IsUpdateStatusVisible
        {
            get { return _isUpdateStatusVisible; }
            set
            {
                _isUpdateStatusVisible = value;
                OnPropertyChanged("IsUpdateStatusVisible");
            }
        }

        private bool _isOTAProgressBarVisible = false;
        public bool IsOTAProgressBarVisible
        {
            get { return _isOTAProgressBarVisible; }
            set
            {
                _isOTAProgressBarVisible = value;
                OnPropertyChanged("IsOTAProgressBarVisible");
            }
        }

        private int _downloadProgressValue = 0;
        public int DownloadProgressValue
        {
            get { return _downloadProgressValue; }
            set
            {
                _downloadProgressValue = value;
                OnPropertyChanged("DownloadProgressValue");
            }
        }

        private bool _chkUpdateEnabled = true;
        public bool ChkUpdateEnabled
        {
            get { return _chkUpdateEnabled; }
            set
            {
                _chkUpdateEnabled = value;
                OnPropertyChanged("ChkUpdateEnabled");
            }
        }

        private static readonly object _lock = new object();
        private bool _isVirtualSpeakerVisible = true;
        public bool IsVirtualSpeakerVisible {
            get{
                return _isVirtualSpeakerVisible;
            }
            set{
                if (_isVirtualSpeakerVisible != value) {
                    _isVirtualSpeakerVisible = value;
                    OnPropertyChanged("IsVirtualSpeakerVisible");
                }
            }
        }

        MyWebClient myWebClient;

        internal static Size MeasureString(string candidate, double FontSize)
        {
            var fontFamily = (FontFamily)System.Windows.Application.Current.FindResource("NotoSans");
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(fontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                FontSize,
                Brushes.White,
                new NumberSubstitution(),
                TextFormattingMode.Display);

            return new Size(formattedText.Width, formattedText.Height);
        }

        public SettingViewModel()
        {
            PropertyChanged += new PropertyChangedEventHandler(OnSettingViewModelPropertyChanged);

            // Read setting from app config, to notify UI.
            // Disp Name
            DispNameTextWaterMark = GetAccountFullName.GetUserNameFromWTS();
            StartProjection = Settings.Default.autoproject;
            MutePCAudio = Settings.Default.muteaudio;
            CloseToTray = Settings.Default.closetotray;
            ShowFavoriteOnly = Settings.Default.showFavoriteOnly;
            EnableVirtualSpeaker = Settings.Default.enableVirtualSpeaker;

            if(string.IsNullOrEmpty(Settings.Default.displayedname))
            {
                Settings.Default.displayedname = GetAccountFullName.GetUserNameFromWTS();
                Settings.Default.Save();
            }
            
            SettingDispName = Settings.Default.displayedname;

            ClearTextVisible = false;

            VersionHistory = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_VERSION_HISTORY");
            CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");

            TabGeneral = (string)Application.Current.FindResource("SETTINGS_TAB_GENERAL");
            TabFavorite = (string)Application.Current.FindResource("SETTINGS_TAB_FAVORITE");
            TabAbout = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT");

            StartProjectionString = (string)Application.Current.FindResource("SETTINGS_TAB_GENERAL_START_PROJECTION");
            MutePCAudioString = (string)Application.Current.FindResource("SETTINGS_TAB_GENERAL_MUTE_PC_AUDIO");
            DisplayedName = (string)Application.Current.FindResource("SETTINGS_TAB_GENERAL_TITLE");
            AppInfoText = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_TITLE");
            EULA = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_EULA");
            CloseToTrayString = (string)Application.Current.FindResource("SETTINGS_TAB_GENERAL_CLOSE_TO_TRAY");
            ShowFavoriteOnlyString = (string)Application.Current.FindResource("SETTINGS_TAB_GENERAL_SHOW_FAVORITE_ONLY");
            EnableVirtualSpeakerString = (string)Application.Current.FindResource("SETTINGS_TAB_GENERAL_ENABLE_VIRTUAL_SPEAKER");

            if (Regex.IsMatch(this.EULA, "^[a-zA-Z]*$"))
            {
                EULA_BUTTON_MARGIN = new Thickness(466, 206.6, 14, 14);
            }
            else
            {
                EULA_BUTTON_MARGIN = new Thickness(416, 206.6, 14, 14);
            }

            if (OTAManager.IsOTAUpdate)
            {
                IsUpdateStatusVisible = true;
                UpdateMsgTypeImgSource = msg_dlg_warn;
                UpdateMsgType = WarningMsgWinType.Warning;
                SelectedIndex = 2;

                var str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
                str += OTAManager.OTAVer;
                UpdateStatusString = str;
                UpdateStatusMargin = new Thickness()
                {
                    Left = 0,
                    Top = 8,
                    Right = 0,
                    Bottom = 5
                };

                CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
                IsOTAAvilible = true;
            }
            else
            {
                IsUpdateStatusVisible = false;
                var result = OTAManager.OTAResult;
                if (result == OTAManager.OtaResult.eUptodate)
                {
                    IsUpdateStatusVisible = true;
                    UpdateMsgTypeImgSource = msg_dlg_ok;
                    UpdateMsgType = WarningMsgWinType.OK;

                    var str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UP_TO_DATE");
                    UpdateStatusString = str;
                    UpdateStatusMargin = new Thickness()
                    {
                        Left = 0,
                        Top = 8,
                        Right = 0,
                        Bottom = 5
                    };

                    CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                }
                else if (result == OTAManager.OtaResult.eNetworkError ||
                    result == OTAManager.OtaResult.eServerReject ||
                    result == OTAManager.OtaResult.eServerError)
                {
                    IsUpdateStatusVisible = true;
                    UpdateMsgTypeImgSource = msg_dlg_warn;
                    UpdateMsgType = WarningMsgWinType.Warning;

                    string str = (string)Application.Current.FindResource("UPGRADE_CONNECT_FAILED");
                    UpdateStatusString = str;

                    UpdateStatusMargin = new Thickness()
                    {
                        Left = 0,
                        Top = 1,
                        Right = 0,
                        Bottom = 1
                    };

                    CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                    IsOTAAvilible = false;
                }
            }
        }

        void OnSettingViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            object propertyValue = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
            switch (e.PropertyName)
            {
                case "SettingDispName":
                    var event_args = e as PropertyChangedExtendedEventArgs;
                    if (event_args.NewValue != null)
                    {
                        var str = event_args.NewValue as string;
                        var width = MeasureString(str, FontSize: 13);
                        if (!string.IsNullOrEmpty(str))
                        {
                            ClearTextVisible = true;
                        }
                        else
                        {
                            ClearTextVisible = false;
                        }
                        if (width.Width > 197.6 || str.Length > 20)
                        {
                            SettingDispName = event_args.OldValue as string;
                            Settings.Default.displayedname = (string)event_args.OldValue;
                        }
                        else if (!(str.Length > 20))
                        {
                            Settings.Default.displayedname = (string)event_args.NewValue;
                        }
                    }
                    Settings.Default.Save();
                    break;
                case "SelectedIndex":
                    SettingTabColor = (SettingTabColor)propertyValue;
                    _dialogResult = null;
                    break;
                case "MutePCAudio":
                    Settings.Default.muteaudio = MutePCAudio;
                    Settings.Default.Save();
                    break;
                case "StartProjection":
                    Settings.Default.autoproject = StartProjection;
                    Settings.Default.Save();
                    break;
                case "UpgradeState":
                    TriggerUpgradeState();
                    break;
                case "VCOption":
                    break;
                case "CloseToTray":
                    Settings.Default.closetotray = CloseToTray;
                    Settings.Default.Save();
                    break;
                case "ShowFavoriteOnly":
                    Settings.Default.showFavoriteOnly = ShowFavoriteOnly;
                    Settings.Default.Save();
                    break;
                case "EnableVirtualSpeaker":
                    Settings.Default.enableVirtualSpeaker = EnableVirtualSpeaker;
                    Settings.Default.Save();
                    break;
                default:
                    break;
            }
        }

        public static bool IsValidUri(string uri)
        {
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                return false;
            if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri tmp))
                return false;
            return tmp.Scheme == Uri.UriSchemeHttp || tmp.Scheme == Uri.UriSchemeHttps;
        }

        public ICommand NotifyFocusedReceived
        {
            get { return new RelayCommand(NotifyFocusedReceived_Execute, NotifyFocusedReceived_CanExecute); }
        }

        public void NotifyFocusedReceived_Execute()
        {
            if (!string.IsNullOrEmpty(this.SettingDispName))
            {
                this.ClearTextVisible = true;
            }
        }

        public bool NotifyFocusedReceived_CanExecute()
        {
            return true;
        }
        public ICommand NotifyTabAboutFocusedReceived
        {
            get { return new RelayCommand(NotifyTabAboutFocusedReceived_Execute, NotifyTabAboutFocusedReceived_CanExecute); }
        }

        public void NotifyTabAboutFocusedReceived_Execute()
        {
            if (string.IsNullOrEmpty(this.SettingDispName))
            {
                this.SettingDispName = GetAccountFullName.GetUserNameFromWTS();
            }
            this.ClearTextVisible = false;
        }

        public bool NotifyTabAboutFocusedReceived_CanExecute()
        {
            return true;
        }
        public ICommand NotifyTabFavFocusedReceived
        {
            get { return new RelayCommand(NotifyTabFavFocusedReceived_Execute, NotifyTabFavFocusedReceived_CanExecute); }
        }

        public void NotifyTabFavFocusedReceived_Execute()
        {
            if (string.IsNullOrEmpty(this.SettingDispName))
            {
                this.SettingDispName = GetAccountFullName.GetUserNameFromWTS();
            }
            this.ClearTextVisible = false;
        }

        public bool NotifyTabFavFocusedReceived_CanExecute()
        {
            return true;
        }

        public ICommand NotifyFocusedLost
        {
            get { return new RelayCommand(NotifyFocusedLost_Execute, NotifyFocusedLost_CanExecute); }
        }

        public void NotifyFocusedLost_Execute()
        {
            if (!string.IsNullOrEmpty(this.SettingDispName))
            {
                this.ClearTextVisible = false;
            }
        }

        public bool NotifyFocusedLost_CanExecute()
        {
            return true;
        }

        public ICommand History
        {
            get { return new RelayCommand(History_Execute, History_CanExecute); }
        }

        public void History_Execute()
        {
            Process.Start("https://www.vendor.example/support.html");
        }

        public bool History_CanExecute()
        {
            if (!IsValidUri("https://www.vendor.example/support.html"))
                return false;
            return true;
        }

        public ICommand Eula
        {
            get { return new RelayCommand(Eula_Execute, Eula_CanExecute); }
        }

        public void Eula_Execute()
        {
            Process.Start("https://www.vendor.example/data/eula.pdf");
        }

        public bool Eula_CanExecute()
        {
            if (!IsValidUri("https://www.vendor.example/data/eula.pdf"))
                return false;
            return true;
        }

        public ICommand ChkUpdate
        {
            get { return new RelayCommand(ChkUpdate_Execute, ChkUpdate_CanExecute); }
        }


        public void ChkUpdate_Execute()
        {
            if (OTAManager.OTAResult == OTAManager.OtaResult.eOK)
            {
                DownloadOTA();
            }
            else
            {
                OTAManager.IsOTAAvailable();

                if (OTAManager.OTAResult != OTAManager.OtaResult.eOK)
                {
                    CheckOTA();
                }
                else if (OTAManager.IsOTAUpdate)
                {
                    IsUpdateStatusVisible = true;
                    UpdateMsgTypeImgSource = msg_dlg_warn;
                    UpdateMsgType = WarningMsgWinType.Warning;

                    var str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
                    str += OTAManager.OTAVer;
                    UpdateStatusString = str;
                    UpdateStatusMargin = new Thickness()
                    {
                        Left = 0,
                        Top = 8,
                        Right = 0,
                        Bottom = 5
                    };

                    CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
                    IsOTAAvilible = true;
                }
                else
                {
                    var result = OTAManager.OTAResult;
                    if (result == OTAManager.OtaResult.eUptodate)
                    {
                        IsUpdateStatusVisible = true;
                        UpdateMsgTypeImgSource = msg_dlg_ok;
                        UpdateMsgType = WarningMsgWinType.OK;

                        var str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UP_TO_DATE");
                        UpdateStatusString = str;
                        UpdateStatusMargin = new Thickness()
                        {
                            Left = 0,
                            Top = 8,
                            Right = 0,
                            Bottom = 5
                        };

                        CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                    }
                    else if (result == OTAManager.OtaResult.eNetworkError ||
                        result == OTAManager.OtaResult.eServerReject ||
                        result == OTAManager.OtaResult.eServerError)
                    {
                        IsUpdateStatusVisible = true;
                        UpdateMsgTypeImgSource = msg_dlg_warn;
                        UpdateMsgType = WarningMsgWinType.Warning;

                        string str = (string)Application.Current.FindResource("UPGRADE_CONNECT_FAILED");
                        UpdateStatusString = str;

                        UpdateStatusMargin = new Thickness()
                        {
                            Left = 0,
                            Top = 1,
                            Right = 0,
                            Bottom = 1
                        };

                        CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");

                        IsOTAAvilible = false;
                    }
                }
            }
        }

        public void TriggerUpgradeState()
        {
            IsUpdateStatusVisible = true;
            UpdateMsgTypeImgSource = msg_dlg_warn;
            UpdateMsgType = WarningMsgWinType.Warning;

            var str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
            str += OTAManager.OTAVer;
            UpdateStatusString = str;
            UpdateStatusMargin = new Thickness()
            {
                Left = 0,
                Top = 8,
                Right = 0,
                Bottom = 5
            };

            CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
            IsOTAAvilible = true;
        }

        private void CheckOTA()
        {
            Thread thread = new Thread(() =>
            {
                IsUpdateStatusVisible = false;

                bool otaAvailable = OTAManager.IsOTAAvailable();
                System.Threading.Tasks.Task.Delay(500).Wait();
                if (otaAvailable)
                {
                    IsUpdateStatusVisible = true;

                    GCHandleProvider handleProvider = new GCHandleProvider(true);
                    NotificationMessage msg = new NotificationMessage
                    {
                        MsgName = "UpdateAvailable",
                        MsgType = NotificationMessage.eMsgType.eBoolean,
                        MsgContent = handleProvider.Pointer
                    };

                    Messenger.Default.Send(msg);
                    handleProvider.Dispose();
                }
                else
                {
                    var result = OTAManager.OTAResult;
                    if (result == OTAManager.OtaResult.eUptodate)
                    {
                        IsUpdateStatusVisible = true;
                        UpdateMsgTypeImgSource = msg_dlg_ok;
                        UpdateMsgType = WarningMsgWinType.OK;

                        var str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UP_TO_DATE");
                        UpdateStatusString = str;
                        UpdateStatusMargin = new Thickness()
                        {
                            Left = 0,
                            Top = 8,
                            Right = 0,
                            Bottom = 5
                        };

                        CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                        IsOTAAvilible = false;
                    }
                    else if (result == OTAManager.OtaResult.eNetworkError ||
                        result == OTAManager.OtaResult.eServerReject ||
                        result == OTAManager.OtaResult.eServerError)
                    {
                        IsUpdateStatusVisible = true;
                        UpdateMsgTypeImgSource = msg_dlg_warn;
                        UpdateMsgType = WarningMsgWinType.Warning;

                        string str = (string)Application.Current.FindResource("UPGRADE_CONNECT_FAILED");
                        UpdateStatusString = str;

                        UpdateStatusMargin = new Thickness()
                        {
                            Left = 0,
                            Top = 1,
                            Right = 0,
                            Bottom = 1
                        };

                        CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                        IsOTAAvilible = false;
                    }                        
                }
            });

            thread.IsBackground = true;
            thread.Start();
        }

        bool _clearTextVisible = false;
        public bool ClearTextVisible
        {
            get { return _clearTextVisible; }
            set
            {
                _clearTextVisible = value;
                OnPropertyChanged("ClearTextVisible");
            }
        }

        public ICommand ClearText
        {
            get { return new RelayCommand(ClearText_Execute, ClearText_CanExecute); }
        }


        public void ClearText_Execute()
        {
            this.SettingDispName = string.Empty;
            Settings.Default.displayedname = GetAccountFullName.GetUserNameFromWTS();
            ClearTextVisible = false;
            Settings.Default.Save();
        }

        public bool ClearText_CanExecute()
        {
            return true;
        }

        public ICommand CancelCommand
        {
            get { return new RelayCommand(CancelCommand_Execute, CancelCommand_CanExecute); }
        }

        public void CancelCommand_Execute()
        {
        }

        public bool CancelCommand_CanExecute()
        {
            return true;
        }

        public ICommand ClosingCommand
        {
            get { return new RelayCommand<System.ComponentModel.CancelEventArgs>(OnClosing, null); }
        }


        private void OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            if (!ChkUpdateEnabled)
            {
                var str = (string)Application.Current.FindResource("INTERRUPT_UPGRADE");
                _dialogResult = ShowWarningWithCancelWindow(WarningMsgWinType.Warning, str);
                if (_dialogResult == false)
                {
                    if (_downloadOTAComplete)
                    {
                        CheckOTADownload(_downloadData);
                    }
                    args.Cancel = true;
                }
                else if (_dialogResult == true)
                {
                    myWebClient.CancelAsync();
                    string downloadDir = GetDownloadFolderPath();
                    string downloadFile = downloadDir + "\\" + garvafen.Model.OTAManager.OTADownloadFileName;
                    try
                    {
                        File.Delete(downloadFile);
                    }
                    catch (IOException)
                    {
                    }
                    finally
                    {
                        args.Cancel = false;

                        GCHandleProvider handleProvider = new GCHandleProvider(downloadFile);
                        NotificationMessage msg = new NotificationMessage
                        {
                            MsgName = "DeleteDownloadedFile",
                            MsgType = NotificationMessage.eMsgType.eString,
                            MsgContent = handleProvider.Pointer
                        };

                        Messenger.Default.Send(msg);
                        handleProvider.Dispose();
                    }
                }

            }
            if (myWebClient != null)
            {
                myWebClient.Dispose();
            }
        }

        public bool CheckWarningWithCancelWindowOpen()
        {
            bool? isOpen = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new ThreadStart(delegate
                {
                    var warningWnd = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is garvafen.Views.WarningMsgWithCancel);
                    if (warningWnd == null)
                    {
                        isOpen = false;
                    }
                    else
                    {
                        isOpen = warningWnd.IsVisible;
                    }
                }));
            return isOpen.Value;
        }

        public bool? ShowWarningWithCancelWindow(WarningMsgWinType type, string strMsg)
        {
            bool? dlgResult = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new ThreadStart(delegate
                {
                    var settingWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is garvafen.Views.SettingWindow);
                    garvafen.Views.WarningMsgWithCancel warningWnd = new garvafen.Views.WarningMsgWithCancel(type, strMsg, settingWindow);
                    dlgResult = warningWnd.ShowDialog();
                }));
            return dlgResult;
        }

        public bool ChkUpdate_CanExecute()
        {
            return true;
        }

        private void DownloadOTA()
        {
            CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UPGRADING");
            IsUpdateStatusVisible = true;

            UpdateMsgTypeImgSource = msg_dlg_warn;
            UpdateMsgType = WarningMsgWinType.Warning;


            string str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UPGRADE_IN_PROCESS");
            UpdateStatusString = str;

            UpdateStatusMargin = new Thickness()
            {
                Left = 0,
                Top = 8,
                Right = 0,
                Bottom = 5
            };

            try
            {
                myWebClient = new MyWebClient();

                myWebClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(OTADownloadProgressChanged);
                myWebClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(OTADownloadDataCompleted);

                String downloadURL = garvafen.Model.OTAManager.OTADownloadURL;
                myWebClient.DownloadDataAsync(new Uri(downloadURL));

                ChkUpdateEnabled = false;
                IsOTAProgressBarVisible = true;
            }
            catch (Exception)
            {
                myWebClient.CancelAsync();

                IsUpdateStatusVisible = true;
                UpdateMsgTypeImgSource = msg_dlg_warn;
                UpdateMsgType = WarningMsgWinType.Warning;

                str = (string)Application.Current.FindResource("UPGRADE_CONNECT_FAILED");
                UpdateStatusString = str;

                UpdateStatusMargin = new Thickness()
                {
                    Left = 0,
                    Top = 1,
                    Right = 0,
                    Bottom = 1
                };

                CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
            }
        }

        private string GetDownloadFolderPath()
        {
            return Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders",
                "{374DE290-123F-4565-9164-39C4925E467B}",
                String.Empty).ToString();
        }


        private static string GetExtractPath(string baseDir, string entryName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(root, entryName));
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? target : null;
        }

        private void OTADownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressValue = e.ProgressPercentage;
        }

        private void CheckOTADownload(byte[] data)
        {
            byte[] downloadData = _downloadData = data;
            IntPtr dataPointer = Marshal.AllocHGlobal(downloadData.Length);
            Marshal.Copy(downloadData, 0, dataPointer, downloadData.Length);

            string sign = garvafen.Model.OTAManager.OTASign;
            byte[] signatureBytes = Convert.FromBase64String(sign);
            IntPtr signaturePointer = Marshal.AllocHGlobal(signatureBytes.Length);
            Marshal.Copy(signatureBytes, 0, signaturePointer, signatureBytes.Length);

            MyBeamOpClient myBeamOpClient = MyBeamOpClient.Instance;

            bool isBeamOpVerifySignOK = myBeamOpClient.ManagedVerifySignature(dataPointer, downloadData.Length,
                signaturePointer, signatureBytes.Length);
#if DEBUG_ENABLE
            if (AppTraceSources.IsOtaTestLocalFileExist())
            {
                isBeamOpVerifySignOK = true;
            }
#endif
            Marshal.FreeHGlobal(dataPointer);
            Marshal.FreeHGlobal(signaturePointer);

            if (isBeamOpVerifySignOK
                && !CheckWarningWithCancelWindowOpen()
                && (_dialogResult == null || _dialogResult == false))
            {

                try
                {
                    ChkUpdateEnabled = true;
                    _downloadOTAComplete = false;

                    string downloadDir = GetDownloadFolderPath();
                    string downloadFile = downloadDir + "\\" + garvafen.Model.OTAManager.OTADownloadFileName;

                    using (FileStream fileStream = new FileStream(downloadFile, FileMode.Create))
                    {
                        fileStream.Write(downloadData, 0, downloadData.Length);
                    }

                    using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(downloadFile))
                    {
                        foreach (ZipArchiveEntry entry in archive.Entries)
                        {
                            string extractPath = GetExtractPath(downloadDir, entry.FullName);
                            if (extractPath == null)
                            {
                                continue;
                            }
                            entry.ExtractToFile(extractPath, true);
                        }
                    }

                    OTASilentUpgrade();
                }
                catch (Exception)
                {
                    OTAUpgradeFailed();
                }
            }
            else if (!isBeamOpVerifySignOK)
            {
                OTAUpgradeFailed();
            }
        }

        /// <summary>
        /// A downloaded update that fails its signature check, or cannot be written or unpacked,
        /// ends the upgrade: the progress is cleared and the button offers the update again.
        /// </summary>
        private void OTAUpgradeFailed()
        {
            _downloadOTAComplete = false;
            ChkUpdateEnabled = true;
            IsOTAProgressBarVisible = false;
            DownloadProgressValue = 0;
            TriggerUpgradeState();
            UpdateStatusString = (string)Application.Current.FindResource("UPGRADE_FAILED");
        }

        void OTADownloadDataCompleted(Object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                if (e.Cancelled)
                {
                    myWebClient.Dispose();
                    return;
                }

                byte[] downloadData = _downloadData = e.Result;
                _downloadOTAComplete = true;

                CheckOTADownload(downloadData);
            }
            catch (Exception)
            {
                myWebClient.Dispose();

                IsUpdateStatusVisible = true;
                UpdateMsgTypeImgSource = msg_dlg_warn;
                UpdateMsgType = WarningMsgWinType.Warning;


                string str = (string)Application.Current.FindResource("UPGRADE_CONNECT_FAILED");
                UpdateStatusString = str;

                UpdateStatusMargin = new Thickness()
                {
                    Left = 0,
                    Top = 1,
                    Right = 0,
                    Bottom = 1
                };

                CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_CHECK_UPDATE");
                ChkUpdateEnabled = true;
            }
        }

        private void OTASilentUpgrade()
        {
            String downloadDir = GetDownloadFolderPath();
            string downloadFile = downloadDir + "\\" + garvafen.Model.OTAManager.OTADownloadFileName;
            try
            {
                if (File.Exists(downloadFile))
                {
                    string downloadMSIFile = downloadFile.Replace(".zip", "");
                    if (File.Exists(downloadMSIFile))
                    {
                        System.Diagnostics.Process process = new System.Diagnostics.Process();
                        process.StartInfo.FileName = "msiexec.exe";
                        process.StartInfo.WorkingDirectory = downloadDir;
                        process.StartInfo.Arguments = string.Format(" /norestart /qb-!  /i \"{0}\"", downloadMSIFile);
                        process.StartInfo.Verb = "runas";
                        process.Start();
                        process.WaitForExit();
                        process.Dispose();

                        File.Delete(downloadMSIFile);
                    }

                    File.Delete(downloadFile);
                }

            }
            catch (Exception)
            {
                IsOTAProgressBarVisible = false;
                IsUpdateStatusVisible = false;
                DownloadProgressValue = 0;
                CheckUpdate = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_UPGRADE_NOW");
                UpdateStatusString = string.Empty;
                if (IsOTAAvilible)
                {
                    ChkUpdateEnabled = true;

                    IsUpdateStatusVisible = true;
                    var str = (string)Application.Current.FindResource("SETTINGS_TAB_ABOUT_NEW_VERSION_AVAILABLE");
                    str += OTAManager.OTAVer;
                    UpdateStatusString = str;

                }
            }
        }
    }
}
