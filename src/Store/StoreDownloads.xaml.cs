/*
 * Runs a downloads panel that lists installing tiles and mirrors their count into the parent
 * browser's bottom bar. Show and Hide toggle visibility, hit testing and back-button focus, and
 * start the ShowAnim or HideAnim storyboards. AddItem wraps each tile in an InstallUnit and then
 * calls RefreshStatus, which rewrites the status text. The back button, Backspace and a grid click
 * all lead to Hide.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using System.Windows.Threading;
using MetroSidebar;

namespace MetroSidebar.Store
{
    public partial class StoreDownloads : UserControl
    {
        /// <summary>
        /// Hide, AddItem and RefreshStatus all read this field, so it must be assigned before any
        /// of them is called.
        /// </summary>
        public TilesBrowser _parentTilesBrowser;

        public StoreDownloads()
        {
            InitializeComponent();
        }

        public void Show()
        {
            this.Visibility = Visibility.Visible;
            ((Storyboard)this.Resources["ShowAnim"]).Begin();
            Back_btn.Focusable = true;

            this.IsHitTestVisible = true;
        }

        public void Hide()
        {
            // Unchecking the bottom bar's installing toggle keeps it in step with the closed
            // panel.
            _parentTilesBrowser.BottomBar_ctrl.ShowInstalling_btn.IsChecked = false;
            // Hit testing is turned off at once, so the panel takes no clicks while the hide
            // animation plays.
            this.IsHitTestVisible = false;
            ((Storyboard)this.Resources["HideAnim"]).Begin();
            Back_btn.Focusable = false;
            Back_btn.IsEnabled = true;
        }

        public void AddItem(OnlineTile onlineTile)
        {
            // Each unit gets a back-reference to this control, and the refresh that follows counts
            // the new unit.
            TilesContainer_wrppnl.Children.Add(new InstallUnit(onlineTile) { _StoreDownloads_ctrl = this });
            RefreshStatus();
        }

        #region Events

        private void Back_btn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void TilesContainer_wrppnl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!IsLoaded) { return; }
        }

        public void RefreshStatus()
        {
            ((Storyboard)_parentTilesBrowser.BottomBar_ctrl.Resources["RefreshStatusAnim"]).Begin();

            // With 0 children, the description shows and the status is empty; 1 gives "1 tile
            // installing"; 3 gives "3 tiles installing".
            if (TilesContainer_wrppnl.Children.Count == 0)
            {
                DescText_txtblck.Visibility = Visibility.Visible;
                _parentTilesBrowser.BottomBar_ctrl.Status_txtblck.Text = "";
            }
            else
            {
                if (TilesContainer_wrppnl.Children.Count > 1)
                {
                    _parentTilesBrowser.BottomBar_ctrl.Status_txtblck.Text = TilesContainer_wrppnl.Children.Count + " tiles installing";
                    DescText_txtblck.Visibility = Visibility.Hidden;
                }
                else
                {
                    _parentTilesBrowser.BottomBar_ctrl.Status_txtblck.Text = TilesContainer_wrppnl.Children.Count + " tile installing";
                    DescText_txtblck.Visibility = Visibility.Hidden;
                }
            }
        }

        #endregion

        private void me_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Back)
            {
                Hide();
            }
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            Visibility = Visibility.Hidden;
        }

        private void Grid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            Hide();
        }

    }
}
