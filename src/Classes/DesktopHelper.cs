/*
 * Reports whether the foreground window is the desktop by reading that window's class name through
 * two user32 calls and matching it against the two shell desktop class names.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace MetroSidebar.Classes
{
    public class DesktopHelper
    {
        [DllImport("user32.dll")]
        static extern int GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern int GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);

        public static bool IsDesktopActive()
        {
            bool ret = false;
            StringBuilder classname = new StringBuilder(256);

            int hWnd = GetForegroundWindow();
            // GetClassName returns the number of characters copied, so zero (no foreground window
            // or a failed call) leaves ret false; at most 256 characters fit, including the
            // terminator.
            if (GetClassName(hWnd, classname, 256) > 0)
            {
                string cname = classname.ToString();
                if (cname.CompareTo("Progman") == 0 || cname.CompareTo("WorkerW") == 0)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }
    }
}
