/*
 * Code-behind for a toast window that slides in at the top right of the main window. Display fills
 * in the title and text, lines the window up with the main window's right edge, turns off sidebar
 * auto-hide and starts the load storyboard. One storyboard completion handler starts a five-second
 * hide timer, which the mouse entering pauses and leaving restarts. Another moves the window
 * off-screen and turns auto-hide back on. A third runs the stored action when the body was
 * clicked.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using MetroSidebarLib;
using System.Windows.Interop;
using System.Windows.Threading;
using MetroSidebar.Classes;
using System.Windows.Input;

namespace MetroSidebar.WindowView
{
    /// <summary>
    /// Interakční logika pro NotificationWindow.xaml
    /// </summary>
    public partial class NotificationWindow : Window
    {
        /// <summary>
        /// Decides whether Storyboard_Completed_2 runs onAction: true after a click on the body,
        /// false after the button.
        /// </summary>
        bool _doAction = false;
        DispatcherTimer hideTimer = new DispatcherTimer();
        /// <summary>
        /// Replaced on each Display, so a click acts on the latest notification.
        /// </summary>
        private Action onAction;

        public NotificationWindow()
        {
            InitializeComponent();
            // Added once here; PrepareToHide only restarts the timer.
            hideTimer.Tick += (_, _) =>
            {
                hideTimer.Stop();
                ((Storyboard)Resources["OnUnLoad"]).Begin();
            };
        }

        public void Display(string title, string content, Action action)
        {
            // The window is shown far above the screen so it has a measured ActualWidth for the
            // Left calculation while out of view; Top moves to 5 at the end.
            Top = -999999;
            Show();
            onAction = action;
            // Sidebar auto-hide stays off while the toast is up; a body click, the button or the
            // off-screen completion handler turns it back on.
            WindowActivationHelper._canhide = false;

            Text_txtblck.Text = title;

            TileText_txtblck.Text = content;

            // Lines up the right edges with a 5 px overhang: main Left 100 and width 300 with this
            // width 250 give Left 155.
            Left = App._mainWindow.Left + App._mainWindow.ActualWidth - this.ActualWidth + 5;

            Topmost = true;

            ((Storyboard)Resources["OnClick"]).Stop();
            ((Storyboard)Resources["OnUnLoad"]).Stop();
            ((Storyboard)Resources["OnLoad"]).Begin();
            Top = 5;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;

            // Keeps the toast out of Aero Peek, Alt+Tab and Flip3D.
            Dwm.RemoveFromAeroPeek(hwnd);
            Dwm.RemoveFromAltTab(hwnd);
            Dwm.RemoveFromFlip3D(hwnd);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
            Top = -999999;
            WindowActivationHelper._canhide = true;
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            Left = App._mainWindow.Left + App._mainWindow.ActualWidth - this.ActualWidth + 5;

            PrepareToHide();
        }

        private void me_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering stops the hide countdown and any running unload, so the toast stays while
            // the pointer is over it.
            hideTimer.Stop();
            ((Storyboard)Resources["OnUnLoad"]).Stop();
            ((Storyboard)Resources["OnEnter"]).Begin();
        }

        private void PrepareToHide()
        {
            hideTimer.Interval = TimeSpan.FromSeconds(5);
            hideTimer.Start();
        }

        private void me_MouseLeave(object sender, MouseEventArgs e)
        {
            PrepareToHide();
        }

        private void me_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _doAction = true;
            WindowActivationHelper._canhide = true;
            ((Storyboard)Resources["OnClick"]).Begin();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            _doAction = false;
            WindowActivationHelper._canhide = true;
            ((Storyboard)Resources["OnClick"]).Begin();
        }

        private void me_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled so the same instance can be shown again; hiding is done
            // by moving it off-screen instead.
            e.Cancel = true;
        }

        private void Storyboard_Completed_2(object sender, EventArgs e)
        {
            if (_doAction)
            {
                onAction();
            }
        }

        private void Storyboard_Changed_1(object sender, EventArgs e)
        {
        }

        private void Trans_Changed(object sender, EventArgs e)
        {
            // Lines the toast up again whenever the transform changes, so it follows the main
            // window if that has moved or resized.
            if (Left != App._mainWindow.Left + App._mainWindow.ActualWidth - this.ActualWidth + 5)
            {
                Left = App._mainWindow.Left + App._mainWindow.ActualWidth - this.ActualWidth + 5;
            }
        }
    }
}
