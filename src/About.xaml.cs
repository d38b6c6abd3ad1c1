/*
 * Shows the current version, opens external links through the shell on background threads, and
 * slides a panel sideways when one of the link images is clicked. The image handlers walk up the
 * visual tree from the Image to its parent Border, and then to that Border's parent StackPanel, so
 * the XAML must keep that nesting. The "PanelAnim" storyboard resource is shared by the forward
 * and back handlers. Each handler rewrites its first keyframe and second animation before calling
 * Begin.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Microsoft.Win32;

using MetroSidebarLib;

namespace MetroSidebar {
	/// <summary>
	/// The About Window
	/// </summary>
	public partial class About : Window {
		public About() {
			InitializeComponent();

			// The version comes from the shared update manager and is shown with its default
			// ToString formatting.
			Version_txtblck.Text = "Version: " + UpdateManager.CurrentVersion.ToString();
		}

		//Visit Email
		public void VisitEmail() {
			// Each link is opened on a background thread with UseShellExecute, so the system's
			// default handler for the URI is launched without blocking the UI; any exception is
			// swallowed, so a missing handler simply shows nothing.
			new Thread(() => {
				try {
					Process.Start(new ProcessStartInfo("mailto:contact@widgetpanel.example") { UseShellExecute = true });
				} catch { }
			}) { IsBackground = true }.Start();
		}

		//Visit Facebook
		public void VisitFacebook() {
			new Thread(() => {
				try {
					Process.Start(new ProcessStartInfo("http://www.facebook.com/widgetpanel") { UseShellExecute = true });
				} catch { }
			}) { IsBackground = true }.Start();
		}

		//Visit Website
		public void VisitWebsite() {
			new Thread(() => {
				try {
					Process.Start(new ProcessStartInfo("http://widgetpanel.example") { UseShellExecute = true });
				} catch { }
			}) { IsBackground = true }.Start();
		}

		//Visit Paypal
		public void VisitPaypal() {
			new Thread(() => {
				try {
					Process.Start(new ProcessStartInfo("https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=contact%40widgetpanel%2eexample&item_name=Metro%20Sidebar&no_shipping=0&tax=0&currency_code=USD&lc=US&bn=PP%2dDonationsBF&charset=UTF%2d8") { UseShellExecute = true });
				} catch { }
			}) { IsBackground = true }.Start();
		}

		//Mouse Enter
		private void LinkButtons_MouseEnter(object sender, MouseEventArgs e) {
			((Border)VisualTreeHelper.GetParent((Image)sender)).BorderBrush = (Brush)new BrushConverter().ConvertFromInvariantString("#FFCFDCF0");
		}

		//Mouse Leave
		private void LinkButtons_MouseLeave(object sender, MouseEventArgs e) {
			((Border)VisualTreeHelper.GetParent((Image)sender)).BorderBrush = (Brush)new BrushConverter().ConvertFromInvariantString("#FFF");
		}

		//Mouse Down
		private void LinkButtons_MouseDown(object sender, MouseButtonEventArgs e) {
			// The Image's grandparent is expected to be the StackPanel of link Borders; the
			// StackPanel cast in the keyframe line throws if the layout nests them differently.
			DependencyObject BorderOfStackPanel = VisualTreeHelper.GetParent((Border)VisualTreeHelper.GetParent((Image)sender));
			// The first keyframe is set to minus (index of the clicked Border + 1) times 550: the
			// first Border gives -550, the third gives -1650. The second animation then runs to 1
			// over 500 ms after a one-second delay.
			Storyboard PanelAnim = (Storyboard)this.Resources["PanelAnim"];

			((((PanelAnim.Children[0]) as DoubleAnimationUsingKeyFrames).KeyFrames))[0].Value = -((((StackPanel)BorderOfStackPanel).Children.IndexOf((Border)VisualTreeHelper.GetParent((Image)sender)) + 1) * 550);

			((PanelAnim.Children[1]) as DoubleAnimation).Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500));
			((PanelAnim.Children[1]) as DoubleAnimation).BeginTime = new TimeSpan(0, 0, 0, 1);
			((PanelAnim.Children[1]) as DoubleAnimation).To = 1;

			PanelAnim.Begin();
		}

		//Back Button
		private void Button_Click_1(object sender, RoutedEventArgs e) {
			// Puts every setting back for the return trip: keyframe to 0, and the second animation
			// to 0 in 100 ms with no delay. The next mouse-down overwrites these values again
			// before its own Begin.
			Storyboard PanelAnim = (Storyboard)this.Resources["PanelAnim"];

			((((PanelAnim.Children[0]) as DoubleAnimationUsingKeyFrames).KeyFrames))[0].Value = 0;
			((PanelAnim.Children[1]) as DoubleAnimation).Duration = new Duration(new TimeSpan(0, 0, 0, 0, 100));
			((PanelAnim.Children[1]) as DoubleAnimation).BeginTime = new TimeSpan(0, 0, 0, 0);
			((PanelAnim.Children[1]) as DoubleAnimation).To = 0;

			PanelAnim.Begin();
		}

		//Visit Email
		private void Email_txtblck_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			VisitEmail();
		}

		//Visit Facebook
		private void FacebookLink_txtblck_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			VisitFacebook();
		}

		private void Website_txtblck_MouseDown(object sender, MouseButtonEventArgs e) {
			VisitWebsite();
		}

		//Hide
		private void Button_Click_2(object sender, RoutedEventArgs e) {
			Close();
		}

		//Hide
		private void Button_Click_3(object sender, RoutedEventArgs e) {
			Close();
		}

		//Visit Paypal
		private void Paypal_img_MouseDown(object sender, MouseButtonEventArgs e) {
			VisitPaypal();
		}
	}
}
