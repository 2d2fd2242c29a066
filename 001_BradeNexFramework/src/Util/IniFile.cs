/*
 * Loads a key=value text file into an ordered list of items, lets callers read and change values
 * by case-insensitive key, and writes the list back in the original order. Lines that are not
 * items are kept with a null key and written back unchanged. GetIniFile hands out one shared
 * instance per full path, and every read or write after construction locks the item list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BradeNex.Framework.Util
{
    /// <summary>
    /// 配置文件：每行"key=value"，键不区分大小写；其它行（注释、节名、空行）原样保留。
    /// </summary>
    public class IniFile
    {
        private static readonly Dictionary<string, IniFile> FILES = new Dictionary<string, IniFile>(StringComparer.OrdinalIgnoreCase);

        private readonly string path;
        /// <summary>按文件中的顺序；key为null的项是原样保留的行</summary>
        private readonly List<IniResItem> items = new List<IniResItem>();

        /// <summary>
        /// 同一文件共用一个实例，以免多处Save时互相覆盖。
        /// </summary>
        public static IniFile GetIniFile(string path)
        {
            // Both separator forms and relative paths map to the same cache key, which is compared
            // case-insensitively.
            string full = Path.GetFullPath(UtilFile.NormPath(path));
            lock (FILES)
            {
                if (!FILES.TryGetValue(full, out IniFile ini))
                {
                    ini = new IniFile(full, 1);
                    FILES[full] = ini;
                }
                return ini;
            }
        }

        /// <summary>读取文件（不存在时为空，Save时创建）。mode保留给调用方，读写方式相同。</summary>
        public IniFile(string path, int mode)
        {
            this.path = UtilFile.NormPath(path);
            if (!File.Exists(this.path)) return;
            foreach (string line in File.ReadAllLines(this.path, Encoding.UTF8))
            {
                int i = line.IndexOf('=');
                // i > 0 means a line starting with '=' stays verbatim; lines starting with ';' or
                // '#' are comments even if they contain '='.
                bool isItem = i > 0 && !line.TrimStart().StartsWith(";") && !line.TrimStart().StartsWith("#");
                // Key and value are trimmed, so "a = b" is later saved as "a=b".
                items.Add(isItem
                    ? new IniResItem() { key = line.Substring(0, i).Trim(), value = line.Substring(i + 1).Trim() }
                    : new IniResItem() { value = line });
            }
        }

        private IniResItem Find(string key)
        {
            // When a key appears more than once, the first occurrence wins for both reads and
            // writes.
            return items.Find(item => item.key != null && item.key.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        public bool ExistKey(string key)
        {
            lock (items) return Find(key) != null;
        }

        /// <summary>键不存在时返回""</summary>
        public string getValue(string key)
        {
            return getValue(key, "");
        }

        public string getValue(string key, string defaultValue)
        {
            lock (items) return Find(key)?.value ?? defaultValue;
        }

        public void setValue(string key, string value)
        {
            addInIResItem(new IniResItem() { key = key, value = value });
        }

        /// <summary>键已存在时替换其值</summary>
        public void addInIResItem(IniResItem item)
        {
            lock (items)
            {
                IniResItem old = Find(item.key);
                // New keys are appended after all existing lines; an item with a null key is never
                // matched and is appended as a verbatim line.
                if (old != null) old.value = item.value;
                else items.Add(item);
            }
        }

        public void Save()
        {
            lock (items)
            {
                string dir = Path.GetDirectoryName(path);
                if (UtilString.NotEmpty(dir)) Directory.CreateDirectory(dir);
                List<string> lines = items.ConvertAll(item => item.key == null ? item.value : item.key + "=" + item.value);
                // Written as UTF-8 without a byte-order mark; the whole file is rewritten from the
                // item list.
                File.WriteAllLines(path, lines, new UTF8Encoding(false));
            }
        }
    }

    public class IniResItem
    {
        public string key;
        public string value;
    }
}
