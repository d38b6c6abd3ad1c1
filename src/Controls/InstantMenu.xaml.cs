/*
 * A pop-up menu whose visibility follows the IsShown flag and two storyboards in its resources.
 * ShowHide toggles it. Hide starts the fade-out, and the completion handler collapses the control
 * only if no show came in meanwhile. Each button hides the menu first, then either brings forward
 * the open window of its kind or makes a new one; Exit also flags shutdown and undocks before
 * hiding the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MetroSidebar.Classes;

namespace MetroSidebar.Controls
{
    /// <summary>
    /// The menu for what nothing else opens: Tiles Browser, Settings, About and Exit.
    /// </summary>
    public partial class InstantMenu : UserControl
    {
        /// <summary>
        /// Flips when an animation starts, not when it ends, so it holds the state being moved to.
        /// </summary>
        public bool IsShown = false;

        public InstantMenu()
        {
            InitializeComponent();
        }

        public void ShowHide()
        {
            if (IsShown)
            {
                Hide();
            }
            else
            {
                IsShown = true;
                // Made visible before ShowAnim starts so the fade-in can be seen.
                Visibility = Visibility.Visible;
                (Resources["ShowAnim"] as Storyboard).Begin();
            }
        }

        public void Hide()
        {
            // Hiding a hidden menu does nothing, so each button can call Hide without checking.
            if (IsShown)
            {
                IsShown = false;
                (Resources["HideAnim"] as Storyboard).Begin();
            }
        }

        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            // A show during the fade keeps the menu.
            if (!IsShown)
            {
                Visibility = Visibility.Collapsed;
            }
        }

        private void TilesBrowser_btn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // One window of each kind: a null from the getter means a new one is made, otherwise
            // the open one is activated.
            if (App.GetTilesBrowser() == null)
            {
                new TilesBrowser("").Show();
            }
            else
            {
                App.GetTilesBrowser().Activate();
            }
        }

        private void Settings_btn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            if (App.GetSettingsWindow() == null)
            {
                new Settings().Show();
            }
            else
            {
                App.GetSettingsWindow().Activate();
            }
        }

        private void About_btn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            if (App.GetAboutWindow() == null)
            {
                new About().Show();
            }
            else
            {
                App.GetAboutWindow().Activate();
            }
        }

        /// <summary>
        /// The end of the main window's hide animation exits, past App.OnExit, so a docked edge
        /// is given back here.
        /// </summary>
        private void Exit_btn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // Set before the hide starts, so the flag is already in place when the hide ends.
            App._isShutDown = true;
            Interactions.UnDockMainWindow();
            WindowActivationHelper.HideWindow();
        }
    }
}
