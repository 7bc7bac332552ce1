/*
 * Shows the application's notification-area icon and rebuilds its context menu every time the menu
 * opens, from the current list of connected devices. Each device gets a submenu with play or
 * pause, stop, mute or unmute, full or split screen, moderation status and its IP address,
 * followed by Open and Quit entries. Each action item stores a Tuple<int?, string, string> in Tag:
 * Item2 is an icon URI used as the action key and Item3 is the device IP. On click, a handler
 * re-reads the connection list, finds the device by that IP, and if the device is unlocked sends a
 * NotificationMessage through the MVVM Light default messenger. Open and Quit raise routed events
 * for the XAML host, and the Text and NotifyRequest dependency properties pass tooltip text and
 * balloon tips to the underlying NotifyIcon.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using garvafen.Model;
using garvafen.Views;
using BeamOp;
using GalaSoft.MvvmLight.Messaging;
using Application = System.Windows.Application;
using NotificationMessage = garvafen.Model.NotificationMessage;

namespace garvafen.ViewModel
{
    /// <summary>
    /// Wraps a WinForms NotifyIcon in a WPF FrameworkElement so the tray icon can be placed in
    /// XAML, bound through dependency properties and raise routed events. It owns the NotifyIcon
    /// and disposes it both in Dispose and when the application exits.
    /// </summary>
    public class NotifyIconWrapper : FrameworkElement, IDisposable
    {
        /// <summary>
        /// Stays null when the element is created in the designer, so every callback that touches
        /// it checks for null first.
        /// </summary>
        private NotifyIcon _notifyIcon;
        /// <summary>
        /// Snapshot of the client's connection state. It is replaced from MyBeamOpClient.Connected
        /// each time the menu opens and again in every device click handler, so actions use current
        /// state and not the state the menu was built from.
        /// </summary>
        private Connected _connected = MyBeamOpClient.Connected;
        /// <summary>
        /// Pack URIs loaded through Application.GetResourceStream. The play, pause, stop, mute,
        /// unmute and full-screen URIs also serve as action keys in item Tags, where the click
        /// handlers compare them with string equality. Changing one of these fields therefore
        /// changes the image and the key together.
        /// </summary>
        private readonly string expandIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_expand.png";
        private readonly string warningIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_warning.png";
        private readonly string unmuteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_unmute.png";
        private readonly string stopIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_stop.png";
        private readonly string quitIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_quit.png";
        private readonly string playIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_play.png";
        private readonly string pauseIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_pause.png";
        private readonly string muteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_mute.png";
        private readonly string moderIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_moder.png";
        private readonly string fscreenIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_fscreen.png";
        private readonly string ufscreenIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_menu_ufscreen.png";
        /// <summary>
        /// The only .ico resource; it must stay an icon file because it is passed to
        /// System.Drawing.Icon, while the menu images are loaded through Image.FromStream.
        /// </summary>
        private readonly string trayIconSource = "pack://application:,,,/wivia R+;component/Resources/trayicon.ico";
        /// <summary>
        /// The six tray_*_with_* images combine playback state and mute state. GetIconImageSource
        /// picks one for a device's top-level menu entry.
        /// </summary>
        private readonly string trayplaywithunmuteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_play_with_unmute.png";
        private readonly string trayplaywithmuteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_play_with_mute.png";
        private readonly string traypausewithunmuteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_pause_with_unmute.png";
        private readonly string traypausewithmuteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_pause_with_mute.png";
        private readonly string traystopwithunmuteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_stop_with_unmute.png";
        private readonly string traystopwithmuteIconSource = "pack://application:,,,/wivia R+;component/Resources/tray_stop_with_mute.png";
        private readonly string fontUri = "pack://application:,,,/wivia R+;component/Fonts/#Noto Sans";


        /// <summary>
        /// In design mode this returns before registering with the messenger or creating the icon,
        /// which leaves _notifyIcon null.
        /// </summary>
        public NotifyIconWrapper()
        {
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            // Registers this element with the default messenger for every NotificationMessage,
            // including the ones its own click handlers send.
            Messenger.Default.Register<NotificationMessage>(this, HandleMessage);

            var streamTrayIcon = Application.GetResourceStream(new Uri(trayIconSource)).Stream;
            // Visible = true shows the icon as soon as it is constructed. The menu from
            // CreateContextMenu holds only a Quit item, and the first Opening event replaces it.
            _notifyIcon = new NotifyIcon
            {
                Icon = new System.Drawing.Icon(streamTrayIcon),
                Visible = true,
                ContextMenuStrip = CreateContextMenu()
            };
            // A double-click on the icon does the same thing as the Open menu entry.
            _notifyIcon.DoubleClick += OpenItemOnClick;
            _notifyIcon.ContextMenuStrip.RenderMode = ToolStripRenderMode.ManagerRenderMode;
            // Setting Renderer makes WinForms switch RenderMode to Custom, so the renderer
            // assigned here controls how the menu is drawn.
            _notifyIcon.ContextMenuStrip.Renderer = new renderer();

            // Mouse clicks go through OpenMenuClick so that a left click opens the menu as well as
            // a right click.
            _notifyIcon.MouseClick += OpenMenuClick;
            // The menu is rebuilt from device state on every opening, not only when it is created.
            _notifyIcon.ContextMenuStrip.Opening += OnContextMenuOpening;
            // Disposing the icon on application exit removes it from the notification area.
            // Without this it could remain visible until the shell repaints.
            System.Windows.Application.Current.Exit += (obj, args) =>
            {
                _notifyIcon.Dispose();
            };
        }


        /// <summary>
        /// A Direct routed event, so only handlers attached to this element are called. Nothing
        /// bubbles to parent elements.
        /// </summary>
        public event RoutedEventHandler OpenSelected
        {
            add { AddHandler(OpenSelectedEvent, value); }
            remove { RemoveHandler(OpenSelectedEvent, value); }
        }


        public event RoutedEventHandler ExitSelected
        {
            add { AddHandler(ExitSelectedEvent, value); }
            remove { RemoveHandler(ExitSelectedEvent, value); }
        }

        /// <summary>
        /// Tooltip text for the tray icon, passed on by the TextProperty callback. NotifyIcon
        /// rejects text longer than its tooltip limit with an exception.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }


        /// <summary>
        /// Assigning a record shows a balloon tip. The callback fires only when the value changes,
        /// so assigning the same instance again shows nothing; assign a new record to show another
        /// balloon.
        /// </summary>
        public NotifyRequestRecord NotifyRequest
        {
            get { return (NotifyRequestRecord)GetValue(NotifyRequestProperty); }
            set { SetValue(NotifyRequestProperty, value); }
        }

        /// <summary>
        /// Describes one balloon tip. By default Title and Text are empty, the timeout is 1000 ms
        /// and the icon is Info.
        /// </summary>
        public class NotifyRequestRecord
        {
            public string Title { get; set; } = "";
            public string Text { get; set; } = "";
            public int Duration { get; set; } = 1000;
            public ToolTipIcon Icon { get; set; } = ToolTipIcon.Info;
        }


        /// <summary>
        /// The change callback copies the new value into NotifyIcon.Text once the icon exists. A
        /// value set in design mode is simply not forwarded.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NotifyIconWrapper),
                new PropertyMetadata((d, e) =>
                {
                    var target = (NotifyIconWrapper)d;
                    var newText = (string)e.NewValue;
                    if (target._notifyIcon != null)
                        target._notifyIcon.Text = newText;
                }));

        /// <summary>
        /// The field is private while its CLR wrapper is public, so bindings and code reach it
        /// through the NotifyRequest property. The callback passes Duration to ShowBalloonTip as a
        /// timeout in milliseconds.
        /// </summary>
        private static readonly DependencyProperty NotifyRequestProperty =
            DependencyProperty.Register("NotifyRequest", typeof(NotifyRequestRecord), typeof(NotifyIconWrapper),
                new PropertyMetadata((d, e) =>
                {
                    var target = (NotifyIconWrapper)d;
                    if (target._notifyIcon == null) return;
                    var request = (NotifyRequestRecord)e.NewValue;
                    target._notifyIcon.ShowBalloonTip(request.Duration, request.Title, request.Text, request.Icon);
                }));

        /// <summary>
        /// Registered once per type. OpenItemOnClick and ExitItemOnClick raise these events on this
        /// element.
        /// </summary>
        private static readonly RoutedEvent OpenSelectedEvent = EventManager.RegisterRoutedEvent(
            "OpenSelected", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(NotifyIconWrapper));

        private static readonly RoutedEvent ExitSelectedEvent = EventManager.RegisterRoutedEvent(
            "ExitSelected", RoutingStrategy.Direct,
            typeof(RoutedEventHandler), typeof(NotifyIconWrapper));


        /// <summary>
        /// Shortens text until it fits maxSizeInPixels when drawn in the given font. It measures
        /// the text with a Graphics taken from a temporary Label, computes ratio = max / width, and
        /// while ratio &lt; 1 keeps about that fraction of the characters minus three and appends
        /// "...". For example, 40 characters measuring 400 px against a 200 px limit give ratio
        /// 0.5, so 40 × 0.5 − 3 = 17 characters plus "..." remain. The shorter string is measured
        /// again, and the loop repeats until it fits.
        /// </summary>
        public static string Trim(string text, System.Drawing.Font font, int maxSizeInPixels)
        {
            string newText = text;
            Label label = new Label();
            System.Drawing.Graphics graphics = label.CreateGraphics();
            int Width = System.Convert.ToInt32(graphics.MeasureString(newText, font).Width);
            // Text that already fits gives ratio ≥ 1, so it is returned unchanged and the loop
            // never runs.
            double ratio = System.Convert.ToDouble(maxSizeInPixels) / Width;
            while (ratio < 1.0)
            {
                // Three characters are removed to make room for the three-character ellipsis.
                // Convert.ToInt32 rounds to the nearest integer rather than truncating.
                newText = newText.Substring(0, System.Convert.ToInt32(newText.Length * ratio) - 3) + "...";
                Width = System.Convert.ToInt32(graphics.MeasureString(newText, font).Width);
                ratio = System.Convert.ToDouble(maxSizeInPixels) / Width;
            }
            // The Graphics and the temporary Label hold GDI resources, so both are released before
            // returning.
            graphics.Dispose();
            label.Dispose();
            return newText;
        }

        #region IDisposable Member

        /// <summary>
        /// Releases only the NotifyIcon. Disposal also happens in the application Exit handler
        /// registered in the constructor.
        /// </summary>
        public void Dispose()
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.Dispose();
            }
        }


        #endregion

        /// <summary>
        /// Returns the icon for the action a device's next-status item offers: stopped or paused
        /// gives play, playing gives pause, and any other state gives the warning icon.
        /// OnContextMenuOpening compares the result with playIconSource and pauseIconSource to
        /// choose the item's label and tag.
        /// </summary>
        private string GetIconImageNextStatusSource(byte state)
        {
            var imageSource = warningIconSource;
            // The state arrives from the device info as a raw byte and is cast to
            // ManagedDeviceState here. Values outside the three handled members fall through to
            // the warning icon.
            switch ((ManagedDeviceState)state)
            {
                case ManagedDeviceState.eManagedDeviceStateStopped:
                    imageSource = playIconSource;
                    break;
                case ManagedDeviceState.eManagedDeviceStatePaused:
                    imageSource = playIconSource;
                    break;
                case ManagedDeviceState.eManagedDeviceStatePlaying:
                    imageSource = pauseIconSource;
                    break;
                default:
                    break;
            }
            return imageSource;
        }


        /// <summary>
        /// Picks the combined state-and-mute icon for a device's top-level entry. For example,
        /// Paused with muted true gives tray_pause_with_mute. A state outside the three handled
        /// members gives the warning icon whatever the muted value.
        /// </summary>
        private string GetIconImageSource(byte state, bool muted)
        {
            var imageSource = warningIconSource;
            switch ((ManagedDeviceState)state)
            {
                case ManagedDeviceState.eManagedDeviceStateStopped:
                    if (muted)
                    {
                        imageSource = traystopwithmuteIconSource;
                    }
                    else
                    {
                        imageSource = traystopwithunmuteIconSource;
                    }
                    break;
                case ManagedDeviceState.eManagedDeviceStatePaused:
                    if (muted)
                    {
                        imageSource = traypausewithmuteIconSource;
                    }
                    else
                    {
                        imageSource = traypausewithunmuteIconSource;
                    }
                    break;
                case ManagedDeviceState.eManagedDeviceStatePlaying:
                    if (muted)
                    {
                        imageSource = trayplaywithmuteIconSource;
                    }
                    else
                    {
                        imageSource = trayplaywithunmuteIconSource;
                    }
                    break;
                default:
                    break;
            }

            return imageSource;
        }
        /// <summary>
        /// Builds the placeholder menu attached at construction. It holds one Quit item with fixed
        /// English text, and OnContextMenuOpening clears it on the first opening.
        /// </summary>
        private ContextMenuStrip CreateContextMenu()
        {
            var trayQuit = new ToolStripMenuItem()
            {
                Text = "Quit App"
            };
            var streamTrayQuitIcon = Application.GetResourceStream(new Uri(quitIconSource)).Stream;
            trayQuit.Image = System.Drawing.Image.FromStream(streamTrayQuitIcon);
            // Wired to the same handler as the localized Quit item that is built later.
            trayQuit.Click += ExitItemOnClick;

            var contextMenuStrip = new ContextMenuStrip()
            {
                Items =
                {
                    trayQuit
                }
            };

            return contextMenuStrip;
        }



        /// <summary>
        /// Rebuilds the whole menu just before it is shown: one submenu per connected device, a
        /// separator when at least one device exists, then Open and Quit. Noto Sans is tried first;
        /// the FontFamily constructor throws ArgumentException when that family is not installed,
        /// and Arial is used instead. Both fonts are sized in pixels, 20 for top-level entries and
        /// 18 for submenu actions.
        /// </summary>
        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            System.Drawing.FontFamily menuFontFamily = null;
            try
            {
                menuFontFamily = new System.Drawing.FontFamily("Noto Sans");
            }
            catch (ArgumentException)
            {
                menuFontFamily = new System.Drawing.FontFamily("Arial");
            }

            var menuFontLarge = new System.Drawing.Font(menuFontFamily, 20, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Pixel);
            var menuFontSmall = new System.Drawing.Font(menuFontFamily, 18, System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Pixel);

            // The value 44 is stored as Item1 in most tags. None of the click handlers in this
            // class read Item1.
            var lastmenuheight = 30 + 14;


            // Clearing first keeps items from piling up across repeated openings.
            _notifyIcon.ContextMenuStrip.Items.Clear();

            // Reads a fresh snapshot, so devices that connected or disconnected since the last
            // opening are shown correctly.
            _connected = MyBeamOpClient.Connected;

            if (_connected != null)
            {
                if (_connected.ConnectedList != null)
                {
                    foreach (var deviceinfo in _connected.ConnectedList)
                    {
                        // The top-level entry shows the name shortened to 200 px, while the first
                        // submenu entry shows the full name.
                        var displaytext = Trim(deviceinfo.NAME, menuFontLarge, 200);
                        // A blank 40×20 bitmap serves as a temporary image until the state icon is
                        // assigned near the end of the loop.
                        var deviceitem = new ToolStripMenuItem(displaytext, new System.Drawing.Bitmap(40, 20))
                        {
                        };

                        // Item1 is 44 only for locked devices and null otherwise. Item2 and Item3
                        // stay empty because the top-level entry has no click handler.
                        Tuple<int?, string, string> deviceidAndUrl = new Tuple<int?, string, string>(null, "", "");

                        if (deviceinfo.LOCKED)
                        {
                            deviceidAndUrl = new Tuple<int?, string, string>(lastmenuheight, "", "");
                        }
                        deviceitem.Tag = deviceidAndUrl;

                        deviceitem.Font = menuFontLarge;
                        var deviceitemimage = GetIconImageSource(deviceinfo.STATE, deviceinfo.MUTED);
                        // The state icon stream is read now but only turned into an image at the
                        // end. In the locked branch it is replaced with the moderation icon.
                        var imageStream = Application.GetResourceStream(new Uri(deviceitemimage)).Stream;

                        // AutoSize is false so the fixed 200×32 size holds even when the name is
                        // longer.
                        var deviceNameLabel = new ToolStripLabel
                        {
                            Size = new System.Drawing.Size(200, 32),
                            AutoSize = false,
                        };
                        Tuple<int?, string, string> devicenameidAndUrl = new Tuple<int?, string, string>(0, "", "");
                        deviceNameLabel.Tag = devicenameidAndUrl;
                        deviceNameLabel.Text = deviceinfo.NAME;
                        deviceNameLabel.Font = menuFontLarge;
                        deviceNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        deviceitem.DropDownItems.Add(deviceNameLabel);

                        // A locked device gets only a moderation entry with no click handler. No
                        // play, stop, mute or layout actions are offered for it.
                        if (deviceinfo.LOCKED)
                        {
                            var devicestateAndModerator = new ToolStripMenuItem
                            {

                            };

                            Tuple<int?, string, string> deviceidAndTitle = new Tuple<int?, string, string>(lastmenuheight, "MODERATION", "");
                            devicestateAndModerator.Tag = deviceidAndTitle;

                            devicestateAndModerator.Font = menuFontSmall;
                            devicestateAndModerator.Size = new System.Drawing.Size(180, 50);
                            devicestateAndModerator.ImageScaling = ToolStripItemImageScaling.None;
                            devicestateAndModerator.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                            var streamModeratorIcon = Application.GetResourceStream(new Uri(moderIconSource)).Stream;
                            devicestateAndModerator.Image = System.Drawing.Image.FromStream(streamModeratorIcon);
                            // The label comes from the WPF resource dictionaries. FindResource
                            // throws if the key is missing.
                            devicestateAndModerator.Text = (string)Application.Current.FindResource("TRAY_MENU_MOD");
                            deviceitem.DropDownItems.Add(devicestateAndModerator);
                            // Overwrites the state icon stream, so a locked device's top-level
                            // entry shows the moderation icon and not its playback state.
                            imageStream = Application.GetResourceStream(new Uri(moderIconSource)).Stream;
                        }
                        else
                        {

                            var devicestateAndNext = new ToolStripMenuItem
                            {

                            };
                            Tuple<int?, string, string> deviceidAndTitle = new Tuple<int?, string, string>(null, "", "");
                            devicestateAndNext.Font = menuFontSmall;
                            devicestateAndNext.Size = new System.Drawing.Size(180, 52);
                            devicestateAndNext.ImageScaling = ToolStripItemImageScaling.None;
                            devicestateAndNext.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                            // The returned URI decides both the image and which branch below
                            // labels and tags the item.
                            var deviceitemnextimage = GetIconImageNextStatusSource(deviceinfo.STATE);
                            var streamNextStatusIcon = Application.GetResourceStream(new Uri(deviceitemnextimage)).Stream;
                            devicestateAndNext.Image = System.Drawing.Image.FromStream(streamNextStatusIcon);
                            // Reference equality is enough here because the value came from the
                            // same field. For the warning icon neither branch matches, so the item
                            // keeps no text and a tag of null and empty strings.
                            if (deviceitemnextimage == playIconSource)
                            {
                                deviceidAndTitle = new Tuple<int?, string, string>(lastmenuheight, playIconSource, deviceinfo.IP);
                                devicestateAndNext.Text = (string)Application.Current.FindResource("TRAY_MENU_PLAY");
                                devicestateAndNext.Tag = deviceidAndTitle;
                            }
                            else if (deviceitemnextimage == pauseIconSource)
                            {
                                deviceidAndTitle = new Tuple<int?, string, string>(lastmenuheight, pauseIconSource, deviceinfo.IP);
                                devicestateAndNext.Text = (string)Application.Current.FindResource("TRAY_MENU_PAUSE");
                                devicestateAndNext.Tag = deviceidAndTitle;
                            }
                            // Assigns the tag again so the warning case also carries a tag before
                            // the click handler is attached.
                            devicestateAndNext.Tag = deviceidAndTitle;
                            devicestateAndNext.Click += OnItemNextStatusClick;
                            deviceitem.DropDownItems.Add(devicestateAndNext);

                            // Stop is offered only when the device is not already stopped.
                            if (deviceinfo.STATE != (byte)ManagedDeviceState.eManagedDeviceStateStopped)
                            {
                                var deviceStop = new ToolStripMenuItem
                                {

                                };
                                deviceStop.Font = menuFontSmall;
                                Tuple<int?, string, string> deviceidAndStop = new Tuple<int?, string, string>(lastmenuheight, stopIconSource, deviceinfo.IP);
                                deviceStop.Tag = deviceidAndStop;
                                deviceStop.ImageScaling = ToolStripItemImageScaling.None;
                                deviceStop.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                                var streamStopIcon = Application.GetResourceStream(new Uri(stopIconSource)).Stream;
                                deviceStop.Text = (string)Application.Current.FindResource("TRAY_MENU_STOP");
                                deviceStop.Image = System.Drawing.Image.FromStream(streamStopIcon);
                                deviceStop.Click += OnItemStopClick;
                                deviceitem.DropDownItems.Add(deviceStop);
                            }

                            // The mute entry offers the opposite of the current state. A muted
                            // device gets Unmute with unmuteIconSource as Item2, and an unmuted
                            // device gets Mute with muteIconSource. OnItemMuteClick uses that key
                            // to choose the message.
                            var deviceuserMute = new ToolStripMenuItem
                            {

                            };

                            Tuple<int?, string, string> deviceMute = Tuple.Create<int?, string, string>(null, "", "");
                            deviceuserMute.Font = menuFontSmall;
                            deviceuserMute.ImageScaling = ToolStripItemImageScaling.None;
                            deviceuserMute.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                            if (deviceinfo.MUTED)
                            {
                                deviceuserMute.Text = (string)Application.Current.FindResource("TRAY_MENU_UNMUTE");
                                var streamUnMuteIcon = Application.GetResourceStream(new Uri(unmuteIconSource)).Stream;
                                deviceuserMute.Image = System.Drawing.Image.FromStream(streamUnMuteIcon);
                                deviceMute = new Tuple<int?, string, string>(lastmenuheight, unmuteIconSource, deviceinfo.IP);
                            }
                            else
                            {
                                deviceuserMute.Text = (string)Application.Current.FindResource("TRAY_MENU_MUTE");
                                var streamMuteIcon = Application.GetResourceStream(new Uri(muteIconSource)).Stream;
                                deviceuserMute.Image = System.Drawing.Image.FromStream(streamMuteIcon);
                                deviceMute = new Tuple<int?, string, string>(lastmenuheight, muteIconSource, deviceinfo.IP);
                            }

                            deviceuserMute.Tag = deviceMute;
                            deviceuserMute.Click += OnItemMuteClick;
                            deviceitem.DropDownItems.Add(deviceuserMute);
                            // Compares the raw state byte with the numeric value of Stopped, so
                            // which states pass depends on how ManagedDeviceState is numbered.
                            if (deviceinfo.STATE > (byte)ManagedDeviceState.eManagedDeviceStateStopped)
                            {
                                // The layout toggle appears only when more than one stream is
                                // projecting.
                                if (deviceinfo.NUM_OF_PROJECTINGS > 1)
                                {
                                    var deviceFullScreen = new ToolStripMenuItem
                                    {

                                    };
                                    Tuple<int?, string, string> deviceFScreen = Tuple.Create<int?, string, string>(null, "", "");
                                    deviceFullScreen.Font = menuFontSmall;
                                    deviceFullScreen.ImageScaling = ToolStripItemImageScaling.None;
                                    // A device already in full layout is offered split screen with
                                    // the ufscreen icon; any other layout is offered full screen.
                                    if (deviceinfo.STREAM_LAYOUT_POSITION == (int)ManagedStreamLayoutPosition.BEAMOP_POSITION_FULL)
                                    {
                                        deviceFullScreen.Text = (string)Application.Current.FindResource("TRAY_MENU_SPLITSCREEN");
                                        var streamUnFScreenIcon = Application.GetResourceStream(new Uri(ufscreenIconSource)).Stream;
                                        deviceFullScreen.Image = System.Drawing.Image.FromStream(streamUnFScreenIcon);
                                        deviceFScreen = new Tuple<int?, string, string>(lastmenuheight, ufscreenIconSource, deviceinfo.IP);
                                    }
                                    else
                                    {
                                        deviceFullScreen.Text = (string)Application.Current.FindResource("TRAY_MENU_FULLSCREEN");
                                        var streamFScreenIcon = Application.GetResourceStream(new Uri(fscreenIconSource)).Stream;
                                        deviceFullScreen.Image = System.Drawing.Image.FromStream(streamFScreenIcon);
                                        deviceFScreen = new Tuple<int?, string, string>(lastmenuheight, fscreenIconSource, deviceinfo.IP);
                                    }
                                    deviceFullScreen.Tag = deviceFScreen;
                                    deviceFullScreen.Click += OnItemFScreenClick;
                                    deviceitem.DropDownItems.Add(deviceFullScreen);
                                }
                            }
                        }

                        // The negative left padding pulls the separator toward the submenu's left
                        // edge.
                        var seperatorDeviceInfoAndIP = new ToolStripSeparator();
                        seperatorDeviceInfoAndIP.Padding = new System.Windows.Forms.Padding(-10, 0, 0, 0);
                        deviceitem.DropDownItems.Add(seperatorDeviceInfoAndIP);

                        // The IP caption and the IP value are two fixed 180×30 labels. Their tags
                        // hold 0 and empty strings, so no device action is tied to them.
                        var labelipaddrvalue = (string)Application.Current.FindResource("TRAY_MENU_IPADDR");

                        var labelipaddr = new ToolStripLabel(labelipaddrvalue);
                        Tuple<int?, string, string> ipaddridAndUrl = new Tuple<int?, string, string>(0, "", "");

                        labelipaddr.Font = menuFontSmall;
                        labelipaddr.Tag = ipaddridAndUrl;
                        labelipaddr.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        labelipaddr.Size = new System.Drawing.Size(180, 30);
                        labelipaddr.AutoSize = false;
                        deviceitem.DropDownItems.Add(labelipaddr);

                        var ipaddrtext = new ToolStripLabel(deviceinfo.IP)
                        {
                            Size = new System.Drawing.Size(180, 30),
                            AutoSize = false,
                        };
                        Tuple<int?, string, string> ipaddridAndUrlvalue = new Tuple<int?, string, string>(0, "", "");
                        ipaddrtext.Font = menuFontSmall;
                        ipaddrtext.Tag = ipaddridAndUrlvalue;
                        ipaddrtext.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        deviceitem.DropDownItems.Add(ipaddrtext);

                        // The image is attached after all branches so that the moderation override
                        // from the locked branch takes effect.
                        deviceitem.Image = System.Drawing.Image.FromStream(imageStream);
                        deviceitem.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
                        deviceitem.ImageScaling = ToolStripItemImageScaling.None;

                        _notifyIcon.ContextMenuStrip.Items.Add(deviceitem);
                    }
                }
            }

            // Separates device entries from Open and Quit, and is left out when there are no
            // devices so the menu does not start with a separator.
            if (_connected != null && _connected.ConnectedList != null && _connected.ConnectedList.Count > 0)
            {
                var seperator = new ToolStripSeparator();
                _notifyIcon.ContextMenuStrip.Items.Add(seperator);
            }

            var openAppText = (string)System.Windows.Application.Current.FindResource("TRAY_MENU_OPENAPP");
            // Uses the same handler as a double-click on the tray icon.
            var open = new ToolStripMenuItem(openAppText);
            Tuple<int?, string, string> deviceidAndexpandurl = Tuple.Create<int?, string, string>(lastmenuheight, "", "");
            open.Tag = deviceidAndexpandurl;
            open.Font = menuFontLarge;
            var streamOpenAppIcon = Application.GetResourceStream(new Uri(expandIconSource)).Stream;
            open.Image = System.Drawing.Image.FromStream(streamOpenAppIcon);
            open.ImageScaling = ToolStripItemImageScaling.None;
            open.Click += OpenItemOnClick;
            _notifyIcon.ContextMenuStrip.Items.Add(open);

            string quitAppText = (string)System.Windows.Application.Current.FindResource("TRAY_MENU_QUITAPP");

            // Raises ExitSelected through ExitItemOnClick. Shutting down is left to the host's
            // handler.
            var quit = new ToolStripMenuItem(quitAppText);
            Tuple<int?, string, string> deviceidAndquitApp = Tuple.Create<int?, string, string>(lastmenuheight, "", "");
            quit.Tag = deviceidAndquitApp;
            quit.Font = menuFontLarge;
            var streamQuitAppIcon = Application.GetResourceStream(new Uri(quitIconSource)).Stream;
            quit.Image = System.Drawing.Image.FromStream(streamQuitAppIcon);
            quit.ImageScaling = ToolStripItemImageScaling.None;
            quit.Click += ExitItemOnClick;
            _notifyIcon.ContextMenuStrip.Items.Add(quit);
        }

        private void OnItemClick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Handles the play/pause entry. The device is found by the IP in Item3 within a fresh
        /// snapshot. With the play key, a stopped device gets TrayPlay and a paused one gets
        /// TrayResume; a device that is playing by the time of the click gets nothing. Any other
        /// key sends TrayPause to an unlocked device without checking its state. The locked check
        /// uses current state, so a device locked after the menu opened gets no message.
        /// </summary>
        private void OnItemNextStatusClick(object sender, EventArgs e)
        {
            var device = (ToolStripMenuItem)sender;
            Tuple<int?, string, string> deviceinfo = (Tuple<int?, string, string>)device.Tag;

            _connected = MyBeamOpClient.Connected;
            if (_connected != null)
            {
                var connectedDevice = _connected.ConnectedList.Where(i => (i.IP == deviceinfo.Item3)).FirstOrDefault();

                if (connectedDevice != null)
                {
                    if (deviceinfo.Item2 == playIconSource)
                    {
                        // The device UID is wrapped in a GCHandleProvider, and its Pointer goes
                        // out as the message content. The MVVM Light messenger calls recipients
                        // synchronously inside Send, so they run before the handle is disposed.
                        GCHandleProvider gCHandle = new GCHandleProvider(connectedDevice.UID);
                        if (!connectedDevice.LOCKED)
                        {
                            if (connectedDevice.STATE == (byte)ManagedDeviceState.eManagedDeviceStateStopped)
                            {
                                var message = new NotificationMessage
                                {
                                    MsgName = "TrayPlay",
                                    MsgType = NotificationMessage.eMsgType.eString,
                                    MsgContent = gCHandle.Pointer
                                };
                                Messenger.Default.Send(message);
                                gCHandle.Dispose();
                            }
                            else if (connectedDevice.STATE == (byte)ManagedDeviceState.eManagedDeviceStatePaused)
                            {
                                var message = new NotificationMessage
                                {
                                    MsgName = "TrayResume",
                                    MsgType = NotificationMessage.eMsgType.eString,
                                    MsgContent = gCHandle.Pointer
                                };
                                Messenger.Default.Send(message);
                                gCHandle.Dispose();
                            }
                        }
                        gCHandle.Dispose();
                    }
                    else
                    {
                        if (!connectedDevice.LOCKED)
                        {
                            GCHandleProvider gCHandle = new GCHandleProvider(connectedDevice.UID);
                            var message = new NotificationMessage
                            {
                                MsgName = "TrayPause",
                                MsgType = NotificationMessage.eMsgType.eString,
                                MsgContent = gCHandle.Pointer
                            };
                            Messenger.Default.Send(message);
                            gCHandle.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends TrayStop for the matching unlocked device when its current state is Playing or
        /// Paused. A stopped device, or a tag without the stop key, produces no message.
        /// </summary>
        private void OnItemStopClick(object sender, EventArgs e)
        {
            var device = (ToolStripMenuItem)sender;
            Tuple<int?, string, string> deviceinfo = (Tuple<int?, string, string>)device.Tag;

            _connected = MyBeamOpClient.Connected;
            if (_connected != null)
            {
                var connectedDevice = _connected.ConnectedList.Where(i => (i.IP == deviceinfo.Item3)).FirstOrDefault();

                if (connectedDevice != null)
                {
                    if (deviceinfo.Item2 == stopIconSource)
                    {
                        GCHandleProvider gCHandle = new GCHandleProvider(connectedDevice.UID);
                        if (!connectedDevice.LOCKED)
                        {
                            if (connectedDevice.STATE == (byte)ManagedDeviceState.eManagedDeviceStatePlaying)
                            {
                                var message = new NotificationMessage
                                {
                                    MsgName = "TrayStop",
                                    MsgType = NotificationMessage.eMsgType.eString,
                                    MsgContent = gCHandle.Pointer
                                };
                                Messenger.Default.Send(message);
                                gCHandle.Dispose();
                            }
                            else if (connectedDevice.STATE == (byte)ManagedDeviceState.eManagedDeviceStatePaused)
                            {
                                var message = new NotificationMessage
                                {
                                    MsgName = "TrayStop",
                                    MsgType = NotificationMessage.eMsgType.eString,
                                    MsgContent = gCHandle.Pointer
                                };
                                Messenger.Default.Send(message);
                                gCHandle.Dispose();
                            }
                        }
                        gCHandle.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Sends TrayMute or TrayUnmute according to the key stored in the tag when the menu was
        /// built, not the device's current MUTED flag. A locked device, or a key that matches
        /// neither icon, gets nothing.
        /// </summary>
        private void OnItemMuteClick(object sender, EventArgs e)
        {
            var device = (ToolStripMenuItem)sender;
            Tuple<int?, string, string> deviceinfo = (Tuple<int?, string, string>)device.Tag;

            _connected = MyBeamOpClient.Connected;
            if (_connected != null)
            {
                var connectedDevice = _connected.ConnectedList.Where(i => (i.IP == deviceinfo.Item3)).FirstOrDefault();

                if (connectedDevice != null)
                {
                    if (!connectedDevice.LOCKED)
                    {
                        if (deviceinfo.Item2 == muteIconSource)
                        {
                            GCHandleProvider gCHandle = new GCHandleProvider(connectedDevice.UID);
                            var message = new NotificationMessage
                            {
                                MsgName = "TrayMute",
                                MsgType = NotificationMessage.eMsgType.eString,
                                MsgContent = gCHandle.Pointer
                            };
                            Messenger.Default.Send(message);
                            gCHandle.Dispose();
                        }
                        else if (deviceinfo.Item2 == unmuteIconSource)
                        {
                            GCHandleProvider gCHandle = new GCHandleProvider(connectedDevice.UID);
                            var message = new NotificationMessage
                            {
                                MsgName = "TrayUnmute",
                                MsgType = NotificationMessage.eMsgType.eString,
                                MsgContent = gCHandle.Pointer
                            };
                            Messenger.Default.Send(message);
                            gCHandle.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the message from the device's current layout and ignores the tag's Item2: a
        /// device not in full layout gets TrayFScreen and one in full layout gets TrayUFScreen.
        /// Locked devices get nothing.
        /// </summary>
        private void OnItemFScreenClick(object sender, EventArgs e)
        {
            var device = (ToolStripMenuItem)sender;
            Tuple<int?, string, string> deviceinfo = (Tuple<int?, string, string>)device.Tag;

            _connected = MyBeamOpClient.Connected;
            if (_connected != null)
            {
                var connectedDevice = _connected.ConnectedList.Where(i => (i.IP == deviceinfo.Item3)).FirstOrDefault();

                if (connectedDevice != null)
                {
                    if (!connectedDevice.LOCKED)
                    {
                        if (connectedDevice.STREAM_LAYOUT_POSITION != (int)ManagedStreamLayoutPosition.BEAMOP_POSITION_FULL)
                        {
                            GCHandleProvider gCHandle = new GCHandleProvider(connectedDevice.UID);
                            var message = new NotificationMessage
                            {
                                MsgName = "TrayFScreen",
                                MsgType = NotificationMessage.eMsgType.eString,
                                MsgContent = gCHandle.Pointer
                            };
                            Messenger.Default.Send(message);
                            gCHandle.Dispose();
                        }
                        else
                        {
                            GCHandleProvider gCHandle = new GCHandleProvider(connectedDevice.UID);
                            var message = new NotificationMessage
                            {
                                MsgName = "TrayUFScreen",
                                MsgType = NotificationMessage.eMsgType.eString,
                                MsgContent = gCHandle.Pointer
                            };
                            Messenger.Default.Send(message);
                            gCHandle.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// NotifyIcon opens its menu by itself only on right-click. Calling its non-public
        /// ShowContextMenu through reflection opens the menu on a left click too, at the same
        /// position.
        /// </summary>
        private void OpenMenuClick(object sender, MouseEventArgs eventArgs)
        {
            if ((eventArgs.Button == System.Windows.Forms.MouseButtons.Left) || (eventArgs.Button == System.Windows.Forms.MouseButtons.Right))
            {
                MethodInfo mi = typeof(NotifyIcon).GetMethod("ShowContextMenu", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(_notifyIcon, null);
            }
        }

        /// <summary>
        /// Raises OpenSelected for XAML handlers, then finds the MainWindow, shows it if hidden,
        /// restores it from minimized and activates it.
        /// </summary>
        private void OpenItemOnClick(object sender, EventArgs eventArgs)
        {
            RaiseEvent(new RoutedEventArgs(OpenSelectedEvent));
            var window = Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w is MainWindow) as MainWindow;
            if (!window.IsVisible)
            {
                window.Show();
            }

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            window.Activate();
            window.ShowInTaskbar = true;
            // Setting Topmost and then clearing it brings the window in front of other
            // applications without leaving it always on top.
            window.Topmost = true;  // important
            window.Topmost = false; // important
            window.Focus();         // important
        }

        /// <summary>
        /// Only raises ExitSelected; the host decides whether to shut down. When the application
        /// exits, the Exit handler registered in the constructor disposes the icon.
        /// </summary>
        private void ExitItemOnClick(object sender, EventArgs eventArgs)
        {

            RaiseEvent(new RoutedEventArgs(ExitSelectedEvent));
        }

        /// <summary>
        /// Called synchronously for every NotificationMessage on the default messenger, including
        /// those sent by this class's click handlers. It reads MsgContent as a GCHandle.
        /// </summary>
        private void HandleMessage(NotificationMessage msgobj)
        {
            GCHandle ptr = (GCHandle)msgobj.MsgContent;
        }
    }
}
