/*
 * Static file and path helpers that accept Windows-style '\' paths and convert them to the local
 * separator before touching the file system. Combine can also join URLs, and the Desktop helpers
 * resolve names under the user's desktop. ReadFile and WriteFile log failures and return a
 * fallback, while ReadText, FileToArray and CreateFile let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BradeNex.Framework.Util
{
    public static class UtilFile
    {
        /// <summary>
        /// 把Windows风格的'\'换为本机的路径分隔符（Windows上不变）。
        /// </summary>
        internal static string NormPath(string path)
        {
            return path == null ? null : path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// 连接路径：第二部分开头的'\'或'/'按相对路径处理。第一部分含"://"时，按URL以'/'连接。
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            path1 = path1 ?? "";
            // Leading separators are removed so that Path.Combine treats path2 as relative; a
            // rooted path2 would otherwise replace path1.
            path2 = (path2 ?? "").TrimStart('\\', '/');
            if (path1.Contains("://"))
            {
                return path1.TrimEnd('/', '\\') + "/" + path2.Replace('\\', '/');
            }
            // Example on Linux: ("a", "\b\c") gives "a/b/c".
            return Path.Combine(NormPath(path1), NormPath(path2));
        }

        /// <summary>
        /// 目录存在返回true；不存在且create为true时创建。
        /// </summary>
        public static bool CheckDirectory(string path, bool create)
        {
            path = NormPath(path);
            if (Directory.Exists(path)) return true;
            if (!create) return false;
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }

        /// <summary>创建（或清空）文件</summary>
        public static void CreateFile(string file, string encoding)
        {
            // Overwrites an existing file with empty content; the encoding name goes to
            // Encoding.GetEncoding, for example "UTF-8".
            File.WriteAllText(NormPath(file), "", Encoding.GetEncoding(encoding));
        }

        /// <summary>
        /// 删除目录下匹配的文件（pattern为""或"*"时为全部文件），recursive时包括子目录。
        /// </summary>
        public static void DeleteFiles(string dir, string pattern, bool recursive)
        {
            dir = NormPath(dir);
            if (!Directory.Exists(dir)) return;
            if (UtilString.IsEmpty(pattern)) pattern = "*";
            foreach (string file in Directory.GetFiles(dir, pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                try
                {
                    // A file that cannot be deleted is logged, and the loop continues with the
                    // rest.
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
        }

        /// <summary>桌面目录（不存在时创建）</summary>
        public static string DesktopPath()
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Fallback when the system reports no desktop folder: the Desktop folder under the
            // user profile.
            if (UtilString.IsEmpty(path)) path = Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Desktop");
            CheckDirectory(path, true);
            return path;
        }

        public static string DesktopFile(string name)
        {
            // 已是完整路径时（如 C:\a.png、\tmp\a.png）不放到桌面下
            if (Path.IsPathRooted(NormPath(name))) return NormPath(name);
            // Relative names such as "a.png" land in the desktop folder, which is created if
            // missing.
            return Combine(DesktopPath(), name);
        }

        public static List<string> FileToArray(string file)
        {
            return new List<string>(File.ReadAllLines(NormPath(file), Encoding.UTF8));
        }

        /// <summary>
        /// 扩展名（含"."，如".svg"），文件名或URL均可，URL的查询串不计。
        /// </summary>
        public static string GetExtName(string fileOrUrl)
        {
            // A name with no extension gives ""; for example, "a/b.svg?v=2" gives ".svg".
            return Path.GetExtension(GetUrlName(fileOrUrl));
        }

        /// <summary>URL（或路径）的最后一段，不含查询串</summary>
        public static string GetUrlName(string url)
        {
            url = (url ?? "").Split('?', '#')[0];
            return url.Substring(url.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
        }

        /// <summary>文件不存在或读取失败时返回defaultValue</summary>
        public static string ReadFile(string file, string encoding = "UTF-8", string defaultValue = "")
        {
            try
            {
                file = NormPath(file);
                // A missing file returns defaultValue without logging; only read errors are
                // logged.
                return File.Exists(file) ? File.ReadAllText(file, Encoding.GetEncoding(encoding)) : defaultValue;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return defaultValue;
            }
        }

        public static string ReadText(string file)
        {
            return ReadText(file, Encoding.UTF8);
        }

        public static string ReadText(string file, Encoding encoding)
        {
            return File.ReadAllText(NormPath(file), encoding);
        }

        /// <summary>写入文件（目录不存在时创建），返回是否成功</summary>
        public static bool WriteFile(string file, string content, string encoding = "UTF-8")
        {
            try
            {
                file = NormPath(file);
                string dir = Path.GetDirectoryName(file);
                // Creates missing parent directories; a bare file name has an empty directory part
                // and skips this step.
                if (UtilString.NotEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(file, content, Encoding.GetEncoding(encoding));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return false;
            }
        }
    }
}
