/*
 * Runs a narrow topmost strip at the right edge of the main window that slides in and out through
 * the ShowAnim and HideAnim storyboards. ShowShower either shows it at once or starts a stopwatch,
 * which a 50 ms timer polls until the activation delay passes; on that path a three-second timer
 * also replays AnimatorAnim. The _isShown, _canHide, _isAnimating and _isImmediate flags are
 * shared by these paths and the storyboard completion handlers. Clicking the strip hands off to
 * the demo window and the activation helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Threading;

using WindowInteropHelper = System.Windows.Interop.WindowInteropHelper;

using MetroSidebar.Classes;
using MetroSidebarLib;

namespace MetroSidebar {
	/// <summary>
	/// Interaction logic for ShowerWindow.xaml
	/// </summary>
	public partial class ShowerWindow : Window {
		public IntPtr _handle;
		/// <summary>
		/// An immediate show clears _canHide and nothing in this class sets it back, so HideShower
		/// does nothing afterwards unless other code resets it.
		/// </summary>
		public bool _isShown = false, _canHide = true;
		private bool _isAnimating = false;
		private DispatcherTimer _showerTimer = new DispatcherTimer();
		private DispatcherTimer _animatorTimer = new DispatcherTimer();
		/// <summary>
		/// _clicked lets a mouse-down act only once per show; _isImmediate stops AnimatorAnim from
		/// restarting when the show storyboard completes.
		/// </summary>
		private bool _clicked, _isImmediate;
		private Stopwatch _showerStopwatch = new Stopwatch();

		public ShowerWindow() {
			this.InitializeComponent();
			me.DataContext = this;

		}

		public double WorkingHeight {
			get {
				return App._mainWindow.ActualHeight;
			}
		}

		public double TotalHeight {
			get {
				return ScreenManager.totalScreenSize.Height;
			}
		}

		private void _animatorTimer_Tick(object sender, EventArgs e) {
			((Storyboard)this.Resources["AnimatorAnim"]).Begin();
		}

		/// <summary>
		/// The 50 ms timer runs all the time; the bar only appears once the stopwatch, started by a
		/// delayed show, is running and passes the configured delay, which may be zero.
		/// </summary>
		private void _showerTimer_Tick(object sender, EventArgs e) {
			if (_showerStopwatch.IsRunning && _showerStopwatch.ElapsedMilliseconds >= SettingsManager.ActivationBarDelay) {
				show();
			}
		}

		private void show() {
			_showerStopwatch.Stop();
			_showerStopwatch.Reset();

			// Toggling Topmost off and then on moves the window back above other topmost windows
			// that came in front since it was last set.
			this.Topmost = false;
			this.Topmost = true;

			// While a storyboard is running the request is ignored; _isAnimating is cleared only
			// by the Completed handlers.
			if (!(_isAnimating)) {
				_isAnimating = true;
				((Storyboard)this.Resources["HideAnim"]).Stop();
				((Storyboard)this.Resources["ShowAnim"]).Begin();
			}
		}

		//Show Shower
		public void ShowShower(bool isImmediate) {
			this._clicked = false;

			if (isImmediate) {
				if (!(_isShown)) {
					_isImmediate = true;
					_canHide = false;
					// Layout is recomputed from the main window's current position on every show,
					// so the strip follows it.
					SetLayout(TotalHeight);
					_isShown = true;
					show();
				}
			} else {
				if (!(_isShown)) {
					SetLayout(TotalHeight);
					_isShown = true;
					// The delayed path only starts the stopwatch; a later 50 ms tick calls show
					// once the delay has elapsed.
					_showerStopwatch.Start();
					_animatorTimer.Start();
				}
			}
		}

		//Hide Shower
		public void HideShower() {
			if (_isShown && _canHide) {
				((Storyboard)this.Resources["AnimatorAnim"]).Stop();

				//reset timers
				_animatorTimer.Stop();

				// Reset also stops the stopwatch, so a pending delayed show is cancelled before it
				// fires.
				_showerStopwatch.Reset();
				_showerStopwatch.Stop();

				// If a storyboard is still running, the hide is skipped and _isShown stays true.
				if (!(_isAnimating)) {
					_isImmediate = false;
					_isAnimating = true;
					((Storyboard)this.Resources["HideAnim"]).Begin();
				}
			}
		}

		private void Window_Loaded_1(object sender, RoutedEventArgs e) {
			SetLayout(TotalHeight);

			//starting timers
			_showerTimer.Interval = TimeSpan.FromMilliseconds(50);
			_showerTimer.Tick += _showerTimer_Tick;
			_showerTimer.Start();

			// This timer is configured but not started here; ShowShower starts it only on the
			// delayed path.
			_animatorTimer.Interval = TimeSpan.FromSeconds(3);
			_animatorTimer.Tick += _animatorTimer_Tick;
		}

		private void SetLayout(double height) {
			// The strip overlaps the last 18 units of the main window's right edge and starts at
			// the top of the screen.
			this.Left = App._mainWindow.Left + App._mainWindow.ActualWidth - 18;
			this.Top = 0;
			this.Height = height;
		}

		private void Window_MouseDown_1(object sender, MouseButtonEventArgs e) {
			if (!_clicked) {
				_clicked = true;
				((Storyboard)this.Resources["AnimatorAnim"]).Stop();
				_animatorTimer.Stop();
				App._demoWindow.CloseWindow();
				WindowActivationHelper.ShowWindow(false);
			}
		}

		private void Window_MouseLeave_1(object sender, MouseEventArgs e) {
		}

		private void Window_SourceInitialized_1(object sender, EventArgs e) {
			_handle = new WindowInteropHelper(this).Handle;

			// Keeps the strip out of Aero Peek, Alt+Tab and Flip3D, using the handle captured
			// above.
			Dwm.RemoveFromAeroPeek(_handle);
			Dwm.RemoveFromAltTab(_handle);
			Dwm.RemoveFromFlip3D(_handle);
		}

		/// <summary>
		/// If this handler is not wired to a storyboard's Completed event, _isAnimating stays set
		/// and every later show and hide is ignored.
		/// </summary>
		private void Storyboard_Completed_1(object sender, EventArgs e) {
			_isAnimating = false;
			if (!_isImmediate) {
				((Storyboard)this.Resources["AnimatorAnim"]).Begin();
			}
		}

		/// <summary>
		/// Because _isShown is cleared here and not in HideShower, a ShowShower call made while the
		/// hide is still running is ignored.
		/// </summary>
		private void Storyboard_Completed_2(object sender, EventArgs e) {
			_isShown = false;
			_isAnimating = false;
		}
	}
}
