/*
 * Lets the user pick a capture source, either the whole desktop or one application window, and
 * passes that choice to other parts of the app. WindowCaptureViewModel keeps bound lists of
 * thumbnail rows. A single PropertyChanged handler turns changes of Page, SelectedIndex, the
 * selections and IsUpdating into updates of IsSelected and into window-list refreshes. Window
 * handles come from the MyBeamOpClient singleton. Each one is captured with GDI into a thumbnail,
 * or shown by its icon when the client supplies no capture property. Values cross to and from
 * other components through MVVM Light's Messenger as NotificationMessages whose content is a
 * GCHandle pointer, released right after the synchronous Send.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using garvafen.Views;
using garvafen.Model;
using System.Collections.Generic;
using System.IO.Ports;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;

namespace garvafen.ViewModel
{
    /// <summary>
    /// One row of the screen list: a desktop thumbnail, a display name and a window handle. The
    /// constructor builds exactly one such row, holding the desktop window's handle.
    /// </summary>
    public class ScreenList
    {
        public System.Windows.Media.ImageSource ScreenThumb { get; set; }
        public string ScreenName { get; set; }
        public IntPtr ScreenHWND { get; set; }
    }

    /// <summary>
    /// One row of the application-window list. WindowProp.hwnd is the handle that selection,
    /// restore and foreground calls act on, and the one compared with the default handle.
    /// </summary>
    public class WindowList
    {
        public ImageSource WindowThumb { get; set; }
        public string WindowName { get; set; }
    public WindowCaptureProperty WindowProp { get; set; }

    }

    /// <summary>
    /// Its constructor attaches its own PropertyChanged handler. From then on, setting most
    /// properties below re-enters that handler synchronously, and a setter called from inside the
    /// handler runs a nested pass before the outer one resumes.
    /// </summary>
    class WindowCaptureViewModel : ViewModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// BkgBrush DependencyProperty is added to manupulate the Tab control
        /// background color directly
        /// </summary>
        public static readonly DependencyProperty BkgBrushProperty =
            DependencyProperty.Register("BkgBrush", typeof(SolidColorBrush), typeof(WindowCaptureViewModel),
                new PropertyMetadata(System.Windows.SystemColors.HighlightBrush));

  
        private int _page;
        /// <summary>
        /// Raised even when the value does not change. The handler copies every Page value into
        /// SelectedIndex, where only 0 and 1 lead to further work.
        /// </summary>
        public int Page
        {
            get
            {
                return _page;
            }
            set
            {
                _page = value;
                OnPropertyChanged("Page");
            }
        }

        private string _connectStatus;
        /// <summary>
        /// The handler compares this against the exact string "Connected". Its setter raises no
        /// change notification, so a new value affects IsSelected only when some later property
        /// change reads it.
        /// </summary>
        public string ConnectStatus
        {
            get
            {
                return _connectStatus;
            }
            set
            {
                _connectStatus = value;
            }
        }

        garvafen.Model.MyBeamOpClient mybeamopclient;
        /// <summary>
        /// Client id sent in every outgoing capture and list-done message. It starts at 0 and is
        /// replaced by "UpdateCaptureHwnd" or "UpdateClientID" messages.
        /// </summary>
        UInt32 ClientID = 0;
        private UInt32 _cid;
        public UInt32 CID
        {
            get { return _cid; }
            set
            {
                _cid = value;
                OnPropertyChanged("CID");
            }
        }

        private ObservableCollection<ScreenList> _screenlistupdate;
        public ObservableCollection<ScreenList> ScreenListUpdate
        {
            // Created lazily on first read, so the getter never returns null, even after null has
            // been assigned through the setter.
            get
            {
                if (_screenlistupdate == null)
                {
                    _screenlistupdate = new ObservableCollection<ScreenList>();
                }

                return _screenlistupdate;
            }
            set
            {
                _screenlistupdate = value;
                OnPropertyChanged("ScreenListUpdate");
            }
        }

        private ScreenList _selectedScreenList;
        public ScreenList SelectedScreenList
        {
            get
            {
                return _selectedScreenList;
            }

            set
            {
                // A null assignment is ignored, so once a row is chosen the selection can only
                // move to another row.
                if (value == null)
                    return;

                _selectedScreenList = value;
                OnPropertyChanged("SelectedScreenList");
            }
        }

        private ObservableCollection<WindowList> _windowlistupdate;
        /// <summary>
        /// Staging list that UpdateWindowHandleAsync fills on the dispatcher and UpdateWindowListUI
        /// copies into WindowListUpdate once the worker completes. It is cleared at the start of
        /// each refresh that reports windows.
        /// </summary>
        private ObservableCollection<WindowList> _tmp_windowlist = new ObservableCollection<WindowList>();
        public ObservableCollection<WindowList> WindowListUpdate
        {
            get
            {
                if (_windowlistupdate == null)
                {
                    _windowlistupdate = new ObservableCollection<WindowList>();
                }

                return _windowlistupdate;
            }
            set
            {
                _windowlistupdate = value;
                OnPropertyChanged("WindowListUpdate");
            }
        }

        private WindowList _selectedWindowList;
        public WindowList SelectedWindowList
        {
            get
            {
                return _selectedWindowList;
            }

            set
            {
                // Null is ignored here too. UpdateWindowHandleAsync clears the selection through
                // the backing field when the default window is gone.
                if (value == null)
                    return;

                _selectedWindowList = value;
                OnPropertyChanged("SelectedWindowList");
            }
        }

        private string _select_src;
        public string SelectSrc
        {
            get { return _select_src; }

            set
            {
                _select_src = value;
                OnPropertyChanged("SelectSrc");
            }
        }

        private bool _is_selected;
        public bool IsSelected
        {
            get { return _is_selected; }

            set
            {
                _is_selected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool _tab_app_win_selected;
        public bool TabAppWinSelected
        {
            get { return _tab_app_win_selected; }

            set
            {
                _tab_app_win_selected = value;
                OnPropertyChanged("TabAppWinSelected");
            }
        }

        private bool _tab_fullscreen_selected;
        public bool TabFullScreenSelected
        {
            get { return _tab_fullscreen_selected; }

            set
            {
                _tab_fullscreen_selected = value;
                OnPropertyChanged("TabFullScreenSelected");
            }
        }

        private int _index = 0;
        /// <summary>
        /// 0 is the entire-screen tab and 1 the application-window tab, matching the handler's
        /// branches. The setter raises the extended event with old and new values because the
        /// handler reads them through a cast to PropertyChangedExtendedEventArgs.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _index;
            }

            set
            {
                int oldValue = _index;
                _index = value;

                OnPropertyChangedExt("SelectedIndex", oldValue, value);
            }
        }
        /// <summary>
        /// Handle of the window to preselect, set by an "UpdateCaptureHwnd" message and IntPtr.Zero
        /// until then. A row with this handle is moved to the top of the window list and selected.
        /// </summary>
        private IntPtr _defaultHandle = IntPtr.Zero;

        private bool _is_busy;
        public bool IsBusy
        {
            get { return _is_busy; }

            set
            {
                _is_busy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public SolidColorBrush BkgBrush
        {
            get { return (SolidColorBrush)GetValue(BkgBrushProperty); }
            set { SetValue(BkgBrushProperty, value); }
        }

        private System.Windows.Media.Color _bkgcolor;
        public System.Windows.Media.Color BkgColor
        {
            get {  return _bkgcolor; }
            set
            {
                _bkgcolor = value;
                OnPropertyChanged("BkgColor");
            }
        }

        private bool _isupdating;
        /// <summary>
        /// Set true when the screen tab is entered and false when a window-list refresh finishes.
        /// The handler reacts only to true.
        /// </summary>
        public bool IsUpdating
        {
            get { return _isupdating; }

            set
            {
                _isupdating = value;
                OnPropertyChanged("IsUpdating");
            }
        }
        
        private string _tab_fullscreen;
        public string TabFullScreen
        {
            get { return _tab_fullscreen; }

            set
            {
                _tab_fullscreen = value;
                OnPropertyChanged("TabFullScreen");
            }
        }

        private string _tab_appwin;
        public string TabAppWin
        {
            get { return _tab_appwin; }

            set
            {
                _tab_appwin = value;
                OnPropertyChanged("TabAppWin");
            }
        }

        public WindowCaptureViewModel()
        {  
            // Update an Active Monitor List and Create a Default List
            PropertyChanged += new PropertyChangedEventHandler(OnWindowCaptureViewModelPropertyChanged);
            // The PropertyChanged handler is attached just above, so every assignment below
            // already runs it.
            mybeamopclient = MyBeamOpClient.Instance;
            if(mybeamopclient != null)
            {
                // The field starts at 0 and nothing has changed it yet, so this always logs the
                // remote-screen selection.
                if (SelectedIndex == 0)
                {
                    mybeamopclient.ManagedLogOp((int)CTR_TYPE.CTR_SELECT_REMOTE_SCREEN);
                }
                else
                {
                    mybeamopclient.ManagedLogOp((int)CTR_TYPE.CTR_SELECT_APP_WINDOW);
                }
            }

            // Tab captions and the select label come from application resources. FindResource
            // throws if a key is missing.
            TabFullScreen = (string)System.Windows.Application.Current.FindResource("ENTIRE_SCREEN");
            TabAppWin = (string)System.Windows.Application.Current.FindResource("APP_WINDOW");
            SelectSrc = (string)System.Windows.Application.Current.FindResource("SELECT");

            // Receives every NotificationMessage sent through the default Messenger, including the
            // ones this class sends itself.
            Messenger.Default.Register<NotificationMessage>(this, HandleMessage);
            // The single screen row uses one capture of the desktop window, together with the
            // desktop handle.
            Image image = CaptureScreen();
            GetActiveMonitors();
            System.Windows.Media.ImageSource thumb = ImageConverter.Convert(image);
            image.Dispose();
            string name = "Screen 1";
            ScreenList scrlst = new ScreenList
            {
                ScreenThumb = thumb,
                ScreenName = name,
                ScreenHWND = User32.GetDesktopWindow()
            };
            ScreenListUpdate.Add(scrlst);
            // Page is read before SelectedScreenList is set. For page 0, the nested SelectedIndex
            // pass therefore finds no screen selected and clears IsSelected. The next line then
            // sets it true through the SelectedScreenList case.
            GetPageValue();
            SelectedScreenList = scrlst;
        }

        // GetPage
        private void GetPageValue()
        {
            // GetValue must run on the thread that owns this object, so the read goes through the
            // dispatcher, and Invoke blocks until it returns. The value is the one
            // WindowCaptureView.PageProperty holds on this view model.
            Application.Current.Dispatcher.Invoke(delegate {
                Page = (int)GetValue(WindowCaptureView.PageProperty);
            });
        }

        /// <summary>
        /// Get a number of of Monitors using WMI
        /// </summary>
        /// <returns></returns>
        private int GetActiveMonitors()
        {
            int activeDisplays = 0;

            const string query = "SELECT * FROM Win32_DesktopMonitor";
            ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher(query);

            foreach (ManagementObject mo in objectSearcher.Get())
            {
                ushort availability = 0;
                try
                {
                    // Unboxing straight to ushort throws when the property is null or has another
                    // type. Such monitors are skipped rather than counted.
                    availability = (ushort)mo["Availability"];
                }
                catch (Exception)
                {
                    continue;
                }

                // Only monitors whose Availability equals 3 are counted, so a machine with none
                // returns 0.
                if (availability == 3)
                    activeDisplays++;
            }

            return activeDisplays;
        }

        public ICommand WindowClosing
        {
            get
            {
                // Each read builds a new RelayCommand, and its CanExecute always returns true.
                return new RelayCommand(WindowClosing_Execute, WindowClosing_CanExecute);
            }
        }
        /// <summary>
        /// Blanks every row's fields before clearing, so any view still holding a row object loses
        /// its thumbnail and handle. All three collections end up empty.
        /// </summary>
        public void WindowClosing_Execute()
        {
            // Reading WindowListUpdate creates the collection if needed, so this test always
            // passes and the loop over the backing field never sees null.
            if (WindowListUpdate != null)
            {
                foreach (WindowList item in _windowlistupdate)
                {
                    item.WindowProp = null;
                    item.WindowThumb = null;
                    item.WindowName = null;
                }

                WindowListUpdate.Clear();
            }


            if (ScreenListUpdate != null)
            {
                foreach (ScreenList item in _screenlistupdate)
                {
                    item.ScreenHWND = new IntPtr(0);
                    item.ScreenName = null;
                    item.ScreenThumb = null;
                }

                ScreenListUpdate.Clear();
            }

            if (_tmp_windowlist != null)
            {
                foreach (var item in _tmp_windowlist)
                {
                    item.WindowProp = null;
                    item.WindowThumb = null;
                    item.WindowName = null;
                }

                _tmp_windowlist.Clear();
            }

            //Temporarily
            GC.Collect();
        }
        public bool WindowClosing_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Launch Schedule Ececution Action after Schedule 
        /// If You call This Method without Task 
        /// Applicaition will BE HANG ( by Cross Thread )
        /// </summary>
        /// <param name="action"></param> 
        /// <param name="ExecutionTime"></param>
        public void ScheduleExecute(Action action, int ExecutionTime)
        {
            // The continuation runs on the task scheduler that is current at the call, which
            // outside a task is the thread pool. The action therefore runs off the UI thread after
            // about ExecutionTime milliseconds and must marshal any UI work itself.
            Task.Delay(TimeSpan.FromMilliseconds(ExecutionTime))
                .ContinueWith(t => action());
        }


        private void OnWindowCaptureViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reads the changed value by reflection on the sender, so every raised name must be a
            // public readable property of this object. The boxed value is cast in each case below.
            var change_value = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
            Console.WriteLine("Property Name {0} Value {1} Status {2}", 
                e.PropertyName, change_value, ConnectStatus);
            switch (e.PropertyName)
            {
                case "Page":
                    // A page change becomes a tab change, and the nested SelectedIndex pass
                    // finishes before this one ends.
                    SelectedIndex = (int)change_value;
                    break;

                case "TabFullScreenSelected":
                    {
                        // Acts only when the tab becomes selected. The source counts as chosen
                        // when connected, or when not connected and not on the client-connect
                        // page. On the client-connect page without a connection it does not.
                        if ((bool)change_value)
                        {
                            if ((bool)change_value)
                            {
                                if (ConnectStatus == "Connected")
                                {
                                    IsSelected = true;
                                }
                                else
                                {
                                    if ((ConnectStatus != "Connected") && (Page != (int)SearchInfomationPage.PAGE_TYPE.CLIENT_CONNECT_PAGE))
                                    {
                                        IsSelected = true;
                                    }
                                    else
                                    {
                                        IsSelected = false;
                                    }
                                }
                            }
                            else
                            {
                                IsSelected = true;
                            }
                        }
                    }
                break;

                case "TabAppWinSelected":
                    {
                        // Selecting the application-window tab leaves IsSelected as it is. The
                        // window list is refreshed through the SelectedIndex case instead.
                        if ((bool)change_value)
                        {
                            if ((bool)change_value)
                            {
                            }
                            else
                            {
                                IsSelected = false;
                            }

                        }
                    }
                    break;

                case "SelectedIndex":
                    {
                        // The cast depends on SelectedIndex being raised by OnPropertyChangedExt.
                        // A plain PropertyChangedEventArgs would give null here.
                        PropertyChangedExtendedEventArgs cea = e as PropertyChangedExtendedEventArgs;
                        if (cea.OldValue != null && cea.NewValue != null)
                        {
                            // A switch from tab 0 to 1, or from 1 to 0, first clears IsSelected.
                            // The branches below then decide it again for the new tab.
                            if ((int)cea.OldValue == 0 && (int)cea.NewValue == 1)
                            {
                                IsSelected = false;
                            }

                            if ((int)cea.OldValue == 1 && (int)cea.NewValue == 0)
                            {
                                IsSelected = false;
                            }
                        }

                        if (cea.NewValue != null)
                        {
                            // Screen tab: logs the selection, then sets IsSelected. Every branch
                            // below sets it true once a screen row is selected, so only a null
                            // selection leaves it false.
                            if ((int)cea.NewValue == 0)
                            {
                                if (mybeamopclient != null)
                                    mybeamopclient.ManagedLogOp((int)CTR_TYPE.CTR_SELECT_REMOTE_SCREEN);

                                if (SelectedScreenList == null)
                                {
                                    IsSelected = false;
                                }
                                else
                                {
                                    if (SelectedScreenList.ScreenHWND.ToInt64() == _defaultHandle.ToInt64())
                                    {
                                        IsSelected = true;
                                    }
                                    else
                                    {
                                        if (ConnectStatus == "Connected")
                                        {
                                            IsSelected = true;
                                        }
                                        else
                                        {
                                            if ((ConnectStatus != "Connected") && (Page != (int)SearchInfomationPage.PAGE_TYPE.CLIENT_CONNECT_PAGE))
                                            {
                                                IsSelected = true;
                                            }
                                            else
                                            {
                                                IsSelected = true;
                                            }
                                        }
                                    }
                                    
                                }

                                // Setting IsUpdating true re-enters the handler, which sets
                                // IsSelected again when ConnectStatus is "Connected".
                                IsUpdating = true;
                            }
                            else if ((int)cea.NewValue == 1)
                            {
                                if (mybeamopclient != null)
                                    mybeamopclient.ManagedLogOp((int)CTR_TYPE.CTR_SELECT_APP_WINDOW);

                                if (SelectedWindowList == null)
                                {
                                    IsSelected = false;
                                }
                                else
                                {
                                    // The row matching the default handle is not treated as a new
                                    // choice, while any other row is. This assumes the row's
                                    // WindowProp is non-null, as it is for every row built in this
                                    // class.
                                    if (SelectedWindowList.WindowProp.hwnd.ToInt64() == _defaultHandle.ToInt64())
                                    {
                                        IsSelected = false;
                                    }
                                    else
                                    {
                                        IsSelected = true;
                                    }
                                }

                                // The visible list is emptied before the worker starts, so the tab
                                // shows no rows until UpdateWindowListUI copies the new ones in.
                                if (WindowListUpdate != null)
                                {
                                    // Clear Old one
                                    WindowListUpdate.Clear();
                                }

                                // DoWork calls UpdateWindowHandleAsync, which invokes onto the
                                // dispatcher, so the list is built on the UI thread while the
                                // worker thread waits. RunWorkerCompleted is raised through the
                                // synchronization context captured by RunWorkerAsync, and there it
                                // copies the staged rows.
                                var worker = new BackgroundWorker();
                                worker.DoWork += (o, a) => UpdateWindowHandleAsync();
                                worker.RunWorkerCompleted += (o, a) => UpdateWindowListUI();
                                worker.RunWorkerAsync(); 
                            }

                        }
                    }
                    break;

                case "SelectedScreenList":
                    {
                        // Any non-null screen row counts as a chosen source. Null never gets here
                        // because the setter ignores it.
                        if (SelectedScreenList != null)
                        {
                            IsSelected = true;
                        }
                    }
                    break;

                case "SelectedWindowList":
                    {
                        // Null arrives only when the backing field is cleared and the change
                        // raised directly. Any non-null row, default or not, marks the source
                        // chosen.
                        if (SelectedWindowList == null)
                        {
                            IsSelected = false;
                        }
                        else
                        {
                            if (SelectedWindowList.WindowProp.hwnd.ToInt64() == _defaultHandle.ToInt64())
                            {
                                IsSelected = true;
                            }
                            else
                            {
                                IsSelected = true;
                            }
                        }

                    }
                    break;

                case "IsUpdating":             
                    // IsSelected is set only for true with an exact "Connected" status. A change
                    // to false is ignored.
                    if (IsUpdating
                        && this.ConnectStatus == "Connected")
                    {
                        IsSelected = true;
                    }          
                    break;
            }

        }

        public ICommand SelectCaptureSrc
        {
            get
            {
                return new RelayCommand(SelectCaptureSrc_Execute, SelectCaptureSrc_CanExecute);
            }
        }

        /// <summary>
        /// Any SelectedIndex other than 0 takes the window branch, which assumes SelectedWindowList
        /// is set. Of the two commands, only DirectSelectSrc checks this in CanExecute. Both
        /// branches log the same operation and send "UpdateCaptWinInfo" with a (ClientID, handle)
        /// tuple.
        /// </summary>
        public void SelectCaptureSrc_Execute()
        {
            if (SelectedIndex == 0)
            {
                if (mybeamopclient != null)
                    mybeamopclient.ManagedLogOp((int)CTR_TYPE.CTR_SELECT_SRC_TO_REMOTE_SCREEN);

                // The screen branch sends the desktop window handle together with the current
                // ClientID.
                Tuple<UInt32, nint> tupleInfo =
                  new Tuple<UInt32, nint>(ClientID, User32.GetDesktopWindow());
                GCHandleProvider gcHandle = new GCHandleProvider(tupleInfo);
                NotificationMessage msgobj = new NotificationMessage
                {
                    MsgName = "UpdateCaptWinInfo",
                    MsgType = NotificationMessage.eMsgType.eTuple,
                    MsgContent = gcHandle.Pointer
                };
                // Send delivers synchronously, so receivers must read the handle's target during
                // delivery, and the handle is released right after. This class's HandleMessage
                // also receives the message but has no case for its name.
                Messenger.Default.Send(msgobj);
                gcHandle.Dispose();
            }
            else
            {
                if (mybeamopclient != null)
                    mybeamopclient.ManagedLogOp((int)CTR_TYPE.CTR_SELECT_SRC_TO_REMOTE_SCREEN);
                // check an application is minimized ?
                // restore
                if (User32.IsIconic(SelectedWindowList.WindowProp.hwnd))
                {
                    RestoreWindow(SelectedWindowList.WindowProp.hwnd);
                }
                BringWindowToFront(SelectedWindowList.WindowProp.hwnd);

                Tuple<UInt32, nint> tupleInfo =
                    new Tuple<UInt32, nint>(ClientID, SelectedWindowList.WindowProp.hwnd);
                GCHandleProvider gcHandle = new GCHandleProvider(tupleInfo);
                NotificationMessage msgobj = new NotificationMessage
                {
                    MsgName = "UpdateCaptWinInfo",
                    MsgType = NotificationMessage.eMsgType.eTuple,
                    MsgContent = gcHandle.Pointer
                };
                Messenger.Default.Send(msgobj);
                gcHandle.Dispose();
            }
        }
        public bool SelectCaptureSrc_CanExecute()
        {
            return true;
        }

        public ICommand DirectSelectSrc
        {
            get
            {
                return new RelayCommand(DirectSelectSrc_Execute, DirectSelectSrc_CanExecute);
            }
        }

        public void DirectSelectSrc_Execute()
        {
            SelectCaptureSrc_Execute();
        }

        public bool DirectSelectSrc_CanExecute()
        {
            // Enabled only when the current tab has a selected row. Any index other than 0 or 1
            // stays enabled.
            if (SelectedIndex == 1)
            {
                if (SelectedWindowList == null)
                {
                    return false;
                }
            }
            else if (SelectedIndex == 0)
            {
                if (SelectedScreenList == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs synchronously on the dispatcher at Background priority, so it returns only after
        /// pending higher-priority UI work. The handle used is the one in SelectedWindowList when
        /// the delegate runs.
        /// </summary>
        public void BringWindowToFront(IntPtr hwnd)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new ThreadStart(delegate
                {
                    User32.SetForegroundWindow(SelectedWindowList.WindowProp.hwnd);
                }));
        }

        /// <summary>
        /// Same dispatcher pattern as BringWindowToFront. ShowWindowAsync posts the restore to the
        /// target window's thread rather than waiting for it.
        /// </summary>
        public void RestoreWindow(IntPtr hwnd)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
               new ThreadStart(delegate
               {
                   User32.ShowWindowAsync(new HandleRef(null, SelectedWindowList.WindowProp.hwnd), 9); // SW_RESTORE = 9
               }));
        }

        /// <summary>
        /// Activates the first open window of type MainWindow, through a synchronous dispatcher
        /// call at Background priority.
        /// </summary>
        public void BringMainWindowBacktoFront()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                new ThreadStart(delegate
                {
                    var window = Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w is Views.MainWindow) as Views.MainWindow;
                    window.Activate();
                }));
        }

        static Random rand = new Random();
        private static readonly object _lock = new object();

        /// <summary>
        /// Builds a value from 0 to 65535 out of two draws. Next(1 &lt;&lt; 14) gives 0 to 16383;
        /// shifting it left by 2 gives a multiple of 4 up to 65532; Next(4) supplies the low two
        /// bits. For example, 1000 and 3 give 4003.
        /// </summary>
        private static UInt32 rnd16()
        {
            // cannot use >> due to buggy sign behaviour
            return (UInt32)((rand.Next(1 << 14) << 2) | rand.Next(4));
        }

        /// <summary>
        /// Copies a snapshot of the staged rows into the bound list one at a time, so the view gets
        /// one Add notification per row. IsBusy ends false even when nothing is staged.
        /// </summary>
        public async void UpdateWindowListUI()
        {
            foreach (WindowList tmp in _tmp_windowlist.ToArray())
            {
                IsBusy = true;
                WindowListUpdate.Add(tmp);
                IsBusy = false;
            }
            IsBusy = false;
        }

        /// <summary>
        /// The whole body runs inside Dispatcher.Invoke at DataBind priority, so it may change
        /// bound properties even though a worker starts it. It fills only the staging list and
        /// leaves the visible list to UpdateWindowListUI. With no client, or zero reported windows,
        /// the staging list, IsUpdating and IsBusy keep their values.
        /// </summary>
        public void UpdateWindowHandleAsync()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind,
                new ThreadStart(delegate
                {
                    if (mybeamopclient != null)
                    {
                        int Length = mybeamopclient.ManagedGetWindowListLength();
                        if (Length != 0)
                        {
                            // The array is sized from the reported length and then filled by the
                            // client, so both calls must agree on the count.
                            IntPtr[] _windowlist = new IntPtr[Length];
                            mybeamopclient.ManagedGetWindowList(_windowlist);

                            if (_tmp_windowlist != null)
                            {
                                _tmp_windowlist.Clear();
                            }

                            bool find = false;

                            foreach (IntPtr hWnd in _windowlist)
                            {
                                // Every handle first gets a bitmap thumbnail, and the GDI image is
                                // disposed once it has been converted.
                                Image image = CaptureWindow(hWnd);
                                System.Windows.Media.ImageSource thumb = ImageConverter.Convert(image);
                                image.Dispose();
                                string name = GetWindowTitle(hWnd);
                                // Both property objects start with only the handle. The client
                                // call below fills them, and only captureProperty is kept on the
                                // row.
                                WindowCaptureProperty captureProperty = new WindowCaptureProperty()
                                {
                                    hwnd = hWnd
                                };

                                WindowCaptureProperty posProperty = new WindowCaptureProperty()
                                {
                                    hwnd = hWnd
                                };

                                // A row is made only for a window whose title is not one of the
                                // listed names and does not contain the listed phrase. Untitled
                                // windows come back as null and are dropped.
                                if (!String.IsNullOrEmpty(name) &&
                                    name != "Start" &&
                                    name != "Program Manager" &&
                                    name != "wivia R+" &&
                                    !name.Contains("Remote View")
                                    )
                                {
                                    // When the client cannot supply the capture property, the
                                    // thumbnail falls back to the window's icon, fitted to 158 by
                                    // 88.
                                    if (!mybeamopclient. ManagedGetCaptureWindowProperty(hWnd, 
                                        captureProperty, posProperty))
                                    {
                                        thumb = CaptureWindowIcon(hWnd);
                                    }

                                    WindowList wndlst = new WindowList
                                    {
                                        WindowThumb = thumb,
                                        WindowName = name,
                                        WindowProp = captureProperty
                                    };

                                    _tmp_windowlist.Add(wndlst);
                    
                                    // The default window is moved to index 0 and selected. Setting
                                    // SelectedWindowList re-enters the handler, which sets
                                    // IsSelected true.
                                    if (_defaultHandle.ToInt64() == hWnd.ToInt64())
                                    {
                                        var index = _tmp_windowlist.IndexOf(wndlst);
                                        _tmp_windowlist.Move(index, 0);

                                        SelectedWindowList = wndlst;
                                        find = true;
                                    }
                                }
                            }

                            if (find is false)
                            {
                                // The setter keeps a selection against null: the gone window is let go here.
                                _selectedWindowList = null;
                                OnPropertyChanged("SelectedWindowList");
                                IsSelected = false;
                            }

                            // Announces the finished list with ClientID in a GCHandle, which is
                            // released right after the synchronous Send.
                            Model.GCHandleProvider gcHandle = new Model.GCHandleProvider(ClientID);

                            Model.NotificationMessage msgobj = new Model.NotificationMessage
                            {
                                MsgName = "GetWindowListDone",
                                MsgType = Model.NotificationMessage.eMsgType.eInt64,
                                MsgContent = gcHandle.Pointer
                            };

                            Messenger.Default.Send(msgobj);
                            gcHandle.Dispose();

                            // Ends the refresh. The handler ignores IsUpdating false, and IsBusy
                            // goes false before the rows reach the visible list.
                            IsUpdating = false;
                            IsBusy = false;
                        }

                    }

                }));
        }
        /// <summary>
        /// Synchronous variant that rebuilds WindowListUpdate directly on the calling thread, so it
        /// must run where the bound collection may be changed. It keeps the current selection by
        /// handle instead of preferring the default handle, and it filters fewer titles than
        /// UpdateWindowHandleAsync.
        /// </summary>
        public void UpdateWindowHandle()
        {
            if (mybeamopclient != null)
            {
                int Length = mybeamopclient.ManagedGetWindowListLength();
                if (Length != 0)
                {
                    IntPtr[] _windowlist = new IntPtr[Length];
                    mybeamopclient.ManagedGetWindowList(_windowlist);

                    if (WindowListUpdate != null)
                    {
                        WindowListUpdate.Clear();
                    }

                    int i = 0;
                    bool find = false;
                    foreach (IntPtr hWnd in _windowlist)
                    {
                        Image image = CaptureWindow(hWnd);
                        System.Windows.Media.ImageSource thumb = ImageConverter.Convert(image);
                        image.Dispose();
                        string name = GetWindowTitle(hWnd);
                        WindowCaptureProperty captureProperty = new WindowCaptureProperty()
                        {
                            hwnd = hWnd
                        };
                        WindowCaptureProperty posProperty = new WindowCaptureProperty()
                        {
                            hwnd = hWnd
                        };
                        // The client is queried for every window here, including those the title
                        // filter then drops.
                        bool b = mybeamopclient.ManagedGetCaptureWindowProperty(hWnd, captureProperty, posProperty);
                        
                        if (!b)
                        {
                            thumb = CaptureWindowIcon(hWnd);
                        }

                        if (!String.IsNullOrEmpty(name) &&
                            name != "Start" &&
                            name != "Program Manager")
                        {


                            WindowList wndlst = new WindowList
                            {
                                WindowThumb = thumb,
                                WindowName = name,
                                WindowProp = captureProperty
                            };

                            WindowListUpdate.Add(wndlst);
                          
                            // A row with the same handle as the current selection replaces it, so
                            // the selection points at the new row object.
                            if (SelectedWindowList != null &&
                                 SelectedWindowList.WindowProp.hwnd == hWnd)
                            {
                                SelectedWindowList = wndlst;
                                find = true;
                            }

                            i++;

                        }
                    }

                    // IsSelected is cleared when the previously selected window is no longer
                    // listed.
                    if(find is false)
                    {
                        SelectedWindowList = null;
                        IsSelected = false;
                    }
                       
                    Model.GCHandleProvider gcHandle = new Model.GCHandleProvider(ClientID);

                    Model.NotificationMessage msgobj = new Model.NotificationMessage
                    {
                        MsgName = "GetWindowListDone",
                        MsgType = Model.NotificationMessage.eMsgType.eInt64,
                        MsgContent = gcHandle.Pointer
                    };

                    Messenger.Default.Send(msgobj);
                    gcHandle.Dispose();

                    IsUpdating = false;
                }
            }
        }

        private void HandleMessage(NotificationMessage msgobj)
        {
            // The content is turned back into a GCHandle before the name is checked, so every
            // NotificationMessage on the default Messenger must carry a valid GCHandle pointer,
            // whatever its name. This method only reads the target and never frees the handle.
            GCHandle gcHandle = GCHandle.FromIntPtr(msgobj.MsgContent);
            switch (msgobj.MsgName)
            {
                case "BkgBrush":
                    // TabColorConverter turns the target into a Color, and the brush is rebuilt
                    // from it so BkgColor and BkgBrush stay in step.
                    object bkgobj = TabColorConverter.Convert(gcHandle.Target);
                    BkgColor = (System.Windows.Media.Color)bkgobj;
                    BkgBrush = new SolidColorBrush(BkgColor);
                    break;
                case "UpdateCaptureHwnd":
                    Tuple<UInt32, nint> tupleInfo = 
                        (Tuple<UInt32, nint>)gcHandle.Target;
                    ClientID = tupleInfo.Item1;
                    // Sets both the client id and the default handle that later refreshes move to
                    // the top and preselect.
                    _defaultHandle = tupleInfo.Item2;
                    break;
                case "UpdateClientID":
                    ClientID = (UInt32)gcHandle.Target;
                    break;
            }
        }


        #region Capture Method
        /// <summary>
        /// Get a String Type Window Caption
        /// </summary>
        /// <param name="hWnd"></param>
        /// <returns>Caption, null(An error occurred obtaining a string)</returns>
        public string GetWindowTitle(IntPtr hWnd)
        {
            // The buffer holds 256 characters, so a longer title comes back cut to 255. A zero
            // return, for an empty title or an error, yields null.
            StringBuilder title = new StringBuilder(256);
            if (User32.GetWindowText(hWnd, title, 256) > 0)
            {
                return title.ToString();
            }

            return null;
        }

        /// <summary>
        /// Creates an Image object containing a screen shot of the entire desktop
        /// </summary>
        public Image CaptureScreen()
        {
            // Uses CaptureWindow with the desktop window's handle, so the same
            // PrintWindow-or-BitBlt path applies.
            return CaptureWindow(User32.GetDesktopWindow());
        }

        /// <summary>
        /// Creates an Image object containing a screen shot of a specific window
        /// </summary>
        public Image CaptureWindow(IntPtr handle)
        {
            IntPtr hdcSrc = User32.GetWindowDC(handle);

            User32.RECT windowRect = new User32.RECT();
            // The window rectangle includes the non-client area, matching the window DC used as
            // the source. For example, left 100, right 900, top 50 and bottom 650 give 800 by 600.
            User32.GetWindowRect(handle, ref windowRect);
            //create a device context we can copy to
            int width = windowRect.right - windowRect.left;
            int height = windowRect.bottom - windowRect.top;

            // A memory DC and a bitmap compatible with the window DC receive the image. The old
            // object is selected back before the DC is deleted, because a bitmap still selected
            // into a DC cannot be used or freed.
            IntPtr hdcDest = GDI32.CreateCompatibleDC(hdcSrc);
            IntPtr hBitmap = GDI32.CreateCompatibleBitmap(hdcSrc, width, height);

            IntPtr hOld = GDI32.SelectObject(hdcDest, hBitmap);

            // Try to print or copy window.

            bool printWindow = User32.PrintWindow(handle, hdcDest, (uint)2);
            // PrintWindow asks the window to render itself, with flag value 2. If it fails, the
            // pixels are copied from the window DC with BitBlt, which only gets what is visible on
            // screen.
            if (!printWindow)
            {
                GDI32.BitBlt(hdcDest, 0, 0, width, height, hdcSrc, 0, 0, GDI32.SRCCOPY);
            }

            GDI32.SelectObject(hdcDest, hOld);
            GDI32.DeleteDC(hdcDest);
            User32.ReleaseDC(IntPtr.Zero, hdcDest);
            User32.ReleaseDC(handle, hdcSrc);

            // FromHbitmap makes a GDI+ copy, which is why the HBITMAP can be deleted right after.
            // The caller owns the returned Image and must dispose it.
            Image img = Image.FromHbitmap(hBitmap);
            GDI32.DeleteObject(hBitmap);

            return img;
        }

        /// <summary>
        /// Tries the window's own icon through WM_GETICON with wParam 1, then the class icon, then
        /// the stock application icon. It returns null only if all three fail. The result is
        /// centred at its own size on a 158 by 88 canvas and frozen.
        /// </summary>
        public BitmapSource PngFromIcon(IntPtr hwnd)
        {
            // Use standard message based solution under NT/W2K
            Kernel32.CopyDataStruct cds = new Kernel32.CopyDataStruct();
            IntPtr hIco = User32.SendMessage(hwnd, Kernel32.WM_GETICON, 1, ref cds);
            if (hIco == IntPtr.Zero)
            {
                hIco = User32.GetClassLongPtr(hwnd, -14 /* GCL_HICON */);
            }
            if (hIco == IntPtr.Zero)
            {
                hIco = User32.LoadIcon(IntPtr.Zero, new IntPtr(32512 /*IDI_APPLICATION*/));
            }
            if (hIco == IntPtr.Zero)
            {
                return null;
            }

            BitmapSource result = null;

            BitmapSource source = null;

            // Any exception while converting or fitting yields null instead of propagating.
            try
            {
                using (Icon icon = Icon.FromHandle(hIco))
                {
                    source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, new Int32Rect(0, 0, icon.Width, icon.Height),
                        BitmapSizeOptions.FromEmptyOptions());
                    icon.Dispose();
                }
                User32.DestroyIcon(hIco);
                if (source is not null)
                {
                    // With bKeepScale true the scale stays 1. A 32 by 32 icon lands at offset (63,
                    // 28), since (158 - 32) / 2 = 63 and (88 - 32) / 2 = 28.
                    result = FitImage(source, 158, 88, true);
                }
            }
            catch
            {
                result = null;
            }
            finally
            {
                source = null;
                // Freezing makes the bitmap read-only and usable from other threads.
                result?.Freeze();
            }
            return result;
        }

        /// <summary>
        /// Returns the input unchanged when it already has the target size. Otherwise it converts
        /// to Bgra32, scales uniformly so the whole image fits (scale stays 1 when bKeepScale is
        /// set), and writes it centred into a new, initially transparent canvas of width by height.
        /// Example: 316 by 88 into 158 by 88 gives scale min(0.5, 1) = 0.5, a 158 by 44 image and
        /// offsets 0 and 22.
        /// </summary>
        public BitmapSource FitImage(BitmapSource input, int width, int height, bool bKeepScale = false)
        {
            if (input.PixelWidth == width && input.PixelHeight == height)
                return input;
            // 8-bit pixel image must be universal
            if (input.Format != PixelFormats.Bgra32
                || input.Format != PixelFormats.Pbgra32)
                input = new FormatConvertedBitmap(input, PixelFormats.Bgra32, null, 0);
            // Scale source image to fit (by contain, not cover)
            double scale = 1;
            if (!bKeepScale) { 
                scale = Math.Min((double)width / input.PixelWidth, (double)height / input.PixelHeight);
            }
            // Premature optimization: avoid scaling to fix in some case
            int offsetX = (int)Math.Round((width - input.PixelWidth * scale) / 2);
            int offsetY = (int)Math.Round((height - input.PixelHeight * scale) / 2);
            var transformed = new TransformedBitmap(input, new ScaleTransform(scale, scale));
            // Stride is the number of bytes per row: 4 per Bgra32 pixel, so a 158-pixel row takes
            // 632 bytes.
            int stride = transformed.PixelWidth * (transformed.Format.BitsPerPixel / 8);
            WriteableBitmap target = new WriteableBitmap(width, height, input.DpiX, input.DpiY, input.Format, null);
            var pixel = new byte[transformed.PixelHeight * stride];
            transformed.CopyPixels(pixel, stride, 0);
            // Places the scaled pixels at the computed offsets. The scaled image plus its offset
            // must stay inside the canvas.
            target.WritePixels(new Int32Rect(0, 0, transformed.PixelWidth, transformed.PixelHeight), pixel, stride, offsetX, offsetY);
            return target;
        }

        /// <summary>
        /// Looks up the owning process by the window's pid. GetProcessById throws if that process
        /// has already exited.
        /// </summary>
        public string GetAppProcessName(IntPtr hwnd)
        {
            uint pid = 0;
            User32.GetWindowThreadProcessId(hwnd, out pid);

            return Process.GetProcessById((int)pid).ProcessName;
        }

        /// <summary>
        /// Walks the child windows and returns the executable of the first child owned by a
        /// different process than the top-level window. If there are no children, or all share the
        /// parent's pid, it throws.
        /// </summary>
        public string GetModernAppProcessPath(IntPtr hwnd)
        {
            uint pid = 0;
            User32.GetWindowThreadProcessId(hwnd, out pid);

            // Modern UI App(v8.1) has Child Window
            // The Parent Window's PID is different from the one of Child Window.
            List<IntPtr> childWindow = User32.GetChildWindows(hwnd);
            foreach (var childHwnd in childWindow)
            {
                uint childPid = 0;
                User32.GetWindowThreadProcessId(childHwnd, out childPid);
                // Find a pid which is a child process
                if (pid != childPid)
                {
                    Process p = Process.GetProcessById((int)childPid);

                    return p.MainModule.FileName;
                }
            }

            throw new System.Exception("Cannot find a path to Modern App executable file");
        }

        /// <summary>
        /// Reads the Logo element under Properties from the AppxManifest.xml beside that
        /// executable, then loads a file matching the logo's name with any suffix. Returns null
        /// when there is no manifest or no matching file. The exception from
        /// GetModernAppProcessPath passes through.
        /// </summary>
        public BitmapSource GetModernAppLogo(IntPtr hwnd)
        {
            string path = GetModernAppProcessPath(hwnd);
            string parentdir = System.IO.Path.GetDirectoryName(path);
            string manifestpath = System.IO.Path.Combine(parentdir, "AppxManifest.xml");

            // AppxManifest.xml show the exact path to the app logo
            if (File.Exists(manifestpath))
            {
                string logo = null;
                using (FileStream fs = File.OpenRead(manifestpath))
                {
                    XDocument xdoc = XDocument.Load(fs);
                    logo = xdoc.Root.Element(XName.Get("Properties", "http://schemas.microsoft.com/appx/manifest/foundation/windows10"))
                        .Element(XName.Get("Logo", "http://schemas.microsoft.com/appx/manifest/foundation/windows10")).Value;
                }

                string logopath = null;
                // eg, Assets\\StoreLogo.png
                // there are multiple StoreLogo.png
                // eg, Assets\\StoreLogo.scale-100.png, Assets\\StoreLogo.scale-150.png
                string[] logopaths = Directory.GetFiles(System.IO.Path.Combine(parentdir,
                    System.IO.Path.GetDirectoryName(logo)),
                    System.IO.Path.GetFileNameWithoutExtension(logo) + "*" + Path.GetExtension(logo));

                // just get one
                foreach (var tmp in logopaths)
                {
                    // Takes the first entry from GetFiles, whose order is not guaranteed. For a
                    // logo of Assets\StoreLogo.png the pattern is StoreLogo*.png, which also
                    // matches the scale variants. If nothing matched, logopath stays null,
                    // File.Exists(null) returns false, and the method returns null.
                    logopath = tmp;
                    break;
                }

                if (File.Exists(logopath))
                {
                    using (FileStream fs = File.OpenRead(logopath))
                    {
                        // Read png into BitmapSource
                        BitmapImage img = new BitmapImage();
                        img.BeginInit();
                        img.StreamSource = fs;
                        // OnLoad decodes the whole file during EndInit, so the image stays usable
                        // after the using block closes the stream.
                        img.CacheOption = BitmapCacheOption.OnLoad;
                        img.EndInit();

                        return img;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Delegates to PngFromIcon, so the fallback thumbnails in the window list are icons fitted
        /// to 158 by 88.
        /// </summary>
        public ImageSource CaptureWindowIcon(IntPtr hwnd)
        {
            return PngFromIcon(hwnd);
        }

        /// <summary>
        /// Captures a screen shot of a specific window, and saves it to a file
        /// </summary>
        public void CaptureWindowToFile(IntPtr handle, string filename, ImageFormat format)
        {
            // The caller chooses the path and format, and the captured image is disposed after
            // saving.
            Image img = CaptureWindow(handle);
            img.Save(filename, format);
            img.Dispose();
        }

        /// <summary>
        /// Captures a screen shot of the entire desktop, and saves it to a file
        /// </summary>
        public void CaptureScreenToFile(string filename, ImageFormat format)
        {
            // Same as CaptureWindowToFile, applied to the desktop window through CaptureScreen.
            Image img = CaptureScreen();
            img.Save(filename, format);
            img.Dispose();
        }

        #endregion



    }

    /// <summary>
    /// Change event that also carries old and new values. The SelectedIndex setter raises it so the
    /// handler can tell a switch from tab 0 to 1, or back.
    /// </summary>
    public sealed class PropertyChangedExtendedEventArgs : PropertyChangedEventArgs
    {
        public PropertyChangedExtendedEventArgs(string propertyName, object oldValue, object newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }


}
