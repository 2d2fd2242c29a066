/*
 * Hosts a WebView2 page as the main window of a label printing app and connects it to the desktop
 * side. The constructor starts WebView2 setup and a named-pipe listener thread. Once the browser
 * core is ready, a host object and startup scripts are injected and a Bridge routes page requests
 * to DispatchWebRequest. File paths arriving over the pipe or through LoadByDoubleClick are read
 * and handed to the page's app.loadByDoubleClick. Closing is two-step: FormClosing cancels and may
 * set ProjectConfig.FLAG_SYSTEM_CLOSE, and the one-second timer then sees that flag and calls
 * Application.Exit.
 */
using PrintWorker.Printer;
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Diagnostics;
using BradeNex.Framework.Util;
using BradeNex.Framework.WebView;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Entity;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;

namespace PrintWorker.Land
{
    public class FormLandMain : Form
    {
        /// <summary>
        /// Signature used by LoadByDoubleClick to marshal DblClickTemplet onto the UI thread with
        /// Invoke.
        /// </summary>
        public delegate void DelegateDblClickTemplet(string fullname);

        /// <summary>
        /// Created only after WebView2 initialization succeeds, so it stays null if the runtime
        /// fails to start.
        /// </summary>
        public Bridge bridge;
        /// <summary>
        /// Exposed to page scripts as the host object "scriptInjectObject" once the core is
        /// initialized.
        /// </summary>
        private ScriptInjectObject scriptInjectObj;

        private readonly Microsoft.Web.WebView2.WinForms.WebView2 WebViewLand;
        private System.Windows.Forms.Timer timer1;
        private PictureBox picLoading;
        private Label lblLoading;


        private readonly LangPack LP = LangPack.GetLangPack();

        private System.ComponentModel.IContainer components = null;
        private Button btnTest;
        /// <summary>
        /// Loop flag for the pipe thread; set false only on the forced-close path in
        /// FormMain_FormClosing.
        /// </summary>
        private bool _running = true;

        /// <summary>
        /// A negative return (high bit set) means the key is held down at the time the message is
        /// processed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "GetKeyState")]
        private static extern short GetKeyState(int nVirtKey);



        public FormLandMain()
        {
            this.InitializeComponent();
            this.scriptInjectObj = new ScriptInjectObject(this);
            this.WebViewLand = new Microsoft.Web.WebView2.WinForms.WebView2();


            // Each executable name gets its own browser profile folder under the roaming
            // ApplicationData folder.
            string processName = Process.GetCurrentProcess().ProcessName;
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string userDataFolder = Path.Combine(appDataPath, "Always\\" + processName);

            // CreationProperties must be set before EnsureCoreWebView2Async, which reads them when
            // no environment is passed.
            WebViewLand.CreationProperties = new Microsoft.Web.WebView2.WinForms.CoreWebView2CreationProperties
            {
                UserDataFolder = userDataFolder,
            };
            // Not awaited; success or failure is reported later through
            // CoreWebView2InitializationCompleted.
            this.WebViewLand.EnsureCoreWebView2Async(null, null);
            this.WebViewLand.AllowExternalDrop = true;
            this.WebViewLand.DefaultBackgroundColor = System.Drawing.Color.White;
            this.WebViewLand.Location = new System.Drawing.Point(10, 64);
            this.WebViewLand.Margin = new System.Windows.Forms.Padding(1);
            this.WebViewLand.Name = "WebViewLand";
            this.WebViewLand.Size = new System.Drawing.Size(271, 198);
            this.WebViewLand.TabIndex = 0;
            this.WebViewLand.ZoomFactor = 1D;
            this.WebViewLand.CoreWebView2InitializationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs>(this.WebViewLand_CoreWebView2InitializationCompleted);
            this.WebViewLand.NavigationCompleted += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.WebViewLand_NavigationCompleted);

            this.Controls.Add(this.WebViewLand);

            // StartPipeServer
            StartPipeServer();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            UtilLand.InitUserID();
            UtilLand.InitUSBPrinters();

            LandConfig.FormMain = this;
            ConfigFormDisplay();

            // Setting Source starts navigation; NavigationCompleted later swaps the loading label
            // and picture for the browser.
            WebViewLand.Source = new Uri(LandConfig.UrlLand);

            // Briefly making the window topmost and pumping messages raises it above other
            // windows, then normal stacking is restored.
            this.TopMost = true;
            System.Windows.Forms.Application.DoEvents();
            this.TopMost = false;

        }

        protected override void WndProc(ref Message message)
        {
            const int WM_QUERYENDSESSION = 0x11;
            const int WM_NCLBUTTONDBLCLK = 0xA3;

            // On system shutdown the flag makes FormClosing skip the page query and confirmation
            // dialog.
            if (message.Msg == WM_QUERYENDSESSION) //如果是关机消息
            {
                // 确保FormMain_FormClosing中直接退出
                global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE = true;
            }
            else if (message.Msg == WM_NCLBUTTONDBLCLK)
            {
                const int vkey_F12 = 123;
                // Holding F12 while double-clicking the title bar opens DevTools, and returning
                // skips the default maximize or restore.
                if (GetKeyState(vkey_F12) < 0)
                {
                    OpenDevToolsWindow();
                    return;
                }
            }

            base.WndProc(ref message);
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Second pass: Application.Exit from Timer1_Tick closes the form again, and the flag
            // lets it through.
            if (global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE)
            {
                this._running = false; // 通知线程结束
                return;
            }

            // Every user close is cancelled here; the actual exit happens only when the timer sees
            // the flag.
            e.Cancel = true;
            if (WebViewLand.CoreWebView2 == null)
            {//没有浏览器运行环境，页面无从询问：按网站打不开处理
                global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                return;
            }
            // The page's needSave() result comes back as a JSON string, and this continuation
            // inspects it.
            WebViewLand.CoreWebView2.ExecuteScriptAsync("needSave()").ContinueWith(
                res =>
                {
                    try
                    {
                        // The JSON text "null" means the page returned nothing, which is treated
                        // as the site not having loaded, so the app quits without asking.
                        if (res.Result == "null")
                        {
                            Log.Info("网站打不开");
                            global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                            return;
                        }

                        // 表格内容需要保存则停下来
                        HashMap mapData = UtilJson.DeserializeToHashMap(res.Result);
                        // A missing needSave key counts as false and leads to the plain quit
                        // prompt.
                        bool needSave = mapData.GetBool("needSave", false);
                        if (needSave)
                        {
                            // Dialogs must run on the UI thread, so Invoke blocks this
                            // continuation until the user answers.
                            this.Invoke(new Action(() =>
                            {
                                if (UtilMessage.ShowConfirm(LP.L("标签模板尚未保存，确定要退出 {0} 吗？", LandConfig.APP_TITLE)) == DialogResult.Yes)
                                {
                                    global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                                }
                            }));
                        }
                        else
                        {
                            this.Invoke(new Action(() =>
                            {
                                if (UtilMessage.ShowConfirm(LP.L("确定要退出 {0} 吗？", LandConfig.APP_TITLE)) == DialogResult.Yes)
                                {
                                    global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                                }
                            }));
                        }
                        // The PX940 cleanup runs only when the user confirmed or the flag was
                        // already set.
                        if (global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE)
                            global::PrintWorker.VLabel.InspectorPX940.ClosePX940(); //清理PX940
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
         );
        }

        private void Timer1_Tick(object sender, EventArgs e)
        {
            // Polled every 1000 ms per InitializeComponent; disabling the timer first keeps Exit
            // from being called again.
            if (global::PrintWorker.Config.ProjectConfig.FLAG_SYSTEM_CLOSE)
            {
                timer1.Enabled = false;
                Application.Exit();
            }
        }

        // 设置界面布局
        private void ConfigFormDisplay()
        {
            this.Text = $"{LandConfig.APP_TITLE} V{LandConfig.VERSION}";
            lblLoading.Text = LP.L("正在为您打开软件，请稍候 ...");
            // Toggling Dock with DoEvents in between forces layout passes so the browser is sized
            // to the form before it is hidden.
            WebViewLand.Dock = DockStyle.Fill;
            Application.DoEvents();
            int width = WebViewLand.Width;
            int height = WebViewLand.Height;
            WebViewLand.Dock = DockStyle.None;
            Application.DoEvents();
            WebViewLand.Dock = DockStyle.Fill;

            WebViewLand.Visible = false;

            // Centres the label horizontally on the outer form width; a form 1366 wide and a label
            // 435 wide give Left = 465.
            lblLoading.Left = (this.Width - lblLoading.Width) / 2;
            lblLoading.Top = (int)(this.Height * 0.3);
            picLoading.Left = (this.Width - picLoading.Width) / 2;
            // The picture sits three label heights below the label, which starts at 30% of the
            // form height.
            picLoading.Top = lblLoading.Top + lblLoading.Height * 3;
        }
        private void WebViewLand_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {//缺少WebView2 Runtime
                Log.Error(e.InitializationException);
                return;
            }
            // 3.0.0.111 版导入小标签模板，需要清空缓存
            string version311 = global::PrintWorker.Config.ProjectConfig.GetIniValue("version311", "0", false);
            // Runs once per profile: browsing data is cleared when the ini value is "0", and
            // writing "1" stops it from running again.
            if (version311.Equals("0"))
            {
                WebViewLand.CoreWebView2.Profile.ClearBrowsingDataAsync();
                global::PrintWorker.Config.ProjectConfig.SetIniValue("version311", "1");
            }

            try
            {
                WebViewLand.CoreWebView2.AddHostObjectToScript("scriptInjectObject", this.scriptInjectObj);

                // These scripts run on every new document before page scripts, defining
                // shellPREFIX and async and sync proxies of the host object.
                WebViewLand.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var shellPREFIX = 'http://localhost:4195/'");
                WebViewLand.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var shellHandle = window.chrome.webview.hostObjects.scriptInjectObject");
                WebViewLand.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var shellHandle_sync = window.chrome.webview.hostObjects.sync.scriptInjectObject");
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }

            // 初始化网页交互方法
            bridge = new Bridge(this.WebViewLand, this.DispatchWebRequest);
        }

        /// <summary>
        /// Only "setShellTitle" is handled; it stores the title in LandConfig.APP_TITLE, the value
        /// the quit prompts use, while the window caption is left unchanged.
        /// </summary>
        private async Task<HashMap> DispatchWebRequest(string action, HashMap mapDATA)
        {
            if (UtilString.Equals(action, "setShellTitle"))
            {
                string title = mapDATA.GetString("title", "");
                await Task.Delay(1);
                LandConfig.APP_TITLE = title;
                return new HashMap
                {
                    { "ok", true },
                    { "message", "Shell标题修改成功。" },
                };
            }
            // Any other action gets ok=false plus an error naming the action.
            return new HashMap
            {
                { "ok", false },
                { "error", "unknown action: " + action }
            };

        }
        private void WebViewLand_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            lblLoading.Visible = false;
            picLoading.Visible = false;
            WebViewLand.Visible = true;

            // DevTools, zoom and context menus stay enabled under a debugger or with
            // ProjectConfig.DEBUG set.
            if (!System.Diagnostics.Debugger.IsAttached && !global::PrintWorker.Config.ProjectConfig.DEBUG)
            {
                WebViewLand.CoreWebView2.Settings.AreDevToolsEnabled = false;
                WebViewLand.CoreWebView2.Settings.IsZoomControlEnabled = false;
                WebViewLand.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            }
        }

        /// <summary>
        /// Callable from any thread, because Invoke runs DblClickTemplet on the UI thread and waits
        /// for it; exceptions are logged, not rethrown.
        /// </summary>
        public void LoadByDoubleClick(string fullname)
        {
            Log.Info("fullname = " + fullname);

            try
            {
                DelegateDblClickTemplet d = new DelegateDblClickTemplet(DblClickTemplet);
                this.Invoke(d, new object[] { fullname });
                this.WindowState = FormWindowState.Maximized; //窗口最大化显示
                this.Activate(); //把当前窗口调为活动窗口
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private void DblClickTemplet(string fullname)
        {

            // Takes the text after the last backslash or slash: "C:\a\b.alb" gives "b.alb", and a
            // path with neither keeps the whole string.
            int index = fullname.LastIndexOfAny(new[] { '\\', '/' });
            string name = fullname.Substring(index + 1);
            string content = UtilFile.ReadText(fullname);
            // The serialized object is inserted directly as the script argument, so the page
            // receives name, fullname and file content as an object.
            string textHashTable = UtilJson.SerializeHashtable(new Hashtable { { "name", name }, { "fullname", fullname }, { "content", content } });
            // Requires CoreWebView2 to be initialized; before that CoreWebView2 is null.
            WebViewLand.CoreWebView2.ExecuteScriptAsync("app.loadByDoubleClick(" + textHashTable + ")");
        }

        public Microsoft.Web.WebView2.WinForms.WebView2 GetWebView2()
        {
            return WebViewLand;
        }

        public void OpenDevToolsWindow()
        {
            WebViewLand.CoreWebView2.OpenDevToolsWindow();
        }

        private void StartPipeServer()
        {
            // 线程内部不允许使用UtilMessage.ShowInfo()输出消息，切换线程会导致异常
            Thread thread = new Thread(() =>
            {
                // Each loop creates a fresh inbound pipe, accepts one client, reads one line and
                // then disposes the pipe.
                while (_running)
                {
                    try
                    {
                        using (var server = new NamedPipeServerStream("DblClickAlbPipe", PipeDirection.In))
                        {
                            server.WaitForConnection();

                            using (var reader = new StreamReader(server))
                            {
                                string fullname = reader.ReadLine(); // 兼容性更好
                                if (UtilString.NotEmpty(fullname))
                                {
                                    // BeginInvoke queues the load and window activation on the UI
                                    // thread without blocking the pipe loop.
                                    this.BeginInvoke((Action)delegate
                                    {
                                        DblClickTemplet(fullname);
                                        this.WindowState = FormWindowState.Maximized; //窗口最大化显示
                                        Activate(); //把当前窗口调为活动窗口
                                    });
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            })
            {
                // As a background thread it does not keep the process alive while it is blocked in
                // WaitForConnection.
                IsBackground = true
            };
            thread.Start();
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // Sends a fixed path through UtilLand, exercising the same load path as a real
            // double-click; the button is hidden in InitializeComponent.
            UtilLand.SendDblClickMessage(@"C:\Users\user01\Desktop\呵呵模板.alb");
        }


        // 以下是特殊设置
        public DialogResult Confirm(string msg) //中断程序前先给出提示
        {
            // Modal OK/Cancel box owned by this form, so it stays in front of the main window.
            return MessageBox.Show(this, msg, "警告信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Stop);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Disposes the designer container, which owns timer1.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// timer1 is created enabled with a 1000 ms interval, so it polls the close flag from form
        /// creation onward.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLandMain));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.picLoading = new System.Windows.Forms.PictureBox();
            this.lblLoading = new System.Windows.Forms.Label();
            this.btnTest = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picLoading)).BeginInit();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            // 
            // picLoading
            // 
            this.picLoading.BackColor = System.Drawing.Color.Transparent;
            this.picLoading.Image = global::PrintWorker.Properties.Resources.loading1;
            this.picLoading.Location = new System.Drawing.Point(308, 138);
            this.picLoading.Name = "picLoading";
            this.picLoading.Size = new System.Drawing.Size(116, 124);
            this.picLoading.TabIndex = 5;
            this.picLoading.TabStop = false;
            // 
            // lblLoading
            // 
            this.lblLoading.AutoSize = true;
            this.lblLoading.BackColor = System.Drawing.Color.Transparent;
            this.lblLoading.Font = new System.Drawing.Font("微软雅黑", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblLoading.Location = new System.Drawing.Point(342, 6);
            this.lblLoading.Name = "lblLoading";
            this.lblLoading.Size = new System.Drawing.Size(435, 41);
            this.lblLoading.TabIndex = 4;
            this.lblLoading.Text = "正在为您打开软件，请稍候 ...";
            // 
            // btnTest
            // 
            this.btnTest.Location = new System.Drawing.Point(198, 6);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(138, 44);
            this.btnTest.TabIndex = 6;
            this.btnTest.Text = "TEST";
            this.btnTest.UseVisualStyleBackColor = true;
            this.btnTest.Visible = false;
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1350, 729);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.picLoading);
            this.Controls.Add(this.lblLoading);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(1);
            this.Name = "FormLandMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "码尚标签打印软件";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picLoading)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
