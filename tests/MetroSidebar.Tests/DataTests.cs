/*
 * Tests of the MetroSidebarData helpers: an INI notification file read the way the notification
 * watcher reads it, and extraction of a tile package over files that are already there.
 */
using System.IO;
using System.IO.Compression;
using MetroSidebarData;
using MetroSidebarData.Ini;
using Xunit;

namespace MetroSidebar.Tests
{
    public class DataTests
    {
        // The calls NotificationsWatcher.GetSetting makes.
        private static string GetSetting(string file, string keyword)
        {
            try
            {
                // Any failure, such as the icon key the test file lacks, comes back as null
                // instead of an exception.
                IniFileReader reader = new IniFileReader(file);
                reader.GotoSection("Notification");
                IniFileSettings.CaseSensitive = false;
                IniFileValue value = reader.GotoValue(keyword);
                reader.Close();
                return value.Value.ToString();
            }
            catch
            {
                return null;
            }
        }

        [Fact]
        public void NotificationFileIsReadLikeTheWatcherReadsIt()
        {
            string file = Path.GetTempFileName();
            // The file holds a comment line, a decoy title in another section, a section name in
            // different case from the one asked for, and spaces around "=", which the expected "3
            // new messages" shows are trimmed.
            File.WriteAllText(file, "; from another program\n[Other]\ntitle=wrong\n[notification]\nTitle=Mail\ntext = 3 new messages\n");

            Assert.Equal("Mail", GetSetting(file, "title"));
            Assert.Equal("3 new messages", GetSetting(file, "TEXT"));
            Assert.Null(GetSetting(file, "icon"));
        }

        [Fact]
        public void ExtractionOverwritesTheFilesAlreadyThere()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string source = Directory.CreateDirectory(Path.Combine(root, "source")).FullName;
            File.WriteAllText(Path.Combine(source, "tile.ini"), "new");
            string zip = Path.Combine(root, "tile.mstile");
            ZipFile.CreateFromDirectory(source, zip);
            string target = Directory.CreateDirectory(Path.Combine(root, "target")).FullName;
            File.WriteAllText(Path.Combine(target, "tile.ini"), "old");

            // The framework's extraction without overwrite throws when tile.ini exists, so the new
            // content below can only come from ZipFileSystem's overwrite flag.
            Assert.ThrowsAny<IOException>(() => ZipFile.ExtractToDirectory(zip, target));
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                ZipFileSystem.ExtractToDirectory(archive, target, true);
            }

            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "tile.ini")));
        }
    }
}
