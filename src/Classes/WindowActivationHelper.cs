/*
 * Shows and hides the main sidebar window and tracks its state in static flags that other windows
 * read and write. ShowWindow activates the window when it is already visible on screen and
 * otherwise calls ShowFlip. ShowFlip resets the slide transform, optionally shows the shower
 * window and unfreezes the tiles. It then plays a flip animation on the UI thread from a 96-DPI
 * capture of the main grid and briefly makes the window topmost to activate it. HideWindow freezes
 * the tiles, hides the shadow and starts the window's hide storyboard.
 */
using System;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using MetroSidebarLib;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Security.Principal;

namespace MetroSidebar.Classes
{
    public class WindowActivationHelper
    {
        public static bool _isAnimating = false; //Animating flag
        public static bool _canhide = true; //Sets if windows can be hided automaticaly
        public static bool _isHiding = false; //Indicates if window is hiding
        /// <summary>
        /// True from ShowWindow until the next HideWindow.
        /// </summary>
        public static bool _isShown = false;

        //Shows the main window

        public static void ShowWindow(bool showShower)
        {
            CSharpAnalytics.AutoMeasurement.Client.TrackEvent("Shown", "Main Window", "Main window shown", null, false);

            _isHiding = false;
            _isShown = true;

            IntPtr hwnd = WinAPI.GetForegroundWindow();

            // A zero handle means the main window has no native window yet, so nothing is shown.
            if (App._mainWindow._handle.ToInt32() != 0)
            {
                if (User32.IsWindowVisibleAtPoint(App._mainWindow))
                {
                    // Activate only when the main window isn't already the foreground window.
                    if (hwnd != new WindowInteropHelper(App._mainWindow).Handle)
                    {
                        App._mainWindow.Activate();
                    }
                }
                else
                {
                    ShowFlip(showShower);
                }
            }
        }

        //Hides main window
        public static void HideWindow()
        {
            // Stops a second hide from restarting the storyboard while one is under way;
            // ShowWindow clears the flag.
            if (!_isHiding)
            {
                _isShown = false;
                _isHiding = true;
                TilesLoader.CurrentTileContainer().Freeze();
                App._shadowW.HideShadow();
                ((Storyboard)App._mainWindow.Resources["HideWindowAnim"]).Begin();
            }
        }

        //Shows window with fliping animation

        public static void ShowFlip(bool showShower)
        {
            // A zero-length animation from 0 to 0 pins the X translation at 0, replacing any slide
            // animation still running on it.
            DoubleAnimation dblAnim = new DoubleAnimation(0, 0, new Duration(TimeSpan.FromMilliseconds(0)));
            App._mainWindow.MainTrans.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, dblAnim);

            App._shadowW.HideShadow();

            _isAnimating = true; //Set animating flag value

            if (showShower)
            {
                App._showerWindow.ShowShower(true);
            }

            TilesLoader.CurrentTileContainer().DeFreeze();

            Action flip = new Action(() =>
            {
                // The flip uses a fixed width of 264 and the window's current height, with a
                // bitmap capture of main_grd at 96 DPI.
                Flipper.Flip(new Size(264, App._mainWindow.ActualHeight), CaptureElement.SaveGrid(App._mainWindow.main_grd, 96));
                new System.Threading.Thread(() =>
                {
                    // After a 100 ms wait the window is made topmost and activated, then set back
                    // unless the TopMost setting is on, which brings it to the front without
                    // leaving it topmost.
                    System.Threading.Thread.Sleep(100);
                    App._mainWindow.Dispatcher.Invoke(() =>
                    {
                        App._mainWindow.Topmost = true;
                        App._mainWindow.Activate();
                        if (!SettingsManager.TopMost)
                        {
                            App._mainWindow.Topmost = false;
                        }
                    });
                }).Start();
            });

            new System.Threading.Thread(() =>
                {
                    // When the shower window is shown, the flip starts 270 ms after it is asked to
                    // appear; otherwise it starts at once.
                    if (showShower) { System.Threading.Thread.Sleep(270); };

                    App._mainWindow.Dispatcher.Invoke(() =>
                    {
                        flip();
                    });

                }).Start();
        }
    }
}
