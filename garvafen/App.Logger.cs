/*
 * The program-wide logger: App.Logger is a handler that callers invoke with a
 * SharedLogger.NotificationEventArgs (a text and a level: below 0 a warning, otherwise
 * information); it writes the text to the application's trace source (AppTraceSources).
 */
using garvafen.Model;
using System;
using System.Diagnostics;

namespace garvafen
{
    public static class SharedLogger
    {
        public class NotificationEventArgs : EventArgs
        {
            public string Notification { get; set; }
            public int Level { get; set; }
        }
    }

    public partial class App
    {
        public static EventHandler<SharedLogger.NotificationEventArgs> Logger { get; } = WriteLog;

        private static void WriteLog(object sender, SharedLogger.NotificationEventArgs e)
        {
            TraceSource source = AppTraceSources.Instance.AppSource;
            if (e.Level < 0)
            {
                source.TraceWarning(e.Notification);
            }
            else
            {
                source.TraceInformation(e.Notification);
            }
            source.Flush();
        }
    }
}
