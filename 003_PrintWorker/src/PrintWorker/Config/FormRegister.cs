using Dalreza.Config;
using System;
using System.Windows.Forms;

namespace PrintWorker.Config
{
    /// <summary>
    /// 注册信息：本机设备摘要（提供给供应商办理授权）和当前授权状态
    /// </summary>
    public class FormRegister : Form
    {
        private readonly TextBox txtDeviceDigest = new TextBox { ReadOnly = true };
        private readonly Label lblState = new Label { AutoSize = true };

        public FormRegister()
        {
            // The close handler takes the place of save, so the single form button only closes the
            // window. It is relabelled through AcceptButton.
            FormSetup.InitSettingsForm(this, "注册", btnClose_Click, ("设备摘要：", txtDeviceDigest), ("授权状态：", lblState));
            // Set after InitSettingsForm, since that call forces non-checkbox controls to 200 px
            // wide.
            txtDeviceDigest.Width = 320;
            ((Button)this.AcceptButton).Text = "关闭(&C)";

            txtDeviceDigest.Text = License.DEVICE_DIGEST;
            // IS_VALID is checked first, so EXP_DAYS only counts for a valid licence. Zero or
            // fewer days shows as expired.
            if (!License.IS_VALID)
            {
                lblState.Text = "未注册";
            }
            else if (License.EXP_DAYS <= 0)
            {
                lblState.Text = "授权已过期";
            }
            else
            {
                lblState.Text = "已授权，剩余 " + License.EXP_DAYS + " 天";
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
