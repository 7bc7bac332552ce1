/*
 * Writes the IPC service's log lines to the application's trace source.
 */
using garvafen.Model;

namespace garvafen.ViewModel
{
    public class LogUtils
    {
        public void InfoLog(string message)
        {
            AppTraceSources.Instance.AppSource.WriteLine(message);
        }

        public void WarningLog(string message)
        {
            AppTraceSources.Instance.AppSource.TraceWarning(message);
        }

        public void ErrorLog(string message)
        {
            AppTraceSources.Instance.AppSource.TraceError(message);
        }
    }
}
