namespace PrintWorker.BarTender
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class FormBarTenderMonitor : Form
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormBarTenderMonitor));
            this.txtSummary = new TextBox();
            this.picPreview = new PictureBox();
            this.timerJob = new Timer(this.components);
            ((ISupportInitialize)this.picPreview).BeginInit();
            base.SuspendLayout();
            this.txtSummary.Dock = DockStyle.Top;
            this.txtSummary.Font = new Font("微软雅黑", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.txtSummary.ForeColor = Color.FromArgb(0, 0xc0, 0);
            this.txtSummary.Location = new Point(0, 0);
            this.txtSummary.Multiline = true;
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.ReadOnly = true;
            this.txtSummary.ScrollBars = ScrollBars.Vertical;
            this.txtSummary.Size = new Size(700, 0x38);
            this.txtSummary.TabIndex = 0x10;
            this.txtSummary.TabStop = false;
            this.picPreview.BackColor = Color.Gray;
            this.picPreview.Location = new Point(0x4b, 0x5e);
            this.picPreview.Margin = new Padding(0);
            this.picPreview.Name = "picPreview";
            this.picPreview.Size = new Size(0x200, 0x12f);
            this.picPreview.SizeMode = PictureBoxSizeMode.CenterImage;
            this.picPreview.TabIndex = 15;
            this.picPreview.TabStop = false;
            this.picPreview.WaitOnLoad = true;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Gray;
            base.ClientSize = new Size(700, 0x1c2);
            base.Controls.Add(this.txtSummary);
            base.Controls.Add(this.picPreview);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.Name = "FormBarTenderMonitor";
            this.Text = "BarTender Monitor";
            base.TopMost = true;
            base.FormClosing += new FormClosingEventHandler(this.FormBarTenderMonitor_FormClosing);
            base.Load += new EventHandler(this.FormBarTenderMonitor_Load);
            base.SizeChanged += new EventHandler(this.FormBarTenderMonitor_SizeChanged);
            ((ISupportInitialize)this.picPreview).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
