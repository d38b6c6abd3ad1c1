/*
 * Sets the main window's background: a brush fill on its rectangle, an optional image from the
 * app's backgrounds folder sized to its pixel dimensions, and the rectangle's opacity.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MetroSidebarLib;

namespace MetroSidebar.Classes
{
    public class UIhelper
    {
        //Sets the background for main windows
        public static void SetMainWindowBackground(Brush brush)
        {
            App._mainWindow.Background_rect.Fill = brush;

            try
            {
                // The image name comes from settings; any load failure is swallowed, so the brush
                // set above stays as the only background.
                BitmapSource img = BitmapImageLoader.LoadBitmapImageByStreamSource(GeneralHelper.AppPath + "/backgrounds/" + SettingsManager.BackgroundImage);

                if (img != null)
                {
                    App._mainWindow.Background_img.Width = img.PixelWidth;
                    App._mainWindow.Background_img.Height = img.PixelHeight;
                    App._mainWindow.Background_img.Source = img;
                }
            }
            catch { }
        }

        public static void SetMainWindowBackgroundOpacity(double opacity)
        {
            // Values above 1 are taken as percentages: 60 becomes 0.6, while 0.6 and exactly 1 are
            // kept as given.
            if (opacity > 1)
                opacity = opacity / 100;

            App._mainWindow.Background_rect.Opacity = opacity;
        }
    }
}
