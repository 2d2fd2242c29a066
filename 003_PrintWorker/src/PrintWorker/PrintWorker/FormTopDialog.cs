using System;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace PrintWorker.PrintWorker
{
    /// <summary>
    /// 置顶显示指定打印机的设置对话框（调用方窗口之上），关闭后随即结束。
    /// </summary>
    public class FormTopDialog : Form
    {
        private readonly string printerName;

        public FormTopDialog(string title, string printerName)
        {
            this.printerName = printerName;
            Text = title;
            TopMost = true;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            Size = new System.Drawing.Size(1, 1);
            Shown += FormTopDialog_Shown;
        }

        private void FormTopDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                using (PrintDialog dialog = new PrintDialog())
                {
                    dialog.PrinterSettings = new PrinterSettings { PrinterName = printerName };
                    dialog.UseEXDialog = true;
                    dialog.ShowDialog(this);
                }
            }
            finally
            {
                Close();
            }
        }
    }
}
