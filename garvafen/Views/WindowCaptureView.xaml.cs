/*
 * Hosts the picker for the screen or application window to capture, exposing a page index, a
 * client ID and a connection status as dependency properties. The constructor sets the owner,
 * builds the XAML tree, takes a new WindowCaptureViewModel as DataContext and binds each property
 * TwoWay to a same-named path on it. It then assigns the client ID and status passed in. Closing
 * runs the view model's WindowClosing and reports the dialog result. Alt+F4 closes the main
 * application window.
 */
using garvafen.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace garvafen.Views
{
    public partial class WindowCaptureView : Window
    {
        public static readonly DependencyProperty PageProperty =
            DependencyProperty.Register("Page", typeof(int), typeof(WindowCaptureView), new PropertyMetadata(0));


        /// <summary>
        /// Registered under the name CID, matching its binding path and CLR wrapper; the default is
        /// cast to uint because metadata defaults must match the registered type exactly.
        /// </summary>
        public static readonly DependencyProperty ClientIDProperty =
           DependencyProperty.Register("CID", typeof(uint), typeof(WindowCaptureView), new PropertyMetadata((uint)0));

        public static DependencyProperty ClientConnectStatusProperty =
           DependencyProperty.Register("ConnectStatus", typeof(string), typeof(WindowCaptureView), new PropertyMetadata(string.Empty));


        public WindowCaptureView(Window owner, uint cid, string strConnectStatue)
        {
            Owner = owner;
            try
            {
                InitializeComponent();
                DataContext = new WindowCaptureViewModel();

                string myPropertyName = "Page";
                // The binding has no Source, so the path resolves against the DataContext, and
                // TwoWay lets values flow back to it.
                var myBinding = new Binding(myPropertyName)
                {
                    Mode = BindingMode.TwoWay
                };
                this.SetBinding(WindowCaptureView.PageProperty, myBinding);

                string myPropertyCID = "CID";
                var myBindingCID = new Binding(myPropertyCID)
                {
                    Mode = BindingMode.TwoWay
                };
                this.SetBinding(WindowCaptureView.ClientIDProperty, myBindingCID);
                // Set after the binding is attached; with a TwoWay binding, setting the target
                // also writes the value to the bound source once one resolves.
                CID = cid;

                string myPropertyConnectStatus = "ConnectStatus";
                var myBindingConnectStatus = new Binding(myPropertyConnectStatus)
                {
                    Mode = BindingMode.TwoWay
                };
                this.SetBinding(WindowCaptureView.ClientConnectStatusProperty, myBindingConnectStatus);
                ConnectStatus = strConnectStatue;

            }
            catch (Exception)
            {
                // Any exception during setup ends the constructor quietly, so the window can exist
                // without some bindings or values set.
                return;
            }

        }


        public int Page
        {
            get { return (int)GetValue(PageProperty); }
            set { SetValue(PageProperty, value); }
        }

        public uint CID
        {
            get { return (uint)GetValue(ClientIDProperty); }
            set { SetValue(ClientIDProperty, value); }
        }

        public string ConnectStatus
        {
            get { return (string)GetValue(ClientConnectStatusProperty); }
            set { SetValue(ClientConnectStatusProperty, value); }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as WindowCaptureViewModel)?.WindowClosing.Execute(null);
            DialogResult = true;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.System && e.SystemKey == Key.F4)
            {
                // Alt+F4 arrives as Key.System with SystemKey F4; it closes the first open
                // MainWindow instead of only this window.
                MainWindow parent = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
                parent.Close();
            }
        }
    }
}
