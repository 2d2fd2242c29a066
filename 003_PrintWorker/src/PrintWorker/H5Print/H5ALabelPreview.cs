/*
 * Handles a raw label request. It reads print options, prepares the data through the template pool
 * and PrintApiService, builds a label job, and passes the job JSON to ALabelPrint as a
 * fire-and-forget print. It then polls the desktop image folder for the PDF for up to about ten
 * seconds. If the PDF appears, it returns the PDF and a PNG of its first page with transparent
 * white, both Base64 encoded, together with the ids; every other path returns null.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Service;
using PrintWorker.Templet;
using Svg;
using System;
using System.Drawing;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace PrintWorker.H5Print
{
    class H5ALabelPreview
    {
        /**
         * 处理H5ALabel打印任务
         */
        public static async Task<HashMap?> PrintH5ALabelRaw(EntityRequest entityReq)
        {
            //是否直接打印
            bool flagPrint = entityReq.GetBool("print", true);
            //单数 双数两面打印
            bool flagReverse = entityReq.GetBool("reverse", false);
            //copies 打印份数
            int copies = entityReq.GetInt("copies", 0);
            //printerName 打印机名称
            string printerName = entityReq.GetString("printerName", UtilPrinter.DefaultPrinterName);
            //获取 dataFormat 数据格式
            string dataFormat = entityReq.GetString("dataFormat", "ALabel");
            //获取分拣数据
            JsonElement dataRaw = entityReq.GetJsonElement("data");
            //获取一体机打印机对象
            BradenexPrinter dp = ProjectConfig.GetDedicatedPrinter(printerName);
            try
            {
                // The template is cast to TempletDLabel. Only requests whose type is ALabel are
                // processed, and others fall through to null. A null template or a failed cast
                // ends in the catch.
                TempletDLabel? templet = (TempletDLabel?)TempletPool.GetTemplet(entityReq);
                if (entityReq.GetString("type", "") == "ALabel")
                {
                    templet.Type = "ALabel";
                    System.Diagnostics.Debug.WriteLine("print raw");
                    //准备要打印的数据(从源数据经处理、整理获得)
                    JsonElement dataRipe = Task.Run(async () => await PrintApiService.GetRipeData(printerName, templet, dataRaw, copies, entityReq)).Result;
                    if (dataRipe.ValueKind == JsonValueKind.Undefined)
                    {
                        Log.Error("缺少打印数据或数据格式不正确。");
                        return null;
                    }
                    //制作打印作业
                    Job.JobDLabel job = new Job.JobDLabel(printerName, templet, dataRipe) { FLAG_PRINT = flagPrint, FLAG_REVERSE = flagReverse, Copies = copies, PageMarginLeft = entityReq.GetFloat("marginLeft", -1314159f), PageMarginTop = entityReq.GetFloat("marginTop", -1314159f), Rotate = entityReq.GetInt("rotate", -1314159) };
                    // Both output files are deleted first, so the poll below can only find a PDF
                    // written by this request.
                    string fileName = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "valdalio.pdf");
                    string imageFileName = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "VALDALIO.png");
                    if(File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                    if (File.Exists(imageFileName))
                    {
                        File.Delete(imageFileName);
                    }
                    ALabelPrint service = new ALabelPrint();
                    // Not awaited, because StartWebPrint is async void. The job JSON must carry
                    // action, taskId and htmlString, plus the print fields StartBrowser reads, or
                    // StartBrowser throws on its own thread.
                    service.StartWebPrint(job.Data.ToString(), "");
                    int qty = 0;
                    // Checks 50 times and sleeps 200 ms only while the file is missing, so it
                    // waits about 10 s at most. After the file appears, the loop keeps counting
                    // without sleeping.
                    while (qty < 50)
                    {
                        if (!File.Exists(fileName))
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                        else
                        {

                        }
                        qty++;
                    }
                    if (File.Exists(fileName))
                    {
                        byte[] bAll = File.ReadAllBytes(fileName);
                        string sPDF = Convert.ToBase64String(bAll);
                        var pd = PdfiumViewer.PdfDocument.Load(fileName);
                        //计算所需绘图大小
                        Size size;
                        size = new Size();
                        // Sizes the first page only, at 600 pixels per inch: a 226.8 by 113.4 pt
                        // page gives 1890 by 945 px. The page is then drawn at the main form's
                        // screen DPI, stretched into that rectangle.
                        size.Width = (int)(pd.PageSizes[0].Width / 72 * 600);
                        size.Height = (int)(pd.PageSizes[0].Height / 72 * 600);
                        Bitmap bmp = new Bitmap(size.Width, size.Height);

                        Graphics g = Graphics.FromImage(bmp);
                        var currentGraphics = Graphics.FromHwnd(ProjectConfig.FormPW.Handle);
                        //96dpi
                        float dpiX = currentGraphics.DpiX;
                        pd.Render(0, g, dpiX, dpiX, new System.Drawing.Rectangle(0, 0, size.Width, size.Height), true);
                        // White pixels become transparent, so the returned PNG carries no white
                        // background.
                        bmp.MakeTransparent(Color.White);
                        MemoryStream ms = new MemoryStream();
                        bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        bAll = ms.ToArray();
                        string sPNG = Convert.ToBase64String(bAll);
                        pd.Dispose();
                        ms.Dispose();
                        bmp.Dispose();
                        // taskId falls back to 100 when the request has none.
                        HashMap map = new HashMap() { { "action", "returnPDF" }, { "tenantId", ProjectConfig.TENANT_ID }, { "printWorkerId", ProjectConfig.PRINT_WORKER_ID }, { "pdfBase64", sPDF }, { "pngBase64", sPNG }, { "taskId", entityReq.GetInt("taskId", 100) } };
                        return map;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a bad cast, a failure while preparing data, or an
                // unreadable PDF, is logged and yields null.
                Log.Error(e);
                return null;
            }
            return null;
        }
        //END PrintH5ALabelRaw
    }
}
