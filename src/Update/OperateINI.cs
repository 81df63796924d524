/*
 * Reads and writes single values in an ini-style text file, scanning all its lines on every call
 * with nothing cached. A [name] line starts a section, and a key matches the trimmed text before
 * the first '=' on a line. Section and key comparisons are case-sensitive.
 */
using System.Collections.Generic;
using System.IO;

namespace Torbetor.Update
{
    /// <summary>
    /// 读写 ini 配置文件: [section] 下的 key=value 行
    /// </summary>
    public class OperateINI
    {
        public string inipath;

        public OperateINI(string INIPath)
        {
            inipath = INIPath;
        }

        public bool ExistINIFile()
        {
            return File.Exists(inipath);
        }

        /// <summary>
        /// 读取值, 文件, 段或键不存在时为 ""
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            // A missing file gives "" without reading anything.
            if (!ExistINIFile()) return "";
            string curSection = null;
            foreach (string raw in File.ReadAllLines(inipath))
            {
                string line = raw.Trim();
                // The first match in file order wins. The value is the trimmed text after the
                // first '=', so "name = a=b" gives "a=b". Lines before any header match only when
                // Section is null.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    curSection = line.Substring(1, line.Length - 2).Trim();
                else if (curSection == Section && line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim() == Key)
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        /// <summary>
        /// 写入值, 需要时新建文件, 段或键, 其余内容不变
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // The whole file is rewritten on every write. Other lines keep their exact text, but a
            // replaced line is written without spaces.
            List<string> lines = ExistINIFile() ? new List<string>(File.ReadAllLines(inipath)) : new List<string>();
            string curSection = null;
            int insertAt = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    curSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                if (curSection != Section) continue;
                if (line.Contains("=") && line.Substring(0, line.IndexOf('=')).Trim() == Key)
                {
                    // The first matching key is replaced in place, for example "Port = 1" becomes
                    // "Port=2".
                    lines[i] = Key + "=" + Value;
                    File.WriteAllLines(inipath, lines);
                    return;
                }
                // Tracks the position just after the last non-blank line of the section, so a new
                // key follows that section's content and comes before any blank lines that precede
                // the next header.
                if (line.Length > 0) insertAt = i + 1;
            }
            // An empty section gets the key right after its header. When no such header exists, a
            // new header is appended at the end and the key follows it.
            if (insertAt < 0)
            {
                int header = lines.FindIndex(l => l.Trim() == "[" + Section + "]");
                if (header < 0)
                {
                    lines.Add("[" + Section + "]");
                    header = lines.Count - 1;
                }
                insertAt = header + 1;
            }
            lines.Insert(insertAt, Key + "=" + Value);
            File.WriteAllLines(inipath, lines);
        }
    }
}
