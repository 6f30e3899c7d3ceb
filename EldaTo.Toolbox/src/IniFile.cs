using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// Reads and writes an ini file: [section] and key=value lines, names compared without regard to
    /// case, a missing file, section or key gives the default. The file is read as UTF-8 (or as its
    /// byte order mark says) and written as UTF-8.
    /// </summary>
    public class IniFile
    {
        public string Path { get; }

        public IniFile(string path)
        {
            Path = path;
        }

        public string GetString(string section, string key, string defaultValue)
        {
            var lines = ReadLines();
            int index = FindKey(lines, section, key, out _);
            if (index < 0)
                return defaultValue;
            var line = lines[index];
            return line.Substring(line.IndexOf('=') + 1).Trim();
        }

        public int GetInt32(string section, string key, int defaultValue)
        {
            return int.TryParse(GetString(section, key, null), out int value) ? value : defaultValue;
        }

        public bool GetBoolean(string section, string key, bool defaultValue)
        {
            var value = GetString(section, key, null);
            if (value == null)
                return defaultValue;
            if (bool.TryParse(value, out bool result))
                return result;
            return int.TryParse(value, out int number) ? number != 0 : defaultValue;
        }

        public void WriteValue(string section, string key, int value) => WriteValue(section, key, value.ToString());

        public void WriteValue(string section, string key, bool value) => WriteValue(section, key, value.ToString());

        public void WriteValue(string section, string key, string value)
        {
            var lines = ReadLines();
            int index = FindKey(lines, section, key, out int sectionEnd);
            var line = key + "=" + value;
            if (index >= 0)
                lines[index] = line;
            else if (sectionEnd >= 0)
                lines.Insert(sectionEnd, line);
            else
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            File.WriteAllLines(Path, lines, Encoding.UTF8);
        }

        List<string> ReadLines()
        {
            return File.Exists(Path) ? new List<string>(File.ReadAllLines(Path, Encoding.UTF8)) : new List<string>();
        }

        /// <summary>
        /// The line index of the key in the section, else -1; sectionEnd is where a new key of the
        /// section goes (after its last non-empty line), or -1 when the section is missing.
        /// </summary>
        static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection)
                        sectionEnd = i + 1;
                    continue;
                }
                if (!inSection || line.Length == 0 || line.StartsWith(";"))
                    continue;
                sectionEnd = i + 1;
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
