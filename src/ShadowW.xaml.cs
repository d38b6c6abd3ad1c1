/*
 * Shows an image copied from the main window's background in a separate window that ignores mouse
 * input and is hidden from Aero Peek, Alt+Tab and Flip3D. ShowShadow makes the image visible and
 * starts OpenAnimation; the completion handler then sets its opacity to 1. HideShadow collapses
 * the image and zeroes its opacity.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace MetroSidebar
{
    public partial class ShadowW : Window
    {
        private IntPtr _handle; // Stores the handle to the window

        public ShadowW()
        {
            InitializeComponent();
        }

        public void ShowShadow()
        {
            this.MainShadow_img.Visibility = Visibility.Visible;
            ((System.Windows.Media.Animation.Storyboard)this.Resources["OpenAnimation"]).Begin();
        }

        public void HideShadow()
        {
            this.MainShadow_img.Visibility = Visibility.Collapsed;
            // Opacity is zeroed along with collapsing; Storyboard_Completed_1 is what sets it back
            // to 1.
            this.MainShadow_img.Opacity = 0;
        }

        private void Window_SourceInitialized_1(object sender, EventArgs e)
        {
            // The window starts far to the right of any normal screen area.
            Left = 99999;

            _handle = (new WindowInteropHelper(this)).Handle;

            int WS_EX_TRANSPARENT = 0x00000020;
            int GWL_EXSTYLE = (-20);

            // The current extended style is read first and the flag OR-ed in, so the other
            // extended style bits are kept.
            int exStyle = MetroSidebarLib.WinAPI.GetWindowLong(_handle, GWL_EXSTYLE);

            // Make the window transparent to mouse input
            MetroSidebarLib.WinAPI.SetWindowLong(_handle, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT);

            MetroSidebarLib.Dwm.RemoveFromAeroPeek(_handle);
            MetroSidebarLib.Dwm.RemoveFromAltTab(_handle);
            MetroSidebarLib.Dwm.RemoveFromFlip3D(_handle);
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            this.MainShadow_img.Opacity = 1;
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // ActualWidth and ActualHeight are 0 until App._mainWindow has been laid out, so that
            // window must exist and be measured before this one loads.
            this.MainShadow_img.Width = App._mainWindow.Background_img.ActualWidth;
            this.MainShadow_img.Height = App._mainWindow.Background_img.ActualHeight;

            this.MainShadow_img.Source = App._mainWindow.Background_img.Source;
        }
    }
}
