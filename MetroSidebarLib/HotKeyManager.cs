using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MetroSidebarLib
{
    [Flags]
    public enum KeyModifiers
    {
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8
    }

    public class HotKeyEventArgs : EventArgs
    {
        public readonly Keys Key;
        public readonly KeyModifiers Modifiers;

        public HotKeyEventArgs(Keys key, KeyModifiers modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }
    }

    /// <summary>
    /// System-wide hot keys. The message window is made on the thread that registers the first
    /// key, so HotKeyPressed is raised on that (the UI) thread.
    /// </summary>
    public static class HotKeyManager
    {
        private const int WM_HOTKEY = 0x0312;

        public static event EventHandler<HotKeyEventArgs> HotKeyPressed;

        private static MessageWindow _window;
        private static int _id;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        public static int RegisterHotKey(Keys key, KeyModifiers modifiers)
        {
            if (_window == null)
                _window = new MessageWindow();
            _id++;
            RegisterHotKey(_window.Handle, _id, (uint)modifiers, (uint)key);
            return _id;
        }

        private class MessageWindow : NativeWindow
        {
            public MessageWindow()
            {
                CreateHandle(new CreateParams());
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_HOTKEY)
                {
                    long param = m.LParam.ToInt64();
                    HotKeyPressed?.Invoke(null, new HotKeyEventArgs((Keys)((param >> 16) & 0xFFFF), (KeyModifiers)(param & 0xFFFF)));
                }
                base.WndProc(ref m);
            }
        }
    }
}
