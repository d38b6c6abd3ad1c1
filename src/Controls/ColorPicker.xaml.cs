/*
 * Runs a popup WPF window that sets the background colour and opacity of the tiles selected in the
 * main window's charm, plus the sidebar's own background and opacity. The colors table holds 18
 * groups of 12 hex strings: checking a main-colour button loads its group into the 12 sub-colour
 * buttons, and checking a sub-colour animates it onto every selected tile and stores its string.
 * ShowWindow reads the current tile and sidebar state into the controls before showing. HideWindow
 * saves everything and starts the hide animation. Both opacity sliders are inverted, so a slider
 * value of 0 means fully opaque.
 */
using MetroSidebarLib;
using System;
using System.Windows;
using System.Windows.Media;

using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls;
using MetroSidebar.Classes;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace MetroSidebar.Controls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : Window
    {
        public bool _isShown = false;

        /// <summary>
        /// 216 lowercase entries, grouped so that entries 12n to 12n+11 belong to the main button
        /// at index n of MainItems_stkpnl; DoSelectColor lowercases its input to match them.
        /// </summary>
        private string[] colors = new string[]
        {
            "#0b0f10", "#1f2627", "#353c3d", "#4b5354", "#636b6c", "#7c8485", "#000000", "#1e2223", "#323637", "#454b4c", "#5c6162", "#727878",
            "#1b1918", "#363432", "#474342", "#575451", "#696663", "#777777", "#0e0e0c", "#1e1e1d", "#312f2e", "#434241", "#565554", "#6b6b6b",
            "#6e0012", "#8d0017", "#ad001d", "#cf0023", "#f10025", "#ff2c37", "#54001d", "#710025", "#90012d", "#ad2a3f", "#cd484a", "#eb6360",
            "#4f0006", "#6d000c", "#8c0001", "#ac0000", "#cd0000", "#ef0000", "#380003", "#510000", "#6e0000", "#8b1202", "#a9331a", "#c84e31",
            "#660003", "#850000", "#a40000", "#c60000", "#e61f00", "#ff4608", "#500000", "#6c0000", "#891700", "#a73511", "#c65129", "#e56b41",
            "#740000", "#920000", "#b32800", "#d34500", "#f26000", "#ff7c1c", "#5f1300", "#7b2c00", "#984512", "#b65e2b", "#d37742", "#f2925c",
            "#713400", "#8f4c00", "#ad6500", "#cb7e00", "#eb9900", "#ffb317", "#4d2600", "#683b00", "#835300", "#a06c13", "#bc852f", "#da9f49",
            "#653d00", "#825400", "#a06d00", "#bd8600", "#dca000", "#ffbf00", "#452a00", "#5f4000", "#7a5800", "#97700a", "#b38928", "#d0a444",
            "#002800", "#003c00", "#005500", "#1f6e00", "#418700", "#5ea200", "#002300", "#173800", "#304f00", "#496700", "#638118", "#7d9b34",
            "#003f00", "#005700", "#007200", "#008c00", "#30a700", "#54c300", "#003a00", "#0a550f", "#386a00", "#52841b", "#6c9e36", "#87ba51",
            "#002900", "#004320", "#00592c", "#007443", "#00905b", "#00ab60", "#00270e", "#003c23", "#005338", "#006d4f", "#248768", "#44a177",
            "#002a2f", "#003f45", "#00585c", "#007275", "#008d8f", "#00a8a9", "#002526", "#003a3c", "#005252", "#006b6b", "#258584", "#449f9e",
            "#002568", "#003981", "#00509b", "#0068b7", "#0082d4", "#009bf0", "#002149", "#003661", "#004c7a", "#1e6494", "#407eaf", "#5c97ca",
            "#000079", "#001b95", "#002db0", "#0041cb", "#0058e9", "#006aff", "#00004a", "#001963", "#002d7c", "#234296", "#435ab2", "#596cc7",
            "#00006f", "#000084", "#1e0098", "#3b0dad", "#5424c3", "#6c39d9", "#0f003e", "#180052", "#2f1763", "#422776", "#56398a", "#6b4b9f",
            "#2a0075", "#490090", "#6700ab", "#8500c7", "#a400e4", "#bf00ff", "#260048", "#3d0060", "#57007a", "#711993", "#8d37af", "#a74fc8",
            "#7f0023", "#9e0038", "#bd004d", "#dd0065", "#ff007f", "#ff3e98", "#5f0023", "#7c0039", "#98204f", "#b53e67", "#d45b81", "#f2759a",
            "#6f0036", "#8d004d", "#ab0064", "#ca007e", "#ea0098", "#ff21b3", "#55002d", "#700043", "#8c005a", "#a92673", "#c6468d", "#e461a7"
        };

        /// <summary>
        /// Adding RefreshSubColor after InitializeComponent means any Checked handlers attached in
        /// XAML run before it on the same button.
        /// </summary>
        public ColorPicker()
        {
            InitializeComponent();
            SelectionChanged(RefreshSubColor);
        }


        /// <summary>
        /// Setting IsChecked to true on a button that is already checked raises no event, so the
        /// checked sub button is cleared and re-checked to raise Checked again after its background
        /// has changed; exceptions from that re-raise are ignored.
        /// </summary>
        public void RefreshSubColor(object sender, RoutedEventArgs e)
        {
            foreach (RadioButton Rdb2 in this.Container_wrppnl.Children)
            {
                if (Rdb2.IsChecked == true)
                {
                    try
                    {
                        Rdb2.IsChecked = false;
                        Rdb2.IsChecked = true;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// CheckBackgrounds and CheckOpacities read _SelectedTiles[0], so at least one tile must be
        /// selected before this is called or it throws.
        /// </summary>
        public void ShowWindow()
        {
            _isShown = true;

            // EnsureHandle creates the native window handle if it does not exist yet, so the
            // foreground call works before Show has run.
            MetroSidebarLib.WinAPI.SetForegroundWindow(new WindowInteropHelper(this).EnsureHandle());

            // Places the window 302 units to the left of the main window, and 400 units above the
            // main window's bottom edge measured from its ActualHeight.
            Left = App._mainWindow.Left - 302;
            Top = App._mainWindow.ActualHeight - 400;

            CheckBackgrounds();

            CheckOpacities();

            // Stored opacity is on a 0 to 100 scale and the slider is its inverse: an opacity of
            // 80 puts the slider at 20.
            SidebarOpacity_slider.Value = System.Math.Abs(100 - SettingsManager.Opacity);

            Show();

            // The selected tiles' selector borders are dimmed to 0.1 while the picker is open;
            // HideWindow restores them to 1.
            foreach (TileCtrl tile in App._mainWindow.MainCharm_ctrl._SelectedTiles)
            {
                tile.Selector_brdr.Opacity = 0.1;
            }

            ((Storyboard)this.Resources["ShowAnim"]).Begin();
        }

        /// <summary>
        /// Saves before resetting any state, so the values read from the sliders are the ones being
        /// persisted.
        /// </summary>
        public void HideWindow()
        {
            SaveSettings();

            _isShown = false;
            App._mainWindow.MainCharm_ctrl.TileColor_btn.IsChecked = false;
            foreach (TileCtrl tile in App._mainWindow.MainCharm_ctrl._SelectedTiles)
            {
                tile.Selector_brdr.Opacity = 1;
            }
            App._mainWindow.MainCharm_ctrl.HideCharm();

            ((Storyboard)this.Resources["HideAnim"]).Begin();
            Interactions.LostFocusCase();
        }

        /// <summary>
        /// Reverses the slider inversion: a slider value of 20.4 rounds to 20 and is stored as
        /// opacity 80.
        /// </summary>
        private void SaveSettings()
        {
            SettingsManager.Opacity = (int)System.Math.Abs(100 - System.Math.Round(this.SidebarOpacity_slider.Value));

            SettingsManager.SaveSettings();

            foreach (TileCtrl Ctrl in App._mainWindow.MainCharm_ctrl._SelectedTiles)
            {
                // A failure writing one tile's file is swallowed so the remaining tiles are still
                // written.
                try { SettingsManager.MakeTileSettingsFile(Ctrl._tile); }
                catch { }
            }
        }

        /// <summary>
        /// Tile backgrounds are compared as strings, so the same colour written in a different
        /// letter case counts as different. When every tile matches, that colour's group and button
        /// are selected; when they differ, only the first main group is checked.
        /// </summary>
        private void CheckBackgrounds()
        {
            DoSelectSidebarColor();
            //check if we have 2 different colors
            var firstBackground = App._mainWindow.MainCharm_ctrl._SelectedTiles[0]._tile.Background;
            bool differentBackground = false;
            foreach (TileCtrl tile in App._mainWindow.MainCharm_ctrl._SelectedTiles)
            {
                if (tile._tile.Background != firstBackground) differentBackground = true;
            }
            if (!differentBackground)
            {
                DoSelectColor(firstBackground);
            }
            else
            {
                ((RadioButton)((this.MainItems_stkpnl.Children[0]))).IsChecked = true;
            }
        }

        /// <summary>
        /// Tile opacities are stored as whole numbers from 0 to 100. If they all match, the slider
        /// shows the inverse, so 70 gives 30. If they differ, the slider is set to 0, the position
        /// for full opacity.
        /// </summary>
        private void CheckOpacities()
        {
            var firstOpacity = App._mainWindow.MainCharm_ctrl._SelectedTiles[0]._tile.Opacity;
            bool different = false;
            foreach (TileCtrl tile in App._mainWindow.MainCharm_ctrl._SelectedTiles)
            {
                if (!(tile._tile.Opacity == firstOpacity)) different = true;
            }
            if (!different)
            {
                this.TileOpacity_slider.Value = System.Math.Abs(100 - firstOpacity);
            }
            else
            {
                this.TileOpacity_slider.Value = 0;
            }
        }

        /// <summary>
        /// Matches each button's background, converted to an invariant string, against
        /// SettingsManager.Background. SidebarRDBTN_Checked writes that setting with the same
        /// converter, so the formats agree. If nothing matches, no button is checked. Any exception
        /// falls back to the first button.
        /// </summary>
        public void DoSelectSidebarColor()
        {
            try
            {
                foreach (RadioButton RdB in SidebarMainItems_stkpnl.Children)
                {
                    if ((new BrushConverter().ConvertToInvariantString(RdB.Background) == SettingsManager.Background)) { RdB.IsChecked = true; }
                }
            }
            catch
            {
                ((RadioButton)(this.SidebarMainItems_stkpnl.Children[0])).IsChecked = true;
            }
        }

        /// <summary>
        /// The group is the string's array index divided by 12. For example, "#ff007f" sits at
        /// index 196, and 196 / 12 = 16, so main button 16 is checked. Checking it loads that group
        /// into the sub buttons before the second loop matches by Tag. An unknown string gives
        /// IndexOf −1, and −1 / 12 truncates to 0, so group 0 is used. A null brush throws in both
        /// blocks and falls back to the first main button.
        /// </summary>
        public void DoSelectColor(string brush)
        {
            try
            {
                //select the main color
                int mainPosition = System.Math.Abs(Array.IndexOf(colors, brush.ToLower()) / 12);
                ((RadioButton)(this.MainItems_stkpnl.Children[mainPosition])).IsChecked = true;
            }
            catch
            {
                ((RadioButton)(this.MainItems_stkpnl.Children[0])).IsChecked = true;
            }
            // Compares against the Tag strings that LoadSubColor wrote for the group just loaded.
            try
            {
                //select the sub color
                foreach (RadioButton RdB in Container_wrppnl.Children)
                {
                    if (RdB.Tag.ToString().ToLower() == brush.ToLower()) RdB.IsChecked = true;
                }
            }
            catch
            {
                ((RadioButton)(this.MainItems_stkpnl.Children[0])).IsChecked = true;
            }
        }

        /// <summary>
        /// Returns the background of the first checked sub button, or green when none is checked.
        /// </summary>
        public Brush SelectedColor()
        {
            foreach (RadioButton RdB in Container_wrppnl.Children)
            {
                if (RdB.IsChecked == true) { return RdB.Background; }
            }
            return Brushes.Green;
        }

        public void SelectionChanged(RoutedEventHandler e)
        {
            foreach (RadioButton rdb in this.MainItems_stkpnl.Children)
            {
                rdb.Checked += e;
            }
        }
        #region main colors radio handlers
        /// <summary>
        /// All 18 handlers below share this body. The group is found from the sender's position in
        /// MainItems_stkpnl, not from the handler's number, so the third button (index 2) loads
        /// colors[24] to colors[35].
        /// </summary>
        private void RadioButton_Checked_1(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_2(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_3(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_4(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_5(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_6(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_7(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_8(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_9(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_10(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_11(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_12(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_13(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_14(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_15(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_16(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_17(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }

        private void RadioButton_Checked_18(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 12; i++)
            {
                LoadSubColor(i, colors[i + (((this.MainItems_stkpnl.Children.IndexOf((RadioButton)sender)) * 12))]);
            }
        }
        #endregion

        /// <summary>
        /// The index must be 0 to 11, and Container_wrppnl needs at least 12 RadioButton children.
        /// Tag keeps the exact table string, which DoSelectColor and rdbtn_Checked read back. The
        /// foreground is chosen from the new background's brightness so the button's text stays
        /// visible.
        /// </summary>
        private void LoadSubColor(int index, string color)
        {
            ((RadioButton)(this.Container_wrppnl.Children[index])).Background = (Brush)new BrushConverter().ConvertFromInvariantString(color);
            ((RadioButton)(this.Container_wrppnl.Children[index])).Tag = color;

            ((RadioButton)(this.Container_wrppnl.Children[index])).Foreground = InvertMeAColour(((RadioButton)(this.Container_wrppnl.Children[index])).Background as SolidColorBrush);
        }

        /// <summary>
        /// Losing activation, such as a click elsewhere, hides the picker, and the hide path saves
        /// settings.
        /// </summary>
        private void Window_Deactivated_1(object sender, EventArgs e)
        {
            HideWindow();
        }

        /// <summary>
        /// Closes the window once the storyboard this handler is attached to has finished.
        /// </summary>
        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            Close();
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Sets the DataContext of the element named me to this window, so its bindings resolve
            // against this window's properties.
            this.me.DataContext = this;
        }

        /// <summary>
        /// SourceInitialized fires once the native handle exists, so the handle passed to the Dwm
        /// calls is valid here.
        /// </summary>
        private void me_SourceInitialized(object sender, EventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            MetroSidebarLib.Dwm.RemoveFromAltTab(handle);
            MetroSidebarLib.Dwm.RemoveFromFlip3D(handle);
            MetroSidebarLib.Dwm.RemoveFromAeroPeek(handle);
        }

        private void me_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                HideWindow();
            }
        }

        /// <summary>
        /// Returns the index of the first checked main button, or 0 if none is checked.
        /// </summary>
        private int GetSelectedMainColor()
        {
            foreach (RadioButton RdB in MainItems_stkpnl.Children)
            {
                if (RdB.IsChecked == true) return MainItems_stkpnl.Children.IndexOf(RdB);
            }
            return 0;
        }

        /// <summary>
        /// The button's background is turned into an invariant "#AARRGGBB" string and parsed back
        /// as a Color to be the animation target. The fill animates over 0.5 seconds while the tile
        /// stores the table string from Tag. Any exception skips only that tile.
        /// </summary>
        private void rdbtn_Checked(object sender, RoutedEventArgs e)
        {
            foreach (TileCtrl tile in App._mainWindow.MainCharm_ctrl._SelectedTiles)
            {
                try
                {
                    ColorAnimation animation = new ColorAnimation()
                    {
                        Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                        To = (Color?)ColorConverter.ConvertFromString(new BrushConverter().ConvertToInvariantString(((RadioButton)sender).Background))
                    };
                    tile.Bkg_rect.Fill.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                    tile._tile.Background = ((RadioButton)sender).Tag.ToString();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Applying ~ to a channel and casting to byte gives 255 minus that channel. The three-byte
        /// sum is divided as an integer before becoming a double. For "#000000", 765 / 3 = 255,
        /// which is above 190, so the dark background gets grey text. For "#ff007f", (0 + 255 +
        /// 128) / 3 = 127, so it gets black.
        /// </summary>
        private Brush InvertMeAColour(SolidColorBrush ColourToInvert)
        {
            double result = ((Byte)~ColourToInvert.Color.R + (byte)~ColourToInvert.Color.G + (byte)~ColourToInvert.Color.B) / 3;
            if (result > 190)
                return (Brush)new BrushConverter().ConvertFromInvariantString("#828282");
            else
                return (Brush)new BrushConverter().ConvertFromInvariantString("#000000");
        }

        /// <summary>
        /// Applies the brush to the main window at once. The setting itself is only written to disk
        /// when SaveSettings runs.
        /// </summary>
        private void SidebarRDBTN_Checked(object sender, RoutedEventArgs e)
        {
            UIhelper.SetMainWindowBackground(((RadioButton)sender).Background);
            SettingsManager.Background = new BrushConverter().ConvertToInvariantString(((RadioButton)sender).Background);
        }

        /// <summary>
        /// An inverted slider: a value of 20 gives a background opacity of 0.8.
        /// </summary>
        private void SidebarOpacity_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UIhelper.SetMainWindowBackgroundOpacity(System.Math.Abs(this.SidebarOpacity_slider.Value - 100) / 100);
        }

        /// <summary>
        /// A slider value of 30 sets each tile rectangle's opacity to 0.7 and stores 70 on the
        /// tile, the 0 to 100 scale that CheckOpacities and the settings file use. Failures are
        /// ignored for each tile separately.
        /// </summary>
        private void TileOpacity_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            foreach (TileCtrl item in App._mainWindow.MainCharm_ctrl._SelectedTiles)
            {
                try
                {
                    item.Bkg_rect.Opacity = System.Math.Abs(100 - this.TileOpacity_slider.Value) / 100;
                    item._tile.Opacity = System.Math.Round(System.Math.Abs(100 - this.TileOpacity_slider.Value));

                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Starts the ExpandAnim storyboard from the window's resources.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            ((Storyboard)this.Resources["ExpandAnim"]).Begin();
        }
    }
}
