/*
 * Shows a full-screen, topmost window over the primary screen that is kept out of Alt+Tab and
 * Flip3D. ShowWindow brings it to the front and starts the OpenAnimation storyboard, and
 * Storyboard_Completed_2 then starts ArrowAnimation. Closing is refused in me_Closing until
 * CloseWindow sets _canClose, so Escape and CloseWindow are the code paths here that end the
 * window. Each CloseWindow call writes the first-launch file.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MetroSidebarLib;

namespace MetroSidebar
{
    public partial class DemoWindow : Window
    {
        private IntPtr _handle; // Stores the handle to the window

        public bool _canClose = false; // Tells if the window can close or not
        public bool _isClosed = false; // Tells if the function for closing was called

        public DemoWindow()
        {
            InitializeComponent();
        }

        // The window is Showed on the screen
        public void ShowWindow()
        {
            me.Show();
            this.Topmost = true;
            this.Activate();
            WinAPI.SetForegroundWindow((new WindowInteropHelper(this)).Handle);
            ((System.Windows.Media.Animation.Storyboard)this.Resources["OpenAnimation"]).Begin();     
        }

        private void Window_SourceInitialized_1(object sender, EventArgs e)
        {
            // Sizing to the primary screen and pinning the window to the origin makes it cover
            // that screen.
            Height = ScreenManager.primaryScreenSize.Height;
            Width = ScreenManager.primaryScreenSize.Width;
            Left = 0;
            Top = 0;
            Topmost = true;

            // The native handle exists only from SourceInitialized on, so the Dwm calls below must
            // run here or later.
            _handle = (new WindowInteropHelper(this)).Handle;

            MetroSidebarLib.Dwm.RemoveFromAltTab(_handle);
            MetroSidebarLib.Dwm.RemoveFromFlip3D(_handle);
        }


        private void Storyboard_Completed_2(object sender, EventArgs e)
        {
            this.Activate();
            ((System.Windows.Media.Animation.Storyboard)this.Resources["ArrowAnimation"]).Begin(); // Start arrows animation
        }

        // PUBLIC function for closing the window
        public void CloseWindow()
        {
            // On close, write file that will skip first launch
            System.IO.File.WriteAllText(GeneralHelper.AppData_FirstLaunchFile, "");

            // Repeated calls, such as Escape pressed twice, skip the stop and close, but the file
            // write above still runs every time.
            if (!_isClosed)
            {
                try
                {
                    _isClosed = true;
                    // This flag must be set before Close(), otherwise me_Closing cancels the
                    // close.
                    _canClose = true;
                    ((System.Windows.Media.Animation.Storyboard)this.Resources["ArrowAnimation"]).Stop(); // Stop arrows animation
                    this.Close();
                }
                catch { }
            }
        }

        private void me_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow();
            }
        }

        private void me_Deactivated(object sender, EventArgs e)
        {
        }

        private void me_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any close that does not go through CloseWindow, such as Alt+F4, is cancelled while
            // _canClose is false.
            e.Cancel = !_canClose;
        }

        private void me_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            this.Activate();
        }

    }
}
