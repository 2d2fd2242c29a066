using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using BradeNex.Framework.Entity;

namespace BradeNex.Framework.Util
{
    public static class UtilUrl
    {
        private static readonly Dictionary<string, UrlFile> CACHED = new Dictionary<string, UrlFile>();

        /// <summary>
        /// 把url缓存到localFile：距上次下载超过lifeSeconds秒时重新下载。下载失败时仍返回本地已有的文件
        /// （没有则Valid为false），下次调用再试。
        /// </summary>
        public static UrlFile CacheUrlFile(string url, string localFile, int lifeSeconds)
        {
            lock (CACHED)
            {
                if (CACHED.TryGetValue(url, out UrlFile cached) && cached.Seconds <= lifeSeconds && File.Exists(cached.LocalFile))
                {
                    return cached;
                }
                bool ok = DownloadFile(url, localFile);
                UrlFile urlFile = new UrlFile(UtilFile.NormPath(localFile));
                if (ok)
                {
                    urlFile.LastTime = DateTime.Now;
                    CACHED[url] = urlFile;
                }
                return urlFile;
            }
        }

        public static void ClearCachedUrlFile()
        {
            lock (CACHED)
            {
                CACHED.Clear();
            }
        }

        /// <summary>
        /// 下载到file（先写临时文件，完成后替换），返回是否成功。
        /// </summary>
        public static bool DownloadFile(string url, string file)
        {
            file = UtilFile.NormPath(file);
            string temp = file + ".download";
            try
            {
                string dir = Path.GetDirectoryName(file);
                if (UtilString.NotEmpty(dir)) Directory.CreateDirectory(dir);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(url, temp);
                }
                if (File.Exists(file)) File.Delete(file);
                File.Move(temp, file);
                return true;
            }
            catch (Exception e)
            {
                Log.Error("下载失败 " + url + "：" + e.Message);
                if (File.Exists(temp)) File.Delete(temp);
                return false;
            }
        }
    }
}
