/*
 * Runs the side navigation for tile containers: one radio button per container, a scroll button,
 * and an edit mode that brackets tile dragging. A click on the scroll button animates the current
 * container's ScrollViewer by up to a quarter of the window height, through the VerticalOffset
 * attached property. Holding the button, or hovering it in edit mode, starts a 10 ms timer that
 * scrolls 5 units per tick. StartEditNavigators and EndEditNavigators minimize and restore tiles,
 * add a blank container, later remove empty ones, and then save. In edit mode, hovering a
 * navigator button for 0.7 s jumps to that container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MetroSidebarData;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Point = System.Windows.Point;

namespace MetroSidebar.Controls
{
    /// <summary>
    /// Interaction logic for Navigator.xaml
    /// </summary>
    public partial class Navigator
    {
        /// <summary>
        /// ScrollViewer.VerticalOffset is read-only and cannot be animated, so this attached
        /// property is animated instead. Its change callback forwards each new value to
        /// ScrollToVerticalOffset.
        /// </summary>
        public class ScrollViewerBehavior
        {
            public static DependencyProperty VerticalOffsetProperty =
                DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(ScrollViewerBehavior), new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));

            public static void SetVerticalOffset(FrameworkElement target, double value)
            {
                target.SetValue(VerticalOffsetProperty, value);
            }

            public static double GetVerticalOffset(FrameworkElement target)
            {
                return (double)target.GetValue(VerticalOffsetProperty);
            }

            private static void OnVerticalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
            {
                var scrollViewer = target as ScrollViewer;
                // A target that is not a ScrollViewer stores the value but does not scroll.
                if (scrollViewer != null)
                    scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        } 

        /// <summary>
        /// True between StartEditNavigators and EndEditNavigators; it enables hover scrolling and
        /// hover jumping.
        /// </summary>
        public bool isEdit = false;
        public bool isScrolling = false;


        /// <summary>
        /// Continuous scrolling: ticks every 10 ms, moving 5 units each time.
        /// </summary>
        public DispatcherTimer _ScrollerTimer = new DispatcherTimer(DispatcherPriority.Render);

        /// <summary>
        /// One-shot timer that fires 0.7 s after a navigator is hovered in edit mode and then stops
        /// itself.
        /// </summary>
        private DispatcherTimer _JumperTimer = new DispatcherTimer();
        private int jumpIndex = 0;

        /// <summary>
        /// Measures how long the scroll button has been held; 160 ms separates a single click step
        /// from continuous scrolling.
        /// </summary>
        private Stopwatch _delayStopwatch = new Stopwatch();
        private int _scrollingChange = 0;
        /// <summary>
        /// Container direction captured when scrolling starts: +1 moves the offset down and -1 up.
        /// The tick stops when the container's value no longer matches.
        /// </summary>
        public int direction = 1;

        double scrollAmount;
        double VerticalOffset;
        ScrollViewer scrollViewer;

        DoubleAnimation scrollQueue = new DoubleAnimation();
        Storyboard storyboard = new Storyboard();

        public bool _isShown = false;

        /// <summary>
        /// The buttons RefreshTags has wired, held weakly so that a removed button can go.
        /// </summary>
        private System.Runtime.CompilerServices.ConditionalWeakTable<RadioButton, object> _wiredButtons = new System.Runtime.CompilerServices.ConditionalWeakTable<RadioButton, object>();

        public Navigator()
        {
            InitializeComponent();
            _JumperTimer.Interval = TimeSpan.FromSeconds(0.7);
            _JumperTimer.Tick += _JumperTimer_Tick;

            _ScrollerTimer.Interval = TimeSpan.FromMilliseconds(10);
            _ScrollerTimer.Tick += _ScrollerTimer_Tick;

            

            SetupScrollAnim();

        }

        private void _ScrollerTimer_Tick(object sender, EventArgs e)
        {
            // Outside edit mode, scrolling waits until the button has been held for 160 ms; in
            // edit mode, hovering alone scrolls. At 10 ms per tick, that is roughly 500 units per
            // second.
            if (_delayStopwatch.ElapsedMilliseconds >= 160 || isEdit)
            {
                var scrollviewer = TilesLoader.CurrentTileContainer().MainScrollViewer_scrllvwr;

                double offset = scrollviewer.VerticalOffset;
                scrollviewer.ScrollToVerticalOffset(offset + 5 * TilesLoader.CurrentTileContainer().direction);

                // When the container flips its direction, the timer stops, and the new value is
                // kept for the next start.
                if (direction != TilesLoader.CurrentTileContainer().direction)
                {
                    direction = TilesLoader.CurrentTileContainer().direction;
                    _ScrollerTimer.Stop();
                }
            }
        }

        #region ContainerJumper

        private void _JumperTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so the jump happens once per hover.
            _JumperTimer.Stop();
            TilesLoader.MoveToContainer(jumpIndex);
        }
        #endregion

        public void StartEditNavigators()
        {

            // Hit testing is turned on for the jumpers and the top scroller on every call; the
            // rest runs only when entering edit mode.
            App._mainWindow.ContainerJumperLeft_ctrl.IsHitTestVisible = true;
            App._mainWindow.ContainerJumperRight_ctrl.IsHitTestVisible = true;
            TilesLoader.CurrentTileContainer().TopScroller_grd.IsHitTestVisible = true;

            if (!this.isEdit)
            {
                foreach (TileContainerCtrl tileContainer in App._mainWindow.Containers_stkpnl.Children)
                {
                    foreach (var tileCtrl in tileContainer.Tile_stkpnl.Children)
                    {
                        if (tileCtrl.GetType() == typeof(TileCtrl))
                            ((TileCtrl)tileCtrl).Minimize();
                    }
                }
                // Appends a blank container, subject to the 12-container limit in AddNavigator.
                AddNavigator();

                this.isEdit = true;
            }

        }
        public void AddNavigator()
        {

            // Containers are capped at 12; at the cap, no blank container is added.
            if (App._mainWindow.Containers_stkpnl.Children.Count < 12)
                App._mainWindow.Containers_stkpnl.Children.Add(new TileContainerCtrl(false) { Tag = "blanc" });

        }
        public void EndEditNavigators()
        {
            App._mainWindow.ContainerJumperLeft_ctrl.IsHitTestVisible = false;
            App._mainWindow.ContainerJumperRight_ctrl.IsHitTestVisible = false;
            TilesLoader.CurrentTileContainer().TopScroller_grd.IsHitTestVisible = false;

            // Empty containers are collected and removed after the loop, because removing from
            // Containers_stkpnl while iterating it would throw. The first container is not removed
            // here, even when empty.
            List<TileContainerCtrl> list = new List<TileContainerCtrl>();
            isEdit = false;
            foreach (TileContainerCtrl tileContainer in App._mainWindow.Containers_stkpnl.Children)
            {
                foreach (var tileCtrl in tileContainer.Tile_stkpnl.Children)
                {
                    if (tileCtrl.GetType() == typeof(TileCtrl))
                        ((TileCtrl)tileCtrl).Maximize();
                }
                try
                {
                    // Placeholders are removed without animation, and any exception is ignored.
                    App._movingTile.ClearArrangingCtrls(tileContainer, false);
                }
                catch { }
                if (tileContainer.Tile_stkpnl.Children.Count == 0 && App._mainWindow.Containers_stkpnl.Children.IndexOf(tileContainer) != 0)
                {
                    list.Add(tileContainer);
                }
            }
            // If the current container is empty, the view moves to container 0 before the empty
            // containers are removed. This also happens when the current container is container 0
            // itself.
            if (TilesLoader.CurrentTileContainer().Tile_stkpnl.Children.Count == 0)
            {
                TilesLoader.MoveToContainer(0);
            }
            foreach (TileContainerCtrl t in list)
            {
                t.RemoveContainer();
            }

            // Saving comes last, so it records the layout after the empty containers are gone.
            TilesLoader.SaveTilesProperties();
        }
        public void AddNavigator(RadioButton radiobutton)
        {
            ((Storyboard)Resources["RefreshAnim"]).Begin();
            // RefreshTags then wires only the newly added button.
            Navigators_stkpnl.Children.Add(radiobutton);
            RefreshTags();
        }
        public void RemoveNavigator(RadioButton radiobutton)
        {
            ((Storyboard)Resources["RefreshAnim"]).Begin();
            Navigators_stkpnl.Children.Remove(radiobutton);
            // Only buttons not seen before get wired, so this call adds no handlers.
            RefreshTags();

        }
        public void RefreshTags()
        {
            // The foreach casts each child to RadioButton, so any other child type in
            // Navigators_stkpnl throws.
            foreach (RadioButton rd in Navigators_stkpnl.Children)
            {
                // Each button is wired once, on the first call that sees it; the index is read at
                // event time, so it follows reordering.
                if (!_wiredButtons.TryAdd(rd, null)) continue;
                rd.Click += (_, _) => TilesLoader.MoveToContainer(Navigators_stkpnl.Children.IndexOf(rd));
                // Hovering jumps only in edit mode; leaving before 0.7 s stops the timer and
                // cancels the jump.
                rd.MouseEnter += (_, _) =>
                {
                    if (isEdit)
                    {
                        jumpIndex = Navigators_stkpnl.Children.IndexOf(rd);
                        _JumperTimer.Start();
                    }
                };
                rd.MouseLeave += (_, _) =>
                {
                    _JumperTimer.Stop();
                };
            }
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
        }



        private void Settings_btn_Click(object sender, RoutedEventArgs e)
        {
            App._mainWindow.instantMenu_ctrl.ShowHide();
        }

        /// <summary>
        /// Rotates the scroll button according to the current scroll direction.
        /// </summary>
        /// <param name="direction">Scroll direction.</param>
        public void RotateButton(int direction)
        {
            // Zero counts as downward and plays the rotate-back storyboard.
            if (direction < 0)
                ((Storyboard)Resources["RotateScrollAnim"]).Begin();
            else
                ((Storyboard)Resources["RotateBackScrollAnim"]).Begin();
        }

        public void ShowScrollButton()
        {
            ((Storyboard)Resources["ShowScrollButtonAnim"]).Begin();
        }

        public void HideScrollButton()
        {
            ((Storyboard)Resources["HideScrollButtonAnim"]).Begin();
        }

        private void Scroll_btn_Click(object sender, RoutedEventArgs e)
        {
            // The click only scrolls a step when released before continuous scrolling starts, 160
            // ms after the press; longer holds already scrolled continuously.
            if (_delayStopwatch.ElapsedMilliseconds < 160)
                Scroll();
        }

        private void SetupScrollAnim()
        {
            // Ease-out with exponent 4 covers most of the distance early and slows into the target
            // over 0.5 s.
            scrollQueue.EasingFunction = new ExponentialEase { EasingMode = EasingMode.EaseOut, Exponent = 4 };
            scrollQueue.Duration = TimeSpan.FromSeconds(0.5);

            storyboard.Children.Add(scrollQueue);
            // The animated property is the attached offset, so the animation drives
            // ScrollToVerticalOffset through its change callback.
            Storyboard.SetTargetProperty(scrollQueue, new PropertyPath(ScrollViewerBehavior.VerticalOffsetProperty));
            // CurrentTileContainer is resolved when the animation completes, so DeFreeze reaches
            // the container that is current at that moment, undoing the Freeze in Scroll.
            Action defreeze = () => { TilesLoader.CurrentTileContainer().DeFreeze(); };

            scrollQueue.Completed -= (_, _) => defreeze();
            scrollQueue.Completed += (_, _) => defreeze();
        }

        private void Scroll()
        {
            if (TilesLoader.CurrentTileContainer().direction > 0)
            {
                // Downward: the distance is the absolute gap between the window height and the
                // content height (flipper + tiles + 40) minus the current offset. Example: window
                // 760, content 100 + 1500 + 40 = 1640, offset 500, giving |760 − 1140| = 380.
                scrollAmount = Math.Abs(App._mainWindow.ActualHeight - ((TilesLoader.CurrentTileContainer().Flipper_img.ActualHeight + TilesLoader.CurrentTileContainer().Tile_stkpnl.ActualHeight + 40)
                    - TilesLoader.CurrentTileContainer().MainScrollViewer_scrllvwr.VerticalOffset));

                // Capped at a quarter of the window height plus 40: (760 + 40) / 4 = 200, so the
                // step above becomes 200.
                if (scrollAmount > ((App._mainWindow.ActualHeight + 40) / 4))
                {
                    scrollAmount = (App._mainWindow.ActualHeight + 40) / 4;

                }
            }
            else
            {
                // Upward: the step is the smaller of the current offset and the cap, so it cannot
                // go above offset 0. An offset of 120 gives a step of 120.
                if (TilesLoader.CurrentTileContainer().MainScrollViewer_scrllvwr.VerticalOffset > ((App._mainWindow.ActualHeight + 40) / 4))
                {
                    scrollAmount = (App._mainWindow.ActualHeight + 40) / 4;
                }
                else
                {
                    scrollAmount = TilesLoader.CurrentTileContainer().MainScrollViewer_scrllvwr.VerticalOffset;
                }
            }
            scrollViewer = TilesLoader.CurrentTileContainer().MainScrollViewer_scrllvwr;
            VerticalOffset = scrollViewer.VerticalOffset;

            // From is the live offset, so each step starts from where the view currently is.
            scrollQueue.From = scrollViewer.VerticalOffset;
            scrollQueue.To = VerticalOffset + scrollAmount * TilesLoader.CurrentTileContainer().direction;

            Storyboard.SetTarget(scrollQueue, scrollViewer);

            // Frozen before Begin; the Completed handler set up in SetupScrollAnim undoes it.
            TilesLoader.CurrentTileContainer().Freeze();
            storyboard.Begin();
        }

        private void Scroll_btn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (isEdit)
            {

                // Reset leaves the stopwatch stopped at 0, so the tick scrolls here only because
                // isEdit is true.
                _delayStopwatch.Reset();
                direction = TilesLoader.CurrentTileContainer().direction;
                _scrollingChange = 0;
                isScrolling = true;
                _ScrollerTimer.Start();
            }


        }

        private void Scroll_btn_MouseLeave(object sender, MouseEventArgs e)
        {
            _delayStopwatch.Stop();
            isScrolling = false;
            _ScrollerTimer.Stop();
        }

        private void Scroll_btn_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Freezes the container for the whole press; MouseLeftButtonUp unfreezes it, and the
            // rotation pivot returns to 11.5 there.
            TilesLoader.CurrentTileContainer().Freeze();
            Rotate.CenterX = 34.5;
            // Restarted from zero, so the 160 ms hold delay counts from this press.
            _delayStopwatch.Reset();
            _delayStopwatch.Start();
            direction = TilesLoader.CurrentTileContainer().direction;
            _scrollingChange = 0;
            isScrolling = true;
            _ScrollerTimer.Start();
        }

        private void Scroll_btn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TilesLoader.CurrentTileContainer().DeFreeze();
            Rotate.CenterX = 11.5;
            // Stop keeps ElapsedMilliseconds readable afterwards; Scroll_btn_Click compares it
            // against 160 ms.
            _delayStopwatch.Stop();

            isScrolling = false;
            _ScrollerTimer.Stop();
        }
    }
}
