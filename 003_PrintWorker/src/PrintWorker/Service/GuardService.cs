/*
 * Runs one background guard thread that, once a minute, warns in the log when ClearScript is off
 * and the WebView2 runtime is missing, then either sends a WebSocket heartbeat or calls
 * WebSocketService.Start. Start and Stop return at once when ProjectConfig.IS_EMBEDDED is set.
 * Stop sets FLAG_EXIT, aborts the thread and stops the WebSocket service. Because FLAG_EXIT is
 * never cleared, a later Start creates no new thread.
 */
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System;
using System.Threading;

namespace PrintWorker.Service
{
    class GuardService
    {
        private static bool FLAG_EXIT = false;
        /// <summary>
        /// Set when the class loads, so the first heartbeat waits a full heart_minutes.
        /// </summary>
        private static DateTime lastSocketRestartTime = DateTime.Now;
        private const int INTERVAL = 1000 * 60;

        private static Thread tGuard;
        public static void Start()
        {
            if (ProjectConfig.IS_EMBEDDED) return;
            try
            {
                if (FLAG_EXIT) return;

                // The thread is created only once, so a repeated Start is a no-op.
                if (tGuard == null)
                {
                    tGuard = new Thread(MainGuard);
                    tGuard.Start();
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

        }
        public static void Stop()
        {
            if (ProjectConfig.IS_EMBEDDED) return;

            try
            {
                FLAG_EXIT = true;

                if (tGuard != null)
                {
                    tGuard.Abort();
                }

                WebSocketService.Stop();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

        }

        private static void MainGuard()
        {

            try
            {
                while (true)
                {
                    if (FLAG_EXIT) { return; }

                    if (!ProjectConfig.ClearScript)
                    {
                        if (!ProjectConfig.WebView2Installed())
                        {
                            Log.Info("缺少WebView2 Runtime，请安装。");
                        }
                    }

                    //定时心跳WebSocket
                    int heart_minutes = Math.Abs(int.Parse(ProjectConfig.HEART_MINUTES));
                    // Example: HEART_MINUTES "5" sends a heartbeat once more than 5 minutes have
                    // passed since the last one, and calls Start on every other pass. "-5" acts
                    // like "5". "0" never sends a heartbeat. A non-numeric value throws, and the
                    // outer catch logs it and ends the guard thread.
                    if (heart_minutes > 0 && ((DateTime.Now - lastSocketRestartTime).TotalMinutes > heart_minutes))
                    {
                        WebSocketService.Heart();
                        lastSocketRestartTime = DateTime.Now;
                    }
                    else
                    {
                        WebSocketService.Start();
                    }

                    Thread.Sleep(INTERVAL);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

    }
}
