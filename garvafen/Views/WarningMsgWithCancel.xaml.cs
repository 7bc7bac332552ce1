/*
 * Shows a modal message with an icon and OK and Cancel buttons, reporting the choice through
 * DialogResult: true for OK, false for Cancel or Escape. The constructor attaches load and closing
 * handlers, builds the XAML tree and sets the text and localized labels. It then picks the icon
 * from the message type and loads it from a relative resource URI. When the text canvas grows
 * taller after the first layout, the window height and the icon and canvas margins step up
 * together.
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
    /// Interaction logic for WarningMsgWithCancel.xaml
    /// </summary>
    public partial class WarningMsgWithCancel : Window
    {
        public string ImagePath { get; set; }

        public WarningMsgWithCancel(WarningMsgWinType type, string strErr, Window owner)
        {
            Owner = owner;
            Loaded += WarningMsgDialog_Loaded;
            Closing += WarningMsgDialog_Closing;
            InitializeComponent();

            Size size = MeasureString(strErr);

            MsgContent.Text = strErr;
            this.btnDialogOk.Content = (string)Application.Current.FindResource("OK");
            this.btnDialogCancel.Content = (string)Application.Current.FindResource("CANCEL");

            // For the OK type only the icon stays visible: the text is collapsed, the window drops
            // to 122 high and the icon margin is set, while the buttons keep their XAML layout.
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
            }
            else if (type == WarningMsgWinType.Error)
            {
                ImagePath = "/wivia R+;component/Resources/msg_dlg_err.png";
            }
            else
            {
                ImagePath = "/wivia R+;component/Resources/msg_dlg_warn.png";
            }

            Uri resourceUri = new Uri(this.ImagePath, UriKind.Relative);
            this.MsgTypeImg.Source = new BitmapImage(resourceUri);
        }

        private void WarningMsgDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Centres on the owner, e.g. owner Left 0 and Width 1000 with a dialog 400 wide gives
            // Left = 0 + (1000 - 400) / 2 = 300.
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

        private void btnDialogCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes a window shown with ShowDialog and makes ShowDialog return false; Escape also
            // ends up here.
            this.DialogResult = false;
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
                // The first layout pass reports a previous size of 0,0 and is skipped.
                if (e.PreviousSize == Size.Parse("0,0"))
                {
                    return;
                }
                if (e.PreviousSize == e.NewSize)
                {
                    return;
                }

                // Keeps the icon bottom margin 46 below the window height: a canvas 20 high falls
                // in the >16 band, giving height 173 and icon bottom 127. Only the icon and canvas
                // are moved, so the buttons keep their XAML positions, and heights of 16 or less
                // change nothing.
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
                    }
                }
            }
            finally { e.Handled = true; }

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+F4 arrives as Key.System with SystemKey F4; it finds the first open MainWindow
            // and closes that rather than only this dialog.
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                MainWindow parent = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                parent.Close();
            }
            else if (e.Key == Key.Escape)
            {
                // Goes through the Cancel handler so Escape gives DialogResult false exactly as
                // the Cancel button does; that handler ignores its arguments, so nulls are passed.
                btnDialogCancel_Click(null, null);
            }
        }
    }
}
