/*
 * Wraps a WebDownload so a download runs as one call. Download fetches DownloadUrl through webDL,
 * reporting progress, and then passes the bytes to CompleteCallback.
 */
namespace MetroSidebar.Store.WebDownload
{
    public class DownloadThread
    {
        public WebDownload webDL = new WebDownload();

        public event DownloadCompleteHandler CompleteCallback;
        public event DownloadProgressHandler ProgressCallback;

        public string _downloadUrl = "";

        public string DownloadUrl
        {
            get
            {
                return (_downloadUrl);
            }
            set
            {
                _downloadUrl = value;
            }
        }


        public void Abort()
        {
            try
            {
                // Errors are ignored, for example when no request has been started yet.
                webDL.info.Request.Abort();
            }
            catch
            {
            }
        }

        public void Download()
        {
            // Does nothing unless a completion handler is subscribed and a URL is set.
            if (CompleteCallback != null && DownloadUrl != "")
            {
                byte[] buffer = webDL.Download(DownloadUrl, ProgressCallback);
                CompleteCallback(buffer);
            }
        }
    }
}
