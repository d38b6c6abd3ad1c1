/*
 * Implements a fixed-size tile that shows the local time and date and has no settings window. The
 * first read of MainControl builds a panel of two text blocks and starts a one-second
 * DispatcherTimer that rewrites both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MetroSidebarLib.TileManager;

namespace MetroSidebar.Tiles.Clock
{
    /// <summary>
    /// Shows the current time and date.
    /// </summary>
    public class ClockTile : ITile
    {
        private UIElement _mainControl;

        public UIElement MainControl
        {
            // Built once and cached, so repeated reads share one panel and one timer.
            get { return _mainControl ??= MakeControl(); }
        }

        public Window SettingsWindow
        {
            get { return null; }
        }

        public int Height
        {
            get { return 100; }
        }

        public int LargeHeight
        {
            get { return 100; }
        }

        public bool Separator
        {
            get { return false; }
        }

        public string DefaultBackground
        {
            get { return "#0082d4"; }
        }

        private static UIElement MakeControl()
        {
            TextBlock time = new TextBlock { FontSize = 40, FontWeight = FontWeights.Light, Foreground = Brushes.White, Margin = new Thickness(12, 10, 12, 0) };
            TextBlock date = new TextBlock { FontSize = 14, Foreground = Brushes.White, Margin = new Thickness(12, 0, 12, 0) };
            StackPanel panel = new StackPanel { Width = 264, Height = 100 };
            panel.Children.Add(time);
            panel.Children.Add(date);

            // Both texts use the current culture's short time and long date patterns.
            Action update = () =>
            {
                time.Text = DateTime.Now.ToShortTimeString();
                date.Text = DateTime.Now.ToLongDateString();
            };
            // Filled at once, otherwise the blocks stay empty until the first tick a second later.
            update();
            // A DispatcherTimer ticks on the thread that created it, so the text blocks are
            // updated on their own thread.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (sender, e) => update();
            timer.Start();
            return panel;
        }
    }
}
