/*
 * Asks for the login code a receiver shows before it accepts a connection. The caller's callback
 * gets the entered code on OK, or "@" on Cancel or Escape, which the card takes as giving up the
 * connection. DialogResult is true for OK and false otherwise. The status text (e.g. a wrong code
 * message from the previous try) shows under the box. After timeout seconds the dialog closes
 * without calling back, as the receiver stops waiting then and reports the timeout itself; a
 * timeout of 0 keeps it open. The window has no close box, so Close() from the card's view model
 * (on a failed login) also ends it without calling back. OK and Cancel also tell the cards the
 * code and the result ("LoginCode", "LoginCodeDlgResult").
 */
using garvafen.Model;
using Messenger = GalaSoft.MvvmLight.Messaging.Messenger;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace garvafen.Views
{
    /// <summary>
    /// Interaction logic for LoginCodeDialog.xaml
    /// </summary>
    public partial class LoginCodeDialog : Window
    {
        private readonly Action<string> _callback;
        private readonly DispatcherTimer _timeoutTimer;

        public LoginCodeDialog(Action<string> callback, string status, Window owner, string deviceName, uint timeout)
        {
            InitializeComponent();

            _callback = callback;
            Owner = owner;
            DeviceName.Text = deviceName;
            Status.Text = status;
            Status.Visibility = string.IsNullOrEmpty(status) ? Visibility.Collapsed : Visibility.Visible;

            if (timeout > 0)
            {
                _timeoutTimer = new DispatcherTimer();
                _timeoutTimer.Interval = TimeSpan.FromSeconds(timeout);
                _timeoutTimer.Tick += (sender, args) =>
                {
                    _timeoutTimer.Stop();
                    DialogResult = false;
                };
                _timeoutTimer.Start();
                Closed += (sender, args) => _timeoutTimer.Stop();
            }

            Loaded += (sender, args) => CodeInput.Focus();
        }

        private void CodeInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnOk.IsEnabled = CodeInput.Text.Length > 0;
        }

        private static void SendNotificationMessage(object target, string msgName, NotificationMessage.eMsgType msgType)
        {
            using (GCHandleProvider provider = new GCHandleProvider(target))
            {
                Messenger.Default.Send(new NotificationMessage { MsgName = msgName, MsgType = msgType, MsgContent = provider.Pointer });
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SendNotificationMessage(CodeInput.Text, "LoginCode", NotificationMessage.eMsgType.eString);
            SendNotificationMessage(true, "LoginCodeDlgResult", NotificationMessage.eMsgType.eBoolean);
            _callback(CodeInput.Text);
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SendNotificationMessage("@", "LoginCode", NotificationMessage.eMsgType.eString);
            SendNotificationMessage(false, "LoginCodeDlgResult", NotificationMessage.eMsgType.eBoolean);
            _callback("@");
            DialogResult = false;
        }
    }
}
