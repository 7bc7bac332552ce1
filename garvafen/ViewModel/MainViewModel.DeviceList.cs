/*
 * The device lists of the main view model. OnBeamOpModelPropertyChanged takes the notifications
 * of MyBeamOpClient and keeps the cards of DiscoveryUserControl (found receivers, and favourites
 * that are offline) and ConnectedDeviceUserControl (receivers connected from this PC) in step
 * with the SDK; the helpers below make, find, move and remove the cards, filter and sort the
 * found list, and restore the favourites saved in FavoriteList.json. A card is described by the
 * List<string> of ClientControl.DiscoveryServiceInfo ([3] UID, [8] MAC).
 */
using garvafen.Model;
using garvafen.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;

namespace garvafen.ViewModel
{
    partial class MainViewModel : ViewModelBase
    {
        private static readonly Color OfflineNameColor = Color.FromArgb(255, 185, 184, 184);

        /// <summary>
        /// Runs on the thread of the SDK callback, inside MyBeamOpClient's lock: the cards are
        /// changed later on the UI thread, only the view models' device state is set at once so
        /// that the callbacks after this one see it.
        /// </summary>
        private void OnBeamOpModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "NotifyBeamOpPropertyChange")
            {
                return;
            }

            BeamOpProperty prop = ((MyBeamOpClient)sender).NotifyBeamOpPropertyChange;
            if (prop == null)
            {
                return;
            }

            switch (prop.PropertyName)
            {
                case "OnDeviceAdded":
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => OnDeviceAddedView(prop)));
                    break;
                case "OnDeviceRemoved":
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => OnDeviceRemovedView(prop)));
                    break;
                case "OnDeviceUpdated":
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MyBeamOpClient.IPandUIDMap[prop.IpAddress] = prop.ClientUID;
                        foreach (ClientControl control in AllClientControls().Where(i => i.ClientControlUID == prop.ClientUID))
                        {
                            control.IpAddrv4 = prop.IpAddress;
                        }
                    }));
                    break;
                case "OnDeviceUIDChanged":
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The view model of the card has taken the new UID as UID and MAC itself.
                        foreach (ClientControl control in AllClientControls().Where(i => i.ClientControlUID == prop.ClientUID))
                        {
                            control.ClientControlUID = prop.ReplaceString;
                            control.MacAddr = prop.ReplaceString;
                        }
                    }));
                    break;
                case "OnDeviceNameChanged":
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (ClientControl control in AllClientControls().Where(i => i.ClientControlUID == prop.ClientUID))
                        {
                            control.DeviceName = prop.ReplaceString;
                            control.SetValue(ClientControl.DeviceNameIgnoreCaseProperty, prop.ReplaceString.ToLower());
                        }
                        if (_timer != null)
                            _timer.Start();
                    }));
                    break;
                case "OnDeviceStateChanged":
                    foreach (ClientControl control in DiscoveryUserControl.ToArray().Concat(ConnectedDeviceUserControl.ToArray()))
                    {
                        if (control.ViewModel.ClientControlUID == prop.ClientUID)
                        {
                            control.ViewModel.State = (byte)prop.newState;
                        }
                    }
                    break;
                case "OnUpdateDeviceList":
                    Application.Current.Dispatcher.BeginInvoke(new Action(OnUpdateDeviceListView));
                    break;
                case "BlurEffect":
                    if (IsCommandlineMode && !IsMainUIVisible)
                        break;
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => BkgBlurEffectValue = prop.PropertyValue));
                    break;
                default:
                    break;
            }
        }

        private void OnDeviceAddedView(BeamOpProperty prop)
        {
            MyBeamOpClient.IPandUIDMap[prop.IpAddress] = prop.ClientUID;

            ClientControl control = AllClientControls().FirstOrDefault(i => i.ClientControlUID == prop.ClientUID
                || (!string.IsNullOrEmpty(prop.MacAddress) && i.MacAddr == prop.MacAddress));
            if (control != null)
            {
                // A favourite shown offline, or a card kept from before: it is found again.
                control.ClientControlUID = prop.ClientUID;
                control.IpAddrv4 = prop.IpAddress;
                if (control.ClientStatus == "Offline")
                {
                    SetClientControlStatus(control, "Standby");
                }
                if (prop.IpAddress == _manualConnectIP)
                {
                    // Asked for from the search box: connect the card that is already there.
                    _manualConnectIP = string.Empty;
                    SendNotificationMessage(prop.IpAddress, "TriggerConnect", NotificationMessage.eMsgType.eString);
                }
                return;
            }

            if (prop.IpAddress == _manualConnectIP)
            {
                // Added from the search box: OnDeviceAdd makes the hidden card and connects it.
                _manualConnectIP = string.Empty;
                OnDeviceAdd(prop.IpAddress, prop.DeviceName, prop.MacAddress, prop.ClientUID);
                return;
            }

            bool isFavorite = mybeamopclient.Bookmark.BookmarkList.Exists(i => i.MAC == prop.MacAddress);
            addClientControlView(new List<string>
            {
                prop.DeviceName,
                prop.IpAddress,
                DiscoveryServiceModel.defaultPort.ToString(),
                prop.ClientUID,
                "Standby",
                isFavorite.ToString(),
                false.ToString(),
                string.Empty,
                prop.MacAddress,
                string.Empty
            });
        }

        private void OnDeviceRemovedView(BeamOpProperty prop)
        {
            MyBeamOpClient.IPandUIDMap.Remove(prop.IpAddress);

            ClientControl control = DiscoveryUserControl.FirstOrDefault(i => i.ClientControlUID == prop.ClientUID);
            if (control == null)
            {
                return;
            }

            if (control.IsFavorite)
            {
                SetClientControlStatus(control, "Offline");
            }
            else
            {
                SendNotificationMessage(prop.ClientUID, "RemoveHandler", NotificationMessage.eMsgType.eString);
                removeClientControlView(control);
            }
        }

        /// <summary>
        /// Keeps the UIDs of the cards as the SDK lists them, moves the card of each connected
        /// receiver to the connected list and reports a connected receiver that has no card.
        /// </summary>
        private void OnUpdateDeviceListView()
        {
            List<DeviceInfo> standbyList = MyBeamOpClient.Standby?.StandbyList ?? new List<DeviceInfo>();
            List<DeviceInfo> connectedList = MyBeamOpClient.Connected?.ConnectedList ?? new List<DeviceInfo>();

            foreach (DeviceInfo info in standbyList.Concat(connectedList))
            {
                if (!MyBeamOpClient.IPandUIDMap.TryGetValue(info.IP, out string uid) || uid != info.UID)
                {
                    UpdateClientUID(info.IP, info.UID);
                }
            }

            foreach (DeviceInfo info in connectedList)
            {
                ClientControl control = DiscoveryUserControl.FirstOrDefault(i => i.ClientControlUID == info.UID);
                if (control != null)
                {
                    DiscoveryUserControl.Remove(control);
                    control.SetValue(ClientControl.IsDeviceVisibleProperty, true);
                    control.Visibility = Visibility.Visible;
                    ConnectedDeviceUserControl.Add(control);
                }
                else if (ConnectedDeviceUserControl.All(i => i.ClientControlUID != info.UID)
                    && !AppSettings.Instance.ConnectList.Contains(info.MAC))
                {
                    List<string> deviceinfo = new List<string>
                    {
                        info.NAME,
                        info.IP,
                        info.PORT.ToString(),
                        info.UID,
                        "Connected",
                        info.BOOKMARKED.ToString(),
                        info.MANUAL.ToString(),
                        info.MODEL,
                        info.MAC,
                        string.Empty
                    };
                    SendNotificationMessage(deviceinfo, "UpdateDeviceInfo", NotificationMessage.eMsgType.eObject);
                }
            }
        }

        private IEnumerable<ClientControl> AllClientControls()
        {
            return DiscoveryUserControl.Concat(ConnectedDeviceUserControl).ToList();
        }

        private void SetClientControlStatus(ClientControl control, string status)
        {
            control.ClientStatus = status;
            control.Status.Text = TryParseResource(status.ToUpper(CultureInfo.InvariantCulture), "SetClientControlStatus");
            if (status == "Offline")
            {
                control.Devicename.Foreground = new SolidColorBrush(OfflineNameColor);
            }
            else
            {
                control.Devicename.ClearValue(TextBlock.ForegroundProperty);
            }
        }

        private bool Filter(ClientControl control)
        {
            if (control == null)
            {
                return false;
            }

            if (IsShowFavotireOnly && !control.IsFavorite)
            {
                return false;
            }

            if (string.IsNullOrEmpty(TextFilter))
            {
                return true;
            }

            string name = (string)control.GetValue(ClientControl.DeviceNameIgnoreCaseProperty) ?? string.Empty;
            string ip = control.IpAddrv4 ?? string.Empty;
            return name.Contains(TextFilter.ToLower()) || ip.Contains(TextFilter);
        }

        /// <summary>
        /// Favourites first, then by name; the cards are moved, not made again, and the filter
        /// is applied again for changed favourites.
        /// </summary>
        private void SortDeviceList()
        {
            List<ClientControl> sorted = DiscoveryUserControl
                .OrderByDescending(i => i.IsFavorite)
                .ThenBy(i => i.DeviceName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                .ToList();

            for (int index = 0; index < sorted.Count; index++)
            {
                int oldIndex = DiscoveryUserControl.IndexOf(sorted[index]);
                if (oldIndex != index)
                {
                    DiscoveryUserControl.Move(oldIndex, index);
                }
            }

            DeviceControlView.Refresh();
            foreach (ClientControl control in DiscoveryUserControl)
            {
                control.SetValue(ClientControl.IndexOfDevProperty, IndexOf(DeviceControlView, control));
            }
        }

        /// <summary>
        /// Marks the cards of the saved favourites and shows the others as offline. Deferred to
        /// the dispatcher: a card's view model needs the main window with this view model as its
        /// DataContext, which is not yet so while the constructor runs.
        /// </summary>
        private void RestoreBookmark()
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Bookmark bookmark = MyBeamOpClient.Instance.Bookmark;
                foreach (DeviceInfo info in bookmark.BookmarkList)
                {
                    ClientControl control = AllClientControls().FirstOrDefault(i => i.MacAddr == info.MAC);
                    if (control != null)
                    {
                        control.IsFavorite = true;
                        continue;
                    }

                    addClientControlView(new List<string>
                    {
                        info.NAME,
                        info.IP,
                        DiscoveryServiceModel.defaultPort.ToString(),
                        info.MAC,
                        "Offline",
                        true.ToString(),
                        false.ToString(),
                        string.Empty,
                        info.MAC,
                        string.Empty
                    });
                }
                SortDeviceList();
            }));
        }

        private ClientControl findClientControlView(List<string> deviceinfo)
        {
            ClientControl found = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                found = AllClientControls().FirstOrDefault(i => i.ClientControlUID == deviceinfo[3]
                    || (!string.IsNullOrEmpty(deviceinfo[8]) && i.MacAddr == deviceinfo[8]));
            }));
            return found;
        }

        /// <summary>
        /// Makes a card from a DiscoveryServiceInfo list and puts it at the end of the found list,
        /// standby unless the list says offline.
        /// </summary>
        private void addClientControlView(List<string> deviceinfo)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string status = deviceinfo[4] == "Offline" ? "Offline" : "Standby";
                string name = deviceinfo[0] ?? string.Empty;

                ClientControl newdevice = new ClientControl();
                newdevice.SetValue(ClientControl.IpAddrv4Property, deviceinfo[1]);
                newdevice.SetValue(ClientControl.PortProperty, ushort.Parse(deviceinfo[2]));
                newdevice.SetValue(ClientControl.MacAddrProperty, deviceinfo[8]);
                newdevice.SetValue(ClientControl.IsFavoriteProperty, bool.Parse(deviceinfo[5]));
                newdevice.SetValue(ClientControl.DeviceNameProperty, name);
                newdevice.SetValue(ClientControl.DeviceNameIgnoreCaseProperty, name.ToLower());
                newdevice.SetValue(ClientControl.IsDeviceVisibleProperty, true);
                newdevice.SetValue(ClientControl.ManualCreatedProperty, bool.Parse(deviceinfo[6]));
                newdevice.SetValue(ClientControl.IsMuteProperty, false);
                newdevice.SetValue(ClientControl.ClientControlUIDProperty, deviceinfo[3]);
                newdevice.SetValue(ClientControl.ModelNameProperty, deviceinfo[7]);
                newdevice.SetValue(ClientControl.ProtoVerProperty, deviceinfo[9]);
                newdevice.SetValue(ClientControl.MainUIVisibleProperty, IsMainUIVisible);
                SetClientControlStatus(newdevice, status);

                DiscoveryUserControl.Add(newdevice);
                newdevice.SetValue(ClientControl.IndexOfDevProperty, IndexOf(DeviceControlView, newdevice));
            }));
        }

        /// <summary>
        /// Takes the card out of its list at once and stops the messages to its view model; the
        /// view model leaves the SDK notifications in CleanMemory, as it may still be handling one.
        /// </summary>
        private void removeClientControlView(ClientControl control)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                DiscoveryUserControl.Remove(control);
                ConnectedDeviceUserControl.Remove(control);
                Messenger.Default.Unregister(control.ViewModel);
                GC_DeviceUserControl.Add(control);
            }));
        }

        private async Task MoveClientControlToBottom(string macaddr, string ipaddr, int abnormalDisconnect)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ClientControl control = ConnectedDeviceUserControl.FirstOrDefault(i => i.MacAddr == macaddr);
                if (control != null)
                {
                    addClientControlView(control.DiscoveryServiceInfo);
                    removeClientControlView(control);
                }

                if (abnormalDisconnect == 0)
                    AppSettings.Instance.ConnectList.Remove(macaddr);
            });
        }

        private async Task RemoveDeviceByUID(string uid)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ClientControl control = DiscoveryUserControl.FirstOrDefault(i => i.ClientControlUID == uid);
                if (control != null)
                {
                    removeClientControlView(control);
                }
            });
        }

        /// <summary>
        /// Records the UID of an address, and gives it to the cards that still hold the address as
        /// their UID (cards of receivers added by address).
        /// </summary>
        private async Task UpdateUIDfromDeviceList(string ip, string uid)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                MyBeamOpClient.IPandUIDMap[ip] = uid;
                foreach (ClientControl control in AllClientControls().Where(i => i.IpAddrv4 == ip && i.ClientControlUID == ip && uid != ip))
                {
                    control.ClientControlUID = uid;
                }
            });
        }

        /// <summary>
        /// Removes the receivers added by address from the search box (all of them when ip is
        /// empty) whose cards are neither favourites nor connecting or connected.
        /// </summary>
        private async Task RemoveManualDeviceList(string ip)
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ClientControl[] manualList = DiscoveryUserControl.Where(i => (bool)i.GetValue(ClientControl.ManualCreatedProperty)
                    && !i.IsFavorite
                    && i.ClientStatus == "Standby"
                    && (string.IsNullOrEmpty(ip) || i.IpAddrv4 == ip)).ToArray();

                foreach (ClientControl control in manualList)
                {
                    mybeamopclient.ManagedRemoveDevice(control.DeviceName, control.IpAddrv4, control.MacAddr, control.ClientControlUID);
                    removeClientControlView(control);
                }
            });
        }

        private Size MeasureString(string candidate, double fontSize) => SettingViewModel.MeasureString(candidate, fontSize);

        /// <summary>
        /// Lets the view models of the removed cards go and collects them.
        /// </summary>
        private void CleanMemory()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (ClientControl control in GC_DeviceUserControl)
                {
                    control.ViewModel.ClientControlClosing_Execute();
                }
                GC_DeviceUserControl.Clear();
            }));

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Gives the names back their normal colour, offline favourites their grey.
        /// </summary>
        private async Task ResetClientControlForegroundColor()
        {
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                foreach (ClientControl control in AllClientControls())
                {
                    if (control.ClientStatus == "Offline")
                    {
                        control.Devicename.Foreground = new SolidColorBrush(OfflineNameColor);
                    }
                    else
                    {
                        control.Devicename.ClearValue(TextBlock.ForegroundProperty);
                    }
                }
            });
        }
    }
}
