/*
 * Manages the store cache: the data file's last write time decides expiry, and emptying the cache
 * truncates that file and deletes every file in the shared folder.
 */
using MetroSidebarLib;
using System;
using System.IO;

namespace MetroSidebar.Store.Classes
{
    public class CacheHelper
    {
        public static bool IsCacheExpired
        {
            get
            {
                // Expires once 15 days have passed since the data file was last written: written
                // on day 1, it is expired from day 16 at the same time. A missing file reports a
                // very old write time, so it counts as expired.
                if (new FileInfo(GeneralHelper.AppDataFolder() + "\\data").LastWriteTime.AddDays(15) <= DateTime.Now)
                    return true;
                return false;
            }
        }

        public static void EmptyCache()
        {
            try
            {
                // Truncating rather than deleting keeps the file and updates its write time, which
                // starts the 15-day window again.
                File.WriteAllText(GeneralHelper.AppDataFolder() + @"\data", "");
                foreach (string path in Directory.GetFiles(GeneralHelper.AppData_SharedFolder))
                {
                    File.Delete(path);
                }
            }
            catch { }
        }
    }
}
