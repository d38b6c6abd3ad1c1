/*
 * Shows one store tile's install as a card in the downloads panel and drives it through connect,
 * download, unpack and register. StartUpdate calls SendInstall, whose background thread calls the
 * install endpoint and then hands download() to the UI thread. download() streams the package on
 * another thread into a temp .mstile file and calls InstallUpdate, which unpacks it into the
 * installed-tiles folder, adds the tile and raises a notification. Work runs on background
 * threads, and UI changes go through Dispatcher.Invoke. The request, response and stream are
 * fields so Cancel can close them from the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Threading;


using MetroSidebarLib;
using MetroSidebar.Store.Classes;
using System.IO.Compression;
using System.Media;

using static CSharpAnalytics.AutoMeasurement;
using MetroSidebar.Classes;
using MetroSidebarData;

namespace MetroSidebar.Store
{
    /// <summary>
    /// Interaction logic for InstallUnit.xaml
    /// </summary>
    public partial class InstallUnit : UserControl
    {
        /// <summary>
        /// The store entry being installed. Its Id names the temp file and the install folder, and
        /// its Package_id names the downloaded package.
        /// </summary>
        public OnlineTile _onlineTile;
        /// <summary>
        /// Owning downloads panel, used to reach the tiles browser and to remove this card. It must
        /// be set before an install finishes or the card unloads.
        /// </summary>
        public StoreDownloads _StoreDownloads_ctrl;




        /// <summary>
        /// Kept as fields rather than locals so Cancel and the cleanup paths can close the
        /// connection from outside the download thread.
        /// </summary>
        WebRequest req;
        WebResponse response;

        /// <summary>
        /// Holds the whole package once read. It is reset to empty at the start of each download,
        /// so a failed run leaves it empty and the install step is skipped.
        /// </summary>
        byte[] downloadedData;
        Stream stream;
        /// <summary>
        /// Set by Cancel; download checks it before starting and again just before installing.
        /// </summary>
        bool _isCanceled = false;
        
        public InstallUnit(OnlineTile onlineTile)
        {
            InitializeComponent();
            _onlineTile = onlineTile;
            Name_txtblck.Text = onlineTile.Name;
            Status_txtblck.Text = "Connecting...";
            Progress_rect.Width =this.ActualWidth * 100 / 20;
        }

        /// <summary>
        /// Loads the preview from the shared app-data folder. Source is cleared first, so a failed
        /// load leaves the image empty, and any exception is swallowed.
        /// </summary>
        void LoadPreview(string preview)
        {
            try
            {
                Preview_img.Source = null;
                BitmapImage img = BitmapImageLoader.LoadBitmapImageByStreamSource(GeneralHelper.AppData_SharedFolder + preview);
                if (img != null)
                {
                    
                    // Sized to the bitmap's pixel dimensions rather than scaled to the card.
                    Preview_img.Width = img.PixelWidth;
                    Preview_img.Height = img.PixelHeight;
                    Preview_img.Source = img;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hover highlight that also reveals the cancel button. MouseLeave below restores a
        /// transparent background and hides the button again.
        /// </summary>
        private void Border_MouseEnter_1(object sender, MouseEventArgs e)
        {
            Main_brdr.Background = new BrushConverter().ConvertFromString("#FFF1F1F1") as SolidColorBrush;
            Cancel_btn.Visibility = Visibility.Visible;
        }

        private void Main_brdr_MouseLeave(object sender, MouseEventArgs e)
        {
            Main_brdr.Background = new BrushConverter().ConvertFromString("#00000000") as SolidColorBrush;
            Cancel_btn.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The install endpoint is called with the tile id before downloading. Its returned XML is
        /// discarded here; only success matters, since an exception stops the sequence and shows
        /// the error state.
        /// </summary>
        public void SendInstall()
        {
            Status_txtblck.Text = "Connecting...";
            new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // An expired cache is emptied first, and a failure here is ignored so it
                        // does not block the install.
                        if (CacheHelper.IsCacheExpired)
                        {
                            CacheHelper.EmptyCache();
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        WebXmlHelper.GetXml(OnlineTargets.TileInstall + "?id=" + _onlineTile.Id,false);
                        // download runs on the UI thread because it sets Status_txtblck and
                        // Progress_rect directly before starting its own thread.
                        Dispatcher.Invoke(new Action(() =>
                                      {
                                          download();
                                      }
                        ));
                    }
                    catch (Exception ex)
                    {
                        SetErrorState(ex.Message);
                    }
                })
            ) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Streams the package in 1 KB chunks on a background thread into memory and animates
        /// Progress_rect toward a full width of 177 as bytes arrive.
        /// </summary>
        void download()
        {
            if (_isCanceled) return;
            Status_txtblck.Text = "Downloading...";
            // Small starting width so the bar is visible before the first chunk arrives.
            Progress_rect.Width = 4;
 
            new Thread(new ThreadStart(() =>
                    {
                        double value = 0;
                        // Package URL is the CDN base plus Package_id plus the .mstile extension.
                        string url = OnlineTargets.CdnPackage + _onlineTile.Package_id +".mstile";
                        downloadedData = new byte[0];

                        try
                        {
                            double dataLength;
                            int bytesRead;

                            byte[] downBuffer;

                            

                            req = WebRequest.Create(url);
                            req.Method = "GET";
                            response = req.GetResponse();

                            stream = response.GetResponseStream();

                            
                            downBuffer = new byte[1024];

                            // ContentLength is the total used for the progress ratio below.
                            dataLength = (int)response.ContentLength;

                            MemoryStream writeStream = new MemoryStream();
                            while ((bytesRead = stream.Read(downBuffer, 0, downBuffer.Length)) > 0)
                            {
                                writeStream.Write(downBuffer, 0, bytesRead);

                                Dispatcher.Invoke(new Action(() =>
                                      {
                                          // Each chunk adds its share of 177 pixels; dataLength is
                                          // a double, so the share is fractional. With a
                                          // 17700-byte package, a 1024-byte chunk adds 1024 * 177
                                          // / 17700 ≈ 10.24.
                                          value += ((bytesRead) * 177 / (dataLength));
                                          // A new animation starts only when the target runs more
                                          // than 10 pixels ahead of the bar's current width, so
                                          // small chunks don't restart the 700 ms ease-out each
                                          // time.
                                          if ((value - Progress_rect.ActualWidth) > 10)
                                          {
                                              var ani = new DoubleAnimation();
                                              ExponentialEase ez = new ExponentialEase();

                                              ez.EasingMode = EasingMode.EaseOut;
                                              ez.Exponent = 2;


                                              ani.EasingFunction = ez;
                                              ani.From = Progress_rect.ActualWidth;
                                              ani.To = value;
                                              ani.Duration = TimeSpan.FromMilliseconds(700);
                                              Progress_rect.BeginAnimation(
                                              Rectangle.WidthProperty, ani);
                                          }


                                         
                                      }
                                   )
                                );
                            }
                            
                            // Only a non-empty result here reaches the install step below.
                            downloadedData = writeStream.ToArray();
                            
                            stream.Close();
                            writeStream.Close();
                            response.Close();


                        }
                        catch(Exception ex)
                        {
                            // Cleanup can itself fail on a null or already closed object, so those
                            // errors are ignored before the error state is shown.
                            try
                            {
                                response.Close();
                                stream.Close();
                                req.Abort();
                            }
                            catch
                            {
                            }
                            SetErrorState(ex.Message);
                        }

                        if (downloadedData != null)
                        {
                            if (downloadedData.Length > 0)
                            {
                                try
                                {
                                    // This path must match the one Remove deletes afterwards.
                                    string file = GeneralHelper.AppData_TempFolder + _onlineTile.Id + ".mstile";
                                    using FileStream fileStream = new FileStream(file, FileMode.Create);
                                    fileStream.Write(downloadedData, 0, downloadedData.Length);
                                    fileStream.Close();

                                    Dispatcher.Invoke(new Action(() =>
                                          {
                                              // A cancel that arrives after the file was written
                                              // still stops the install here.
                                              if (_isCanceled) return;
                                              // Snaps the bar to full width in case the last
                                              // animations fell short of 177.
                                              Progress_rect.Width = 177;
                                              InstallUpdate(file);
                                          }
                                   ));


                                    stream.Close();
                                    response.Close();
                                    req.Abort();
                                }
                                catch
                                {
                                    try
                                    {
                                        stream.Close();
                                        response.Close();
                                        req.Abort();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }

                        // Final cleanup runs on every path; it is wrapped because the objects may
                        // already be closed or null.
                        try
                        {
                            stream.Close();
                            response.Close();
                            req.Abort();
                        }
                        catch
                        {
                        }

                    })
                ) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Unpacks the downloaded file into a folder named after the tile id and registers the
        /// tile. Cancel is disabled first because Cancel only closes the network objects, which are
        /// no longer in use at this stage.
        /// </summary>
        public void InstallUpdate(string file)
        {
            string targetPath =GeneralHelper.AppData_InstalledTilesFolder + _onlineTile.Id;
            Status_txtblck.Text = "Installing...";
            Cancel_btn.IsEnabled = false;
            new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        try
                        {
                            // ZipFile.ExtractToDirectory throws on any failure, including files
                            // that already exist in the destination. Any such error falls through
                            // to extraction through ZipFileSystem with its third argument true.
                            System.IO.Compression.ZipFile.ExtractToDirectory(file, targetPath);
                        }
                        catch
                        {
                            try
                            {
                                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(file))
                                {

                                    ZipFileSystem.ExtractToDirectory(archive, targetPath, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                // If both extraction routes fail, the error state is shown and no
                                // tile is added.
                                SetErrorState(ex.Message);
                                return;
                            }
                        }

                        Dispatcher.Invoke(new Action(() =>
                                  {
                                      // The tile is registered and marked installed. Remove then
                                      // starts the unload storyboard before the notification is
                                      // raised.
                                      _StoreDownloads_ctrl._parentTilesBrowser.AddTile(targetPath, true);
                                      _StoreDownloads_ctrl._parentTilesBrowser.Installed_rect.Visibility = Visibility.Visible;
                                      Remove();

                                      // Action for the notification: opens a new tiles browser on
                                      // the installed tile if none exists; otherwise it selects
                                      // the tile there and activates that window.
                                      Action showTile = new Action(()=>
                                          {
                                              if (App.GetTilesBrowser() == null)
                                              {
                                                  TilesBrowser tilesBrowser = new TilesBrowser(targetPath);
                                                  tilesBrowser.Show();
                                              }
                                              else
                                              {
                                                  App.GetTilesBrowser().SelectTile(targetPath);
                                                  App.GetTilesBrowser().Activate();
                                              }
                                          }

                                      );



                                      Client.TrackEvent("Installed", "Tile", "Installed Tile", null, false);

                                      App._notificationWindow.Display(
                                          "New tile installed",
                                          _onlineTile.Name,
                                          showTile
                                          );


                                  }
                        ));
                    }
                    catch (Exception ex)
                    {
                        // Failures after extraction are logged rather than shown on the card.
                        Logger.Log("0x5834267: " + ex.Message);
                    }

                })
            ) { IsBackground = true }.Start();

        }

        /// <summary>
        /// Resets the card from the red error colors to blue and restarts the whole sequence; it is
        /// used for the first run and for Retry.
        /// </summary>
        public void StartUpdate()
        {
            Retry_txtblck.Visibility = Visibility.Collapsed;
            Status_txtblck.Foreground = new BrushConverter().ConvertFromInvariantString("#009cff") as Brush;
            Progress_rect.Fill = new BrushConverter().ConvertFromInvariantString("#009cff") as Brush;
            SendInstall();
        }

        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {
            LoadPreview(_onlineTile.Preview);
            StartUpdate();
        }

        /// <summary>
        /// Marks the card done and deletes the temp package, ignoring failures such as a missing
        /// file. It then starts UnLoadingAnim.
        /// </summary>
        public void Remove()
        {
            Status_txtblck.Text = "Done";

            try
            {
                System.IO.File.Delete(GeneralHelper.AppData_TempFolder + _onlineTile.Id + ".mstile");
            }
            catch
            {
            }

            (this.Resources["UnLoadingAnim"] as Storyboard).Begin();

        }

        /// <summary>
        /// Marshals to the UI thread with Dispatcher.Invoke so the background threads can call it.
        /// The exception text is not displayed; the card shows only a red Error status and the
        /// Retry link.
        /// </summary>
        void SetErrorState(string exception)
        {
            Dispatcher.Invoke(new Action(() =>
                      {
                          Retry_txtblck.Visibility = Visibility.Visible;
                          Status_txtblck.Text = "Error";
                          Status_txtblck.Foreground = Brushes.Red;
                          Progress_rect.Fill = Brushes.Red;

                      }
           ));
        }

        /// <summary>
        /// Takes the card out of the downloads panel and refreshes the panel's status. If the store
        /// overview is showing this same tile, its info is fetched again so the overview reflects
        /// the change.
        /// </summary>
        private void Storyboard_Completed_1(object sender, EventArgs e)
        {
            _StoreDownloads_ctrl.TilesContainer_wrppnl.Children.Remove(this);
            _StoreDownloads_ctrl.RefreshStatus();

            if(this._onlineTile == _StoreDownloads_ctrl._parentTilesBrowser.StoreBrowser_ctrl.Overview_ctrl._onlineTile)
            {
                _StoreDownloads_ctrl._parentTilesBrowser.StoreBrowser_ctrl.Overview_ctrl.GetInfo();
            }
        }

        private void Retry_txtblck_MouseDown(object sender, MouseButtonEventArgs e)
        {
            StartUpdate();
        }

        /// <summary>
        /// Marks the unit canceled and closes the connection objects shared with the download
        /// thread. Failures, such as no request having started yet, are ignored.
        /// </summary>
        public void Cancel()
        {
            _isCanceled = true;
            try
            {
                stream.Close();
                response.Close();
                req.Abort();
            }
            catch
            {
            }
            Status_txtblck.Text = "Canceled";

            (this.Resources["UnLoadingAnim"] as Storyboard).Begin();
        }
        private void Cancel_btn_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }
    }
}
