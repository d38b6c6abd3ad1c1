/*
 * A popup showing the name, publisher and version of a Tile taken from a RadioButton's Tag, faded
 * in and out by storyboards.
 */
namespace MetroSidebar.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for TileInfo.xaml
    /// </summary>
    public partial class TileInfo : UserControl
    {
        private object oldSender;
       

        public TileInfo()
        {
            this.InitializeComponent();
            // Starts invisible until ShowAnim runs.
            this.main_grd.Opacity = 0.0;
        }

        /// <summary>
        /// The sender must be a RadioButton whose Tag is a Tile, or the casts throw; pos (200, 300)
        /// places the popup's top-left at (150, 195).
        /// </summary>
        public void Show(Point pos, object sender)
        {
            this.Name_txtblck.Text = "Name: " + ((MetroSidebarLib.TileManager.Tile)((RadioButton)sender).Tag).Name;
            this.Author_txtblck.Text = "Publisher: " + ((MetroSidebarLib.TileManager.Tile)((RadioButton)sender).Tag).Publisher;
            this.Version_txtblck.Text = "Version: " + ((MetroSidebarLib.TileManager.Tile)((RadioButton)sender).Tag).Version;
            ((Storyboard)base.Resources["ShowAnim"]).Begin();
            this.oldSender = sender;
            base.Margin = new Thickness(pos.X - 50.0, pos.Y - 105.0, 0.0, 0.0);
        }

        public void Hide()
        {
            ((Storyboard)base.Resources["HideAnim"]).Begin();
        }
    }

}
