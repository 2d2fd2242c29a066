/*
 * Turns a JSON print message carrying an HTML label into output. The HTML is written to a file,
 * loaded into an off-screen WebView2 and rendered to PDF. Depending on the printer name, the PDF
 * is then copied, rasterised to PNG files, or printed on a Windows printer. StartWebPrint runs
 * StartBrowser on a dedicated STA thread with its own message loop, or on the calling thread under
 * Mono. StartBrowser parses the message into instance fields, which the NavigationCompleted
 * handler and PrintToPDF read later, so each StartBrowser call overwrites them. A half-second
 * timer started after navigation releases the semaphore that lets StartBrowser dispose the view
 * and return.
 */
using BradeNex.Framework.Util;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Imaging;
using PrintWorker.Config;
using System.Diagnostics;
namespace PrintWorker.H5Print
{
    class ALabelPrint
    {
        public ALabelPrint()
        {

        }
        //设置打印流程是否正在运行
        private bool mPrinting = false;
        /// <summary>
        /// Copy count from the message. It is handed to the WebView2 PDF settings and, cast to
        /// short, to the printer document.
        /// </summary>
        private int mCopies = 1;
        /// <summary>
        /// Page size in millimetres; it is divided by 25.4 wherever inches are needed. 80 by 40
        /// holds until a print message sets new values.
        /// </summary>
        private float mPageWidth = 80;
        private float mPageHeight = 40;
        /// <summary>
        /// Target printer. Besides real printer names, it may equal one of the ProjectConfig names
        /// that select PDF output or desktop image output instead of a device.
        /// </summary>
        private string mPrinterName = null;
        /// <summary>
        /// Task id as text; it becomes part of the temporary HTML and PDF file names.
        /// </summary>
        private string mTaskId = "0";
        /// <summary>
        /// Orientation code. The value 1 or 3 swaps page width and height everywhere a page size is
        /// built; any other value keeps them.
        /// </summary>
        private int mOrientation = 0;
        /// <summary>
        /// Integer multiplier applied to both page dimensions, but only in the WebView2 print
        /// settings; the printer paper size in PrintToPDF does not use it.
        /// </summary>
        private int mScale = 1;
        /// <summary>
        /// Declared async void, so callers cannot await it or see when printing finishes. Only
        /// exceptions surfacing from the awaited task list are caught, and just their message is
        /// logged.
        /// </summary>
        public async void StartWebPrint(string message,string fullname)
        {

            List<Task> tasks = new List<Task>();
                       // Created fresh on every call with two slots. The single WaitAsync below
                       // therefore completes at once, and the finally returns the slot when
                       // StartBrowser ends.
                       System.Threading.SemaphoreSlim maxThread = new SemaphoreSlim(2);

            await maxThread.WaitAsync();
            tasks.Add(TaskRunSTA((async () =>
            {
                try
                {
                    await this.StartBrowser(message, fullname);
                }
                finally
                {
                    maxThread.Release();
                }
            })));
            try
            {
                // Waits for the STA task; any exception thrown by StartBrowser surfaces here.
                await Task.WhenAll(tasks);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
        /// <summary>
        /// Returns false if the WebView2 core cannot be created. Otherwise it returns true once the
        /// semaphore is released, which happens only from the timer that NavigationCompleted
        /// starts.
        /// </summary>
        public async Task<bool> StartBrowser(string message,string fullname)
        {

            // Starts at zero with a maximum of one, so the WaitAsync near the end blocks until the
            // timer's Elapsed releases it.
            System.Threading.SemaphoreSlim semaphore = new System.Threading.SemaphoreSlim(0, 1);
            // Elapsed runs on a thread-pool thread. The timer is started only after the handler's
            // print work completes, so StartBrowser resumes about 500 ms after printing finishes.
            System.Timers.Timer wait = new System.Timers.Timer();
            wait.Interval = 500;
            wait.Elapsed += (s, e) =>
            {
                semaphore.Release();
            };

            WebView2 wvPrintPreview = new Microsoft.Web.WebView2.WinForms.WebView2();
            string processName = Process.GetCurrentProcess().ProcessName;
            string ApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Profile data lives under the roaming ApplicationData folder, in a subfolder named
            // after the running process, so different executables keep separate WebView2 profiles.
            string userDataFolder = Path.Combine(ApplicationData, @"Always\"+processName);
            //设置WebView用户的资料数据首选储存位置
            wvPrintPreview.CreationProperties = new CoreWebView2CreationProperties { UserDataFolder = userDataFolder };
            //绑定异步事件
            wvPrintPreview.NavigationCompleted += async (s, e) =>
            {
                // Acts only while a print is pending. PrintToPDF clears mPrinting after a
                // successful PDF, so a later navigation does not print again, while a failed
                // attempt leaves the flag set.
                if (mPrinting)
                { 
                    //打印到文件
                    bool bret;
                   // Every branch calls PrintToPDF. The PDF-output name passes false, which stops
                   // after the PDF is written and copied. Desktop-image names and real printers
                   // pass true, which goes on to rasterising or printing.
                   if(mPrinterName == ProjectConfig.ValdalioPrintToPDF)
                        bret = await this.PrintToPDF((WebView2)s,false,fullname);
                    else if(mPrinterName == ProjectConfig.ValdalioPrintToDesktopImage || mPrinterName == ProjectConfig.ValdalioPrintToDesktop)
                        bret = await this.PrintToPDF((WebView2)s,true,fullname);
                    else
                        bret = await this.PrintToPDF((WebView2)s,true,fullname);
                    string fileName = Path.Combine(Application.StartupPath, "web_print_preview_" + mTaskId + ".html");
                    if (File.Exists(fileName))
                    {
                    }
                }
                // Restarting on each completed navigation means the semaphore is released 500 ms
                // after the latest one.
                if (wait.Enabled)
                {
                    wait.Stop();
                }
                wait.Start();
            };
            //解析消息
            JsonDocument doc = JsonDocument.Parse(message);
            JsonElement root = doc.RootElement;
            // GetProperty throws if action, taskId or htmlString is absent, and taskId must be a
            // JSON number; these exceptions leave StartBrowser uncaught.
            string? action = root.GetProperty("action").GetString();
            mTaskId = root.GetProperty("taskId").GetInt32().ToString() ?? "";
            string? html = root.GetProperty("htmlString").GetString();

            // Only the print action reads printer, copies, size, orientation and scale, and sets a
            // page source. For any other action, the view is initialised without a source and the
            // method goes straight to the semaphore wait.
            if(action == "print")
            {
                mPrinterName = root.GetProperty("printerName").GetString();
                // A null or blank printerName falls back to the system default printer, read from
                // a new PrintDocument's settings.
                if (mPrinterName == null || mPrinterName.Trim().Length == 0)
                {
                    mPrinterName = new System.Drawing.Printing.PrintDocument().PrinterSettings.PrinterName;
                }
                // copies, pageWidth and pageHeight accept either JSON numbers or numeric strings.
                // String sizes go through int.Parse, so the string "40.5" throws, while the number
                // 40.5 is kept as 40.5f.
                if (root.GetProperty("copies").ValueKind == JsonValueKind.Number)
                {
                    mCopies = root.GetProperty("copies").GetInt32();
                }
                else
                {
                    mCopies = int.Parse(root.GetProperty("copies").GetString());
                }
                if (root.GetProperty("pageWidth").ValueKind == JsonValueKind.Number)
                {
                    mPageWidth = (float)root.GetProperty("pageWidth").GetDecimal();
                }
                else
                {
                    mPageWidth = int.Parse(root.GetProperty("pageWidth").GetString());
                }
                if (root.GetProperty("pageHeight").ValueKind == JsonValueKind.Number)
                {
                    mPageHeight = (float)root.GetProperty("pageHeight").GetDecimal();
                }
                else
                {
                    mPageHeight = int.Parse(root.GetProperty("pageHeight").GetString());
                }
                try
                {
                    // orientation and scale are optional. A missing property or a non-integer
                    // value lands in the catch and falls back to 0 and 1.
                    JsonElement ori = root.GetProperty("orientation");
                    mOrientation = ori.GetInt32();
                }
                catch (Exception ex)
                {
                    mOrientation = 0;
                }
                try
                {
                    JsonElement ori = root.GetProperty("scale");
                    mScale = ori.GetInt32();
                }
                catch (Exception ex)
                {
                    mScale = 1;
                }
                //标记已开始打印
                mPrinting = true;
                Log.Info("任务单" + mTaskId + "开始打印");
                // Loads a file URI of the HTML just written to disk. Navigation begins once the
                // core is created below, and its completion triggers the print handler.
                string url = this.saveHtmlFile(html, mTaskId,fullname);
                wvPrintPreview.Source = new Uri(url);
                if (mPrinterName == ProjectConfig.ValdalioPrintToPDF)
                {

                }
            }
            try
            {
                // Creates the browser core using the CreationProperties set above. On failure the
                // view is disposed and false is returned without waiting.
                await wvPrintPreview.EnsureCoreWebView2Async();
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                wvPrintPreview.Dispose();
                return false;
            }
            // Resumes only after the timer's first Elapsed. The timer is stopped next so it does
            // not keep firing after the view is disposed.
            await semaphore.WaitAsync();
            if (wait.Enabled)
            {
                wait.Stop();
            }
            wvPrintPreview.Dispose();
            return true;
        }

        /// <summary>
        /// Writes the HTML as UTF-8 next to the executable and returns its file URI with a ticks
        /// query appended. A fullname adds the text after its last backslash: task 7 with
        /// C:\out\a.pdf gives web_print_preview_7_a.pdf.html, and without it the name is
        /// web_print_preview_7.html. A repeated task id overwrites the earlier file.
        /// </summary>
        private string saveHtmlFile(string html,string taskId,string fullname)
        {
            string fileName = Path.Combine(Application.StartupPath, "web_print_preview_" + taskId + ".html");
            if(fullname != null && fullname.Trim().Length > 0)
            {
                string fName = fullname.Substring(fullname.LastIndexOf("\\") + 1);
                fileName = Path.Combine(Application.StartupPath, "web_print_preview_" + taskId + "_" + fName + ".html");
            }
            File.WriteAllText(fileName, html, Encoding.UTF8);
            return new Uri(fileName).AbsoluteUri + "?rnc=" + DateTime.Now.Ticks.ToString();
        }
        /// <summary>
        /// Runs an async delegate on a new STA thread that owns a WinForms message loop. It returns
        /// a task that completes with the delegate's result or exception. The delegate starts from
        /// the first Application.Idle event, so it runs inside the loop and its awaits resume
        /// there.
        /// </summary>
        public static Task TaskRunSTA(Func<Task> action)
        {
            //Mono的WinForms只有一个界面线程：await的续体都回到主窗口的线程，Application.Idle各线程共用，ExitThread结束的是主窗口的消息循环，
            //两个消息循环同时读X事件时主窗口滚动日志会卡死。Mono下打印不另开消息循环：在调用它的线程上开始，续体在主窗口的消息循环中运行
            if (Type.GetType("Mono.Runtime") != null) return action();
            // RunContinuationsAsynchronously keeps code awaiting the returned task from running
            // inline on the STA thread when SetResult or SetException is called.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                EventHandler onIdle = null;
                onIdle = async (sender, e) =>
                {
                    // Unsubscribes first so that later idle events do not start the delegate a
                    // second time.
                    Application.Idle -= onIdle;
                    try
                    {
                        await action();
                        tcs.SetResult(null);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                    finally
                    {

                        // Ends this thread's message loop after success or failure, so
                        // Application.Run returns and the thread can exit.
                        Application.ExitThread();
                    }
                };
                Application.Idle += onIdle;
                Application.Run();
            }
            );
            // The apartment must be set before Start; WebView2 and WinForms controls require a
            // single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        /// <summary>
        /// Renders the loaded page to a PDF beside the executable, then acts by printer name. The
        /// PDF-output name copies the file. When printToPrinter is true, desktop-image names
        /// rasterise every page to PNG and other names print the PDF through PdfiumViewer. Returns
        /// true when the PDF was written and no exception escaped; a failed copy is only logged and
        /// still returns true.
        /// </summary>
        private async Task<bool> PrintToPDF(WebView2 wvPrintPreview,bool printToPrinter,string fullname)
        {
            //根据打印机名称获取打印设置
            CoreWebView2PrintSettings printSettings = this.GetSelectedPrinterPrintSettings(wvPrintPreview, this.mPrinterName, true);
            //打印任务说明
            string title = "码尚打印到矢量PDF任务";
            try
            {

                // Without fullname the PDF is valdalio_<taskId>.pdf. With one, it takes the same
                // web_print_preview_<taskId>_<name> stem as the HTML file, with a .pdf extension.
                string fileName = Path.Combine(Application.StartupPath, "valdalio_" + mTaskId + ".pdf");
                if (fullname != null && fullname.Trim().Length > 0)
                {
                    string fName = fullname.Substring(fullname.LastIndexOf("\\") + 1);
                    fileName = Path.Combine(Application.StartupPath, "web_print_preview_" + mTaskId + "_" + fName + ".pdf");
                }
                DateTime startTime = DateTime.Now;
                bool result = false;
                    // Replaces the single copy that GetSelectedPrinterPrintSettings sets.
                    printSettings.Copies = mCopies;
                    result = await wvPrintPreview.CoreWebView2.PrintToPdfAsync(fileName, printSettings);
                    
                Log.Info((DateTime.Now - startTime).TotalMilliseconds.ToString() + "毫秒，PrintToPdfAsync");
                if (result)
                {
                    // Only the PDF-output name copies the result, overwriting any existing file.
                    // It goes to fullname when that is given, otherwise to valdalio.pdf in the
                    // desktop image folder, which is the path H5ALabelPreview polls for.
                    if(mPrinterName.Equals(ProjectConfig.ValdalioPrintToPDF))
                    {
                        try
                        {
                            if(UtilString.NotEmpty(fullname))
                            {
                                File.Copy(fileName, fullname, true);
                            } else
                            {
                                string masofileName = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "valdalio.pdf");
                                File.Copy(fileName, masofileName, true);
                            }
                        }
                        catch(Exception e)
                        {
                            Log.Error(e.Message);
                        }
                        
                    }
                    Log.Info("标签打印任务PrintToPDF打印成功");
                    //取消打印标记
                    mPrinting = false;

                    // The non-short-circuit & still evaluates both sides. Printing or rasterising
                    // happens only when the name is not PDF output and printToPrinter is true.
                    if (!mPrinterName.Equals(ProjectConfig.ValdalioPrintToPDF) & printToPrinter)
                    { 
                        // Reloads the PDF just written, so the device path prints exactly what was
                        // saved to disk.
                        var pd = PdfiumViewer.PdfDocument.Load(fileName);
                        if (mPrinterName.Equals(ProjectConfig.ValdalioPrintToDesktopImage) || mPrinterName.Equals(ProjectConfig.ValdalioPrintToDesktop))
                        {

                            PrintToDesktop(pd);
                        }
                        else
                        {
                            // CutMargin mode builds a PrintDocument from the PDF; the printer name
                            // and copies come from the fields.
                            PrintDocument printDoc = pd.CreatePrintDocument(PdfPrintMode.CutMargin);
                            printDoc.PrinterSettings.PrinterName = mPrinterName;
                            printDoc.PrinterSettings.Copies = (short)mCopies;

                            //如果打印机设定为A4纸或A3纸则不定制纸张，主要解决国产打印机兼容问题。
                            if ((printDoc.DefaultPageSettings.PaperSize.PaperName.Equals("A4") || printDoc.DefaultPageSettings.PaperSize.PaperName.Equals("A3")) && !mPrinterName.Equals("Microsoft XPS Document Writer"))
                            {
                            }
                            else
                            {
                                // Paper sizes are in hundredths of an inch: 80 by 40 mm gives 314
                                // by 157, and orientation 1 or 3 swaps them. A printer whose
                                // default paper is A4 or A3 keeps its own paper, unless it is the
                                // XPS writer.
                                if (mOrientation == 1 || mOrientation == 3)
                                {
                                    PaperSize ps = new PaperSize("码尚标签纸", (int)(this.mPageHeight / 25.4 * 100), (int)(this.mPageWidth / 25.4 * 100));
                                    printDoc.DefaultPageSettings.PaperSize = ps;
                                }
                                else
                                {
                                    PaperSize ps = new PaperSize("码尚标签纸", (int)(this.mPageWidth / 25.4 * 100), (int)(this.mPageHeight / 25.4 * 100));
                                    printDoc.DefaultPageSettings.PaperSize = ps;
                                }

                            }
                            // StandardPrintController prints without the progress dialog that
                            // WinForms shows by default.
                            printDoc.PrintController = new StandardPrintController();
                            printDoc.PrinterSettings.PrintFileName = ProjectConfig.THRESHODING_FOR_203;
                            // Runs synchronously on this thread. A failure here reaches the outer
                            // catch, and the method returns false.
                            printDoc.Print();
                            pd.Dispose();
                            printDoc = null;
                            pd = null;
                            Log.Info("标签打印任务打印完成");
                        }
                    }
                    return true;
                }
                else
                {
                    Log.Error("标签打印任务PrintToPDF打印失败");
                }

            }
            catch (ArgumentException e)
            {
                // ArgumentException is logged as invalid settings. Any other exception, including
                // file or printer failures, is logged with the in-progress text, and both cases
                // return false.
                Log.Error("Invalid settings provided for the specified printer," + e.Message);
            }
            catch (Exception e)
            {
                Log.Error("Printing " + title + " document already in progress," + e.Message);
            }
            return false;
        }
        /**
         * 输出到桌面图像
         */
        public void PrintToDesktop(PdfDocument pd)
        {
            // Each page becomes a PNG whose pixel size is the page size in points divided by 72
            // and multiplied by 609.6. A page 226.8 pt wide becomes 1920 px, and Pdfium draws it
            // at 96 DPI stretched into that rectangle.
            float DPI = 609.6f;
            int PC = pd.PageCount;
            DateTime d = DateTime.Now;
            // One timestamp is shared by every page of a document. A second call within the same
            // second overwrites the files with matching page indexes.
            string ds = d.ToString("yyMMddHHmmss");
            string fn;
                Size pagesizePixel;
                for (int page = 0; page <= PC - 1; page++)
                {
                //计算所需绘图大小
                pagesizePixel =new System.Drawing.Size();
                pagesizePixel.Width = (int)(pd.PageSizes[page].Width / 72 * DPI);
                    pagesizePixel.Height = (int)(pd.PageSizes[page].Height / 72 * DPI);
                    fn = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "VALDALIO_" + ds + "_" + page.ToString("0000") + ".png");

                    using (Bitmap bmp = new Bitmap(pagesizePixel.Width, pagesizePixel.Height))
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        // The final true asks Pdfium for print-oriented rendering.
                        pd.Render(page, g, 96, 96, new System.Drawing.Rectangle(0, 0, pagesizePixel.Width, pagesizePixel.Height), true);
                        bmp.Save(fn, ImageFormat.Png);
                    }
            }
        }
        /// <summary>
        /// Prints the loaded page straight through WebView2 PrintAsync, with no PDF step. It falls
        /// back to the XPS writer when no printer name is set, and clears mPrinting only on
        /// Succeeded.
        /// </summary>
        private async Task<bool> PrintToPrinter(WebView2 wvPrintPreview)
        {
            string printerName = "Microsoft XPS Document Writer";
            if (this.mPrinterName != null)
            {
                printerName = this.mPrinterName;
            }
            PrintDocument pd = new System.Drawing.Printing.PrintDocument();
            pd.PrinterSettings.PrinterName = printerName;
            CoreWebView2PrintSettings printSettings;
            //打印机纸张大小使用
            if ((pd.DefaultPageSettings.PaperSize.PaperName.Equals("A4") || pd.DefaultPageSettings.PaperSize.PaperName.Equals("A3")) && !printerName.Equals("Microsoft XPS Document Writer"))
            {
                // The branch passes customPaperSize false only for A4 or A3 paper on a non-XPS
                // printer. GetSelectedPrinterPrintSettings applies the custom size either way.
                printSettings = this.GetSelectedPrinterPrintSettings(wvPrintPreview, printerName, false);
            }
            else
            {
                printSettings = this.GetSelectedPrinterPrintSettings(wvPrintPreview, printerName, true);
            }
            //打印任务说明
            string title = "码尚打印任务";
            try
            {
                printSettings.Copies = this.mCopies;
                printSettings.PrinterName = printerName;
                // Succeeded returns true. PrinterUnavailable and every other status are logged
                // differently, and both return false.
                CoreWebView2PrintStatus printStatus = await wvPrintPreview.CoreWebView2.PrintAsync(printSettings);
                if (printStatus == CoreWebView2PrintStatus.Succeeded)
                {
                    Log.Info("标签打印任务打印成功");
                    //取消打印标记
                    mPrinting = false;
                    return true;
                }
                else if(printStatus == CoreWebView2PrintStatus.PrinterUnavailable)
                {
                    Log.Error("Selected printer is not found, not available, offline or error state");
                } else
                {
                    Log.Error("Printing " + title + " document to printer is failed");
                }
                return false;
            }
            catch (ArgumentException)
            {
                Log.Error("Invalid settings provided for the specified printer");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("Printing " + title + " document already in progress");
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Builds WebView2 print settings with custom media sized in inches from the millimetre
        /// fields times mScale. For example, 80 by 40 mm at scale 1 gives about 3.15 by 1.57
        /// inches, swapped for orientation 1 or 3. Backgrounds, header and footer are off, margins
        /// are zero, copies is 1 and the scale factor is 1. The customPaperSize argument is not
        /// read, and CoreWebView2 must already be initialised.
        /// </summary>
        private CoreWebView2PrintSettings GetSelectedPrinterPrintSettings(WebView2 wvPrintPreview, string printerName, bool customPaperSize)
        {
            CoreWebView2PrintSettings printSettings = null;
            printSettings = wvPrintPreview.CoreWebView2.Environment.CreatePrintSettings();
            printSettings.ShouldPrintBackgrounds = false;
            printSettings.ShouldPrintHeaderAndFooter = false;
            
            try
            {
                    printSettings.MediaSize = CoreWebView2PrintMediaSize.Custom;
                    if (mOrientation == 1 || mOrientation == 3)
                    {
                        printSettings.PageHeight = mPageWidth * mScale / 25.4f;
                        printSettings.PageWidth = mPageHeight * mScale / 25.4f;
                    }
                    else
                    {
                        printSettings.PageWidth = mPageWidth * mScale / 25.4f;
                        printSettings.PageHeight = mPageHeight * mScale / 25.4f;
                    }
            }
            catch(Exception ex)
            {
                // A setter that rejects a size is logged at info level, and the remaining settings
                // below are still applied.
                string msg = ex.Message;
                Log.Info(msg);
            }
            
            // Set the collation of the printer.
            printSettings.Collation = CoreWebView2PrintCollation.Default;

            // Set the number of copies to customize how many times to print a page.
            printSettings.Copies = 1;

            // Set the duplex (both sides of sheet printing)of the printer.
            printSettings.Duplex = CoreWebView2PrintDuplex.Default;

            // Set the header title of the page.
            printSettings.HeaderTitle = "码尚标签打印";

            // Set the bottom margin of the printing page.
            printSettings.MarginBottom = 0;

            // Set the left margin of the printing page.
            printSettings.MarginLeft = 0;

            // Set the right margin of the printing page.
            printSettings.MarginRight = 0;

            // Set the top margin of the printing page.
            printSettings.MarginTop = 0;

            // Set scale factor to customize the size of the HTML.
            printSettings.ScaleFactor = 1;

            
            return printSettings;
        }
    }
}
