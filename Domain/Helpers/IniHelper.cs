using System.Collections.Generic;
using System.IO;

namespace TELNERIO.Domain.Helpers
{
    /// <summary>
    /// INI 文件读写，[section] 下每行一个 key=value
    /// </summary>
    public class IniHelper
    {
        private readonly string m_path;

        /// <summary>
        /// Backslashes in the path stand for this system's folder separator.
        /// </summary>
        public IniHelper(string path)
        {
            m_path = path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The value, or "" when the file, section or key is missing.
        /// </summary>
        public string IniReadValue(string section, string key)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key, out _);
            return index < 0 ? string.Empty : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int index = FindKey(lines, section, key, out int sectionEnd);
            if (index >= 0)
            {
                lines[index] = $"{key}={value}";
            }
            else if (sectionEnd >= 0)
            {
                lines.Insert(sectionEnd, $"{key}={value}");
            }
            else
            {
                lines.Add($"[{section}]");
                lines.Add($"{key}={value}");
            }
            File.WriteAllLines(m_path, lines);
        }

        private List<string> ReadLines()
        {
            return File.Exists(m_path) ? new List<string>(File.ReadAllLines(m_path)) : new List<string>();
        }

        /// <summary>
        /// Index of the key's line in the section, or -1; sectionEnd is the index after the
        /// section's last line, or -1 when there is no such section.
        /// </summary>
        private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
        {
            sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = line.Substring(1, line.Length - 2).Trim() == section;
                }
                else if (inSection && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim() == key)
                {
                    return i;
                }
                if (inSection)
                {
                    sectionEnd = i + 1;
                }
            }
            return -1;
        }
    }
}
