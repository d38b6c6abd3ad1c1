/*
 * A placeholder control that sits in a tile container's stack panel. Its height is either set at
 * once or animated in by a LoadingAnim storyboard, and it can play an UnLoadingAnim storyboard and
 * then take itself out of its parent's panel.
 */
namespace MetroSidebar.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    public partial class ArrangingCtrl : UserControl
    {
        private double _height;
      
        private double _width;
     
        private bool _loadWithAnim;
        public TileContainerCtrl _parentTileContainerCtrl;
        public int _ArrangingIndex = 0;

        public ArrangingCtrl(double width, double height,bool anim)
        {
            // Each instance takes the next number from the counter kept on App._movingTile and
            // writes it back; a counter of 3 gives this control 4 and leaves the counter at 4.
            _ArrangingIndex = App._movingTile._ArrangingCtrlIndex + 1;
            App._movingTile._ArrangingCtrlIndex = _ArrangingIndex;
            this._height = height;
            _width = width;
            _loadWithAnim = anim;
            this.InitializeComponent();
            // With animation on, Height stays unset so that LoadingAnim can size the control.
            if (!anim)
            {
                this.Height = height;
            }
            // Bindings on the root element resolve against this control, which is how they reach
            // tileHeight.
            this.me.DataContext = this;
        }

        public double tileHeight
        {
            get
            {
                return this._height;
            }
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            if (_loadWithAnim)
            {
                ((Storyboard)base.Resources["LoadingAnim"]).Begin();
            }
        }

        public void Unload()
        {
            ((Storyboard)base.Resources["UnLoadingAnim"]).Begin();
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            // _parentTileContainerCtrl must be set before this handler runs.
            this._parentTileContainerCtrl.Tile_stkpnl.Children.Remove(this);
        }
    }
}
