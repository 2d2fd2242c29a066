/*
 * Runs one background worker per printer that turns queued raw label jobs into ripe print data and
 * forwards them to the printer monitor. AddPrintTask enqueues under a lock on the queue. MainLoop,
 * started on its own thread by the constructor, polls every 20 ms and hands each job to
 * ProcessPrintTask. ProcessPrintTask is async void, so MainLoop regains control at its first
 * await; the FLAG_ASYNC_WORKING flag is what keeps jobs one at a time. A job is computed either in
 * a pooled V8 engine loaded with script files, or by a script call in the printer's WebView2, and
 * is then passed to PrinterMonitorFactory. Failures are logged, recorded on the job status and
 * reported to the server.
 */
using Bradenex.VLabel;
using PrintWorker.Job;
using PrintWorker.Templet;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.ClearScript.V8;
using PrintWorker.ClearScript;
using PrintWorker.Config;
using System.Text.Json;
using Microsoft.Web.WebView2.WinForms;

namespace PrintWorker
{
    public class RawMonitor
    {
        /// <summary>
        /// Static, so one lock guards the label caches of all monitors, even though each monitor
        /// has its own DicLabel.
        /// </summary>
        private static readonly object lockDicLabel = new object();

        // fields
        private const Int32 LOOP_INTERVAL = 20;
        private readonly Thread thread;
        private readonly String PrinterName;

        /// <summary>
        /// Label instances cached by template key, created on demand by GetLabel and removed by
        /// RemoveLabel.
        /// </summary>
        private Dictionary<String, BradenexLabel> DicLabel;

        /// <summary>
        /// 打印任务列表-待解析RAW数据
        /// </summary>
        private Queue<global::PrintWorker.Job.JobBase> Jobs;
        /// <summary>
        /// 监控线程运行标志
        /// </summary>
        private Boolean FLAG_MONITOR_RUNNING = false;
        /// <summary>
        /// 监控线程停止标志
        /// </summary>
        private Boolean FLAG_STOP_MONITOR = false;
        /// <summary>
        /// 是否有异步线程在执行 - 打印任务加工
        /// </summary>
        private Boolean FLAG_ASYNC_WORKING = false;

        /// <summary>
        /// The thread starts inside the constructor, so the queue and cache are created first;
        /// MainLoop may already run before the constructor returns.
        /// </summary>
        public RawMonitor(string printerName)
        {
            this.PrinterName = printerName;
            this.Jobs = new Queue<global::PrintWorker.Job.JobBase>();
            this.DicLabel = new Dictionary<String, BradenexLabel>();
            this.thread = new Thread(MainLoop);
            thread.Start();
        }

        /// <summary>
        /// monitor print tasks loops.
        /// </summary>
        public void MainLoop()
        {
            // Set on loop entry; until this runs, Stop reports the monitor as already stopped.
            this.FLAG_MONITOR_RUNNING = true;

            while (true)
            {
                if (this.FLAG_STOP_MONITOR)
                {
                    this.FLAG_MONITOR_RUNNING = false;
                    return;
                }

                // While an earlier job's ProcessPrintTask is still awaiting, no new job is
                // dequeued, which keeps one printer's jobs in order and one at a time.
                if (this.FLAG_ASYNC_WORKING)
                {
                    Thread.Sleep(LOOP_INTERVAL);
                    continue;
                }

                global::PrintWorker.Job.JobBase job = null;
                // Dequeue runs under the same lock that AddPrintTask takes on this.Jobs.
                lock (this.Jobs)
                {
                    if (this.Jobs.Count > 0)
                    {
                        job = this.Jobs.Dequeue();
                    }
                }
                if (job != null)
                {
                    try
                    {
                        ProcessPrintTask(job);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }
                else
                {
                    // The loop sleeps only when the queue was empty, so waiting jobs are taken
                    // back to back.
                    Thread.Sleep(LOOP_INTERVAL);
                }
            }
        }

        public void Stop()
        {
            // Stop works once. A second call throws, as does a call made before MainLoop has set
            // its running flag.
            if (this.FLAG_STOP_MONITOR)
            {
                throw new Exception("The print task is stopping.");
            }
            if (!this.FLAG_MONITOR_RUNNING)
            {
                throw new Exception("The print task has stopped.");
            }

            this.FLAG_STOP_MONITOR = true;
            // Waits in 100 ms steps for MainLoop to see the stop flag. The loop checks the flag at
            // the top of every pass, even while a job is still awaiting, so Stop does not wait for
            // that job to finish.
            while (this.FLAG_MONITOR_RUNNING)
            {
                Thread.Sleep(100);
            }

            // From here on the queue and cache are null, so AddPrintTask, GetLabel and RemoveLabel
            // must not be called on this monitor again.
            this.DicLabel.Clear();
            this.DicLabel = null;

            this.Jobs.Clear();
            this.Jobs = null;
        }

        public void AddPrintTask(global::PrintWorker.Job.JobBase job)
        {
            lock (this.Jobs)
            {
                this.Jobs.Enqueue(job);
            }
            // The status is registered after the enqueue, so MainLoop may already be working on
            // the job when this runs.
            JobStatus.AddJobStatus(job);
        }

        #region ProcessJob

        /// <summary>
        /// Process the target job.<br/>
        /// Support Labels
        /// </summary>
        /// <param name="Job"></param>
        private async void ProcessPrintTask(JobBase Job)
        {
            try
            {
                // Set before the first await, so MainLoop pauses as soon as this call yields. The
                // finally below resets it whatever the outcome, after any await has completed.
                FLAG_ASYNC_WORKING = true;
                Log.Info("打印任务（job_id = " + Job.Id + "）数据加工 ...");
                if (BradeNex.Framework.Util.UtilString.Equals(Job.TempletType, "VLabel"))
                {
                    // Any job whose TempletType is "VLabel" is expected to be a JobVLabel; the
                    // cast throws otherwise and the catch below reports it.
                    JobVLabel job = (JobVLabel)Job;

                    if (job.FLAG_COMPUTE_BY_ClearScript)
                    {
                        // The job flag only ever switches the global ProjectConfig.ClearScript on.
                        // Nothing here resets it, so later jobs in any monitor take the
                        // ClearScript path too.
                        ProjectConfig.ClearScript = true;
                    }

                    TempletVLabel templet = job.Templet;

                    // Arguments for the WebView2 script, serialized to JSON and spliced into the
                    // call text by InvokeWebView2Script.
                    HashMap dicPara = new HashMap()
                    {
                        { "imageBaseUrl", templet.ImageBaseUrl },
                        { "content" , templet.Content},
                        { "data" ,job.RawData}
                    };
             
                    string para = JsonSerializer.Serialize(dicPara);

                    //用Clearscript解析RIP数据
                    if (ProjectConfig.ClearScript)
                    {
                        Console.WriteLine("calc RipeString start:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
                        // The engine is borrowed from a shared pool and returned in finally, even
                        // when reading or running the scripts fails.
                        V8ScriptEngine engine = JsEnginePool.GetEngine();
                        try
                        {

                        // Scripts are read from data\Res under the startup folder on every job.
                        // dayjs.min.js is optional and becomes an empty string when absent. A
                        // missing prototype.js, jst.js or compute.js throws and fails the job.
                        var path = UtilFile.Combine(System.Windows.Forms.Application.StartupPath, "data\\Res");
                        var fileName = path + "\\prototype.js";
                        string prototypeJs = System.IO.File.ReadAllText(fileName);
                        fileName = path + "\\jst.js";
                        string jstJs = System.IO.File.ReadAllText(fileName);
                        fileName = path + "\\compute.js";
                        string computeJs = System.IO.File.ReadAllText(fileName);
                        fileName = path + "\\dayjs.min.js";
                        string dayJs = "";
                        if(System.IO.File.Exists(fileName)){
                            dayJs = System.IO.File.ReadAllText(fileName);
                        } 

                        // Joined and run as one script, which leaves computeData defined in the
                        // engine's global scope for the call below.
                        string mergedJs = prototypeJs + "\r\n" + jstJs + "\r\n" + computeJs + "\r\n" + dayJs;
                        V8Script mergedJsScript = engine.Compile(mergedJs);
                        engine.Execute(mergedJsScript);

                        // Called through the engine's dynamic Script object with the template
                        // content and the raw string; the result becomes the job's ripe string.
                        var result = engine.Script.computeData(templet.Content, job.RawString, false);
                        job.RipeString = result;
                        }
                        finally
                        {
                            JsEnginePool.ReturnEngine(engine);
                        }
                        Console.WriteLine("calc RipeString final:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
                    }
                    else
                    {
                        DlGetWebView2<String> dlGetWebView2 = new DlGetWebView2<String>(GetWebView2);
                        // WebView2 controls belong to the form's UI thread, so both the lookup and
                        // the script call are marshalled through FormPW.Invoke.
                        WebView2 BradenexWebView2 = (WebView2)ProjectConfig.FormPW.Invoke(dlGetWebView2, job.PrinterName);
                        DlInvokeWebView<String> dlInvokeWebView2 = new DlInvokeWebView<String>(InvokeWebView2Script);
                        // Invoke returns the Task from ExecuteScriptAsync, which is awaited here.
                        // The string it yields is the script's result encoded as JSON.
                        job.RipeString = await (Task<String>)ProjectConfig.FormPW.Invoke(dlInvokeWebView2, BradenexWebView2, "getElementPropByRaw", para);
                        // A job still marked raw after the script call is logged as failed and is
                        // not forwarded; the finally below still runs.
                        if (job.IsRaw)
                        {
                            Log.Info("打印任务（job_id = " + Job.Id + "）数据加工失败，任务终止。");
                            return;
                        }
                    }
                    // Hands the processed job to PrinterMonitorFactory under the job's printer
                    // name.
                    PrinterMonitorFactory.AddPrintTask(job.PrinterName, job, false);
                }
                else //Unsupported job to print
                {
                    Log.Error("unsupported job type: " + Job.TempletType);
                }
            }
            catch (Exception e)
            {
                // The error is logged, recorded against the job's status and stored on the job, so
                // uploadPrintResult can report it.
                Log.Error(e);
                JobStatus.JobError(Job.Id, e.Message);
                Job.ErrorMessage = e.Message;
                uploadPrintResult(Job);
                Log.Error("打印任务（job_id = " + Job.Id + "）数据加工失败：" + e.Message);
            }
            finally
            {
                FLAG_ASYNC_WORKING = false;
                Log.Info("打印任务（job_id = " + Job.Id + "）数据加工完成");
            }
        }

        private void uploadPrintResult(JobBase job)
        {
            // Java 端需要知道当前打印成功还是失败，uploadPrintResult 步骤中需要失败信息
            // 失败信息在当前情况下包含在job中，JobBase.ErrorMesssage
            // 因为历次开发函数返回类型为String，还要依赖上下文判断，放弃以字符串形式返回
            // 故在job对象中增加ErrorMessage成员变量，标记失败与否，失败原因
            if (job.TaskID > 0)
            {
                // Only jobs with a positive TaskID are reported. The body identifies tenant,
                // worker, task, user, print, printer and device.
                HashMap dicAddParas = new HashMap{
                                        { "action", "uploadPrintResult" },
                                        { "tenantId", ProjectConfig.TENANT_ID },
                                        { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                                        { "taskId", job.TaskID },
                                        { "userPk", job.UserPK },
                                        { "printId", job.PrintID },
                                        { "printerName", job.PrinterName },
                                        { "deviceDigest", Dalreza.Config.License.DEVICE_DIGEST }
                                    };
                // A non-empty ErrorMessage gives result code -1 with that message; an empty one
                // gives code 1 and an empty message.
                if (job.ErrorMessage.Length > 0)
                {
                    dicAddParas.Add("printResultCode", -1);
                    dicAddParas.Add("printResultMessage", job.ErrorMessage);
                }
                else
                {
                    dicAddParas.Add("printResultCode", 1);
                    dicAddParas.Add("printResultMessage", "");
                }

                string jstType = "cloud";

                // IndexOf must be greater than 0, so "/aups/" counts only after the first
                // character, as in any URL with a scheme in front.
                if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                {
                    jstType = "aups";
                }

                // The upload address is BradeNexSV followed by "aups" or "cloud" and the fixed
                // upload path.
                string api_uploadPrintResult = ProjectConfig.BradeNexSV + "/" + jstType + "/api/print/pdf/uploadPrintResult";
                HashMap dicRet = UtilAjax.Post(api_uploadPrintResult, dicAddParas);
            }
        }

        #endregion ProcessJob
        /// <summary>
        /// Removing a key that is not cached does nothing.
        /// </summary>
        public void RemoveLabel(String templetKey)
        {
            lock (lockDicLabel)
            {
                if (this.DicLabel.ContainsKey(templetKey))
                {
                    this.DicLabel.Remove(templetKey);
                }
            }
        }

        private BradenexLabel GetLabel(TempletVLabel templet)
        {
            lock (lockDicLabel)
            {
                // The first request for a key creates the label with templet.GetInstance(). Every
                // later job with that key gets the same instance until RemoveLabel drops it.
                if (!this.DicLabel.ContainsKey(templet.Key))
                {
                    DicLabel.Add(templet.Key, templet.GetInstance());
                }
            }
            return this.DicLabel[templet.Key];
        }


        /// <summary>
        /// Delegate types matching GetWebView2 and InvokeWebView2Script, so they can be passed to
        /// FormPW.Invoke.
        /// </summary>
        private delegate WebView2 DlGetWebView2<in T>(String printerName);
        private static WebView2 GetWebView2(String printerName)
        {
            return ProjectConfig.FormPW.GetWebView2(printerName);
        }
        private delegate Task DlInvokeWebView<in T>(WebView2 webView, String method, String para);
        private Task<string> InvokeWebView2Script(WebView2 webView, String method, String para)
        {
            // The call text is method(para), and para is already JSON, so it forms a JavaScript
            // argument, e.g. getElementPropByRaw({"imageBaseUrl":…}).
            return webView.CoreWebView2.ExecuteScriptAsync(method + "(" + para + ")");
        }

        /// <summary>
        /// Computes ripe data row by row with a pooled V8 engine and the cached label for the job's
        /// template, then marks the job as no longer raw.
        /// </summary>
        private void ProcessRawToRipe(JobVLabel job)
        {
            var vlabelData = new List<HashMap>();
            BradenexLabel dl = this.GetLabel(job.Templet);
            V8ScriptEngine engine = null;
            try
            {
                engine = JsEnginePool.GetEngine();
                dl.InjectHost(engine);
                // One BradenexLabel is reused for every row. Fields are overwritten row by row, so
                // keys missing from a later row keep the earlier row's values.
                for (int i = 0; i < job.RawData.Count; i++)
                {
                    OrderedDictionary origin = job.RawData[i];
                    foreach (String key in origin.Keys)
                    {
                        dl.SetFieldValue(key, (string)origin[key]);
                    }
                    dl.ComputeVariables(engine);
                    dl.ExecuteScript(engine);
                    // One entry is appended per row, so RipeData has as many entries as RawData,
                    // in the same order.
                    vlabelData.Add(dl.GetElementsPrintData());
                }
                job.RipeData = vlabelData;
                job.IsRaw = false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The engine goes back to the pool even when a row fails.
                JsEnginePool.ReturnEngine(engine);
            }
        }
    }
}
