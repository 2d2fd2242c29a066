/*
 * Downloads a draft file from a URL into the configured draft folder and opens it with the
 * operating system's default handler. The local name is the tenant id, an underscore and the URL's
 * file name. A file already present under that name is opened without downloading again. Names
 * ending in a listed executable or script extension are rejected before any download.
 */
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using System;
using BradeNex.Framework.Http;
using BradeNex.Framework.Annotation;
using System.Diagnostics;
using System.IO;
using PrintWorker.Config;

namespace PrintWorker.Controller
{
    [RestController("/WebDraft")]
    public class WebDraft : HttpServletBase
    {
        /// <summary>
        /// 打开草稿文件
        /// </summary>
        [RequestMapping("/OpenDraftFile")]
        public void OpenDraftFile()
        {
            int tenantId = this.ParaInt("tenantId", 0);// 用户编号
            string extName = this.Para("extName", "");
            string urlDraftFile = this.Para("urlDraftFile", "");
            string folderPath = ProjectConfig.DRAFT_FILE_PATH;
            string fileName = tenantId.ToString() + "_" + UtilFile.GetUrlName(urlDraftFile);
            string saveFileFullName = UtilFile.Combine(folderPath, fileName);
            try
            {
                if (IsExecutableFile(fileName))
                {
                    this.Err("不支持打开此类型的文件。");
                    return;
                }
                // 先判断文件是否存在，存在不必重复下载
                if (!File.Exists(saveFileFullName))
                {
                    bool result = UtilUrl.DownloadFile(urlDraftFile, saveFileFullName);
                    if (!result)
                    {
                        this.Err("未知原因导致文件下载失败，请检查。");
                        return;
                    }
                }
                // An extName of xxx still downloads the file but does not open it.
                if (UtilString.Equals(extName, "xxx"))
                {
                }
                else
                {
                    // 用操作系统程序打开草稿文件
                    System.Diagnostics.Process.Start(saveFileFullName);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// Each entry is compared case-insensitively against the file's last extension only.
        /// </summary>
        private static readonly string[] ExecutableExtensions = new string[]
        {
            ".exe", ".com", ".bat", ".cmd", ".scr", ".pif", ".cpl", ".msi", ".msp", ".ps1", ".psm1",
            ".vbs", ".vbe", ".js", ".jse", ".wsf", ".wsh", ".hta", ".lnk", ".reg", ".jar", ".dll", ".url", ".inf", ".application"
        };

        private static bool IsExecutableFile(string fileName)
        {
            // Trailing dots and spaces are stripped first, so "setup.exe. " becomes "setup.exe"
            // and is rejected. Null is treated as empty and yields no extension.
            string name = (fileName ?? "").TrimEnd('.', ' ');
            string ext = Path.GetExtension(name);
            return Array.Exists(ExecutableExtensions, e => string.Equals(e, ext, StringComparison.OrdinalIgnoreCase));
        }
    }
}
