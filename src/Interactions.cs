/*
 * Keeps the sidebar window placed, docked or hidden by polling with DispatcherTimers. One timer
 * checks focus every 100 ms and hides the window when nothing else from the app is showing, one
 * re-places the window and its shadow every 200 ms, and one shows the shower window when the
 * pointer reaches the right-hand corners; others drive a first-launch demo and a periodic fuel
 * search. Each Set*Timer call creates and starts a new timer that is kept only by its own handler,
 * so calling one twice runs two. DockMainWindow and UnDockMainWindow keep _isDocked up to date,
 * and SetWindowPos reads it to choose the window's left edge.
 */
using MetroSidebarLib;
using MetroSidebarLib.Win32;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace MetroSidebar
{
    public class Interactions
    {
        /// <summary>
        /// Mirrors whether DockMainWindow ran last, so repeated dock or undock calls do nothing;
        /// SetWindowPos uses it to pick the right-edge offset.
        /// </summary>
        private static bool _isDocked = false;

        private static double left = 0;
        private static Screen[] screens;

        #region Window Docked

        public static void DockMainWindow()
        {
            if (!_isDocked)
            {
                // The app bar is registered only once the main window has a handle, but _isDocked
                // is set either way, so a later call will not retry the registration.
                if (App._mainWindow._handle.ToInt32() != 0)
                    MetroSidebarLib.Win32.AppBar.AppBarFunctions.SetAppBar(App._mainWindow, MetroSidebarLib.Win32.AppBar.ABEdge.Right);

                App._mainWindow.Topmost = false;
                _isDocked = true;
            }
        }

        public static void UnDockMainWindow()
        {
            if (_isDocked)
            {
                // Passing ABEdge.None removes the app bar; Topmost comes back only if the TopMost
                // setting asks for it.
                MetroSidebarLib.Win32.AppBar.AppBarFunctions.SetAppBar(App._mainWindow, MetroSidebarLib.Win32.AppBar.ABEdge.None);

                if (SettingsManager.TopMost)
                {
                    App._mainWindow.Topmost = true;
                }

                _isDocked = false;
            }
        }

        #endregion Window Docked

        #region Monitor

        public static int GetMonitor()
        {
            return SettingsManager.Monitor;
        }

        #endregion Monitor

        #region Position

        public static void SetWindowPos(int monitor)
        {
            PresentationSource source = PresentationSource.FromVisual(App._mainWindow);
            // TransformToDevice gives the scale from DIPs to pixels, so M11 = 1.25 yields 120 dpi;
            // working-area values, which are in pixels, are multiplied by 96 / dpi to get DIPs.
            double dpiX = 96.0 * source.CompositionTarget.TransformToDevice.M11;
            double dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;
            // A monitor number past the last screen makes screens[monitor] throw; SetPositionTimer
            // catches that and retries with screen 0.
            screens = System.Windows.Forms.Screen.AllScreens;
            if (!_isDocked)
            {
                // Undocked, the window's left edge sits 280 DIPs in from the working area's right
                // edge; docked, only 16 DIPs. A 1920-pixel-wide screen at 120 dpi with Left 0 is
                // 1536 DIPs wide, which gives 1256 undocked and 1520 docked.
                left = ((screens[monitor].WorkingArea.Width * 96 / dpiX) - 280) + (screens[monitor].WorkingArea.Left * 96 / dpiX);
            }
            else
            {
                left = ((screens[monitor].WorkingArea.Width * 96 / dpiX) - 16) + (screens[monitor].WorkingArea.Left * 96 / dpiX);
            }
            if (!(App._mainWindow.Height == screens[monitor].WorkingArea.Height))
            {
                App._mainWindow.Height = screens[monitor].WorkingArea.Height * 96 / dpiY;
            }
            if (!(App._mainWindow.Top == screens[monitor].WorkingArea.Top))
            {
                App._mainWindow.Top = screens[monitor].WorkingArea.Top * 96 / dpiY;
            }
            if (!(App._mainWindow.Left == left))
            {
                App._mainWindow.Left = left;
            }
        }

        #endregion Position

        #region Acivation wtachers

        public static void SetActivationTimer()
        {
            DispatcherTimer _activationTimer = new DispatcherTimer();
            _activationTimer.Interval = TimeSpan.FromMilliseconds(100);
            // Every 100 ms, while the main window is not the active window, LostFocusCase decides
            // whether to hide it.
            _activationTimer.Tick += delegate
            {
                if (!App._mainWindow.IsActive)
                {
                    LostFocusCase();
                }
            };
            _activationTimer.Start();
        }

        public static void LostFocusCase()
        {
            // Any loaded, visible, non-transparent window of the app other than the main, demo,
            // shower, shadow and notification windows keeps the sidebar shown; the first one found
            // ends the check.
            foreach (Window item in System.Windows.Application.Current.Windows)
            {
                if (item != App._mainWindow && item != App._demoWindow && item != App._showerWindow && item != App._shadowW && item.GetType() != typeof(WindowView.NotificationWindow))
                {
                    if (item.IsLoaded && item.Visibility == Visibility.Visible && item.Opacity > 0)
                    {
                        return;
                    }
                }
            }
            // Even with no such window, hiding waits while the shower window is active,
            // WindowActivationHelper reports an animation or forbids hiding, or a dev dialog is
            // open.
            if (!App._showerWindow.IsActive && !Classes.WindowActivationHelper._isAnimating && Classes.WindowActivationHelper._canhide && !App._mainWindow._isDevDialog)
            {
                ApplyHideAction();
            }
        }

        public static void ApplyHideAction()
        {
            // Only auto-hide mode hides the window, and never while the docked setting is on.
            if (SettingsManager.AutoHide && !SettingsManager.IsDocked)
            {
                Classes.WindowActivationHelper.HideWindow();
            }
        }

        #endregion Acivation wtachers

        #region Position Watchers

        public static void SetPositionTimer()
        {
            App._showerWindow.Show();

            // Docking applies only to monitor 0; on any other monitor the window is undocked even
            // when the docked setting is on.
            if (SettingsManager.IsDocked && GetMonitor() == 0)
                DockMainWindow();
            else
                UnDockMainWindow();

            // The shadow window follows the main window's Topmost state.
            if (!SettingsManager.TopMost)
            {
                App._mainWindow.Topmost = false;
                App._shadowW.Topmost = false;
            }
            else
            {
                App._mainWindow.Topmost = true;
                App._shadowW.Topmost = true;
            }

            DispatcherTimer _positionTimer = new DispatcherTimer();
            _positionTimer.Interval = TimeSpan.FromMilliseconds(200);
            _positionTimer.Tick += delegate
            {
                // The flags keep the shadow's position, size and activation and only place it
                // directly behind the main window in Z order.
                NativeFCT.SetWindowPos(new WindowInteropHelper(App._shadowW).Handle, App._mainWindow._handle, 0, 0, 0, 0, (uint)(NativeFCT.SetWindowPosFlags.SWP_NOACTIVATE | NativeFCT.SetWindowPosFlags.SWP_NOSIZE | NativeFCT.SetWindowPosFlags.SWP_NOMOVE));
                // If the saved monitor cannot be used, the window is placed on screen 0 instead;
                // failures in the desktop handling are ignored so the timer keeps ticking.
                try
                {
                    SetWindowPos(GetMonitor());
                }
                catch
                {
                    SetWindowPos(0);
                }
                try
                {
                    if (SettingsManager.OnDesktop)
                    {
                        SetPosOnDesktop();
                    }
                }
                catch
                {

                }
            };
            _positionTimer.Start();
        }

        public static void SetPosOnDesktop()
        {
            // While the desktop is active, Topmost is set to true and, when the TopMost setting is
            // off, back to false, which brings the window to the front yet leaves it an ordinary
            // window.
            if (Classes.DesktopHelper.IsDesktopActive())
            {
                App._mainWindow.Topmost = true;
                if (!SettingsManager.TopMost)
                {
                    App._mainWindow.Topmost = false;
                }
            }
        }

        #endregion Position Watchers

        #region MousPosition Watchers

        public static void SetMousePosTimer()
        {
            DispatcherTimer _mouseTimer = new DispatcherTimer();
            _mouseTimer.Interval = TimeSpan.FromMilliseconds(100);
            _mouseTimer.Tick += delegate
            {
                if (SettingsManager.ActivationBar)
                {
                    // These positions come from WinForms in device pixels; the IsMouseIn helpers
                    // convert them to DIPs before comparing them with the window's bounds.
                    int MousePosX = System.Windows.Forms.Control.MousePosition.X;
                    int MousePosY = System.Windows.Forms.Control.MousePosition.Y;

                    // The hot spots are the top and bottom 5 DIPs of the 15-DIP strip at the
                    // window's right edge; with Left 1256 and ActualWidth 280, that strip runs
                    // from x 1521 to 1536.
                    if ((IsMouseInRight(MousePosX, 15) && (IsMouseInTop(MousePosY, 5)) || (IsMouseInRight(MousePosX, 15) && IsMouseInBottom(MousePosY, 5))))
                    {
                        // The shower appears only when the main window is not already visible
                        // there, the sidebar is not docked, the shower is not already shown, no
                        // mouse button is held and no full-screen app is in front.
                        if (!MetroSidebarLib.User32.IsWindowVisibleAtPoint(App._mainWindow) && !MetroSidebarLib.SettingsManager.IsDocked && !App._showerWindow._isShown)
                        {
                            if (System.Windows.Forms.Control.MouseButtons == System.Windows.Forms.MouseButtons.None)
                            {
                                if (!ScreenManager.IsForegroundFullScreen())
                                {
                                    App._showerWindow.ShowShower(false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Leaving the right-hand strip hides the shower; staying in the strip
                        // between the corners leaves it as it is.
                        if (!IsMouseInRight(MousePosX, 15))
                        {
                            App._showerWindow.HideShower();
                        }
                    }
                }
            };
            _mouseTimer.Start();
        }

        /// <summary>
        /// True near the top edge (Y at most Top + area), with the device-pixel pointer converted
        /// to DIPs.
        /// </summary>
        private static bool IsMouseInTop(double MousePosY, double area)
        {
            PresentationSource source = PresentationSource.FromVisual(App._mainWindow);
            double dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;

            if (MousePosY * 96 / dpiY <= App._mainWindow.Top + area)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True near the bottom edge: the DIP pointer at least Top + ActualHeight - area.
        /// </summary>
        private static bool IsMouseInBottom(double MousePosY, double area)
        {
            PresentationSource source = PresentationSource.FromVisual(App._mainWindow);
            double dpiY = 96.0 * source.CompositionTarget.TransformToDevice.M22;

            if (MousePosY * 96 / dpiY >= App._mainWindow.Top + App._mainWindow.ActualHeight - area)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the pointer, converted to DIPs, lies within area DIPs left of the window's
        /// right edge, both ends inclusive.
        /// </summary>
        private static bool IsMouseInRight(double MousePosX, double area)
        {
            PresentationSource source = PresentationSource.FromVisual(App._mainWindow);
            double dpiX = 96.0 * source.CompositionTarget.TransformToDevice.M11;

            if (MousePosX * 96 / dpiX >= App._mainWindow.ActualWidth + App._mainWindow.Left - area && MousePosX * 96 / dpiX <= App._mainWindow.ActualWidth + App._mainWindow.Left)
            {
                return true;
            }

            return false;
        }

        #endregion MousPosition Watchers

        #region AutoSearch

        public static void SetAutoSearchTimer()
        {
            DispatcherTimer _autoSearchTimer = new DispatcherTimer();
            _autoSearchTimer.Interval = TimeSpan.FromMinutes(10);
            _autoSearchTimer.Tick += delegate
            {
                // The search runs on a background thread so the UI thread is not held up, and
                // IsBackground keeps this thread from holding the process open.
                new Thread(() =>
                {
                    if (Classes.AutoSearchFuel.Search(Classes.OnlineTargets.SearchFuelCheck))
                    {
                    }
                })
                { IsBackground = true }.Start();
            };
            _autoSearchTimer.Start();
        }

        #endregion AutoSearch

        #region Demo Watcher

        public static void SetDemoTimer()
        {
            // Captured by the tick handler, so it persists across ticks and the demo view and its
            // screen-view event happen once per timer.
            bool isDemoViewShown = false;

            DispatcherTimer _demoTimer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(3)
            };

            _demoTimer.Tick += new EventHandler(delegate
            {
                // Away from the first launch, the first tick, 3 s in, stops the timer. Otherwise
                // the timer keeps checking until the main window is not visible and no full-screen
                // app is in front, then shows the demo window and stops.
                if (GeneralHelper.IsFirstLaunch())
                {
                    if (!isDemoViewShown)
                    {
                        isDemoViewShown = true;
                        App._mainWindow.DemoCTRL_ctrl.Visibility = System.Windows.Visibility.Visible;
                        CSharpAnalytics.AutoMeasurement.Client.TrackScreenView("Demo View");
                    }

                    if (!MetroSidebarLib.User32.IsWindowVisibleAtPoint(App._mainWindow))
                    {
                        if (!ScreenManager.IsForegroundFullScreen())
                        {
                            App._demoWindow.ShowWindow();
                            _demoTimer.Stop();
                        }
                    }
                }
                else
                {
                    _demoTimer.Stop();
                }
            }
            );
            _demoTimer.Start();
        }

        #endregion Demo Watcher

        #region Notifications

        public static void SetNotificationsWatcher()
        {
            // Creates a NotificationsWatcher and calls Load on it; no reference to it is kept
            // here.
            new Classes.NotificationsWatcher().Load();
        }

        #endregion Notifications
    }
}
