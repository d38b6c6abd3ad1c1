/*
 * Bottom bar of the store view whose checkbox shows or hides the downloads panel of the tiles
 * browser in _parentStoreBrowser, so that field must be set before the checkbox is clicked.
 */
using MetroSidebarLib;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MetroSidebar.Store
{
    /// <summary>
    /// Interaction logic for BottomBar.xaml
    /// </summary>
    public partial class BottomBar : UserControl
    {
        public TilesBrowser _parentStoreBrowser;

        public bool IsShown = false;

        public BottomBar()
        {
            InitializeComponent();
        }

        private void _MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
    

        }

        private void CheckBox_Click_1(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state hides the panel just
            // like unchecked.
            if (ShowInstalling_btn.IsChecked == true)
            {
                _parentStoreBrowser.StoreDownloads_ctrl.Show();
            }
            else
            {
                _parentStoreBrowser.StoreDownloads_ctrl.Hide();
            }
        }

        private void Items_Stkpnl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Storyboard_Changed_1(object sender, EventArgs e)
        {
        }
    }
}
