using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using MetroSidebarLib.Win32;
using Point = System.Windows.Point;
using MetroSidebarLib;
using MetroSidebarLib.Win32.AppBar;
using System.Windows.Media.Animation;
using MetroSidebar.Classes;
using System.Windows.Threading;
using MetroSidebar.Controls;
using MetroSidebar;
using System.Windows.Input;

using Size = System.Windows.Size;
using Forms = System.Windows.Forms;
using MetroSidebar.WindowView;
using MetroSidebar.Views;
using CSharpAnalytics;

namespace MetroSidebar
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public bool _isSorting = false;

        public Point currentPos;
        DispatcherTimer _updateTimer = new DispatcherTimer();
        public nint _handle = new nint();
        public bool _isDevDialog = false;

        /// <summary>
        /// Closing is cancelled unless this is true.
        /// </summary>
        public bool _canClose = false;

        public MainWindow()
        {
            InitializeComponent();
        }
     
        public void LoadUi()
        {
            MetroSidebar.Classes.UIhelper.SetMainWindowBackground(new BrushConverter().ConvertFromInvariantString(SettingsManager.Background) as Brush);
            MetroSidebar.Classes.UIhelper.SetMainWindowBackgroundOpacity(SettingsManager.Opacity);
        }


        #region fx
        /// <summary>
        /// The _isShown flag stops repeated mouse entries from restarting the fade.
        /// </summary>
        public void ShowNavigator()
        {
            if (!navigator_ctrl._isShown)
            {
                navigator_ctrl._isShown = true;
                (Resources["ShowNavAnim"] as Storyboard).Begin();
            }
        }
        /// <summary>
        /// The navigator stays visible while the instant menu is open.
        /// </summary>
        public void HideNavigator()
        {
            if (!instantMenu_ctrl.IsShown)
            {
                if (navigator_ctrl._isShown)
                {
                    navigator_ctrl._isShown = false;
                    (Resources["HideNavAnim"] as Storyboard).Begin();
                }
            }
        }
        #endregion



        #region - handlers and loading -

        // Hot key
        private void HotKeyManager_HotKeyPressed(object sender, HotKeyEventArgs e)
        {

            App._demoWindow.CloseWindow();

            // The hotkey only reveals the window when it is neither docked nor topmost, and never
            // while a show or hide animation is running.
            if (!SettingsManager.IsDocked && !SettingsManager.TopMost)
            {
                if (!WindowActivationHelper._isAnimating)
                {
                    WindowActivationHelper.ShowWindow(true);
                }
                
            }

            // Every DemoWindow is closed, not only App._demoWindow.
            foreach (Window win in Application.Current.Windows)
            {
                if (win.GetType() == typeof(DemoWindow))
                {
                    (win as DemoWindow).CloseWindow();

                }
            }

        }
        // WindowLoaded
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            AutoMeasurement.DebugWriter = d => Debug.WriteLine(d);
                AutoMeasurement.Start(
                    new MeasurementConfiguration("UA-00000000-0"));

                AutoMeasurement.Client.TrackScreenView("Main window started");

            // The global hotkey is Ctrl+Shift+M.
            HotKeyManager.RegisterHotKey(Forms.Keys.M, KeyModifiers.Ctrl | KeyModifiers.Shift);

            HotKeyManager.HotKeyPressed += new EventHandler<HotKeyEventArgs>(HotKeyManager_HotKeyPressed);

            // Settings must load before LoadUi and before the AutoCheckUpdate and AutoHide checks,
            // because all of them read SettingsManager.
            SettingsManager.LoadSettings();
            LoadUi();

            // The first update check runs 5 seconds after loading; after that the tick switches
            // the timer to 3 hours.
            _updateTimer.Interval = TimeSpan.FromSeconds(5);
            _updateTimer.Tick += updateTimer_Tick;
            if (SettingsManager.AutoCheckUpdate)
            {
                _updateTimer.Start();
            }
            Interactions.SetPositionTimer();
            Interactions.SetMousePosTimer();
            Interactions.SetDemoTimer();
            Interactions.SetAutoSearchTimer();
            Interactions.SetActivationTimer();
            Interactions.SetNotificationsWatcher();
            TilesLoader.LoadTiles();
            // Auto-hide only applies while the sidebar is not docked.
            if (SettingsManager.AutoHide)
            {
                if (!SettingsManager.IsDocked)
                {
                    WindowActivationHelper.HideWindow();
                }
            }
        }
        // WindowSource
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The window starts far off-screen, so it is not seen at a default spot before it is
            // positioned.
            Left = 99999;
            // The handle is valid from this event on; before it, _handle is zero.
            _handle = new WindowInteropHelper(this).Handle;
            

            // This keeps the sidebar out of Aero Peek, Alt+Tab and Flip3D.
            Dwm.RemoveFromAeroPeek(_handle);
            Dwm.RemoveFromAltTab(_handle);
            Dwm.RemoveFromFlip3D(_handle);
        }
        #endregion

        #region window events
        private void Window_KeyDown_1(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape) 
            {
                instantMenu_ctrl.Hide();
                MainCharm_ctrl.HideCharm();
            }
        }

        private void Window_Deactivated_1(object sender, EventArgs e)
        {
            instantMenu_ctrl.Hide();
        }

        #endregion

        #region - New Update -

        void updateTimer_Tick(object sender, EventArgs e)
        {
            // Stopping and restarting makes the new interval count from now, so the checks run at
            // 5 s, then 3 h, then every 3 h.
            _updateTimer.Stop();
            _updateTimer.Interval = TimeSpan.FromHours(3);
            _updateTimer.Start();
            Classes.UpdateHelper.MainWindowCheckUpdate();
        }
        private void Cancel_btn_Click(object sender, RoutedEventArgs e)
        {
            UpdateView_grd.Visibility = System.Windows.Visibility.Collapsed;
            // After cancelling, no more automatic checks happen in this session.
            _updateTimer.Stop();
        }
        #endregion

        private void me_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !_canClose;

        }

        private void me_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The shadow window follows the main window's height and position.
                App._shadowW.Height = this.Height;
                App._shadowW.Left = Left;
                App._shadowW.Top = Top;
            }
            catch { }

            // Every child of Containers_stkpnl must be a TileContainerCtrl, or this cast throws.
            foreach (TileContainerCtrl tileContainer in App._mainWindow.Containers_stkpnl.Children)
            {
                tileContainer.Height = me.ActualHeight;
            }

        }

        private void me_LocationChanged(object sender, EventArgs e)
        {

            try
            {
                App._shadowW.Left = Left;
                App._shadowW.Top = Top;
            }
            catch { }
        }

        private void me_Activated(object sender, EventArgs e)
        {
            // This puts the shadow directly below the main window in z-order without activating,
            // moving or resizing it.
            MetroSidebarLib.Win32.NativeFCT.SetWindowPos(new WindowInteropHelper(App._shadowW).Handle, new WindowInteropHelper(this).Handle, 0, 0, 0, 0, (uint)(NativeFCT.SetWindowPosFlags.SWP_NOACTIVATE | NativeFCT.SetWindowPosFlags.SWP_NOMOVE | NativeFCT.SetWindowPosFlags.SWP_NOSIZE));
        }

        private void me_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowNavigator();
        }

        private void me_MouseLeave(object sender, MouseEventArgs e)
        {
            HideNavigator();
        }

        private void Containers_stkpnl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// HideWindowAnim has finished, so hiding is over; during shutdown the process exits only
        /// once the fade is complete.
        /// </summary>
        private void Storyboard_Completed_3(object sender, EventArgs e)
        {
            WindowActivationHelper._isHiding = false;

            if (App._isShutDown)
            {
                System.Environment.Exit(0);
            }
        }
    }
}
