/*
 * Keeps one PrinterMonitor per printer name in a lazily created static dictionary, creating the
 * monitor and its worker thread the first time a name is requested. AddPrintTask resolves the
 * monitor, with a blank name mapped to the default printer, queues the job and registers its
 * status once; onlyStatus skips the queueing. StopMonitor stops each monitor in turn, and
 * RemoveLabel drops a template's cached label from every monitor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BradeNex.Framework.Util;
using BradeNex.Framework.Entity;
using System.ComponentModel.Design;
using BradeNex.Framework.Misc;
using PrintWorker.Job;

namespace PrintWorker
{
    public static class PrinterMonitorFactory
    {
        /// <summary>
        /// Set on the first GetPrinterMonitor call, which is also when the dictionary is created.
        /// </summary>
        private static bool initialized = false;
        //存储打印器的字典，键是打印机名称，PrinterMonitor可以看做是打印器
        private static Dictionary<String, PrinterMonitor> monitors;
        /// <summary>
        /// 返回一个打印器
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public static PrinterMonitor GetPrinterMonitor(string printerName)
        {
            //未指定打印机时使用默认打印机
            if (UtilString.IsEmpty(printerName))
            {
                printerName = UtilPrinter.DefaultPrinterName;
            }

            if (!initialized)
            {
                monitors = new Dictionary<string, PrinterMonitor>();
                initialized = true;
            }
            //检查要打印的打印机名称，如果没有就新建
            if (!monitors.ContainsKey(printerName))
            {
                // Constructing a monitor starts its thread, so the first request for a name also
                // launches its worker; later requests return the same instance.
                monitors.Add(printerName, new PrinterMonitor(printerName));
            }

            return monitors[printerName];
        }

        /// <summary>
        /// 加入打印任务
        /// </summary>
        /// <param name="printerName">打印机名称</param>
        /// <param name="job">打印任务
        /// </param>
        /// <param name="onlyStatus">仅登记任务状态，不加入打印队列</param>
        public static void AddPrintTask(string printerName, JobBase job, bool onlyStatus = false)
        {
            try
            {
                if (!onlyStatus)
                {
                    //获得打印机监视器
                    PrinterMonitor monitor = GetPrinterMonitor(printerName);
                    //添加打印任务
                    monitor.AddPrintTask(job);
                }
                //登记任务状态
                if (!JobStatus.HasJobStatus(job.Id))
                {
                    // Checked first so that resubmitting a job Id does not register a second
                    // status entry.
                    JobStatus.AddJobStatus(job);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static void StopMonitor()
        {
            try
            {
                // Nothing to stop if no monitor has been requested yet.
                if (monitors == null) return;

                Dictionary<string, PrinterMonitor>.Enumerator enumMonitors = monitors.GetEnumerator();
                while (enumMonitors.MoveNext())
                {
                    PrinterMonitor monitor = enumMonitors.Current.Value;
                    // Stop blocks until that worker exits, so monitors shut down one after
                    // another; if one Stop throws, the exception is rethrown and the remaining
                    // monitors are left running.
                    monitor.Stop();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static void RemoveLabel(string templetKey)
        {
            if (!initialized)
            {
                // Before the first GetPrinterMonitor there is no dictionary and no cached label to
                // clear.
                return;
            }

            foreach (PrinterMonitor monitor in monitors.Values)
            {
                monitor.RemoveLabel(templetKey);
            }
        }
    }
}
