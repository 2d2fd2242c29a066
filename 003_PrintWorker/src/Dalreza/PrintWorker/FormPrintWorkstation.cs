/*
 * Hosts the main window of the print worker and runs its job loops, log view and preview browsers.
 * Load hooks the log sink, starts the local HTTP server and GuardService, then either enables
 * three job timers or opens the cloud or land window. Each job timer disables itself while it
 * handles at most one job from its pool and re-enables itself afterwards, even after an exception.
 * Log lines go through PushLog into fqLog and are copied into rtbLog by timerLog every 250 ms.
 * Preview and printer tabs hold WebView2 controls created blank ahead of time and claimed by name
 * through GetWebView and GetWebView2.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;

using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using BradeNex.Framework.Entity;

using PrintWorker.BarTender;
using PrintWorker.Cloud;
using PrintWorker.Config;
using PrintWorker.Job;
using PrintWorker.LabelSoftware;
using PrintWorker.Service;
using PrintWorker.Land;
using PrintWorker.VLabel;

using Microsoft.Web.WebView2.WinForms;

using Dalreza.Config;

using static PrintWorker.Config.ProjectConfig;

namespace Dalreza.PrintWorker
{
    public class FormPrintWorkstation : Form
    {
        private Assembly assembly;
        private HttpServer webServer = null;

        /// <summary>
        /// Receives every intercepted log line. The capacity is MAX, which is a const, so it can be
        /// used here before its own declaration. Its Count and ToString drive the refresh of
        /// rtbLog.
        /// </summary>
        readonly FixedQueue fqLog = new FixedQueue(MAX);
        const int MAX = 101;
        
        /// <summary>
        /// The fqLog.Count value last copied into rtbLog. TimerLog_Tick redraws only when Count has
        /// grown past this number. rtbLog_DoubleClick sets it back to zero.
        /// </summary>
        private int countLog = 0;

        private FormBarTenderMonitor frmBtMonitor = null;
        /// <summary>
        /// Holds a job already taken from JobPoolBT while the monitor form is still busy.
        /// timerJobBT_Tick tries this job before the pool, so it is neither dropped nor overtaken
        /// by newer jobs.
        /// </summary>
        private JobBT pendingJobBT = null;

        /// <summary>
        /// These are compared in WndProc. The arrival and removal cases both break, and both lead
        /// to the same USB printer refresh.
        /// </summary>
        const int WM_DEVICECHANGE = 537;
        const int DBT_DEVICEARRIVAL = 32768;
        const int DBT_DEVICEREMOVECOMPLETE = 32772;

        /// <summary>
        /// Message id handled in DefWndProc. Its LParam is read as a pointer to an ANSI string.
        /// </summary>
        private const int WM_TXT = 0x0060;
        private RichTextBox rtbLog;
        private MenuStrip menuMain;
        private StatusStrip statusStrip1;
        private ToolStripMenuItem 帮助ToolStripMenuItem;
        private TabPage tabActive = null;
        private ToolStripMenuItem mnuAbout;
        private ToolStripStatusLabel statusMessage;
        private NotifyIcon notifyIcon;
        private ToolStripMenuItem mnuConfig;
        private ContextMenuStrip menuNotifyRight;
        private ToolStripMenuItem mnuNotifyExit;
        private ToolStripMenuItem mnuRegister;
        private ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Timer TimerLisence;
        private ToolStripMenuItem mnuDebug;
        private ToolStripMenuItem mnuConfigClearCache;
        private Button button2;
        private TabControl tabMain;
        private TabPage tabPreview;
        private TabPage tabLog;
        private TabControl tabPreviewArray;
        private System.Windows.Forms.Timer timerResize;
        private Panel panelDebug;
        private CheckBox chkElementBgColorEmpty;
        private System.Windows.Forms.Timer timerLog;
        private System.Windows.Forms.Timer timerJobBT;
        private ToolStripStatusLabel statusPrintWorkerId;
        private ToolStripMenuItem mnuSetup;
        private TabPage tabALabel;
        private TabControl tabPrinters;
        private System.Windows.Forms.Timer timerJobNL;
        private System.Windows.Forms.Timer timerJobCS;

        /// <summary>
        /// Stays at 96 until Load reads the window's horizontal DPI.
        /// </summary>
        private float _screenDpi = 96f;
        private IContainer components = null;

        public float ScreenDPI { get { return _screenDpi; } }
        
        public FormPrintWorkstation()
        {
            InitializeComponent();

            // Turns off the cross-thread check for every control, so touching a control off the UI
            // thread does not raise InvalidOperationException.
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        private void FormPrintWorkstation_Load(object sender, EventArgs e)
        {
            // Registered first, so every later startup message also reaches fqLog and the log tab.
            Log.RegistLogInterceptor(new Log.LogInterceptor(PushLog));
            if (global::PrintWorker.Config.ProjectConfig.DEBUG)
            {
                Log.Info("调试模式开启");
            }            
            this.Text = "标签打印服务工作站" + " - always label print service workstation " + " " + "-  V" + global::PrintWorker.Config.ProjectConfig.VERSION;

            if (global::PrintWorker.Config.ProjectConfig.AUTO_HIDE_TO_TRAY)
            {
                this.Hide();
            }

            RefreshStatus();
            
            // Must be loaded before StartHttpServer runs below, because the assembly is passed to
            // HttpServer.Start.
            assembly = Assembly.LoadFrom(Application.ExecutablePath);
            
            chkElementBgColorEmpty.Checked = global::PrintWorker.Config.ProjectConfig.ELEMENT_BG_COLOR_EMPTY;
            chkElementBgColorEmpty.Visible = global::PrintWorker.Config.ProjectConfig.IS_DAVID_PC;
            button2.Visible = false;
            mnuDebug.Visible = global::PrintWorker.Config.ProjectConfig.IS_DAVID_PC;

            // Reading Handle forces the window handle to be created, even when the form was hidden
            // just above.
            Graphics g = Graphics.FromHwnd(this.Handle);
            _screenDpi = g.DpiX;

            global::PrintWorker.Config.ProjectConfig.WebView2Installed();//for test webview2 install

            //start http server.
            if (UtilString.NotEmpty(global::PrintWorker.Config.ProjectConfig.Prefix))
            {
                // The server is started only when Prefix is non-empty. HTTP_STARTED records
                // success so FormClosing stops webServer only when it actually started. Without a
                // prefix, webServer stays null.
                if (StartHttpServer())
                {
                    global::PrintWorker.Config.ProjectConfig.HTTP_STARTED = true;
                }
            }

            GuardService.Start();

            // Cloud and land modes leave the three local job timers disabled and open their own
            // main window instead.
            if (global::PrintWorker.Config.ProjectConfig.IS_CLOUD || global::PrintWorker.Config.ProjectConfig.IS_LAND)
            {

            }
            else
            {
                // The designer sets no Interval for these timers, so they tick at the WinForms
                // default of 100 ms.
                timerJobBT.Enabled = true;
                timerJobNL.Enabled = true;
                timerJobCS.Enabled = true;
            }

            if(global::PrintWorker.Config.ProjectConfig.IS_CLOUD)
            {
                FormCloudMain frmCloudMain = new FormCloudMain();
                frmCloudMain.Show();
            }
            else if(global::PrintWorker.Config.ProjectConfig.IS_LAND)
            {
                FormLandMain frm = new FormLandMain();
                frm.Show();
            }

            // Runs the licence check once right away rather than waiting for the first hourly
            // tick.
            TimerLicense_Tick(null, null);

            if (global::PrintWorker.Config.ProjectConfig.INSPECTOR_MODE)
            {
                // Paired with CloseAllLight and CloseHawk in FormClosing.
                Inspector.Restart();
            }
        }
        
        /// <summary>
        /// Intercepts three messages before default handling. A system shutdown query sets
        /// FLAG_SYSTEM_CLOSE, so FormClosing skips its confirmation, and stops GuardService early.
        /// A device change refreshes the USB printer list in cloud and land modes.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            int WM_QUERYENDSESSION = 0x0011;
            int WM_NCLBUTTONDBLCLK = 0x00A3; //标题栏左键双击
            if (message.Msg == WM_QUERYENDSESSION)
            {//系统正关闭
                global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                GuardService.Stop();
            }
            else if (message.Msg == WM_NCLBUTTONDBLCLK)
            {
                //标题栏双击 
                if (global::PrintWorker.Config.ProjectConfig.IS_LAND)
                {
                }
                // Returning before base.WndProc swallows the message, so a title-bar double-click
                // never maximizes or restores the window.
                return;
            }

            else if (message.Msg == WM_DEVICECHANGE)
            {
                switch ((int)message.WParam)
                {
                    case DBT_DEVICEARRIVAL:
                        break;
                    case DBT_DEVICEREMOVECOMPLETE:
                        break;
                }
                //这个地方更改打印列表之类的
                if(global::PrintWorker.Config.ProjectConfig.IS_CLOUD || global::PrintWorker.Config.ProjectConfig.IS_LAND)
                {
                    // Refreshes on every device-change message, whatever the WParam value.
                    global::PrintWorker.Cloud.CloudConfig.usb_print_list = global::PrintWorker.Controller.WebPrint.GetUSBPrinters();
                }
            }
            // The shutdown query and device-change messages still reach default processing after
            // the handling above.
            base.WndProc(ref message);
        }

        private void FormPrintWorkstation_FormClosing(object sender, FormClosingEventArgs e)
        {
            // DEBUG comes from the static import of ProjectConfig. A system shutdown or a debug
            // build closes without asking. Answering No cancels the close and leaves every service
            // running.
            if (!global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE && !DEBUG)
            {
                if (UtilMessage.ShowConfirm("确定要退出打印服务吗？") == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The first exception shows an error box and skips the remaining shutdown steps. The
            // window still closes, because e.Cancel stays false.
            try
            {
                GuardService.Stop();
                
                if (global::PrintWorker.Config.ProjectConfig.HTTP_STARTED)
                {
                    webServer.Stop();
                    global::PrintWorker.Config.ProjectConfig.HTTP_STARTED = false;
                }

                RawMonitorFactory.StopMonitor();
                PrinterMonitorFactory.StopMonitor();

                if (frmBtMonitor != null)
                {
                    // Shutdown runs before Close. The field is then cleared so a later BT job
                    // would create a fresh monitor form.
                    frmBtMonitor.Shutdown();
                    frmBtMonitor.Close();
                    frmBtMonitor = null;
                }

                if (global::PrintWorker.Config.ProjectConfig.INSPECTOR_MODE)
                {
                    Inspector.CloseAllLight();
                    Inspector.CloseHawk();
                }
            }
            catch(Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// When minimized with AUTO_HIDE_TO_TRAY set, the window disappears into the tray icon. Any
        /// other size change arms timerResize (200 ms). Arming a timer that is already enabled does
        /// nothing, so a burst of size events within that window produces one FormResize pass.
        /// </summary>
        private void FormPrintWorkstation_SizeChanged(object sender, EventArgs e)
        {
            // When window state changes
            if (WindowState == FormWindowState.Minimized)
            {
                if (global::PrintWorker.Config.ProjectConfig.AUTO_HIDE_TO_TRAY)
                {
                    this.Hide();
                }
            }
            else
            {
                timerResize.Enabled = true;
            }
        }

        private void TimerResize_Tick(object sender, System.EventArgs e)
        {
            timerResize.Enabled = false;
            FormResize();
        }

        private void FormResize()
        {
            // Treats the window as at least 600 by 480. For example, a width of 500 is laid out as
            // 600.
            int w = Math.Max(this.Width, 600); //600
            int h = Math.Max(this.Height, 480); //480
            
            // The target size is computed with the current Left and Top, before they are reset
            // below. If tabMain already has exactly that size, the whole layout pass is skipped.
            // For example, w = 1280 and Left = 0 gives ww = 1264.
            int ww = w - tabMain.Left * 2 - 16;
            int hh = h - tabMain.Top - statusStrip1.Height - 38;
            if (ww == tabMain.Width && hh == tabMain.Height)
            {
                return;
            }
            
            // The first pass shows the log tab at the end. Later passes return to whichever tab
            // the user had open, because the code below switches the selected tab while it sizes
            // each page.
            if (tabActive == null)
            {
                tabActive = tabLog;
            }
            else
            {
                tabActive = tabMain.SelectedTab;
            }
            tabMain.Top = menuMain.Height + 2;
            tabMain.Left = 0;
            tabMain.Width = w - tabMain.Left * 2 - 16;
            tabMain.Height = h - tabMain.Top - statusStrip1.Height - 38;

            if (global::PrintWorker.Config.ProjectConfig.IS_LAND)
            {
                tabMain.TabPages.Remove(tabPreview);
            }
            else
            {
                // Each page is selected before its child control is sized. At the end the tab
                // saved in tabActive is selected again.
                tabMain.SelectedTab = tabPreview;

                tabPreviewArray.Top = 8;
                tabPreviewArray.Left = 8;
                tabPreviewArray.Width = tabPreview.Width - tabPreviewArray.Left * 2;
                tabPreviewArray.Height = tabPreview.Height - tabPreviewArray.Top - 8;

                // Only the first layout pass creates the two preview tabs. Text is set before the
                // next AddBlankWebView call because that method adds a tab only when the last tab
                // has non-empty text. Without it, the ALabel tab would not be created.
                if (tabPreviewArray.TabCount == 0)
                {
                    TabPage tabDLabel = AddBlankWebView("DLabel");
                    tabDLabel.Text = "DLabel";
                    // This local variable hides the field tabALabel. The field is the outer page
                    // used further down.
                    TabPage tabALabel = AddBlankWebView("ALabel");
                    tabALabel.Text = "ALabel";
                }
            }
            if (global::PrintWorker.Config.ProjectConfig.IS_LAND)
            {
                tabMain.TabPages.Remove(tabALabel);
            }
            else
            {
                tabMain.SelectedTab = tabALabel;

                tabPrinters.Top = 8;
                tabPrinters.Left = 8;
                tabPrinters.Width = tabPreview.Width - tabPreviewArray.Left * 2;
                tabPrinters.Height = tabPreview.Height - tabPreviewArray.Top - 8;

                // AddBlankWebView2 stops at three blank tabs. The first pass creates three. A
                // later pass adds only enough to get back to three, for example one tab after a
                // single blank was claimed, with the other calls returning null.
                AddBlankWebView2();
                AddBlankWebView2();
                AddBlankWebView2();
            }
            // The log tab is sized last, and then the saved tab is selected again.
            tabMain.SelectedTab = tabLog;
            rtbLog.Top = 8;
            rtbLog.Left = 8;
            rtbLog.Width = tabLog.Width - rtbLog.Left * 2;
            rtbLog.Height = tabLog.Height - rtbLog.Top - 8;

            tabMain.SelectedTab = tabActive;

            panelDebug.Top = 0;
            // Centres the debug panel across the window and fits it into the band above tabMain.
            // For example, w = 1280 and a width of 356 gives Left = 462.
            panelDebug.Left = (w - panelDebug.Width) / 2;
            panelDebug.Height = tabMain.Top;

            button2.Top = panelDebug.Top;
            button2.Left = panelDebug.Left + panelDebug.Width;
        }

        private void mnuSetup_Click(object sender, EventArgs e)
        {
            FormSetup frm = new FormSetup();
            frm.ShowDialog();
        }

        /// <summary>
        /// Wired to mnuDebug in InitializeComponent.
        /// </summary>
        private void mnuConfigSystem_Click(object sender, EventArgs e)
        {
            FormConfig frm = new FormConfig();
            frm.ShowDialog();
        }

        /// <summary>
        /// Runs three cache clears, then asks the WebView2 in the first preview tab to clear its
        /// browsing data. Any failure is swallowed, for example when there are no tabs or
        /// CoreWebView2 is not yet initialised. The call is not awaited, so the completion log line
        /// can appear before that clearing finishes.
        /// </summary>
        private void mnuConfigClearCache_Click(object sender, EventArgs e)
        {
            //清除缓存
            CacheService.ClearCacheOnStart();
            CacheService.ClearDLabelTempletImageCache();
            CacheService.ClearCachedUrlFile();

            try
            {
                WebView2 webView = (WebView2)tabPreviewArray.Controls[0].Controls[0];
                webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
            }
            catch
            {

            }

            Log.Info("缓存清除完成。");
        }

        private void mnuRegister_Click(object sender, EventArgs e)
        {
            FormRegister frm = new FormRegister();
            frm.ShowDialog();
        }

        private void mnuAbout_Click(object sender, EventArgs e)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Print Worker\n\n");
            sb.Append("Copyright © 2003-2024, All Rights Reserved");
            MessageBox.Show(sb.ToString(), "About ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void mnuNotifyExit_Click(object sender, EventArgs e)
        {
            // Goes through FormPrintWorkstation_FormClosing, so the confirmation and the shutdown
            // steps still apply.
            this.Close();
        }
        
        private void rtbLog_DoubleClick(object sender, System.EventArgs e)
        {
            // Resetting countLog together with the queue lets the next pushed line trigger a
            // redraw again.
            countLog = 0;
            fqLog.Clear();
            rtbLog.Text = "";
        }

        private void notifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (this.Visible)
                {
                    this.Hide();
                }
                else
                {
                    // Restoring from the tray always maximizes the window, whatever its size was
                    // before it was hidden.
                    this.WindowState = FormWindowState.Maximized;
                    this.Visible = true;
                    this.Activate();
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                this.menuNotifyRight.Show();
            }
        }
        
        //启动HTTP服务
        private bool StartHttpServer()
        {
            // Static files are served from data\WebRoot under AppPath, for the single configured
            // prefix. The return value is Start's result. webServer is assigned even when Start
            // fails.
            string localPathDirectory = UtilFile.Combine(global::PrintWorker.Config.ProjectConfig.AppPath, @"data\WebRoot");
            List<string> prefixList = new List<string>();
            prefixList.Add(global::PrintWorker.Config.ProjectConfig.Prefix);
            this.webServer = new HttpServer();
            Log.Info(global::PrintWorker.Config.ProjectConfig.Prefix);
            return this.webServer.Start(prefixList, assembly, localPathDirectory);
        }

        private void TimerLog_Tick(object sender, System.EventArgs e)
        {
            // Rebuilds the whole text from the queue instead of appending to it, then moves the
            // caret to the end and scrolls there. Errors go to the console only.
            if (countLog < fqLog.Count)
            {
                try
                {
                    countLog = fqLog.Count;
                    rtbLog.Text = fqLog.ToString();
                    rtbLog.Select(rtbLog.TextLength, 0);//光标定位到文本最后
                    rtbLog.ScrollToCaret();//滚动到光标处
                    Application.DoEvents();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }
        
        /// <summary>
        /// Only stores the line and touches no control. logType is not used, so every level is
        /// stored. rtbLog is updated later by timerLog.
        /// </summary>
        private void PushLog(string logType, string logString)
        {
            try
            {
                fqLog.Push(logString);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// For a valid licence: zero or fewer days left logs an error on every hourly tick; 1 to 30
        /// days keeps the hourly checks going; more than 30 days stops the timer. For example, 45
        /// days stops it after the check made from Load. An invalid licence turns the status text
        /// of ProjectConfig.FormPW red.
        /// </summary>
        private void TimerLicense_Tick(object sender, System.EventArgs e)
        {
            if (Dalreza.Config.License.IS_VALID)
            {
                if (Dalreza.Config.License.EXP_DAYS <= 0)
                {
                    //授权已过期
                    Log.Error("软件授权已过期，请尽快更新授权。");
                }
                else if (Dalreza.Config.License.EXP_DAYS <= 30)
                {
                    //即将过期，继续定时检查。
                }
                else
                {
                    TimerLisence.Enabled = false;
                }
            }
            else
            {
                global::PrintWorker.Config.ProjectConfig.FormPW.statusMessage.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// 这里如果内部调用if... throw
        /// 可能会导致线程阻止，外部打印的发方会出现：【Ajax 调用接口时产生错误，ExceptionMessage=】
        /// 调用 UtilMessage.ShowError测试一下形成回归死锁。
        /// </summary>
        /// <param name="printName">打印名称</param>
        /// <returns></returns>
        public WebView2 GetWebView(string printName, global::PrintWorker.Templet.TempletDLabel templet)
        {          
            TabPage tabTarget;
            TabPage tabActive = null;
            try
            {
                if (!global::PrintWorker.Config.ProjectConfig.WebView2Installed())
                {
                    throw new Exception("缺少WebView2 Runtime，请安装。");
                }
                for (int i = 0; i < tabPreviewArray.TabPages.Count; i++)
                {
                    tabTarget = tabPreviewArray.TabPages[i];
                    if (tabTarget.Text == printName)
                    {
                        tabActive = tabTarget;
                        break;
                    }
                }
                if (tabActive == null)
                {
                    for (int i = 0; i < tabPreviewArray.TabPages.Count; i++)
                    {
                        if (tabPreviewArray.TabPages[i].Text.Equals(templet.Type))
                        {
                            tabActive = tabPreviewArray.TabPages[i];
                            tabActive.Text = printName;
                            break;
                        }
                    }

                    // A replacement blank is requested whether or not a blank was claimed above.
                    // It appears only when AddBlankWebView accepts it.
                    TabPage tabBlank = AddBlankWebView(templet.Type);
                    if (tabBlank != null)
                    {
                        tabBlank.Text = templet.Type;
                    }
                }

                tabPreviewArray.SelectedTab = tabActive;
                // Returns the first child of the page cast to WebView2, or null if that child is
                // something else.
                WebView2 webview = tabActive.Controls[0] as WebView2;
                return webview;
            }
            catch (Exception ex)
            {
                //必须throw,才会被网页景象Catch
                throw ex;
            }
        }

        /// <summary>
        /// Adds a tab only when there are no tabs yet or the last tab's text is non-empty, so at
        /// most one untitled tab waits at the end. For ALabel, every occurrence of DLabel in the
        /// URL is replaced. The result is null when nothing was added or creation failed; failures
        /// are logged.
        /// </summary>
        private TabPage AddBlankWebView(string type)
        {
            try
            {
                int num = tabPreviewArray.TabCount;
                if (num == 0 || !tabPreviewArray.TabPages[num - 1].Text.Equals(""))
                {
                    //只能保留一个空白标签，多余的空白标签则自动失效
                    string url = global::PrintWorker.Config.ProjectConfig.URL_PREVIEW_PW + "?v=" + global::PrintWorker.Config.ProjectConfig.UI_JS_VER;
                    if (type.Equals("ALabel"))
                    {
                        url = url.Replace("DLabel", "ALabel");
                    }
                    WebView2 webview = new WebView2
                    {
                        Source = new Uri(url, UriKind.Absolute),
                        Dock = DockStyle.Fill
                    };

                    TabPage tabPage = new TabPage();
                    // The new page is empty; callers set Text, and until they do this page counts
                    // as the untitled one.
                    tabPreviewArray.TabPages.Add(tabPage);
                    tabPage.Controls.Add(webview);
                    return tabPage;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return null;
        }

        public void RefreshStatus()
        {
            statusPrintWorkerId.Text = "站点编号：" + global::PrintWorker.Config.ProjectConfig.PRINT_WORKER_ID;
        }

        public void SetDebug(bool debug)
        {
            // Shows or hides the debug panel, which holds the element background checkbox.
            panelDebug.Visible = debug;
        }

        private void chkElementBgColorEmpty_CheckedChanged(object sender, EventArgs e)
        {
            // Writes the setting straight into the global config, so it applies from the next use
            // without saving.
            global::PrintWorker.Config.ProjectConfig.ELEMENT_BG_COLOR_EMPTY = chkElementBgColorEmpty.Checked;
        }

        /// <summary>
        /// Hidden at load. Reads config\share_folder.ini as a JSON array of objects with path, user
        /// and pass. Each entry is tried with connectState and the result is logged. Nothing
        /// happens when the file is absent.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            string path = "";
            string user = "";
            string pass = "";
            string file = UtilFile.Combine(global::PrintWorker.Config.ProjectConfig.AppPath, "\\config\\share_folder.ini");
            if (!File.Exists(file))
                return;
            string content = UtilFile.ReadFile(file, "UTF-8", "");
            HashMap[] dicts = JsonSerializer.Deserialize<HashMap[]>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            for (int i = 0; i < dicts.Length; i++)
            {
                HashMap dict = dicts[i];
                path = dict.GetString("path", "");
                user = dict.GetString("user", "");
                pass = dict.GetString("pass", "");
                if (connectState(path, user, pass))
                {
                    Log.Info("登录网络共享目录 " + path + " 成功");
                }
                else
                {
                    Log.Error("登录网络共享目录失败");
                }
            }
        }

        /// <summary>
        /// 执行net use命令尝试连接网络共享目录
        /// </summary>
        /// <returns>返回是否连接成功</returns>
        public static bool connectState(string path, string userName, string passWord)
        {
            bool Flag = false;
            
            using (Process proc = new Process())
            {
                try
                {
                    proc.StartInfo.FileName = "net.exe";
                    proc.StartInfo.Arguments = "use " + QuoteArgument(path) + " " + QuoteArgument(passWord) + " /user:" + QuoteArgument(userName);
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardInput = true;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.RedirectStandardError = true;
                    proc.StartInfo.CreateNoWindow = true;

                    proc.Start();
                    proc.StandardInput.Close();

                    while (!proc.HasExited)
                    {
                        proc.WaitForExit(1000);
                    }

                    string errormsg = proc.StandardError.ReadToEnd();
                    proc.StandardError.Close();
                    if (string.IsNullOrEmpty(errormsg))
                    {
                        // connect succcessed
                        Flag = true;
                    }
                    else
                    {
                        throw new Exception(errormsg);
                    }
                }

                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    proc.Close();
                    proc.Dispose();
                }
            }
            return Flag;
        }

        /// <summary>
        /// Wraps the value in double quotes, treating null as empty. A trailing backslash is
        /// doubled so it cannot escape the closing quote, and embedded quotes become \". For
        /// example, \\srv\share\ becomes "\\srv\share\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null) value = "";
            if (value.EndsWith("\\")) value += "\\";
            return "\"" + value.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Title that marks a printer tab whose WebView2 has not yet been claimed by a printer.
        /// </summary>
        private static string ALabelBlankTabName = "ALabel_BLANK";
        /// <summary>
        /// Returns the WebView2 of the tab titled printerName. Otherwise it claims the first blank
        /// tab, renames it and requests a replacement blank. If no tab has the blank title, the
        /// loop ends on the last tab, and that tab is renamed. With no tabs at all, it only creates
        /// a blank tab and returns null, so the caller gets a view on a later call.
        /// </summary>
        public WebView2 GetWebView2(string printerName)
        {
            TabPage tabTarget;
            TabPage tabActive = null;
            for (int i = 0; i < tabPrinters.TabPages.Count; i++)
            {
                tabTarget = tabPrinters.TabPages[i];
                if (tabTarget.Text == printerName)
                {
                    tabActive = tabTarget;
                    break;
                }
            }
            if (tabActive == null)
            {
                int num = tabPrinters.TabCount;
                if (num == 0)
                {
                    AddBlankWebView2();
                    return null;
                }
                tabTarget = tabPrinters.TabPages[num - 1];
                
                for(int j=0;j< tabPrinters.TabPages.Count; j++)
                {
                    tabTarget = tabPrinters.TabPages[j];
                    if (UtilString.Equals(tabTarget.Text, ALabelBlankTabName))
                    {
                        break;
                    }
                }
                
                tabActive = tabTarget;
                tabActive.Text = printerName;
                tabActive.Select();
                AddBlankWebView2();
            }
            tabPrinters.SelectedTab = tabActive;
            WebView2 webview = tabActive.Controls[0] as WebView2;
            return webview;
        }
        private TabPage AddBlankWebView2()
        {
            // The query string is the current time to the second, so each new blank tab asks for a
            // fresh copy of the page.
            string url = global::PrintWorker.Config.ProjectConfig.URL_PREVIEW_ALABEL + "?v=" + DateTime.Now.ToString("yyyyMMddHHmmss");
            try
            {
                int countBlank = 0;
                for (int j = 0; j < tabPrinters.TabPages.Count; j++)
                {
                    if (tabPrinters.TabPages[j].Text.Equals(ALabelBlankTabName))
                    {
                        countBlank++;
                    }
                }
                // Keeps at most three unclaimed printer tabs. At three, it returns null without
                // adding one.
                if(countBlank < 3)
                {
                    WebView2 webview = new WebView2();
                    webview.Source = new Uri(url, UriKind.Absolute);
                    webview.Dock = DockStyle.Fill;

                    TabPage tabPage = new TabPage();
                    tabPage.Text = ALabelBlankTabName;
                    tabPrinters.TabPages.Add(tabPage);
                    tabPage.Controls.Add(webview);
                    return tabPage;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return null;
        }

        private void timerJobBT_Tick(object sender, EventArgs e)
        {
            try
            {
                // The timer stays off while the tick runs and is re-enabled on every path,
                // including after an exception.
                timerJobBT.Enabled = false;
                if (pendingJobBT != null || JobPoolBT.Count > 0)
                {
                    // If the environment is not ready, the tick returns before dequeuing, so the
                    // job stays in the pool for the next tick.
                    if (!global::PrintWorker.BarTender.BarTenderService.BarTenderEnvReady)
                    {
                        timerJobBT.Enabled = true;
                        return;
                    }
                    // A held job goes before the pool, so order is kept while the monitor is busy.
                    JobBT job = pendingJobBT ?? JobPoolBT.GetJobBT();
                    // A job without a template is printed directly from its dictionary. A job with
                    // a template goes through the monitor form, which is created on first use.
                    if (job.Templet == null)
                    {
                        global::PrintWorker.BarTender.BarTenderService.PrintLabel(job.GetDictionary());
                    }
                    else
                    {
                        if (frmBtMonitor == null)
                        {
                            frmBtMonitor = new FormBarTenderMonitor();
                        }
                        frmBtMonitor.ReShow();
                        if (frmBtMonitor.FLAG_RUNNING)
                        {
                            // Logs the queued message only the first time a given job is held, not
                            // on every retry tick.
                            if (pendingJobBT != job)
                            {
                                Log.Info("上一个打印任务正在执行中，当前任务排队中...");
                            }
                            pendingJobBT = job;
                            timerJobBT.Enabled = true;
                            return;
                        }
                        else
                        {
                            // The held slot is cleared before PrintJob, so a job that throws there
                            // is logged and not retried.
                            pendingJobBT = null;
                            frmBtMonitor.PrintJob(job);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            timerJobBT.Enabled = true;
        }

        private void timerJobNL_Tick(object sender, EventArgs e)
        {
            try
            {
                timerJobNL.Enabled = false;
                // Takes one job per tick. The printerName entry chooses the path: the two base64
                // targets return a PNG, the two PDF targets return a PDF, and any other name
                // prints. For the first two paths, the bytes are base64-encoded into a one-item
                // list for JobStatus.JobImage before the job is marked finished.
                if (JobPoolNL.Count > 0)
                {
                    JobNL job = JobPoolNL.GetJobNL();
                    // The dictionary must contain printerName. A missing key is caught and logged
                    // after the job has already left the pool.
                    string what = job.GetDictionary()["printerName"].ToString();
                    if (what.Equals(MasoPrintToBase64) || what.Equals(MasoPrintToBase64_1))
                    {
                        byte[] bytes = NLPrintService.GetPng(job.GetDictionary(), 1);
                        List<string> list = new List<string>();
                        list.Add(Convert.ToBase64String(bytes));
                        JobStatus.JobImage(job.Id, list);
                        JobStatus.JobFinished(job.Id);
                    }
                    else if (what.Equals(MasoPrintToPDF) || what.Equals(MasoPrintToPDF_1))
                    {
                        byte[] bytes = NLPrintService.PrintPDF(job.GetDictionary());
                        List<string> list = new List<string>();
                        list.Add(Convert.ToBase64String(bytes));
                        JobStatus.JobImage(job.Id, list);
                        JobStatus.JobFinished(job.Id);
                    }
                    else
                    {
                        NLPrintService.PrintLabel(job.GetDictionary());
                    }
                    Log.Info("NiceLabel打印完成，JobId=" + job.Id);
                    JobNL jobPrint = job;
                    // A result is uploaded only for jobs with a positive TaskID. Non-empty
                    // ErrorMessage sends code -1 with that message; otherwise it sends code 1 with
                    // an empty message. The server's reply is not inspected.
                    if (job.TaskID > 0)
                    {
                        HashMap paramsUp = new HashMap {
                            {"action", "uploadPrintResult"},
                            {"tenantId", TENANT_ID},
                            {"printWorkerId", global::PrintWorker.Config.ProjectConfig.PRINT_WORKER_ID},
                            {"taskId", jobPrint.TaskID},
                            {"userPk", jobPrint.UserPK},
                            {"printId", jobPrint.PrintID},
                            {"printerName", jobPrint.PrinterName},
                            {"deviceDigest", Dalreza.Config.License.DEVICE_DIGEST}
                        };
                        if (jobPrint.ErrorMessage.Length > 0)
                        {
                            paramsUp.Add("printResultCode", -1);
                            paramsUp.Add("printResultMessage", jobPrint.ErrorMessage);
                        }
                        else
                        {
                            paramsUp.Add("printResultCode", 1);
                            paramsUp.Add("printResultMessage", "");
                        }
                        string svName = "cloud";
                        // IndexOf must be above 0, so "/aups/" at position 0 does not count. A
                        // server URL containing "/aups/" posts to BradeNexSV +
                        // "/aups/api/print/pdf/uploadPrintResult". Any other URL posts to the same
                        // path under "/cloud/".
                        if (URL_WS_SERVER.IndexOf("/aups/") > 0)
                        {
                            svName = "aups";
                        }
                        string upload_url = BradeNexSV + "/" + svName + "/api/print/pdf/uploadPrintResult";
                        HashMap result = UtilAjax.Post(upload_url, paramsUp);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            timerJobNL.Enabled = true;
        }

        private void timerJobCS_Tick(object sender, EventArgs e)
        {
            try
            {
                timerJobCS.Enabled = false;
                // Same single-job pattern as timerJobNL_Tick, but every job is printed through
                // CSPrintService, with no virtual printer targets and no result upload.
                if (JobPoolCS.Count > 0)
                {
                    JobCS job = JobPoolCS.GetJobCS();
                    CSPrintService.PrintLabel(job.GetDictionary());
                    Log.Info("NiceLabel打印完成，JobId=" + job.Id);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            timerJobCS.Enabled = true;
        }

        /// <summary>
        /// Last WM_TXT string that began with five asterisks. The public property can also
        /// overwrite it.
        /// </summary>
        string _variHIeResult = "";

        public string VariHIeResult { get { return _variHIeResult; } set { _variHIeResult = value; } }

        /// <summary>
        /// Each WM_TXT message has its LParam read as an ANSI string and written to the console.
        /// Only strings starting with five asterisks are kept in _variHIeResult. Every message,
        /// including WM_TXT, still goes on to base.DefWndProc.
        /// </summary>
        protected override void DefWndProc(ref Message m)
        {
            String st; int msgId;
            msgId = m.Msg;
            switch (msgId)
            {
                case WM_TXT:
                    st = Marshal.PtrToStringAnsi(m.LParam);
                    Console.WriteLine(st);
                    if (st.StartsWith("*****"))
                    {
                        _variHIeResult = st;
                    }
                    break;

            }
            base.DefWndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. FormResize later recomputes the positions and sizes of tabMain, the
        /// nested tab controls, rtbLog and panelDebug. timerLog (250 ms) and TimerLisence (3600000
        /// ms, one hour) start enabled. The three job timers are wired here but stay off until Load
        /// enables them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrintWorkstation));
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.mnuConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSetup = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDebug = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuConfigClearCache = new System.Windows.Forms.ToolStripMenuItem();
            this.帮助ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRegister = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusPrintWorkerId = new System.Windows.Forms.ToolStripStatusLabel();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.menuNotifyRight = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuNotifyExit = new System.Windows.Forms.ToolStripMenuItem();
            this.TimerLisence = new System.Windows.Forms.Timer(this.components);
            this.button2 = new System.Windows.Forms.Button();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.tabPreview = new System.Windows.Forms.TabPage();
            this.tabPreviewArray = new System.Windows.Forms.TabControl();
            this.tabLog = new System.Windows.Forms.TabPage();
            this.tabALabel = new System.Windows.Forms.TabPage();
            this.tabPrinters = new System.Windows.Forms.TabControl();
            this.timerResize = new System.Windows.Forms.Timer(this.components);
            this.panelDebug = new System.Windows.Forms.Panel();
            this.chkElementBgColorEmpty = new System.Windows.Forms.CheckBox();
            this.timerLog = new System.Windows.Forms.Timer(this.components);
            this.timerJobBT = new System.Windows.Forms.Timer(this.components);
            this.timerJobNL = new System.Windows.Forms.Timer(this.components);
            this.timerJobCS = new System.Windows.Forms.Timer(this.components);
            this.menuMain.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuNotifyRight.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabPreview.SuspendLayout();
            this.tabLog.SuspendLayout();
            this.tabALabel.SuspendLayout();
            this.panelDebug.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtbLog
            // 
            this.rtbLog.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rtbLog.Location = new System.Drawing.Point(42, 51);
            this.rtbLog.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.rtbLog.Name = "rtbLog";
            this.rtbLog.Size = new System.Drawing.Size(388, 88);
            this.rtbLog.TabIndex = 9;
            this.rtbLog.TabStop = false;
            this.rtbLog.Text = "rtbLog";
            this.rtbLog.DoubleClick += new System.EventHandler(this.rtbLog_DoubleClick);
            // 
            // menuMain
            // 
            this.menuMain.GripMargin = new System.Windows.Forms.Padding(2, 2, 0, 2);
            this.menuMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuConfig,
            this.帮助ToolStripMenuItem});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Padding = new System.Windows.Forms.Padding(8, 3, 0, 3);
            this.menuMain.Size = new System.Drawing.Size(1280, 34);
            this.menuMain.TabIndex = 10;
            this.menuMain.Text = "menuStrip1";
            // 
            // mnuConfig
            // 
            this.mnuConfig.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSetup,
            this.mnuDebug,
            this.mnuConfigClearCache});
            this.mnuConfig.Name = "mnuConfig";
            this.mnuConfig.Size = new System.Drawing.Size(86, 28);
            this.mnuConfig.Text = "配置(&C)";
            // 
            // mnuSetup
            // 
            this.mnuSetup.Name = "mnuSetup";
            this.mnuSetup.Size = new System.Drawing.Size(182, 34);
            this.mnuSetup.Text = "系统配置";
            this.mnuSetup.Click += new System.EventHandler(this.mnuSetup_Click);
            // 
            // mnuDebug
            // 
            this.mnuDebug.Name = "mnuDebug";
            this.mnuDebug.Size = new System.Drawing.Size(182, 34);
            this.mnuDebug.Text = "调试配置";
            this.mnuDebug.Click += new System.EventHandler(this.mnuConfigSystem_Click);
            // 
            // mnuConfigClearCache
            // 
            this.mnuConfigClearCache.Name = "mnuConfigClearCache";
            this.mnuConfigClearCache.Size = new System.Drawing.Size(182, 34);
            this.mnuConfigClearCache.Text = "清除缓存";
            this.mnuConfigClearCache.Click += new System.EventHandler(this.mnuConfigClearCache_Click);
            // 
            // 帮助ToolStripMenuItem
            // 
            this.帮助ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRegister,
            this.toolStripSeparator1,
            this.mnuAbout});
            this.帮助ToolStripMenuItem.Name = "帮助ToolStripMenuItem";
            this.帮助ToolStripMenuItem.Size = new System.Drawing.Size(88, 28);
            this.帮助ToolStripMenuItem.Text = "帮助(&H)";
            // 
            // mnuRegister
            // 
            this.mnuRegister.Name = "mnuRegister";
            this.mnuRegister.Size = new System.Drawing.Size(146, 34);
            this.mnuRegister.Text = "注册";
            this.mnuRegister.Click += new System.EventHandler(this.mnuRegister_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(143, 6);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(146, 34);
            this.mnuAbout.Text = "关于";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusMessage,
            this.statusPrintWorkerId});
            this.statusStrip1.Location = new System.Drawing.Point(0, 619);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(2, 0, 20, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1280, 32);
            this.statusStrip1.TabIndex = 11;
            this.statusStrip1.Text = "呵呵呵呵";
            // 
            // statusMessage
            // 
            this.statusMessage.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.statusMessage.ForeColor = System.Drawing.Color.Green;
            this.statusMessage.Name = "statusMessage";
            this.statusMessage.Size = new System.Drawing.Size(1172, 25);
            this.statusMessage.Spring = true;
            this.statusMessage.Text = "running ...";
            this.statusMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusPrintWorkerId
            // 
            this.statusPrintWorkerId.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.statusPrintWorkerId.Name = "statusPrintWorkerId";
            this.statusPrintWorkerId.Size = new System.Drawing.Size(86, 25);
            this.statusPrintWorkerId.Text = "工作站ID";
            this.statusPrintWorkerId.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.menuNotifyRight;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "标签打印服务工作站";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            // 
            // menuNotifyRight
            // 
            this.menuNotifyRight.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuNotifyRight.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNotifyExit});
            this.menuNotifyRight.Name = "contextMenuStrip1";
            this.menuNotifyRight.Size = new System.Drawing.Size(141, 34);
            // 
            // mnuNotifyExit
            // 
            this.mnuNotifyExit.Name = "mnuNotifyExit";
            this.mnuNotifyExit.Size = new System.Drawing.Size(140, 30);
            this.mnuNotifyExit.Text = "退出(&X)";
            this.mnuNotifyExit.Click += new System.EventHandler(this.mnuNotifyExit_Click);
            // 
            // TimerLisence
            // 
            this.TimerLisence.Enabled = true;
            this.TimerLisence.Interval = 3600000;
            this.TimerLisence.Tick += new System.EventHandler(this.TimerLicense_Tick);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(846, 180);
            this.button2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(164, 87);
            this.button2.TabIndex = 15;
            this.button2.Text = "button2";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.tabPreview);
            this.tabMain.Controls.Add(this.tabLog);
            this.tabMain.Controls.Add(this.tabALabel);
            this.tabMain.Location = new System.Drawing.Point(15, 50);
            this.tabMain.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.Size = new System.Drawing.Size(789, 480);
            this.tabMain.TabIndex = 16;
            // 
            // tabPreview
            // 
            this.tabPreview.Controls.Add(this.tabPreviewArray);
            this.tabPreview.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tabPreview.Location = new System.Drawing.Point(4, 37);
            this.tabPreview.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPreview.Name = "tabPreview";
            this.tabPreview.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPreview.Size = new System.Drawing.Size(781, 439);
            this.tabPreview.TabIndex = 0;
            this.tabPreview.Text = "标签预览";
            this.tabPreview.UseVisualStyleBackColor = true;
            // 
            // tabPreviewArray
            // 
            this.tabPreviewArray.Location = new System.Drawing.Point(56, 54);
            this.tabPreviewArray.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPreviewArray.Multiline = true;
            this.tabPreviewArray.Name = "tabPreviewArray";
            this.tabPreviewArray.SelectedIndex = 0;
            this.tabPreviewArray.Size = new System.Drawing.Size(274, 171);
            this.tabPreviewArray.TabIndex = 0;
            // 
            // tabLog
            // 
            this.tabLog.Controls.Add(this.rtbLog);
            this.tabLog.Location = new System.Drawing.Point(4, 37);
            this.tabLog.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabLog.Name = "tabLog";
            this.tabLog.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabLog.Size = new System.Drawing.Size(781, 439);
            this.tabLog.TabIndex = 1;
            this.tabLog.Text = "日志监控";
            this.tabLog.UseVisualStyleBackColor = true;
            // 
            // tabALabel
            // 
            this.tabALabel.Controls.Add(this.tabPrinters);
            this.tabALabel.Location = new System.Drawing.Point(4, 37);
            this.tabALabel.Name = "tabALabel";
            this.tabALabel.Padding = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.tabALabel.Size = new System.Drawing.Size(781, 439);
            this.tabALabel.TabIndex = 2;
            this.tabALabel.Text = "打印任务监控";
            this.tabALabel.UseVisualStyleBackColor = true;
            // 
            // tabPrinters
            // 
            this.tabPrinters.Location = new System.Drawing.Point(165, 93);
            this.tabPrinters.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPrinters.Multiline = true;
            this.tabPrinters.Name = "tabPrinters";
            this.tabPrinters.SelectedIndex = 0;
            this.tabPrinters.Size = new System.Drawing.Size(274, 171);
            this.tabPrinters.TabIndex = 1;
            // 
            // timerResize
            // 
            this.timerResize.Interval = 200;
            this.timerResize.Tick += new System.EventHandler(this.TimerResize_Tick);
            // 
            // panelDebug
            // 
            this.panelDebug.Controls.Add(this.chkElementBgColorEmpty);
            this.panelDebug.Location = new System.Drawing.Point(846, 84);
            this.panelDebug.Name = "panelDebug";
            this.panelDebug.Size = new System.Drawing.Size(356, 69);
            this.panelDebug.TabIndex = 17;
            // 
            // chkElementBgColorEmpty
            // 
            this.chkElementBgColorEmpty.AutoSize = true;
            this.chkElementBgColorEmpty.Location = new System.Drawing.Point(3, 3);
            this.chkElementBgColorEmpty.Name = "chkElementBgColorEmpty";
            this.chkElementBgColorEmpty.Size = new System.Drawing.Size(164, 32);
            this.chkElementBgColorEmpty.TabIndex = 12;
            this.chkElementBgColorEmpty.Text = "元素背景透明";
            this.chkElementBgColorEmpty.UseVisualStyleBackColor = true;
            this.chkElementBgColorEmpty.CheckedChanged += new System.EventHandler(this.chkElementBgColorEmpty_CheckedChanged);
            // 
            // timerLog
            // 
            this.timerLog.Enabled = true;
            this.timerLog.Interval = 250;
            this.timerLog.Tick += new System.EventHandler(this.TimerLog_Tick);
            // 
            // timerJobBT
            // 
            this.timerJobBT.Tick += new System.EventHandler(this.timerJobBT_Tick);
            // 
            // timerJobNL
            // 
            this.timerJobNL.Tick += new System.EventHandler(this.timerJobNL_Tick);
            // 
            // timerJobCS
            // 
            this.timerJobCS.Tick += new System.EventHandler(this.timerJobCS_Tick);
            // 
            // FormPrintWorkstation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1280, 651);
            this.Controls.Add(this.panelDebug);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.menuMain);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.tabMain);
            this.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuMain;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "FormPrintWorkstation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Print Workstation";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPrintWorkstation_FormClosing);
            this.Load += new System.EventHandler(this.FormPrintWorkstation_Load);
            this.SizeChanged += new System.EventHandler(this.FormPrintWorkstation_SizeChanged);
            this.menuMain.ResumeLayout(false);
            this.menuMain.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.menuNotifyRight.ResumeLayout(false);
            this.tabMain.ResumeLayout(false);
            this.tabPreview.ResumeLayout(false);
            this.tabLog.ResumeLayout(false);
            this.tabALabel.ResumeLayout(false);
            this.panelDebug.ResumeLayout(false);
            this.panelDebug.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
