/*
 * The card of one receiver in the device lists of the main window. The card makes its own
 * ClientControlViewModel and takes it as DataContext; each dependency property below is bound
 * TwoWay to the same-named property of that view model (IsMute to IsMuted), so values set on the
 * card reach the view model and its notified changes come back. DiscoveryServiceInfo describes
 * the card as a list of strings from which MainViewModel can make a new card:
 * [0] name, [1] IP, [2] port, [3] UID, [4] status, [5] favourite, [6] manual, [7] model,
 * [8] MAC, [9] protocol version.
 */
using garvafen.ViewModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace garvafen.Views
{
    public partial class ClientControl : UserControl
    {
        public static readonly DependencyProperty IsMuteProperty =
            DependencyProperty.Register("IsMute", typeof(bool), typeof(ClientControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ClientStatusProperty =
            DependencyProperty.Register("ClientStatus", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsFavoriteProperty =
            DependencyProperty.Register("IsFavorite", typeof(bool), typeof(ClientControl), new PropertyMetadata(false));

        public static readonly DependencyProperty IpAddrv4Property =
            DependencyProperty.Register("IpAddrv4", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeviceNameProperty =
            DependencyProperty.Register("DeviceName", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MacAddrProperty =
            DependencyProperty.Register("MacAddr", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty DeviceNameIgnoreCaseProperty =
            DependencyProperty.Register("DeviceNameIgnoreCase", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ClientControlUIDProperty =
            DependencyProperty.Register("ClientControlUID", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsDeviceVisibleProperty =
            DependencyProperty.Register("IsDeviceVisible", typeof(bool), typeof(ClientControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ManualCreatedProperty =
            DependencyProperty.Register("ManualCreated", typeof(bool), typeof(ClientControl), new PropertyMetadata(false));

        public static readonly DependencyProperty MainUIVisibleProperty =
            DependencyProperty.Register("MainUIVisible", typeof(bool), typeof(ClientControl), new PropertyMetadata(false));

        public static readonly DependencyProperty PortProperty =
            DependencyProperty.Register("Port", typeof(ushort), typeof(ClientControl), new PropertyMetadata((ushort)0));

        public static readonly DependencyProperty ModelNameProperty =
            DependencyProperty.Register("ModelName", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ProtoVerProperty =
            DependencyProperty.Register("ProtoVer", typeof(string), typeof(ClientControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IndexOfDevProperty =
            DependencyProperty.Register("IndexOfDev", typeof(int), typeof(ClientControl), new PropertyMetadata(-1));

        public ClientControl()
        {
            InitializeComponent();

            ViewModel = new ClientControlViewModel();
            DataContext = ViewModel;

            BindToViewModel(IsMuteProperty, "IsMuted");
            BindToViewModel(ClientStatusProperty, "ClientStatus");
            BindToViewModel(IsFavoriteProperty, "IsFavorite");
            BindToViewModel(IpAddrv4Property, "IpAddrv4");
            BindToViewModel(DeviceNameProperty, "DeviceName");
            BindToViewModel(MacAddrProperty, "MacAddr");
            BindToViewModel(DeviceNameIgnoreCaseProperty, "DeviceNameIgnoreCase");
            BindToViewModel(ClientControlUIDProperty, "ClientControlUID");
            BindToViewModel(IsDeviceVisibleProperty, "IsDeviceVisible");
            BindToViewModel(ManualCreatedProperty, "ManualCreated");
            BindToViewModel(MainUIVisibleProperty, "MainUIVisible");
            BindToViewModel(PortProperty, "Port");
            BindToViewModel(ModelNameProperty, "ModelName");
            BindToViewModel(ProtoVerProperty, "ProtoVer");
            BindToViewModel(IndexOfDevProperty, "IndexOfDev");
        }

        /// <summary>
        /// The card's view model; a plain property, so it can be read off the UI thread.
        /// </summary>
        internal ClientControlViewModel ViewModel { get; }

        public bool IsMute
        {
            get { return (bool)GetValue(IsMuteProperty); }
            set { SetValue(IsMuteProperty, value); }
        }

        public string ClientStatus
        {
            get { return (string)GetValue(ClientStatusProperty); }
            set { SetValue(ClientStatusProperty, value); }
        }

        public string ClientControlUID
        {
            get { return (string)GetValue(ClientControlUIDProperty); }
            set { SetValue(ClientControlUIDProperty, value); }
        }

        public string IpAddrv4
        {
            get { return (string)GetValue(IpAddrv4Property); }
            set { SetValue(IpAddrv4Property, value); }
        }

        public string MacAddr
        {
            get { return (string)GetValue(MacAddrProperty); }
            set { SetValue(MacAddrProperty, value); }
        }

        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public bool IsFavorite
        {
            get { return (bool)GetValue(IsFavoriteProperty); }
            set { SetValue(IsFavoriteProperty, value); }
        }

        /// <summary>
        /// The card described as strings, in the order given at the top of this file.
        /// </summary>
        public List<string> DiscoveryServiceInfo
        {
            get
            {
                return new List<string>
                {
                    DeviceName,
                    IpAddrv4,
                    ((ushort)GetValue(PortProperty)).ToString(),
                    ClientControlUID,
                    ClientStatus,
                    IsFavorite.ToString(),
                    ((bool)GetValue(ManualCreatedProperty)).ToString(),
                    (string)GetValue(ModelNameProperty),
                    MacAddr,
                    (string)GetValue(ProtoVerProperty)
                };
            }
        }

        private void BindToViewModel(DependencyProperty property, string path)
        {
            SetBinding(property, new Binding(path) { Mode = BindingMode.TwoWay });
        }
    }
}
