/*
 * Shows one store entry as a tile with its name, description, score rating and a preview image.
 * Building the tile starts a background thread. That thread downloads the preview into the shared
 * app-data folder, or keeps a local copy whose size matches what the server reports, and then
 * hands the file to the UI thread for display. The request, response and response stream sit in
 * fields so the error path can close whatever was opened. Two storyboards from the control's
 * resources show and hide the info panel on mouse enter and leave.
 */
#region Using Directives
using MetroSidebar.Classes;
using MetroSidebarLib;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
#endregion


namespace MetroSidebar.Store
{
	/// <summary>
	/// Interaction logic for StoreTile.xaml
	/// </summary>
	public partial class StoreTile : UserControl
	{
		#region Private Fields

		/// <summary>
		/// Entry this tile displays; its Preview value is both the path appended to the CDN URL and
		/// the file name under the shared folder.
		/// </summary>
		private OnlineTile _onlineTile;
		/// <summary>
		/// These three network objects are kept on the instance so GetPreview's outer catch can
		/// close or abort them after a failure at any step.
		/// </summary>
		private HttpWebRequest imageRequest;
		private WebResponse imageResponse;
		private Stream responseStream;

		#endregion


		#region Constructors

		public StoreTile(OnlineTile onlineTile)
		{
			this._onlineTile = onlineTile;
			this.InitializeComponent();
			this.Name_txtblck.Text = this._onlineTile.Name;
			this.Desc_txtblck.Text = this._onlineTile.Desc;
			this.rating_ctrl.Rating = Convert.ToInt32(this._onlineTile.Score);
			// Runs last, so the preview load only starts once the text and rating are set.
			this.LoadPreview();
		}


		#endregion


		#region Methods

		/// <summary>
		/// The network work runs off the UI thread; only the bitmap load and the image property
		/// changes are marshalled back through the dispatcher. As a background thread, it does not
		/// keep the process alive at shutdown.
		/// </summary>
		public void LoadPreview() => new System.Threading.Thread(new System.Threading.ThreadStart(() =>
		                                                                                          {
			                                                                                          if (this.GetPreview())
			                                                                                          {
				                                                                                          this.Preview_img.Dispatcher.Invoke(new Action(() =>
				                                                                                                                                        {
					                                                                                                                                        try
					                                                                                                                                        {
						                                                                                                                                        // Reads the file GetPreview just stored or
						                                                                                                                                        // confirmed, from the same folder-plus-Preview path.
						                                                                                                                                        BitmapImage bitmapImage = BitmapImageLoader.LoadBitmapImageByStreamSource(GeneralHelper.AppData_SharedFolder + this._onlineTile.Preview);
						                                                                                                                                        if (bitmapImage != null)
						                                                                                                                                        {
							                                                                                                                                        // The image is sized to the bitmap's pixel
							                                                                                                                                        // dimensions, not scaled to the tile.
							                                                                                                                                        this.Preview_img.Width = bitmapImage.PixelWidth;
							                                                                                                                                        this.Preview_img.Height = bitmapImage.PixelHeight;
							                                                                                                                                        this.Preview_img.Source = bitmapImage;
							                                                                                                                                        // The placeholder stays visible if the load returns
							                                                                                                                                        // null or throws, since the catch leaves the UI
							                                                                                                                                        // untouched.
							                                                                                                                                        this.NoPreview_img.Visibility = System.Windows.Visibility.Collapsed;
						                                                                                                                                        }
					                                                                                                                                        }
					                                                                                                                                        catch
					                                                                                                                                        {

					                                                                                                                                        }
				                                                                                                                                        }));
			                                                                                          }
		                                                                                          }))
		{ IsBackground = true }.Start();

		/// <summary>
		/// Returns true only when a preview file the caller can load exists locally. A file whose
		/// length equals the response's ContentLength counts as cached and is not re-downloaded.
		/// Otherwise the body is read, written over the file and checked as an image. Every failure
		/// returns false without throwing.
		/// </summary>
		public bool GetPreview()
		{
			bool result = false;
			try
			{
				string url = OnlineTargets.CdnPreview + this._onlineTile.Preview;
				string localPath = GeneralHelper.AppData_SharedFolder + this._onlineTile.Preview;
				// Rejects a Preview value that would resolve outside the shared folder before any
				// request is made or any file is written.
				if (!IsWithinFolder(GeneralHelper.AppData_SharedFolder, localPath))
				{
					return false;
				}
				this.imageRequest = (HttpWebRequest) WebRequest.Create(url);
				this.imageRequest.Method = "GET";
				this.imageRequest.ContentLength = 0;
				this.imageResponse = this.imageRequest.GetResponse();
				// When the server omits the length, this is -1. The cached check then cannot
				// match, and ReadBytes throws on the negative count, which the outer catch turns
				// into false.
				long length = this.imageResponse.ContentLength;
				if (File.Exists(localPath))
				{
					FileInfo fileInfo = new FileInfo(localPath);
					// Only the length is compared, so a changed image with the same byte count is
					// treated as current.
					if (fileInfo.Length == length)
					{
						result = true;
					}
					else
					{
						this.responseStream = this.imageResponse.GetResponseStream();
						byte[] streamBytes;
						using (BinaryReader binaryReader = new BinaryReader(this.responseStream))
						{
							streamBytes = binaryReader.ReadBytes(Convert.ToInt32(length));
							binaryReader.Close();
						}
						this.responseStream.Close();
						this.imageResponse.Close();
						// FileMode.Create truncates the old, mismatched copy before writing.
						FileStream fs = new FileStream(localPath, FileMode.Create);
						using (BinaryWriter bw = new BinaryWriter(fs))
						{
							try
							{
								bw.Write(streamBytes);
								// Validates the stream just written, so a corrupt download is
								// reported as false and removed below.
								if (ImageConverters.IsValidImage(bw.BaseStream))
								{
									result = true;
								}
								else
								{
									result = false;
								}
							}
							catch { result = false; }
							finally
							{
								fs.Close();
								bw.Close();
							}
						}
					}
				}
				else
				{
					// No local copy exists, so the download and validation go the same way as the
					// mismatch branch.
					this.responseStream = this.imageResponse.GetResponseStream();
					byte[] streamBytes;
					using (BinaryReader binaryReader = new BinaryReader(this.responseStream))
					{
						streamBytes = binaryReader.ReadBytes(Convert.ToInt32(length));
						binaryReader.Close();
					}
					this.responseStream.Close();
					this.imageResponse.Close();
					FileStream fs = new FileStream(localPath, FileMode.Create);
					using (BinaryWriter bw = new BinaryWriter(fs))
					{
						try
						{
							bw.Write(streamBytes);
							if (ImageConverters.IsValidImage(bw.BaseStream))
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
							fs.Close();
							bw.Close();
						}
					}
				}
				// A rejected download is not kept, or its size would pass for a cached copy.
				if (!result)
				{
					File.Delete(localPath);
				}
				this.imageResponse.Close();
			}
			catch
			{
				// Some of these fields may still be null or already closed, depending on where the
				// failure happened; the empty catch absorbs that.
				try
				{
					this.responseStream.Close();
					this.imageResponse.Close();
					this.imageRequest.Abort();
				}
				catch { }
			}
			return result;
		}

		/// <summary>
		/// Makes both paths absolute before comparing them. A trailing separator is forced onto the
		/// root so a sibling folder such as C:\Data2 does not match C:\Data. Example: base C:\Data
		/// and path C:\Data\..\x.png resolve to root C:\Data\ and C:\x.png, so the result is false.
		/// A path equal to the root itself is also false, because it must be strictly longer.
		/// </summary>
		private static bool IsWithinFolder(string baseFolder, string path)
		{
			string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.Length > root.Length && fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Starts the ShowInfoAnim storyboard from the control's resources; the key must exist
		/// there or the cast throws.
		/// </summary>
		private void Info_grd_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			((Storyboard)this.Resources["ShowInfoAnim"]).Begin();
		}

		private void Info_grd_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			((Storyboard)this.Resources["HideInfoAnim"]).Begin();
		}

		private void UserControl_Loaded_1(object sender, System.Windows.RoutedEventArgs e)
		{
		}

		#endregion
	}
}
