/*
 * Reads string values from one INI file whose path is given once. A [Section] line opens a section
 * and Key=Value lines inside it hold the values; section and key names match without regard to
 * case. A missing file, section or key reads as an empty string.
 */
using System;
using System.IO;

namespace CyberCafeMonitorClient.CODE_Utils
{
    public static class Utils_IniFiles
    {
        private static string _iniPath;

        public static void IniFiles(string iniPath)
        {
            // Callers build the path with backslashes; elsewhere they become the local separator.
            _iniPath = iniPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static bool ExistIniFile()
        {
            return File.Exists(_iniPath);
        }

        public static string IniReadValue(string section, string key)
        {
            if (!ExistIniFile())
            {
                return "";
            }

            string currentSection = null;
            foreach (string fileLine in File.ReadAllLines(_iniPath))
            {
                string line = fileLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    currentSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int separator = line.IndexOf('=');
                if (separator > 0
                    && string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(separator + 1).Trim();
                }
            }

            return "";
        }
    }
}
