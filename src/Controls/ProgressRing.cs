/*
 * Draws a busy indicator by sliding a wide sprite strip behind a clipped 20 by 20 window, so one
 * 20-pixel frame shows at a time. OnApplyTemplate sizes the control, loads the strip chosen by
 * Color and starts a render-priority timer. Each tick of that timer moves the strip left by one
 * frame. Loading, unloading and changes to Visibility or Opacity start and stop the same shared
 * timer, which pauses the strip while the ring is unloaded, not Visible or fully transparent.
 */
namespace MetroSidebar.Controls
{
    using System;
    using MetroSidebar;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    public class ProgressRing : UserControl
    {
        private Image image = new Image();
        private DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
        /// <summary>
        /// Read once in OnApplyTemplate to pick the image, so it must be set before the template is
        /// applied; later changes do not swap the strip.
        /// </summary>
        private string color;
        private double NewPosition = 0;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnLoaded;
            this.ClipToBounds = true;
            // With ClipToBounds the control is a 20 by 20 window; the strip is 2540 wide, which at
            // 20 pixels a frame gives 127 frames.
            this.Height = this.MaxHeight = this.Width = this.MaxWidth = image.Height = 20;
            image.Width = 2540;
            image.Source = new BitmapImage(new Uri(ColorToUri(color), UriKind.Relative));
            // 17 ms gives roughly 59 ticks a second, so one pass through the 127 frames takes
            // about 2.16 seconds.
            timer.Interval = TimeSpan.FromMilliseconds(17);
            timer.Tick += timer_Tick;
            timer.Start();

            SetWatchers();

        }

        /// <summary>
        /// Each watcher acts alone on the shared timer, so the most recent change decides; for
        /// example, making the ring Visible restarts it even while Opacity is 0.
        /// </summary>
        private void SetWatchers()
        {
            // "Visibility" watcher
            DependencyPropertyDescriptor dpd = 
                DependencyPropertyDescriptor.FromProperty(UIElement.VisibilityProperty, typeof(UserControl));

            if (dpd != null)
            {
                dpd.AddValueChanged(this, (_, _) =>
                    {
                        if (this.Visibility == Visibility.Visible)
                        {
                            timer.Start();
                        }
                        else
                        {
                            // Hidden and Collapsed both stop the timer.
                            timer.Stop();
                        }
                    }
                );
            }

            
            // "Opacity" watcher
            DependencyPropertyDescriptor dpdOpacity = 
                DependencyPropertyDescriptor.FromProperty(UIElement.OpacityProperty, typeof(UserControl));

            if (dpdOpacity != null)
            {
                dpdOpacity.AddValueChanged(this, (_, _) =>
                {
                    // Only an Opacity of 0 or less stops it; a partial fade keeps the strip
                    // moving.
                    if (this.Opacity > 0)
                    {
                        timer.Start();
                    }
                    else
                    {
                        timer.Stop();
                    }
                }
                );
            }
        }


        public string Color
        {
            get { return color; }
            // Null becomes an empty string, which ColorToUri maps to the blue strip like any other
            // unknown name.
            set { if (value == null) value = string.Empty; color = value; }
        }

        private string ColorToUri(string color)
        {
            switch (color)
            {
                case "Blue":
                    return "/MetroSidebar;component/Images/ProgressRingBlue.png";
                case "White":
                    return "/MetroSidebar;component/Images/ProgressRingWhite.png";
                case "Black":
                    return "/MetroSidebar;component/Images/ProgressRingBlack.png";
                default:
                    return "/MetroSidebar;component/Images/ProgressRingBlue.png";
            }
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The image is only placed into the control here, so nothing is drawn before the
            // control loads.
            this.Content = image;
            timer.Start();
        }

        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            // The negative left margin slides the strip under the clipped window, one 20-pixel
            // frame per tick.
            NewPosition -= 20;
            // After the last frame, -2520, the offset goes back to 0 so the strip loops forever.
            if (NewPosition <= -2540)
            {
                NewPosition = 0;
            }
            image.Margin = new Thickness(NewPosition, 0, 0, 0);
        }
    }
}
