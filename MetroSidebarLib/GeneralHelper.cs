using System;
using System.IO;

namespace MetroSidebarLib
{
    public static class GeneralHelper
    {
        public static string AppPath
        {
            get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
        }

        /// <summary>
        /// Each subfolder is a built-in tile.
        /// </summary>
        public static string SkinFolder
        {
            get { return Path.Combine(AppPath, "Tiles"); }
        }

        public static string AppDataFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MetroSidebar");
            Directory.CreateDirectory(folder);
            return folder;
        }

        // Callers append names to these folders, so each ends with a separator.
        private static string AppDataSubFolder(string name)
        {
            string folder = Path.Combine(AppDataFolder(), name);
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        public static string AppData_InstalledTilesFolder
        {
            get { return AppDataSubFolder("Tiles"); }
        }

        public static string AppData_NotificationsFolder
        {
            get { return AppDataSubFolder("Notifications"); }
        }

        public static string AppData_SharedFolder
        {
            get { return AppDataSubFolder("Shared"); }
        }

        public static string AppData_TempFolder
        {
            get { return AppDataSubFolder("Temp"); }
        }

        public static string AppData_FirstLaunchFile
        {
            get { return Path.Combine(AppDataFolder(), "firstlaunch"); }
        }

        public static bool IsFirstLaunch()
        {
            return !File.Exists(AppData_FirstLaunchFile);
        }
    }
}
