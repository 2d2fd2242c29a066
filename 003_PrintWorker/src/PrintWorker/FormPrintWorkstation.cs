/*
 * Main window of the print workstation. On Load it hooks the logger into fqLog and a daily log
 * file, then reads ProjectConfig mode flags to decide which job timers, printer-state uploads,
 * inspector calls, heartbeat, local HTTP server and child window to start. Each job timer disables
 * itself, takes at most one job from its pool, and re-enables itself, so one tick's work ends
 * before the next begins. Two tab controls hold pooled WebView2 pages: GetWebView and GetWebView2
 * claim a spare page by renaming its tab to the job or printer name, then add a fresh spare.
 * Closing stops the file watcher, heartbeat, monitor form and inspector lights in a fixed order.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.Json;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Net.Http;
using System.Printing;

using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

using BradeNex.Framework.Entity;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Dalreza.Config;

using PrintWorker.BarTender;
using PrintWorker.Config;
using PrintWorker.Cloud;
using PrintWorker.Land;

using PrintWorker.Service;
using PrintWorker.Templet;
using PrintWorker.PrintWorker;
using PrintWorker.Job;
using PrintWorker.LabelSoftware;
using PrintWorker.VLabel;

namespace PrintWorker
{
    public partial class FormPrintWorkstation : Form
    {
        /// <summary>
        /// 状态监控显示载入文本总行数
        /// </summary>
        private const int MAX = 101;

        /// <summary>
        /// Holds recent log lines. The FixedQueue is built with MAX as its size. PushLog adds to it
        /// from the Log interceptor, TimerLog_Tick writes its whole text into rtbLog, and
        /// rtbLog_DoubleClick empties it.
        /// </summary>
        private readonly FixedQueue fqLog = new FixedQueue(MAX);

        /// <summary>
        /// 日志序号计数
        /// </summary>
        private int countLog = 0;

        /// <summary>
        /// BarTender 的事件监控器
        /// </summary>
        private FormBarTenderMonitor frmBtMonitor;

        /// <summary>
        /// 程序启动时，被激活的标签。
        /// 程序启动时，日志输出窗口为激活（起始位置）的标签
        /// </summary>
        private System.Windows.Forms.TabPage tabActive = null;

        /// <summary>
        /// Set to true by the CoreWebView2InitializationCompleted handler that AddBlankWebView2
        /// attaches. In the default mode (not Land, Cloud, embedded or ClearScript), Load loops on
        /// this flag before it starts the heartbeat and the HTTP server.
        /// </summary>
        private bool mWebview2Ready = false;

        /// <summary>
        /// Created together with the main form. Only tmrHawk_Tick shows or hides it, based on
        /// ShowHawk.
        /// </summary>
        public FormHawk frmHawk = new FormHawk();

        /// <summary>
        /// 标志是否已经显示FrmHawk(鹰眼)
        /// </summary>
        private bool _showHawk = false;
        /// <summary>
        /// Setting true also turns on tmrHawk, so the next tick shows frmHawk. Setting false leaves
        /// the timer alone. If the timer is already running, its next tick hides frmHawk and
        /// minimizes the main window.
        /// </summary>
        public bool ShowHawk
        {
            get { return _showHawk; }
            set
            {
                _showHawk = value;
                //显示配置
                if (value)
                {
                    this.tmrHawk.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Stays at 96 until Load reads DpiX from a Graphics object made on this window's handle.
        /// </summary>
        private float _screenDpi = 96.0f;
        public float ScreenDPI
        {
            get
            {
                return _screenDpi;
            }
        }

        /// <summary>
        /// 主窗体构造器
        /// </summary>
        public FormPrintWorkstation()
        {
            InitializeComponent();

            // Turns off the WinForms cross-thread check for every control in the process. Handlers
            // that run off the UI thread can then set control properties such as rtbLog.Text
            // without an InvalidOperationException.
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        /// <summary>
        /// 主窗体关闭前事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void FormPrintWorkstation_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The confirmation prompt is skipped when a system-initiated close is flagged or in
            // DEBUG. Answering No cancels the close and returns before any cleanup, so nothing is
            // stopped.
            if (!ProjectConfig.FLAG_SYSTEM_CLOSE && !ProjectConfig.DEBUG)
            {
                if (UtilMessage.ShowConfirm("确定要退出" + ProjectConfig.APP_TEXT + "吗？") == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // The file watcher is turned off first so watch_Changed gets no new events. Then the
            // heartbeat stops and the monitor form is shut down and released. Any exception is
            // shown to the user, but e.Cancel stays false, so the form still closes.
            try
            {
                watch.EnableRaisingEvents = false;
                GuardService.Stop();

                if (frmBtMonitor != null)
                {
                    frmBtMonitor.Shutdown();
                    frmBtMonitor.Close();
                    frmBtMonitor = null;
                }

                if (ProjectConfig.INSPECTOR_MODE)
                {
                    // Uses the same port test as Load. "30000" selects the Inspector calls. Any
                    // other value uses InspectorHawk, which is unregistered before its lights are
                    // closed.
                    if (ProjectConfig.INSPECTOR_SERVER_PORT == "30000")
                    {
                        Inspector.CloseAllLight();
                        Inspector.CloseHawk();
                    }
                    else
                    {
                        InspectorHawk.Unregister();
                        InspectorHawk.CloseAllLight();
                    }
                }
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 主窗体大小调整事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void FormPrintWorkstation_SizeChanged(object sender, EventArgs e)
        {
            // Minimizing hides the window only when AUTO_HIDE_TO_TRAY is set. Every other state
            // change only turns on timerResize. Several size events that arrive before its tick
            // therefore lead to a single FormResize.
            if (this.WindowState == FormWindowState.Minimized)
            {
                if (ProjectConfig.AUTO_HIDE_TO_TRAY)
                {
                    this.Hide();
                }
            }
            else
                this.timerResize.Enabled = true;
        }

        /// <summary>
        /// 主窗体载入完成事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void FormPrintWorkstation_Load(object sender, EventArgs e)
        {
            // Registered before anything else in Load logs, so startup messages, including the
            // debug-mode line, reach fqLog and the daily file.
            Log.RegistLogInterceptor(PushLog);

            if (ProjectConfig.DEBUG)
            {
                global::BradeNex.Framework.Util.Log.Info("调试模式开启");
            }

            //主窗体标题
            this.Text = global::PrintWorker.Config.ProjectConfig.APP_TITLE;

            //托盘图标鼠标悬扶时的提示文字
            notifyIcon.Text = global::PrintWorker.Config.ProjectConfig.APP_TEXT;

            //激活时隐藏到托盘
            if (global::PrintWorker.Config.ProjectConfig.AUTO_HIDE_TO_TRAY)
            {
                // Hides the window during startup when AUTO_HIDE_TO_TRAY is set. A left click on
                // the tray icon or a click on its balloon shows it again, maximized.
                this.Hide();
            }

            RefreshStatus();

            chkElementBgColorEmpty.Checked = ProjectConfig.ELEMENT_BG_COLOR_EMPTY;

            button2.Visible = false;

            mnuDebug.Visible = ProjectConfig.IS_DAVID_PC;

            //获取默认 Graphics
            Graphics graphics = Graphics.FromHwnd(this.Handle);
            //获取默认 DPI,通过Graphics 对象绘制文本、图像等，使用的 DPI 与绘制对象一致。
            _screenDpi = graphics.DpiX;

            if (!ProjectConfig.IS_EMBEDDED && !ProjectConfig.ClearScript)
            {
                ProjectConfig.WebView2Installed();
            }

            //启动打印任务监听器
            if (ProjectConfig.IS_PW)
            {
                // The three job timers only run in IS_PW mode. Each one drains its own pool, one
                // job per tick.
                timerJobBT.Enabled = true;
                timerJobNL.Enabled = true;
                timerJobCS.Enabled = true;
            }

            // 10 × 60 × 1000 = 600000 ms, so printer states are uploaded every ten minutes. The
            // version is uploaded once, right here at startup.
            timerPrinterState.Interval = 10 * 60 * 1000;
            timerPrinterState.Enabled = true;
            UploadPrintWorkerVersion();

            //启动鹰眼监控
            if (ProjectConfig.INSPECTOR_MODE)
            {
                // With port "30000" only Inspector.Restart is called. Otherwise tmrHawk is also
                // turned on, so ShowHawk changes take effect, and InspectorHawk is restarted.
                if (ProjectConfig.INSPECTOR_SERVER_PORT == "30000")
                {
                    Inspector.Restart();
                }
                else
                {
                    tmrHawk.Enabled = true;
                    InspectorHawk.Restart();
                }
            }

            // Land mode starts only the HTTP server. Cloud, embedded and ClearScript modes also
            // start the heartbeat. The default mode waits for a WebView2 page before doing both.
            if (ProjectConfig.IS_LAND)
            {
                //启动HTTP监听（仅本机），供Land页面调用
                HttpServer.StartWebServer();
            }
            else if (ProjectConfig.IS_CLOUD || ProjectConfig.IS_EMBEDDED || ProjectConfig.ClearScript)
            {
                //启动心跳
                GuardService.Start();
                //启动HTTP监听，并推送DLabel到WebView2
                HttpServer.StartWebServer();
            }
            else
            {
                // The loop sleeps 200 ms and then pumps pending window messages with
                // Application.DoEvents. This lets timer ticks and the WebView2 initialization
                // callback from AddBlankWebView2 run while Load waits. Without the pump, Load
                // would hold the message loop and the callback could never set mWebview2Ready.
                while (true)
                {
                    if (mWebview2Ready)
                    {//要等待WebView2初始化完成，才能开启Socket监听
                        //启动心跳
                        GuardService.Start();
                        //启动HTTP监听，并推送DLabel到WebView2
                        HttpServer.StartWebServer();
                        break;
                    }
                    else
                    {
                        Thread.Sleep(200);
                        Application.DoEvents();
                    }
                }
            }

            // Cloud and Land open their own main child window. Embedded mode instead hides the
            // menus that do not apply and starts TempletFileMonitor.Launch on a separate thread.
            if (ProjectConfig.IS_CLOUD)
            {
                var childForm = new FormCloudMain();
                childForm.Show(); // 显示子窗口A  
            }
            else if (ProjectConfig.IS_LAND)
            {
                var childForm = new FormLandMain();
                childForm.Show(); // 
            }
            else if (ProjectConfig.IS_EMBEDDED)
            {
                InitEmbedded();
                new Thread(TempletFileMonitor.Launch).Start();
            }

            //检测更新授权
            TimerLicense_Tick(null, null);

            if (ProjectConfig.IS_PW || ProjectConfig.IS_EMBEDDED)
            {
                // Substring(0, 10) needs VERSION to have at least ten characters, otherwise it
                // throws ArgumentOutOfRangeException and Load stops here. The balloon stays up for
                // 3000 ms.
                string msg = "版本日期：" + ProjectConfig.VERSION.Substring(0, 10) + "\n版本编号：" + ProjectConfig.AssemblyVersion;
                notifyIcon.ShowBalloonTip(3000, ProjectConfig.APP_TEXT + "已启动", msg, ToolTipIcon.Info);
            }

            Log.Info("启动完成，指向服务器：" + ProjectConfig.BradeNexSV);
            // timerLog starts only now. Lines pushed during startup are still in fqLog, and
            // countLog is still 0, so the first tick shows them.
            timerLog.Enabled = true;
            //首次布局：最大化未改变窗口大小时（如无窗口管理器）SizeChanged不触发
            timerResize.Enabled = true;

            // Uses the same data\ folder under AppPath and the same yyyyMMdd.log name as PushLog,
            // so each day has one shared file. File.AppendAllText creates the file but not the
            // folder, so data\ must already exist.
            string logFolder = Path.Combine(ProjectConfig.AppPath, @"data\");
            string logPath = Path.Combine(logFolder, DateTime.Now.ToString("yyyyMMdd") + ".log");
            File.AppendAllText(logPath, "start\n");

            string[] fileList = Directory.GetFiles(logFolder, "*.log");
            // Keeps ten files and deletes the rest from the front of the list Directory.GetFiles
            // returns. With 13 files, indexes 0, 1 and 2 are deleted and the last ten stay.
            if (fileList.Length > 10)
            {
                for (int i = 0; i < fileList.Length - 10; i++)
                {
                    File.Delete(fileList[i]);
                }
            }
        }

        /// <summary>
        /// 窗口变大变小后，调整内部组件及布局
        /// </summary>
        private void TimerResize_Tick(object sender, System.EventArgs e)
        {
            // Turns itself off so each run of size events leads to one FormResize. SizeChanged or
            // Load turns it on again.
            timerResize.Enabled = false;
            FormResize();
        }

        /// <summary>
        /// 程序大小变化后，调整内部组件尺寸和布局
        /// </summary>
        private void FormResize()
        {
            // Clamps the size used for layout to at least 600 × 480, so the sizes below stay
            // positive when the window is small. For example, a Width of 400 is treated as 600.
            var width = Math.Max(this.Width, 600);
            var height = Math.Max(this.Height, 480);

            // Exits early when tabMain already has the target size, so a resize with no real
            // change does not run the tab switching below. For example, with a form 1200 wide and
            // tabMain.Left at 0, tw is 1200 − 0 − 16 = 1184.
            int tw = width - 2 * tabMain.Left - 16;
            int th = height - tabMain.Top - statusStrip1.Height - 38;
            if (tw == tabMain.Width && th == tabMain.Height)
            {
                return;
            }

            // The first call restores the log tab. Later calls remember the tab the user has open,
            // because the method selects several tabs while laying them out and reselects this one
            // at the end.
            if (tabActive == null)
            {
                //默认用日志窗口
                tabActive = tabLog;
            }
            else
            {
                //激活的标签
                tabActive = tabMain.SelectedTab;
            }

            //设置tabMain的位置和尺寸
            tabMain.Top = menuMain.Height + 2;
            tabMain.Left = 0;

            tabMain.Width = width - 2 * tabMain.Left - 16;
            tabMain.Height = height - tabMain.Top - statusStrip1.Height - 38;

            if (ProjectConfig.IS_LAND || ProjectConfig.IS_EMBEDDED || ProjectConfig.ClearScript)
            { //不需要显示标签预览
                tabMain.TabPages.Remove(tabPreview);
                tabMain.TabPages.Remove(tabALabel);
            }
            else
            { //设置预览区，tabPreviewArray的位置和尺寸

                // Selects the preview tab before sizing tabPreviewArray, then sets an 8-pixel
                // margin on every side of tabPreview.
                tabMain.SelectedTab = tabPreview;
                tabPreviewArray.Top = 8;
                tabPreviewArray.Left = 8;
                tabPreviewArray.Width = tabPreview.Width - 2 * tabPreviewArray.Left;
                tabPreviewArray.Height = tabPreview.Height - tabPreviewArray.Top - 8;
            }

            //预览页（DLabel/ALabel）在各模式都要加载：GetWebView 从中取页面计算打印数据
            if (tabPreviewArray.TabCount == 0)
            {
                // Runs only while tabPreviewArray is empty, so later resizes add no pages. Each
                // tab's text is set to its template type, which is the key GetWebView searches for
                // when no tab matches the printer name.
                var tabPage = AddBlankWebView("DLabel");
                tabPage.Text = "DLabel";
                tabPage = AddBlankWebView("ALabel");
                tabPage.Text = "ALabel";
            }

            if (ProjectConfig.IS_LAND || ProjectConfig.IS_EMBEDDED || ProjectConfig.ClearScript)
            { //不需要显示标签预览
                tabMain.TabPages.Remove(tabPreview);
                tabMain.TabPages.Remove(tabALabel);
            }
            else
            { //设置打印任务监控区，tabPrinters的位置和尺寸
                tabMain.SelectedTab = tabALabel;

                tabPrinters.Top = 8;
                tabPrinters.Left = 8;
                tabPrinters.Width = tabPreview.Width - 2 * tabPreviewArray.Left;
                tabPrinters.Height = tabPreview.Height - tabPreviewArray.Top - 8;

                Log.Info("开始加载Webview2");
                // AddBlankWebView2 adds a page only while fewer than three tabs are named
                // ALabel_BLANK. The three calls therefore fill the pool up to three spares and
                // never add beyond that on later resizes.
                AddBlankWebView2();
                AddBlankWebView2();
                AddBlankWebView2();
            }

            //设置日志区，rtbLog的位置和尺寸
            tabMain.SelectedTab = tabLog;
            rtbLog.Top = 8;
            rtbLog.Left = 8;
            rtbLog.Width = tabLog.Width - 2 * rtbLog.Left;
            rtbLog.Height = tabLog.Height - rtbLog.Top - 8;

            // Reselects the tab captured at the start, undoing the tab switches made for layout.
            tabMain.SelectedTab = tabActive;

            panelDebug.Top = 0;
            // Centers panelDebug across the clamped width and makes it as tall as the strip above
            // tabMain. For example, width 1200 and a panel 300 wide give Left = 450. button2 sits
            // just to the right of the panel.
            panelDebug.Left = (width - panelDebug.Width) / 2;
            panelDebug.Height = tabMain.Top;

            button2.Top = panelDebug.Top;
            button2.Left = panelDebug.Left + panelDebug.Width;
        }

        /// <summary>
        /// 嵌入式版本的系统配置菜单的点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void mnuEmbeddedConfig_Click(object sender, EventArgs e)
        {
            new FormEmbeddedConfig().ShowDialog();
        }

        /// <summary>
        /// 系统配置菜单的点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void mnuSetup_Click(object sender, EventArgs e)
        {
            new FormSetup().ShowDialog();
        }

        /// <summary>
        /// 调试配置菜单的点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void mnuConfigSystem_Click(object sender, EventArgs e)
        {
            FormConfig dlg = new FormConfig();
            dlg.ShowDialog();
        }

        /// <summary>
        /// 清除缓存菜单的点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void mnuConfigClearCache_Click(object sender, EventArgs e)
        {
            // Clears the file caches first. Then it asks the WebView2 on the first preview tab to
            // clear its profile's browsing data. Any cast failure or missing core is swallowed.
            // ClearBrowsingDataAsync is not awaited, so the final log line can appear before the
            // browser finishes.
            CacheService.ClearCacheOnStart();
            CacheService.ClearDLabelTempletImageCache();
            //清除标签网络打印时，下载的链接文件
            CacheService.ClearCachedUrlFile();

            try
            {
                var wv2 = (WebView2)tabPreviewArray.Controls[0].Controls[0];
                wv2.CoreWebView2.Profile.ClearBrowsingDataAsync();
            }
            catch { }

            Log.Info("缓存清除完成。");
        }

        /// <summary>
        /// 注册菜单的点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void mnuRegister_Click(object sender, EventArgs e)
        {
            new FormRegister().ShowDialog();
        }

        /// <summary>
        /// 关于菜单的点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void mnuAbout_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Print Worker\n\n");
            sb.Append("Copyright © 2003-2025, All Rights Reserved");

            MessageBox.Show(sb.ToString(), "About ...", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// 托盘的右击菜单的退出菜单的点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void mnuNotifyExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 状态监控文本框的双击事件，用于清空文本框
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void rtbLog_DoubleClick(object sender, EventArgs e)
        {
            // countLog is reset together with the queue, so TimerLog_Tick's "count grew" check
            // starts again from zero and shows the next line pushed.
            countLog = 0;
            fqLog.Clear();
            rtbLog.Text = "";
        }

        /// <summary>
        /// 托盘鼠标点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click toggles the window. Showing it always maximizes and activates it. A
            // right click opens menuNotifyRight.
            if (e.Button == MouseButtons.Left)
            {
                if (this.Visible)
                {
                    this.Hide();
                }
                else
                {
                    WindowState = FormWindowState.Maximized;
                    this.Visible = true;
                    this.Activate();
                }
            }
            else if (e.Button == MouseButtons.Right)
            {
                menuNotifyRight.Show();
            }
        }

        /// <summary>
        /// 托盘气泡点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void notifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            // Restores the window only if it is hidden, so clicking the balloon never hides a
            // visible window.
            if (!this.Visible)
            {
                WindowState = FormWindowState.Maximized;
                this.Visible = true;
                this.Activate();
            }
        }

        /// <summary>
        /// 状态监控文本框的定时刷新事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void TimerLog_Tick(object sender, EventArgs e)
        {
            //监控PW的日志窗口
            timerLog.Enabled = false;

            // Redraws only when fqLog has more items than were last shown. It then replaces the
            // whole text, puts the caret at the end and scrolls to it, so the newest line is
            // visible.
            if (countLog < fqLog.Count)
            {
                var timeSta = DateTime.Now; //统计日志输出的时间
                try
                {
                    countLog = fqLog.Count;
                    this.rtbLog.Text = fqLog.ToString();
                    this.rtbLog.Select(this.rtbLog.TextLength, 0);
                    this.rtbLog.ScrollToCaret();
                }
                catch (Exception ex)
                { //当log++导致超出了日志范围，会产生异常
                    Console.WriteLine(ex.ToString());
                }

                var timeEnd = DateTime.Now;
                // Writes how many items were shown and how many milliseconds the redraw took, to
                // debug output only.
                Debug.WriteLine($"count:{fqLog.Count},TimerLog_Tick耗费时间:" + (timeEnd - timeSta).TotalMilliseconds);
            }
            // Turned back on after the work, so a slow redraw never overlaps the next tick.
            timerLog.Enabled = true;
        }

        /// <summary>
        /// 将日志追加到队列中
        /// </summary>
        /// <param name="logType">日志类型</param>
        /// <param name="logString">日志内容</param>
        private void PushLog(string logType, string logString)
        {
            try
            {
                // Each line goes to the in-memory queue and to data\yyyyMMdd.log under AppPath,
                // the same file Load writes. Any failure, such as a locked file, is written to the
                // console, so logging never throws back into the caller.
                fqLog.Push(logString);
                //推送到file
                string logFolder = @"data\";
                string logPath = Path.Combine(logFolder, DateTime.Now.ToString("yyyyMMdd") + ".log");
                logPath = Path.Combine(ProjectConfig.AppPath, logPath);
                File.AppendAllText(logPath, logString + "\n");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// When the license is valid, it logs an error if EXP_DAYS is 0 or less. It turns off
        /// TimerLisence once more than 30 days remain. Between 1 and 30 days, and for an invalid
        /// license, the timer keeps running. Load also calls this once directly with null
        /// arguments.
        /// </summary>
        private void TimerLicense_Tick(object sender, EventArgs e)
        {
            if (License.IS_VALID)
            {
                if (License.EXP_DAYS <= 0)
                {
                    Log.Error("软件授权已过期，请尽快更新授权。");
                }
                if (License.EXP_DAYS > 30)
                {
                    TimerLisence.Enabled = false;
                }
            }
        }

        /**
         * 初始化TabPreviewArray:WebView2+TabPage
         */
        public WebView2 GetWebView(string printName, TempletDLabel templet)
        {
            // Finds or claims a preview page. First it looks for a tab whose text equals
            // printName. If none matches, it claims the first tab named after templet.Type by
            // renaming it to printName, then asks AddBlankWebView for a new spare of that type.
            // For example, with tabs "DLabel" and "ALabel", a DLabel job for "P1" renames "DLabel"
            // to "P1" and adds a new "DLabel". Later jobs for "P1" reuse that page. Throws when
            // the WebView2 runtime is missing.
            TabPage tp;
            TabPage tpPreview = null;
            try
            {
                if (!ProjectConfig.WebView2Installed())
                {
                    throw new Exception("缺少WebView2 Runtime，请安装。");
                }

                //优先寻找节点名称与任务名称一致的
                for (int i = 0; i < tabPreviewArray.TabPages.Count; i++)
                {
                    tp = tabPreviewArray.TabPages[i];
                    if (tp.Text == printName)
                    {
                        tpPreview = tp; break;
                    }
                }
                if (tpPreview == null)
                {
                    //再寻找 已加载了同类型 templet 的节点
                    for (int i = 0; i < tabPreviewArray.TabPages.Count; i++)
                    {
                        // templet.Type is read here, so templet must not be null whenever
                        // printName matches no tab.
                        if (tabPreviewArray.TabPages[i].Text.Equals(templet.Type))
                        {
                            tpPreview = tabPreviewArray.TabPages[i];
                            tpPreview.Text = printName;
                            break;
                        }
                    }

                    //补充一个同类型的空白节点
                    var blankTab = AddBlankWebView(templet.Type);
                    if (blankTab != null)
                    {
                        blankTab.Text = templet.Type;
                    }
                }

                tabPreviewArray.SelectedTab = tpPreview;

                WebView2 wv2 = tpPreview.Controls[0] as WebView2;
                return wv2;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 在标签预览区追加一个空白的WebView2节点
        /// </summary>
        /// <param name="type">模板类型</param>
        private TabPage AddBlankWebView(string type)
        {
            try
            {
                int tabPageCount = tabPreviewArray.TabCount;
                // Adds a page only when there are no tabs or the last tab already has text. New
                // tabs start with empty text until the caller renames them. A second call before
                // that rename therefore returns null instead of stacking blank pages.
                if (tabPageCount == 0 || !tabPreviewArray.TabPages[tabPageCount - 1].Text.Equals(""))
                {
                    // Adds UI_JS_VER as the v query parameter. For ALabel, every "DLabel" in the
                    // preview URL is replaced with "ALabel".
                    string url = ProjectConfig.URL_PREVIEW_PW + "?v=" + ProjectConfig.UI_JS_VER;
                    if (type.Equals("ALabel"))
                    {
                        url = url.Replace("DLabel", "ALabel");
                    }

                    string processName = Process.GetCurrentProcess().ProcessName;
                    string appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    WebView2 webview2 = new WebView2();
                    // The user data folder is ApplicationData\Always\<process name>.
                    // AddBlankWebView2 builds the same path, so every page in this form shares one
                    // browser data folder.
                    string userData = Path.Combine(appdataPath, @"Always\" + processName);
                    webview2.CreationProperties = new CoreWebView2CreationProperties
                    {
                        UserDataFolder = userData
                    };
                    webview2.Source = new Uri(url, UriKind.Absolute);
                    webview2.Dock = DockStyle.Fill;
                    // Not awaited. The core finishes starting later on the message loop, and the
                    // control then loads the Source set above.
                    webview2.EnsureCoreWebView2Async();

                    TabPage tp = new TabPage();
                    tabPreviewArray.TabPages.Add(tp);
                    tp.Controls.Add(webview2);

                    return tp;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// 嵌入式版本的菜单显示
        /// </summary>
        private void InitEmbedded()
        {
            mnuRegister.Visible = false;
            mnuSetup.Visible = false;
            mnuDebug.Visible = false;
            mnuConfigClearCache.Visible = false;
            mnuEmbeddedConfig.Visible = true;
        }

        /// <summary>
        /// 通过托盘气泡通知用户
        /// </summary>
        public void NotifyUser(string title, string text, ToolTipIcon icon, int delay)
        {
            notifyIcon.ShowBalloonTip(delay, title, text, icon);
        }

        public void SetDebug(bool debug)
        {
            panelDebug.Visible = debug;
        }

        /// <summary>
        /// Tab text that marks an unclaimed page in tabPrinters. AddBlankWebView2 counts tabs with
        /// this name, and GetWebView2 claims one by renaming it to a printer name.
        /// </summary>
        private static string ALabelBlankTabName = "ALabel_BLANK";
        /// <summary>
        /// 初始化时，需要加载webview2，等待一段时间才可显示，否则显示黑屏
        /// </summary>
        /// <param name="printerName"></param>
        public Microsoft.Web.WebView2.WinForms.WebView2 GetWebView2(string printerName)
        {
            // Looks for a tab whose text equals printerName. If tabPrinters is empty, it only
            // starts a spare page and returns null. The caller gets no WebView2 on this call and
            // must ask again after the page has had time to load.
            TabPage tp;
            TabPage tpPrinter = null;
            for (int i = 0; i < tabPrinters.TabPages.Count; i++)
            {
                tp = tabPrinters.TabPages[i];
                if (tp.Text == printerName)
                {
                    tpPrinter = tp;
                    break;
                }
            }

            if (tpPrinter == null)
            {
                var tabPageCount = tabPrinters.TabCount;
                if (tabPageCount == 0)
                {
                    AddBlankWebView2();
                    return null;
                }
                else
                {
                    // Otherwise, the first tab named ALabel_BLANK is taken. It is renamed to the
                    // printer name, so later jobs for the same printer find it by exact match.
                    tp = tabPrinters.TabPages[tabPageCount - 1];
                    for (int i = 0; i < tabPrinters.TabPages.Count; i++)
                    {
                        tp = tabPrinters.TabPages[i];
                        //找到名称为 ALabel_BLANK 的tabPage，准备使用
                        if (tp.Text.Equals(ALabelBlankTabName))
                        {
                            break;
                        }
                    }

                    tpPrinter = tp;
                    tpPrinter.Text = printerName;
                    tpPrinter.Select();
                    // Replaces the claimed spare. AddBlankWebView2 stops at three unclaimed pages.
                    AddBlankWebView2();
                }
            }

            tabPrinters.SelectedTab = tpPrinter;

            // The WebView2 is the first control on the tab, as both AddBlank methods add it. The
            // as cast gives null for any other control.
            Microsoft.Web.WebView2.WinForms.WebView2 wv2 = tpPrinter.Controls[0] as Microsoft.Web.WebView2.WinForms.WebView2;
            return wv2;
        }

        private TabPage AddBlankWebView2()
        {
            // The v value is the current time to the second, so pages created in different seconds
            // request different URLs.
            string url = ProjectConfig.URL_PREVIEW_ALABEL + "?v=" + DateTime.Now.ToString("yyyyMMddHHmmss");

            try
            {
                int tabPageCount = tabPrinters.TabCount;
                int countTabName = 0;

                for (int i = 0; i < tabPrinters.TabPages.Count; i++)
                {
                    TabPage tp = tabPrinters.TabPages[i];
                    if (tp.Text.Equals(ALabelBlankTabName))
                    {
                        countTabName++;
                    }
                }


                // Only tabs still named ALabel_BLANK count toward the cap of three, because
                // claimed tabs have been renamed. At the cap, the method returns null.
                if (countTabName < 3)
                {
                    string processName = Process.GetCurrentProcess().ProcessName;
                    string appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    WebView2 webview2 = new WebView2();
                    string userData = Path.Combine(appdataPath, @"Always\" + processName);
                    webview2.CreationProperties = new CoreWebView2CreationProperties
                    {
                        UserDataFolder = userData
                    };
                    // Any page that finishes initializing sets the shared flag. The first
                    // completion ends Load's wait loop. Later completions set it again and log
                    // again.
                    webview2.CoreWebView2InitializationCompleted += (s, e) =>
                    {
                        mWebview2Ready = true;
                        Log.Info("Webview2加载完成");
                    };
                    // Here initialization starts before Source is assigned. The control navigates
                    // once the core is ready.
                    webview2.EnsureCoreWebView2Async();
                    webview2.Source = new Uri(url, UriKind.Absolute);
                    webview2.Dock = DockStyle.Fill;

                    // The marker name is set at creation, so this page counts as a spare right
                    // away. That differs from AddBlankWebView, where the caller names the tab.
                    TabPage tp = new TabPage()
                    {
                        Text = ALabelBlankTabName //打印任务复用 tabPage.text作为判定条件,相同则复用
                    };
                    tabPrinters.TabPages.Add(tp);
                    tp.Controls.Add(webview2);

                    return tp;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return null;
        }

        /// <summary>
        /// 实现从共享盘批量加载文件打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button2_Click(object sender, EventArgs e)
        {
            // Logs in to network shares listed in config\share_folder.ini under AppPath. The file
            // holds a JSON array of objects whose path, user and pass values are read, each
            // defaulting to "". If the file is missing, the method does nothing. Load hides this
            // button at startup.
            string pathShareFolder = UtilFile.Combine(ProjectConfig.AppPath, "\\config\\share_folder.ini");
            if (!File.Exists(pathShareFolder))
                return;

            string userShareFolder = UtilFile.ReadFile(pathShareFolder, "UTF-8", "");
            HashMap[] array = JsonSerializer.Deserialize<HashMap[]>(userShareFolder, new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true
            });

            string path;
            string user;
            string pass;

            for (int i = 0; i < array.Length; i++) 
            {
                var map = array[i];
                path = map.GetString("path", "");
                user = map.GetString("user", "");
                pass = map.GetString("pass", "");
                // Each entry is tried separately, so one failed login does not stop the next. The
                // success message names the path; the failure message does not.
                if (connectState(path, user, pass))
                {
                    Log.Info($"登录网络共享目录 {path} 成功");
                }
                else
                {
                    Log.Error("登录网络共享目录失败");
                }
            }
        }

        /// <summary>
        /// Runs net.exe use with the path, password and /user: value as one unquoted argument
        /// string, with no window. Standard input is closed at once so a prompt cannot wait for
        /// input. It waits in one-second steps until the process exits. Success means nothing was
        /// written to standard error. Any error text is thrown, caught, logged, and the method
        /// returns false. The process is closed and disposed in every case.
        /// </summary>
        public static bool connectState(string path, string userName, string passWord)
        {
            bool Flag = false;
            Process proc = new Process();
            try
            {
                proc.StartInfo.FileName = "net.exe";
                proc.StartInfo.Arguments = "use " + path + " " + passWord + " /user:" + userName;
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
            return Flag;
        }

        /// <summary>
        /// Holds the last WM_TXT text that starts with five asterisks. DefWndProc stores it.
        /// </summary>
        public string VariHIeResult
        {
            get
            {
                return _variHIeResult;
            }
            set
            {
                _variHIeResult = value;
            }
        }

        private string _variHIeResult = "";

        const int WM_DEVICECHANGE = 0x0219;
        const int DBT_DEVICEARRIVAL = 0x8000; //有个新设备、硬件接入计算机  
        const int DBT_DEVICEREMOVECOMPLETE = 0x8004; //删除、移除了计算机里的硬件或设备
        const int WM_TXT = 0x0060;
        /// <summary>
        /// For WM_TXT, LParam is read as a pointer to a null-terminated ANSI string. That string is
        /// logged and stored when it starts with "*****". Every message, including WM_TXT, is still
        /// passed to base.DefWndProc.
        /// </summary>
        protected override void DefWndProc(ref Message m) //监听接收
        {
            string aText;

            int intMsg = m.Msg;
            switch (intMsg)
            {
                case WM_TXT:
                    Log.Info("收到WM_TXT消息");
                    aText = Marshal.PtrToStringAnsi(m.LParam);
                    Log.Info(aText);
                    if (aText.StartsWith("*****"))
                    {
                        _variHIeResult = aText;
                    }
                    break;
            }
            base.DefWndProc(ref m);
        }

        private void chkElementBgColorEmpty_CheckedChanged(object sender, System.EventArgs e)
        {
            // Writes the checkbox state straight back into ProjectConfig. Load sets Checked from
            // the same field, so the startup value round-trips unchanged.
            ProjectConfig.ELEMENT_BG_COLOR_EMPTY = chkElementBgColorEmpty.Checked;
        }

        /// <summary>
        /// 执行BarTender打印任务。
        /// </summary>
        private void timerJobBT_Tick(object sender, EventArgs e)
        {
            // Turned off for the whole tick and turned on again in finally, whatever path is
            // taken. If the environment is not ready, or the monitor form is still running a job,
            // the tick returns before reading the pool. The waiting job is then tried again on a
            // later tick.
            try
            {
                timerJobBT.Enabled = false;

                if (JobPoolBT.Count > 0)
                {
                    if (!BarTenderService.BarTenderEnvReady)
                    { return; }

                    if (frmBtMonitor != null && frmBtMonitor.FLAG_RUNNING)
                    {
                        Log.Info("上一个打印任务正在执行中，当前任务排队中...");
                        return;
                    }

                    // A job with no template goes straight to BarTenderService.PrintLabel with its
                    // dictionary. A job with a template is shown and printed through the monitor
                    // form, which is created on first use and kept for reuse.
                    JobBT job = JobPoolBT.GetJobBT();
                    if (job.Templet == null)
                    {
                        BarTenderService.PrintLabel(job.GetDictionary());
                    }
                    else
                    {
                        if (frmBtMonitor == null)
                        {
                            frmBtMonitor = new FormBarTenderMonitor();
                        }

                        frmBtMonitor.ReShow();
                        frmBtMonitor.PrintJob(job);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                timerJobBT.Enabled = true;
            }
        }

        //NiceLabel
        private void timerJobNL_Tick(object sender, EventArgs e)
        {
            try
            {
                timerJobNL.Enabled = false;

                if (JobPoolNL.Count > 0)
                {
                    JobNL job = JobPoolNL.GetJobNL();
                    // The printer name read from the job's dictionary selects the output. Either
                    // configured base64 name returns a PNG, and either configured PDF name returns
                    // a PDF. In both cases the bytes are sent to JobStatus as a single base64
                    // string and the job is marked finished. Any other name prints normally.
                    String printerName = new BradeNex.Framework.Http.EntityRequest(job.GetDictionary()).GetString("printerName", "");
                    if (printerName.Equals(ProjectConfig.ValdalioPrintToBase64) || printerName.Equals(ProjectConfig.ValdalioPrintToBase64_1))
                    {
                        byte[] array = NLPrintService.GetPng(job.GetDictionary(), 1);
                        List<String> base64 = new List<string>();
                        base64.Add(Convert.ToBase64String(array));
                        JobStatus.JobImage(job.Id, base64);
                        JobStatus.JobFinished(job.Id);
                    }
                    else if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF) || printerName.Equals(ProjectConfig.ValdalioPrintToPDF_1))
                    {
                        byte[] array = NLPrintService.PrintPDF(job.GetDictionary());
                        List<String> base64 = new List<string>();
                        base64.Add(Convert.ToBase64String(array));
                        JobStatus.JobImage(job.Id, base64);
                        JobStatus.JobFinished(job.Id);
                    }
                    else
                    {
                        NLPrintService.PrintLabel(job.GetDictionary());
                    }

                    Log.Info("NiceLabel打印完成，JobId=" + job.Id);

                    //向Ws.Services回传打印结果
                    JobNL _job = job;
                    // A result is uploaded only for jobs with TaskID above 0. printResultCode is 1
                    // when ErrorMessage is empty and −1 with the message otherwise, so
                    // ErrorMessage must not be null. If printing throws, the catch below skips
                    // this upload.
                    if (_job.TaskID > 0)
                    {
                        HashMap map = new HashMap
                                {
                                    { "action", "uploadPrintResult" },
                                    { "tenantId", ProjectConfig.TENANT_ID },
                                    { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                                    { "taskId", _job.TaskID },
                                    { "userPk", _job.UserPK },
                                    { "printId", _job.PrintID },
                                    { "printerName",_job.PrinterName },
                                    { "deviceDigest", License.DEVICE_DIGEST }
                                };
                        if (_job.ErrorMessage.Length > 0)
                        {
                            map.Add("printResultCode", -1);
                            map.Add("printResultMessage", _job.ErrorMessage);
                        }
                        else
                        {
                            map.Add("printResultCode", 1);
                            map.Add("printResultMessage", "");
                        }

                        // The path segment is "aups" when URL_WS_SERVER contains "/aups/" after
                        // its first character, and "cloud" otherwise. The result is the server
                        // base, then /aups/ or /cloud/, then api/print/pdf/uploadPrintResult.
                        string actionName = "cloud";
                        if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                        {
                            actionName = "aups";
                        }
                        string url = ProjectConfig.BradeNexSV + $"/{actionName}/" + "api/print/pdf/uploadPrintResult";
                        HashMap hashMap = UtilAjax.Post(url, map);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            // Turned back on after the catch. Every exception is caught above, so this line always
            // runs.
            timerJobNL.Enabled = true;
        }

        private void timerJobCS_Tick(object sender, EventArgs e)
        {
            try
            {
                // Takes one job per tick from the CS pool and prints its dictionary, with no
                // readiness check.
                timerJobCS.Enabled = false;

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
        /// 刷新工作站状态信息显示
        /// </summary>
        public void RefreshStatus()
        {
            // An empty worker id clears the status label. Otherwise the label shows the id after a
            // fixed prefix.
            if (UtilString.IsEmpty(ProjectConfig.PRINT_WORKER_ID))
            {
                statusPrintWorkerId.Text = "";
            }
            else
            {
                statusPrintWorkerId.Text = "站点编号：" + ProjectConfig.PRINT_WORKER_ID;
            }
        }

        private void timerPrinterState_Tick(object sender, EventArgs e)
        {
            // Runs only in "/aups/" deployments. It posts tenantId, printWorkerId and a map from
            // printer name to state text. Any failure, including System.Printing being
            // unavailable, is logged, and the timer is turned back on for the next ten-minute
            // cycle.
            timerPrinterState.Enabled = false;
            try
            {

                if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                {
                    string actionName = "aups";
                    string url = ProjectConfig.BradeNexSV + $"/{actionName}/" + "api/print/pdf/getPWPrinterList";

                    HashMap map = GetPrinterStates();

                    url = ProjectConfig.BradeNexSV + $"/{actionName}/" + "api/print/pdf/uploadPWPrinterList";
                    HashMap data = new HashMap { { "tenantId", ProjectConfig.TENANT_ID }, { "printWorkerId", ProjectConfig.PRINT_WORKER_ID }, { "printerState", map } };

                    HashMap result = UtilAjax.Post(url, data);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            timerPrinterState.Enabled = true;
        }

        /// <summary>
        /// System.Printing（WPF）在Mono下不存在：单独成方法，加载失败的异常由调用处的try捕获
        /// </summary>
        private static HashMap GetPrinterStates()
        {
            // Lists the local print queues and maps each queue name to its GetPrinterState text.
            // Dictionary.Add throws on a repeated queue name, which ends the whole upload for that
            // tick.
            LocalPrintServer server = new LocalPrintServer();
            PrintQueueCollection printQueueCollection = server.GetPrintQueues();

            Dictionary<string, PrintQueue> queueDic = new Dictionary<string, PrintQueue>();
            HashMap map = new HashMap();
            foreach (PrintQueue printQueue in printQueueCollection)
            {
                queueDic.Add(printQueue.Name, printQueue);

                String state = GetPrinterState(queueDic[printQueue.Name]);
                map.Add(printQueue.Name, state);
            }
            return map;
        }

        /// <summary>
        /// Runs only in "/aups/" deployments. It sends wsServiceEnable as 1 or 0 and the version as
        /// VERSION joined to AssemblyVersion with a hyphen. Errors are logged and not rethrown, so
        /// Load carries on.
        /// </summary>
        public static void UploadPrintWorkerVersion()
        {
            try
            {
                if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                {
                    string actionName = "aups";
                    string url = ProjectConfig.BradeNexSV + $"/{actionName}/" + "api/print/pdf/uploadPWVersion";
                    HashMap data = new HashMap {
                        { "tenantId", ProjectConfig.TENANT_ID },
                        { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                        { "wsServiceEnable", ProjectConfig.WS_SERVICE_ENABLE?1:0 },//总开关，是否WebSocket启用
                        { "version", ProjectConfig.VERSION + "-" + ProjectConfig.AssemblyVersion }
                    };

                    HashMap result = UtilAjax.Post(url, data);
                }
            }
            catch(Exception ex) 
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Checks the queue flags in a fixed order and returns the first match as "code-text", with
        /// codes 1 to 8. With no flag set it returns code 0, Normal. For example, a queue that is
        /// both in error and offline reports "4-出错(InError)", because IsInError is checked before
        /// IsOffline.
        /// </summary>
        public static String GetPrinterState(PrintQueue queue)
        {
            int code = 0;
            String state = "0-正常(Normal)";
            if (queue.IsNotAvailable)
            {
                code = 1;
                state = $"{code}-不可用(NotAvailable)";
            }
            else if (queue.IsOutOfPaper)
            {
                code = 2;
                state = $"{code}-缺纸(OutOfPaper)";
            }
            else if (queue.IsBusy)
            {
                code = 3;
                state = $"{code}-繁忙(Busy)";
            }
            else if (queue.IsInError)
            {
                code = 4;
                state = $"{code}-出错(InError)";
            }
            else if (queue.IsOffline)
            {
                code = 5;
                state = $"{code}-脱机(Offline)";
            }
            else if (queue.IsOutOfMemory)
            {
                code = 6;
                state = $"{code}-内存溢出(OutOfMemory)";
            }
            else if (queue.HasPaperProblem)
            {
                code = 7;
                state = $"{code}-纸张问题(PaperProblem)";
            }
            else if (queue.IsPaused)
            {
                code = 8;
                state = $"{code}-暂停(Paused)";
            }
            return state;
        }

        /// <summary>
        /// When ShowHawk is true and frmHawk is hidden, it maximizes the main window and shows
        /// frmHawk owned by it. When ShowHawk is false and frmHawk is visible, it hides frmHawk and
        /// minimizes the main window. SizeChanged then sends the main window to the tray if
        /// AUTO_HIDE_TO_TRAY is set. Exceptions are ignored.
        /// </summary>
        private void tmrHawk_Tick(object sender, EventArgs e)
        {
            try
            {
                if (ShowHawk)
                {
                    if (!frmHawk.Visible)
                    {
                        this.WindowState = FormWindowState.Maximized;
                        frmHawk.Show(this);
                    }
                }
                else
                {
                    if (frmHawk.Visible)
                    {
                        this.frmHawk.Visible = false;
                        this.WindowState = FormWindowState.Minimized;
                    }

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// 状态监控载入的文本行数
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件</param>
        private void watch_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                watch.EnableRaisingEvents = false;
                Thread.Sleep(500);
                DateTime t = DateTime.Now;

                string[] arr = File.ReadAllLines(e.FullPath);
                StringBuilder sb = new StringBuilder();

                int start = 0;
                if (arr.Length > MAX)
                {
                    start = arr.Length - MAX;
                }

                for (int i = start; i < arr.Length; i++)
                {
                    sb.AppendLine(arr[i]);
                }
                this.rtbLog.Text = sb.ToString();
                this.rtbLog.Select(this.rtbLog.TextLength, 0);
                this.rtbLog.ScrollToCaret();

                Console.WriteLine("load ms:" + (DateTime.Now - t).TotalMilliseconds);
            }
            catch (Exception)
            {

            }
            finally
            {
                watch.EnableRaisingEvents = true;
            }
        }
    }
}
