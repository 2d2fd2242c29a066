using System;
using System.Windows.Forms;

namespace BradeNex.Framework.Util
{
    /// <summary>
    /// 消息框。会阻塞调用线程，直到用户关闭。
    /// </summary>
    public static class UtilMessage
    {
        public static void ShowMessage(string message)
        {
            MessageBox.Show(message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowError(string message)
        {
            MessageBox.Show(message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowError(Exception ex)
        {
            ShowError(ex.Message);
        }

        public static DialogResult ShowConfirm(string message)
        {
            return MessageBox.Show(message, "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}
