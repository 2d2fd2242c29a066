/*
 * Picks a run mode from the first command-line argument and sets up WinForms. It then prepares the
 * local database and clears the cache, and runs the main workstation form until it closes. UI
 * exceptions are only logged, so the program keeps running.
 */
using System;
using System.Windows.Forms;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Service;

namespace PrintWorker
{
    static class Program
    {
        /// <summary>
        /// 程序入口。参数为运行模式：PW（默认）、CLOUD、LAND、EMBEDDED
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Matching ignores case; a missing or unknown argument falls back to PW, and exactly
            // one mode flag is set.
            switch (args.Length > 0 ? args[0].ToUpper() : "PW")
            {
                case "CLOUD": ProjectConfig.IS_CLOUD = true; break;
                case "LAND": ProjectConfig.IS_LAND = true; break;
                case "EMBEDDED": ProjectConfig.IS_EMBEDDED = true; break;
                default: ProjectConfig.IS_PW = true; break;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            //界面消息中未捕获的异常（如Mono下WebView2缺少运行环境）只记日志，不结束程序
            Application.ThreadException += (sender, e) => Log.Error(e.Exception);

            //初始化数据库，清除缓存
            InitService.InitOnStart();
            CacheService.ClearCacheOnStart();

            // The form is kept in ProjectConfig.FormPW, and Application.Run blocks until this form
            // is closed.
            ProjectConfig.FormPW = new FormPrintWorkstation();
            Application.Run(ProjectConfig.FormPW);
        }
    }
}
