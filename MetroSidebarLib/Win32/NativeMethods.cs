/*
 * Declares user32 and dwmapi entry points, plus Dwm helpers that keep a window out of Aero Peek,
 * Alt+Tab and Flip3D. Each helper takes a raw window handle and drops the native return value.
 */
using System;
using System.Runtime.InteropServices;

namespace MetroSidebarLib
{
    public static class WinAPI
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AllowSetForegroundWindow(int dwProcessId);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }

    public static class Dwm
    {
        private const int DWMWA_FLIP3D_POLICY = 8;
        private const int DWMFLIP3D_EXCLUDEBELOW = 2;
        private const int DWMWA_EXCLUDED_FROM_PEEK = 12;
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public static void RemoveFromAeroPeek(IntPtr hwnd)
        {
            // A nonzero value turns the exclusion on.
            int value = 1;
            DwmSetWindowAttribute(hwnd, DWMWA_EXCLUDED_FROM_PEEK, ref value, sizeof(int));
        }

        /// <summary>
        /// A tool window is left out of Alt+Tab.
        /// </summary>
        public static void RemoveFromAltTab(IntPtr hwnd)
        {
            // Read, OR, write: the tool-window bit is added and every other extended style bit
            // already set is kept.
            WinAPI.SetWindowLong(hwnd, GWL_EXSTYLE, WinAPI.GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_TOOLWINDOW);
        }

        public static void RemoveFromFlip3D(IntPtr hwnd)
        {
            // EXCLUDEBELOW keeps the window out of the Flip3D stack and draws it beneath.
            int value = DWMFLIP3D_EXCLUDEBELOW;
            DwmSetWindowAttribute(hwnd, DWMWA_FLIP3D_POLICY, ref value, sizeof(int));
        }
    }
}

namespace MetroSidebarLib.Win32
{
    public static class NativeFCT
    {
        /// <summary>
        /// The flags combine with | and go to SetWindowPos as a uint.
        /// </summary>
        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOACTIVATE = 0x0010,
        }

        /// <summary>
        /// SetLastError lets a false result be explained through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);
    }
}
