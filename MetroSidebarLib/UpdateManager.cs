using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace MetroSidebarLib
{
    public class UpdateData
    {
        public Version Version;
        /// <summary>
        /// The lines that say what is new.
        /// </summary>
        public List<string> Info = new List<string>();
        /// <summary>
        /// True when the update is taken from the download page rather than installed.
        /// </summary>
        public bool Dynamic;
        public string DownloadPage;
        public string Package;
    }

    /// <summary>
    /// Reads the update information, an XML document such as
    /// &lt;update version="1.2.0.0" dynamic="false" download="page url" package="installer url"&gt;&lt;info&gt;line&lt;/info&gt;&lt;/update&gt;.
    /// </summary>
    public static class UpdateManager
    {
        public static UpdateData _updateData = new UpdateData();

        private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static Version CurrentVersion
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version; }
        }

        public static bool CanCheckUpdate
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        /// <summary>
        /// True when the update information at url names a version newer than CurrentVersion;
        /// false on no answer or no newer version.
        /// </summary>
        public static bool CheckForUpdates(string url)
        {
            try
            {
                XElement update = XDocument.Parse(_client.GetStringAsync(url).Result).Root;
                UpdateData data = new UpdateData
                {
                    Version = new Version((string)update.Attribute("version")),
                    Dynamic = (bool?)update.Attribute("dynamic") ?? false,
                    DownloadPage = (string)update.Attribute("download"),
                    Package = (string)update.Attribute("package"),
                    Info = update.Elements("info").Select(i => i.Value).ToList(),
                };
                _updateData = data;
                return data.Version > CurrentVersion;
            }
            catch
            {
                return false;
            }
        }

        public static void VisitDownloadPage()
        {
            Process.Start(new ProcessStartInfo(_updateData.DownloadPage) { UseShellExecute = true });
        }

        /// <summary>
        /// Downloads the package into the temp folder on a background thread and starts it.
        /// </summary>
        public static void StartUpdaterProcess(string version)
        {
            string package = _updateData.Package;
            new Thread(() =>
            {
                try
                {
                    string file = GeneralHelper.AppData_TempFolder + "MetroSidebar-" + version + Path.GetExtension(new Uri(package).AbsolutePath);
                    File.WriteAllBytes(file, _client.GetByteArrayAsync(package).Result);
                    Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Logger.Log("Update failed: " + ex.Message);
                }
            }) { IsBackground = true }.Start();
        }
    }
}
