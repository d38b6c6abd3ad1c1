using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using MetroSidebarData.Ini;
using MetroSidebarLib.TileManager;

namespace MetroSidebarLib
{
    /// <summary>
    /// The sidebar's settings in settings.ini, and one ini file a placed tile under the tiles
    /// folder of AppDataFolder().
    /// </summary>
    public static class SettingsManager
    {
        private const string Section = "Settings";
        private const string TileSection = "Tile";

        /// <summary>
        /// BrushConverter's invariant "#AARRGGBB" text, which ColorPicker compares with its
        /// buttons.
        /// </summary>
        public static string Background;
        public static int Opacity;
        public static bool IsDocked;
        public static bool TopMost;
        public static bool AutoHide;
        public static bool OnDesktop;
        public static bool ActivationBar;
        public static int ActivationBarDelay;
        public static int Monitor;
        public static int SelectedRoom;
        public static bool AutoCheckUpdate;
        public static bool AutoInstallUpdate;
        public static string BackgroundImage;
        public static int TileSpace;

        static SettingsManager()
        {
            SetDefaults();
        }

        private static string SettingsFile
        {
            get { return Path.Combine(GeneralHelper.AppDataFolder(), "settings.ini"); }
        }

        private static string TilesSettingsFolder
        {
            get
            {
                string folder = Path.Combine(GeneralHelper.AppDataFolder(), "tiles");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        private static void SetDefaults()
        {
            Background = "#FF1F2627";
            Opacity = 90;
            IsDocked = false;
            TopMost = false;
            AutoHide = true;
            OnDesktop = false;
            ActivationBar = true;
            ActivationBarDelay = 300;
            Monitor = 0;
            SelectedRoom = 0;
            AutoCheckUpdate = true;
            AutoInstallUpdate = false;
            BackgroundImage = "";
            TileSpace = 4;
        }

        public static void LoadSettings()
        {
            SetDefaults();
            if (!File.Exists(SettingsFile))
                return;

            IniFileReader reader = new IniFileReader(SettingsFile);
            reader.GotoSection(Section);
            Background = Read(reader, "Background", Background);
            Opacity = ReadInt(reader, "Opacity", Opacity);
            IsDocked = ReadBool(reader, "IsDocked", IsDocked);
            TopMost = ReadBool(reader, "TopMost", TopMost);
            AutoHide = ReadBool(reader, "AutoHide", AutoHide);
            OnDesktop = ReadBool(reader, "OnDesktop", OnDesktop);
            ActivationBar = ReadBool(reader, "ActivationBar", ActivationBar);
            ActivationBarDelay = ReadInt(reader, "ActivationBarDelay", ActivationBarDelay);
            Monitor = ReadInt(reader, "Monitor", Monitor);
            SelectedRoom = ReadInt(reader, "SelectedRoom", SelectedRoom);
            AutoCheckUpdate = ReadBool(reader, "AutoCheckUpdate", AutoCheckUpdate);
            AutoInstallUpdate = ReadBool(reader, "AutoInstallUpdate", AutoInstallUpdate);
            BackgroundImage = Read(reader, "BackgroundImage", BackgroundImage);
            TileSpace = ReadInt(reader, "TileSpace", TileSpace);
            reader.Close();
        }

        public static void SaveSettings()
        {
            Write(SettingsFile, Section, new Dictionary<string, object>
            {
                { "Background", Background },
                { "Opacity", Opacity },
                { "IsDocked", IsDocked },
                { "TopMost", TopMost },
                { "AutoHide", AutoHide },
                { "OnDesktop", OnDesktop },
                { "ActivationBar", ActivationBar },
                { "ActivationBarDelay", ActivationBarDelay },
                { "Monitor", Monitor },
                { "SelectedRoom", SelectedRoom },
                { "AutoCheckUpdate", AutoCheckUpdate },
                { "AutoInstallUpdate", AutoInstallUpdate },
                { "BackgroundImage", BackgroundImage },
                { "TileSpace", TileSpace },
            });
        }

        #region Tiles

        private static string TileSettingsFile(Tile tile)
        {
            return Path.Combine(TilesSettingsFolder, tile.UniqueId + ".ini");
        }

        public static void MakeTileSettingsFile(Tile tile)
        {
            Write(TileSettingsFile(tile), TileSection, new Dictionary<string, object>
            {
                { "UniqueId", tile.UniqueId },
                { "path", tile.path },
                { "Container", tile.Container },
                { "Index", tile.Index },
                { "Size", tile.Size },
                { "Background", tile.Background },
                { "Opacity", tile.Opacity },
            });
        }

        public static void DeleteTileSettingsFile(Tile tile)
        {
            File.Delete(TileSettingsFile(tile));
        }

        public static List<Tile> GetTiles()
        {
            List<Tile> tiles = new List<Tile>();
            foreach (string file in Directory.GetFiles(TilesSettingsFolder, "*.ini").OrderBy(f => f, StringComparer.Ordinal))
            {
                IniFileReader reader = new IniFileReader(file);
                reader.GotoSection(TileSection);
                Tile tile = new Tile
                {
                    UniqueId = Read(reader, "UniqueId", Path.GetFileNameWithoutExtension(file)),
                    path = Read(reader, "path", ""),
                    Container = ReadInt(reader, "Container", 0),
                    Index = ReadInt(reader, "Index", 0),
                    Size = Read(reader, "Size", "0"),
                    Background = Read(reader, "Background", null),
                };
                tile.Opacity = double.TryParse(Read(reader, "Opacity", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out double opacity) ? opacity : tile.Opacity;
                reader.Close();
                tiles.Add(tile);
            }
            return tiles;
        }

        /// <summary>
        /// Places every built-in tile on the first page, in folder order.
        /// </summary>
        public static void MakeDefaultTiles()
        {
            int index = 0;
            foreach (string folder in Directory.GetDirectories(GeneralHelper.SkinFolder).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                MakeTileSettingsFile(new Tile { path = folder, UniqueId = Guid.NewGuid().ToString("N"), Container = 0, Index = index++ });
            }
        }

        #endregion

        private static string Read(IniFileReader reader, string key, string fallback)
        {
            IniFileValue value = reader.GotoValue(key);
            return value == null || value.Value.Length == 0 ? fallback : value.Value;
        }

        private static int ReadInt(IniFileReader reader, string key, int fallback)
        {
            return int.TryParse(Read(reader, key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : fallback;
        }

        private static bool ReadBool(IniFileReader reader, string key, bool fallback)
        {
            return bool.TryParse(Read(reader, key, ""), out bool value) ? value : fallback;
        }

        private static void Write(string file, string section, Dictionary<string, object> values)
        {
            StringBuilder text = new StringBuilder("[" + section + "]" + Environment.NewLine);
            foreach (var pair in values)
            {
                text.Append(pair.Key).Append('=').Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture)).Append(Environment.NewLine);
            }
            File.WriteAllText(file, text.ToString());
        }
    }
}
