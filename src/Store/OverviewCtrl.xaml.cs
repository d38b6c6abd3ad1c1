/*
 * Shows one store tile's details and screenshots in a panel that slides over the store browser.
 * Show records the tile, starts the parent's HideContainer and this control's PreShowAnim, then
 * calls GetInfo. GetInfo sets the installed and downloading overlays on the UI thread and fetches
 * the tile's XML on a background thread. Results come back through Dispatcher.Invoke, which fills
 * the text fields and builds one thumbnail radio button per preview name. Each thumb downloads on
 * its own thread through GetPreview into the shared AppData folder, and checking one shows it
 * large through LoadPreview. The field _currentUrl drops results from a superseded GetInfo, and
 * _jumpToFirstThumb lets the first thumb check itself until the user picks one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml;
using System.Xml.Linq;
using MetroSidebar.Classes;
using MetroSidebar.Controls;
using MetroSidebarLib;

namespace MetroSidebar.Store
{
    /// <summary>
    /// Interaction logic for OverviewCtrl.xaml
    /// </summary>
    public partial class OverviewCtrl : UserControl
    {
        /// <summary>
        /// The tile on display, replaced by each Show. GetInfo compares its Id with installed and
        /// downloading tiles and writes Package_id into it, and Install_btn_Click hands this same
        /// object to the downloads list.
        /// </summary>
        public OnlineTile _onlineTile;
        /// <summary>
        /// Must be set before Show, because Show, Hide, IsInstalled and GetInfo all dereference
        /// it.
        /// </summary>
        public StoreBrowser _storeBrowserParent;

        public OverviewCtrl()
        {
            this.InitializeComponent();
            // Gives the rating control a reference back to this overview.
            rating_ctrl._OverviewCtrlParent = this;
        }

        /// <summary>
        /// Order matters here. _onlineTile is set before GetInfo reads its Id. PreShowAnim parks
        /// Main_grd at opacity 0 and shifted 40 to the right, so ShowAnim can slide it in once the
        /// details arrive. The paging buttons stay disabled until a thumb is checked.
        /// </summary>
        public void Show(OnlineTile onlineTile)
        {
            this.Visibility = Visibility.Visible;
            _onlineTile = onlineTile;
            // Both overlays stay hidden until GetInfo decides, from the installed list and the
            // downloads list, which one applies.
            Installed_rect.Visibility = System.Windows.Visibility.Hidden;
            InstallProgress_rect.Visibility = System.Windows.Visibility.Hidden;
            ((Storyboard)_storeBrowserParent.Resources["HideContainer"]).Begin();
            ((Storyboard)this.Resources["PreShowAnim"]).Begin();
            // Resets voting so each newly shown tile can be rated again.
            rating_ctrl.Editable = true;
            rating_ctrl._voted = false;
            GalleryPrev_btn.IsEnabled = false;
            GalleryNext_btn.IsEnabled = false;
            GetInfo();
        }

              /// <summary>
              /// Resetting _jumpToFirstThumb lets the next Show auto-check its first loaded thumb.
              /// The store list's ShowContainer animation runs alongside this control's HideAnim.
              /// </summary>
              public void Hide()
                {
                    _jumpToFirstThumb = true;
                    ((Storyboard)_storeBrowserParent.Resources["ShowContainer"]).Begin();
                    ((Storyboard)this.Resources["HideAnim"]).Begin();
                }

        /// <summary>
        /// Same decoding as OnlineTile.RemoveSpecialCharacters; GetInfo applies it to the name and
        /// desc attributes before they are displayed.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            return str.Replace("\\", "").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }

        /// <summary>
        /// Downloads one thumb off the UI thread, then swaps its button's progress ring for the
        /// image. Buttons are matched by Tag, so every button whose Tag equals this preview name is
        /// enabled. When GetPreview returns false or throws, the button stays disabled with its
        /// ring, which also blocks paging onto it.
        /// </summary>
        void LoadThumb(string preview)
        {
            new System.Threading.Thread(() =>
                {
                    try
                    {
                        if (GetPreview(preview))
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                foreach (RadioButton button in Previews_stkpnl.Children)
                                {
                                    if (button.Tag.ToString() == preview)
                                    {
                                        button.IsEnabled = true;
                                        Image image = new Image();
                                        var bitmap = BitmapImageLoader.LoadBitmapImageByStreamSource(GeneralHelper.AppData_SharedFolder + preview);
                                        if (bitmap != null)
                                        {
                                            image.Width = bitmap.PixelWidth;
                                            image.Height = bitmap.PixelHeight;
                                            image.Source = bitmap;
                                        }
                                        // A null bitmap still leaves the button enabled, with an
                                        // empty Image as its content.
                                        button.Content = image;
                                        // Only the first thumb is auto-checked, and only while no
                                        // thumb has been checked since Show. This callback runs on
                                        // the UI thread after GetInfo's loop has attached the
                                        // Checked handler, so checking it loads the large preview.
                                        if (Previews_stkpnl.Children.IndexOf(button) == 0 && _jumpToFirstThumb)
                                        {
                                            button.IsChecked = true;
                                        }
                                    }
                                }
                            }));
                        }
                    }
                    catch
                    {

                    }
                })
                {
                    // A background thread does not keep the process alive at exit, so a slow
                    // download cannot hold the application open.
                    IsBackground = true
                }.Start();
        }

        /// <summary>
        /// Runs on the UI thread from a thumb's Checked handler. The old image is cleared and made
        /// transparent first, so a rejected path leaves the large preview empty instead of showing
        /// the previous thumb. PreviewAnim runs for any accepted path, even when the loader
        /// returned null, and exceptions are swallowed.
        /// </summary>
        void LoadPreview(string preview)
        {
            try
            {
                Preview_img.Source = null;
                Preview_img.Opacity = 0;
                if (!IsInsideSharedFolder(GeneralHelper.AppData_SharedFolder + preview))
                {
                    return;
                }
                var bitmap = BitmapImageLoader.LoadBitmapImageByStreamSource(GeneralHelper.AppData_SharedFolder + preview);

                if (bitmap != null)
                {
                    Preview_img.Width = bitmap.PixelWidth;
                    Preview_img.Height = bitmap.PixelHeight;
                    Preview_img.Source = bitmap;
                }
                ((Storyboard)this.Resources["PreviewAnim"]).Begin();
            }
            catch
            {

            }
        }

               /// <summary>
               /// Fetches one preview from OnlineTargets.CdnPreview into the shared folder and
               /// returns true when the file there is usable. A cached file counts as current when
               /// its size equals the reply's Content-Length, and in that case the body is never
               /// read. Otherwise exactly Content-Length bytes are read, written over the file, and
               /// checked by ImageConverters.IsValidImage.
               /// </summary>
               public bool GetPreview(string preview)
        {
         bool result = false;
            // Each thumb's thread has its own request, so one download can't close another's;
            // declared here so the catch can close or abort what a failed attempt had opened.
            HttpWebRequest imageRequest = null;
            WebResponse imageResponse = null;
            Stream responseStream = null;
            try
                {
                    string uri = OnlineTargets.CdnPreview + preview;
                    string currentfile = GeneralHelper.AppData_SharedFolder + preview;
                    // The target path is checked before any request is made, so a preview name
                    // that resolves outside the shared folder never causes a download.
                    if (!IsInsideSharedFolder(currentfile))
                    {
                        return false;
                    }

                    imageRequest = (HttpWebRequest)WebRequest.Create(uri);
                    imageRequest.Method = "GET";
                    imageRequest.ContentLength = 0; //GET doesn't save data
                    imageResponse = imageRequest.GetResponse();

                    byte[] buffer;
                    // A reply without a length header reports -1 here. In the download branches
                    // Convert.ToInt32 keeps -1, ReadBytes throws on a negative count, and the
                    // outer catch returns false. A length above Int32.MaxValue makes
                    // Convert.ToInt32 throw OverflowException.
                    long responseLength = imageResponse.ContentLength;

                    if (File.Exists(currentfile))
                    {
                        FileInfo fi = new FileInfo(currentfile);
                        // Only sizes are compared: a cached 20480-byte file and a reply declaring
                        // 20480 bytes give true with no body read, whatever the bytes contain.
                        if (fi.Length != responseLength)
                        {
                            responseStream = imageResponse.GetResponseStream();
                            using (var reader = new BinaryReader(responseStream))
                            {
                                buffer = reader.ReadBytes(System.Convert.ToInt32(responseLength));
                                reader.Close();
                            }
                            // The response is closed before the file is opened, so the network
                            // connection is released before the disk write starts.
                            responseStream.Close();
                            imageResponse.Close();
                            // FileMode.Create truncates the stale copy, so a shorter new image
                            // leaves none of the old bytes at its end.
                            using (FileStream fs = new FileStream(currentfile, FileMode.Create))
                            {
                                using (var writer = new BinaryWriter(fs))
                                {
                                    try
                                    {
                                        writer.Write(buffer);
                                        // Validation is given the file stream just written, not
                                        // the in-memory buffer.
                                        if (ImageConverters.IsValidImage(writer.BaseStream))
                                        {
                                            result = true;
                                        }
                                        else
                                        {
                                            result = false;
                                        }
                                    }
                                    catch
                                    {
                                        result = false;
                                    }
                                    finally
                                    {
                                        writer.Close();
                                    }
                                }
                            }
                        }
                        else
                        {
                            
                            // Cached copy of matching size: the reply body is left unread and the
                            // response is closed below.
                            result = true;
                        }
                    }
                    else
                    {
                        responseStream = imageResponse.GetResponseStream();
                        using (var reader = new BinaryReader(responseStream))
                        {
                            buffer = reader.ReadBytes(System.Convert.ToInt32(responseLength));
                            reader.Close();
                        }
                        responseStream.Close();
                        imageResponse.Close();
                        using (FileStream fs = new FileStream(currentfile, FileMode.Create))
                        {
                            using (var writer = new BinaryWriter(fs))
                            {
                                try
                                {
                                    writer.Write(buffer);
                                    if (ImageConverters.IsValidImage(writer.BaseStream))
                                    {
                                        result = true;
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                catch
                                {
                                    result = false;
                                }
                                finally
                                {
                                    writer.Close();
                                }
                            }
                        }
                    }
                    // A rejected download is not kept, or its size would pass for a cached copy.
                    if (!result)
                    {
                        File.Delete(currentfile);
                    }
                    imageResponse.Close();
                }
                catch
                {
                    // Cleanup after any failure. Errors while closing are swallowed, and the
                    // method returns result as it stood when the exception was thrown.
                    try
                    {
                        responseStream.Close();
                        imageResponse.Close();
                        imageRequest.Abort();
                    }
                    catch { }
                }
            return result;
        }

        

        /// <summary>
        /// Resolves both paths to full form and requires the target to begin with the base folder
        /// plus a trailing separator, compared without case. Example: with base C:\Data\Shared, a
        /// preview of "..\x.png" resolves to C:\Data\x.png and fails, and the added separator keeps
        /// C:\Data\Shared2\x.png from matching. An empty base falls back to the current directory,
        /// and any path error gives false.
        /// </summary>
        private static bool IsInsideSharedFolder(string path)
        {
            try
            {
                string baseFolder = GeneralHelper.AppData_SharedFolder;
                string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    fullBase += Path.DirectorySeparatorChar;
                }
                return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Matches _onlineTile.Id against each installed tile's UniqueId as text, using exact,
        /// case-sensitive string equality. Every child of InstalledTiles_stkpnl must carry a Tile
        /// in its Tag.
        /// </summary>
        bool IsInstalled()
        {
            foreach (RadioButton element in _storeBrowserParent._parentTilesBrowser.InstalledTiles_stkpnl.Children)
            {
                MetroSidebarLib.TileManager.Tile tile = element.Tag as MetroSidebarLib.TileManager.Tile;
                if (_onlineTile.Id == tile.UniqueId.ToString())
                {
                    return true;
                }
            }
            return false;
        }

         /// <summary>
         /// Refreshes the overlays on the UI thread, then loads details on a background thread. Its
         /// dispatcher callbacks first fill the fields and build the thumbs, then reveal the view
         /// and start the thumb downloads. Every callback first checks that url is still
         /// _currentUrl, so a tile opened later wins over one whose reply is slower.
         /// </summary>
         public void GetInfo()
        {
            InstallProgress_rect.Visibility = System.Windows.Visibility.Collapsed;

            if (IsInstalled())
            {
                Installed_rect.Visibility = System.Windows.Visibility.Visible;
                Install_btn.IsEnabled = false;
            }
            else
            {
                Installed_rect.Visibility = System.Windows.Visibility.Collapsed;
                Install_btn.IsEnabled = true;
            }

            // A tile already queued in the downloads list disables Install and shows the progress
            // overlay; if it is also installed, both overlays are visible.
            foreach (InstallUnit ctrl in _storeBrowserParent._parentTilesBrowser.StoreDownloads_ctrl.TilesContainer_wrppnl.Children)
            {
                if (ctrl._onlineTile.Id == _onlineTile.Id)
                {
                    Install_btn.IsEnabled = false;
                    InstallProgress_rect.Visibility = System.Windows.Visibility.Visible;
                }
            }

            // The progress view covers the panel until the reveal callback collapses it.
            this.IsHitTestVisible = true;
            ProgressView_grd.Visibility = System.Windows.Visibility.Visible;

            //loading async start

            // Fixed here, on the UI thread: _currentUrl names the newest load, and an older one's
            // reply and steps are dropped, so its details can't reach the tile shown now.
            string url = OnlineTargets.TileOverview + "?id=" + _onlineTile.Id;
            _currentUrl = url;
            new System.Threading.Thread(() =>
            {
                try
                {
                    var webresult = WebXmlHelper.GetXml(url, true);
                    // WebXmlHelper answers "" on any failure: that goes to the catch below.
                    if (string.IsNullOrEmpty(webresult))
                        throw new System.Net.WebException("No reply from " + url);
                    // The reply counts only if it contains the newest request URL, which is
                    // stripped before parsing. Otherwise the thread ends without touching the view.
                    if (!webresult.Contains(_currentUrl))
                    {
                        return;
                    }
                    // The URL text is removed from the reply before XDocument.Parse reads it.
                    XDocument xmlResultDoc = XDocument.Parse(webresult.Replace(url, ""));
                    // A reply with no tiles element opens the connection-problem panel and closes
                    // this view. Its Back button is given a handler that hides the panel.
                    if (!xmlResultDoc.ToString().Contains("<tiles"))
                    {

                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (url != _currentUrl) return;
                            _storeBrowserParent.ConnectionProb_ctrl.Back_btn.Click += (_, _) =>
                            {
                                _storeBrowserParent.ConnectionProb_ctrl.Hide();
                            };
                            _storeBrowserParent.ConnectionProb_ctrl.Show();
                            Hide();
                        }));
                        return;
                    }
                    // The query is deferred, so it runs at FirstOrDefault inside this try.
                    // Attribute returns null for a missing attribute and .Value then throws. A
                    // tile lacking any of these thirteen attributes therefore ends in the catch
                    // below and shows the connection-problem panel.
                    var tile_items = from x in xmlResultDoc.Descendants("tile")
                                     select new
                                     {
                                         name = RemoveSpecialCharacters(x.Attribute("name").Value),
                                         publisher = x.Attribute("publisher").Value,
                                         desc = RemoveSpecialCharacters(x.Attribute("desc").Value),
                                         preview = x.Attribute("preview").Value,
                                         preview2 = x.Attribute("preview2").Value,
                                         preview3 = x.Attribute("preview3").Value,
                                         preview4 = x.Attribute("preview4").Value,
                                         preview5 = x.Attribute("preview5").Value,
                                         score = x.Attribute("score").Value,
                                         votes = x.Attribute("votes").Value,
                                         category = x.Attribute("category").Value,
                                         size = x.Attribute("size").Value,
                                         package_id = x.Attribute("package").Value,
                                     };

                    // Only the first tile element is used; any further ones are ignored.
                    var _infos = tile_items.FirstOrDefault();

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (url != _currentUrl) return;
                        _onlineTile.Package_id = _infos.package_id;
                        if (string.IsNullOrEmpty(_infos.package_id))
                        {
                            Hide();
                        }
                        // Each field sits in its own try, so one unparsable value, such as a
                        // non-numeric score, leaves just that field as it was while the rest still
                        // fill.
                        try
                        {
                            Name_txtblck.Text = _infos.name;
                        }
                        catch
                        {
                        }
                        try
                        {
                            rating_ctrl.Rating = System.Convert.ToInt32(_infos.score);
                        }
                        catch
                        {

                        }
                        try
                        {
                            // The custom format groups thousands, e.g. 12345 votes display as
                            // 12,345 with the current culture's separator, while 0 formats to an
                            // empty string.
                            rating_ctrl.Votes_txtblck.Text = string.Format("{0:##,#}", Convert.ToInt32(_infos.votes));
                        }
                        catch
                        {

                        }
                        try
                        {
                            PublisherText_txtblck.Text = _infos.publisher;
                        }
                        catch
                        {
                        }
                        try
                        {
                            CategoryText_txtblck.Text = Helpers.CategoryToText(Convert.ToInt32(_infos.category));
                        }
                        catch
                        {
                        }
                        try
                        {
                            // Size is parsed as Int32 before FormatBytes, so values above
                            // Int32.MaxValue throw here and leave the field unchanged.
                            SizeText_txtblck.Text = FormatBytes(Convert.ToInt32(_infos.size));
                        }
                        catch
                        {
                        }
                        // No try is needed here: desc was already decoded in the query, and an
                        // attribute's Value is never null.
                        DescText_txtblck.Text = _infos.desc;
                        Previews_stkpnl.Children.Clear();
                        // Up to five thumbs are added in attribute order, skipping empty names, so
                        // button indices stay contiguous for paging. Each starts disabled with a
                        // ProgressRing, and its Tag holds the file name used by LoadThumb,
                        // LoadPreview and the Checked handler.
                        if (!string.IsNullOrEmpty(_infos.preview))
                        {
                            ProgressRing ring = new ProgressRing();
                            ring.Color = "Blue";
                            Previews_stkpnl.Children.Add(new RadioButton() { Margin = new Thickness(0, 0, 2, 0), Style = (Style)Resources["PreviewThumbs_style"], Tag = _infos.preview, Content = ring, IsEnabled = false });
                        }
                        if (!string.IsNullOrEmpty(_infos.preview2))
                        {
                            ProgressRing ring = new ProgressRing();
                            ring.Color = "Blue";
                            Previews_stkpnl.Children.Add(new RadioButton() { Margin = new Thickness(0, 0, 2, 0), Style = (Style)Resources["PreviewThumbs_style"], Tag = _infos.preview2, Content = ring, IsEnabled = false });
                        }
                        if (!string.IsNullOrEmpty(_infos.preview3))
                        {
                            ProgressRing ring = new ProgressRing();
                            ring.Color = "Blue";
                            Previews_stkpnl.Children.Add(new RadioButton() { Margin = new Thickness(0, 0, 2, 0), Style = (Style)Resources["PreviewThumbs_style"], Tag = _infos.preview3, Content = ring, IsEnabled = false });
                        }
                        if (!string.IsNullOrEmpty(_infos.preview4))
                        {
                            ProgressRing ring = new ProgressRing();
                            ring.Color = "Blue";
                            Previews_stkpnl.Children.Add(new RadioButton() { Margin = new Thickness(0, 0, 2, 0), Style = (Style)Resources["PreviewThumbs_style"], Tag = _infos.preview4, Content = ring, IsEnabled = false });
                        }
                        if (!string.IsNullOrEmpty(_infos.preview5))
                        {
                            ProgressRing ring = new ProgressRing();
                            ring.Color = "Blue";
                            Previews_stkpnl.Children.Add(new RadioButton() { Margin = new Thickness(0, 0, 2, 0), Style = (Style)Resources["PreviewThumbs_style"], Tag = _infos.preview5, Content = ring, IsEnabled = false });
                        }
                    }));


                    // The view is revealed only after the fields and thumbs exist, in a separate
                    // callback queued after the one that built them.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        if (url != _currentUrl) return;
                            ((Storyboard)this.Resources["ShowAnim"]).Begin();
                        ProgressView_grd.Visibility = System.Windows.Visibility.Collapsed;

                        foreach (RadioButton btn in Previews_stkpnl.Children)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(btn.Tag.ToString()))
                                {
                                    LoadThumb(btn.Tag.ToString());
                                    // Checking a thumb ends auto-selection, shows it large and
                                    // sets paging from its index. Example with three thumbs: index
                                    // 0 enables Next and disables Prev, index 2 does the reverse,
                                    // and index 1 enables both.
                                    btn.Checked += (_, _) =>
                                        {
                                            _jumpToFirstThumb = false;
                                            LoadPreview(btn.Tag.ToString());
                                            if (Previews_stkpnl.Children.IndexOf(btn) + 1 < Previews_stkpnl.Children.Count)
                                            {
                                                GalleryNext_btn.IsEnabled = true;
                                            }
                                            else
                                            {
                                                GalleryNext_btn.IsEnabled = false;
                                            }
                                            if (Previews_stkpnl.Children.IndexOf(btn) == 0)
                                            {
                                                GalleryPrev_btn.IsEnabled = false;
                                            }
                                            else
                                            {
                                                GalleryPrev_btn.IsEnabled = true;
                                            }
                                        };
                                }
                            }
                            catch
                            {

                            }
                        }
                        


                    }));


                }
                catch
                {
                    // Any exception in the thread, including an empty reply or malformed XML,
                    // shows the connection-problem panel and closes this view unless a newer
                    // GetInfo has started.
                    this.Dispatcher.Invoke(new Action(() =>
                       {
                           if (url != _currentUrl) return;
                           _storeBrowserParent.ConnectionProb_ctrl.Show();
                           Hide();
                       }));
                }
            })
            {
                IsBackground = true
            }.Start();

                    }

         /// <summary>
         /// The newest GetInfo's request, set before its thread starts.
         /// </summary>
         string _currentUrl = "";
         /// <summary>
         /// True from construction and after each Hide. The first Checked event on any thumb clears
         /// it, so thumbs that finish loading later do not take the selection.
         /// </summary>
         bool _jumpToFirstThumb = true;

         /// <summary>
         /// Walks from GB down to Bytes and prints the first unit the value strictly exceeds, with
         /// at most one decimal. Example: 1536 is not above 1073741824 or 1048576 but is above
         /// 1024, giving "1.5 KB"; exactly 1048576 gives "1024 KB". Values of 1 or less return "0
         /// Bytes".
         /// </summary>
         public string FormatBytes(long bytes)
         {
             string[] Suffix = { "GB", "MB", "KB", "Bytes" };
             long Divisor = (long)Math.Pow(1024, Suffix.Length - 1);
             foreach (string unit in Suffix)
             {
                 if (bytes > Divisor)
                     return String.Format("{0:##.#} {1}", decimal.Divide(bytes, Divisor), unit);
                 Divisor /= 1024;
             }
             return "0 Bytes";
         }

        private void Back_btn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Install_btn_Click(object sender, RoutedEventArgs e)
        {
            // Updated before AddItem so the overlay shows at once; GetInfo finds the entry in the
            // downloads list on the next Show.
            Install_btn.IsEnabled = false;
            InstallProgress_rect.Visibility = System.Windows.Visibility.Visible;
            _storeBrowserParent._parentTilesBrowser.StoreDownloads_ctrl.AddItem(_onlineTile);
        }

        private void me_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void me_KeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Resets the panel to empty and collapses it. Clearing Previews_stkpnl means thumb
        /// downloads that finish afterwards find no button with their Tag and change nothing.
        /// Install is re-enabled here, and GetInfo sets it again on the next Show.
        /// </summary>
        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            Name_txtblck.Text = "";
            PublisherText_txtblck.Text = "";
            CategoryText_txtblck.Text = "";
            SizeText_txtblck.Text = "";
            DescText_txtblck.Text = "";
            Preview_img.Source = null;
            Previews_stkpnl.Children.Clear();

            Install_btn.IsEnabled = true;
            Back_btn.IsEnabled = true;
            rating_ctrl.IsEnabled = true;

            rating_ctrl.Comment_txtblck.Visibility = Visibility.Collapsed;
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Takes the index of the checked thumb, or 0 when none is checked, and checks the next one
        /// only if it is enabled, so paging stops at a thumb still loading. Example: with thumb 1
        /// checked and thumb 2 still loading, nothing changes.
        /// </summary>
        void JumpToNextPreview()
        {
            int index = 0;
            foreach(RadioButton button in Previews_stkpnl.Children)
            {
                if(button.IsChecked==true)
                {
                    index = Previews_stkpnl.Children.IndexOf(button);
                }
            }
            if (index + 1 < Previews_stkpnl.Children.Count)
            {
                if(((RadioButton)Previews_stkpnl.Children[index + 1]).IsEnabled)
                ((RadioButton)Previews_stkpnl.Children[index + 1]).IsChecked = true; 
            }
        }

        /// <summary>
        /// Mirror of JumpToNextPreview: from index 0 nothing happens, otherwise the previous thumb
        /// is checked if it is enabled.
        /// </summary>
        void JumpToPreviousPreview()
        {
            int index = 0;
            foreach (RadioButton button in Previews_stkpnl.Children)
            {
                if (button.IsChecked == true)
                {
                    index = Previews_stkpnl.Children.IndexOf(button);
                }
            }
            if (index!=0)
            {
                if (((RadioButton)Previews_stkpnl.Children[index - 1]).IsEnabled)
                    ((RadioButton)Previews_stkpnl.Children[index - 1]).IsChecked = true;
            }
        }

        /// <summary>
        /// Steps the gallery back; Button_Click_2 steps it forward.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            JumpToPreviousPreview();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            JumpToNextPreview();
        }

        private void me_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sets the description height to the control's height minus 290, e.g. a height of 700
            // gives 410.
            DescText_txtblck.Height = this.ActualHeight - 290;
        }

    }
}
