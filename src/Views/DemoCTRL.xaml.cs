/*
 * Button handlers either select one of three tab items or start the HideAnim storyboard from this
 * control's resources, and a storyboard completion handler then sets the control to Hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MetroSidebar.Views
{
    /// <summary>
    /// Interaction logic for DemoCTRL.xaml
    /// </summary>
    public partial class DemoCTRL : UserControl
    {
        public DemoCTRL()
        {
            // Builds the XAML-defined elements, so the tab item fields the handlers use exist only
            // after this call.
            InitializeComponent();
        }


        /// <summary>
        /// Starting the storyboard does not change Visibility itself.
        /// </summary>
        void Hide()
        {
            (Resources["HideAnim"] as System.Windows.Media.Animation.Storyboard).Begin();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Tab2_tabitem.IsSelected = true;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Tab3_tabitem.IsSelected = true;
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Tab4_tabitem.IsSelected = true;
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            // Hidden keeps the control's layout space reserved, unlike Collapsed.
            this.Visibility = Visibility.Hidden;
        }
    }
}
