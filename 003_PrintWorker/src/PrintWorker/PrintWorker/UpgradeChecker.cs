/*
 * Decides whether a newer build of the running executable exists. NeedUpgrade reads the base URL
 * from upgrade/local.ini, downloads server.ini from that URL into upgrade/server.ini, and compares
 * the version stored for the PrintWorker.exe entry with the SHA hash of the running executable. A
 * missing file or setting, a failed download or any exception is logged and gives false.
 * DownloadFile makes sure the target folder exists, sets the allowed TLS versions for the whole
 * process, then streams the response to disk in 1 KB chunks.
 */
using System;
using System.Net.Http;
using System.IO;
using BradeNex.Framework.Util;
using System.Windows.Forms;

namespace PrintWorker.PrintWorker
{
    class UpgradeChecker
    {
        // 升级配置文件
        private static String iniLocal = "";
        private static String iniServer = "";
        // 远程服务器的路径
        private static String urlServerPath = "";
        private static String urlServerIni = "";

        private static UpgradeIniFile iniFileClient = null;
        private static UpgradeIniFile iniFileServer = null;

        /// <summary>
        /// 检查是否有新的升级
        /// </summary>        
        /// <returns></returns>
        public static bool NeedUpgrade()
        {
            try
            {
                // 配置文件
                iniLocal = "upgrade/local.ini";
                if (!File.Exists(iniLocal))
                {
                    Log.Error("配置文件 " + iniLocal + " 不存在，请检查。");
                    return false;
                }
                iniFileClient = new UpgradeIniFile(iniLocal, 1);
                urlServerPath = iniFileClient.getValue("url_upgrade_path", "http://updates.example/PrintWorkerUpgrade");
                // An empty base URL stops the check; otherwise a trailing slash is added so that
                // ".../PrintWorkerUpgrade" plus "server.ini" becomes
                // ".../PrintWorkerUpgrade/server.ini".
                if (urlServerPath.Equals(""))
                {
                    Log.Error("参数 url_upgrade_path 不存在，请检查。");
                    return false;
                }
                if (!urlServerPath.EndsWith("/"))
                {
                    urlServerPath += "/";
                }

                // 下载服务端版本列表
                urlServerIni = urlServerPath + "server.ini";
                iniServer = "upgrade/server.ini";
                // The download replaces any earlier upgrade/server.ini, because the file is opened
                // with FileMode.Create.
                if (!DownloadFile(urlServerIni, iniServer))
                {
                    Log.Error("下载服务端版本文件\n" + urlServerIni + "\n失败。");
                    return false;
                }
                iniFileServer = new UpgradeIniFile(iniServer, 1);            


                // 检查配置文件中是否有PrintWorker.exe项
                // 检查自己是否需要升级
                UpgradeIniFile.UpgradeIniResItem resItemLocal = iniFileServer.getIniResItem("PrintWorker.exe");
                // With no PrintWorker.exe entry on the server, no upgrade is reported; with one,
                // any difference between its version and the local hash returns true, whichever
                // side is newer.
                if (resItemLocal != null)
                {
                    var msExe = UtilFile.GetShaHash(Application.ExecutablePath);
                    if (!UtilString.Equals(resItemLocal.version, msExe))
                    {
                        Log.Info("发现PrintWorker新版本");
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return false;
            }
            finally
            {
            }
        }

        // 启用TLS协议（在发送请求前调用）
        public static void DisableSslVerification()
        {
            // Changes ServicePointManager for the whole process, so every later HttpWebRequest may
            // use TLS 1.0, 1.1 or 1.2; it does not change certificate validation.
            System.Net.ServicePointManager.SecurityProtocol =
                System.Net.SecurityProtocolType.Tls |
                System.Net.SecurityProtocolType.Tls11 |
                System.Net.SecurityProtocolType.Tls12;
        }
                

        static bool DownloadFile(string urlFile, String saveFile)
        {
            try
            {
                // CheckFilePath reports problems by throwing, and the catch below turns that into
                // a false result.
                if (false == CheckFilePath(saveFile, true))
                {
                    return false;
                }
               DisableSslVerification();
                // 创建web访问对象
                System.Net.HttpWebRequest requestFile = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(urlFile);
                // A non-success HTTP status makes GetResponse throw WebException, which also ends
                // in the catch and returns false.
                System.Net.HttpWebResponse responseFile = (System.Net.HttpWebResponse)requestFile.GetResponse();
                long totalBytesFile = responseFile.ContentLength;//总大小
                System.IO.Stream stFile = responseFile.GetResponseStream(); //请求响应的流
                System.IO.Stream soFile = new System.IO.FileStream(saveFile, System.IO.FileMode.Create);
                long totalDownloadedByte = 0;
                byte[] by = new byte[1024];
                // Read returns 0 only at the end of the stream, and each pass writes exactly the
                // number of bytes just read.
                int osFileSize = stFile.Read(by, 0, (int)by.Length);
                while (osFileSize > 0)
                {
                    totalDownloadedByte = osFileSize + totalDownloadedByte;
                    // Pumps the Windows message queue between chunks so a window on this thread
                    // keeps responding during the download.
                    System.Windows.Forms.Application.DoEvents();
                    soFile.Write(by, 0, osFileSize);
                    osFileSize = stFile.Read(by, 0, (int)by.Length);
                }
                // Closing flushes the file before NeedUpgrade parses it.
                soFile.Close();
                stFile.Close();

            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return false;
            }
            // An empty response body still counts as success and leaves a zero-length file.
            return true; 
        }        

        /// <summary>
        /// 检查文件路径是否合法。是否可以存取。
        /// </summary>
        /// <param name="fileName">完整文件名，包含路径和文件名</param>
        /// <param name="autoCreate">是否开动自动创建路径</param>
        /// <returns></returns>
        public static bool CheckFilePath(string fileName, bool autoCreate)
        {
            try
            {
                FileInfo fInfo = new FileInfo(fileName);
                // fInfo.Directory is the parent folder of the target file, e.g. "upgrade" under
                // the working directory for "upgrade/server.ini".
                DirectoryInfo dInfo = new DirectoryInfo(fInfo.Directory.FullName);
                if (dInfo.Exists)
                {
                    return true;
                }
                else
                {
                    if (autoCreate)
                    {
                        // Create also makes any missing parent folders; when autoCreate is false,
                        // a missing directory still falls through to return true.
                        dInfo.Create();
                    }

                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller, which for DownloadFile means its own catch logs the
                // message and returns false.
                throw ex;
            }
            finally
            {

            }
            return true;
        }       

    }
}
