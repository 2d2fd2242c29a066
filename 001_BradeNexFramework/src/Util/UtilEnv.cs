/*
 * Derives paths from the running executable's location and builds temporary folder paths under the
 * system temp directory or the desktop. It also looks up a local IPv4 address for this host.
 */
using System;
using System.IO; 
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BradeNex.Framework.Config;


namespace BradeNex.Framework.Util
{
    public static class UtilEnv
    {

        public static string ApplicationExeName
        {
            get
            {
                // This is the last segment of the executable path.
                return Path.GetFileName(Application.ExecutablePath);
            }
        }

        public static string ApplicationPath 
        {
            get 
            {
                string tPath = Application.ExecutablePath;
                // Cutting the file name off the full path keeps the trailing separator:
                // C:\App\Tool.exe gives C:\App\.
                return tPath.Substring(0, tPath.Length - ApplicationExeName.Length);
            } 
        }

        public static string AutoUpgradeExeFile 
        {
            get 
            {
                return UtilFile.Combine(ApplicationPath,"AutoUpgrade.exe");
            }
        }

        #region  temp path
        /// <summary>
        /// 获取临时文件的路径
        /// </summary>
        /// <param name="fixedPath">是否每次调用都是相同路径</param>
        /// <param name="desktopSimulation">在桌面生成主要用于验证一些结果</param>
        /// <returns></returns>
        public static string GetTempPath(bool fixedPath = true, bool desktopSimulation = false)
        {
            // The path is only built and returned; the directory is not created on disk here.
            string preTempPath;
            if (desktopSimulation)
            {
                preTempPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            else 
            {
                preTempPath = UtilFile.Combine(Path.GetTempPath(),"bradenex");
            }


            string timePath;
            if (fixedPath)
            {
                // The fixed name hashes the executable path, so repeated calls within one run
                // return the same folder; the tick-based name changes per call in 100-nanosecond
                // steps.
                timePath = "Z_" + Application.ExecutablePath.GetHashCode().ToString();
            }
            else 
            {
                timePath = "Z_" + DateTime.Now.Ticks.ToString();
            }
            //生成目录
            return UtilFile.Combine(preTempPath, timePath);
        }
        #endregion

        /// <summary>
        /// 获取本机的ip
        /// </summary>
        /// <returns></returns>
        public static string GetIP()
        {
            string AddressIP = "";
            string strIP;
            string strHostName = Dns.GetHostName();
            IPAddress[] addressIP = Dns.GetHostAddresses(strHostName);
            foreach (IPAddress _IPAddress in addressIP)
            {
                // All host addresses are scanned and the last IPv4 one wins; if none is found the
                // result is an empty string.
                if (_IPAddress.AddressFamily.ToString() == AddressFamily.InterNetwork.ToString())
                {
                    strIP = _IPAddress.ToString();
                    AddressIP = strIP;
                }
            }
            return AddressIP;
        }
    }
}
