/*
 * Docks a WPF window to one edge of a monitor as a shell app bar through SHAppBarMessage, so the
 * shell keeps other windows out of that strip. SetAppBar registers a window handle once with
 * ABM_NEW and records it in a static set. It then asks the shell for a position with ABM_QUERYPOS,
 * trims the returned rectangle to the window's size in device pixels and commits it with
 * ABM_SETPOS. Passing ABEdge.None sends ABM_REMOVE, but only for a handle that was registered.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace MetroSidebarLib.Win32.AppBar
{
    public enum ABEdge
    {
        /// <summary>
        /// Values 0 to 3 are cast straight into uEdge, so their order must match the shell's
        /// ABE_LEFT, ABE_TOP, ABE_RIGHT and ABE_BOTTOM; None is never sent to the shell.
        /// </summary>
        Left = 0,
        Top,
        Right,
        Bottom,
        None
    }

    /// <summary>
    /// Registers a window as the shell's app bar, which keeps the other windows out of its edge.
    /// </summary>
    public static class AppBarFunctions
    {
        /// <summary>
        /// Sequential layout mirrors the native APPBARDATA; the shell reads cbSize to know the
        /// layout, which is why SetAppBar fills it with the marshalled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hWnd;
            public int uCallbackMessage;
            public int uEdge;
            public User32.RECT rc;
            public IntPtr lParam;
        }

        private const int ABM_NEW = 0;
        private const int ABM_REMOVE = 1;
        private const int ABM_QUERYPOS = 2;
        private const int ABM_SETPOS = 3;

        // The docked sidebar keeps 16 units of its width inside the work area (Interactions).
        private const double OutsideWorkArea = 16;

        /// <summary>
        /// Add and Remove on this set decide whether ABM_NEW or ABM_REMOVE is sent, so each message
        /// goes out at most once per handle between dock and undock.
        /// </summary>
        private static readonly HashSet<IntPtr> _registered = new HashSet<IntPtr>();

        [DllImport("shell32.dll")]
        private static extern UIntPtr SHAppBarMessage(int dwMessage, ref APPBARDATA pData);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegisterWindowMessage(string msg);

        /// <summary>
        /// Takes the window's edge of its screen, or gives it back with ABEdge.None.
        /// </summary>
        public static void SetAppBar(Window window, ABEdge edge)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // A window that has no native handle yet is left alone, with nothing registered.
            if (hwnd == IntPtr.Zero)
                return;
            APPBARDATA data = new APPBARDATA { cbSize = Marshal.SizeOf<APPBARDATA>(), hWnd = hwnd };

            if (edge == ABEdge.None)
            {
                // Undocking a window that never docked sends nothing.
                if (_registered.Remove(hwnd))
                    SHAppBarMessage(ABM_REMOVE, ref data);
                return;
            }

            // Only the first docking call for a handle registers it; later calls only move the
            // reserved strip.
            if (_registered.Add(hwnd))
            {
                data.uCallbackMessage = RegisterWindowMessage("MetroSidebarAppBar");
                SHAppBarMessage(ABM_NEW, ref data);
            }

            // TransformToDevice maps WPF units to pixels; M11 and M22 are the horizontal and
            // vertical scale.
            System.Windows.Media.Matrix toDevice = PresentationSource.FromVisual(window).CompositionTarget.TransformToDevice;
            // Example: a window 300 units wide at 150% scaling (M11 = 1.5) reserves (300 − 16) ×
            // 1.5 = 426 pixels; the cast drops any fraction.
            int width = (int)((window.ActualWidth - OutsideWorkArea) * toDevice.M11);
            int height = (int)(window.ActualHeight * toDevice.M22);
            // The monitor the sidebar is placed on; at start the window is still parked off-screen.
            System.Drawing.Rectangle screen = System.Windows.Forms.Screen.AllScreens[SettingsManager.Monitor].Bounds;

            data.uEdge = (int)edge;
            data.rc = new User32.RECT { Left = screen.Left, Top = screen.Top, Right = screen.Right, Bottom = screen.Bottom };
            // QUERYPOS may shrink the full monitor rectangle to clear other app bars. The switch
            // then keeps the side at the chosen edge and sets the opposite side from the window
            // size. For example, Left with a monitor starting at x = 0 and a width of 426 gives
            // Right = 426.
            SHAppBarMessage(ABM_QUERYPOS, ref data);
            switch (edge)
            {
                case ABEdge.Left:
                    data.rc.Right = data.rc.Left + width;
                    break;
                case ABEdge.Right:
                    data.rc.Left = data.rc.Right - width;
                    break;
                case ABEdge.Top:
                    data.rc.Bottom = data.rc.Top + height;
                    break;
                case ABEdge.Bottom:
                    data.rc.Top = data.rc.Bottom - height;
                    break;
            }
            // SETPOS reserves the strip; the shell may adjust rc once more.
            SHAppBarMessage(ABM_SETPOS, ref data);
        }
    }
}
