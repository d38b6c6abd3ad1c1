/*
 * Shows a page of tiles held in the main window's Containers_stkpnl; its position in that panel
 * serves as its page index throughout. Loading adds a matching radio button to the navigator, and
 * RemoveContainer removes the button at the same position, so pages and buttons must stay in the
 * same order. Animate swaps the live tile panel for a bitmap snapshot through Freeze before a
 * storyboard runs, and DeFreeze swaps it back afterwards. Scroll events keep the navigator's
 * scroll button and its rotation in step with this page while it is current, and hovering in edit
 * mode drives the navigator's scroller timer.
 */
namespace MetroSidebar.Controls
{
    using System;
    using System.Collections.Generic;
    using MetroSidebar;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using MetroSidebarLib;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    /// <summary>
    /// Interaction logic for TileContainerCtrl.xaml
    /// </summary>
    public partial class TileContainerCtrl : UserControl
    {
        #region Fields and properties

        /// <summary>
        /// Whether this page's navigator button starts checked; it is read only when the button is
        /// created.
        /// </summary>
        public bool _isSelected;
        /// <summary>
        /// Scroll direction passed to the navigator: 1 at the top, -1 at the bottom or while
        /// hovering in edit mode.
        /// </summary>
        public int direction = 1;

        /// <summary>
        /// Holds tiles whose saved Index could not be used for insertion; they are kept here and
        /// are not shown in the panel.
        /// </summary>
        private List<TileCtrl> list = new List<TileCtrl>();
        #endregion

        #region Constructors
      
        public TileContainerCtrl(bool isSelected)
        {
            InitializeComponent();

            _isSelected = isSelected;
            // Requires App._mainWindow to exist; the height is copied once and does not follow
            // later window resizes.
            this.Height = App._mainWindow.ActualHeight;
        }

        #endregion

        #region Functions

        public void AddTile(TileCtrl tile)
        {
            Tile_stkpnl.Children.Add(tile);
        }

        public void InsertTile(TileCtrl tile)
        {
            try
            {
                // Insert throws when Index is negative or greater than the child count, for
                // example Index 5 with 3 children, which sends the tile to the catch.
                Tile_stkpnl.Children.Insert(tile._tile.Index, tile);
            }
            catch
            {
                list.Add(tile);
            }
        }

        /// <summary>
        /// Accepts "ol", "or", "cl", "cle" and "cr"; any other code does nothing. Freeze runs
        /// before each storyboard because the page skews and scales showing its snapshot image, not
        /// the live panel.
        /// </summary>
        public void Animate(string open)
        {
            switch (open)
            {
                case "ol":
                    Freeze();
                    (this.Resources["OpenAnimationL"] as Storyboard).Begin();
                break;

                case "or":
                    Freeze();
                    (this.Resources["OpenAnimationR"] as Storyboard).Begin();
                    break;

                case "cl":
                    Freeze();
                    (this.Resources["CloseAnimationL"] as Storyboard).Begin();
                    break;

                case "cle":
                    Freeze();
                    (this.Resources["CloseAnimationLE"] as Storyboard).Begin();
                    break;

                case "cr":
                    Freeze();
                    (this.Resources["CloseAnimationR"] as Storyboard).Begin();
                    break;
            }
        }

        public void Freeze()
        {
            BitmapImage bitmap = null;

            // A panel with no width, such as one never laid out, is not captured; a failed capture
            // is swallowed and leaves any earlier snapshot in place.
            if (Tile_stkpnl.ActualWidth > 0)
            {
                try
                {
                    bitmap = CaptureElement.SaveStackPanel(Tile_stkpnl, 96);
                }
                catch
                {
                }

                if (bitmap != null)
                {
                    Flipper_img.Source = bitmap;
                }
            }

            // With no snapshot at all the live panel stays visible; Hidden rather than Collapsed
            // keeps the panel's layout space, so the page keeps its size while the image stands in
            // for it.
            if (Flipper_img.Source != null)
            {
                Flipper_img.Visibility = System.Windows.Visibility.Visible;
                Tile_stkpnl.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        public void DeFreeze()
        {
            // Leaves the last snapshot in Flipper_img, so a later Freeze whose capture fails shows
            // that older image.
            Flipper_img.Visibility = System.Windows.Visibility.Hidden;
            Tile_stkpnl.Visibility = System.Windows.Visibility.Visible;
        }
        
        public void RemoveContainer()
        {
           // The index is read before removal because the page's navigator button sits at the same
           // position; a page not in the panel gives -1 and matches no button.
           int index = App._mainWindow.Containers_stkpnl.Children.IndexOf(this);

            App._mainWindow.Containers_stkpnl.Children.Remove(this);

            try
            {
                // Any exception from the loop or from enumerating the children is caught, so the
                // page stays removed even when the navigator update fails.
                foreach (RadioButton button in App._mainWindow.navigator_ctrl.Navigators_stkpnl.Children)
                {
                    try
                    {
                        if (App._mainWindow.navigator_ctrl.Navigators_stkpnl.Children.IndexOf(button) == index)
                        {
                            App._mainWindow.navigator_ctrl.RemoveNavigator(button);
                            // The saved layout is rewritten only when a matching button is found
                            // and removed.
                            TilesLoader.SaveTilesProperties();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Events

        private void UserControl_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            SetNavigatorRadioButton();
        }

        public void SetNavigatorRadioButton()
        {
            // The Tag records the page's position at load time; a page not yet in
            // Containers_stkpnl gets -1.
            int index = App._mainWindow.Containers_stkpnl.Children.IndexOf(this);
            RadioButton button = new RadioButton() { Tag = index };

            if (_isSelected)
            {
                button.IsChecked=true;
            }

            App._mainWindow.navigator_ctrl.AddNavigator(button);
        }


        private void Tile_stkpnl_SizeChanged_1(object sender, SizeChangedEventArgs e)
        {
            // A page tagged "blanc" takes its panel position as Tag once it holds at least one
            // tile; the new Tag no longer reads "blanc", so this happens only once.
            if (this.Tag.ToString() == "blanc" && Tile_stkpnl.Children.Count != 0)
            {
                this.Tag = App._mainWindow.Containers_stkpnl.Children.IndexOf(this);
            }
            
            CheckScrollButtonAbility();
            
        }
        
        /// <summary>
        /// Only the current page controls the scroll button; it shows while the page can scroll.
        /// </summary>
        public void CheckScrollButtonAbility()
        {
            if (TilesLoader.currentIndex == App._mainWindow.Containers_stkpnl.Children.IndexOf(this))
            {
                // ScrollableHeight is how far the content extends beyond the viewport; 0 means
                // everything fits and the button is hidden.
                if (MainScrollViewer_scrllvwr.ScrollableHeight > 0)
                {
                    App._mainWindow.navigator_ctrl.ShowScrollButton();
                }
                else
                {
                    App._mainWindow.navigator_ctrl.HideScrollButton();
                }
            }
        }

        public void CheckScrollButtonRotationAbility()
        {
            if (TilesLoader.currentIndex == App._mainWindow.Containers_stkpnl.Children.IndexOf(this))
            {
                double offset = MainScrollViewer_scrllvwr.VerticalOffset;

                // At the bottom direction becomes -1 and at the top 1; between them it is left
                // unchanged. When nothing scrolls, offset and ScrollableHeight are both 0, so both
                // branches run and direction ends at 1.
                if (offset >= MainScrollViewer_scrllvwr.ScrollableHeight)
                {
                    this.direction = -1;
                    App._mainWindow.navigator_ctrl.RotateButton(this.direction);
                }
                
                if(offset<=0)
                {
                    this.direction = 1;
                    App._mainWindow.navigator_ctrl.RotateButton(this.direction);
                }
            }
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            // Restores the live panel once a storyboard using this handler finishes.
            DeFreeze();
        }

        #endregion

        private void UserControl_MouseEnter_1(object sender, MouseEventArgs e)
        {

        }

        private void MainScrollViewer_scrllvwr_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Rotation is updated before the button's visibility on every change reported by the
            // viewer.
            CheckScrollButtonRotationAbility();
            CheckScrollButtonAbility();
        }

        private void Grid_MouseEnter_1(object sender, MouseEventArgs e)
        {
            // Only in edit mode does hovering start the navigator's scroller timer, with this page
            // and the navigator both set to -1.
            if (App._mainWindow.navigator_ctrl.isEdit)
            {
                App._mainWindow.navigator_ctrl.direction = this.direction = -1;
                App._mainWindow.navigator_ctrl.isScrolling = true;
                App._mainWindow.navigator_ctrl._ScrollerTimer.Start();
            }
        }

        private void Grid_MouseLeave_1(object sender, MouseEventArgs e)
        {
            // Leaving stops the timer whether or not edit mode was on, so it cannot keep running
            // after the pointer goes.
            App._mainWindow.navigator_ctrl.isScrolling = false;
            App._mainWindow.navigator_ctrl._ScrollerTimer.Stop();

        }

        private void UserControl_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
