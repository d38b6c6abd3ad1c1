/*
 * Browses an online tile catalogue: a keyword, a page index and a list type go into a query URL, a
 * background thread fetches and parses the XML reply, and each tile element becomes a StoreTile
 * added to a horizontally scrolling wrap panel on the UI thread. Typing, the search button and the
 * three list-type radio buttons reset paging to page 0 and call Search. Scrolling to within 10
 * pixels of the panel's right end calls it again for the next page. The page, list type, newest
 * URL and busy flag are shared between the UI thread and the worker.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using MetroSidebar.Classes;
using System.Xml.Linq;
using System.Threading;

namespace MetroSidebar.Store
{
    public partial class StoreBrowser : UserControl
    {
        public TilesBrowser _parentTilesBrowser;
        /// <summary>
        /// Runs after InitializeComponent, so the child controls exist before they get this control
        /// as their parent. It then starts the first search while no key has been set yet.
        /// </summary>
        public StoreBrowser()
        {
            InitializeComponent();
            Overview_ctrl._storeBrowserParent = this;
            ConnectionProb_ctrl._storeBrowserParent = this;
            Tiles_scrollviewer.ScrollToHome();
            Search(_searchKey);
        }
        /// <summary>
        /// Zero-based page index, sent as the p parameter; page 0 replaces the tiles and later
        /// pages append to them.
        /// </summary>
        int page = 0;
        /// <summary>
        /// List type, sent as the t parameter and set by the radio buttons to 0, 1 or 2.
        /// </summary>
        int pageType = 0;
        string _currentUrl = "";
        /// <summary>
        /// True from the start of a Search until its final UI step; while it is true, SetScrollLoad
        /// loads nothing more.
        /// </summary>
        bool _isSearching = false;
        private void Search_txtbx_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (!string.IsNullOrEmpty(Search_txtbx.Text))
            {
                SearchItalic_txtblck.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                SearchItalic_txtblck.Visibility = System.Windows.Visibility.Visible;
                // Reloads the unfiltered list only when the last search had a key, so clearing an
                // already empty box does not search again.
                if (!string.IsNullOrEmpty(_lastSearchKey))
                {
                    page = 0;
                    oldWidth = 0;
                    Tiles_scrollviewer.ScrollToHome();
                    Search("");
                    _searchKey = "";
                }
            }
        }
        /// <summary>
        /// Key passed to the latest Search call, including "" for the unfiltered list; the text box
        /// reads it to know whether a filter is active.
        /// </summary>
        string _lastSearchKey;
        /// <summary>
        /// Key reused when paging or when the list type changes.
        /// </summary>
        string _searchKey;
        private void Search_txtbx_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Search_txtbx.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
            if (e.Key == Key.Return)
            {
                Search_txtbx.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                // Whitespace-only text starts no search.
                if (Search_txtbx.Text.Length >= 1 && !string.IsNullOrWhiteSpace(Search_txtbx.Text))
                {
                    _searchKey = Search_txtbx.Text;
                    page = 0;
                    oldWidth = 0;
                    Tiles_scrollviewer.ScrollToHome();
                    Search(_searchKey);
                }
            }
        }
        public void Search(string key)
        {

            (Resources["HideProgressViewAnim"] as Storyboard).Stop();
            _lastSearchKey = key;
            _isSearching = true;
            // A first page shows the full loading view; a later page shows only the small progress
            // control beside the existing tiles.
            if (page == 0)
            {
                (Resources["ShowProgressViewAnim"] as Storyboard).Begin();
                LoadingProgress_ctrl.Visibility = Visibility.Visible;
            }
            else
            {
                (Resources["HideProgressViewAnim"] as Storyboard).Begin();
                TilesProgress_ctrl.Visibility = Visibility.Visible;
            }
            // The request is fixed here, on the UI thread; _currentUrl names the newest one, and the
            // reply and UI steps of an older search are dropped.
            string url = (OnlineTargets.TileSearch + "?key=" + System.Net.WebUtility.UrlEncode(key) + "&p=" + page + "&t=" + pageType);
            _currentUrl = url;
            new Thread(delegate()
            {
                try
                {
                    var rawDoc =WebXmlHelper.GetXml(url, true);
                    // WebXmlHelper answers "" on any failure: that goes to the catch below.
                    if (string.IsNullOrEmpty(rawDoc))
                        throw new System.Net.WebException("No reply from " + url);
                    // The reply echoes its request URL; one that is not the newest search's is
                    // dropped, and the newer search ends the loading.
                    if (!rawDoc.Contains(_currentUrl))
                    {
                        return;
                    }
                    // Every occurrence of the echoed URL is removed from the text before it is
                    // parsed.
                    XDocument doc = XDocument.Parse(rawDoc.Replace(url, ""));
                    if (doc.ToString().Contains("<end")&&page>0)
                    {
                        this.Dispatcher.Invoke(delegate()
                        {
                        });
                    }
                    // Without a tiles element, the connection screen opens for the newest search.
                    // The loop below then adds nothing, and the final step shows the no-result
                    // text.
                    if (!doc.ToString().Contains("<tiles"))
                    {
                        this.Dispatcher.Invoke(delegate()
                        {
                            if (url != _currentUrl) return;
                            ConnectionProb_ctrl.Show();
                        });
                    }
                    // The query is deferred and runs in the foreach below. A tile element that
                    // lacks any of these attributes throws there, and the search ends in the catch
                    // block.
                    var source = from x in doc.Descendants("tile")
                                 select new
                                 {
                                     name = x.Attribute("name").Value,
                                     publisher = x.Attribute("publisher").Value,
                                     desc = x.Attribute("desc").Value,
                                     preview = x.Attribute("preview").Value,
                                     score = x.Attribute("score").Value,
                                     category = x.Attribute("category").Value,
                                     id = x.Attribute("id").Value
                                 };
                    if (page == 0)
                    {
                        TilesContainer_wrppnl.Dispatcher.Invoke(delegate()
                        {
                            if (url != _currentUrl) return;
                            TilesContainer_wrppnl.Children.Clear();
                        });
                    }
                    foreach (var tile in source)
                    {
                        // Each tile is added in its own dispatcher call. If a newer search starts
                        // midway, the URL check stops the remaining tiles from being added.
                        this.Dispatcher.Invoke(delegate()
                        {
                            if (url != _currentUrl) return;
                            // onlineTile is captured by the click handler below, so each tile opens
                            // its own details.
                            var onlineTile = new OnlineTile()
                            {
                                Name = tile.name,
                                Publisher = tile.publisher,
                                Desc = tile.desc,
                                Preview = tile.preview,
                                Score = UnNullableInt(tile.score),
                                Id = tile.id,
                            };
                            StoreTile storeTile = new StoreTile(onlineTile);
                            storeTile.Main_btn.Click += delegate
                            {
                                Overview_ctrl.Show(onlineTile);
                            };
                            TilesContainer_wrppnl.Children.Add(storeTile);
                        });
                    }
                    // Calling SetScrollLoad here loads the next page at once if the tiles just
                    // added still leave the viewport at the panel's end.
                    this.Dispatcher.Invoke(delegate()
                    {
                        if (url != _currentUrl) return;
                        if (TilesContainer_wrppnl.Children.Count == 0)
                        {
                            NoResult_txtblck.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            NoResult_txtblck.Visibility = System.Windows.Visibility.Hidden;
                        }
                        (Resources["ShowProgressViewAnim"] as Storyboard).Stop();
                        (Resources["HideProgressViewAnim"] as Storyboard).Begin();
                        LoadingProgress_ctrl.Visibility = System.Windows.Visibility.Hidden;
                        _isSearching = false;
                        if (page != 0)
                        {
                            TilesProgress_ctrl.Visibility = Visibility.Hidden;
                        }
                        SetSizes();
                        SetScrollLoad();
                    });
                }
                catch
                {
                    this.Dispatcher.Invoke(delegate()
                    {
                        if (url != _currentUrl) return;
                        (Resources["ShowProgressViewAnim"] as Storyboard).Stop();
                        (Resources["HideProgressViewAnim"] as Storyboard).Begin();
                        LoadingProgress_ctrl.Visibility = Visibility.Hidden;
                        TilesProgress_ctrl.Visibility = Visibility.Hidden;
                        _isSearching = false;
                        // Failures while loading a later page are silent, and the page loads again
                        // on the next scroll to the end; only a failed first page shows the retry
                        // screen.
                        if (page == 0)
                        {
                            // The key check attaches the back-button handler only once, not again
                            // on every failure. The handler retries only while the key is still
                            // "Search", using the stored key and the current page.
                            if (ConnectionProb_ctrl._backActionKey != "Search")
                            {
                                ConnectionProb_ctrl._backActionKey = "Search";
                                ConnectionProb_ctrl.Back_btn.Click += delegate
                                {
                                    if (ConnectionProb_ctrl._backActionKey == "Search")
                                    {
                                        Search(_searchKey);
                                    }
                                };
                            }
                            ConnectionProb_ctrl.Show();
                        }
                        else
                        {
                            // Undoes SetScrollLoad's increment: a failed page 3 sets page back to
                            // 2. Clearing oldWidth lets the next scroll to the end ask for page 3
                            // again.
                            page--;
                            oldWidth = 0;
                        }
                    });
                }
            }) { IsBackground = true }.Start();
        }
        /// <summary>
        /// Turns a score attribute into an int. Null or empty gives 0, and "42" gives 42.
        /// </summary>
        private int UnNullableInt(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                return Convert.ToInt32(value);
            }
            else
            {
                return 0;
            }
        }
        private void All_rdbtn_Checked(object sender, RoutedEventArgs e)
        {
            // Before the control is loaded, a check of this button starts no search.
            if (IsLoaded)
            {
                pageType = 0;
                page = 0;
                oldWidth = 0;
                Tiles_scrollviewer.ScrollToHome();
                Search(_searchKey);
            }
        }

        private void TopRated_rdbtn_Checked(object sender, RoutedEventArgs e)
        {
            // Selecting a list type resets to page 0 and the start of the scroll, then searches
            // again with the stored key.
            pageType = 1;
            page = 0;
            oldWidth = 0;
            Tiles_scrollviewer.ScrollToHome();
            Search(_searchKey);
        }

        private void MostInstalled_rdbtn_Checked(object sender, RoutedEventArgs e)
        {
            pageType = 2;
            page = 0;
            oldWidth = 0;
            Tiles_scrollviewer.ScrollToHome();
            Search(_searchKey);
        }

        private void search_btn_Click(object sender, RoutedEventArgs e)
        {
            if (Search_txtbx.Text.Length >= 1 && !string.IsNullOrWhiteSpace(Search_txtbx.Text))
            {
                page = 0;
                oldWidth = 0;
                Tiles_scrollviewer.ScrollToHome();
                _searchKey = Search_txtbx.Text;
                Search(Search_txtbx.Text);
            }
        }

        private void ScrollViewer_ScrollChanged_1(object sender, ScrollChangedEventArgs e)
        {
            SetScrollLoad();
        }
        double oldWidth;
        /// <summary>
        /// Loads the next page when no search is running and the viewport's right edge is within 10
        /// px of the panel's width. Example: offset 900 plus viewport 400 is 1300, which is more
        /// than 1305 - 10, so a 1305 px panel loads if 1305 is more than oldWidth.
        /// </summary>
        void SetScrollLoad()
        {
            if (!_isSearching && Tiles_scrollviewer.HorizontalOffset + Tiles_scrollviewer.ActualWidth > TilesContainer_wrppnl.ActualWidth - 10 &&
                TilesContainer_wrppnl.ActualWidth > oldWidth)
            {
                // Recording the width means scrolling again at the same width loads nothing more
                // until new tiles widen the panel.
                oldWidth = TilesContainer_wrppnl.ActualWidth;
                page++;
                Search(_searchKey);
            }
        }
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            try
            {
            }
            catch
            {

            }
        }
        /// <summary>
        /// Exceptions from these size settings are swallowed.
        /// </summary>
        private void SetSizes()
        {
            try
            {
                Tiles_scrollviewer.MinWidth = this.ActualWidth;
                Tiles_scrollviewer.MinHeight = this.ActualHeight - 83;
                // Up to two tiles keep the panel at a minimum height tied to the control's height;
                // with more tiles, it sizes to its content.
                if (TilesContainer_wrppnl.Children.Count > 2)
                {
                    TilesContainer_wrppnl.MinHeight = 0;
                }
                else
                {
                    TilesContainer_wrppnl.MinHeight = this.ActualHeight - 123;
                }
            }
            catch
            {

            }
        }

        private void userControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSizes();
            // Setting oldWidth just below the current width lets the next scroll event pass the
            // width test once. A resize that exposes the panel's end can then load another page.
            oldWidth = TilesContainer_wrppnl.ActualWidth-1;
        }

        private void TilesContainer_wrppnl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSizes();
        }

        /// <summary>
        /// Turns the vertical wheel into horizontal scrolling of 100 px per event. From offset 300,
        /// a positive Delta gives 200 and a negative one gives 400.
        /// </summary>
        private void Tiles_scrollviewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            double offset = 100;
            offset = e.Delta >= 0 ? offset : (offset * -1);
            Tiles_scrollviewer.ScrollToHorizontalOffset(Tiles_scrollviewer.HorizontalOffset - offset);
        }
    }
}
