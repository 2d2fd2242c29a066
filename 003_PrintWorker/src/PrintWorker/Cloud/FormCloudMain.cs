/*
 * Hosts a cloud web page in webView2Cloud, gives that page a script object for calling back into
 * the app, and prints labels from HTML that callers pass in. PrintALabel reads a JSON job into the
 * m* fields and writes the HTML to a temp file. It then points the wvPrintPreview control at that
 * file and polls until wvPrintPreview_NavigationCompleted signals that it has run. That handler
 * renders the page to PDF with PrintToPDF, which builds WebView2 print settings from the same
 * fields. The PDF is then sent to a printer through Pdfium, rasterised to PNG files, or kept as a
 * PDF. PDF and image print requests go to the page as a permission check, and the page's reply
 * arrives back through WebMessageReceived.
 */
using BradeNex.Framework;
using BradeNex.Framework.Util;
using Microsoft.Web.WebView2.WinForms;
using PdfiumViewer;
using PrintWorker.Config;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Management;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace PrintWorker.Cloud
{
    public class FormCloudMain : Form
    {
        /// <summary>
        /// Created in FormMain_Load before the first navigation, so it already exists when
        /// setCSObject exposes it to scripts.
        /// </summary>
        private ScriptCallbackObject csobj;
        /// <summary>
        /// Set true when a job starts and false once the PDF render succeeds.
        /// </summary>
        private bool mPrinting = false;
        private int mCopies = 1;
        /// <summary>
        /// Label size in millimetres, overwritten by each PrintALabel call and read when building
        /// both the WebView2 and the System.Drawing paper sizes.
        /// </summary>
        private float mPageWidth = 80f;
        private float mPageHeight = 40f;
        private string mPrinterName = null;
        private string mTaskId = "0";
        /// <summary>
        /// Values 1 and 3 swap width and height wherever a page size is built; any other value
        /// keeps them as given.
        /// </summary>
        private int mOrientation = 0;
        /// <summary>
        /// Reset by PrintALabel before navigating and set by wvPrintPreview_NavigationCompleted;
        /// PrintALabel's polling loop waits on it.
        /// </summary>
        private bool mPrintCompeleted = false;

        private FormPrintPDF formPDF = null;
        private FormPrintImage formImage = null;
        private bool mHasSetCSObj = false;

        /// <summary>
        /// Any IsFirstOpen value other than "0", including a missing one, shows FormFirst modally
        /// before this form's controls are even created.
        /// </summary>
        public FormCloudMain()
        {
            //首次打开：先选择登录或注册（FormFirst），窗口随后打开所选网址
            if (CloudConfig.GetAppConfig("IsFirstOpen") != "0")
            {
                new FormFirst().ShowDialog();
            }
            InitializeComponent();
        }


        /// <summary>
        /// Reuses the existing image form unless it was never made or has been disposed, so the
        /// permission reply in webView2Cloud_WebMessageReceived can reach the same instance.
        /// </summary>
        public void ShowFormImage()
        {
            if (formImage == null || formImage.IsDisposed)
            {
                formImage = new FormPrintImage(this);
            }
            formImage.Show(this);
        }


        public void ShowFormPDF()
        {
            if (formPDF == null || formPDF.IsDisposed)
            {
                formPDF = new FormPrintPDF(this);
            }
            formPDF.Show(this);
        }

        /// <summary>
        /// Runs a page script with the print range; the page's answer comes back as a web message
        /// with action checkPDFPrintPermission and decides whether formPDF prints or hides.
        /// </summary>
        public void CheckPDFPrintPemission(int copies, int rowFromNo, int rowToNo)
        {
            webView2Cloud.ExecuteScriptAsync(
                $"checkPDFPrintPermission({copies},{rowFromNo},{rowToNo})");
        }

        public void CheckImagePrintPemission(int copies, int rowFromNo, int rowToNo)
        {
            webView2Cloud.ExecuteScriptAsync(
                $"checkImagePrintPermission({copies},{rowFromNo},{rowToNo})");
        }


        private void btnStart_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Registers this form in CloudConfig, then sets Source, which starts WebView2
        /// initialization. The loading picture is centred 160 px above the middle; for example, a
        /// width of 1123 and a picture width of 116 give Left = 503.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            CloudConfig.FormMain = this;
            this.Text = CloudConfig.APP_TITLE;
            csobj = new ScriptCallbackObject(this);
            webView2Cloud.Source = new Uri(CloudConfig.getUrl());
            lblLoading.Left = (this.Width - lblLoading.Width) / 2;
            lblLoading.Top = (this.Height - lblLoading.Height) / 2 - 160;
            lblLoading1.Left = (this.Width - lblLoading1.Width) / 2;
            lblLoading1.Top = (this.Height - lblLoading1.Height) / 2;
        }

        /// <summary>
        /// Keeps the loading overlay while the page path contains anonymous.html; any other
        /// completed navigation reveals the web view.
        /// </summary>
        private void webView2Cloud_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            if (webView2Cloud.Source.AbsolutePath.IndexOf("anonymous.html") > 0)
            {
                return;
            }
            this.webView2Cloud.Visible = true;
            lblLoading.Visible = false;
            lblLoading1.Visible = false;
        }

        /// <summary>
        /// Exposes csobj as pwobj. The registered scripts define pwobj and its aliases pdfobj,
        /// imageobj and versionobj as the async proxy, and pwobj_sync as the synchronous one. These
        /// scripts only take effect in documents created afterwards, so this has to run as soon as
        /// CoreWebView2 exists.
        /// </summary>
        private void setCSObject()
        {
            if (webView2Cloud != null && webView2Cloud.CoreWebView2 != null)
                {
                    webView2Cloud.CoreWebView2.AddHostObjectToScript("pwobj", csobj);
                    webView2Cloud.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var pwobj = window.chrome.webview.hostObjects.pwobj");
                    webView2Cloud.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var pwobj_sync = window.chrome.webview.hostObjects.sync.pwobj");
                    webView2Cloud.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var pdfobj = window.chrome.webview.hostObjects.pwobj");
                    webView2Cloud.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var imageobj = window.chrome.webview.hostObjects.pwobj");
                    webView2Cloud.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var versionobj = window.chrome.webview.hostObjects.pwobj");
                }
        }

        /// <summary>
        /// On failure nothing is configured and the host object is never added. Outside debug mode,
        /// zoom, dev tools and the default context menu are turned off.
        /// </summary>
        private void webView2Cloud_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {//缺少WebView2 Runtime
                Log.Error(e.InitializationException);
                return;
            }
            if (!CloudConfig.isDebug)
            {
                webView2Cloud.CoreWebView2.Settings.IsZoomControlEnabled = false;
                webView2Cloud.CoreWebView2.Settings.AreDevToolsEnabled = false;
                webView2Cloud.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            }
            setCSObject();
        }

        /// <summary>
        /// FLAG_SYSTEM_CLOSE is set before ProjectConfig.FormPW is closed, so any later FormClosing
        /// on this form returns straight away without asking again. Cancelling the dialog keeps the
        /// window open.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (ProjectConfig.FLAG_SYSTEM_CLOSE)
            {
                return;
            }
            if (MessageBox.Show("确定要退出【" + CloudConfig.APP_TITLE + "】吗？", "提示信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.OK)
            {
                e.Cancel = true;
                return;
            }
            ProjectConfig.FLAG_SYSTEM_CLOSE = true;
            ProjectConfig.FormPW.Close();
        }

        /// <summary>
        /// Only ValdalioPrintToPDF renders with printToPrinter false; the image target and real
        /// printers both pass true. The temp HTML is deleted and the completion flag is set
        /// whatever the render returned, so PrintALabel returning true means this handler ran, not
        /// that the job printed.
        /// </summary>
        private async void wvPrintPreview_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            bool bret = false;
            if (mPrinterName == ProjectConfig.ValdalioPrintToPDF)
            {
                bret =await PrintToPDF((Microsoft.Web.WebView2.WinForms.WebView2)sender, false);
            } else if (mPrinterName == ProjectConfig.ValdalioPrintToImage)
            {
                bret = await PrintToPDF((Microsoft.Web.WebView2.WinForms.WebView2)sender, true);
            } else
            {
                bret =await PrintToPDF((Microsoft.Web.WebView2.WinForms.WebView2)sender, true);
            }
            string fileName = Path.Combine(Application.StartupPath, "web_print_preview_" + mTaskId + ".html");
            if (File.Exists(fileName))
            {
                 File.Delete(fileName);
            }
            mPrintCompeleted = true;
        }

        /// <summary>
        /// Expects properties action, taskId, htmlString, printerName, copies, pageWidth and
        /// pageHeight; a missing one throws out of GetProperty to the caller. taskId must be a JSON
        /// number.
        /// </summary>
        public async Task<bool> PrintALabel(string message)
        {
            JsonDocument doc = JsonDocument.Parse(message);
            JsonElement root = doc.RootElement;
            var action = root.GetProperty("action").GetString();
            mTaskId = root.GetProperty("taskId").GetInt32().ToString();
            var html = root.GetProperty("htmlString").GetString();
            this.mPrinterName = root.GetProperty("printerName").GetString();
            // An empty or blank printer name falls back to the default printer reported by a fresh
            // PrintDocument.
            if (this.mPrinterName == null || this.mPrinterName.Trim().Length == 0)
            {
                this.mPrinterName = new PrintDocument().PrinterSettings.PrinterName;
            }
            // Numeric fields may come as numbers or strings. The string form goes through
            // int.Parse, so "80.5" throws while the number 80.5 is accepted.
            if (root.GetProperty("copies").ValueKind == JsonValueKind.Number)
            {
                mCopies = root.GetProperty("copies").GetInt32();
            } else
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
            // A missing or non-integer orientation falls back to 0 (no swap).
            try
            {
                JsonElement ori = root.GetProperty("orientation");
                mOrientation = ori.GetInt32();
            } catch (Exception ex)
            {
                mOrientation = 0;
            }
            mPrinting = true;
            Log.Info("任务单" + mTaskId + "开始打印");
            string url = saveHtmlFile(html, mTaskId);
            // Cleared before Source changes so that a flag still set from the previous job cannot
            // end the wait early.
            mPrintCompeleted = false;
            wvPrintPreview.Source = new Uri(url);
            int n = 0;
            // Polls every 500 ms up to 60 times, so the job times out after about 30 seconds and
            // returns false.
            while (!mPrintCompeleted && n < 60) {
                await Task.Delay(500);
                n++;
            }
            if (mPrintCompeleted)
            {
                return true;
            }
            
            return false;
            
        }

        /// <summary>
        /// Overwrites any earlier file for the same task id. The ticks query string makes each URL
        /// different, so a repeated task id still produces a new Source value.
        /// </summary>
        private string saveHtmlFile(string html, string taskId)
        {
            string tempFilePath = Path.Combine(Application.StartupPath, "web_print_preview_" + taskId + ".html");
            File.WriteAllText(tempFilePath, html, System.Text.Encoding.UTF8);
            return new Uri(tempFilePath).AbsoluteUri + "?rnc=" + DateTime.Now.Ticks;
        }

        /// <summary>
        /// Two outputs. For a real printer or ValdalioPrintToImage with printToPrinter true, it
        /// writes a temp PDF in the startup folder and then prints or rasterises it. Otherwise it
        /// replaces VALDALIO.pdf in PATH_VALDALIO_IMG_DESKTOP. Failures inside the inner try show a
        /// message box; anything thrown before it, such as while building settings, opens FormEnv.
        /// </summary>
        private async Task<bool> PrintToPDF(Microsoft.Web.WebView2.WinForms.WebView2 wvPrintPreview, bool printToPrinter)
        {
            try
            {
                Microsoft.Web.WebView2.Core.CoreWebView2PrintSettings printSettings = GetSelectedPrinterPrintSettings(wvPrintPreview, mPrinterName, true);
                String title = "码尚打印到矢量PDF任务";
                try
                {
                    String fileName = "";
                    if (!mPrinterName.Equals(ProjectConfig.ValdalioPrintToPDF) & printToPrinter)
                    {
                        // Removes every PDF in the startup folder, not only earlier temp files.
                        // Files that cannot be deleted are logged and skipped.
                        String[] pdfFiles = Directory.GetFiles(Application.StartupPath, "*.pdf");
                        for (int i = 0; i < pdfFiles.Length; i++)
                        {
                            try
                            {
                                File.Delete(pdfFiles[i]);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message);
                            }
                        }
                        // Random is seeded from the current millisecond (0–999), so two jobs
                        // started at the same millisecond value get the same name.
                        fileName = Path.Combine(Application.StartupPath, "temp_" + new Random(DateTime.Now.Millisecond).Next().ToString() +".pdf");
                    } else
                    {
                        fileName = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "VALDALIO.pdf");
                        try
                        {
                            File.Delete(fileName);
                        } catch (Exception ex)
                        {
                            Log.Error(ex.Message);
                        }
                        

                    }
                    DateTime dtStart = DateTime.Now;
                    bool flag = await wvPrintPreview.CoreWebView2.PrintToPdfAsync(fileName, printSettings);
                    if (flag)
                    {
                        Log.Info("标签打印任务PrintToPDF打印成功");
                        mPrinting = false;
                        if (!mPrinterName.Equals(ProjectConfig.ValdalioPrintToPDF)&printToPrinter)
                        {
                            // The PDF just written is loaded back with Pdfium, either to rasterise
                            // it for the image target or to print it through System.Drawing.
                            PdfDocument pd = PdfDocument.Load(fileName);
                            if (mPrinterName.Equals(ProjectConfig.ValdalioPrintToImage))
                            {
                                PrintToDesktop(pd);
                            } else
                            {
                                PrintDocument printDoc = pd.CreatePrintDocument(PdfPrintMode.ShrinkToMargin);
                                printDoc.PrinterSettings.PrinterName = mPrinterName;
                                printDoc.PrinterSettings.Copies = (short)mCopies;
                                // If the printer's default paper is A4 or A3, that paper is kept,
                                // except for the XPS writer. Otherwise a custom label size is set.
                                if ((printDoc.DefaultPageSettings.PaperSize.PaperName.Equals("A4") || printDoc.DefaultPageSettings.PaperSize.PaperName.Equals("A3")) && !mPrinterName.Equals("Microsoft XPS Document Writer"))
                                {
                                    
                                } else
                                {
                                    if (mOrientation == 1 || mOrientation == 3)
                                    {
                                        // PaperSize takes hundredths of an inch: 80 mm gives 80 /
                                        // 25.4 * 100 = 314.96, truncated to 314, and 40 mm gives
                                        // 157. For orientation 1 or 3, height and width are
                                        // swapped.
                                        PaperSize ps = new PaperSize("码尚标签纸", (int)(mPageHeight / 25.4 * 100), (int)(mPageWidth / 25.4 * 100));
                                        printDoc.DefaultPageSettings.PaperSize = ps;
                                    } else
                                    {
                                        PaperSize ps = new PaperSize("码尚标签纸", (int)(mPageWidth / 25.4 * 100), (int)(mPageHeight / 25.4 * 100));
                                        printDoc.DefaultPageSettings.PaperSize = ps;
                                    }
                                }
                                // StandardPrintController prints without the WinForms progress
                                // dialog.
                                printDoc.PrintController = new StandardPrintController();
                                printDoc.PrinterSettings.PrintFileName = "128";
                                printDoc.Print();
                                pd.Dispose();
                                printDoc = null;
                                pd = null;
                            }
                           
                        }
                        return true;
                    }
                    ShowMessage("标签打印任务PrintToPDF打印失败");
                }
                catch (ArgumentException ex)
                {
                    ShowMessage("Invalid settings provided for the specified printer," + ex.Message);
                }
                catch (Exception ex2)
                {
                    ShowMessage("Printing " + title + " document already in progress," + ex2.Message);
                }
                finally
                {

                }
            }
            catch (Exception ex4)
            {
                FormEnv fEnv = new FormEnv();
                fEnv.ShowDialog();
                return false;
            }
            return false;
        }

        /// <summary>
        /// Hands the file to the shell's PrintTo verb. Quotes are stripped from the printer name
        /// before it is quoted as the single argument, and a null name becomes "". The result
        /// depends on whichever application is registered for that file type.
        /// </summary>
        public void PrintWithPrintTo(string pdfFileName, string printerName)
        {
            PrintDocument pd = new PrintDocument();
            pd.DefaultPageSettings.PrinterSettings.PrinterName = printerName;
            Process process = new Process();
            var startInfo = new ProcessStartInfo();
            startInfo.UseShellExecute = true;
            startInfo.Verb = "PrintTo";
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;

            startInfo.Arguments = "\"" + (printerName ?? "").Replace("\"", "") + "\"";
            startInfo.FileName = pdfFileName;
            process.StartInfo = startInfo;
            process.Start();
           

        }

        /// <summary>
        /// Writes one PNG per PDF page, named with a yyMMddHHmmss stamp and a four-digit page
        /// index, e.g. _0000, _0001. Pixel size is points / 72 * 609.6, so an 80 mm wide page
        /// (about 226.8 points) becomes 1920 pixels wide. Each bitmap and graphics object is
        /// disposed per page.
        /// </summary>
        public void PrintToDesktop(PdfDocument pd)
        {
            float dpi = 609.6f;
            Size wh = new Size();
            int n = pd.PageCount;
            string fileName;
            string ymdhis = DateTime.Now.ToString("yyMMddHHmmss");
            for (var i = 0; i <= n - 1; ++i)
            {
                wh = new Size();
                wh.Width = (int)(pd.PageSizes[i].Width / 72 * dpi);
                wh.Height = (int)(pd.PageSizes[i].Height / 72 * dpi);
                fileName = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "VALDALIO_" + ymdhis+"_" + i.ToString("0000") + ".png");
                using (Bitmap myImg = new Bitmap((int)wh.Width, (int)wh.Height))
                using (Graphics g = Graphics.FromImage(myImg))
                {
                    pd.Render(i, g, 96, 96, new Rectangle(0, 0, wh.Width, wh.Height), true);
                    myImg.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Prints the preview page straight through WebView2 and maps the print status to true only
        /// on Succeeded. A null mPrinterName falls back to the XPS writer. The job's copy count
        /// replaces the 1 set by GetSelectedPrinterPrintSettings.
        /// </summary>
        private async Task<bool> PrintToPrinter(WebView2 wvPrintPreview)
        {
            string printerName = "Microsoft XPS Document Writer";
            if (mPrinterName != null)
            {
                printerName = mPrinterName;
            }
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = printerName;
            Microsoft.Web.WebView2.Core.CoreWebView2PrintSettings printSettings = null;
            if ((pd.DefaultPageSettings.PaperSize.PaperName.Equals("A4") || pd.DefaultPageSettings.PaperSize.PaperName.Equals("A3")) && !printerName.Equals("Microsoft XPS Document Writer"))
            {
                printSettings = GetSelectedPrinterPrintSettings(wvPrintPreview, printerName, false);
            } else
            {
                printSettings = GetSelectedPrinterPrintSettings(wvPrintPreview, printerName, true);
            }
            String title = "码尚打印任务";
            try
            {
                
                printSettings.Copies = mCopies;
                printSettings.PrinterName = printerName;
                Microsoft.Web.WebView2.Core.CoreWebView2PrintStatus status = await wvPrintPreview.CoreWebView2.PrintAsync(printSettings);
                if (status == Microsoft.Web.WebView2.Core.CoreWebView2PrintStatus.Succeeded)
                {
                    Log.Info("标签打印任务打印成功");
                    mPrinting = false;
                    return true;
                }
                else if (status == Microsoft.Web.WebView2.Core.CoreWebView2PrintStatus.PrinterUnavailable)
                {
                    Log.Error("Selected printer is not found, not available, offline or error state");
                }
                else
                {
                    Log.Error("Printing " + title + " document to printer is failed");
                }
            }
            catch (ArgumentException ex)
            {
                Log.Error("Invalid settings provided for the specified printer");
            }
            catch (Exception e)
            {
                Log.Error("Printing " + title + " document already in progress");
            }
            finally
            {

            }
            return false;
        }

        /// <summary>
        /// Builds WebView2 print settings in inches from the millimetre fields, e.g. 80 mm becomes
        /// 3.1496. Orientation 1 or 3 swaps the two dimensions. If setting the custom size throws,
        /// the error is logged and the remaining settings are still applied. Margins are zero,
        /// scale is 1, copies is 1, and backgrounds, headers and footers are off.
        /// </summary>
        private Microsoft.Web.WebView2.Core.CoreWebView2PrintSettings GetSelectedPrinterPrintSettings(Microsoft.Web.WebView2.WinForms.WebView2 wvPrintPreview, string printerName, bool customPaperSize)
        {
            Microsoft.Web.WebView2.Core.CoreWebView2PrintSettings printSettings = null;
            printSettings = wvPrintPreview.CoreWebView2.Environment.CreatePrintSettings();
            printSettings.ShouldPrintBackgrounds = false;
            printSettings.ShouldPrintHeaderAndFooter = false;
            try
            {
                printSettings.MediaSize = Microsoft.Web.WebView2.Core.CoreWebView2PrintMediaSize.Custom;
                if (mOrientation == 1 || mOrientation == 3)
                {
                    printSettings.PageHeight = mPageWidth / 25.4F;
                    printSettings.PageWidth = mPageHeight / 25.4F;
                } else
                {
                    printSettings.PageWidth = mPageWidth/ 25.4F;
                    printSettings.PageHeight = mPageHeight / 25.4F;
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                Log.Info(message);
            }
            printSettings.Collation = Microsoft.Web.WebView2.Core.CoreWebView2PrintCollation.Default;
            printSettings.ColorMode = Microsoft.Web.WebView2.Core.CoreWebView2PrintColorMode.Default;
            printSettings.Copies = 1;
            printSettings.Duplex = Microsoft.Web.WebView2.Core.CoreWebView2PrintDuplex.Default;
            printSettings.HeaderTitle = "码尚标签打印";
            printSettings.MarginBottom = 0;
            printSettings.MarginLeft = 0;
            printSettings.MarginRight = 0;
            printSettings.MarginTop = 0;
            printSettings.ScaleFactor = 1;
            return printSettings;
        }

        private void ShowMessage(string message)
        {
            MessageBox.Show(message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// The message is a JSON string whose content is itself JSON, so it is decoded twice. Raw
        /// messages containing "main loaded" are ignored before decoding. Permission replies call
        /// into formPDF or formImage, which must already have been created by ShowFormPDF or
        /// ShowFormImage.
        /// </summary>
        private void webView2Cloud_WebMessageReceived(object sender, Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs e)
        {
            string message =e.WebMessageAsJson;
            if (e.WebMessageAsJson.IndexOf("main loaded")>=0)
            {
                return;
            }
            JsonElement root1 = JsonSerializer.Deserialize<JsonElement>(message);
            JsonElement root = JsonSerializer.Deserialize<JsonElement>(root1.GetString());
            var action = root.GetProperty("action").GetString();
            if (action == "AfterFormLoad")
            {
                return;
            } else if (action == "checkPDFPrintPermission")
            {
                bool result = root.GetProperty("result").GetBoolean();
                if (result)
                {
                    formPDF.PrintPDFDocument();
                } else
                {
                    formPDF.Hide();
                }
            } else if (action == "checkImagePrintPermission")
            {
                bool result = root.GetProperty("result").GetBoolean();
                if (result)
                {
                    formImage.PrintImageDocument();
                }
                else
                {
                    formImage.Hide();
                }
            }
        }

        private void webView2Cloud_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = false;
        }

        /// <summary>
        /// Marks every P key press as handled, with or without modifiers, since only KeyCode is
        /// checked.
        /// </summary>
        private void webView2Cloud_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.P )
            {
                e.Handled = true;
            }
        }

        private void webView2Cloud_Click(object sender, EventArgs e)
        {

        }

        private void FormCloudMain_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            Console.WriteLine(e.KeyCode);
        }

        private void FormCloudMain_KeyPress(object sender, KeyPressEventArgs e)
        {
            Console.WriteLine(e.KeyChar);
        }

        private void webView2Cloud_KeyPress(object sender, KeyPressEventArgs e)
        {
            System.Diagnostics.Debug.WriteLine(e.KeyChar);
        }

        /// <summary>
        /// lblLoading is a picture box holding the loading image, and lblLoading1 is the loading
        /// text. Both are hidden once a non-anonymous page finishes loading.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private WebView2 webView2Cloud;
        private WebView2 wvPrintPreview;
        private Label lblLoading1;
        private PictureBox lblLoading;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Controls are added with the loading picture and text first, so they sit in front of
        /// webView2Cloud. wvPrintPreview, added last, lies behind it and only serves as an
        /// off-screen renderer. The designer Source is replaced in FormMain_Load. KeyPreview lets
        /// the form's key handlers see keys before the focused control.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCloudMain));
            this.webView2Cloud = new WebView2();
            this.wvPrintPreview = new WebView2();
            this.lblLoading1 = new Label();
            this.lblLoading = new PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.webView2Cloud)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wvPrintPreview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLoading)).BeginInit();
            this.SuspendLayout();
            // 
            // webView2Cloud
            // 
            this.webView2Cloud.AllowExternalDrop = true;
            this.webView2Cloud.CreationProperties = null;
            this.webView2Cloud.DefaultBackgroundColor = Color.White;
            this.webView2Cloud.Dock = DockStyle.Fill;
            this.webView2Cloud.Location = new Point(0, 0);
            this.webView2Cloud.Margin = new Padding(1, 1, 1, 1);
            this.webView2Cloud.Name = "webView2Cloud";
            this.webView2Cloud.Size = new Size(1123, 681);
            this.webView2Cloud.Source = new Uri("http://print.example:7080/UI/project/aprint/html/login/dl.html", UriKind.Absolute);
            this.webView2Cloud.TabIndex = 0;
            this.webView2Cloud.ZoomFactor = 1D;
            this.webView2Cloud.CoreWebView2InitializationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs>(this.webView2Cloud_CoreWebView2InitializationCompleted);
            this.webView2Cloud.NavigationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.webView2Cloud_NavigationCompleted);
            this.webView2Cloud.WebMessageReceived += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2WebMessageReceivedEventArgs>(this.webView2Cloud_WebMessageReceived);
            this.webView2Cloud.Click += new EventHandler(this.webView2Cloud_Click);
            this.webView2Cloud.KeyDown += new KeyEventHandler(this.webView2Cloud_KeyDown);
            this.webView2Cloud.KeyPress += new KeyPressEventHandler(this.webView2Cloud_KeyPress);
            // 
            // wvPrintPreview
            // 
            this.wvPrintPreview.AllowExternalDrop = true;
            this.wvPrintPreview.CreationProperties = null;
            this.wvPrintPreview.DefaultBackgroundColor = Color.White;
            this.wvPrintPreview.Dock = DockStyle.Fill;
            this.wvPrintPreview.Location = new Point(0, 0);
            this.wvPrintPreview.Name = "wvPrintPreview";
            this.wvPrintPreview.Size = new Size(1123, 681);
            this.wvPrintPreview.TabIndex = 1;
            this.wvPrintPreview.ZoomFactor = 1D;
            this.wvPrintPreview.NavigationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.wvPrintPreview_NavigationCompleted);
            // 
            // lblLoading1
            // 
            this.lblLoading1.AutoSize = true;
            this.lblLoading1.BackColor = Color.Transparent;
            this.lblLoading1.Font = new Font("微软雅黑", 24F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.lblLoading1.Location = new Point(380, 191);
            this.lblLoading1.Name = "lblLoading1";
            this.lblLoading1.Size = new Size(454, 41);
            this.lblLoading1.TabIndex = 2;
            this.lblLoading1.Text = "正在为您打开软件，请稍候……";
            // 
            // lblLoading
            // 
            this.lblLoading.BackColor = Color.Transparent;
            this.lblLoading.Image = global::PrintWorker.Properties.Resources.loading1;
            this.lblLoading.Location = new Point(575, 291);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new Size(116, 124);
            this.lblLoading.SizeMode = PictureBoxSizeMode.CenterImage;
            this.lblLoading.TabIndex = 3;
            this.lblLoading.TabStop = false;
            // 
            // FormCloudMain
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(1123, 681);
            this.Controls.Add(this.lblLoading);
            this.Controls.Add(this.lblLoading1);
            this.Controls.Add(this.webView2Cloud);
            this.Controls.Add(this.wvPrintPreview);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new Padding(1, 1, 1, 1);
            this.Name = "FormCloudMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "码尚标签打印软件";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new EventHandler(this.FormMain_Load);
            this.KeyPress += new KeyPressEventHandler(this.FormCloudMain_KeyPress);
            this.PreviewKeyDown += new PreviewKeyDownEventHandler(this.FormCloudMain_PreviewKeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.webView2Cloud)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wvPrintPreview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lblLoading)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
