using System.Runtime.InteropServices;
using System.Text;

namespace EldaToWiFiInterface
{
    /// <summary>
    /// Windows ini file through the kernel32 profile calls (the format the native driver reads).
    /// </summary>
    public class IniFile
    {
        public string Path;

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// A null value deletes the key; the file is created when missing.
        /// </summary>
        public void IniWriteValue(string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, Path);
        }

        public string IniReadValue(string section, string key, string def)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(section, key, def, temp, 255, Path);
            return temp.ToString();
        }
    }
}
