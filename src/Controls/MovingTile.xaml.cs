/*
 * Shows a preview image of a dragged tile in a window that follows the cursor until the left mouse
 * button is released, then drops the tile into its container and closes. Window_Loaded reads the
 * DPI scale and starts a 10 ms render-priority timer. Each tick either eases the window toward the
 * cursor or, once the button is up, picks an insertion index from the ArrangingCtrl placeholders,
 * inserts NewTile, ends navigator edit mode and closes. Closing is refused until the tick sets
 * _canClose, so only a completed drop closes the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MetroSidebarLib;
using Point = System.Windows.Point;

namespace MetroSidebar.Controls
{
    /// <summary>
    /// Interaction logic for MovingTile.xaml
    /// </summary>
    public partial class MovingTile
    {
        /// <summary>
        /// Offset subtracted from the cursor position, so the window keeps the same point under the
        /// cursor while it follows.
        /// </summary>
        public Point startpos = new Point();
        public Point startposScreen = new Point();
        public System.Windows.Size Dimension = new System.Windows.Size();
        

        private DispatcherTimer dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render);


        /// <summary>
        /// Fallback child index for NewTile when the placeholder-based insert throws; a negative
        /// value falls back to 0.
        /// </summary>
        public int FirstIndex = 0;
        public bool _isShown = false;

        public TileContainerCtrl _parentTileContainerCtrl;
        public TileCtrl NewTile;
        /// <summary>
        /// Running maximum of the placeholders' _ArrangingIndex while scanning at drop time; it is
        /// reset to 0 afterwards.
        /// </summary>
        public int _ArrangingCtrlIndex = 0;

        /// <summary>
        /// Share of the remaining distance covered on each tick. At 0.5 and scale 1, the window
        /// halves its gap to the cursor every 10 ms.
        /// </summary>
        private float coefficient = 0.5f;
        private bool _canClose;

        /// <summary>
        /// Device pixels per device-independent unit, read in Window_Loaded; 1 means 96 DPI.
        /// </summary>
        private double dpiX = 1;
        private double dpiY = 1;

        public MovingTile()
        {
            InitializeComponent();
            // Starts far off-screen, so nothing shows before the first tick moves the window to
            // the cursor.
            Left = 99999;
            _isShown = true;
        }

        public void LoadPreview(ImageSource imageSource)
        {
            Preview_img.Source = imageSource;
        }

        public void ClearArrangingCtrls(TileContainerCtrl tileContainer, bool animation)
        {
            // Placeholders are collected first and removed afterwards, because changing Children
            // while enumerating it would throw.
            List<ArrangingCtrl> removelist = new List<ArrangingCtrl>();
            try
            {
                foreach (var item in tileContainer.Tile_stkpnl.Children)
                {
                    if (item.GetType() == typeof(ArrangingCtrl))
                        removelist.Add((ArrangingCtrl)item);
                }
            }
            catch
            { }
            foreach (ArrangingCtrl x in removelist)
            {
                // With animation, each placeholder is asked to Unload itself; without it, the
                // placeholder is removed at once.
                if (animation)
                    x.Unload();
                else
                    tileContainer.Tile_stkpnl.Children.Remove(x);
            }

        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (System.Windows.Forms.Control.MouseButtons == MouseButtons.Left)
            {
                // The cursor position comes in device pixels and is divided by the DPI scale.
                // Example at scale 1: target X is 300 and Left is 100, so Left += (300 − 100) ×
                // 0.5, giving 200, then 250, then 275, and so on.
                Left += (((System.Windows.Forms.Control.MousePosition.X / this.dpiX) - startpos.X) - Left) * dpiX * coefficient;
                Top += (((System.Windows.Forms.Control.MousePosition.Y / this.dpiY) - startpos.Y) - Top) * dpiX * coefficient;
            }
            else
            {
                dispatcherTimer.Stop();
                try
                {
                    int index = 0;
                    // Finds the placeholder with the highest _ArrangingIndex and its child index
                    // in the current container; >= lets a later placeholder with an equal index
                    // win. With no placeholder, index stays 0.
                    foreach (var item in TilesLoader.CurrentTileContainer().Tile_stkpnl.Children)
                    {
                        if (item.GetType() == typeof(ArrangingCtrl))
                            if (((ArrangingCtrl)item)._ArrangingIndex >= _ArrangingCtrlIndex)
                            {
                                _ArrangingCtrlIndex = ((ArrangingCtrl)item)._ArrangingIndex;
                                index = TilesLoader.CurrentTileContainer().Tile_stkpnl.Children.IndexOf((ArrangingCtrl)item);
                            }
                    }
                    _ArrangingCtrlIndex = 0;
                    // The tile is inserted into _parentTileContainerCtrl at the index found in the
                    // current container.
                    _parentTileContainerCtrl.Tile_stkpnl.Children.Insert(index, NewTile);
                }
                catch
                {
                    // If the scan or the insert throws, the tile goes back to FirstIndex, or to 0
                    // when FirstIndex is negative.
                    if (FirstIndex >= 0)
                        _parentTileContainerCtrl.Tile_stkpnl.Children.Insert(FirstIndex, NewTile);
                    else
                    _parentTileContainerCtrl.Tile_stkpnl.Children.Insert(0, NewTile);

                }

                // Leaving edit mode restores the tiles and removes the placeholders before the
                // window closes.
                App._mainWindow.navigator_ctrl.EndEditNavigators();
                _isShown = false;
                // Set just before Close, so that Window_Closing_1 lets this close through.
                _canClose = true;
                Close();
            }
        }

        private void Window_MouseUp_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual(App._mainWindow);
            // M11 and M22 are the horizontal and vertical scale to device pixels, for example 1.25
            // at 120 DPI.
            dpiX = source.CompositionTarget.TransformToDevice.M11;
            dpiY = source.CompositionTarget.TransformToDevice.M22;

            dispatcherTimer.Tick += new System.EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            dispatcherTimer.Start();
        }

        private void Window_SourceInitialized_1(object sender, EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            int GWL_EXSTYLE = -20;
            // Adding WS_EX_TRANSPARENT to the extended style lets mouse input pass through the
            // preview to what lies under it.
            int WS_EX_TRANSPARENT = 0x00000020;
            int extendedStyle = WinAPI.GetWindowLong(hwnd, GWL_EXSTYLE);
            WinAPI.SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle | WS_EX_TRANSPARENT);

            // Keeps the drag window out of Aero Peek, Alt+Tab and Flip3D.
            Dwm.RemoveFromAeroPeek(hwnd);
	 	    Dwm.RemoveFromAltTab(hwnd);
 		    Dwm.RemoveFromFlip3D(hwnd);
        }

        private void Window_Unloaded_1(object sender, RoutedEventArgs e)
        {
            dispatcherTimer.Stop();
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_canClose)
                e.Cancel = true;
        }
    }
}
