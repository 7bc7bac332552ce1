/*
 * Shows a modal message with an icon and a single OK button, choosing the icon and layout from the
 * message type. The constructor attaches load and closing handlers, builds the XAML tree, sets the
 * text and the localized button label, then loads the icon from a relative resource URI. When the
 * text canvas later grows taller, the canvas handler resizes the window and moves the icon and
 * button together. Escape closes the dialog, while Alt+F4 closes the main application window.
 */
using garvafen.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace garvafen.Views
{
    /// <summary>
    /// Interaction logic for WarningMsg.xaml
    /// </summary>
    public partial class WarningMsg : Window
    {
        /// <summary>
        /// Holds the relative resource path of the icon chosen in the constructor; it is read back
        /// once to build the image URI.
        /// </summary>
        public string ImagePath { get; set; }

        public WarningMsg(WarningMsgWinType type, string strErr, Window owner)
        {
            Owner = owner;
            Loaded += WarningMsgDialog_Loaded;
            Closing += WarningMsgDialog_Closing;
            InitializeComponent();

            Size size = MeasureString(strErr);

            MsgContent.Text = strErr;
            this.btn_OK.Content = (string)Application.Current.FindResource("OK");

            // The OK type shows only the icon and button: the text is collapsed, the window
            // shrinks to 122 high, and the icon and button margins are set to fit that height.
            if (type == WarningMsgWinType.OK)
            {
                ImagePath = "/wivia R+;component/Resources/msg_dlg_ok.png";

                this.MsgContent.Visibility = Visibility.Collapsed;
                this.Height = 122;
                this.MsgTypeImg.Margin = new Thickness()
                {
                    Left = 123,
                    Top = 23,
                    Right = 122,
                    Bottom = 76
                };
                this.btn_OK.Margin = new Thickness()
                {
                    Left = 106,
                    Top = 74,
                    Right = 106,
                    Bottom = 22
                };
            }
            else if (type == WarningMsgWinType.Error)
            {
                ImagePath = "/wivia R+;component/Resources/msg_dlg_err.png";
            }
            else
            {
                ImagePath = "/wivia R+;component/Resources/msg_dlg_warn.png";
            }

            // Every branch above sets ImagePath, so the URI is always built from a non-null path;
            // UriKind.Relative resolves it against the application's resources.
            Uri resourceUri = new Uri(this.ImagePath, UriKind.Relative);
            this.MsgTypeImg.Source = new BitmapImage(resourceUri);
        }

        private void WarningMsgDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Centres on the owner from the owner's position and size and this window's rendered
            // size, e.g. owner Top 50 and Height 600 with a dialog 200 high gives Top = 50 + (600
            // - 200) / 2 = 250.
            Left = Owner.Left + (Owner.Width - this.ActualWidth) / 2;
            Top = Owner.Top + (Owner.Height - this.ActualHeight) / 2;
        }

        private void WarningMsgDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Detaches the handlers attached in the constructor so neither runs again for this
            // instance.
            Loaded -= WarningMsgDialog_Loaded;
            Closing -= WarningMsgDialog_Closing;
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            // For a window shown with ShowDialog, this closes it and makes ShowDialog return true.
            this.DialogResult = true;
        }

        Size MeasureString(string candidate)
        {
            // Uses MsgContent's font settings with no maximum width, so the text is measured
            // without wrapping.
            var formattedText = new FormattedText(
               candidate,
               CultureInfo.CurrentCulture,
               MsgContent.FlowDirection,
               new Typeface(MsgContent.FontFamily, MsgContent.FontStyle, MsgContent.FontWeight, MsgContent.FontStretch),
               MsgContent.FontSize,
               Brushes.White,
               new NumberSubstitution(),
               TextFormattingMode.Display);

            return new Size(formattedText.Width, formattedText.Height);
        }

        private void Canvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The first layout pass reports a previous size of 0,0 and is skipped, leaving the
                // layout chosen in the constructor.
                if (e.PreviousSize == Size.Parse("0,0"))
                {
                    return;
                }
                if (e.PreviousSize == e.NewSize)
                {
                    return;
                }

                // Each band sets the window height and keeps the icon bottom margin 46 below it
                // and the button top margin 48 below it, so a canvas 50 high gives height 205,
                // icon bottom 159 and button top 157. The canvas margins are the same in every
                // band, and heights of 16 or less leave the layout unchanged.
                if (e.HeightChanged)
                {
                    if (e.NewSize.Height > 48)
                    {
                        this.Height = 205;
                        this.MsgTypeImg.Margin = new Thickness()
                        {
                            Left = 123,
                            Top = 23,
                            Right = 122,
                            Bottom = 159
                        };
                        this.Canvas.Margin = new Thickness()
                        {
                            Left = 32,
                            Top = 57,
                            Right = 32,
                            Bottom = 72
                        };
                        this.btn_OK.Margin = new Thickness()
                        {
                            Left = 106,
                            Top = 157,
                            Right = 106,
                            Bottom = 23
                        };
                    }
                    else if (e.NewSize.Height > 32)
                    {
                        this.Height = 189;
                        this.MsgTypeImg.Margin = new Thickness()
                        {
                            Left = 123,
                            Top = 23,
                            Right = 122,
                            Bottom = 143
                        };
                        this.Canvas.Margin = new Thickness()
                        {
                            Left = 32,
                            Top = 57,
                            Right = 32,
                            Bottom = 72
                        };
                        this.btn_OK.Margin = new Thickness()
                        {
                            Left = 106,
                            Top = 141,
                            Right = 106,
                            Bottom = 23
                        };
                    }
                    else if (e.NewSize.Height > 16)
                    {
                        this.Height = 173;
                        this.MsgTypeImg.Margin = new Thickness()
                        {
                            Left = 123,
                            Top = 23,
                            Right = 122,
                            Bottom = 127
                        };
                        this.Canvas.Margin = new Thickness()
                        {
                            Left = 32,
                            Top = 57,
                            Right = 32,
                            Bottom = 72
                        };
                        this.btn_OK.Margin = new Thickness()
                        {
                            Left = 106,
                            Top = 125,
                            Right = 106,
                            Bottom = 23
                        };
                    }
                }
            }
            finally { e.Handled = true; }

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with SystemKey F4; rather than closing only this
            // dialog, it finds the first open MainWindow and closes that.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                MainWindow parent = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                parent.Close();
            }
            else if (e.Key == Key.Escape)
            {
                // Escape closes without setting DialogResult, unlike the OK button.
                Close();
            }
        }
    }
}
