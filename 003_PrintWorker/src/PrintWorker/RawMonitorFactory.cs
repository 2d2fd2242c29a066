/*
 * Keeps one RawMonitor per printer name, created the first time a job arrives for it, and routes
 * each job to that monitor's queue. It can also stop every monitor, or drop a template's cached
 * label from all of them.
 */
using System;
using System.Collections.Concurrent;

namespace PrintWorker
{
    /// <summary>
    /// RAW监控工厂
    /// </summary>
    public static class RawMonitorFactory
    {
        /// <summary>
        /// Becomes true on the first AddPrintTask, when the dictionary is created; until then
        /// StopMonitor and RemoveLabel have nothing to act on.
        /// </summary>
        private static Boolean initialized = false;
        private static ConcurrentDictionary<String, RawMonitor> monitors;

        #region Add print task

        /// <summary>
        /// 处理打印任务列表
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="job"></param>
        public static void AddPrintTask(String printerName, global::PrintWorker.Job.JobBase job)
        {
            try
            {
                //监控用对象初始化（一台打印机一个monitor）
                if (!initialized)
                {
                    monitors = new ConcurrentDictionary<String, RawMonitor>();
                    initialized = true;
                }

                if (!monitors.ContainsKey(printerName))
                {
                    // A new RawMonitor starts its worker thread as soon as it is constructed.
                    monitors.TryAdd(printerName, new RawMonitor(printerName));
                }

                // Every job for the same printer name reaches the same monitor and therefore the
                // same ordered queue.
                var m = monitors[printerName];
                m.AddPrintTask(job);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion Add print task

        #region Stop print task

        /// <summary>
        /// 停止打印任务
        /// </summary>
        public static void StopMonitor()
        {
            try
            {
                if (monitors == null) return;

                // Monitors are stopped one after another. An exception from one Stop, such as for
                // a monitor already stopped, ends the loop and reaches the caller.
                foreach (RawMonitor rm in monitors.Values)
                {
                    rm.Stop();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion Stop print task

        #region Remove label

        /// <summary>
        /// 清理内存资源
        /// </summary>
        /// <param name="templetKey"></param>
        public static void RemoveLabel(String templetKey)
        {
            // Before the first job nothing is cached, so there is nothing to clear.
            if (!initialized) return;
            foreach (RawMonitor m in monitors.Values)
            {
                m.RemoveLabel(templetKey);
            }
        }

        #endregion Remove label
    }
}
