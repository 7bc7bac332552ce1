/*
 * Settings dialog owned by the window passed in. It exposes UpgradeState and VCOption as
 * dependency properties bound two-way to same-named properties of its data context.
 * TriggerUpgradeState and TriggerVCOption set them, and the bindings push those values back to the
 * source. Alt+F4 closes the main window, while Escape closes only this dialog. Its DataContext is a
 * new SettingViewModel; the handlers below pass Closing to its ClosingCommand and the focus changes
 * of the display-name box and the Favorites and About tabs to its Notify... commands.
 */
using garvafen.ViewModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace garvafen.Views
{
    /// <summary>
    /// Interaction logic for SettingWindow.xaml
    /// </summary>
    public partial class SettingWindow : Window, INotifyPropertyChanged
    {
        private readonly SettingViewModel _viewModel;

        public SettingWindow(Window owner)
        {
            // CenterOwner in the markup uses this owner to place the dialog.
            this.Owner = owner;

            _viewModel = new SettingViewModel();
            DataContext = _viewModel;
            InitializeComponent();
            
            this.SetBinding(UpgradeStateProperty, new Binding("UpgradeState") { Mode = BindingMode.TwoWay });
            this.SetBinding(VCOptionProperty, new Binding("VCOption") { Mode = BindingMode.TwoWay });
            
            

        }
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;



        /// <summary>
        /// Defaults to 0, and TriggerUpgradeState only ever sets it to 1.
        /// </summary>
        public static readonly DependencyProperty UpgradeStateProperty =
            DependencyProperty.Register("UpgradeState",
                typeof(int), typeof(SettingWindow),
                new PropertyMetadata(0));

        public int UpgradeState
        {
            get => (int)GetValue(UpgradeStateProperty);
            set => SetValue(UpgradeStateProperty, value);
        }



        public static readonly DependencyProperty VCOptionProperty =
            DependencyProperty.Register("VCOption",
                typeof(bool), typeof(SettingWindow),
                new PropertyMetadata(false));

        public bool VCOption
        {
            get => (bool)GetValue(VCOptionProperty);
            set => SetValue(VCOptionProperty, value);
        }




        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _viewModel.ClosingCommand.Run(e);
        }

        private void DispNameInput_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _viewModel.NotifyFocusedReceived.Run();
        }

        private void DispNameInput_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _viewModel.NotifyFocusedLost.Run();
        }

        private void TabFavorite_GotFocus(object sender, RoutedEventArgs e)
        {
            _viewModel.NotifyTabFavFocusedReceived.Run();
        }

        private void TabAbout_GotFocus(object sender, RoutedEventArgs e)
        {
            _viewModel.NotifyTabAboutFocusedReceived.Run();
        }

        public void TriggerUpgradeState()
        {
            UpgradeState = 1;
        }
        public void TriggerVCOption(bool value)
        {
            VCOption = value;
        }

        /// <summary>
        /// Alt+F4 reaches WPF as Key.System with SystemKey F4, and closes the first MainWindow
        /// found rather than this dialog.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.System && e.SystemKey == Key.F4)
            {
                // Menu: From My_MainWindow.xaml
                
                var mw = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

                mw.Close();

            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
            
        }
    }
}
