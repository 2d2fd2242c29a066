using BradeNex.Framework.Util;
using System;
using System.Windows.Forms;

namespace PrintWorker.Config
{
    /// <summary>
    /// 系统配置：托盘、WebSocket服务与鹰眼检测，写入config.ini，重启后生效
    /// </summary>
    public class FormSetup : Form
    {
        private readonly CheckBox chkAutoHideToTray = new CheckBox { Text = "启动后隐藏到托盘", AutoSize = true };
        private readonly CheckBox chkWsServiceEnable = new CheckBox { Text = "启用WebSocket服务", AutoSize = true };
        private readonly NumericUpDown nudHeartMinutes = new NumericUpDown { Maximum = 100000 };
        private readonly CheckBox chkInspectorMode = new CheckBox { Text = "启用鹰眼检测", AutoSize = true };
        private readonly TextBox txtInspectorServerIp = new TextBox();
        private readonly NumericUpDown nudInspectorServerPort = new NumericUpDown { Maximum = 65535 };
        private readonly NumericUpDown nudInspectorTimeout = new NumericUpDown { Maximum = 100000 };
        private readonly TextBox txtInspectorCommPort = new TextBox();

        public FormSetup()
        {
            InitSettingsForm(this, "系统配置", btnSave_Click,
                ("", chkAutoHideToTray), ("", chkWsServiceEnable), ("心跳间隔（分钟，0为不发送）：", nudHeartMinutes),
                ("", chkInspectorMode), ("检测服务器IP：", txtInspectorServerIp), ("检测服务器端口：", nudInspectorServerPort),
                ("检测超时（秒，0为不限）：", nudInspectorTimeout), ("指示灯串口：", txtInspectorCommPort));

            chkAutoHideToTray.Checked = ProjectConfig.AUTO_HIDE_TO_TRAY;
            chkWsServiceEnable.Checked = ProjectConfig.WS_SERVICE_ENABLE;
            nudHeartMinutes.Value = Num(ProjectConfig.HEART_MINUTES);
            chkInspectorMode.Checked = ProjectConfig.INSPECTOR_MODE;
            txtInspectorServerIp.Text = ProjectConfig.INSPECTOR_SERVER_IP;
            nudInspectorServerPort.Value = Num(ProjectConfig.INSPECTOR_SERVER_PORT);
            nudInspectorTimeout.Value = Num(ProjectConfig.INSPECTOR_TIMEOUT);
            txtInspectorCommPort.Text = ProjectConfig.INSPECTOR_COMM_PORT;
        }

        private static int Num(string value)
        {
            // Empty or non-numeric text gives 0, and negatives flip sign ("-5" gives 5), because
            // the controls' minimum is 0.
            return int.TryParse(value, out int n) ? Math.Abs(n) : 0;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            ProjectConfig.AUTO_HIDE_TO_TRAY = chkAutoHideToTray.Checked;
            ProjectConfig.WS_SERVICE_ENABLE = chkWsServiceEnable.Checked;
            ProjectConfig.HEART_MINUTES = nudHeartMinutes.Value.ToString();
            ProjectConfig.INSPECTOR_MODE = chkInspectorMode.Checked;
            // Surrounding spaces are dropped before storing.
            ProjectConfig.INSPECTOR_SERVER_IP = txtInspectorServerIp.Text.Trim();
            ProjectConfig.INSPECTOR_SERVER_PORT = nudInspectorServerPort.Value.ToString();
            ProjectConfig.INSPECTOR_TIMEOUT = nudInspectorTimeout.Value.ToString();
            ProjectConfig.INSPECTOR_COMM_PORT = txtInspectorCommPort.Text.Trim();
            // Values are only stored here; the message tells the user they take effect after a
            // restart.
            Log.Info("系统配置已保存，重启后生效。");
            this.Close();
        }

        /// <summary>
        /// 配置窗体的布局：每行一个说明和一个控件，最后是保存按钮
        /// </summary>
        internal static void InitSettingsForm(Form form, string title, EventHandler save, params (string text, Control control)[] rows)
        {
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(16) };
            // The two-column table fills row by row, so each caption lands in column 0 and its
            // control in column 1.
            foreach (var (text, control) in rows)
            {
                table.Controls.Add(new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left });
                // Checkboxes keep their AutoSize width.
                if (!(control is CheckBox)) control.Width = 200;
                table.Controls.Add(control);
            }
            Button btnSave = new Button { Text = "保存(&S)", Size = new System.Drawing.Size(120, 36) };
            btnSave.Click += save;
            // The save button goes right below the last row, in the control column.
            table.Controls.Add(btnSave, 1, rows.Length);

            // Enter triggers save. FormRegister relies on AcceptButton being this button to change
            // its caption.
            form.AcceptButton = btnSave;
            // Each row adds 30 px to the height. Example: 8 rows gives 80 + 240 = 320.
            form.ClientSize = new System.Drawing.Size(520, 80 + 30 * rows.Length);
            form.Controls.Add(table);
            form.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.Text = title;
        }
    }
}
