/*
 * Tests of SettingsManager, Tile and UpdateManager in MetroSidebarLib. xUnit builds a new instance
 * for each test, so the constructor points XDG_CONFIG_HOME at a new temporary folder every time
 * and the saved settings start from empty. The update test serves documents from LocalServer and
 * covers a newer version, an equal version and a port with nothing listening.
 */
using System;
using System.IO;
using System.Linq;
using MetroSidebarLib;
using MetroSidebarLib.TileManager;
using Xunit;

namespace MetroSidebar.Tests
{
    /// <summary>
    /// Tests in this collection never run alongside other collections, because they change a
    /// process-wide environment variable and static SettingsManager state.
    /// </summary>
    [CollectionDefinition("AppData", DisableParallelization = true)]
    public class AppDataCollection
    {
    }

    /// <summary>
    /// Each test gets an application data folder of its own through XDG_CONFIG_HOME, which the
    /// runtime reads for it on Linux.
    /// </summary>
    [Collection("AppData")]
    public class LibraryTests
    {
        public LibraryTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
        }

        private static string MakeTileFolder(string parent, string name)
        {
            string folder = Directory.CreateDirectory(Path.Combine(parent, name)).FullName;
            // The INI gives the folder name as Name, so TileInfoComesFromItsIni can expect
            // "Notes", "Someone" and "1.2".
            File.WriteAllText(Path.Combine(folder, "tile.ini"), "[Tile]\nName=" + name + "\nPublisher=Someone\nVersion=1.2\n");
            return folder;
        }

        [Fact]
        public void SettingsHaveDefaultsAndComeBackAsSaved()
        {
            // 99 is set first, so reading 4 afterwards proves LoadSettings applied the default
            // from the empty folder instead of keeping the old value.
            SettingsManager.TileSpace = 99;
            SettingsManager.LoadSettings();
            Assert.Equal(4, SettingsManager.TileSpace);
            Assert.True(SettingsManager.AutoHide);

            SettingsManager.Background = "#FF8D0017";
            SettingsManager.Opacity = 35;
            SettingsManager.IsDocked = true;
            SettingsManager.ActivationBarDelay = 750;
            SettingsManager.BackgroundImage = "sea.jpg";
            SettingsManager.SaveSettings();
            SettingsManager.LoadSettings();

            Assert.Equal("#FF8D0017", SettingsManager.Background);
            Assert.Equal(35, SettingsManager.Opacity);
            Assert.True(SettingsManager.IsDocked);
            Assert.Equal(750, SettingsManager.ActivationBarDelay);
            Assert.Equal("sea.jpg", SettingsManager.BackgroundImage);
        }

        [Fact]
        public void TileSettingsFileIsWrittenReadBackAndDeleted()
        {
            // Every field gets a distinct value, so a swap between any two would fail the tuple
            // comparison.
            Tile tile = new Tile { path = "/tiles/7", UniqueId = "4821", Container = 2, Index = 3, Size = "1", Background = "#cf0023", Opacity = 40 };
            SettingsManager.MakeTileSettingsFile(tile);

            Tile back = Assert.Single(SettingsManager.GetTiles());
            Assert.Equal(("4821", "/tiles/7", 2, 3, "1", "#cf0023", 40.0), (back.UniqueId, back.path, back.Container, back.Index, back.Size, back.Background, back.Opacity));

            SettingsManager.DeleteTileSettingsFile(tile);
            Assert.Empty(SettingsManager.GetTiles());
        }

        [Fact]
        public void DefaultTilesPlaceEachBuiltInTileOnTheFirstPage()
        {
            // Clearing the skin folder leaves only the two tiles made here for MakeDefaultTiles to
            // find.
            if (Directory.Exists(GeneralHelper.SkinFolder))
                Directory.Delete(GeneralHelper.SkinFolder, true);
            MakeTileFolder(GeneralHelper.SkinFolder, "Clock");
            MakeTileFolder(GeneralHelper.SkinFolder, "Weather");

            SettingsManager.MakeDefaultTiles();

            var tiles = SettingsManager.GetTiles().OrderBy(t => t.Index).ToList();
            Assert.Equal(new[] { "Clock", "Weather" }, tiles.Select(t => t.Name));
            Assert.All(tiles, t => Assert.Equal(0, t.Container));
            Assert.Equal(new[] { 0, 1 }, tiles.Select(t => t.Index));
            // Each default tile gets its own id.
            Assert.Equal(2, tiles.Select(t => t.UniqueId).Distinct().Count());
            Assert.All(tiles, t => Assert.Equal(100, t.Opacity));
        }

        [Fact]
        public void TileInfoComesFromItsIni()
        {
            Tile tile = new Tile { path = MakeTileFolder(Directory.CreateTempSubdirectory().FullName, "Notes") };

            Assert.Equal(("Notes", "Someone", "1.2"), (tile.Name, tile.Publisher, tile.Version));
        }

        [Fact]
        public void UpdateCheckComparesTheServedVersion()
        {
            Version current = UpdateManager.CurrentVersion;
            Version newer = new Version(current.Major, current.Minor + 1, 0, 0);

            using (LocalServer server = new LocalServer(r => "<update version=\"" + newer + "\" dynamic=\"true\"><info>Faster</info><info>Store search</info></update>"))
            {
                // CheckForUpdates stores the parsed document in UpdateManager._updateData, which
                // the next lines read.
                Assert.True(UpdateManager.CheckForUpdates(server.Url));
                Assert.Equal(newer, UpdateManager._updateData.Version);
                Assert.Equal(new[] { "Faster", "Store search" }, UpdateManager._updateData.Info);
                Assert.True(UpdateManager._updateData.Dynamic);
            }
            using (LocalServer server = new LocalServer(r => "<update version=\"" + current + "\"/>"))
            {
                // An equal version does not count as an update.
                Assert.False(UpdateManager.CheckForUpdates(server.Url));
            }
            // The probed port was released and nothing listens on it, so the fetch fails and the
            // check answers false instead of throwing.
            Assert.False(UpdateManager.CheckForUpdates("http://127.0.0.1:" + LocalServer.FreePort() + "/check/"));
        }
    }
}
