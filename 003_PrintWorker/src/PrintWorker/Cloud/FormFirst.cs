/*
 * Shows a first-run welcome dialog with two buttons. Each stores the login or register URL through
 * CloudConfig.setUrl, writes IsFirstOpen=0 to the app config and closes the dialog with
 * DialogResult OK.
 */
using System;
using System.Windows.Forms;

namespace PrintWorker.Cloud
{
    public partial class FormFirst : Form
    {
        public FormFirst()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            CloudConfig.setUrl(CloudConfig.url_login);
            CloudConfig.UpdateAppConfig("IsFirstOpen", "0");
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            CloudConfig.setUrl(CloudConfig.url_register);
            CloudConfig.UpdateAppConfig("IsFirstOpen", "0");
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void FormFirst_Load(object sender, EventArgs e)
        {
            this.Text = CloudConfig.APP_TITLE;
            // The designer text holds a {PROJECT_NAME} placeholder, replaced here with APP_TITLE.
            lblTips.Text = lblTips.Text.Replace("{PROJECT_NAME}", CloudConfig.APP_TITLE);
        }

    }
}
