/*
 * Exposes HTTP endpoints under /LabelPrint that turn label requests into queued print jobs, PDF
 * files, base64 images or combined variable values. Each endpoint builds an EntityRequest from the
 * request dictionary, looks up a template through TempletPool and hands the work to
 * PrintApiService, WebSocketService or the printer and raw monitor factories. Special printer
 * names from ProjectConfig pick the output mode: PDF, base64 images, desktop, Bluetooth or a real
 * printer. Several paths post their results back to a server URL, choosing its system segment from
 * URL_WS_SERVER. PrintVLabelPrintMode is the shared job builder behind PrintVLabel, and
 * ConvertVLabelToDLabel lets VLabel templates pass through DLabel-based service calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Drawing;
using System.Management;
using System.Printing;
using System.Windows.Forms;
using System.Linq;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Job;
using PrintWorker.Templet;
using ZXing;
using ZXing.QrCode;
using ZXing.Common;
using PrintWorker.Config;
using PrintWorker.ClearScript;
using PrintWorker.VLabel;
using Svg;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using PrintWorker.Service;
using Dalreza.Config;
using Bradenex.VLabel;


namespace PrintWorker.Controller
{
    /// <summary>
    /// A controller mapped to the /LabelPrint route. Each public void method marked with
    /// RequestMapping answers one sub-path and writes its reply through Ok and Err rather than
    /// returning a value.
    /// </summary>
    [RestController("/LabelPrint")]
    public class LabelPrint : HttpServletBase
    {
        /// <summary>
        /// Shared by all requests. It is held while a JobVLabel is built, named and added to its
        /// monitor queue, so jobs from concurrent requests enter the queues one at a time.
        /// </summary>
        private static object mLock = new object();

        /// <summary>
        /// Computes combined variable values for a VLabel template and its data, then posts them to
        /// the server's uploadCVData endpoint. With ClearScript enabled the work runs synchronously
        /// and cvData is replied before the upload. Otherwise the work is chained as a
        /// continuation, the method returns before the task finishes, and only the upload carries
        /// the result.
        /// </summary>
        [RequestMapping("/GetCombineVariantData")]
        public void GetCombineVariantData()
        {
            Log.Info("收到获取组合变量值请求");
            Dictionary<string, Object> dicRequestData = GetRequest();
            EntityRequest entityReq = new EntityRequest(dicRequestData);
            License.dtLastValid = DateTime.Now;  //更新时间
            string printerName = entityReq.GetString("printerName", "");

            // The cast expects the pool to return a TempletVLabel for this request; any other
            // template type throws InvalidCastException.
            TempletVLabel vTemplet = (TempletVLabel)TempletPool.GetTemplet(entityReq);
            // The VLabel fields are copied into a TempletDLabel typed ALabel, because the
            // PrintApiService calls below take the DLabel form.
            TempletDLabel dTemplet = LabelPrint.ConvertVLabelToDLabel(vTemplet);
            dTemplet.Type = "ALabel";
            var jsonData = entityReq.GetJsonElement("data");
            // taskId defaults to 100 and tenantId to 0 when absent. Both are used only in log
            // lines here; the upload payload reads taskId again and takes tenantId from
            // ProjectConfig.
            var taskId = entityReq.GetInt("taskId", 100);
            var tenantId = entityReq.GetInt("tenantId", 0);
            Log.Info(string.Format("开始获取组合变量的值：GetCombineVariantData,tenantId:{0},taskId:{1}", tenantId, taskId));

            // The synchronous path: the values are computed in this request thread, replied to the
            // caller, then uploaded.
            if(ProjectConfig.ClearScript)
            {
                //同步执行
                string sData = PrintApiService.GetCombineVariantDataSync(printerName, dTemplet, jsonData, 1, entityReq);
                Log.Info(string.Format("收到GetCombineVariantData的返回结果,tenantId:{0},taskId:{1}", tenantId, taskId));

                HashMap hmData = new HashMap
                {
                    { "action", "returnCombineVariantData" },
                    { "tenantId", ProjectConfig.TENANT_ID },
                    { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                    { "cvData", sData },
                    { "taskId", entityReq.GetInt("taskId", 100) },
                };
                // The caller gets the values before the upload runs, so a failed upload is only
                // logged and never reaches the HTTP reply.
                this.Ok("cvData", sData);
                //变量值回传到租户校核
                string sSys = "cloud";
                // IndexOf > 0 needs the segment to appear after the first character. A server URL
                // containing /aups/ selects the aups path; anything else falls back to cloud.
                if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                    sSys = "aups";
                string uriCV = $"{ProjectConfig.BradeNexSV}/{sSys}/api/print/pdf/uploadCVData";
                var hmUploadCVResult = UtilAjax.Post(uriCV, hmData);
                Log.Info(string.Format("上传组合变量值,tenantId:{0},taskId:{1}", tenantId, taskId));
                // GetBool defaults to false here, so a reply without an ok field is logged as a
                // failed upload.
                if (hmUploadCVResult.GetBool("ok", false) == false)
                {
                    Log.Info(string.Format("上传组合变量值失败,tenantId:{0},taskId:{1}", tenantId, taskId));
                }

            }
            else
            {
                // The continuation runs once the task completes. If the task faulted, res.Result
                // rethrows inside the continuation, not in this request.
                PrintApiService.GetCombineVariantData(printerName, dTemplet, jsonData, 1, entityReq)
                .ContinueWith(res =>
                {
                    Log.Info("收到GetCombineVariantData的返回结果");
                    string sData = res.Result;
                    HashMap hmData = new HashMap
                    {
                        { "action", "returnCombineVariantData" },
                        { "tenantId", ProjectConfig.TENANT_ID },
                        { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                        { "cvData", sData },
                        { "taskId", entityReq.GetInt("taskId", 100) },
                    };
                    //变量值回传到租户校核
                    string sSys = "cloud";
                    // This is the same system selection as the synchronous branch, and here the
                    // upload result is not checked.
                    if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                        sSys = "aups";
                    string uriCV = $"{ProjectConfig.BradeNexSV}/{sSys}/api/print/pdf/uploadCVData";
                    var hmUploadCVResult = UtilAjax.Post(uriCV, hmData);
                    Log.Info("上传组合变量值");
                });
            }
            
        }

        /// <summary>
        /// Runs the same computation as GetCombineVariantData but only replies cvData to the
        /// caller, with no upload. A fixed operation name is passed where the other endpoint passes
        /// the printer name.
        /// </summary>
        [RequestMapping("/LocalGetCombineVariantData")]
        public void LocalGetCombineVariantData()
        {
            Log.Info("收到获取组合变量值请求");
            Dictionary<string, Object> dicRequestData = GetRequest();
            EntityRequest entityReq = new EntityRequest(dicRequestData);
            License.dtLastValid = DateTime.Now;  //更新时间

            string operationName = "GetPNGImage";

            TempletVLabel vTemplet = (TempletVLabel)TempletPool.GetTemplet(entityReq);
            TempletDLabel dTemplet = LabelPrint.ConvertVLabelToDLabel(vTemplet);
            dTemplet.Type = "ALabel";
            var jsonData = entityReq.GetJsonElement("data");

            if (ProjectConfig.ClearScript)
            {
                //同步执行
                string sData = PrintApiService.GetCombineVariantDataSync(operationName, dTemplet, jsonData, 1, entityReq);
                this.Ok("cvData", sData);
                Log.Info("返回组合变量值");
            }
            else
            {
                // The continuation fills this from another thread, and the polling loop below
                // reads it to detect completion.
                string cvData = null;
                PrintApiService.GetCombineVariantData(operationName, dTemplet, jsonData, 1, entityReq)
                    .ContinueWith(res =>
                    {
                        cvData = res.Result;
                    });

                // The loop polls up to 100 times at 200 ms, so the caller waits at most about 20
                // seconds before getting a timeout error.
                int max = 100;
                int span = 200;
                for (int i = 0; i < max; i++)
                {
                    if (cvData == null)
                        Thread.Sleep(span);
                    else
                        break;
                }

                // null is the not-ready marker. A task that itself returns null also waits the
                // full 20 seconds and ends as a timeout error.
                if (cvData != null)
                {
                    this.Ok("cvData", cvData);
                    Log.Info("返回组合变量值");
                }
                else
                {
                    this.Err("计算组合变量的值超时");
                    Log.Info("计算组合变量的值超时");
                }    
            }
            
        }


        /// <summary>
        /// Entry point for printing a VLabel template. It checks the pause flag, creates the job
        /// through PrintVLabelPrintMode, then shapes the reply by printer name: base64 images with
        /// ripe data and an optional desktop PDF, a completion flag, or just the job id and
        /// message.
        /// </summary>
        [RequestMapping("/PrintVLabel")]
        public void PrintVLabel()
        {
            // dt is the request start time used by the timing line in the Bluetooth branch. A
            // missing printerName falls back to the system default printer.
            DateTime dt = DateTime.Now;
            Console.WriteLine("start PrintVLabel:" + dt.ToString("yyyy-MM-dd HH:mm:ss"));

            //默认打印机
            string printerName = this.Para("printerName", UtilPrinter.DefaultPrinterName);

            // When the license is invalid or expired, the last-valid time is refreshed here, and
            // again below when the md5Origin check passes. The check's outcome is only logged, and
            // the request continues either way.
            if (!License.IS_VALID || !(License.EXP_DAYS > 0))
            {
                License.dtLastValid = DateTime.Now;    //更新时间
            }

            if (!License.IS_VALID || !(License.EXP_DAYS > 0))
            {
                var origin = this.Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                if (!origin.Equals(""))
                {

                    if (UtilBradenexLabel.CheckOrigin(origin))
                    {
                        License.dtLastValid = DateTime.Now;  //更新时间
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }

                }
                else
                {
                    Log.Error("未收到接口授权码");
                }

            }

            try
            {
                Log.Info("收到打印请求");

                // PrintStopped rejects new work with an error reply before anything is created or
                // queued.
                if (ProjectConfig.PrintStopped)
                {
                    Log.Error("打印机忙，暂不能接受新的打印任务");
                    this.Err("打印机忙，暂不能接受新的打印任务");
                    return;
                }

                // For the PDF printer name the returned value is not used; the reply reports
                // success as soon as PrintVLabelPrintMode returns.
                if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF))
                {
                    Dictionary<string, Object> dicRequestData = GetRequest();
                    LabelPrint.PrintVLabelPrintMode(dicRequestData);
                    this.Ok("message", "PDF文件打印成功");
                }
                else
                {
                    Dictionary<string, Object> dicRequestData = GetRequest();
                    // In every other mode the result is cast to JobVLabel. A null result, such as
                    // from empty data, skips every reply below.
                    JobVLabel job = (JobVLabel)LabelPrint.PrintVLabelPrintMode(dicRequestData);
                    if (job != null)
                    {
                        if (UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64) || UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64_1) || UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToPDF_1))
                        {
                            // Both base64 names and the alternate PDF name reply with the job's
                            // page images and its ripe data string, both looked up by job id.
                            List<string> dataBase64 = JobStatus.GetJobImage(job.Id);
                            string ripDataString = JobBase.getRipeDataString(job.Id);
                            this.Ok("base64", dataBase64);
                            this.Ok("ripDataString", ripDataString);

                            if (UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64_1))
                            {
                                bool flagGenPDF = this.ParaBool("imageOnly", false); //为假时需要生成PDF
                                // The PDF is written to the desktop with VALDALIO_ plus a
                                // timestamp down to ten-thousandths of a second, and its path is
                                // returned as fileName.
                                if (flagGenPDF == false)
                                {
                                    //生成PDF
                                    string fileName = UtilFile.Combine(UtilFile.DesktopPath(), "VALDALIO_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_ffff") + ".pdf");
                                    // Each base64 image becomes one PDF page, sized to the
                                    // template's paper width and height in millimetres.
                                    PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
                                    for (int i = 0; i < dataBase64.Count; i++)
                                    {
                                        Byte[] bytes = Convert.FromBase64String(dataBase64[i]);
                                        MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length, true, true);
                                        XImage image = XImage.FromStream(stream);
                                        PdfPage page = document.AddPage();
                                        XUnit xUniteWidth = new XUnit(job.Templet.PaperWidth, XGraphicsUnit.Millimeter);
                                        XUnit xUniteHeight = new XUnit(job.Templet.PaperHeight, XGraphicsUnit.Millimeter);
                                        page.Width = xUniteWidth;
                                        page.Height = xUniteHeight;
                                        XGraphics gfx = XGraphics.FromPdfPage(page);
                                        // XRect works in points, so millimetres are scaled by
                                        // 72/25.4. For example, a 100 mm paper width gives about
                                        // 283.46 points, so the image fills the page exactly.
                                        gfx.DrawImage(image, new XRect(0, 0, job.Templet.PaperWidth * 72 / 25.4, job.Templet.PaperHeight * 72 / 25.4));
                                    }
                                    document.Save(fileName);
                                    this.Ok("fileName", fileName);
                                }

                                
                            }
                        }
                        else if (UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToDesktop))
                        {
                            List<string> dataBase64 = JobStatus.GetJobImage(job.Id);
                            this.Ok("completed", true);
                        }
                        else if (UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBlueTooth_TSPL) || UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBlueTooth_ZPL))
                        {
                            //蓝牙打印还是要传输图像
                            List<string> dataBase64 = JobStatus.GetJobImage(job.Id);
                            // Prints the elapsed milliseconds since dt, measured after the image
                            // fetch.
                            Console.WriteLine("GetJobImage:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                            string ripDataString = JobBase.getRipeDataString(job.Id);
                            this.Ok("base64", dataBase64);
                            this.Ok("ripDataString", ripDataString);
                        }

                        // Every mode with a non-null job ends by replying a creation message and
                        // the job id, after any mode-specific fields.
                        string hint = "标签打印任务（job_id = " + job.Id.ToString() + "）创建成功";
                        this.Ok("message", hint);
                        this.Ok("jobId", job.Id);
                        Log.Info(hint);
                    }
                }

                
            }
            catch (Exception ex)
            {
                // Any exception from job creation or PDF building is logged and sent back as the
                // error reply.
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// Prints a group of labels. A V8 script expands group, allLabels and data into per-label
        /// content and data arrays, and each pair is printed as its own task. In the PDF modes the
        /// per-label PDFs are merged, replied as base64 and uploaded. In the Base64_1 mode the
        /// label images are stacked into one 1-bit PNG instead.
        /// </summary>
        [RequestMapping("/PrintGroupLabel")]
        public void PrintGroudLabel()
        {
            Log.Info("收到动态标签打印任务");
            // This is the same license refresh and md5Origin check as PrintVLabel; the result is
            // only logged.
            if (!License.IS_VALID || !(License.EXP_DAYS > 0))
            {
                License.dtLastValid = DateTime.Now;    //更新时间
            }

            if (!License.IS_VALID || !(License.EXP_DAYS > 0))
            {
                var origin = this.Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                if (!origin.Equals(""))
                {

                    if (UtilBradenexLabel.CheckOrigin(origin))
                    {
                        License.dtLastValid = DateTime.Now;    //更新时间
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }

                }
                else
                {
                    Log.Error("未收到接口授权码");
                }

            }

            Dictionary<string, Object> dicRequestData = GetRequest();

            string printerName = "";
            // printerName stays empty when the key is absent. An empty name matches none of the
            // special names, so each label takes the normal print path below.
            if (dicRequestData.ContainsKey("printerName"))
            {
                printerName = dicRequestData["printerName"].ToString();
                if (printerName == null) printerName = "";
                //处理输出PDF默认地址
                if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF) || printerName.Equals(ProjectConfig.ValdalioPrintToPDF_1) || printerName.Equals(ProjectConfig.ALWAYS_PRINT_TO_PDF))
                {
                    // In a PDF mode, an empty fullname is replaced with a new GUID file under the
                    // application's pdf folder, and docName is set to that GUID. A fullname that
                    // is absent or non-empty is left as it is.
                    if (dicRequestData.ContainsKey("fullname") && dicRequestData["fullname"].ToString().Length == 0)
                    {
                        dicRequestData.Remove("fullname");
                        string docName = Guid.NewGuid().ToString();

                        // The pdf folder is checked before the new path under it is stored in the
                        // request.
                        UtilFile.CheckDirectory(Path.Combine(Application.StartupPath, "pdf"), true);
                        string newFileName = Path.Combine(Application.StartupPath, "pdf", docName + ".pdf");
                        dicRequestData.Add("fullname", newFileName);
                        if (dicRequestData.ContainsKey("docName"))
                        {
                            dicRequestData.Remove("docName");
                        }
                        dicRequestData.Add("docName", docName);
                    }
                }
            }










            #region 流程21：图像制作，环境变量值替换
            // This request still holds the fullname chosen above, which is read later as the name
            // for the merged PDF.
            EntityRequest entityReq = new EntityRequest(dicRequestData);
            #endregion

            #region 流程23：设置参数，加载模板，创建打印机，预处理模板与环境变量，调用碾图程序
            // A pooled engine gets file loading and full host access, then compiles and runs
            // calcReportLabel.js from data\Res. This defines calcReportLabelByPW before it is
            // called below, and it happens on every request.
            V8ScriptEngine _jsenginePool = JsEnginePool.GetEngine();

            _jsenginePool.DocumentSettings.AccessFlags = DocumentAccessFlags.EnableFileLoading;
            _jsenginePool.DefaultAccess = ScriptAccess.Full;
            string fwRoot = UtilFile.Combine(System.Windows.Forms.Application.StartupPath, "data\\Res");
            string jsPath = fwRoot + "\\calcReportLabel.js";
            string js = File.ReadAllText(jsPath);
            V8Script _engineScript = _jsenginePool.Compile(js);
            _jsenginePool.Execute(_engineScript);

            // group, allLabels and data are required keys; a missing one throws
            // KeyNotFoundException from the dictionary indexer.
            string group = dicRequestData["group"].ToString();
            string allLabels = dicRequestData["allLabels"].ToString();
            string data = dicRequestData["data"].ToString();
            ForClearScript fcs = new ForClearScript();

            // newLabel and newData are read in parallel by index, so newData needs at least as
            // many entries as newLabel.
            var result = _jsenginePool.Script.calcReportLabelByPW(group, allLabels, data, fcs);

            dynamic newLabel = result["newLabel"];
            dynamic newData = result["newData"];

            List<string> filenames = new List<string>(); //要合并的PDF路径及文件名
            string pdfPath = Path.Combine(System.Windows.Forms.Application.StartupPath, "pdf");

            // The requested name is captured now, because the loop replaces fullname in the
            // request dictionary for every label.
            string paramFullname = entityReq.GetString("fullname", "");

            List<string> listImageBase64Strings = new List<string>();

            for (int i = 0; i < newLabel.length; i++)
            {
                // The same dictionary is reused for each label, with content and data overwritten
                // by that label's pair.
                dicRequestData["content"] = newLabel[i];
                dicRequestData["data"] = newData[i];
                // In the PDF modes each label gets a fresh GUID docName and fullname, so every
                // label prints to its own file in the pdf folder.
                if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF) || printerName.Equals(ProjectConfig.ValdalioPrintToPDF_1) || printerName.Equals(ProjectConfig.ALWAYS_PRINT_TO_PDF))
                {
                    if (dicRequestData.ContainsKey("docName"))
                    {
                        dicRequestData.Remove("docName");
                    }
                    string docName = Guid.NewGuid().ToString();
                    dicRequestData.Add("docName", docName);

                    if (dicRequestData.ContainsKey("fullname"))
                    {
                        dicRequestData.Remove("fullname");
                    }
                    string newFileName = Path.Combine(pdfPath, docName + ".pdf");
                    dicRequestData.Add("fullname", newFileName);

                    

                    // The request is rebuilt so the job sees the new names. The other two branches
                    // pass the earlier entityReq while the dictionary carries the new content and
                    // data.
                    entityReq = new EntityRequest(dicRequestData);

                    var job = WebSocketService.PrintOneTask(entityReq, dicRequestData, false);

                    // Waits up to 20 × 500 ms, about 10 seconds, for the PDF file to appear. A
                    // file that never appears is left out of the merge.
                    for (int i1 = 0; i1 < 20; i1++)
                    {
                        if (!File.Exists(newFileName))
                            Thread.Sleep(500);
                        else
                            break;
                    }

                    if (job != null)
                    {
                        // The job is marked finished by id once its file is found or the wait has
                        // run out.
                        JobStatus.JobFinished(job.Id);
                    }

                    if (File.Exists(newFileName))
                    {
                        filenames.Add(newFileName);
                    }
                }
                else if (printerName.Equals(ProjectConfig.ValdalioPrintToBase64_1))
                {
                    // Only the first image of each label's job is kept, and these are stacked
                    // after the loop.
                    var job = WebSocketService.PrintOneTask(entityReq, dicRequestData, false);
                    List<string> dataBase64 = JobStatus.GetJobImage(job.Id);

                    listImageBase64Strings.Add(dataBase64[0]);
                } 
                else
                {
                    // For ordinary printers each label is sent as its own task, and nothing is
                    // collected for a reply.
                    WebSocketService.PrintOneTask(entityReq, dicRequestData, true);
                }
            }
            #endregion

            #region 流程25：处理打印任务记录，获取最新的任务记录，拼接PDF的图像，加入任务队列
            // This runs after every label has been sent: PDF modes merge and upload, and Base64_1
            // stacks images.
            if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF) || printerName.Equals(ProjectConfig.ValdalioPrintToPDF_1) || printerName.Equals(ProjectConfig.ALWAYS_PRINT_TO_PDF))
            {
                // Every PDF mode except ValdalioPrintToPDF_1 pauses one more second before
                // merging.
                if (!printerName.Equals(ProjectConfig.ValdalioPrintToPDF_1))
                {
                    Thread.Sleep(1000 * 1);
                }



                // With no collected files, nothing is merged, replied or uploaded.
                if (filenames.Count > 0)
                {
                    string fullname;
                    PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
                    for (int i = 0; i < filenames.Count; i++)
                    {
                        fullname = filenames[i];
                        // Import mode allows pages to be copied into the combined document. Pages
                        // are appended file by file, so the merged PDF follows the newLabel order.
                        PdfDocument inputDocument = PdfReader.Open(fullname, PdfDocumentOpenMode.Import);
                        for (int idx = 0; idx < inputDocument.PageCount; idx++)
                        {
                            document.AddPage(inputDocument.Pages[idx]);
                        }

                        inputDocument.Dispose();

                        // Per-label files are deleted after import unless the machine is flagged
                        // as a developer PC.
                        if (!ProjectConfig.IS_DEVELOPER_PC)
                        {
                            File.Delete(fullname);
                        }

                    }

                    // Only the file-name part of the requested fullname is kept and placed under
                    // the pdf folder; a requested path ending in a.pdf is saved as a.pdf there.
                    // With no requested name, a GUID name is used.
                    fullname = paramFullname;
                    if (!UtilString.IsEmpty(fullname))
                    {
                        fullname = Path.GetFileName(fullname);
                    }
                    if (UtilString.IsEmpty(fullname))
                    {
                        fullname = Path.Combine(System.Windows.Forms.Application.StartupPath, "pdf", Guid.NewGuid().ToString() + ".pdf");
                    }
                    else
                    {
                        fullname = Path.Combine(pdfPath, fullname);
                    }
                    UtilFile.CheckDirectory(pdfPath, true);
                    document.Save(fullname);
                    // The saved file is read back, so the reply and the upload both carry the
                    // whole merged PDF as one base64 string.
                    Byte[] bytes = File.ReadAllBytes(fullname);
                    String pdfBase64 = Convert.ToBase64String(bytes);

                    List<string> newImageBase64Strings = new List<string>();
                    newImageBase64Strings.Add(pdfBase64);
                    this.Ok("base64", newImageBase64Strings);


                    //变量值回传到租户校核

                    var hmData = new HashMap
                    {
                        { "action", "returnPDF" },
                        { "tenantId", ProjectConfig.TENANT_ID },
                        { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                        { "pdfBase64", pdfBase64 },
                        { "taskId", entityReq.GetInt("taskId", 100) },
                    };

                    // This branch also recognises aprint. /aups/ is tested first, so a URL
                    // containing both segments uses aups.
                    string sSys = "cloud";
                    if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                        sSys = "aups";
                    else if (ProjectConfig.URL_WS_SERVER.IndexOf("/aprint/") > 0)
                        sSys = "aprint";
                    string uriCV = $"{ProjectConfig.BradeNexSV}/{sSys}/api/print/pdf/upload";
                    var hmUploadCVResult = UtilAjax.Post(uriCV, hmData);

                    // The merged file is removed after the upload, except on a developer PC.
                    if (!ProjectConfig.IS_DEVELOPER_PC)
                    {
                        File.Delete(fullname);
                    }
                }

            }
            else if (printerName.Equals(ProjectConfig.ValdalioPrintToBase64_1))
            {
                // First pass over the images. The total height is the sum of all image heights,
                // while the width and horizontal resolution come from the last image.
                int width = 0;
                int height = 0;
                float resolutionX = 0;
                for (int i = 0; i < listImageBase64Strings.Count; i++)
                {
                    Byte[] bytes = Convert.FromBase64String(listImageBase64Strings[i]);
                    MemoryStream stream = new MemoryStream(bytes);
                    Bitmap destImage = new Bitmap(stream);
                    height = height + destImage.Height;
                    width = destImage.Width;
                    resolutionX = destImage.HorizontalResolution;
                }

                // The canvas adds IMAGE_MARGIN between consecutive images: three images 300 px
                // high with a margin of 10 give 3 × 300 + 2 × 10 = 920 px. An empty list gives
                // width 0, and the Bitmap constructor throws ArgumentException.
                Bitmap image = new Bitmap(width, height + (listImageBase64Strings.Count - 1) * ProjectConfig.IMAGE_MARGIN);
                // The vertical resolution is set equal to the horizontal one taken from the last
                // image.
                image.SetResolution(resolutionX, resolutionX);
                Graphics gImage = Graphics.FromImage(image);
                // The canvas is cleared to black first, so the margins between images stay black.
                gImage.Clear(System.Drawing.Color.Black);
                int pos = 0;
                for (int i = 0; i < listImageBase64Strings.Count; i++)
                {
                    Byte[] bytes = Convert.FromBase64String(listImageBase64Strings[i]);
                    MemoryStream stream = new MemoryStream(bytes);
                    Bitmap destImage = new Bitmap(stream);
                    // Each image is drawn unscaled at x 0. pos advances by that image's height
                    // plus the margin, which matches the height summed above.
                    gImage.DrawImageUnscaled(destImage, 0, pos);
                    pos = pos + destImage.Height + ProjectConfig.IMAGE_MARGIN;
                }
                

                // The stacked image is reduced to 1 bit per pixel, given the source resolution
                // again and encoded as PNG for the reply and the upload.
                Bitmap newImage = BradenexLabel.ConvertTo24bppTo1bpp(image);

                newImage.SetResolution(resolutionX, resolutionX);

                MemoryStream newstream = new MemoryStream();
                newImage.Save(newstream, System.Drawing.Imaging.ImageFormat.Png);

                string pngBase64 = Convert.ToBase64String(newstream.ToArray());

                List<string> newImageBase64Strings = new List<string>();
                newImageBase64Strings.Add(pngBase64);
                this.Ok("base64", newImageBase64Strings);

                var hmData = new HashMap
                    {
                        { "action", "returnPDF" },
                        { "tenantId", ProjectConfig.TENANT_ID },
                        { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                        { "pngBase64", pngBase64 },
                        { "taskId", entityReq.GetInt("taskId", 100) },
                    };

                // This mode always posts to the aups path, whatever URL_WS_SERVER holds.
                string sSys = "aups";
                string uriCV = $"{ProjectConfig.BradeNexSV}/{sSys}/api/print/pdf/upload";
                var hmUploadCVResult = UtilAjax.Post(uriCV, hmData);

            }

            #endregion


        }


        /// <summary>
        /// Builds a new TempletDLabel under the same key and copies the content, code, size and
        /// metadata fields one by one. Type is not copied, and every caller here sets it to ALabel
        /// afterwards.
        /// </summary>
        public static TempletDLabel ConvertVLabelToDLabel(TempletVLabel tal)
        {
            TempletDLabel dLabel = new TempletDLabel(tal.Key);
            dLabel.DetectTemplet = tal.DetectTemplet;
            dLabel.OutputTemplet = tal.OutputTemplet;
            dLabel.Content = tal.Content;
            dLabel.Code = tal.Code;
            dLabel.FLAG_TEMP = tal.FLAG_TEMP;
            dLabel.LabelHeight = tal.LabelHeight;
            dLabel.LabelWidth = tal.LabelWidth;
            dLabel.Summary = tal.Summary;
            dLabel.remark = tal.remark;
            dLabel.MDate = tal.MDate;
            dLabel.PaperHeight = tal.PaperHeight;
            dLabel.PaperWidth = tal.PaperWidth;
            return dLabel;
        }


        /// <summary>
        /// The shared job builder. It reads print flags and metadata from the request, then takes
        /// one of two branches. For the PDF printer name it splits the data into DLabel jobs
        /// ripened through PrintApiService. Otherwise it builds one JobVLabel and queues it with
        /// the raw or printer monitor. It returns the job or null. In the PDF branch the job is
        /// assigned inside a continuation, so the returned value depends on whether that
        /// continuation has already run.
        /// </summary>
        public static object PrintVLabelPrintMode(Dictionary<string, Object> dicRequestData)
        {
            object ret = null;

            EntityRequest entityReq = new EntityRequest(dicRequestData);
            // Defaults: printing on, reverse off, raw data on, watermark off with the default
            // style, and silence off.
            bool flagPrint = entityReq.GetBool("print", true);
            bool flagReverse = entityReq.GetBool("reverse", false);
            bool flagDataIsRaw = entityReq.GetBool("dataIsRaw", true);
            bool flagWatermark = entityReq.GetBool("addWatermark", false);
            string watermarkStyle = entityReq.GetString("watermarkStyle", "default");
            bool flagSilence = entityReq.GetBool("silence", false);

            // copies defaults to 1 here, whereas the /Print endpoint defaults it to 0.
            int copies = entityReq.GetInt("copies", 1);
            //默认打印机
            string printerName = entityReq.GetString("printerName", UtilPrinter.DefaultPrinterName);

            string data = entityReq.GetString("data", "");
            string layer = entityReq.GetString("layer", "");

            string fullname = entityReq.GetString("fullname", "");

            System.Drawing.Color color = entityReq.GetColor("color");

            string inspectorData = entityReq.GetString("inspectorData", "");
            string inspectorPosition = entityReq.GetString("inspectorPosition", "");

            int taskId = entityReq.GetInt("taskId", 0);
            string userPk = entityReq.GetString("userPk", "");
            string refOfficeId = entityReq.GetString("refOfficeId", "");
            //处理文件名
            string docName = entityReq.GetString("docName", "");

            //处理任务ID
            var printId = entityReq.GetInt("printId", 0);

            //Maso打印到PDF
            if (printerName.Equals(ProjectConfig.ALWAYS_PRINT_TO_PDF))
            {
                // For the always-PDF name, the installed printers must include Microsoft Print to
                // PDF or, failing that, the second named PDF printer. With neither installed, an
                // error naming the second one is logged and null is returned.
                string printerName2 = "Microsoft Print to PDF";
                var printers = UtilPrinter.GetPrinters();
                bool flag3 = false;
                for (int i = 0; i < printers.Count; i++)
                {
                    if (printers[i] == printerName2)
                    {
                        flag3 = true;
                        break;
                    }
                }
                if (!flag3)
                {
                    printerName2 = "PDF24";
                    for (int i = 0; i < printers.Count; i++)
                    {
                        if (printers[i] == printerName2)
                        {
                            flag3 = true;
                            break;
                        }
                    }
                    if (!flag3)
                    {
                        Log.Error("请先安装" + printerName2 + "打印机。");
                        return ret;
                    }
                }
            }

            // flagServerSupportPDF stays true only when no installed printer carries the PDF
            // printer name itself. If such a printer exists, even the PDF name goes to the VLabel
            // queue branch below.
            bool flagServerSupportPDF = true;
            var printers1 = UtilPrinter.GetPrinters();
            foreach (string p in printers1)
            {
                if (p.Equals(ProjectConfig.ValdalioPrintToPDF))
                {
                    flagServerSupportPDF = false;
                    break;
                }
            }

            if (flagServerSupportPDF && printerName.Equals(ProjectConfig.ValdalioPrintToPDF))
            {

                #region 流程21：图像制作，环境变量值替换
                // Type is forced to ALabel in the shared dictionary before the template lookup.
                // The pool may return a DLabel or a VLabel, and a VLabel is converted.
                dicRequestData["type"] = "ALabel";
                EntityRequest entityReq1 = new EntityRequest(dicRequestData);
                var temp1 = TempletPool.GetTemplet(entityReq1);
                TempletDLabel temp;

                if (temp1.GetType() == typeof(TempletDLabel))
                {
                    temp = (TempletDLabel)temp1;
                }
                else
                {
                    var tempv = (TempletVLabel)temp1;
                    temp = LabelPrint.ConvertVLabelToDLabel(tempv);
                }

                temp.Type = "ALabel";
                var jsonData = entityReq1.GetJsonElement("data");
                // GetArrayLength needs data to be a JSON array; any other kind throws
                // InvalidOperationException.
                int dataCount = jsonData.GetArrayLength();

                // The batch size per PDF starts at 1000. The template content length lowers it to
                // 500 above 200 × 1024 characters, 200 above 500 × 1024 and 100 above 1024 × 1024.
                // When hasBarcode2D is present, the length rule is skipped, and only a true value
                // sets the size to 100.
                int eachPdfCount = 1000;
                int len = temp.Content.Length;
                bool flagBarcode2D = false;
                if (dicRequestData.ContainsKey("hasBarcode2D"))
                {
                    // bool.Parse accepts only true or false text, ignoring case; anything else
                    // throws FormatException.
                    flagBarcode2D = bool.Parse(dicRequestData["hasBarcode2D"].ToString());
                } 
                else
                {
                    if (len > 1024 * 1024)
                    {
                        eachPdfCount = 100;
                    }
                    else if (len > 1024 * 500)
                    {
                        eachPdfCount = 200;
                    }
                    else if (len > 1024 * 200)
                    {
                        eachPdfCount = 500;
                    }
                }

                if (flagBarcode2D)
                {
                    eachPdfCount = 100;
                }

                // Before the new work starts, .pdf and .html files in the application folder last
                // written more than a minute ago are deleted. A file that cannot be deleted is
                // logged and skipped.
                DirectoryInfo disk_directory = new DirectoryInfo(Application.StartupPath);
                FileInfo[] pfs = disk_directory.GetFiles();

                DateTime dtNow = DateTime.Now;
                for (int i = 0; i < pfs.Length; i++)
                {
                    try
                    {
                        FileInfo f = pfs[i];
                        if (UtilString.Equals(f.Extension, ".pdf") || UtilString.Equals(f.Extension, ".html"))
                        {
                            double d = (dtNow - f.LastWriteTime).TotalMinutes;
                            if (d > 1)
                            {
                                f.Delete();
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                    }

                }

                //防止一张单几百张标签，一次打印，内存不足
                if (dataCount > eachPdfCount + 1)
                {
                    // The first array element heads every batch, followed by up to eachPdfCount
                    // further elements. For example, 2501 elements with a batch size of 1000 give
                    // ceil(2500/1000) = 3 batches of 1001, 1001 and 2501 − 2 × 1000 = 501 entries.
                    int pdfCount = (int)Math.Ceiling((dataCount - 1) / (float)eachPdfCount);
                    var jsonData2 = jsonData.EnumerateArray().ToArray();
                    for (int j = 0; j < pdfCount; j++)
                    {
                        int arrayCount;
                        if (j == pdfCount - 1)
                        {
                            arrayCount = dataCount - j * eachPdfCount;
                        }
                        else
                        {
                            arrayCount = eachPdfCount + 1;
                        }
                        StringBuilder sbs = new StringBuilder();
                        sbs.Append("[");
                        sbs.Append(jsonData2[0].ToString());
                        for (int i = 1; i < arrayCount; i++)
                        {
                            sbs.Append("," + jsonData2[j * eachPdfCount + i].ToString());
                        }

                        sbs.Append("]");
                        // The batch is built as JSON text and parsed back into a JsonElement for
                        // the service call.
                        var js = (JsonElement)System.Text.Json.JsonSerializer.Deserialize(sbs.ToString(), typeof(JsonElement));
                        // Each batch job's file name is this desktop folder path plus valdalio_,
                        // followed by its job id and .pdf, so batches write separate files.
                        fullname = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "valdalio_");

                        // Each batch is ripened asynchronously, and its job is created and queued
                        // in the continuation. An Undefined result is logged as missing or
                        // malformed data, and no job is created for it.
                        PrintApiService.GetRipeData(printerName, temp, js, copies, entityReq1)
                        .ContinueWith(res =>
                        {
                            JsonElement ripedData = res.Result;
                            if (ripedData.ValueKind == JsonValueKind.Undefined)
                            {
                                Log.Error("缺少打印数据或数据格式不正确。");
                            }
                            else
                            {
                                JobDLabel job1 = new JobDLabel(printerName, temp, ripedData)
                                {
                                    FLAG_PRINT = flagPrint,
                                    FLAG_REVERSE = flagReverse,
                                    FLAG_WATERMARK = flagWatermark,
                                    WATERMARK_STYLE = watermarkStyle,
                                    Copies = copies,
                                    PageMarginLeft = entityReq1.GetFloat("marginLeft", -1314159f),
                                    PageMarginTop = entityReq1.GetFloat("marginTop", -1314159f),
                                    Rotate = entityReq1.GetInt("rotate", -1314159),
                                    TempletType = "ALabel",
                                    TaskID = taskId,
                                    UserPK = userPk,
                                    PrintID = printId,
                                    DeviceBrand = entityReq1.GetString("deviceBrand", ""),
                                };
                                job1.Fullname = fullname + job1.Id.ToString() + ".pdf";
                                PrinterMonitorFactory.AddPrintTask(printerName, job1, false);
                                Log.Info("标签打印任务（job_id = " + job1.Id.ToString() + "）创建成功");
                                ret = job1;
                            }
                        });
                    }
                }
                else
                {
                    // Data that fits in one batch is ripened as a single job that keeps the
                    // requested fullname.
                    PrintApiService.GetRipeData(printerName, temp, jsonData, copies, entityReq1)
                    .ContinueWith(res =>
                    {
                        JsonElement ripedData = res.Result;
                        if (ripedData.ValueKind == JsonValueKind.Undefined)
                        {
                            Log.Error("缺少打印数据或数据格式不正确。");
                        }
                        else
                        {
                            JobDLabel job = new JobDLabel(printerName, temp, ripedData)
                            {
                                FLAG_PRINT = flagPrint,
                                FLAG_REVERSE = flagReverse,
                                FLAG_WATERMARK = flagWatermark,
                                WATERMARK_STYLE = watermarkStyle,
                                Copies = copies,
                                PageMarginLeft = entityReq1.GetFloat("marginLeft", -1314159f),
                                PageMarginTop = entityReq1.GetFloat("marginTop", -1314159f),
                                Rotate = entityReq1.GetInt("rotate", -1314159),
                                TempletType = "ALabel",
                                Fullname = fullname,
                                TaskID = taskId,
                                UserPK = userPk,
                                PrintID = printId
                            };
                            PrinterMonitorFactory.AddPrintTask(printerName, job, false);
                            Log.Info("标签打印任务（job_id = " + job.Id.ToString() + "）创建成功");
                            ret = job;
                        }
                    });
                }
                #endregion
            }
            else
            {
                #region 流程23：设置参数，加载模板，预处理数据，创建打印任务工作

                // ALabel requests are re-typed to VLabel in the shared dictionary so the pool
                // returns a VLabel template. A missing type key throws KeyNotFoundException.
                if (dicRequestData["type"].ToString().Equals("ALabel"))
                {
                    dicRequestData["type"] = "VLabel";
                }

                EntityRequest entityReq1 = new EntityRequest(dicRequestData);

                TempletVLabel temp = (TempletVLabel)TempletPool.GetTemplet(entityReq1);

                // data is checked after the template lookup, so an empty data string still loads
                // the template but returns null and creates no job.
                if (UtilString.IsEmpty(data))
                {
                    Log.Error("缺少打印数据或数据格式不正确。");
                    return ret;
                }

                if (inspectorData == null) inspectorData = "";

                JobVLabel job = null;



                // Construction, naming and queueing all happen under the static lock, so
                // concurrent requests add their jobs in the order they take the lock.
                lock (mLock)
                {
                    job = new JobVLabel(printerName, temp, data, flagDataIsRaw)
                    {
                        FLAG_PRINT = flagPrint,
                        FLAG_REVERSE = flagReverse,
                        FLAG_WATERMARK = flagWatermark,
                        WATERMARK_STYLE = watermarkStyle,
                        FLAG_SILENCE = flagSilence,
                        Copies = copies,
                        Layer = layer,
                        SPECIFIED_COLOR = color,
                        PageMarginLeft = entityReq1.GetFloat("marginLeft", -1314159f),
                        PageMarginTop = entityReq1.GetFloat("marginTop", -1314159f),
                        Rotate = entityReq1.GetInt("rotate", -1314159),
                        EntityReq = entityReq1,
                        Fullname = fullname,
                        TaskID = taskId,
                        UserPK = userPk,
                        RefOfficeId = refOfficeId,
                        PrintID = printId,
                        DeviceBrand = entityReq1.GetString("deviceBrand", ""),
                    };
                    if (inspectorData.Length > 0)
                    {
                        job.InspectorDataString = inspectorData;
                    }

                    if (inspectorPosition.Length > 0)
                    {
                        job.InspectorPositionString = inspectorPosition;
                    }

                    // DocName falls back from the request's docName to the template code, then to
                    // a fixed in-progress text.
                    if (UtilString.IsEmpty(docName))
                    {
                        docName = job.Templet.Code;
                    }

                    if (UtilString.IsEmpty(docName))
                    {
                        docName = "标签打印任务进行中";
                    }

                    job.DocName = docName;

                    // Jobs whose data is raw go to RawMonitorFactory, and all others go to
                    // PrinterMonitorFactory.
                    if (flagDataIsRaw)
                    {
                        RawMonitorFactory.AddPrintTask(printerName, job);
                    }
                    else
                    {
                        PrinterMonitorFactory.AddPrintTask(printerName, job);//标签任务加入队列
                    }
                }
                ret = job;
                #endregion
            }

            return ret;
        }

        /// <summary>
        /// Looks up a TempletBT template from the request and, when data is present, adds a job to
        /// JobPoolBT. Without data it replies only a hint that the template was cached. Here copies
        /// defaults to 0.
        /// </summary>
        [RequestMapping("/Print")]
        public void PrintBarTender()
        {
            EntityRequest entityReq = this.GetEntiRequest();
            bool flagPrint = entityReq.GetBool("print", true);
            int copies = entityReq.GetInt("copies", 0);
            string printerName = entityReq.GetString("printerName", UtilPrinter.DefaultPrinterName);

            try
            {
                // The template lookup runs before the data check, which is what the
                // cached-template hint below refers to.
                TempletBT temp = (TempletBT)TempletPool.GetTemplet(entityReq);

                var js = entityReq.GetJsonElement("data");
                if (js.ValueKind == JsonValueKind.Undefined)
                {
                    this.Ok("hint", "模板缓存成功，缺少打印数据或数据格式不正确。");
                    return;
                }

                JobBase job = JobPoolBT.AddJob(printerName, temp, js, flagPrint, copies);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }
    }
}
