/*
 * A 0–5 star rating control that shows a score by shifting a stacked star image upward in 14-unit
 * steps. While the control is editable and not yet voted, moving the mouse previews a star count
 * and a click sends that score once, on a background thread. Leaving the control redraws the
 * stored score through Rating. _OverviewCtrlParent must be set before a click, since the request
 * reads its tile id.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MetroSidebar.Classes;

namespace MetroSidebar.Store
{
    /// <summary>
    /// Interaction logic for RatingCtrl.xaml
    /// </summary>
    public partial class RatingCtrl : UserControl
    {
		/// <summary>
		/// Supplies the tile id for SendRating. If it is null, the exception is raised inside the
		/// worker's try and caught, so no score is sent.
		/// </summary>
		public OverviewCtrl _OverviewCtrlParent;
        private bool _editable;
		/// <summary>
		/// Public so callers can set it. Once true, both hover preview and clicks are ignored.
		/// </summary>
		public bool _voted;
        private int _rating;

        public RatingCtrl()
        {
            this.InitializeComponent();
        }

        public void SendRating(int rating)
        {
			// The UI is updated before the request starts, so it changes immediately whether or
			// not the request succeeds.
			Comment_txtblck.Visibility = Visibility.Visible;
			Stars_img.Cursor = Cursors.Arrow;

			// The request runs off the UI thread and its result is discarded. IsBackground keeps
			// the thread from holding the process open, and any failure is swallowed.
			new Thread(() =>
			{
				try
				{
					WebXmlHelper.GetXml(OnlineTargets.TileScore + "?key=" + rating + "&id=" + _OverviewCtrlParent._onlineTile.Id, false);
				}
				catch (Exception)
				{

				}
			})
			{ IsBackground = true }.Start();
        }

		/// <summary>
		/// Gets or sets the rating.
		/// </summary>
		/// <value>The rating.</value>
		public int Rating
		{
			get
			{
				return _rating;
			}
			set
			{
				// Each point moves the image up 14 units, so 3 gives a top margin of -42. Values
				// outside 0–5 keep the current margin but are still stored.
				switch (value)
				{
					case 0:
						Stars_img.Margin = new Thickness(0, 0, 0, 0);
						break;
					case 1:
						Stars_img.Margin = new Thickness(0, -14, 0, 0);
						break;
					case 2:
						Stars_img.Margin = new Thickness(0, -28, 0, 0);
						break;
					case 3:
						Stars_img.Margin = new Thickness(0, -42, 0, 0);
						break;
					case 4:
						Stars_img.Margin = new Thickness(0, -56, 0, 0);
						break;

					case 5:
						Stars_img.Margin = new Thickness(0, -70, 0, 0);
						break;
				}
				_rating = value;
			}
		}

        public bool Editable
        {
            get
            {
                return _editable;
            }
            set
            {
                if (value)
                {
                    // Editable shows the votes text in grey with a hand cursor; otherwise the text
                    // is collapsed.
                    Votes_txtblck.Foreground = (Brush)new BrushConverter().ConvertFromString("#606060");
                    Votes_txtblck.Visibility = Visibility.Visible;
                    Stars_img.Cursor = Cursors.Hand;
                }
                else
                {
                    Votes_txtblck.Foreground = (Brush)new BrushConverter().ConvertFromString("#FFFFFF");
                    Votes_txtblck.Visibility = Visibility.Collapsed;
                    Stars_img.Cursor = Cursors.Arrow;
                }
                _editable = value;
            }
        }

        private void StackPanel_MouseEnter_1(object sender, MouseEventArgs e)
        {
        }

        private void StackPanel_MouseMove_1(object sender, MouseEventArgs e)
        {
            if (_editable && !_voted)
            {
                // X is measured from Stars_img's left edge. Each star band is 14 units wide with
                // 3-unit gaps, so x = 20 falls in 17–31 and previews two stars. In a gap the
                // preview stays unchanged.
                double x = e.GetPosition(Stars_img).X;
                if (x <= 14)
                {
                    Stars_img.Margin = new Thickness(0, -14, 0, 0);
                }
                else if (x > 17 && x < 31)
                {
                    Stars_img.Margin = new Thickness(0, -28, 0, 0);
                }
                else if (x > 34 && x < 48)
                {
                    Stars_img.Margin = new Thickness(0, -42, 0, 0);
                }
                else if (x > 51 && x < 65)
                {
                    Stars_img.Margin = new Thickness(0, -56, 0, 0);
                }
                else if (x > 68 && x < 82)
                {
                    Stars_img.Margin = new Thickness(0, -70, 0, 0);
                }
                else
                {
                    // Past the last star, the stored score is redrawn.
                    if (x > 82)
                        Rating = _rating;
                }
            }
        }


        private void StackPanel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            if (_editable && !_voted)
            {
                // Uses the same bands as the mouse-move preview, so a click in a gap or past 82
                // sends nothing. _rating is set directly because the preview already shows that
                // margin.
                double x = e.GetPosition(Stars_img).X;
                if (x <= 14)
                {
                    SendRating(1);
                    _rating = 1;
                    _voted = true;
                }
                else if (x > 17 && x < 31)
                {
                    SendRating(2);
                    _rating = 2;
                    _voted = true;
                }
                else if (x > 34 && x < 48)
                {
                    SendRating(3);
                    _rating = 3;
                    _voted = true;
                }
                else if (x > 51 && x < 65)
                {
                    SendRating(4);
                    _rating = 4;
                    _voted = true;
                }
                else if (x > 68 && x < 82)
                {
                    this.SendRating(5);
                    _rating = 5;
                    _voted = true;
                }
            }
        }

        private void StackPanel_MouseLeave_1(object sender, MouseEventArgs e)
        {
            // Drops the hover preview and redraws the stored score.
            Rating = _rating;
        }
    }
}
