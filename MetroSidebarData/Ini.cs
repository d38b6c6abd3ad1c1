using System;
using System.Collections.Generic;
using System.IO;

namespace MetroSidebarData.Ini
{
    public static class IniFileSettings
    {
        /// <summary>
        /// Read when a name is looked up, so it may be set after the reader is made.
        /// </summary>
        public static bool CaseSensitive = true;

        internal static bool NamesEqual(string a, string b)
        {
            return string.Equals(a, b, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }
    }

    public class IniFileValue
    {
        public string Key { get; }
        public string Value { get; }

        public IniFileValue(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// Reads an INI file: [section] lines, key=value lines and ; comments.
    /// </summary>
    public class IniFileReader
    {
        private readonly List<(string Section, IniFileValue Value)> _entries = new List<(string, IniFileValue)>();
        private string _section = "";

        public IniFileReader(string path)
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals > 0)
                    _entries.Add((section, new IniFileValue(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim())));
            }
        }

        public void GotoSection(string name)
        {
            _section = name;
        }

        /// <summary>
        /// The key's value in the current section, or null where there is none.
        /// </summary>
        public IniFileValue GotoValue(string key)
        {
            foreach (var entry in _entries)
            {
                if (IniFileSettings.NamesEqual(entry.Section, _section) && IniFileSettings.NamesEqual(entry.Value.Key, key))
                    return entry.Value;
            }
            return null;
        }

        public void Close()
        {
            _entries.Clear();
        }
    }
}
