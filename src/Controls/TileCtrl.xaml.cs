/*
 * A WPF control that hosts one Tile inside a container's stack panel. On load it finds its
 * TileContainerCtrl by walking up the visual tree, applies background, separator and height
 * settings, and reveals the tile's main control on a one-shot timer staggered by its position.
 * Resizing saves settings and animates the height while sibling tiles are frozen into bitmap
 * snapshots, and they are defrozen when the resize completes. A left press starts a fast polling
 * timer: past 7 pixels it fills the shared App._movingTile preview, and past 15 it shows that
 * preview and puts a placeholder ArrangingCtrl where this tile was. During edit mode, mouse moves
 * over other tiles move that placeholder above or below them.
 */
namespace MetroSidebar.Controls
{
    using MetroSidebarLib;
    using MetroSidebarLib.TileManager;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Control = System.Windows.Forms.Control;

    /// <summary>
    /// Interaction logic for TileCtrl.xaml
    /// </summary>
    public partial class TileCtrl : UserControl
    {
        /// <summary>
        /// The model behind this control; a Size of "1" means large, and any other value is treated
        /// as small by tileHeight.
        /// </summary>
        public Tile _tile;
        private TileContainerCtrl _parentTileContainerCtrl;
        /// <summary>
        /// When true, loading skips the collapse-and-grow animation and beginTime and defreezeTime
        /// return zero; a drag sets it on the dragged tile.
        /// </summary>
        public bool _isMoving;
        /// <summary>
        /// Used as a one-shot: its tick handler stops it before placing the main control.
        /// </summary>
        private DispatcherTimer _LoadingTimer = new DispatcherTimer();
        /// <summary>
        /// Startup loads stagger the content delay by the tile's index in the panel.
        /// </summary>
        public bool _isStartup = false;
        private DispatcherTimer MovingTimer = new DispatcherTimer();
        /// <summary>
        /// In device pixels from the Forms cursor position, compared against on every polling tick.
        /// </summary>
        private Point _pressPoint;
        /// <summary>
        /// Which side the placeholder was last put on: 0 below, 1 above, 2 for neither yet, so
        /// Rearrange inserts only when the cursor crosses the midpoint.
        /// </summary>
        private int pos = 2;

        public TileCtrl(Tile tile, bool moving)
        {
            this.InitializeComponent();
            this._tile = tile;
            this._isMoving = moving;
        }

        public void Minimize()
        {
            // Freezing first lets the animation scale a still snapshot, and centring Y at half the
            // height makes it shrink toward the middle.
            this.Freeze();
            this.scale.CenterY = base.ActualHeight / 2.0;
            ((Storyboard) base.Resources["MinimizeAnim"]).Begin();
        }

        public void Maximize()
        {
            this.scale.CenterY = base.ActualHeight / 2.0;
            ((Storyboard) base.Resources["MaximizeAnim"]).Begin();
        }


        /// <summary>
        /// For example Height 100 with TileSpace 5 gives 105 when small; both heights include the
        /// spacing below the tile.
        /// </summary>
        public double tileHeight
        {
            get
            {
                if (this._tile.Size == "1")
                {
                    return this.tileLargeHeight;
                }
                return this.tileSmallHeight;
            }
        }

        public double tileSmallHeight
        {
            get
            {
                return (this._tile.Height + SettingsManager.TileSpace);
            }
        }

        public double tileLargeHeight
        {
            get
            {
                return (this._tile.LargeHeight + SettingsManager.TileSpace);
            }
        }

        private void _LoadingTimer_Tick(object sender, EventArgs e)
        {
            this._LoadingTimer.Stop();
            this.ContentPresenter_cntpsntr.Content = this._tile.MainControl;
        }

        private void GetParentStackPanel()
        {
            // Climbs exactly nine ancestor levels with a cast at each step, so any other nesting
            // between the stack panel and the container throws here.
            DependencyObject parent = VisualTreeHelper.GetParent((Border)VisualTreeHelper.GetParent((ContentPresenter)VisualTreeHelper.GetParent((Grid)VisualTreeHelper.GetParent((ScrollViewer)VisualTreeHelper.GetParent((Grid)VisualTreeHelper.GetParent((ScrollContentPresenter)VisualTreeHelper.GetParent((Grid)VisualTreeHelper.GetParent((StackPanel)VisualTreeHelper.GetParent(this)))))))));
            this._parentTileContainerCtrl = (TileContainerCtrl)parent;
        }

        private void UserControl_MouseEnter_1(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Size is set before the settings file is written so the saved size is the new one; the
        /// other tiles are frozen during the animation and Resize_Completed_1 defreezes them.
        /// </summary>
        public void Enlarge()
        {
            this._tile.Size = "1";
            // The foreach casts each child to TileCtrl, so every child of the panel must be one
            // here.
            foreach (TileCtrl tileCtrl in TilesLoader.CurrentTileContainer().Tile_stkpnl.Children)
            {
                if (tileCtrl != this)
                {
                    tileCtrl.Freeze();
                }
            }
            SettingsManager.MakeTileSettingsFile(this._tile);
            Storyboard resource = (Storyboard)base.Resources["EnlargeAnim"];
            ((resource.Children[0] as DoubleAnimationUsingKeyFrames).KeyFrames[0] as EasingDoubleKeyFrame).Value = this.tileLargeHeight;
            resource.Begin();
        }

        public void Smaller()
        {
            this._tile.Size = "0";
            foreach (TileCtrl tileCtrl in TilesLoader.CurrentTileContainer().Tile_stkpnl.Children)
            {
                if (tileCtrl != this)
                {
                    tileCtrl.Freeze();
                }
            }
            SettingsManager.MakeTileSettingsFile(this._tile);
            Storyboard resource = (Storyboard)base.Resources["SmallerAnim"];
            ((resource.Children[0] as DoubleAnimationUsingKeyFrames).KeyFrames[0] as EasingDoubleKeyFrame).Value = this.tileSmallHeight;
            resource.Begin();
        }

        private void UserControl_MouseLeave_1(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Adds the candidate's Height to the Height of every tile already in the container and
        /// refuses once the sum reaches the space below the navigator, e.g. window 800 and
        /// navigator 100 with tiles of 300 and 250 and a candidate of 150 gives 700, which is not
        /// below 700, so false.
        /// </summary>
        public bool canAdd(TileContainerCtrl tileContainerCtrl, TileCtrl tileCtrl)
        {
            double Height = tileCtrl._tile.Height;
            foreach (TileCtrl tileCtrl2 in tileContainerCtrl.Tile_stkpnl.Children)
            {
                Height += tileCtrl2._tile.Height;
            }
            if (Height >= App._mainWindow.ActualHeight - App._mainWindow.navigator_ctrl.ActualHeight)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries the tile's colour string first and falls back to DefaultBackground, writing it
        /// back into the tile; if both fail to convert, the fill is left as it was.
        /// </summary>
        private void GetBackground()
        {
            try
            {
                this.Bkg_rect.Tag = this._tile.Background;
                this.Bkg_rect.Fill = (Brush)new BrushConverter().ConvertFromInvariantString(this._tile.Background);
            }
            catch
            {
                try
                {
                    this.Bkg_rect.Tag = this._tile.DefaultBackground;
                    this.Bkg_rect.Fill = (Brush)new BrushConverter().ConvertFromInvariantString(this._tile.DefaultBackground);
                    this._tile.Background = this._tile.DefaultBackground;
                }
                catch
                {
                }
            }
            try
            {
                // Opacity is stored as a percentage, so 80 becomes 0.8.
                this.Bkg_rect.Opacity = this._tile.Opacity / 100.0;
            }
            catch
            {
                try
                {
                    this.Bkg_rect.Opacity = 1.0;
                    this._tile.Opacity = 0.0;
                }
                catch
                {
                }
            }
        }

        private void SetTileProperties()
        {
            this.GetBackground();
            // The bottom margin makes the gap between stacked tiles that tileSmallHeight and
            // tileLargeHeight account for.
            this.Main_grd.Margin = new Thickness(0.0, 0.0, 0.0, SettingsManager.TileSpace);
            if (this._tile.Separator)
            {
                this.Separator_brdr.Visibility = Visibility.Visible;
                this.Gradient_rect.Visibility = Visibility.Visible;
            }
            else
            {
                this.Separator_brdr.Visibility = Visibility.Collapsed;
                this.Gradient_rect.Visibility = Visibility.Collapsed;
            }
            // The small height acts as the floor for the grid.
            this.Main_grd.MinHeight = this._tile.Height;
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Lets bindings on the root element resolve against this control's properties.
            this.me.DataContext = this;
            // Must run before anything below, since the index and later handlers use
            // _parentTileContainerCtrl.
            this.GetParentStackPanel();
            int index = this._parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this);
            if (this._isStartup)
            {
                // For example the tile at index 2 shows its content after 2 * 500 + 800 = 1800 ms.
                this._LoadingTimer.Interval = TimeSpan.FromMilliseconds(index * 500 + 800);
            }
            else
            {
                this._LoadingTimer.Interval = TimeSpan.FromMilliseconds(800.0);
            }
            this._LoadingTimer.Tick += new EventHandler(this._LoadingTimer_Tick);

            this.SetTileProperties();

            // Packs, in this order, the tile id, its main control, its path, the background
            // rectangle and this control.
            this.ContentPresenter_cntpsntr.Tag = new object[] { this._tile.UniqueId, this._tile.MainControl, this._tile.path, this.Bkg_rect, this };
            this.scale.CenterX = this.ContentPresenter_cntpsntr.ActualWidth / 2.0;
            this.scale.CenterY = base.ActualHeight / 2.0;
            // A tile that is not being moved starts at zero height and animates in, while a
            // dropped tile appears at once with its content already in place.
            if (!this._isMoving)
            {
                this.Height = 0;
                this.LoadAnimate();
                this._LoadingTimer.Start();
            }
        }

        public void LoadAnimate()
        {
            int num = this._parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this);

            Storyboard resource = (Storyboard)base.Resources["LoadingAnim"];
            // Staggers 100 ms per position, so index 3 begins after 300 ms.
            resource.BeginTime = TimeSpan.FromMilliseconds(100 * num);
            resource.Begin();
        }

        public void ShowAnimate()
        {
            this.Freeze();
            ((Storyboard)base.Resources["ShowAnim"]).Begin();
        }

        public TimeSpan beginTime
        {
            get
            {
                if (this._isMoving)
                {
                    return TimeSpan.FromMilliseconds(0.0);
                }
                int index = this._parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this);
                // For example index 2 gives 180 * 2 + 350 = 710 ms.
                return TimeSpan.FromMilliseconds(180 * index + 350);
            }
        }

        public TimeSpan defreezeTime
        {
            get
            {
                if (this._isMoving)
                {
                    return TimeSpan.FromMilliseconds(0.0);
                }
                return TimeSpan.FromMilliseconds(1100.0);
            }
        }

        public void Unload()
        {
            this.Freeze();
            this.scale.CenterY = base.ActualHeight / 2.0;
            ((Storyboard) base.Resources["UnLoadingAnim"]).Begin();

        }

        /// <summary>
        /// Removes this tile from its container; an emptied container is removed and view moves to
        /// container 0, unless it is the first container or a tiles browser is open.
        /// </summary>
        private void Storyboard_Completed_3(object sender, EventArgs e)
        {
            this._parentTileContainerCtrl.Tile_stkpnl.Children.Remove(this);
            if ((this._parentTileContainerCtrl.Tile_stkpnl.Children.Count == 0) && ((App._mainWindow.Containers_stkpnl.Children.IndexOf(this._parentTileContainerCtrl) != 0) && (App.GetTilesBrowser() == null)))
            {
                this._parentTileContainerCtrl.RemoveContainer();
                TilesLoader.MoveToContainer(0);
            }
        }

        private void Storyboard_Completed_4(object sender, EventArgs e)
        {
            this.Defreeze();
        }

        public void Defreeze()
        {
            ((Storyboard)base.Resources["DefreezeAnim"]).Begin();
        }

        /// <summary>
        /// Snapshots Content_grd at 96 DPI into Flipper_img, skipping the capture before layout
        /// gives it a width and ignoring capture errors, so an earlier snapshot stays in place.
        /// </summary>
        public void Freeze()
        {
            BitmapImage image = null;
            if (this.Content_grd.ActualWidth > 0.0)
            {
                try
                {
                    image = CaptureElement.SaveGrid(this.Content_grd, 96);
                }
                catch
                {
                }
                if (image != null)
                {
                    this.Flipper_img.Source = image;
                }
            }
            // The freeze animation only runs when a snapshot exists, so a tile that has never been
            // captured is not frozen.
            if (this.Flipper_img.Source != null)
            {
                ((Storyboard)base.Resources["FreezeAnim"]).Begin();
            }
        }

        public void Select()
        {
            App._mainWindow.MainCharm_ctrl.AddTile(this);
        }

        public void DeSelect()
        {
            App._mainWindow.MainCharm_ctrl.RemoveTile(this);
        }

        /// <summary>
        /// Selection is ignored in edit mode or while any ColorPicker window is open; the selector
        /// border's visibility is the selection state.
        /// </summary>
        private void me_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (App._mainWindow.navigator_ctrl.isEdit || window.GetType() == typeof(ColorPicker))
                {
                    return;
                }
            }
            if (Selector_brdr.Visibility == Visibility.Visible)
            {
                this.Selector_brdr.Visibility = Visibility.Collapsed;
                this.DeSelect();
            }
            else
            {
                this.Selector_brdr.Visibility = Visibility.Visible;
                this.Select();
            }
        }
        private void me_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var mouseX = Control.MousePosition.X;
            var mouseY = Control.MousePosition.Y;
            System.Windows.PresentationSource source = System.Windows.PresentationSource.FromVisual(App._mainWindow);
            // The device transform's scale, e.g. 1.5 at 144 DPI, turns a screen pixel of 300 into
            // 200 device-independent units for the preview window.
            double scaleX = source.CompositionTarget.TransformToDevice.M11;
            double scaleY = source.CompositionTarget.TransformToDevice.M22;

            // Kept in raw device pixels, the same units dispatcherTimer_Tick reads.
            _pressPoint = new System.Windows.Point(mouseX, mouseY);
            App._movingTile = new MovingTile();
            App._movingTile.startpos = new System.Windows.Point(e.GetPosition(this).X, e.GetPosition(this).Y);
            App._movingTile.startposScreen = new System.Windows.Point(System.Windows.Forms.Control.MousePosition.X / scaleX, System.Windows.Forms.Control.MousePosition.Y / scaleY);
            // Taken off first, so the handler runs once per tick however often the tile is pressed.
            MovingTimer.Tick -= dispatcherTimer_Tick;
            MovingTimer.Tick += dispatcherTimer_Tick;
            // A 1 ms interval makes the dispatcher tick as often as it can while the button is
            // held.
            MovingTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            MovingTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            var mouseX = Control.MousePosition.X;
            var mouseY = Control.MousePosition.Y;
            // Any axis moving 7 or more pixels from the press point fills the preview; because the
            // 15-pixel test below implies this one, the preview is always filled before it is
            // shown.
            if (((mouseY >= (_pressPoint.Y + 7)) || (mouseX >= (_pressPoint.X + 7))) || ((mouseY <= (_pressPoint.Y - 7)) || (mouseX <= (_pressPoint.X - 7))))
            {
                App._movingTile.LoadPreview(CaptureElement.SaveGrid(Main_grd, 96));

                // Keeps the cursor at the same offset inside the preview, e.g. screen X 400
                // pressed 30 into the tile puts Left at 370.
                App._movingTile.Left = App._movingTile.startposScreen.X - App._movingTile.startpos.X;
                App._movingTile.Top = App._movingTile.startposScreen.Y - App._movingTile.startpos.Y;

                App._movingTile.Width = this.ActualWidth;
                App._movingTile.Height = this.ActualHeight;
                App._movingTile.Dimension = new Size(this.ActualWidth, this.ActualHeight);
                App._movingTile.NewTile = this;
                App._movingTile._ArrangingCtrlIndex = 0;
                // IndexOf returns -1 once the tile has left the panel, and FirstIndex then keeps
                // its earlier value.
                if (_parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this) >= 0)
                {
                    App._movingTile.FirstIndex = _parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this);
                }
                App._movingTile._parentTileContainerCtrl = _parentTileContainerCtrl;
            }
            // Past 15 pixels the drag starts: polling stops, the preview is shown and edit mode
            // begins.
            if (((mouseY >= (_pressPoint.Y + 15)) || (mouseX >= (_pressPoint.X + 15))) || ((mouseY <= (_pressPoint.Y - 15)) || (mouseX <= (_pressPoint.X - 15))))
            {
                MovingTimer.Stop();
                App._movingTile.NewTile._isMoving = true;
                App._movingTile.Show();
            
                try
                {
                    // The placeholder goes in at this tile's own index before the tile is removed,
                    // so the tiles after it keep their positions.
                    this._parentTileContainerCtrl.Tile_stkpnl.Children.Insert(this._parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this), new ArrangingCtrl(this.Width, this.ActualHeight, false) { _parentTileContainerCtrl = _parentTileContainerCtrl });
                    this._parentTileContainerCtrl.Tile_stkpnl.Children.Remove(this);
                }
                catch
                {
                }
  
                App._mainWindow.navigator_ctrl.StartEditNavigators();
                App._movingTile.Topmost = true;
                try
                {
                    this.ReleaseMouseCapture();
                }
                catch
                {
                }
                // Any right-click selection is dropped once a drag begins.
                App._mainWindow.MainCharm_ctrl.ClearSelection();
            }
        }

        private void me_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stopping here means a press released before the 15-pixel threshold never starts a
            // drag.
            MovingTimer.Stop();
            try
            {
                this.ReleaseMouseCapture();
            }
            catch
            {
            }
        }

        /// <summary>
        /// For example with ActualHeight 100, a cursor at 60 is in the lower half and puts the
        /// placeholder after this tile.
        /// </summary>
        private void Rearrange(double mousePosition)
        {
            if (mousePosition >= ActualHeight / 2)
            {
                if (pos != 0)
                {
                    App._movingTile._parentTileContainerCtrl = _parentTileContainerCtrl;
                    App._movingTile.ClearArrangingCtrls(_parentTileContainerCtrl, true);
                    // IndexOf is read after ClearArrangingCtrls has run, so the insert position
                    // counts the panel as it is after that call.
                    _parentTileContainerCtrl.Tile_stkpnl.Children.Insert(this._parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this) + 1, new ArrangingCtrl(App._movingTile.Dimension.Width, App._movingTile.Dimension.Height, true) { _parentTileContainerCtrl = _parentTileContainerCtrl });
                    pos = 0;
                }
            }
            else
            {
                if (pos != 1)
                {
                    App._movingTile._parentTileContainerCtrl = _parentTileContainerCtrl;
                    App._movingTile.ClearArrangingCtrls(_parentTileContainerCtrl, true);
                    _parentTileContainerCtrl.Tile_stkpnl.Children.Insert(this._parentTileContainerCtrl.Tile_stkpnl.Children.IndexOf(this), new ArrangingCtrl(App._movingTile.Dimension.Width, App._movingTile.Dimension.Height, true) { _parentTileContainerCtrl = _parentTileContainerCtrl });
                    pos = 1;
                }
            }
        }
        private void me_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Placeholders are only moved during edit mode.
            if (App._mainWindow.navigator_ctrl.isEdit)
            {
                this.Rearrange(e.GetPosition(this).Y);
            }
        }

        private void Storyboard_Completed_5(object sender, EventArgs e)
        {
            this.Defreeze();
        }

        /// <summary>
        /// Defreezes every other tile in the current container, undoing the freeze done by Enlarge
        /// and Smaller.
        /// </summary>
        private void Resize_Completed_1(object sender, EventArgs e)
        {
            foreach (TileCtrl tile in TilesLoader.CurrentTileContainer().Tile_stkpnl.Children)
            {
                if (tile != this)
                {
                    tile.Defreeze();
                }
            }
        }

    }



}
