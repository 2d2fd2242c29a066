/*
 * Watches the configured template directory and its subdirectories for .alb files, and evicts a
 * cached template from TempletPool when its file changes or is deleted. Launch blocks its caller
 * in a loop that runs every 3 seconds. The loop starts the watcher once the directory exists, and
 * when ProjectConfig.FLAG_SYSTEM_CLOSE is set it stops the watcher and returns. The static watcher
 * field is shared by Launch, Start, Stop and Restart. Stop disposes it and sets it to null, which
 * lets the loop create a new one on a later pass.
 */
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Templet;
using System;

namespace PrintWorker.Service
{
    class TempletFileMonitor
    {
        private static System.IO.FileSystemWatcher watcher;

        public static void Launch()
        {
            // The missing-directory message is logged once, before the loop; the loop itself keeps
            // checking without logging.
            if (UtilString.NotEmpty(ProjectConfig.TEMPLET_PATH))
            {
                if (!System.IO.Directory.Exists(ProjectConfig.TEMPLET_PATH))
                {
                    Log.Info("模板目录不存在，请检查。" + ProjectConfig.TEMPLET_PATH);
                }
            }

            while (true)
            {
                if (ProjectConfig.FLAG_SYSTEM_CLOSE)
                {
                    Stop();
                    break;
                }

                // If the directory appears later, a later pass starts the watcher. If the
                // FileSystemWatcher constructor throws, watcher stays null and the next pass tries
                // again.
                if (watcher == null)
                {
                    if (UtilString.NotEmpty(ProjectConfig.TEMPLET_PATH))
                    {
                        if (System.IO.Directory.Exists(ProjectConfig.TEMPLET_PATH))
                        {
                            Start();
                        }
                    }
                }

                System.Threading.Thread.Sleep(3000);
            }
        }

        private static void Start()
        {
            try
            {
                watcher = new System.IO.FileSystemWatcher
                {
                    Path = ProjectConfig.TEMPLET_PATH,
                    Filter = "*.alb",
                    NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.LastWrite,
                    IncludeSubdirectories = true
                };

                // 注册事件处理程序  
                watcher.Created += new System.IO.FileSystemEventHandler(OnFileCreated);
                // Only Created, Changed and Deleted are subscribed. A rename raises Renamed, which
                // has no handler, so a rename evicts nothing.
                watcher.Changed += new System.IO.FileSystemEventHandler(OnFileChanged);
                watcher.Deleted += new System.IO.FileSystemEventHandler(OnFileDeleted);
                watcher.Error += new System.IO.ErrorEventHandler(OnError);

                // 开始监控  
                watcher.EnableRaisingEvents = true;

                Log.Info("Start monitoring the template folder: " + ProjectConfig.TEMPLET_PATH);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public static void Stop()
        {
            try
            {
                if (watcher != null)
                {
                    // 停止监控  
                    watcher.EnableRaisingEvents = false;
                    watcher.Dispose();
                    watcher = null;
                    Log.Info("Stop monitoring template folder");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

        }

        /// <summary>
        /// Start does not check that the directory exists; a failure there is only logged.
        /// </summary>
        public static void Restart()
        {
            Stop();
            Start();
        }





        // 处理文件创建事件  
        private static void OnFileCreated(object sender, System.IO.FileSystemEventArgs e)
        {
        }

        // 处理文件更改事件  
        private static void OnFileChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            // The pool key is derived from the full path with an empty second argument, so an
            // evicted template is looked up again under the same key the next time it is used.
            string id = TempletBase.GetLabelKey(e.FullPath, "");
            TempletPool.RemoveTemplet(id);
        }

        // 处理文件删除事件  
        private static void OnFileDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            string id = TempletBase.GetLabelKey(e.FullPath, "");
            TempletPool.RemoveTemplet(id);
        }

        // 处理错误事件  
        private static void OnError(object sender, System.IO.ErrorEventArgs e)
        {
            // Only a fixed message is logged; the watcher object is not replaced.
            Log.Error("TempletFileMonitor.OnError");
        }


    }
}
