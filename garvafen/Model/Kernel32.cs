/*
 * kernel32 calls and the constants and structures that go with the WM_COPYDATA and
 * WM_POWERBROADCAST messages. CopyDataStruct carries the text sent to a running instance; its
 * lpData is allocated with LocalAlloc and Dispose frees it with LocalFree.
 */
using System;
using System.Runtime.InteropServices;

namespace garvafen.Model
{
    public static class Kernel32
    {
        public const int WM_COPYDATA = 0x004A;
        public const int WM_SIZE = 0x0005;
        public const int WM_GETICON = 0x007F;
        public const int WM_POWERBROADCAST = 0x0218;
        public const int PBT_POWERSETTINGCHANGE = 0x8013;

        public static Guid GUID_CONSOLE_DISPLAY_STATE = new Guid("6fe69556-704a-47a0-8f24-c28d936fda47");

        [StructLayout(LayoutKind.Sequential)]
        public struct CopyDataStruct : IDisposable
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;

            public void Dispose()
            {
                if (lpData != IntPtr.Zero)
                {
                    LocalFree(lpData);
                    lpData = IntPtr.Zero;
                }
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LocalAlloc(uint uFlags, nint uBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool AllocConsole();
    }
}
