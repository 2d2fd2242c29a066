/*
 * Stores string values in one UTF-8 file per key under the temp folder, with each file named from
 * hashes of the executable path and of the key.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace BradeNex.Framework.Util
{
    public static class UtilStroage
    {
        public static void SetValue(string key, string value)
        {
            string fullname = GetFullname(key);
            UtilFile.WriteFile(fullname, value, "UTF-8");
        }

        public static string GetValue(string key)
        {
            string value = "";
            string fullname = GetFullname(key);
            if (File.Exists(fullname))
            {
                value = UtilFile.ReadText(fullname,Encoding.UTF8).Trim();
            }
            return value;
        }

        private static string GetFullname(string key) 
        {
            string path = UtilFile.Combine(Path.GetTempPath(), "bradenex\\storage");
            UtilFile.CheckDirectory(path, true);

            string fileName = "S_" + Application.ExecutablePath.GetHashCode().ToString() + "_" + key.GetHashCode().ToString();
            string fullname = UtilFile.Combine(path, fileName);
            // The file is created empty when absent, so reading a key that was never set returns
            // an empty string; values are trimmed when read.
            if (!File.Exists(fullname))
            {
                File.Create(fullname).Close();
            }
            return fullname;
        }

    }


}
