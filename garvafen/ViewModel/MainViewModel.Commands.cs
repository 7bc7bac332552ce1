/*
 * Holds the main view model's command handlers and helpers for a WPF client that finds devices on
 * the local network, connects to them and manages its own windows. Work that touches windows or
 * device controls is sent to the application dispatcher. Network checks read the local adapters
 * and report whether the network is available to `mybeamopclient`. The wait methods poll the
 * device controls or per-IP marker files in the background and then write a completion log through
 * `WriteAllFinishOrErroLog`. Shutdown runs in a fixed order: stop IPC, save settings and window
 * placement, stop the timer, copy favourites into the bookmark, close the client's device and
 * source, unregister messaging and power notifications, then end the process.
 */
using garvafen.Model;
using garvafen.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;
using BeamOpWrapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace garvafen.ViewModel
{
    partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Runs the lookup on the UI thread because `Application.Current.Windows` belongs to it.
        /// `Invoke` blocks until the delegate has run, so `bRet` holds the answer when the method
        /// returns. Matching uses the window's `Name` with case-sensitive `Equals`, so "WarningWin"
        /// does not match "warningwin".
        /// </summary>
        public static bool IsWindowOpen(string name)
        {
            bool bRet = false;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {               
                var openWindow = (Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window.Name.Equals(name)));
                if (openWindow != null)
                {
                    bRet = true;
                }
                else
                {
                    bRet = false;
                }
            }));

            return bRet;
        }

        /// <summary>
        /// Shows a modal exit warning owned by the main window and blocks the caller until the
        /// dialog closes. A true dialog result gives true. Any other result gives false, so the
        /// cast at the end always finds a value once `Invoke` has returned.
        /// </summary>
        public bool ShowWarningExitDialog(string strMsg)
        {
            bool? res = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window mainwin = Application.Current.MainWindow;
                WarningExitWindow warnWin = new WarningExitWindow(strMsg, mainwin);
                var dialogRes = warnWin.ShowDialog();
                if (dialogRes == true)
                {
                    res = true;
                }
                else
                {
                    res = false;
                }
            }));
            return (bool)res;
        }

        public IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            byte[] ipAdressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();
            if (ipAdressBytes.Length != subnetMaskBytes.Length)
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");

            byte[] networkAddress = new byte[ipAdressBytes.Length];
            for (int i = 0; i < networkAddress.Length; i++)
            {
                networkAddress[i] = (byte)(ipAdressBytes[i] & (subnetMaskBytes[i]));
            }
            return new IPAddress(networkAddress);
        }

        public bool CheckTheSameSubnet(string ip)
        {
            NetworkInterface[] netWorkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface net in netWorkInterfaces)
            {               
                foreach (IPAddressInformation ipinfor in net.GetIPProperties().UnicastAddresses)
                {
                    // The adapter status is checked for each address, so every address of a down
                    // adapter is skipped.
                    if ((net.OperationalStatus != OperationalStatus.Up))
                    { continue; }
                    if (IPAddress.IsLoopback(ipinfor.Address) || ipinfor.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        continue;

                    IPAddress ipAddress = ipinfor.Address;
                    IPAddress subnetMask = GetSubnetMask(ipAddress);
                    // `==` on `IPAddress` compares references, so this test matches when
                    // `GetSubnetMask` returns the `IPAddress.None` object itself.
                    if (subnetMask == IPAddress.None)
                    {
                        continue;
                    }
                    // The target is parsed only after an adapter address has passed the filters.
                    // With no usable adapter, a malformed `ip` returns false instead of throwing
                    // `FormatException`.
                    IPAddress targetAddress = IPAddress.Parse(ip);
                    IPAddress targetNetAddress = GetNetworkAddress(targetAddress, subnetMask);
                    IPAddress selfNetAddress = GetNetworkAddress(ipAddress, subnetMask);
                    if (targetNetAddress.Equals(selfNetAddress))
                    {
                        return true;
                    }
                    else
                    {
                        continue;
                    }                   
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one `NetworkInterfaceItem` for each IPv4 address that is up, not loopback and has
        /// a mask. Within this method only the size of the list matters: it decides whether the
        /// client is told the network is on or off.
        /// </summary>
        public void onNetworkAddressChanged()
        {
            NetworkInterface[] netWorkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            List<NetworkInterfaceItem> itemList = new List<NetworkInterfaceItem>();
            
            foreach (NetworkInterface net in netWorkInterfaces)
            {               
                foreach (IPAddressInformation ipinfor in net.GetIPProperties().UnicastAddresses)
                {
                    if ((net.OperationalStatus != OperationalStatus.Up))
                        continue;
                    if (IPAddress.IsLoopback(ipinfor.Address) || ipinfor.Address.AddressFamily == AddressFamily.InterNetworkV6)
                        continue;

                    IPAddress ipAddress = ipinfor.Address;
                    int address = BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0);
                    IPAddress subnetMask = GetSubnetMask(ipAddress);
                    if (subnetMask == IPAddress.None)
                    {
                        continue;
                    }
                    int intSubnetMask = BitConverter.ToInt32(subnetMask.GetAddressBytes(), 0);
                    int intBroadcast = address | ~intSubnetMask;
                    
                    IPAddress broadcastAddress = new IPAddress(BitConverter.GetBytes(intBroadcast));
                    // Formats the hardware address as upper-case hex pairs joined by colons, such
                    // as "00:1A:2B:3C:4D:5E". An adapter with no physical address gives an empty
                    // string.
                    string mac = String.Join(":",
                            from z in net.GetPhysicalAddress().GetAddressBytes() select z.ToString("X2"));
                    
                    NetworkInterfaceItem item = new NetworkInterfaceItem();
                    item.MAC = mac;
                    item.NAME = net.Name;
                    item.IP = ipAddress.ToString();
                    item.NETMASK = subnetMask.ToString();
                    item.BROADCAST = broadcastAddress.ToString();
                    itemList.Add(item);
                    item = null;
                }
            }

            // One usable IPv4 address anywhere is enough to report the network as available. When
            // every adapter is down or has only loopback or IPv6 addresses, the client is told it
            // is unavailable.
            if (itemList.Count() > 0)
            {
                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $" ManagedSetNetworkAvailable on");
                mybeamopclient.ManagedSetNetworkAvailable(true);
            }
            else
            {
                mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_INFO, $" ManagedSetNetworkAvailable off");
                mybeamopclient.ManagedSetNetworkAvailable(false);
            }
        }

        /// <summary>
        /// Runs on the UI thread. It first asks for foreground focus, then restores the window, so
        /// a minimized window is brought back as well as activated.
        /// </summary>
        public void BringWindowToFront(IntPtr hwnd)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                User32.SetForegroundWindow(hwnd);
                User32.ShowWindowAsync(new HandleRef(null, hwnd), 9);// SW_RESTORE
            }));
        }

        public void waitDevicesMuteStateChanged(List<string> strIPList)
        {
            // Iterates over a copy of `ThreadList`, so changes to the list during the loop do not
            // break enumeration. Each thread is started with a one-second gap, which blocks the
            // caller for about one second per thread. `Thread.Start` throws `ThreadStateException`
            // on a thread that has already been started, so the list must hold threads that have
            // not run yet.
            foreach (System.Threading.Thread thd in ThreadList.ToList<System.Threading.Thread>())
            {
                thd.Start();
                Thread.Sleep(1000);
            }

            // Returns to the caller at once while a background task polls for one "<IP>.finish"
            // file per address in the logs folder under local application data. It checks up to 10
            // times, 500 ms apart, so about 5 seconds at most. It stops early when every file
            // exists. After a further second it writes the finish log with true whether or not all
            // files appeared.
            Task.Factory.StartNew(async () =>
            {
                int iCounter = 10;
                string strFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" +
                                               "BeamOp" + @"\" + "logs" + @"\";

                while (iCounter > 0)
                {
                    int iFindCounter = 0;
                    foreach (string IP in strIPList.ToArray())
                    {
                        string strCFilePath = strFilePath + IP + ".finish";
                        if (File.Exists(strCFilePath))
                        {
                            iFindCounter++;
                        }
                    }
                    Console.WriteLine($"{iFindCounter} {strIPList.ToList<string>().Count()}");
                    // With an empty list, 0 equals 0 on the first pass and the loop ends at once.
                    // A duplicated IP is counted once per entry, so its file counts twice,
                    // matching its two places in the list.
                    if (iFindCounter == strIPList.ToList<string>().Count())
                        break;
                    iCounter--;
                    await Task.Delay(500);
                }
                await Task.Delay(1000);
                WriteAllFinishOrErroLog(true);
            });
        }

        /// <summary>
        /// Polls both device collections in the background until every control reports
        /// `desiredState`. For example, with two discovered and one connected control, three
        /// matches end the wait. The loop has no retry limit: it ends only when all states match.
        /// Empty collections match on the first pass. The finish log is then written with true
        /// after a one-second pause.
        /// </summary>
        public void waitAllDevicesStateChanged(byte desiredState)
        {
            Task.Factory.StartNew(async () =>
            {
                await Task.Run(() =>
                {
                    bool found = false;
                    while (true)
                    {
                        int iCounter = 0;
                        foreach (var control in DiscoveryUserControl)
                        {
                            byte curState = control.ViewModel.State;
                            if (desiredState == curState)
                            {
                                iCounter += 1;
                            }
                        }
                        foreach (var control in ConnectedDeviceUserControl)
                        {
                            byte curState = control.ViewModel.State;
                            if (desiredState == curState)
                            {
                                iCounter += 1;
                            }
                        }
                        // A control is counted once per collection it appears in, so the sum of
                        // matches is compared with the sum of both counts.
                        if ((ConnectedDeviceUserControl.Count + DiscoveryUserControl.Count) == iCounter)
                        {
                            found = true;
                            break;
                        }
                        else
                        {
                            Task.Delay(100);
                        }
                    }
                    return found;
                });
                await Task.Delay(1000);
                WriteAllFinishOrErroLog(true);
            });
        }

        /// <summary>
        /// Polls in the background for a control in either collection whose IP, device name and
        /// state all match. The `break` inside each `foreach` leaves only that collection's loop.
        /// The outer `while` exits only through `found`, so `bHasChanged` is always true when the
        /// logs are written. After a one-second pause it writes a command-line log with -1 and
        /// `NOERROR`, then the overall finish log.
        /// </summary>
        public void waitStateChanged(string ip, string devicename, byte desiredState)
        {
            Task.Factory.StartNew(async () =>
            {
                bool bHasChanged = await Task.Run(() =>
                {
                    bool found = false;
                    while(true)
                    {
                        foreach (var control in DiscoveryUserControl)
                        {
                            string curip = control.ViewModel.IpAddrv4;
                            string curdevicename = control.ViewModel.DeviceName;
                            byte curState = control.ViewModel.State;
                            if (curip == ip && curdevicename == devicename && curState == desiredState)
                            {
                                found = true;
                                break;
                            }
                        }
                        foreach (var control in ConnectedDeviceUserControl)
                        {
                            string curip = control.ViewModel.IpAddrv4;
                            string curdevicename = control.ViewModel.DeviceName;
                            byte curState = control.ViewModel.State;
                            if (curip == ip && curdevicename == devicename && curState == desiredState)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            break;
                        else
                        {
                            Task.Delay(100);
                        }
                    }
                    return found;
                });
                await Task.Delay(1000);
                WriteCmdLineErrLog(ip, devicename, -1, Convert.ToInt32(ParameterErrorCode.NOERROR), true);
                WriteAllFinishOrErroLog(bHasChanged);
            });
        }

        /// <summary>
        /// Queued with `BeginInvoke`, so the method returns before the control exists. The new item
        /// is fixed as "Standby", not a favourite and manually created. The control therefore
        /// starts with `IsDeviceVisible` false and is collapsed below.
        /// </summary>
        public void OnDeviceAdd(string ipaddr, string name, string macaddr, string uid)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                DeviceItem deviceItem = new DeviceItem()
                {
                    DeviceIPv4 = ipaddr,
                    DeviceName = name,
                    DevicePort = DiscoveryServiceModel.defaultPort,
                    Macaddress = macaddr,
                    Status = "Standby",
                    IsFavorite = false,
                    IsManualCreated = true,
                };
               
                ClientControl newdevice = new ClientControl();
                newdevice.SetValue(ClientControl.IpAddrv4Property, deviceItem.DeviceIPv4);
                newdevice.SetValue(ClientControl.PortProperty, deviceItem.DevicePort);
                newdevice.SetValue(ClientControl.MacAddrProperty, deviceItem.Macaddress);
                newdevice.SetValue(ClientControl.ClientStatusProperty, deviceItem.Status);
                newdevice.SetValue(ClientControl.IsFavoriteProperty, deviceItem.IsFavorite);
                newdevice.SetValue(ClientControl.DeviceNameProperty, deviceItem.DeviceName);
                newdevice.SetValue(ClientControl.DeviceNameIgnoreCaseProperty, deviceItem.DeviceName.ToLower());
                newdevice.SetValue(ClientControl.IsDeviceVisibleProperty, !deviceItem.IsManualCreated);
                newdevice.SetValue(ClientControl.ManualCreatedProperty, deviceItem.IsManualCreated);
                newdevice.SetValue(ClientControl.IsMuteProperty, false);
                newdevice.SetValue(ClientControl.ClientControlUIDProperty, uid);
                newdevice.SetValue(ClientControl.ModelNameProperty, deviceItem.ModelName);
                newdevice.SetValue(ClientControl.ProtoVerProperty, deviceItem.ProtoVer);
                newdevice.SetValue(ClientControl.MainUIVisibleProperty, IsMainUIVisible);
                
                newdevice.Devicename.Text = deviceItem.DeviceName;
                // The resource key is the status upper-cased with the invariant culture, so
                // "Standby" looks up "STANDBY".
                newdevice.Status.Text = TryParseResource(deviceItem.Status.ToUpper(CultureInfo.InvariantCulture), "OnDeviceAdd");

                newdevice.Devicename.Foreground = new SolidColorBrush(Color.FromArgb(255, 185, 184, 184));

                // The item is created with `IsFavorite` false. When only favourites are shown, the
                // control is not added to `DiscoveryUserControl`.
                if (IsShowFavotireOnly)
                {
                    if(deviceItem.IsFavorite)
                        DiscoveryUserControl.Add(newdevice);
                }
                else
                    DiscoveryUserControl.Add(newdevice);

                // The index is read after the add, so it is taken from the view with this control
                // already inserted.
                int iIndexDevice = IndexOf(DeviceControlView, newdevice);
                newdevice.SetValue(ClientControl.IndexOfDevProperty, iIndexDevice);

                newdevice.Devicename.Text = deviceItem.DeviceName;

                if(deviceItem.IsManualCreated)
                {
                    newdevice.Visibility = Visibility.Collapsed;
                }

                if (deviceItem.Status == "Offline" && deviceItem.IsFavorite)
                {
                    newdevice.ClientStatus = deviceItem.Status;
                    newdevice.Status.Text = TryParseResource(newdevice.ClientStatus.ToUpper(CultureInfo.InvariantCulture), "OnDeviceAdd");
                    newdevice.Devicename.Foreground = new SolidColorBrush(OfflineNameColor);
                }

                // The connect trigger is sent last and keyed by IP, after the control has been
                // built and added.
                SendNotificationMessage(deviceItem.DeviceIPv4, "TriggerConnect", NotificationMessage.eMsgType.eString);
            }), null);
        }

        /// <summary>
        /// Runs synchronously on the UI thread. If the IP is already mapped to a UID, a connected
        /// control with that UID gets an "already connected" warning. A discovered control with
        /// that UID is connected to directly. Otherwise the client is asked to add a manual device,
        /// and the IP is kept in `_manualConnectIP`. Each `return` leaves only the dispatched
        /// delegate.
        /// </summary>
        public void CreateManualDevice(string ipaddr, string name, string macaddr)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                // Snapshots the collections into arrays, so the UID search runs over a fixed set
                // of controls.
                var ConnectedArray = ConnectedDeviceUserControl.ToArray<ClientControl>();
                if (MyBeamOpClient.IPandUIDMap != null)
                {
                    if (MyBeamOpClient.IPandUIDMap.ContainsKey(ipaddr))
                    {
                        string uid = MyBeamOpClient.IPandUIDMap[ipaddr];
                        var control = ConnectedArray.Where((i) => i.ClientControlUID == uid).FirstOrDefault();
                        if (control != null)
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CreateManualDevice"));
                            return;
                        }

                        var DiscoveryArray = DiscoveryUserControl.ToArray<ClientControl>();
                        control = DiscoveryArray.Where((i) => i.ClientControlUID == uid).FirstOrDefault();
                        if (control != null)
                        {
                            // The user name sent with the connection is the display name from
                            // settings. When that setting is empty, the Windows session user name
                            // is used instead.
                            string username = Properties.Settings.Default.displayedname;
                            if (string.IsNullOrEmpty(username))
                            {
                                username = GetAccountFullName.GetUserNameFromWTS();
                            }
                            mybeamopclient.ManagedLogOp(3);
                            var connectResult = mybeamopclient.ManagedConnect(control.IpAddrv4, DiscoveryServiceModel.defaultPort, username, control.ClientControlUID);
                            // A result of -1 is reported as an existing connection. Any other
                            // result marks the control as connecting through a notification keyed
                            // by its UID.
                            if (connectResult == -1)
                            {
                                ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "CreateManualDevice"));
                                return;
                            }
                            SendNotificationMessage(control.ClientControlUID, "UpdateManualDeviceConnecting", NotificationMessage.eMsgType.eString);
                            return;
                        }
                    }
                }
                mybeamopclient.ManagedAddManualDevice(ipaddr);
                _manualConnectIP = ipaddr;
            }));
        }

        /// <summary>
        /// Shows at most one warning at a time: if a warning window of either name is open, it
        /// returns false without showing anything. Otherwise it makes the main UI visible, turns on
        /// the background blur, moves the main window into view and to the front, and shows a modal
        /// `WarningMsg`. It turns the blur off after the dialog closes and returns the dialog
        /// result.
        /// </summary>
        public bool ShowWarningWindow(WarningMsgWinType type, string strMsg)
        {
            if (IsWindowOpen("WarningWin") || IsWindowOpen("WarningWinWithCancel"))
            {
                return false;
            }

            if (!IsMainUIVisible)
                IsMainUIVisible = true;

            Process currentProc = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProc.ProcessName);

            foreach (Process nextProc in processes)
            {
                IntPtr mainwindowhwnd = nextProc.MainWindowHandle;
                break;
            }

            if (!BkgBlurEffectValue)
                BkgBlurEffectValue = true;

            bool? result = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                MoveToView();
                BringMainWindowBacktoFront();
                Window mainwin = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Views.MainWindow);
                WarningMsg warnWin = new WarningMsg(type, strMsg, mainwin);
                result = warnWin.ShowDialog();
            }));

            // The blur is cleared only after `Invoke` returns, so it stays on for as long as the
            // modal dialog is open.
            if (BkgBlurEffectValue)
                BkgBlurEffectValue = false;

            return (bool)result;
        }

        /// <summary>
        /// Unlike `ShowWarningWindow`, this shows the dialog even when another warning is open. It
        /// does not touch the blur or window position, and it maps a null dialog result to false.
        /// </summary>
        public bool ShowWarningDialog(WarningMsgWinType type, string strMsg)
        {
            bool? res = null;
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window mainwin = Application.Current.MainWindow;
                WarningMsg warnWin = new WarningMsg(type, strMsg, mainwin);
                var dialogRes = warnWin.ShowDialog();
                if (dialogRes == true)
                {
                    res = true;
                }
                else
                {
                    res = false;
                }
            }));
            return (bool)res;
        }


        /// <summary>
        /// Takes the first open window of type `Views.MainWindow`. One must be open, or setting
        /// `WindowState` throws on null.
        /// </summary>
        public void MinimizaMainWindow()
        {
            Process currentProc = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProc.ProcessName);

            foreach (Process nextProc in processes)
            {
                IntPtr mainwindowhwnd = nextProc.MainWindowHandle;
                break;
            }
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window mainwin = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Views.MainWindow);
                mainwin.WindowState = WindowState.Minimized;
            }));
        }

        /// <summary>
        /// Sets the first `Views.MainWindow` back to normal size on the UI thread. A main window
        /// must be open for this to work.
        /// </summary>
        public void RestoreMainWindow()
        {
            Process currentProc = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(currentProc.ProcessName);

            foreach (Process nextProc in processes)
            {
                IntPtr mainwindowhwnd = nextProc.MainWindowHandle;
                break;
            }
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                Window mainwin = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Views.MainWindow);
                mainwin.WindowState = WindowState.Normal;
            }));
        }

        /// <summary>
        /// Ignored while the background blur is on, which `ShowWarningWindow` sets for the length
        /// of its dialog. Discovery is switched off and back on one second later, with `Refreshing`
        /// true for that whole time. The `await` keeps the caller's thread free during the pause.
        /// </summary>
        public async Task RefrechDiscovery_Execute()
        {
            if (BkgBlurEffectValue)
                return;
            Refreshing = true;

            DiscoveryServiceModel.EnableDiscovery = false;
            await Task.Delay(1000);
            DiscoveryServiceModel.EnableDiscovery = true;

            Refreshing = false;
        }

        public bool RefrechDiscovery_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// The clear button is hidden even when the filter is already empty. Only a non-empty
        /// filter is reset, which avoids assigning the same empty value again.
        /// </summary>
        public void ClearSearchText_Execute()
        {
            ClearSearchTextVisible = false;
            if (String.IsNullOrEmpty(TextFilter))
                return;
            TextFilter = String.Empty;
        }

        public bool ClearSearchText_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Empty text is ignored. Otherwise the search text goes to `CheckSearchBoxthenConnect`
        /// with false, the same call the Enter-key command makes.
        /// </summary>
        public void AddIpList_Execute()
        {
            if (String.IsNullOrEmpty(TextFilter))
                return;

            CheckSearchBoxthenConnect(TextFilter, false);
        }

        public bool AddIpList_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Ignored while the blur is on, so the settings window cannot open on top of a warning
        /// shown by `ShowWarningWindow`.
        /// </summary>
        public void Settings_Execute()
        {
            if (BkgBlurEffectValue)
                return;

            ShowSettingWindow();
        }

        public bool Settings_CanExecute()
        {
            return true;
        }

        public void FilterTextChangedCommand_Execute()
        {
            OnRequestFilterTextChanged();
        }

        public bool FilterTextChangedCommand_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// The watermark is restored only when no text has been typed. Search focus is dropped in
        /// both cases.
        /// </summary>
        public void MainUIMouseDown_Execute()
        {
            if (String.IsNullOrEmpty(TextFilter))
            {
                TextWaterMark = TryParseResource("SEARCH_WATERMARK", "MainUIMouseDown_Execute");
            }
            IsSearchFocused = false;
        }

        public bool MainUIMouseDown_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Enter in the search box does the same thing as the add command: empty text is ignored,
        /// and anything else is passed to `CheckSearchBoxthenConnect` with false.
        /// </summary>
        public void FilterTextEnterPressedCmd_Execute()
        {
            if (String.IsNullOrEmpty(TextFilter))
                return;

            CheckSearchBoxthenConnect(TextFilter, false);
            
        }

        public bool FilterTextEnterPressedCmd_CanExecute()
        {
            return true;
        }
        /// <summary>
        /// The scroll is queued on the dispatcher. Nothing happens when the application's main
        /// window is not a `Views.MainWindow`.
        /// </summary>
        public void ScrollToTop_Execute()
        {
            var mainWindow = Application.Current.MainWindow as Views.MainWindow;
            if (mainWindow != null)
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    mainWindow.scrollMainUI.ScrollToTop();
                }), null);
            }
        }
        public bool ScrollToTop_CanExecute()
        {
            return true;
        }

       
        public void WindowLoaded_Execute()
        {
            var window = Application.Current.MainWindow as Views.MainWindow;
            if (window != null)
            {
                window.SizeToContent = SizeToContent.WidthAndHeight;

                // The main window's WM_SIZE goes to ProcessMessage as the sponge window's messages do.
                HwndSource.FromHwnd(new WindowInteropHelper(window).Handle).AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    // The hook returns `IntPtr.Zero` and never sets `handled`, so WPF still
                    // processes `WM_SIZE` itself after `ProcessMessage` has seen it.
                    if (msg == Kernel32.WM_SIZE)
                    {
                        ProcessMessage(System.Windows.Forms.Message.Create(hwnd, msg, wParam, lParam));
                    }
                    return IntPtr.Zero;
                });
            }
        }

        /// <summary>
        /// Besides reporting that the command can run, this compares the current display scale with
        /// the one saved at the last close. If they differ, the saved position file is deleted, so
        /// a placement from another scale is not reused. If they are equal, the saved placement is
        /// applied. The comparison uses exact float equality. It always returns true.
        /// </summary>
        public bool WindowLoaded_CanExecute()
        {
            IntPtr hWnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            float monitordpi = User32.GetDisplayScaleFactor(hWnd);

            if (Properties.Settings.Default.monitordpi != monitordpi)
            {
                // The folder name is the application's friendly name with spaces removed and the
                // extension dropped. For example, "My App.exe" gives "MyApp" under the user's
                // Documents folder.
                string appfriendname = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName.Replace(" ", string.Empty));

                string mainuipositionpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                + @"\" + appfriendname + @"\" + "windows.pos";

                if (File.Exists(mainuipositionpath))
                {
                    File.Delete(mainuipositionpath);
                }
            }
            else
            {
                User32.ApplyPlacement(hWnd);
            }

            return true;
        }

        /// <summary>
        /// With close-to-tray on, the close is cancelled, the UI is marked hidden and a
        /// "MainWindowHide" notification is sent. Otherwise the full shutdown in
        /// `WindowClosing_Execute` runs.
        /// </summary>
        public void OnClosingCommand(CancelEventArgs e)
        {
            if (Properties.Settings.Default.closetotray)
            {
                e.Cancel = true;
                IsMainUIVisible = false;
                SendNotificationMessage(true, "MainWindowHide", NotificationMessage.eMsgType.eBoolean);
            }
            else
            {
                WindowClosing_Execute();
            }
        }

        /// <summary>
        /// The steps run in order. The command-line IP is cleared before `Save`, so it is not
        /// stored. The display scale is saved for the check in `WindowLoaded_CanExecute`. Placement
        /// is saved while the window handle is still valid. `_isClosing` is set and the timer
        /// stopped before the client is torn down. The process always ends with exit code 0.
        /// </summary>
        public void WindowClosing_Execute()
        {
            if (IsIPCServerOn)
            {
                IPCServer.StopServer();
            }

            Properties.Settings.Default.cmdlineip = string.Empty;
            IntPtr hWnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            Properties.Settings.Default.monitordpi = User32.GetDisplayScaleFactor(hWnd);
            Properties.Settings.Default.Save();

            User32.SavePlacement(hWnd);

            _isClosing = true;
            _timer.Stop();

            if (mybeamopclient != null) //in a start -> net lost->close app 
            {
                // Unsubscribes first, so property changes raised while the client closes do not
                // reach this view model.
                mybeamopclient.PropertyChanged -= OnBeamOpModelPropertyChanged;

                // Collects favourites from both collections, then matches each bookmark entry by
                // MAC address and copies in the control's current name and IP. When two controls
                // share a MAC, the first one found wins. Entries with no matching favourite are
                // left unchanged.
                var controls = ConnectedDeviceUserControl.ToList().FindAll(device => device.IsFavorite)
                    .Concat(DiscoveryUserControl.ToList().FindAll(device => device.IsFavorite)).ToList();
                
                var bookmark = mybeamopclient.Bookmark;
                foreach (var deviceInfo in bookmark.BookmarkList)
                {
                    // update fav's name and ip
                    var control = controls.Find(device => device.MacAddr == deviceInfo.MAC);
                    if (control != null)
                    {
                        if (deviceInfo.NAME != control.DeviceName)
                        {
                            deviceInfo.NAME = control.DeviceName;
                        }
                        if (deviceInfo.IP != control.IpAddrv4)
                        {
                            deviceInfo.IP = control.IpAddrv4;
                        }
                    }
                }
                MyBeamOpClient.Instance.Bookmark = bookmark;

                mybeamopclient.ManagedCloseVCDevice();

                // A non-zero result from closing the source is only logged. Shutdown continues
                // either way.
                int retSouce = mybeamopclient.ManagedCloseSource();
                if (retSouce != 0)
                {
                    mybeamopclient.ManagedLog((int)LOG_LEVEL.LOG_ERROR, $"Close Source Failed {retSouce}");
                }
            }
           
            Messenger.Default.Unregister(this);
            User32.UnregisterPowerSettingNotification(_hMonitorOn);

            Environment.Exit(0);
        }


        public bool WindowClosing_CanExecute()
        {
            return true;
        }

        public bool ValidateIPv4(string ipString)
        {
            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            return splitValues.All(r => byte.TryParse(r, out byte tempForParsing));
        }

        public string RandomString(int size, bool lowerCase)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            for (int i = 0; i < size; i++)
            {
                // `NextDouble` is below 1, so `floor(26 * x + 65)` falls in 65 to 90, the letters
                // 'A' to 'Z'. Output is upper case unless `lowerCase` is set. A `size` of zero
                // gives an empty string.
                char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            if (lowerCase)
                return builder.ToString().ToLower();
            return builder.ToString();
        }

        /// <summary>
        /// Reuses an open settings window by activating it. Otherwise it creates one owned by the
        /// main window and passes in whether the virtual speaker is available. Either way it shows
        /// the window modally. Any exception from creating or showing it is written to the console
        /// and goes no further.
        /// </summary>
        public void ShowSettingWindow()
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    Window mainwin = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Views.MainWindow);
                    Window settingswin = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is Views.SettingWindow);
                    if (settingswin == null)
                    {
                        settingswin = new SettingWindow(mainwin);
                        (settingswin as SettingWindow).TriggerVCOption(IsVirtualSpeakerAvailable);
                    }
                    else
                    {
                        settingswin.Activate();
                    }
                    settingswin.ShowDialog();
                }
                catch (System.Exception e)
                {
                    Console.WriteLine("{0}", e.Message);
                }
            }));
        }

        /// <summary>
        /// Marks the UI visible before restoring the window state, so both the visibility flag and
        /// the window size are back to normal.
        /// </summary>
        public void NotifyIconOpen_Execute()
        {
            IsMainUIVisible = true;
            RestoreMainWindow();
        }

        public bool NotifyIconOpen_CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Closes only the client's device before ending the process. The settings save, placement,
        /// bookmark and source steps of `WindowClosing_Execute` do not run on this path.
        /// </summary>
        public void NotifyIconExit_Execute()
        {
            mybeamopclient.ManagedCloseVCDevice();
            Environment.Exit(0);
        }

        public bool NotifyIconExit_CanExecute()
        {
            return true;
        }
    }
}
