/*
 * Shows a modal confirmation asking whether to quit, with localized quit and cancel buttons whose
 * choice is returned through DialogResult. The constructor attaches load and closing handlers,
 * builds the XAML tree and sets the message. On load, the dialog centres itself over its owner.
 * When the text canvas grows taller after the first layout, the window height and canvas margins
 * step up in 16-unit bands.
 */
using garvafen.ViewModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace garvafen.Views
{
    /// <summary>
    /// Interaction logic for WarningExitWindow.xaml
    /// </summary>
    public partial class WarningExitWindow : Window
    {
        public WarningExitWindow(string strErr, Window owner)
        {
            Owner = owner;
            Loaded += WarningExitWindow_Loaded;
            Closing += WarningExitWindow_Closing;
            // Handlers are attached first, but MsgContent and the buttons exist only after this
            // call, so text and resource lookups must follow it.
            InitializeComponent();

            Size size = MeasureString(strErr);

            MsgContent.Text = strErr;
            // FindResource throws if the key is missing from application resources, and the cast
            // requires the resource to be a string.
            this.btnDialogOk.Content = (string)Application.Current.FindResource("TRAY_MENU_QUITAPP");
            this.btnDialogCancel.Content = (string)Application.Current.FindResource("CANCEL");
        }

        private void WarningExitWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Centres on the owner, e.g. owner Left 100 and Width 800 with a dialog 300 wide gives
            // Left = 100 + (800 - 300) / 2 = 350; Top is then lifted 15 units above centre.
            Left = Owner.Left + (Owner.Width - this.ActualWidth) / 2;
            Top = Owner.Top + (Owner.Height - this.ActualHeight) / 2 - 15;
        }

        private void WarningExitWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Loaded -= WarningExitWindow_Loaded;
            Closing -= WarningExitWindow_Closing;
        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            // When shown with ShowDialog, setting DialogResult closes the window and makes
            // ShowDialog return true, meaning quit.
            this.DialogResult = true;
        }

        private void btnDialogCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        Size MeasureString(string candidate)
        {
            // Measures the text with MsgContent's font settings; no maximum width is set, so it
            // does not wrap and only explicit line breaks add height.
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
                // The first layout reports a previous size of 0,0 and is skipped, so the XAML
                // layout holds until a later resize.
                if (e.PreviousSize == Size.Parse("0,0"))
                {
                    return;
                }
                if (e.PreviousSize == e.NewSize)
                {
                    return;
                }

                // Keeps the canvas bottom margin 87 below the window height: a canvas 40 high
                // falls in the >32 band, giving height 206 and bottom 119; heights of 16 or less
                // change nothing.
                if (e.HeightChanged)
                {
                    if (e.NewSize.Height > 48)
                    {
                        this.Height = 222;
                        this.Canvas.Margin = new Thickness()
                        {
                            Left = 16,
                            Top = 47,
                            Right = 16,
                            Bottom = 135
                        };
                    }
                    else if (e.NewSize.Height > 32)
                    {
                        this.Height = 206;
                        this.Canvas.Margin = new Thickness()
                        {
                            Left = 16,
                            Top = 47,
                            Right = 16,
                            Bottom = 119
                        };
                    }
                    else if (e.NewSize.Height > 16)
                    {
                        this.Height = 190;
                        this.Canvas.Margin = new Thickness()
                        {
                            Left = 16,
                            Top = 47,
                            Right = 16,
                            Bottom = 103
                        };
                    }
                }
            }
            finally { e.Handled = true; }

        }
    }
}
