/*
 * Static settings for the local label-software mode: a shared main-form reference, the window
 * title, the version, the page URL read from config.ini with a localhost default, and the USB
 * printer model table path under the app folder.
 */
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System.Windows.Forms;

namespace PrintWorker.Land
{
    /// <summary>
    /// LAND（本地标签软件）模式的设置
    /// </summary>
    internal class LandConfig
    {
        /// <summary>
        /// Shared static reference to the main form; null until something assigns it.
        /// </summary>
        public static FormLandMain FormMain;

        /// <summary>
        /// 窗口标题，页面可通过 setShellTitle 修改
        /// </summary>
        public static string APP_TITLE { get; set; } = "码尚标签打印软件";

        /// <summary>
        /// Read from the running application's product version on each access rather than stored.
        /// </summary>
        public static string VERSION => Application.ProductVersion;

        /// <summary>
        /// 标签软件页面，由本机HTTP服务（data\WebRoot）提供；config.ini 的 url_land 可改
        /// </summary>
        public static string UrlLand => ProjectConfig.GetIniValue("url_land", "http://localhost:4195/index.html", true);

        /// <summary>
        /// USB打印机型号表（JSON数组：vid、pid、model、pdl、model_alias），没有时不识别型号
        /// </summary>
        public static string VID_PID_PATH => UtilFile.Combine(ProjectConfig.AppPath, "config\\vid_pid.json");
    }
}
