/*
 * Builds a fixed-size, centered dialog that tells the user the WebView2 runtime is missing. Its
 * single OK button closes the dialog and also answers the Enter key.
 */
using System.Drawing;
using System.Windows.Forms;
using BradeNex.Framework.Entity;

namespace BradeNex.Framework
{
    /// <summary>
    /// 提示缺少浏览器运行环境（Microsoft Edge WebView2 Runtime）。
    /// </summary>
    public class FormEnv : System.Windows.Forms.Form
    {
        public FormEnv()
        {
            Text = "运行环境";
            ClientSize = new Size(420, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            Label label = new Label() { Text = "缺少浏览器运行环境：请安装 Microsoft Edge WebView2 Runtime 后重试。", Location = new Point(20, 20), Size = new Size(380, 50) };
            Button ok = new Button() { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(310, 85) };
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            // Runs last, so every control is already in Controls when the language pack handles
            // the form.
            LangPack.GetLangPack().BatchForm(this);
        }
    }
}
