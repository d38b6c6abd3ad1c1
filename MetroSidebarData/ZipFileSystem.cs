using System.IO.Compression;

namespace MetroSidebarData
{
    public static class ZipFileSystem
    {
        public static void ExtractToDirectory(ZipArchive archive, string destination, bool overwrite)
        {
            archive.ExtractToDirectory(destination, overwrite);
        }
    }
}
