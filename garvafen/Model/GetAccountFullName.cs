/*
 * The name of the user logged on to this session, asked of Windows Terminal Services for the
 * current session; the process's user name when that fails or gives nothing.
 */
using System;
using System.Runtime.InteropServices;

namespace garvafen.Model
{
    public static class GetAccountFullName
    {
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;
        private const int WTS_CURRENT_SESSION = -1;
        private const int WTSUserName = 5;

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, int wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        public static string GetUserNameFromWTS()
        {
            string userName = null;
            try
            {
                if (WTSQuerySessionInformation(WTS_CURRENT_SERVER_HANDLE, WTS_CURRENT_SESSION, WTSUserName, out IntPtr buffer, out int bytes))
                {
                    userName = Marshal.PtrToStringUni(buffer);
                    WTSFreeMemory(buffer);
                }
            }
            catch (Exception)
            {
                // wtsapi32 is missing (not Windows): fall back below.
            }

            if (string.IsNullOrEmpty(userName))
            {
                userName = Environment.UserName;
            }
            return userName;
        }
    }
}
