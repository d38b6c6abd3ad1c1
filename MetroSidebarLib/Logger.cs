using System;
using System.IO;

namespace MetroSidebarLib
{
    public static class Logger
    {
        public static void Log(string message)
        {
            File.AppendAllText(Path.Combine(GeneralHelper.AppDataFolder(), "log.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
