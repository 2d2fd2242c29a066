/*
 * Runs one background worker per printer name that drains a first-in-first-out queue of print jobs
 * and prints each one. The constructor starts the loop thread at once; AddPrintTask enqueues under
 * a lock on the queue, and MainLoop dequeues, calls ExecPrintTask, and sleeps briefly when the
 * queue is empty. ExecPrintTask routes by the job's template type: "ALabel" goes to a web print,
 * while "VLabel" and every other type go either to a cached label object or, when the config names
 * a dedicated printer for this printer name, to a brand-specific driver. Stop raises a flag and
 * waits for the loop to exit before releasing the queue and the label cache.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Bradenex;
using Bradenex.DLabel;
using Bradenex.VLabel;
using PrintWorker.Config;
using PrintWorker.H5Print;
using PrintWorker.Job;
using PrintWorker.Printer;
using PrintWorker.Templet;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Text.Json;

namespace PrintWorker
{
    public class PrinterMonitor
    {
        /// <summary>
        /// Milliseconds the loop sleeps when the queue is empty, so an idle monitor checks the
        /// queue about 50 times a second.
        /// </summary>
        private const int LOOP_INTERVAL = 20;

        private readonly Thread thread;
        /// <summary>
        /// Handshake with Stop: Stop sets FLAG_STOP_MONITOR, the loop sees it at the top of its
        /// next pass and clears FLAG_MONITOR_RUNNING, which is what Stop waits on.
        /// </summary>
        private bool FLAG_MONITOR_RUNNING = false;
        private bool FLAG_STOP_MONITOR = false;

        private readonly string PrinterName;

        /// <summary>
        /// Label objects keyed by template key, holding only templates whose FLAG_TEMP is false;
        /// set to null by Stop.
        /// </summary>
        private Dictionary<string, BaseLabel> DicLabel;
        /// <summary>
        /// Static, so one lock serialises cache access across every monitor instance even though
        /// each instance has its own dictionary.
        /// </summary>
        private static readonly object lockDicLabel = new object();
        private Queue<JobBase> Jobs = null;

        //创建一个打印器
        public PrinterMonitor(string printerName)
        {
            //摘出打印器名称，创建一个队列用于存储队列任务
            PrinterName = printerName;
            Jobs = new Queue<JobBase>();
            DicLabel = new Dictionary<string, BaseLabel>();
            //为这个打印器开启一个线程
            this.thread = new Thread(new ThreadStart(MainLoop));
            // The thread is started last, after the queue and cache exist, because MainLoop reads
            // Jobs on its first pass.
            thread.Start();
        }

        /// <summary>
        /// 主要用于等待打印任务，若收到任务，则调用打印程序
        /// </summary>
        public void MainLoop()
        {
            FLAG_MONITOR_RUNNING = true;
            //只要不停止监视，此方法一直循环工作

            while (true)
            {
                //调用 Stop 后设置停止标志，
                //当下一次循环到FLAG_STOP_MONITOR的判断时就跳出循环，结束该线程。
                if (FLAG_STOP_MONITOR)
                {
                    FLAG_MONITOR_RUNNING = false;
                    return;
                }

                //任务队列多于0，按先进先出策略处理
                if (Jobs.Count > 0)
                {
                    JobBase job;
                    // Same lock object as AddPrintTask, so a dequeue never overlaps an enqueue.
                    lock (Jobs)
                    {
                        job = Jobs.Dequeue();
                    }

                    // Anything that escapes ExecPrintTask is only logged, so one bad job cannot
                    // end the worker thread.
                    try
                    {
                        ExecPrintTask(job);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                else
                {
                    //如果队列无任务则等一会
                    Thread.Sleep(LOOP_INTERVAL);
                }
            }
        }

        public void Stop()
        {
            // A second Stop while the first is still waiting throws, as does a Stop after the loop
            // has already returned.
            if (FLAG_STOP_MONITOR)
            {
                throw new Exception("The print task is stopping.");
            }

            if (!FLAG_MONITOR_RUNNING)
            {
                throw new Exception("The print task has stopped.");
            }

            FLAG_STOP_MONITOR = true;
            // Blocks the caller, polling every 100 ms, until MainLoop returns; only then are the
            // cache and queue released.
            while (FLAG_MONITOR_RUNNING)
            {
                Thread.Sleep(100);
            }

            DicLabel = null;
            Jobs = null;
        }

        public void RemoveLabel(string templetKey)
        {
            lock (lockDicLabel)
            {
                // A key that is not cached is ignored; the next GetLabelInstance for that template
                // builds a fresh label.
                if (DicLabel.ContainsKey(templetKey))
                {
                    DicLabel.Remove(templetKey);
                }
            }
        }

        /// <summary>
        /// Returns the cached label if present; otherwise builds one, treating type "DLabel" as a
        /// DLabel template and any other type as a VLabel template, and caches it only when
        /// FLAG_TEMP is false, so temporary templates are rebuilt for every job. Lookup and add
        /// share one lock, so two callers cannot both add the same key, which Dictionary.Add would
        /// reject.
        /// </summary>
        private BaseLabel GetLabelInstance(TempletBase templet)
        {
            lock (lockDicLabel)
            {
                if (DicLabel.ContainsKey(templet.Key))
                {
                    return DicLabel[templet.Key];
                }

                if (UtilString.Equals(templet.Type, "DLabel"))
                {
                    TempletDLabel t = (TempletDLabel)templet;
                    Bradenex.DLabel.BradenexLabel bradenexLabel = t.GetInstance();
                    if (!t.FLAG_TEMP)
                    {
                        DicLabel.Add(templet.Key, bradenexLabel);
                    }
                    return bradenexLabel;
                }
                else
                {
                    TempletVLabel t = (TempletVLabel)templet;
                    Bradenex.VLabel.BradenexLabel bradenexLabel = t.GetInstance();
                    if (!t.FLAG_TEMP)
                    {
                        DicLabel.Add(templet.Key, bradenexLabel);
                    }
                    return bradenexLabel;
                }
            }
        }

        public void AddPrintTask(JobBase job)
        {
            lock (Jobs)
            {
                Jobs.Enqueue(job);
            }
        }

        /// <summary>
        /// Logs the start, dispatches by template type, then logs completion. A failure is logged
        /// and recorded with JobStatus.JobError, and the finally block marks the job finished
        /// either way, so every dequeued job reaches the finished state.
        /// </summary>
        private void ExecPrintTask(JobBase job)
        {
            try
            {
                Log.Info("标签打印任务（job_id = " + job.Id.ToString() + "）开始打印...");

                BradenexPrinter dPrinter;
                // "ALabel" jobs are cast to JobDLabel and skip both the dedicated-printer lookup
                // and the label cache; the data text and Fullname go straight to the web print.
                if (UtilString.Equals(job.TempletType, "ALabel"))
                {
                    JobDLabel jDLabel = (JobDLabel)job;
                    ALabelPrint aLabelPrint = new ALabelPrint();
                    aLabelPrint.StartWebPrint(jDLabel.Data.ToString(),jDLabel.Fullname);
                }
                else if (UtilString.Equals(job.TempletType, "VLabel"))
                {
                    JobVLabel jVLabel = (JobVLabel)job;
                    // A dedicated printer configured for this printer name takes priority over the
                    // template's label object.
                    dPrinter = ProjectConfig.GetDedicatedPrinter(PrinterName);
                    if (dPrinter == null)
                    {
                        Bradenex.VLabel.BradenexLabel label = (Bradenex.VLabel.BradenexLabel)GetLabelInstance(jVLabel.Templet);
                        label.Print(jVLabel);
                    }
                    else
                    {
                        // Argument order selects the overload: (list, template) is the VLabel path
                        // that formats rows first.
                        ExecPrintTask_DedicatedPrinter(dPrinter, jVLabel.RawData, jVLabel.Templet);
                    }
                }
                else
                {
                    JobDLabel jDLabel = (JobDLabel)job;
                    dPrinter = ProjectConfig.GetDedicatedPrinter(PrinterName);
                    if (dPrinter == null)
                    {
                        Bradenex.DLabel.BradenexLabel label = (Bradenex.DLabel.BradenexLabel)GetLabelInstance(jDLabel.Templet);
                        label.Print(jDLabel);
                    }
                    else
                    {
                        // The (template, JsonElement) overload hands the raw JSON to the brand
                        // driver unchanged.
                        ExecPrintTask_DedicatedPrinter(dPrinter, jDLabel.Templet, jDLabel.Data);
                    }
                }
                Log.Info("标签打印任务（job_id = " + job.Id.ToString() + "）打印完成。");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Log.Error("打印遇到未知错误，打印失败，任务ID = " + job?.ToString() + "。 错误信息：" + ex.Message);
                JobStatus.JobError(job.Id, ex.Message);
            }
            finally
            {
                // 无论打印成功还是失败都要加一下步骤
                JobStatus.JobFinished(job.Id);
            }
        }

        // 专用打印机驱动
        private void ExecPrintTask_DedicatedPrinter(BradenexPrinter dPrinter, List<OrderedDictionary> listData, TempletBase templet)
        {
            // Reads the template's Content JSON and, from it, the "fields" entry as a second JSON
            // object, formats date fields in the rows, then prints only for brand "File"; any
            // other brand is logged as unsupported and nothing is printed.
            TempletVLabel t = (TempletVLabel)templet;
            HashMap hmLabel = UtilJson.DeserializeToHashMap(t.Content);
            HashMap mapField = UtilJson.DeserializeToHashMap(hmLabel.GetString("fields", ""));

            FormatData(listData, mapField);

            if (UtilString.Equals(dPrinter.Brand, "File"))
            {
                BradenexFile.Print(dPrinter, listData);
            }
            else
            {
                Log.Error("打印设备（" + dPrinter.Name + "）的设备品牌（" + dPrinter.Brand + "）暂不支持，请与软件提供商联系。");
            }
        }

        /// <summary>
        /// Collects a date format for each field whose definition has type "date", a non-empty
        /// "rule_date_format", and a key present in the data, then rewrites that column in every
        /// row as the date parsed by Convert.ToDateTime and formatted with that pattern.
        /// </summary>
        private void FormatData(List<OrderedDictionary> listData, HashMap mapField)
        {
            HashMap mapSystemFormat = new HashMap();

            // Needs at least one row; whether a field exists is decided from the first row alone.
            OrderedDictionary hm = listData[0];
            foreach (string key in mapField.Keys)
            {
                HashMap value = UtilJson.DeserializeToHashMap(mapField[key].ToString());
                if (hm.Contains(key))
                {
                    if (value["type"].ToString().Equals("date"))
                    {
                        if (value.ContainsKey("rule_date_format"))
                        {
                            string df = value["rule_date_format"].ToString();
                            if (!df.Equals(""))
                            {
                                mapSystemFormat.Add(key, df);
                            }
                        }
                    }
                }
            }

            foreach (string key in mapSystemFormat.Keys)
            {
                string df = mapSystemFormat[key].ToString();
                // Rows are changed in place, so the caller's list carries the formatted strings to
                // the printer.
                for (int i = listData.Count - 1; i >= 0; i--)
                {
                    string str = listData[i][key].ToString();
                    // A value that cannot be parsed as a date throws here and fails the whole job
                    // through ExecPrintTask's catch.
                    str = Convert.ToDateTime(str).ToString(df);
                    listData[i][key] = str;
                }
            }
        }

        /// <summary>
        /// Chooses the driver by exact brand string: "File", "VideoJet", "Hans" or "GARMETEC", and
        /// only the last also gets the template. An unknown brand is only logged, so the job still
        /// ends as finished without an error status.
        /// </summary>
        private void ExecPrintTask_DedicatedPrinter(BradenexPrinter dPrinter, TempletBase templet, JsonElement data)
        {
            if (UtilString.Equals(dPrinter.Brand, "File"))
            {
                BradenexFile.Print(dPrinter, data);
            }
            else if (UtilString.Equals(dPrinter.Brand, "VideoJet"))
            {
                VideoJet.Print(dPrinter, data);
            }
            else if (UtilString.Equals(dPrinter.Brand, "Hans"))
            {
                HansLaser.Print(dPrinter, data);
            }
            else if (UtilString.Equals(dPrinter.Brand, "GARMETEC"))
            {
                Garmetec.Print(dPrinter, templet, data);
            }
            else
            {
                Log.Error("打印设备（" + dPrinter.Name + "）的设备品牌（" + dPrinter.Brand + "）暂不支持，请与软件提供商联系。");
            }
        }
    }
}
