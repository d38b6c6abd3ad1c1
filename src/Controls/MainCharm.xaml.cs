/*
 * Keeps the list of selected tiles and turns the charm's action buttons on or off to match it.
 * AddTile and RemoveTile change the selection. With one tile, CheckSettings and CheckEnlargement
 * decide which actions apply to it; with several, settings and resizing are turned off. The button
 * handlers act on the first tile or on every selected tile and then call HideCharm, which
 * collapses each tile's selection border, empties the list and plays the hide storyboard. The
 * single-tile checks and the Settings, Larger and Smaller handlers read _SelectedTiles[0], so they
 * need a non-empty selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using MetroSidebarData;
using MetroSidebarLib;

namespace MetroSidebar.Controls
{
    /// <summary>
    /// Interaction logic for MainCharm.xaml
    /// </summary>
    public partial class MainCharm
    {
        /// <summary>
        /// Selected tiles in the order they were added; index 0 is the tile the single-tile actions
        /// work on. HideCharm empties it.
        /// </summary>
        public System.Collections.ObjectModel.Collection<TileCtrl> _SelectedTiles = new System.Collections.ObjectModel.Collection<TileCtrl>();

        public MainCharm()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Selects a tile to show its properties.
        /// </summary>
        public void AddTile(TileCtrl tileCtrl)
        {
            _SelectedTiles.Add(tileCtrl);
            // With two or more tiles, only clearing, removing and recoloring stay available.
            // Remove and TileColor keep the enabled state that CheckEnlargement gave them for the
            // first tile.
            if (_SelectedTiles.Count > 1)
            {
                Settings_btn.IsEnabled = false;
                Smaller_btn.IsEnabled = false;
                Larger_btn.IsEnabled = false;
                ClearSelection_btn.IsEnabled = true;

            }

            else if (_SelectedTiles.Count == 1)
            {
                CheckSettings();
                
                ClearSelection_btn.IsEnabled = false;
                CheckEnlargement();


            }

            // The show storyboard is started only while the Trans offset is at least 20; otherwise
            // the charm is left as it is.
            if (Trans.Y >= 20)
                ShowCharm();
        }

        /// <summary>
        /// Unselects a tile to hide its properties.
        /// </summary>
        public void RemoveTile(TileCtrl tileCtrl)
        {
            _SelectedTiles.Remove(tileCtrl);
            // Dropping to zero hides the charm and resets the buttons. Dropping to one re-runs the
            // single-tile checks. Two or more leaves the buttons as the multi-selection set them.
            if (!(_SelectedTiles.Count > 0))
                HideCharm();
            else if (_SelectedTiles.Count == 1)
            {
                CheckSettings();
                
                ClearSelection_btn.IsEnabled = false;
                CheckEnlargement();


            }
        }

        /// <summary>
        /// Enables Larger or Smaller for a resizable tile. If the small and large heights are
        /// equal, neither applies; otherwise a Size of "1" offers only Smaller and any other Size
        /// offers only Larger. It also enables Remove and TileColor, which HideCharm turns off.
        /// </summary>
        private void CheckEnlargement()
        {
            //enlarge/schrink check
            if (!(_SelectedTiles[0].tileSmallHeight == _SelectedTiles[0].tileLargeHeight))
            {
                if (_SelectedTiles[0]._tile.Size == "1")
                {
                    Larger_btn.IsEnabled = false;
                    Smaller_btn.IsEnabled = true;
                }
                else
                {
                    Larger_btn.IsEnabled = true;
                    Smaller_btn.IsEnabled = false;
                }
            }
            else
            {
                Larger_btn.IsEnabled = false;
                Smaller_btn.IsEnabled = false;
            }
           

            Remove_btn.IsEnabled = true;
            TileColor_btn.IsEnabled = true;
        }

        /// <summary>
        /// Settings is offered only when the first tile supplies a settings window.
        /// </summary>
        private void CheckSettings()
        {
            //settings check

            if (_SelectedTiles[0]._tile.SettingsWindow == null)
                Settings_btn.IsEnabled = false;
            else
                Settings_btn.IsEnabled = true;
        }

        /// <summary>
        /// Shows the charm
        /// </summary>
        public void ShowCharm()
        {
            (Resources["ShowAnim"] as Storyboard).Begin();
        }

        /// <summary>
        /// Hides the charm
        /// </summary>
        public void HideCharm()
        {
            // Selection borders are collapsed before Clear, because after it the tiles are no
            // longer reachable from here.
            foreach (TileCtrl tile in _SelectedTiles)
            {
                tile.Selector_brdr.Visibility = Visibility.Collapsed;
            }
            _SelectedTiles.Clear();
            (Resources["HideAnim"] as Storyboard).Begin();

            // ClearSelection_btn is not reset here; ClearSelection does that.
            Larger_btn.IsEnabled = false;
            Smaller_btn.IsEnabled = false;
            Settings_btn.IsEnabled = false;
            Remove_btn.IsEnabled = false;
            TileColor_btn.IsEnabled = false;
        }

        private void Remove_btn_Click(object sender, RoutedEventArgs e)
        {
            // Each tile's settings file is deleted before the tile unloads. The 20 ms Sleep blocks
            // the UI thread once per tile, so removing three tiles stalls for about 60 ms.
            foreach (TileCtrl tile in _SelectedTiles)
            {
                SettingsManager.DeleteTileSettingsFile(tile._tile);
                tile.Unload();
                System.Threading.Thread.Sleep(20);
            }
            // HideCharm then empties the selection, so the removed tiles are not left selected.
            HideCharm();
        }

        private void Settings_btn_Click(object sender, RoutedEventArgs e)
        {
            // The id, current content and path are packed into the window's Tag as an object
            // array. The open-window scan below reads element 0 of that array to find a settings
            // window for this tile.
            Window window = _SelectedTiles[0]._tile.SettingsWindow;
            object[] data = new object[] { _SelectedTiles[0]._tile.UniqueId, _SelectedTiles[0].ContentPresenter_cntpsntr.Content, _SelectedTiles[0]._tile.path };
            try
            {
                window.Tag = data;
            }
            catch { }
            // A loaded window whose Tag array starts with this tile's UniqueId is brought forward,
            // and the method returns without hiding the charm. Windows whose Tag is not such an
            // array throw inside the try and are skipped.
            foreach (Window wind in Application.Current.Windows)
            {
                try
                {
                    if ((string)((object[])wind.Tag)[0] == _SelectedTiles[0]._tile.UniqueId)
                    {
                        if (wind.IsLoaded)
                        {
                            wind.Activate();
                            return;
                        }
                    }
                }
                catch { }
            }
            
            try
            {
                // A failure in Show is swallowed, and the charm is hidden either way.
                window.Show();
            }
            catch { }
            HideCharm();
        }

        private void Larger_btn_Click(object sender, RoutedEventArgs e)
        {
            // Resizing acts on the first tile only; Larger and Smaller are enabled only when
            // exactly one tile is selected.
            _SelectedTiles[0].Enlarge();
            HideCharm();
        }

        private void Smaller_btn_Click(object sender, RoutedEventArgs e)
        {
            _SelectedTiles[0].Smaller();
            HideCharm();
        }

        private void ClearSelection_btn_Click(object sender, RoutedEventArgs e)
        {
            ClearSelection();
        }
        
        public void ClearSelection()
        {
            // Hides first, because HideCharm leaves ClearSelection_btn enabled.
            HideCharm();
            ClearSelection_btn.IsEnabled = false;
        }
        private void StackPanel_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
        }

        private void TileColor_btn_Click(object sender, RoutedEventArgs e)
        {
            // The color picker is opened on its own. No selected tile is handed to it here, and
            // the charm stays shown.
            ColorPicker colorPicker = new ColorPicker();
            colorPicker.ShowWindow();
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            
        }
    }
}
