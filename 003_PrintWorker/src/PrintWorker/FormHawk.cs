using System.Drawing;
using System.Windows.Forms;

namespace PrintWorker
{
    /// <summary>
    /// 鹰眼（标签检测）状态窗：打印、检测、空白标签计数和最近一条检测消息
    /// </summary>
    public class FormHawk : Form
    {
        private int totalQty = 0;
        private int printedQty = 0;
        private int inspectedQty = 0;
        private int blankQty = 0;

        private Label lblQty;
        private Label lblMessage;

        public FormHawk()
        {
            InitializeComponent();
            // Must come after InitializeComponent, because that is where lblQty is created.
            ShowQty();
        }

        /// <summary>
        /// 显示消息，正常为绿色，异常为红色
        /// </summary>
        public void SetMessage(string message, bool ok)
        {
            // These methods change labels directly, so callers on other threads must marshal to
            // the UI thread, as WinForms requires.
            lblMessage.ForeColor = ok ? Color.Green : Color.Red;
            lblMessage.Text = message;
        }

        /// <summary>
        /// 本批次的打印总数，计数重新开始
        /// </summary>
        public void SetTotalQty(int qty)
        {
            // A new batch resets every counter to zero.
            totalQty = qty;
            printedQty = 0;
            inspectedQty = 0;
            blankQty = 0;
            ShowQty();
        }

        public void AddPrintedQty(int qty)
        {
            printedQty += qty;
            ShowQty();
        }

        public void AddInspectedQty(int qty)
        {
            inspectedQty += qty;
            ShowQty();
        }

        public void AddBlankQty()
        {
            blankQty++;
            ShowQty();
        }

        private void ShowQty()
        {
            // Example: "总数：100    已打印：40    已检测：38    空白：1".
            lblQty.Text = $"总数：{totalQty}    已打印：{printedQty}    已检测：{inspectedQty}    空白：{blankQty}";
        }

        private void InitializeComponent()
        {
            this.lblQty = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblQty
            // 
            this.lblQty.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblQty.Name = "lblQty";
            this.lblQty.Padding = new System.Windows.Forms.Padding(12, 0, 0, 0);
            this.lblQty.Size = new System.Drawing.Size(600, 40);
            this.lblQty.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblMessage
            // 
            this.lblMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblMessage.Font = new System.Drawing.Font("微软雅黑", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // FormHawk
            // 
            this.ClientSize = new System.Drawing.Size(600, 160);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lblQty);
            this.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormHawk";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "鹰眼";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
