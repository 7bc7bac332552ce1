/*
 * A hidden top-level window that only receives messages (WM_COPYDATA from another instance,
 * WM_POWERBROADCAST for the registered power settings) and hands each one to WndProcCalled
 * before the default handling.
 */
using System;
using System.Windows.Forms;

namespace garvafen.Views
{
    public class SpongeWindow : NativeWindow
    {
        public event EventHandler<Message> WndProcCalled;

        public SpongeWindow()
        {
            CreateHandle(new CreateParams());
        }

        protected override void WndProc(ref Message m)
        {
            WndProcCalled?.Invoke(this, m);
            base.WndProc(ref m);
        }
    }
}
