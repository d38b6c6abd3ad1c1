/*
 * A WPF window that lists tiles from two sources as radio buttons, shows a preview of the checked
 * one, and lets the user add checked tiles or uninstall an installed one. Built-in tiles come from
 * every skin subfolder, and installed tiles come from installed-tile subfolders that contain a
 * tile.ini. Storyboard_Completed_1 starts a BackgroundWorker that runs GetTiles. GetTiles calls
 * AddTile for each folder, and AddTile builds each button on the UI dispatcher. When the worker
 * completes, it runs any pending TilesLoaded_Completed action, sets _isTilesLoaded and selects the
 * tile path given to the constructor. GoToOverView reads that flag to act at once or defer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.IO;
using MetroSidebar.Store;
using CSharpAnalytics;
using static CSharpAnalytics.AutoMeasurement;

namespace MetroSidebar
{
    /// <summary>
    /// Interaction logic for TilesBrowser.xaml
    /// </summary>
    public partial class TilesBrowser : Window
    {
        /// <summary>
        /// Path of the tile to select once loading finishes; the worker's completion handler passes
        /// it to SelectTile.
        /// </summary>
        private string _targetTilePath;
        /// <summary>
        /// Stays false until the worker's completion handler runs; GoToOverView uses it to choose
        /// between acting now and deferring.
        /// </summary>
        private bool _isTilesLoaded = false;

        public TilesBrowser(string targetTilePath)
        {
            this.InitializeComponent();

            this._targetTilePath = targetTilePath;

            // Hands both child controls a back-reference to this window.
            StoreBrowser_ctrl._parentTilesBrowser = this;
            StoreDownloads_ctrl._parentTilesBrowser = this;
        }

        private void LoadSettings()
        {
        }

        /// <summary>
        /// Holds at most one deferred action; it is invoked once when loading completes, and a null
        /// value makes that call throw into an empty catch.
        /// </summary>
        public Action TilesLoaded_Completed;

        public void GoToOverView(string id)
        {
            if (_isTilesLoaded == true)
            {
                Store_tabitem.IsSelected = true;
                StoreBrowser_ctrl.Overview_ctrl.Show(new OnlineTile { Id = id });
            }
            else
            {
                // Assignment replaces any earlier deferred request, so only the last call made
                // before loading finishes takes effect.
                TilesLoaded_Completed = () =>
                {
                    Store_tabitem.IsSelected = true;
                    StoreBrowser_ctrl.Overview_ctrl.Show(new OnlineTile { Id = id });
                };
            }
        }

        public void ShrdbtnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TileInfo_ctrl.Hide();
        }

        public void ShrdbtnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // UniqueId "0" is what AddTile sets when the folder name is not a number, and this
            // branch treats such a button as living in Tiles_stkpnl. Example: index 2 at scroll
            // offset 0 gives y = 2*35 + 140 = 210.
            if (((MetroSidebarLib.TileManager.Tile)((RadioButton)sender).Tag).UniqueId == "0")
            {
                int y = Tiles_stkpnl.Children.IndexOf((RadioButton)sender) * (35) + 140 - (int)Tiles_scrollviewer.VerticalOffset;
                double x = ((RadioButton)sender).ActualWidth;
                Point location = new Point(x, y);
                TileInfo_ctrl.Show(location, sender);
            }
            else
            {
                // Installed buttons sit below the whole built-in list, so that list's height plus
                // 55 is added. Example: index 1, list height 350, offset 100 gives 35 + 140 + 55 +
                // 350 - 100 = 480.
                int y = InstalledTiles_stkpnl.Children.IndexOf((RadioButton)sender) * (35) + 140 + 55 + (int)Tiles_stkpnl.ActualHeight - (int)Tiles_scrollviewer.VerticalOffset;
                double x = ((RadioButton)sender).ActualWidth;
                Point location = new Point(x, y);
                TileInfo_ctrl.Show(location, sender);
            }
        }

        public void RefreshRightSide()
        {
            ((Storyboard)this.Resources["RightSideAnim"]).Begin();
        }

        /// <summary>
        /// Only installed tiles are searched. If no path matches, selected is a fresh RadioButton
        /// with no Tag, UpdatePreview throws, and the catch swallows it, leaving the current preview
        /// in place.
        /// </summary>
        public void SelectTile(string tilePath)
        {
            RadioButton selected = new RadioButton();
            // The loop does not stop at a match, so if several installed tiles share the path, the
            // last one ends up selected.
            foreach (RadioButton item in InstalledTiles_stkpnl.Children)
            {
                if (((MetroSidebarLib.TileManager.Tile)item.Tag).path == tilePath)
                {
                    item.IsChecked = true;
                    // Installed tiles sit below the built-in list, so scrolling to the bottom
                    // brings the match into view.
                    Tiles_scrollviewer.ScrollToBottom();
                    selected = item;
                    Local_tabitem.IsSelected = true;
                    StoreDownloads_ctrl.Hide();
                }
            }

            RefreshRightSide();
            try
            {
                UpdatePreview(selected);
            }
            catch { }
        }
        public void ShrdbtnOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // WPF groups RadioButtons by parent panel, so the two lists are separate groups.
            // Unchecking the other panel's buttons keeps a single selection across both lists.
            if (((MetroSidebarLib.TileManager.Tile)((System.Windows.Controls.RadioButton)sender).Tag).UniqueId == "0")
            {
                // Built-in tiles have no uninstall option, so the button is hidden for them.
                Uninstall_btn.Visibility = Visibility.Collapsed;

                foreach (var item in InstalledTiles_stkpnl.Children)
                {
                    var button = (RadioButton)(item);
                    button.IsChecked = false;
                }
            }
            else
            {
                Uninstall_btn.Visibility = Visibility.Visible;
                foreach (var item in Tiles_stkpnl.Children)
                {
                    var button = (RadioButton)(item);
                    button.IsChecked = false;
                }
            }

            RefreshRightSide();
            // Wired to Checked, so this runs both on user clicks and whenever code sets IsChecked
            // to true.
            UpdatePreview(sender);
        }

        public bool UpdatePreview(Object sender)
        {
            // Throws if sender is not a RadioButton tagged with a Tile; SelectTile relies on
            // catching that. The method returns true on every path that does not throw.
            var previewImage = ((MetroSidebarLib.TileManager.Tile)((System.Windows.Controls.RadioButton)sender).Tag).Preview;

            if (previewImage != null)
            {
                // The image is sized to the bitmap's own pixel dimensions.
                Preview_img.Width = previewImage.PixelWidth;
                Preview_img.Height = previewImage.PixelHeight;
                Preview_img.Source = previewImage;
            }
            else
            {
                // A tile without a preview gets a packaged placeholder image at a fixed 270 by
                // 100.
                Preview_img.Width = 270;
                Preview_img.Height = 100;
                Preview_img.Source = new BitmapImage(new Uri(@"/MetroSidebar;component/Images/NOPREVIEW.PNG", UriKind.Relative));
            }

            return true;
        }
       
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Records the screen view with the analytics client.
            AutoMeasurement.Client.TrackScreenView("Tiles Browser");

            // Gives the bottom bar a back-reference to this window.
            BottomBar_ctrl._parentStoreBrowser = this;

            ((Storyboard)this.Resources["LoadingAnim"]).Begin();

            ((Storyboard)this.Resources["LoadingTrans"]).Begin();

            LoadSettings();
            
            // Brings the window to the foreground.
            Activate();

            // A blank page to add tiles to while this browser is open; EndEditNavigators on closing
            // drops it again if it is still empty.
            App._mainWindow.navigator_ctrl.AddNavigator();
        }

        private void Add_btn_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in Tiles_stkpnl.Children)
            {
                var button = (RadioButton)(item);

                if (button.IsChecked == true)
                {
                    // Each checked tile is added as a new Tile with the same path and a new
                    // UniqueId. The id is a random number below 100000000 joined as text to the
                    // current millisecond, so 4821 and 37 give "482137".
                    var tile = new MetroSidebarLib.TileManager.Tile { path = ((MetroSidebarLib.TileManager.Tile)button.Tag).path, UniqueId = new Random().Next(0, 100000000) + DateTime.Now.Millisecond.ToString() };
                    TilesLoader.AddTile(tile);
                }
            }

            // Both lists are scanned; after ShrdbtnOnClick at most one button across them should
            // be checked.
            foreach (var item in InstalledTiles_stkpnl.Children)
            {
                var button = (RadioButton)(item);

                if (button.IsChecked == true)
                {
                    var tile = new MetroSidebarLib.TileManager.Tile { path = ((MetroSidebarLib.TileManager.Tile)button.Tag).path, UniqueId = new Random().Next(0, 100000000) + DateTime.Now.Millisecond.ToString() };
                    TilesLoader.AddTile(tile);
                }
            }
        }

        /// <summary>
        /// Pairs with the AddNavigator call in Window_Loaded.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            App._mainWindow.navigator_ctrl.EndEditNavigators();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            // The folder scan runs on a worker thread so the window stays responsive while the
            // loading animation plays.
            System.ComponentModel.BackgroundWorker wrk = new System.ComponentModel.BackgroundWorker();
            wrk.DoWork += new System.ComponentModel.DoWorkEventHandler((s, args) =>
            {

                GetTiles();
            });

            // BackgroundWorker raises this on the thread that started it, here the UI thread, so
            // controls can be touched directly.
            wrk.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((s, args) =>
            {
                try
                {
                    // Runs the request deferred by GoToOverView; with none, the null call throws
                    // and is swallowed.
                    TilesLoaded_Completed();               
                }
                catch { }

                _isTilesLoaded = true;

                try
                {
                    // The separator rectangle is hidden when no installed tiles were found.
                    if (InstalledTiles_stkpnl.Children.Count == 0)
                    {
                        Installed_rect.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        InstalledTiles_stkpnl.Dispatcher.Invoke(new Action(() =>
                        {
                            Installed_rect.Visibility = Visibility.Visible;
                        }));
                    }
                    RefreshRightSide();

                    ((System.Windows.Controls.RadioButton)Tiles_stkpnl.Children[0]).IsChecked = true;

                    // Checking the first built-in tile fires ShrdbtnOnClick to show its preview.
                    // SelectTile may then move the selection to the target installed tile. If the
                    // built-in list is empty, the index throws and the rest of this block is
                    // skipped.
                    Tiles_Loader.Visibility = Visibility.Collapsed;
                    SelectTile(_targetTilePath);

                    ((Storyboard)this.Resources["LoadingTrans"]).Stop();
                }
                catch { }
            });


            wrk.RunWorkerAsync();
        }

        public void GetTiles()
        {
            // Runs on the worker thread; UI changes go through AddTile's Dispatcher.Invoke.
            MetroSidebarLib.SettingsManager.LoadSettings();

            // Every skin subfolder is listed without a tile.ini check, unlike the installed
            // folders below.
            foreach (var path in Directory.GetDirectories(MetroSidebarLib.GeneralHelper.SkinFolder))
            {
                AddTile(path, false);
            }

            foreach (var path in Directory.GetDirectories(MetroSidebarLib.GeneralHelper.AppData_InstalledTilesFolder))
            {
                if (File.Exists(path + "\\tile.ini"))
                {
                    AddTile(path, true);
                }
            }
        }

        public void AddTile(string path, bool isInstalled)
        {
            // Any failure while handling one folder skips only that tile.
            try
            {
                // The last path segment is the folder name.
                var splitted = path.Split(System.IO.Path.DirectorySeparatorChar);

                var tile = new MetroSidebarLib.TileManager.Tile { path = path };

                try
                {
                    // A numeric folder name becomes the id, so "007" gives "7". A non-numeric or
                    // out-of-range name makes Convert throw, and the id becomes "0".
                    tile.UniqueId = Convert.ToInt64(splitted[splitted.LongLength - 1]).ToString();
                }
                catch
                {
                    tile.UniqueId = "0";
                }

                if (isInstalled == true)
                {
                    // Invoke blocks the worker until the button exists, so buttons are added in
                    // folder order.
                    InstalledTiles_stkpnl.Dispatcher.Invoke(new System.Action(() =>
                    {
                        RadioButton rd = new RadioButton();

                        rd.Content = tile.Name.ToString();
                        rd.Tag = tile;
                        // The same three handlers are wired in both branches; only the target
                        // panel differs.
                        rd.Checked += new RoutedEventHandler(ShrdbtnOnClick);
                        rd.MouseEnter += new MouseEventHandler(ShrdbtnMouseEnter);
                        rd.MouseLeave += new MouseEventHandler(ShrdbtnMouseLeave);

                        InstalledTiles_stkpnl.Children.Add(rd);
                    }));
                }
                else
                {
                    Tiles_stkpnl.Dispatcher.Invoke(new System.Action(() =>
                    {
                        RadioButton rd = new RadioButton();

                        rd.Content = tile.Name.ToString();
                        rd.Tag = tile;
                        rd.Checked += new RoutedEventHandler(ShrdbtnOnClick);
                        rd.MouseEnter += new MouseEventHandler(ShrdbtnMouseEnter);
                        rd.MouseLeave += new MouseEventHandler(ShrdbtnMouseLeave);

                        Tiles_stkpnl.Children.Add(rd);
                    }));
                }
            }
            catch
            {
            }
        }

        private void Local_tabitem_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Only the first checked installed tile is handled because of the break below.
        /// </summary>
        private void Uninstall_btn_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in InstalledTiles_stkpnl.Children)
            {
                var button = (RadioButton)(item);

                if (button.IsChecked == true)
                {
                    // A false result means the tile could not be removed, and an error
                    // notification is shown instead.
                    if(TilesLoader.UninstallTile((MetroSidebarLib.TileManager.Tile)button.Tag))
                    {
                        AutoMeasurement.Client.TrackEvent("Uninstalled", "Tile", "Uninstalled Tile");
                        // button is removed before IndexOf runs, so IndexOf returns -1 and the
                        // index is 0; the first remaining installed tile gets checked. With no
                        // installed tiles left, the fallback checks the first built-in tile and
                        // scrolls to the top.
                        this.InstalledTiles_stkpnl.Children.Remove(button);

                        try
                        {
                            ((RadioButton)this.InstalledTiles_stkpnl.Children[this.InstalledTiles_stkpnl.Children.IndexOf(button) + 1]).IsChecked = true;
                        }
                        catch
                        {
                            try
                            {
                                ((RadioButton)Tiles_stkpnl.Children[0]).IsChecked = true;
                                Tiles_scrollviewer.ScrollToHome();
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // The message gives being in use as the reason for any false result from
                        // UninstallTile.
                        ShowError("Can't uninstall " + ((MetroSidebarLib.TileManager.Tile)button.Tag).Name, "Tile is being in use.");
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Shows the message through the app's notification window with an empty callback.
        /// </summary>
        private void ShowError(string title, string message)
        {
            App._notificationWindow.Display(title, message, () =>
            {
            });
        }

        private void Window_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            // Keeps the store browser at least as wide as its container after every resize.
            StoreBrowser_ctrl.MinWidth = Container_grd.ActualWidth;
        }

        private void Window_StateChanged_1(object sender, EventArgs e)
        {
            // Swaps the maximize and restore icons and tooltip to match the new state, and applies
            // a 5-pixel margin while maximized.
            if (WindowState == System.Windows.WindowState.Maximized)
            {
                main_grd.Margin = new Thickness(5);
                Maximize_img.Visibility = Visibility.Collapsed;
                Restore_img.Visibility = Visibility.Visible;
                Maximize_btn.ToolTip = "Restore";
            }
            else
            {
                main_grd.Margin = new Thickness(0);
                Maximize_img.Visibility = Visibility.Visible;
                Restore_img.Visibility = Visibility.Collapsed;
                Maximize_btn.ToolTip = "Maximize";
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal; Window_StateChanged_1 also fires and sets the
            // same icons and tooltip.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                Maximize_img.Visibility = Visibility.Visible;
                Restore_img.Visibility = Visibility.Collapsed;
                Maximize_btn.ToolTip = "Maximize";
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                Maximize_img.Visibility = Visibility.Collapsed;
                Restore_img.Visibility = Visibility.Visible;
                Maximize_btn.ToolTip = "Restore";
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Minimizes the window.
            this.WindowState = System.Windows.WindowState.Minimized;
        }
    }
}
