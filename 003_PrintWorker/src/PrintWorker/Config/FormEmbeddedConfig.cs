/*
 * Shows a small dialog that displays the template folder and lets the user pick a new one. On
 * load, the read-only text box is filled from the shared static ProjectConfig.TEMPLET_PATH.
 * Confirming a non-blank folder writes the path both to the box and to that setting, then restarts
 * the template file monitor. The close button only closes the form, and Dispose releases the
 * designer container before the base form.
 */
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PrintWorker.Config
{
    /// <summary>
    /// 程序配置器
    /// </summary>
    public class FormEmbeddedConfig : Form
    {
        private bool FLAG_INIT = true;

        private Label label2;
        private TextBox txtTempletPath;
        private Button btnSelectTempletPath;
        private Button btnClose;
        private IContainer components = null;

        public FormEmbeddedConfig()
        {
            InitializeComponent();
        }

        private void FormEmbeddedConfig_Load(object sender, EventArgs e)
        {
            InitControls();
        }

        private void InitControls()
        {
            // Overrides the placeholder title that InitializeComponent assigns earlier, during
            // construction.
            this.Text = "系统配置";
            // The box is read-only, so the folder button below is the only way to change this
            // value from the form.
            this.txtTempletPath.Text = ProjectConfig.TEMPLET_PATH;

        }


        private void btnSelectTempletPath_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.Description = "请选择模板文件存放目录 ...";
                folderDialog.ShowNewFolderButton = true; // 允许创建新文件夹
                DialogResult dr = folderDialog.ShowDialog();

                // 验证用户选择
                if (dr == DialogResult.OK && !string.IsNullOrWhiteSpace(folderDialog.SelectedPath))
                {
                    string selectedPath = folderDialog.SelectedPath;
                    this.txtTempletPath.Text = selectedPath;
                    // The setting is updated before Restart is called, so anything reading
                    // TEMPLET_PATH during the restart already sees the new folder. A cancelled
                    // dialog or a blank selection leaves both the box and the setting unchanged.
                    ProjectConfig.TEMPLET_PATH = selectedPath;
                    // 重启模板文件监视器
                    Service.TempletFileMonitor.Restart();
                }
            }

        }
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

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

        #region Windows Form Designer generated code

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormEmbeddedConfig));
            this.label2 = new System.Windows.Forms.Label();
            this.txtTempletPath = new System.Windows.Forms.TextBox();
            this.btnSelectTempletPath = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(23, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(135, 20);
            this.label2.TabIndex = 8;
            this.label2.Text = "模板文件存放目录：";
            // 
            // txtTempletPath
            // 
            this.txtTempletPath.Location = new System.Drawing.Point(150, 20);
            this.txtTempletPath.Name = "txtTempletPath";
            this.txtTempletPath.ReadOnly = true;
            this.txtTempletPath.Size = new System.Drawing.Size(517, 26);
            this.txtTempletPath.TabIndex = 2;
            // 
            // btnSelectTempletPath
            // 
            this.btnSelectTempletPath.Location = new System.Drawing.Point(150, 61);
            this.btnSelectTempletPath.Name = "btnSelectTempletPath";
            this.btnSelectTempletPath.Size = new System.Drawing.Size(150, 42);
            this.btnSelectTempletPath.TabIndex = 3;
            this.btnSelectTempletPath.Text = "选择模板目录(&S)";
            this.btnSelectTempletPath.UseVisualStyleBackColor = true;
            this.btnSelectTempletPath.Click += new System.EventHandler(this.btnSelectTempletPath_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(547, 121);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(120, 42);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "关闭(&C)";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // FormEmbeddedConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 175);
            this.Controls.Add(this.btnSelectTempletPath);
            this.Controls.Add(this.txtTempletPath);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnClose);
            this.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormEmbeddedConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormEmbeddedConfig";
            this.Load += new System.EventHandler(this.FormEmbeddedConfig_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
