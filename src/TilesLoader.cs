/*
 * Loads the saved tiles into page controls in the main window's Containers_stkpnl, moves between
 * those pages, saves tile positions and removes installed tile folders. Each tile's Container and
 * Index, written by SaveTilesProperties, decide in LoadTiles which page the tile lands on and in
 * what order. The static currentIndex tracks the page being shown and is shared by
 * CurrentTileContainer, AddTile and MoveToContainer. IsTileInUse looks through the loaded tile
 * controls, so UninstallTile refuses while a tile with the same path is on any page.
 */
using CSharpAnalytics;
using MetroSidebar.Controls;
using MetroSidebarLib;
using MetroSidebarLib.TileManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace MetroSidebar
{
    public class TilesLoader
    {
        #region Tiles Managment
        public static bool UninstallTile(Tile tile)
        {
            // A tile whose path is on any loaded page is left alone and false is returned; the try
            // path and the catch path both return true.
            if (!IsTileInUse(tile.path))
            {
                try
                {
                    File.Delete(GeneralHelper.AppData_InstalledTilesFolder + tile.UniqueId + "\\tile.dll");
                    MetroSidebarLib.User32.DeleteDirectory(GeneralHelper.AppData_InstalledTilesFolder + tile.UniqueId);
                    return true;
                }
                catch
                {
                    // If the direct delete fails, the folder is emptied file by file instead, and
                    // files that cannot be deleted are renamed.
                    UninstallDir (GeneralHelper.AppData_InstalledTilesFolder + tile.UniqueId);
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Works depth first: the files of dir, then for each subfolder its files, its own
        /// subfolders and finally the emptied subfolder itself; dir itself is left in place. Each
        /// step swallows its own exceptions, so one locked item does not stop the rest.
        /// </summary>
        static void UninstallDir(string dir)
        {
            try
            {
                UninstallFiles(dir);
            }
            catch { }

            string[] dirs = new string[0];
            try
            {
                dirs = Directory.GetDirectories(dir);
            }
            catch { }
            foreach (string item in dirs)
            {
                try
                {
                    UninstallFiles(item);
                    UninstallDir(item);
                    try
                    {
                        System.IO.Directory.Delete(item);
                    }
                    catch { }
                }
                catch { }
            }
        }

        static void UninstallFiles(string dir)
        {
            // An error while listing the folder is not caught here and goes to the caller; only
            // per-file errors are handled.
            string[] files = Directory.GetFiles(dir);
            foreach (string item in files)
            {
                try
                {
                    
                    File.Delete(item);
                }
                catch
                {
                    try
                    {
                        FileInfo fi = new FileInfo(item);
                        // A file that cannot be deleted is renamed by appending a random number
                        // and an underscore, so tile.dll might become tile.dll4821_, which frees
                        // the original name.
                        fi.MoveTo(item + new Random().Next(0, 100000000) + "_");
                    }
                    catch { }
                }
            }
        }

        #endregion Tiles Managment
        #region Load

        public static void LoadTiles()
        {
            List<Tile> tiles = SettingsManager.GetTiles();
            List<TileContainerCtrl> tileContainerCtrls = new List<TileContainerCtrl>();
            int TempRoomIndex = 0;

            // The highest Container number sets how many pages are made: tiles on pages 0 and 2
            // give three controls, with page 1 left empty.
            foreach (Tile tile in tiles)
            {
                TempRoomIndex = Math.Max(TempRoomIndex, tile.Container);
            }

            for (int i = 0; i <= TempRoomIndex; i++)
            {
                tileContainerCtrls.Add(new TileContainerCtrl(false));
            }

            // A tile goes to the control whose list position equals its Container; a negative
            // Container matches none, and that tile is not added.
            foreach (Tile tile in tiles)
            {
                foreach (TileContainerCtrl tileCtrl in tileContainerCtrls)
                {
                    if (tile.Container == tileContainerCtrls.IndexOf(tileCtrl))
                    {
                        tileCtrl.AddTile(new TileCtrl(tile, false) { _isStartup = true });
                    }
                }
            }

            foreach (TileContainerCtrl tileCtrl in tileContainerCtrls)
            {

                // Tiles were added in settings order, so each page's children are lifted out,
                // sorted by saved Index and added back.
                List<TileCtrl> TempTileCtrlList = new List<TileCtrl>();
                foreach (TileCtrl x in tileCtrl.Tile_stkpnl.Children)
                {
                    TempTileCtrlList.Add(x);
                }

                tileCtrl.Tile_stkpnl.Children.Clear();
                TempTileCtrlList.Sort((x, y) => x._tile.Index.CompareTo(y._tile.Index));
                foreach (TileCtrl x in TempTileCtrlList)
                {
                    tileCtrl.AddTile(x);
                }

                // Only pages with tiles are shown, at most 12. Tag keeps the page's saved number,
                // so with an empty page 1 the page tagged 2 sits at panel position 1, and
                // _isSelected is set only on saved page 0.
                if (tileCtrl.Tile_stkpnl.Children.Count > 0 && App._mainWindow.Containers_stkpnl.Children.Count < 12)
                {
                    tileCtrl.Tag = tileContainerCtrls.IndexOf(tileCtrl);
                    if (tileContainerCtrls.IndexOf(tileCtrl) == 0)
                    {
                        tileCtrl._isSelected = true;
                    }
                    else
                    {
                        tileCtrl._isSelected = false;
                    }
                    App._mainWindow.Containers_stkpnl.Children.Add(tileCtrl);
                }
            }

            // With nothing to show, default tiles are created and loading runs again; the else
            // branch runs only once pages exist.
            if (App._mainWindow.Containers_stkpnl.Children.Count == 0)
            {
                SettingsManager.MakeDefaultTiles();
                LoadTiles();
            }
            else
            {
                if (App._mainWindow.Containers_stkpnl.Children.Count == 0)
                {
                    App._mainWindow.Containers_stkpnl.Children.Add(new TileContainerCtrl(true) { Tag = "0" });
                }

                // On any Windows user-preference change, the navigator buttons are cleared and
                // each shown page adds its own again.
                Microsoft.Win32.SystemEvents.UserPreferenceChanging += new Microsoft.Win32.UserPreferenceChangingEventHandler(delegate (object sender, Microsoft.Win32.UserPreferenceChangingEventArgs e)
                {
                    App._mainWindow.navigator_ctrl.Navigators_stkpnl.Children.Clear();
                    foreach (TileContainerCtrl tileContainerCtrl in App._mainWindow.Containers_stkpnl.Children)
                    {
                        tileContainerCtrl.SetNavigatorRadioButton();
                    }
                });

                new Thread(new ThreadStart(delegate
                {
                    // Restoring the last selected page waits 3 s, then runs on the UI thread
                    // through the dispatcher; a saved page that was dropped as empty is not restored.
                    Thread.Sleep(3000);
                    App._mainWindow.Dispatcher.Invoke(new Action(delegate
                    {
                        // Page 0 is shown already, so the view moves only to a later saved page
                        // that still exists.
                        if (SettingsManager.SelectedRoom != 0 && SettingsManager.SelectedRoom < App._mainWindow.Containers_stkpnl.Children.Count)
                            MoveToContainer(SettingsManager.SelectedRoom);
                    }));
                })).Start();
            }
        }

        #endregion Load
        #region AddTile Management

        public static void AddTile(Tile tile)
        {
            AutoMeasurement.Client.TrackEvent("Added", "Tile", "Added Tile");

            // A page tagged "blanc" gets a navigator button added.
            if (CurrentTileContainer().Tag.ToString() == "blanc")
            {
                App._mainWindow.navigator_ctrl.AddNavigator();
            }
            TileCtrl tempCtrl = new TileCtrl(tile, false);
            // The page is scrolled to its end and the tile appended; SaveTilesProperties then
            // writes the positions of every tile on every page.
            CurrentTileContainer().MainScrollViewer_scrllvwr.ScrollToEnd();
            CurrentTileContainer().AddTile(tempCtrl);
            SaveTilesProperties();
        }

        public static bool IsTileInUse(string path)
        {
            // Matches on path only, across every page, and stops at the first hit.
            foreach (TileContainerCtrl tileContainerCtrl in App._mainWindow.Containers_stkpnl.Children)
            {
                foreach (TileCtrl tileCtrl in tileContainerCtrl.Tile_stkpnl.Children)
                {
                    if (tileCtrl._tile.path == path)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion AddTile Management

        #region Containers

        /// <summary>
        /// Position in Containers_stkpnl of the page being shown; set by MoveToContainer and
        /// lowered by CurrentTileContainer when it is out of range.
        /// </summary>
        public static int currentIndex = 0;

        public static TileContainerCtrl CurrentTileContainer()
        {
            try
            {
                return ((TileContainerCtrl)App._mainWindow.Containers_stkpnl.Children[currentIndex]);
            }
            catch
            {
                // When the index is past the end it is lowered by one and tried again, so 3 pages
                // with currentIndex 3 give page 2; a gap of two or more still throws.
                currentIndex--;
                return ((TileContainerCtrl)App._mainWindow.Containers_stkpnl.Children[currentIndex]);
            }
        }

        public static void MoveToContainer(int index)
        {
            // Nothing is animated when index is already current, but the index, the scroll buttons
            // and the saved SelectedRoom are still refreshed.
            if (currentIndex != index)
            {
                // The navigator button at the same position as the target page is checked.
                foreach (RadioButton item in App._mainWindow.navigator_ctrl.Navigators_stkpnl.Children)
                {
                    if (App._mainWindow.navigator_ctrl.Navigators_stkpnl.Children.IndexOf(item) == index)
                    {
                        item.IsChecked = true;
                    }
                }

                foreach (TileContainerCtrl tileContainerCtrl in App._mainWindow.Containers_stkpnl.Children)
                {
                    // Pages before the target get "cl" when moving forward, and those between the
                    // old and new page also get "cle". Pages after it get "cr", and the target
                    // gets "or" forward or "ol" backward. Going from 0 to 2: page 0 gets cl, page
                    // 1 cl and cle, page 2 or, page 3 cr.
                    if (App._mainWindow.Containers_stkpnl.Children.IndexOf(tileContainerCtrl) < index)
                    {
                        if (currentIndex < index)
                        {
                            tileContainerCtrl.Animate("cl");
                        }
                        if (App._mainWindow.Containers_stkpnl.Children.IndexOf(tileContainerCtrl) > currentIndex)
                        {
                            tileContainerCtrl.Animate("cle");
                        }
                    }
                    else if (App._mainWindow.Containers_stkpnl.Children.IndexOf(tileContainerCtrl) > index)
                    {
                        tileContainerCtrl.Animate("cr");
                    }
                    else if (App._mainWindow.Containers_stkpnl.Children.IndexOf(tileContainerCtrl) == index)
                    {
                        try
                        {
                            // The moving-tile helper is pointed at the target page and its
                            // FirstIndex is reset to 0; any error here is ignored.
                            App._movingTile._parentTileContainerCtrl = tileContainerCtrl;
                            App._movingTile.FirstIndex = 0;
                        }
                        catch { }
                        if (currentIndex < index)
                        {
                            tileContainerCtrl.Animate("or");
                        }
                        else
                        {
                            tileContainerCtrl.Animate("ol");
                        }
                    }
                }
            }

            currentIndex = index;
            ((TileContainerCtrl)App._mainWindow.Containers_stkpnl.Children[index]).CheckScrollButtonAbility();
            // The selected page is saved on every call, so LoadTiles can restore it on the next
            // start.
            SettingsManager.SelectedRoom = index;
            SettingsManager.SaveSettings();
        }

        public static void SaveTilesProperties()
        {
            // Index is the child's position among all children of the page panel, not only among
            // tiles, and Container is the page's position in Containers_stkpnl, not its Tag.
            foreach (TileContainerCtrl tileContainerCtrl in App._mainWindow.Containers_stkpnl.Children)
            {
                foreach (var item in tileContainerCtrl.Tile_stkpnl.Children)
                {
                    if (item.GetType() == typeof(TileCtrl))
                    {
                        ((TileCtrl)item)._tile.Index = tileContainerCtrl.Tile_stkpnl.Children.IndexOf((TileCtrl)item);
                        ((TileCtrl)item)._tile.Container = App._mainWindow.Containers_stkpnl.Children.IndexOf(tileContainerCtrl);
                        // Each tile's settings file is rewritten on every call, whether or not the
                        // tile moved.
                        SettingsManager.MakeTileSettingsFile(((TileCtrl)item)._tile);
                    }
                }
            }
        }


        #endregion Containers
    }
}
