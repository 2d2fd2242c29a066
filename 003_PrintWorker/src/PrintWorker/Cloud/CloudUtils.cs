/*
 * Detects the WebView2 runtime by asking it for its browser version string, treating any
 * exception, null or empty result as not installed. It can also run the runtime setup from the
 * application folder, wait for it to finish, and tell the user to sign in again once the runtime
 * responds.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Windows.Forms;

namespace PrintWorker.Cloud
{
    class CloudUtils
    {
        public static bool IsInstallWebview2()
        {
            var ver = "";
            try
            {
                ver = CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (Exception)
            {

            }
            if (ver == "" || ver == null)
            {
                return false;
            }
            else
                return true;
        }
        public static void InstallWebview2Async()
        {
            string filePath = Path.Combine(Application.StartupPath, "MicrosoftEdgeWebview2Setup.exe");
            System.Diagnostics.Process.Start(filePath).WaitForExit();
            if (IsInstallWebview2())
            {
                MessageBox.Show("运行环境配置完成，请退出系统后重新登录。", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
