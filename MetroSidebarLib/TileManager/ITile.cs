using System.Windows;

namespace MetroSidebarLib.TileManager
{
    /// <summary>
    /// What a tile's tile.dll gives: one public class implements it.
    /// </summary>
    public interface ITile
    {
        /// <summary>
        /// The tile's control; Tile reads it once.
        /// </summary>
        UIElement MainControl { get; }

        /// <summary>
        /// A new window at each read, or null for a tile without settings.
        /// </summary>
        Window SettingsWindow { get; }

        int Height { get; }
        int LargeHeight { get; }
        bool Separator { get; }

        /// <summary>
        /// In the "#RRGGBB" form that ColorPicker uses.
        /// </summary>
        string DefaultBackground { get; }
    }
}
