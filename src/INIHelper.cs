/*
 * Reads and writes key=value entries grouped under [section] headers, re-reading the whole file on
 * every call, so only the path is kept. Read and Write both rely on Find, which locates a key
 * inside a section and also reports where new keys for that section belong.
 */
using System.Collections.Generic;
using System.IO;

namespace LanderApplication
{
    class INIHelper
    {
        private string m_path;

        public INIHelper(string path)
        {
            this.m_path = path;
        }

        public bool ExistINIFile()
        {
            return File.Exists(m_path);
        }

        /// <summary>
        /// Yields "" when the file, section or key is missing; the value is everything after the
        /// first '=' trimmed, so "a = b=c" reads "b=c".
        /// </summary>
        public string Read(string section, string key)
        {
            List<string> lines = ReadLines();
            int end;
            int index = Find(lines, section, key, out end);
            return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
        }

        /// <summary>
        /// Replaces the key's line, otherwise inserts after the section's last non-blank line,
        /// otherwise appends a new section at the end; the whole file is rewritten.
        /// </summary>
        public void Write(string section, string key, string value)
        {
            List<string> lines = ReadLines();
            int end;
            int index = Find(lines, section, key, out end);
            if (index >= 0)
            {
                lines[index] = key + "=" + value;
            }
            else
            {
                if (end < 0)
                {
                    lines.Add("[" + section + "]");
                    end = lines.Count;
                }
                lines.Insert(end, key + "=" + value);
            }
            File.WriteAllLines(m_path, lines);
        }

        private List<string> ReadLines()
        {
            // A missing file counts as empty, so Write creates it.
            return ExistINIFile() ? new List<string>(File.ReadAllLines(m_path)) : new List<string>();
        }

        /// <summary>
        /// Matching is case-sensitive, and lines without '=' or starting with it are skipped. For
        /// "[config]", "url=a", "", "[other]", looking up list returns -1 with end 2, where Write
        /// would insert.
        /// </summary>
        private static int Find(List<string> lines, string section, string key, out int end)
        {
            string current = null;
            end = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string text = lines[i].Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    current = text.Substring(1, text.Length - 2).Trim();
                    if (current == section)
                    {
                        end = i + 1;
                    }
                }
                else if (current == section && text.Length > 0)
                {
                    end = i + 1;
                    int equal = text.IndexOf('=');
                    if (equal > 0 && text.Substring(0, equal).Trim() == key)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
    }
}
