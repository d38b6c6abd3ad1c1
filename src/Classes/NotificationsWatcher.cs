/*
 * Turns *.notif files dropped into the notifications folder into on-screen notifications. Load
 * starts a 1 ms dispatcher timer and a file watcher. The watcher's Created handler runs on a
 * thread-pool thread, records the new file's path and raises a dirty flag. The timer tick, on the
 * UI thread, sees the flag and reads title and text from the file's Notification section as INI
 * values. It shows them in the notification window and deletes the file. Because of the flag, only
 * the first file created between two ticks is kept.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using MetroSidebarLib;
using MetroSidebar.Classes;
using MetroSidebarData.Ini;

namespace MetroSidebar.Classes
{
    public class NotificationsWatcher
    {
        DispatcherTimer _notificationTimer = new DispatcherTimer();

        StringBuilder m_Sb;
        /// <summary>
        /// Set by OnChanged and cleared by the timer tick after display; while it is set, further
        /// creations are ignored.
        /// </summary>
        bool m_bDirty;
        FileSystemWatcher m_Watcher;
        bool m_bIsWatching;

        /// <summary>
        /// Path of the latest recorded file, read by both GetSetting and ShowNotification, so
        /// OnChanged must set it before either of them runs.
        /// </summary>
        string filepath = "";

        public void Load()
        {
            m_Sb = new StringBuilder();
            m_bDirty = false;
            m_bIsWatching = false;

            _notificationTimer.Tick += _notificationTimer_Tick;
            // A one millisecond interval makes the dispatcher poll the flag about as often as it
            // can, so a new file is shown soon after it appears.
            _notificationTimer.Interval = new TimeSpan(0, 0, 0, 0, 1);
            _notificationTimer.Start();
            StartWatching();
        }

        void OnChanged(object sender, FileSystemEventArgs e)
        {
            // Keeps the first pending file: a second file created before the next tick is dropped
            // instead of overwriting filepath.
            if (!m_bDirty)
            {
                // Looks like our FileSystemWatcher is watching more than one file...
                m_Sb.Remove(0, m_Sb.Length);

                // Show the passed in file system event args...
                m_Sb.Append(e.FullPath);
                m_Sb.Append(" ");
                m_Sb.Append(e.ChangeType);
                m_Sb.Append( "    " );
                m_Sb.Append( DateTime.Now);

                filepath = e.FullPath;

                m_bDirty = true;
            }
        }

        private void _notificationTimer_Tick(object sender, EventArgs e)
        {
            if (m_bDirty)
            {
                ShowNotification(filepath);

                // Cleared only after ShowNotification returns, so the next created file can be
                // picked up.
                m_bDirty = false;
            }
        }

        void ShowNotification(string path)
        {
            string title = GetSetting("title");
            string msg = GetSetting("text");

            // Shown if either title or text is present; GetSetting gives null when the file or key
            // can't be read, so a file with neither is neither shown nor deleted.
            if (!String.IsNullOrEmpty(title) | !String.IsNullOrEmpty(msg))
            {
                App._notificationWindow.Display( title, msg, () =>
                {
                    WindowActivationHelper.ShowWindow(true);
                });

                try
                {
                    File.Delete(filepath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Opens a reader on the current filepath, moves to the Notification section and then to
        /// the given key, matching case-insensitively, and returns that value as text; any
        /// exception, such as a missing file or key, yields null.
        /// </summary>
        public string GetSetting(string keyword)
        {
            try
            {
                IniFileReader reader = new IniFileReader(filepath);
                reader.GotoSection("Notification");
                IniFileSettings.CaseSensitive = false;
                IniFileValue Value = reader.GotoValue(keyword);

                reader.Close();

                return Value.Value.ToString();
            }
            catch
            {
                return null;
            }
        }

        void StartWatching()
        {
            m_bIsWatching = true;

            // Create a new FileSystemWatcher and set its properties.
            m_Watcher = new FileSystemWatcher();
            // Only .notif files in the app-data notifications folder are watched, and only the
            // Created event is subscribed below.
            m_Watcher.Filter = "*.notif";
            m_Watcher.Path = GeneralHelper.AppData_NotificationsFolder;
            // Watch for changes in LastWrite times, and the renaming of files or directories. 
            m_Watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

            // Add event handler
            m_Watcher.Created += new FileSystemEventHandler(OnChanged);

            // Begin watching.
            m_Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// StartWatching must have run first, since m_Watcher is null until then.
        /// </summary>
        void StopWatching()
        {
            // Reset flag...
            m_bIsWatching = false;

            // Kill our watcher...
            m_Watcher.EnableRaisingEvents = false;
            m_Watcher.Dispose();
        }
    }
}
