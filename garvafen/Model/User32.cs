/*
 * user32 calls for finding, showing and capturing windows, sending WM_COPYDATA to another
 * instance and registering for display power notifications, plus a few helpers built on them:
 * GetChildWindows lists the child windows of a window (the top-level windows for IntPtr.Zero),
 * GetDisplayScaleFactor gives a window's DPI as a factor of 96, IsForegroundFullScreen and
 * GetFullScreenHandle look at whether the foreground window covers its whole monitor, and
 * SavePlacement/ApplyPlacement keep a window's placement in windows.pos in the app's folder
 * under Documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;

namespace garvafen.Model
{
    public static class User32
    {
        public enum GetWindow_Cmd : uint
        {
            GW_HWNDFIRST = 0,
            GW_HWNDLAST = 1,
            GW_HWNDNEXT = 2,
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
            GW_CHILD = 5,
            GW_ENABLEDPOPUP = 6
        }

        public enum WindowsMessages : uint
        {
            WM_COPYDATA = 0x004A,
            WM_GETICON = 0x007F,
            WM_POWERBROADCAST = 0x0218
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, nint wParam, ref Kernel32.CopyDataStruct lParam);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(HandleRef hWnd, int nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref RECT lpRect);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetClassLong")]
        private static extern uint GetClassLong32(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "GetClassLongPtr")]
        private static extern IntPtr GetClassLong64(IntPtr hWnd, int nIndex);

        public static IntPtr GetClassLongPtr(IntPtr hWnd, int nIndex)
        {
            return IntPtr.Size > 4 ? GetClassLong64(hWnd, nIndex) : new IntPtr(GetClassLong32(hWnd, nIndex));
        }

        [DllImport("user32.dll")]
        public static extern IntPtr LoadIcon(IntPtr hInstance, IntPtr lpIconName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PrintWindow(IntPtr hwnd, IntPtr hDC, uint nFlags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid PowerSettingGuid, int Flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// The child windows of a window; with IntPtr.Zero, the top-level windows
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            List<IntPtr> result = new List<IntPtr>();
            EnumChildWindows(parent, (hWnd, lParam) =>
            {
                result.Add(hWnd);
                return true;
            }, IntPtr.Zero);
            return result;
        }

        /// <summary>
        /// The DPI of the window's device context relative to 96 DPI (1.0 = 100%)
        /// </summary>
        public static float GetDisplayScaleFactor(IntPtr hWnd)
        {
            IntPtr hdc = GetWindowDC(hWnd);
            int dpi = GDI32.GetDeviceCaps(hdc, GDI32.LOGPIXELSX);
            ReleaseDC(hWnd, hdc);
            return dpi / 96f;
        }

        /// <summary>
        /// Whether the foreground window (other than the desktop and the shell) covers its whole monitor
        /// </summary>
        public static bool IsForegroundFullScreen()
        {
            return IsFullScreen(GetForegroundWindow());
        }

        /// <summary>
        /// Finds a full-screen foreground window, other than hWnd, that belongs to hWnd's process
        /// (e.g. a slide show opened by the shared application)
        /// </summary>
        public static bool GetFullScreenHandle(IntPtr hWnd, out IntPtr fullScreenHandle)
        {
            IntPtr foreground = GetForegroundWindow();
            GetWindowThreadProcessId(hWnd, out uint pid);
            GetWindowThreadProcessId(foreground, out uint foregroundPid);

            bool found = foreground != hWnd && pid == foregroundPid && IsFullScreen(foreground);
            fullScreenHandle = found ? foreground : IntPtr.Zero;
            return found;
        }

        private static bool IsFullScreen(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero || hWnd == GetDesktopWindow() || hWnd == GetShellWindow())
            {
                return false;
            }

            RECT rect = new RECT();
            GetWindowRect(hWnd, ref rect);
            MONITORINFO info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            if (!GetMonitorInfo(MonitorFromWindow(hWnd, MONITOR_DEFAULTTONEAREST), ref info))
            {
                return false;
            }

            return rect.left <= info.rcMonitor.left && rect.top <= info.rcMonitor.top
                && rect.right >= info.rcMonitor.right && rect.bottom >= info.rcMonitor.bottom;
        }

        private static string PlacementPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName.Replace(" ", string.Empty)),
                "windows.pos");

        /// <summary>
        /// Writes the window's placement to windows.pos
        /// </summary>
        public static void SavePlacement(IntPtr hWnd)
        {
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT { length = Marshal.SizeOf(typeof(WINDOWPLACEMENT)) };
            if (!GetWindowPlacement(hWnd, ref placement))
            {
                return;
            }

            using (FileStream stream = File.Create(PlacementPath))
            {
                new XmlSerializer(typeof(WINDOWPLACEMENT)).Serialize(stream, placement);
            }
        }

        /// <summary>
        /// Restores the window's placement from windows.pos, if saved; a minimized window is shown normal
        /// </summary>
        public static void ApplyPlacement(IntPtr hWnd)
        {
            if (!File.Exists(PlacementPath))
            {
                return;
            }

            WINDOWPLACEMENT placement;
            using (FileStream stream = File.OpenRead(PlacementPath))
            {
                placement = (WINDOWPLACEMENT)new XmlSerializer(typeof(WINDOWPLACEMENT)).Deserialize(stream);
            }

            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            if (placement.showCmd == SW_SHOWMINIMIZED)
            {
                placement.showCmd = SW_SHOWNORMAL;
            }
            SetWindowPlacement(hWnd, ref placement);
        }
    }
}
