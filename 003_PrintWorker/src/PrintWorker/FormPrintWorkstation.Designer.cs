namespace PrintWorker
{
    partial class FormPrintWorkstation
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持所需的方法
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPrintWorkstation));
            this.rtbLog = new System.Windows.Forms.RichTextBox();
            this.menuMain = new System.Windows.Forms.MenuStrip();
            this.mnuConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEmbeddedConfig = new System.Windows.Forms.ToolStripMenuItem();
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
            this.timerPrinterState = new System.Windows.Forms.Timer(this.components);
            this.tmrHawk = new System.Windows.Forms.Timer(this.components);
            this.watch = new System.IO.FileSystemWatcher();
            this.menuMain.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.menuNotifyRight.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabPreview.SuspendLayout();
            this.tabLog.SuspendLayout();
            this.tabALabel.SuspendLayout();
            this.panelDebug.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.watch)).BeginInit();
            this.SuspendLayout();
            // 
            // rtbLog
            // 
            this.rtbLog.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.rtbLog.Location = new System.Drawing.Point(28, 34);
            this.rtbLog.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.rtbLog.Name = "rtbLog";
            this.rtbLog.Size = new System.Drawing.Size(260, 60);
            this.rtbLog.TabIndex = 9;
            this.rtbLog.TabStop = false;
            this.rtbLog.Text = "rtbLog";
            this.rtbLog.DoubleClick += new System.EventHandler(this.rtbLog_DoubleClick);
            // 
            // menuMain
            // 
            this.menuMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuConfig,
            this.帮助ToolStripMenuItem});
            this.menuMain.Location = new System.Drawing.Point(0, 0);
            this.menuMain.Name = "menuMain";
            this.menuMain.Padding = new System.Windows.Forms.Padding(5, 2, 0, 2);
            this.menuMain.Size = new System.Drawing.Size(853, 25);
            this.menuMain.TabIndex = 10;
            this.menuMain.Text = "menuStrip1";
            // 
            // mnuConfig
            // 
            this.mnuConfig.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEmbeddedConfig,
            this.mnuSetup,
            this.mnuDebug,
            this.mnuConfigClearCache});
            this.mnuConfig.Name = "mnuConfig";
            this.mnuConfig.Size = new System.Drawing.Size(60, 21);
            this.mnuConfig.Text = "配置(&C)";
            // 
            // mnuEmbeddedConfig
            // 
            this.mnuEmbeddedConfig.Name = "mnuEmbeddedConfig";
            this.mnuEmbeddedConfig.Size = new System.Drawing.Size(124, 22);
            this.mnuEmbeddedConfig.Text = "系统配置";
            this.mnuEmbeddedConfig.Visible = false;
            this.mnuEmbeddedConfig.Click += new System.EventHandler(this.mnuEmbeddedConfig_Click);
            // 
            // mnuSetup
            // 
            this.mnuSetup.Name = "mnuSetup";
            this.mnuSetup.Size = new System.Drawing.Size(124, 22);
            this.mnuSetup.Text = "系统配置";
            this.mnuSetup.Click += new System.EventHandler(this.mnuSetup_Click);
            // 
            // mnuDebug
            // 
            this.mnuDebug.Name = "mnuDebug";
            this.mnuDebug.Size = new System.Drawing.Size(124, 22);
            this.mnuDebug.Text = "调试配置";
            this.mnuDebug.Click += new System.EventHandler(this.mnuConfigSystem_Click);
            // 
            // mnuConfigClearCache
            // 
            this.mnuConfigClearCache.Name = "mnuConfigClearCache";
            this.mnuConfigClearCache.Size = new System.Drawing.Size(124, 22);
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
            this.帮助ToolStripMenuItem.Size = new System.Drawing.Size(61, 21);
            this.帮助ToolStripMenuItem.Text = "帮助(&H)";
            // 
            // mnuRegister
            // 
            this.mnuRegister.Name = "mnuRegister";
            this.mnuRegister.Size = new System.Drawing.Size(100, 22);
            this.mnuRegister.Text = "注册";
            this.mnuRegister.Click += new System.EventHandler(this.mnuRegister_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(97, 6);
            // 
            // mnuAbout
            // 
            this.mnuAbout.Name = "mnuAbout";
            this.mnuAbout.Size = new System.Drawing.Size(100, 22);
            this.mnuAbout.Text = "关于";
            this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusMessage,
            this.statusPrintWorkerId});
            this.statusStrip1.Location = new System.Drawing.Point(0, 412);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(1, 0, 13, 0);
            this.statusStrip1.Size = new System.Drawing.Size(853, 22);
            this.statusStrip1.TabIndex = 11;
            this.statusStrip1.Text = "呵呵呵呵";
            // 
            // statusMessage
            // 
            this.statusMessage.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.statusMessage.ForeColor = System.Drawing.Color.Green;
            this.statusMessage.Name = "statusMessage";
            this.statusMessage.Size = new System.Drawing.Size(781, 17);
            this.statusMessage.Spring = true;
            this.statusMessage.Text = "running ...";
            this.statusMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusPrintWorkerId
            // 
            this.statusPrintWorkerId.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.statusPrintWorkerId.Name = "statusPrintWorkerId";
            this.statusPrintWorkerId.Size = new System.Drawing.Size(58, 17);
            this.statusPrintWorkerId.Text = "工作站ID";
            this.statusPrintWorkerId.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.menuNotifyRight;
            this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Visible = true;
            this.notifyIcon.BalloonTipClicked += new System.EventHandler(this.notifyIcon_BalloonTipClicked);
            this.notifyIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseClick);
            // 
            // menuNotifyRight
            // 
            this.menuNotifyRight.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuNotifyRight.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNotifyExit});
            this.menuNotifyRight.Name = "contextMenuStrip1";
            this.menuNotifyRight.Size = new System.Drawing.Size(117, 26);
            // 
            // mnuNotifyExit
            // 
            this.mnuNotifyExit.Name = "mnuNotifyExit";
            this.mnuNotifyExit.Size = new System.Drawing.Size(116, 22);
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
            this.button2.Location = new System.Drawing.Point(564, 120);
            this.button2.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(109, 58);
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
            this.tabMain.Location = new System.Drawing.Point(10, 33);
            this.tabMain.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 1;
            this.tabMain.Size = new System.Drawing.Size(526, 320);
            this.tabMain.TabIndex = 16;
            // 
            // tabPreview
            // 
            this.tabPreview.Controls.Add(this.tabPreviewArray);
            this.tabPreview.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tabPreview.Location = new System.Drawing.Point(4, 29);
            this.tabPreview.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tabPreview.Name = "tabPreview";
            this.tabPreview.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tabPreview.Size = new System.Drawing.Size(518, 287);
            this.tabPreview.TabIndex = 0;
            this.tabPreview.Text = "标签预览";
            this.tabPreview.UseVisualStyleBackColor = true;
            // 
            // tabPreviewArray
            // 
            this.tabPreviewArray.Location = new System.Drawing.Point(37, 36);
            this.tabPreviewArray.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tabPreviewArray.Multiline = true;
            this.tabPreviewArray.Name = "tabPreviewArray";
            this.tabPreviewArray.SelectedIndex = 0;
            this.tabPreviewArray.Size = new System.Drawing.Size(183, 114);
            this.tabPreviewArray.TabIndex = 0;
            // 
            // tabLog
            // 
            this.tabLog.Controls.Add(this.rtbLog);
            this.tabLog.Location = new System.Drawing.Point(4, 29);
            this.tabLog.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tabLog.Name = "tabLog";
            this.tabLog.Padding = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tabLog.Size = new System.Drawing.Size(518, 287);
            this.tabLog.TabIndex = 1;
            this.tabLog.Text = "日志监控";
            this.tabLog.UseVisualStyleBackColor = true;
            // 
            // tabALabel
            // 
            this.tabALabel.Controls.Add(this.tabPrinters);
            this.tabALabel.Location = new System.Drawing.Point(4, 29);
            this.tabALabel.Margin = new System.Windows.Forms.Padding(2);
            this.tabALabel.Name = "tabALabel";
            this.tabALabel.Padding = new System.Windows.Forms.Padding(2);
            this.tabALabel.Size = new System.Drawing.Size(518, 287);
            this.tabALabel.TabIndex = 2;
            this.tabALabel.Text = "打印任务监控";
            this.tabALabel.UseVisualStyleBackColor = true;
            // 
            // tabPrinters
            // 
            this.tabPrinters.Location = new System.Drawing.Point(110, 62);
            this.tabPrinters.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.tabPrinters.Multiline = true;
            this.tabPrinters.Name = "tabPrinters";
            this.tabPrinters.SelectedIndex = 0;
            this.tabPrinters.Size = new System.Drawing.Size(183, 114);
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
            this.panelDebug.Location = new System.Drawing.Point(564, 56);
            this.panelDebug.Margin = new System.Windows.Forms.Padding(2);
            this.panelDebug.Name = "panelDebug";
            this.panelDebug.Size = new System.Drawing.Size(237, 46);
            this.panelDebug.TabIndex = 17;
            this.panelDebug.Visible = false;
            // 
            // chkElementBgColorEmpty
            // 
            this.chkElementBgColorEmpty.AutoSize = true;
            this.chkElementBgColorEmpty.Location = new System.Drawing.Point(2, 2);
            this.chkElementBgColorEmpty.Margin = new System.Windows.Forms.Padding(2);
            this.chkElementBgColorEmpty.Name = "chkElementBgColorEmpty";
            this.chkElementBgColorEmpty.Size = new System.Drawing.Size(112, 24);
            this.chkElementBgColorEmpty.TabIndex = 12;
            this.chkElementBgColorEmpty.Text = "元素背景透明";
            this.chkElementBgColorEmpty.UseVisualStyleBackColor = true;
            this.chkElementBgColorEmpty.Visible = false;
            this.chkElementBgColorEmpty.CheckedChanged += new System.EventHandler(this.chkElementBgColorEmpty_CheckedChanged);
            // 
            // timerLog
            // 
            this.timerLog.Enabled = true;
            this.timerLog.Interval = 1000;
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
            // timerPrinterState
            // 
            this.timerPrinterState.Tick += new System.EventHandler(this.timerPrinterState_Tick);
            // 
            // tmrHawk
            // 
            this.tmrHawk.Interval = 1000;
            this.tmrHawk.Tick += new System.EventHandler(this.tmrHawk_Tick);
            // 
            // watch
            // 
            this.watch.EnableRaisingEvents = true;
            this.watch.SynchronizingObject = this;
            this.watch.Changed += new System.IO.FileSystemEventHandler(this.watch_Changed);
            // 
            // FormPrintWorkstation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(853, 434);
            this.Controls.Add(this.panelDebug);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.menuMain);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.tabMain);
            this.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuMain;
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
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
            ((System.ComponentModel.ISupportInitialize)(this.watch)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.RichTextBox rtbLog;
        private System.Windows.Forms.MenuStrip menuMain;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripMenuItem 帮助ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mnuAbout;
        private System.Windows.Forms.ToolStripStatusLabel statusMessage;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ToolStripMenuItem mnuConfig;
        private System.Windows.Forms.ContextMenuStrip menuNotifyRight;
        private System.Windows.Forms.ToolStripMenuItem mnuNotifyExit;
        private System.Windows.Forms.ToolStripMenuItem mnuRegister;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Timer TimerLisence;
        private System.Windows.Forms.ToolStripMenuItem mnuDebug;
        private System.Windows.Forms.ToolStripMenuItem mnuConfigClearCache;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TabControl tabMain;
        private System.Windows.Forms.TabPage tabPreview;
        private System.Windows.Forms.TabPage tabLog;
        private System.Windows.Forms.TabControl tabPreviewArray;
        private System.Windows.Forms.Timer timerResize;
        private System.Windows.Forms.Panel panelDebug;
        private System.Windows.Forms.CheckBox chkElementBgColorEmpty;
        private System.Windows.Forms.Timer timerLog;
        private System.Windows.Forms.Timer timerJobBT;
        private System.Windows.Forms.ToolStripStatusLabel statusPrintWorkerId;
        private System.Windows.Forms.ToolStripMenuItem mnuSetup;
        private System.Windows.Forms.TabPage tabALabel;
        private System.Windows.Forms.TabControl tabPrinters;
        private System.Windows.Forms.Timer timerJobNL;
        private System.Windows.Forms.Timer timerJobCS;
        private System.Windows.Forms.ToolStripMenuItem mnuEmbeddedConfig;
        private System.Windows.Forms.Timer timerPrinterState;
        private System.Windows.Forms.Timer tmrHawk;
        private System.IO.FileSystemWatcher watch;
    }
}
