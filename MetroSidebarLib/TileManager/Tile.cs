using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using MetroSidebarData.Ini;

namespace MetroSidebarLib.TileManager
{
    /// <summary>
    /// A tile folder: tile.ini, preview.png and tile.dll. tile.dll is loaded only when its members
    /// are first read, so listing tiles loads no code and an unused folder can be deleted.
    /// </summary>
    public class Tile
    {
        public string path;
        public string UniqueId;
        public int Container;
        public int Index;
        /// <summary>
        /// "1" is large, anything else small.
        /// </summary>
        public string Size;
        public string Background;
        /// <summary>
        /// 0 to 100.
        /// </summary>
        public double Opacity = 100;

        private ITile _instance;
        private UIElement _mainControl;

        public string Name
        {
            get { return ReadInfo("Name"); }
        }

        public string Publisher
        {
            get { return ReadInfo("Publisher"); }
        }

        public string Version
        {
            get { return ReadInfo("Version"); }
        }

        public BitmapSource Preview
        {
            get { return BitmapImageLoader.LoadBitmapImageByStreamSource(Path.Combine(path, "preview.png")); }
        }

        public UIElement MainControl
        {
            get { return _mainControl ??= Instance.MainControl; }
        }

        public Window SettingsWindow
        {
            get { return Instance.SettingsWindow; }
        }

        public int Height
        {
            get { return Instance.Height; }
        }

        public int LargeHeight
        {
            get { return Instance.LargeHeight; }
        }

        public bool Separator
        {
            get { return Instance.Separator; }
        }

        public string DefaultBackground
        {
            get { return Instance.DefaultBackground; }
        }

        private string ReadInfo(string key)
        {
            IniFileReader reader = new IniFileReader(Path.Combine(path, "tile.ini"));
            reader.GotoSection("Tile");
            IniFileValue value = reader.GotoValue(key);
            reader.Close();
            return value == null ? "" : value.Value;
        }

        private ITile Instance
        {
            get
            {
                if (_instance == null)
                {
                    // LoadFile gives each tile.dll a load context of its own, while ITile still
                    // comes from the program's copy of this library.
                    Assembly assembly = Assembly.LoadFile(Path.GetFullPath(Path.Combine(path, "tile.dll")));
                    Type type = assembly.GetExportedTypes().First(t => typeof(ITile).IsAssignableFrom(t) && !t.IsAbstract);
                    _instance = (ITile)Activator.CreateInstance(type);
                }
                return _instance;
            }
        }
    }
}
