/*
 * Handles the view model's own property changes by switching on the property name, and resolves
 * typed search text into a device connection. Each property case drives one kind of UI side
 * effect: window-hide and visibility messages, a one-shot update check, settings-button images,
 * limits on the filter text, the busy timer and GDI logging around the blur flag, and
 * resource-driven texts. FindHostNameAndConnect turns a filter into an IPv4 address, using
 * getIPfromHost for DNS lookups, and then connects to a discovered device, creates a manual one,
 * or shows a warning. BkgBlurEffectValue is state shared by both paths: setting it true or false
 * is what starts or stops the busy timer and broadcasts BlurStatus through the handler.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NotificationMessage = garvafen.Model.NotificationMessage;
using garvafen.Model;
using System.Threading;
using System.Windows;
using System.Reflection;
using System.Linq;
using garvafen.Views;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using garvafen.Helper;
using System.Net;
using System.Management;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Collections;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using garvafen.BeamLog;
using System.Security.Cryptography.X509Certificates;
namespace garvafen.ViewModel
{
    partial class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Flag values for GetGuiResources: 0 requests the count of GDI objects held by the
        /// process, and 1 requests the count of USER objects.
        /// </summary>
        const uint GR_GDIOBJECTS = 0;
        const uint GR_USEROBJECTS = 1;
        /// <summary>
        /// Win32 call that returns how many GUI handles of the requested kind the given process
        /// currently owns.
        /// </summary>
        [DllImport("user32")]
        static extern uint GetGuiResources(
            IntPtr hProcess,
            uint uiFlags
        );

        /// <summary>
        /// Reads the changed property's current value from sender through reflection and then
        /// switches on its name, so sender must expose a readable public property with exactly that
        /// name.
        /// </summary>
        private void OnMainViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // GetProperty returns null for a name with no matching public property, and the
            // GetValue call then throws, so every raised name must match a real property.
            object value = sender.GetType().GetProperty(e.PropertyName).GetValue(sender);
            switch (e.PropertyName)
            {
                // Normal and Minimized both send MainWindowHide with true, while Maximized falls
                // through without sending anything.
                case "WindowState":
                    switch (((WindowState)value))
                    {
                        case WindowState.Normal:
                            SendNotificationMessage(true, "MainWindowHide", NotificationMessage.eMsgType.eBoolean);
                            break;
                        case WindowState.Minimized:
                            SendNotificationMessage(true, "MainWindowHide", NotificationMessage.eMsgType.eBoolean);
                            break;
                    }
                    break;
                case "IsMainUIVisible":
                    if (((bool)value))
                    {
                        // The timer is created only the first time the UI becomes visible and the
                        // field is never cleared, so the update check is scheduled at most once
                        // for the lifetime of this view model.
                        if (_OTAChkTimer == null)
                        {
                            _OTAChkTimer = new System.Windows.Threading.DispatcherTimer();
                            _OTAChkTimer.Interval = TimeSpan.FromMilliseconds(10000);
                            // Fires once, 10 seconds after creation: it runs CheckOTA and then
                            // stops itself.
                            _OTAChkTimer.Tick += (s, a) => { CheckOTA(); _OTAChkTimer.Stop(); };
                            _OTAChkTimer.Start();
                        }
                    }
                    // Sent for both true and false, so listeners always track the current
                    // visibility.
                    SendNotificationMessage((bool)value, "UpdateMainUIVisible", NotificationMessage.eMsgType.eBoolean);
                    break;
                case "IsUpdateAvailAble":
                    if (((bool)value))
                    {
                        // With an update available the button shows the update variants of its
                        // images, and the settings window state is refreshed; when the flag turns
                        // false, only the normal images are restored.
                        SettingButtonActiveImageSource = SettingButtonUpdateActiveSource;
                        SettingButtonClickImageSource = SettingButtonUpdateClickSource;

                        ChangeStateSettingWindow();
                    }
                    else
                    {
                        SettingButtonActiveImageSource = SettingButtonActiveSource;
                        SettingButtonClickImageSource = SettingButtonClickSource;
                    }
                    break;
                case "SelectedUserControl":
                    break;
                case "TextFilter":
                    // This case relies on the args carrying OldValue and NewValue, which the plain
                    // PropertyChangedEventArgs does not have.
                    PropertyChangedExtendedEventArgs exargs = e as PropertyChangedExtendedEventArgs;
                    // A cleared filter removes the manual device keyed by the previous text, or by
                    // an empty string when there was no previous text, then hides the clear button
                    // and resets the device-name colours.
                    if (string.IsNullOrEmpty(TextFilter))
                    {
                        string oldtext = exargs.OldValue as string;
                        if (!string.IsNullOrEmpty(oldtext))
                        {
                            RemoveManualDevice(oldtext);
                        }
                        else RemoveManualDevice(string.Empty);
                        ClearSearchTextVisible = false;

                        ResetDeviceNameForegroundColor();
                    }
                    else {
                        if (exargs.NewValue != null) {
                            string newtext = exargs.NewValue as string;
                            // Measures the new text at font size 12. If it is wider than 271.8,
                            // the previous text is restored. For example, a keystroke that makes
                            // the text 275 wide is undone. Assigning TextFilter raises this case
                            // again with the restored value, and the break skips the shrink check
                            // below.
                            double textlength = MeasureString(newtext, 12).Width;
                            if (textlength > 271.8)
                            {
                                if (exargs.OldValue != null) TextFilter = exargs.OldValue as string;
                                else TextFilter = null;
                                break;
                            }
                        }

                        // Only a shrinking edit removes a device. For example, "abcd" becoming
                        // "abc" removes the manual device keyed by "abcd", while growing or
                        // same-length edits remove nothing.
                        if (exargs.OldValue != null && exargs.NewValue != null)
                        {
                            string oldtext = exargs.OldValue as string;
                            string newtext = exargs.NewValue as string;
                            if (oldtext.Length > newtext.Length)
                            {
                                RemoveManualDevice(oldtext);
                            }
                        }
                    }
                    break;
                case "BkgBlurEffectValue":
                    bool bEnable;
                    // In command-line mode with the UI hidden, blur changes are ignored
                    // completely: no timer change and no BlurStatus message.
                    if (IsCommandlineMode && !IsMainUIVisible) {
                        break;
                    }
                    bEnable = (bool)value;
                    if (bEnable)
                    {
                        // Blur on means busy, so the timeout timer runs while it stays on.
                        _BusyTimeoutTimer.Start();
                    }
                    else
                    {
                        _BusyTimeoutTimer.Stop();
                        // Runs on a worker thread. It logs the process GDI object count, at Level
                        // -1 when the count is above 7000 and at Level 1 otherwise, then calls
                        // CleanMemory and logs the count again so the two figures can be compared.
                        Task.Factory.StartNew(()=> {
                            uint gdiobj = GetGuiResources(System.Diagnostics.Process.GetCurrentProcess().Handle, GR_GDIOBJECTS);
                            if (gdiobj > 7000) {
                                App.Logger.Invoke(null, new SharedLogger.NotificationEventArgs() {Notification =
                                      "GDI Object " + gdiobj + ".",
                                    Level = -1 });
                            }
                            else {
                                App.Logger.Invoke(null, new SharedLogger.NotificationEventArgs()
                                {Notification = "GDI Object was about " + gdiobj +
                                "." , Level=1 });
                            }
                            CleanMemory();
                            gdiobj = GetGuiResources(System.Diagnostics.Process.GetCurrentProcess().Handle, GR_GDIOBJECTS);
                            App.Logger.Invoke(null, new SharedLogger.NotificationEventArgs()
                            {Notification = "After GDI Object is about " + gdiobj + "." });
                        });
                    }
                    // Sent after the timer has been handled, carrying the new blur state.
                    SendNotificationMessage(bEnable, "BlurStatus", NotificationMessage.eMsgType.eBoolean);
                    break;
                case "NoFoundDevice":
                    // NoFoundDevice true shows the "cannot find any devices" text, and false
                    // replaces it with the EMPTY_STRING resource.
                    if ((bool)value)
                    {
                        TextNoSuchDevice = TryParseResource("CANNOT_FIND_ANY_DEVICES", "OnMainViewModelPropertyChanged");
                    }
                    else
                    {
                        TextNoSuchDevice = TryParseResource("EMPTY_STRING", "OnMainViewModelPropertyChanged");
                    }
                    break;
                case "IsSearchFocused":
                    // Losing focus restores the search watermark text, and gaining focus leaves
                    // the current text unchanged.
                    if (!((bool)value))
                    {
                        TextWaterMark = TryParseResource("SEARCH_WATERMARK", "OnMainViewModelPropertyChanged");
                    }
                    else {
                    }
                    break;
            }
        }

        /// <summary>
        /// Resolves host to its first IPv4 address as text, waiting at most one second. A timeout,
        /// a result with no IPv4 address, or an exception all yield "No IP". That value fails the
        /// IPv4 pattern in FindHostNameAndConnect, so the filter is then handled as a device name.
        /// </summary>
        private string getIPfromHost(string host)
        {

            try
            {
                var GetAddrTask = Task<string>.Factory.StartNew(() =>
                {
                    IPAddress tempip = Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                    if (tempip != null)
                    {
                        return tempip.ToString();
                    }
                    else
                    return "No IP";
                });

                // Wait returns false after 1000 ms, and the lookup keeps running in the
                // background. A lookup exception surfaces from Wait as an AggregateException and
                // is caught below.
                var result = GetAddrTask.Wait(1000);
                return result ? GetAddrTask.Result : "No IP";
            }
            catch (Exception ex)
            {
                return "No IP";
            }
        }

        /// <summary>
        /// Snapshots both device lists and then runs all the work synchronously on the UI
        /// dispatcher at Background priority. Invoke blocks the caller until that work finishes.
        /// </summary>
        private void FindHostNameAndConnect(string filter, bool fromAQJ = false)
        {
            CommandlineListener.OutputMessage("FindHostNameAndConnect");
            // The arrays fix the device sets as they were before the dispatcher call, so every
            // lookup below sees the same snapshot.
            ClientControl[] connectedList_array = ConnectedDeviceUserControl.ToArray();
            ClientControl[] DiscoveryList_array = DiscoveryUserControl.ToArray();
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {

                CommandlineListener.OutputMessage("System.Windows.Application.Current.Dispatcher.Invoke");
                if (!BkgBlurEffectValue)
                {
                    // Turning the blur on starts the busy timer and sends BlurStatus through the
                    // property handler.
                    BkgBlurEffectValue = true;
                }

                bool ipcheck = Regex.IsMatch(filter, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
                bool hostcheck = Regex.IsMatch(filter, @"^(([a-zA-Z]|[a-zA-Z][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z]|[A-Za-z][A-Za-z0-9\-]*[A-Za-z0-9])$");
                string ipaddress = string.Empty;
                if (!ipcheck)
                {
                    // For non-IP input, a discovered device whose name matches ignoring case
                    // supplies the address. Otherwise, a host-like string is looked up in DNS in
                    // lower case. If neither applies, ipaddress stays empty.
                    ClientControl temp = DiscoveryList_array.FirstOrDefault(x => string.Equals(x.DeviceName, filter, StringComparison.OrdinalIgnoreCase));
                    if (temp == null & hostcheck)
                    {
                        ipaddress = getIPfromHost(filter.ToLower());
                    }
                    else if (temp != null)
                    {
                        ipaddress = temp.IpAddrv4;
                    }
                }
                else
                {
                    IPAddress temp;
                    // TryParse plus ToString puts an accepted dotted quad into its standard text
                    // form.
                    if (IPAddress.TryParse(filter, out temp))
                    {
                        ipaddress = temp.ToString();
                    }
                }

                // Checks the result again, so an empty string or "No IP" sends control to the
                // name-matching branch below.
                bool isIPValid = Regex.IsMatch(ipaddress, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
                if (ipaddress.Length > 0  & isIPValid)
                {
                    CommandlineListener.OutputMessage("isIPValid");

                    if (MyBeamOpClient.RepeatedDevice != null)
                    {
                        string repeated_uid;
                        // RepeatedDevice maps an IP address to a device UID. If that UID belongs
                        // to a connected device, the user is warned, the entry is removed by IP
                        // through ManagedRemoveDevice, and nothing else is done.
                        if (MyBeamOpClient.RepeatedDevice.TryGetValue(ipaddress, out repeated_uid))
                        {
                            var repeatedipDevice = System.Linq.Enumerable.Where(connectedList_array, i => i.ClientControlUID == repeated_uid).FirstOrDefault();
                            if (repeatedipDevice != null)
                            {
                                ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "FindHostNameAndConnect"));
                                mybeamopclient.ManagedRemoveDevice(ipaddress, ipaddress, "", ipaddress);
                                return;
                            }
                        }
                    }

                    NoFoundDevice = false;
                    string mac = string.Empty;
                    // Falls back to the IP text when no MAC is known, so CreateManualDevice always
                    // receives a non-empty third argument.
                    mac = IPMacMapper.FindMacFromIPAddress(ipaddress);
                    if (string.IsNullOrEmpty(mac))
                    {
                        mac = ipaddress;
                    }
                    ClientControl connecteddevice = connectedList_array.
                        FirstOrDefault(x => x.IpAddrv4 == ipaddress);
                    // A device with this IP counts as connected unless its status is Standby or
                    // Offline. Devices in those two states can be connected again.
                    if (connecteddevice
                        != null && (connecteddevice.ClientStatus != "Standby" && connecteddevice.ClientStatus != "Offline"))
                    {
                        ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "FindHostNameAndConnect"));

                    }
                    else
                    {
                        ClientControl discoverydevice = DiscoveryList_array.FirstOrDefault(x => x.IpAddrv4 == ipaddress);
                        //Connect 
                        if (discoverydevice != null)
                        {

                            // The connection limit is an exact match against MaxClient.OneToMany
                            // converted to a byte. Reaching it shows a warning and turns the blur
                            // off.
                            if (connectedList_array.Count() == Convert.ToByte(MaxClient.OneToMany))
                            {
                                ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "FindHostNameAndConnect"));
                                if (BkgBlurEffectValue) BkgBlurEffectValue = false;
                            }
                            else
                            {
                                // The display name comes from settings, and the Windows session
                                // user name is used when that setting is empty.
                                string fullname = garvafen.Properties.Settings.Default.displayedname;
                                if (string.IsNullOrEmpty(fullname))
                                {
                                    fullname = GetAccountFullName.GetUserNameFromWTS();
                                }
                                // Log verbosity is set to debug before connecting. The device is
                                // then connected on the default discovery port, and the UI is told
                                // which UID is connecting.
                                mybeamopclient.ManagedLogOp((int)garvafen.BeamLog.BeamLog.LogVerbosity.mbDebug);
                                CommandlineListener.OutputMessage("ManagedConnect");
                                mybeamopclient.ManagedConnect(discoverydevice.IpAddrv4, DiscoveryServiceModel.defaultPort, fullname, discoverydevice.ClientControlUID);
                                SendNotificationMessage(discoverydevice.ClientControlUID, "UpdateManualDeviceConnecting", NotificationMessage.eMsgType.eString);
                            }
                        }
                        else
                        {
                            if (connectedList_array.Count() == Convert.ToByte(MaxClient.OneToMany))
                            {
                                ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "FindHostNameAndConnect"));
                                if (BkgBlurEffectValue) BkgBlurEffectValue = false;
                            }
                            else
                            CreateManualDevice(ipaddress, ipaddress, mac);
                        }
                    }
                }
                else
                {
                    // Name fallback: the filter must match exactly one connected device name,
                    // case-sensitively. Zero or several matches set NoFoundDevice, which shows the
                    // "cannot find any devices" text.
                    IEnumerable<ClientControl> foundnamedevice = System.Linq.Enumerable.Where
                        (connectedList_array, i => i.DeviceName == filter);
                    List<ClientControl> found_name = foundnamedevice.ToList();
                    if (found_name.Count() == 1)
                    {
                        NoFoundDevice = false;
                        // Looks up the match again by its IP in the same snapshot to check its
                        // status.
                        ClientControl connecteddevice = connectedList_array.
                            FirstOrDefault(x => x.IpAddrv4 == found_name[0].IpAddrv4);
                        if (connecteddevice != null && 
                            (connecteddevice.ClientStatus != "Standby" && connecteddevice.ClientStatus != "Offline"))
                        {
                            ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ALREADY_CONNECTED_ERROR", "FindHostNameAndConnect"));
                        }
                        else
                        {
                            if (!BkgBlurEffectValue) BkgBlurEffectValue = true;
                            // Unlike the connected-list match above, this discovery lookup ignores
                            // case.
                            ClientControl discoverydevice = DiscoveryList_array.FirstOrDefault(x => string.Equals(x.DeviceName, filter, StringComparison.OrdinalIgnoreCase));
                            if (discoverydevice != null) //Connect case
                            {
                                if (connectedList_array.Count() == Convert.ToByte(MaxClient.OneToMany))
                                {
                                    ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "FindHostNameAndConnect"));
                                    if (BkgBlurEffectValue) BkgBlurEffectValue = false;
                                    return;
                                }

                                string fullname = garvafen.Properties.Settings.Default.displayedname;
                                if (string.IsNullOrEmpty(fullname))
                                {
                                    fullname = GetAccountFullName.GetUserNameFromWTS();
                                }
                                mybeamopclient.ManagedLogOp((int)garvafen.BeamLog.BeamLog.LogVerbosity.mbDebug);
                                mybeamopclient.ManagedConnect(discoverydevice.IpAddrv4, DiscoveryServiceModel.defaultPort, fullname, discoverydevice.ClientControlUID);
                                SendNotificationMessage(discoverydevice.ClientControlUID, "UpdateManualDeviceConnecting", NotificationMessage.eMsgType.eString);
                            }
                            else //Add device case
                            {
                                if (connectedList_array.Count() == Convert.ToByte(MaxClient.OneToMany))
                                {
                                    ShowWarningWindow(WarningMsgWinType.Warning, TryParseResource("ONE2MANY_MAXIMUM_ERROR", "FindHostNameAndConnect"));
                                    if (BkgBlurEffectValue) BkgBlurEffectValue = false;
                                    return;
                                }
                                // All three arguments come from the matched device's IP, so no MAC
                                // lookup is made on this path.
                                CreateManualDevice(found_name[0].IpAddrv4, found_name[0].IpAddrv4, found_name[0].IpAddrv4);
                            }
                        }
                    }
                    else
                    {
                        NoFoundDevice = true;
                    }
                }
            }));
        }
    }
}
