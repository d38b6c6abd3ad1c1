/*
 * Overlay shown when the store cannot connect. Show hides the parent StoreBrowser's container and
 * animates this panel in, and Hide reverses both; the Back button calls Hide. Each method stops
 * the opposite pair of storyboards before starting its own, so a half-finished transition cannot
 * override it. Each also toggles focus and hit testing, so the hidden overlay takes neither input
 * nor keyboard focus. _storeBrowserParent must be set before either method runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MetroSidebar.Store
{
    /// <summary>
    /// Interaction logic for ConnectionProblem.xaml
    /// </summary>
    public partial class ConnectionProblem : UserControl
    {
        public string _backActionKey = "";
        /// <summary>
        /// Must be assigned by the owner, because Show and Hide read its HideContainer and
        /// ShowContainer storyboards.
        /// </summary>
        public StoreBrowser _storeBrowserParent;
        

        public ConnectionProblem()
        {
            InitializeComponent();


            
        }

        public void Show()
        {
            (_storeBrowserParent.Resources["ShowContainer"] as Storyboard).Stop();
            (this.Resources["HideAnim"] as Storyboard).Stop();
            (_storeBrowserParent.Resources["HideContainer"] as Storyboard).Begin();
            (this.Resources["ShowAnim"] as Storyboard).Begin();
            this.Focusable = true;
            Back_btn.Focusable = true;
            this.IsHitTestVisible = true;

        }
        public void Hide()
        {
            (_storeBrowserParent.Resources["HideContainer"] as Storyboard).Stop();
            (this.Resources["ShowAnim"] as Storyboard).Stop();
            this.Focusable = false;
            this.IsHitTestVisible = false;
            (_storeBrowserParent.Resources["ShowContainer"] as Storyboard).Begin();
            (this.Resources["HideAnim"] as Storyboard).Begin();
            Back_btn.Focusable = false;
            // Back_btn is left enabled, so it works again the next time the overlay is shown.
            Back_btn.IsEnabled = true;

        }

        /// <summary>
        /// Walks exactly 18 levels up the visual tree and casts each ancestor to the type expected
        /// at that depth. Any change in template or layout makes a cast throw rather than return
        /// null.
        /// </summary>
        TilesBrowser _tilesBrowserParent()
        {
            return (
                    (TilesBrowser)VisualTreeHelper.GetParent(
                    (Border)VisualTreeHelper.GetParent(
                    (AdornerDecorator)VisualTreeHelper.GetParent(
                    (ContentPresenter)VisualTreeHelper.GetParent(
                    (Border)VisualTreeHelper.GetParent(
                    (Grid)VisualTreeHelper.GetParent(
                    (Grid)VisualTreeHelper.GetParent(
                    (TabControl)VisualTreeHelper.GetParent(
                    (Grid)VisualTreeHelper.GetParent(
                    (Border)VisualTreeHelper.GetParent(
                    (ScrollViewer)VisualTreeHelper.GetParent(
                    (Grid)VisualTreeHelper.GetParent(
                    (ScrollContentPresenter)VisualTreeHelper.GetParent(
                    (ContentPresenter)VisualTreeHelper.GetParent(
                    (StoreBrowser)VisualTreeHelper.GetParent(
                    (Border)VisualTreeHelper.GetParent(
                    (ContentPresenter)VisualTreeHelper.GetParent(
                    (Grid)VisualTreeHelper.GetParent(
                    this)))))))))))))))))));
        }

        private void me_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Back_btn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
