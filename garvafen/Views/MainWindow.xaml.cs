/*
 * The main window. It makes a MainViewModel as its DataContext and passes the window events that the
 * view model handles as commands on to them: Loaded to WindowLoaded (whose CanExecute restores the
 * saved placement), Closing to ClosingCommand (which either hides to the tray or closes the app), a
 * press on the window outside the controls to MainUIMouseDown and text changes of the search box to
 * FilterTextChangedCommand, and the tray icon's OpenSelected / ExitSelected to NotifyIconOpenCommand /
 * NotifyIconExitCommand. The search box's keyboard focus is kept in IsSearchFocused, which hides
 * the watermark while the box has focus. The list's ScrollChanged shows the move-to-top button
 * (IsShowMoveToTop) while the list is scrolled down.
 */
using garvafen.ViewModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace garvafen.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel;

        public MainWindow()
        {
            _viewModel = new MainViewModel();
            DataContext = _viewModel;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.WindowLoaded.Run();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _viewModel.ClosingCommand.Run(e);
        }

        private void MainUI_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.MainUIMouseDown.Run();
            Keyboard.ClearFocus();
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _viewModel.FilterTextChangedCommand.Run();
        }

        private void NotifyIcon_OpenSelected(object sender, RoutedEventArgs e)
        {
            _viewModel.NotifyIconOpenCommand.Run();
        }

        private void NotifyIcon_ExitSelected(object sender, RoutedEventArgs e)
        {
            _viewModel.NotifyIconExitCommand.Run();
        }

        private void SearchBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _viewModel.IsSearchFocused = true;
        }

        private void SearchBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _viewModel.IsSearchFocused = false;
        }

        private void ScrollMainUI_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            _viewModel.IsShowMoveToTop = e.VerticalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
