/*
 * Test form that decrypts a Base64 RSA ciphertext with a Base64-encoded private key, using
 * BouncyCastle. The button passes the key box and the ciphertext box to Decrypt. It writes the
 * result to the console and shows it in the plain-text box. The key box is filled from the form's
 * resources and the ciphertext box from a literal set in InitializeComponent.
 */
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using PrintWorker.Config;
using PrintWorker.VLabel;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace PrintWorker.Test
{
    public class FormRSA : Form
    {
        private TextBox txtPrivateKey;
        private Button btnReadPrivateKey;
        private TextBox txtCipherText;
        private TextBox txtPlain;
        private IContainer components = null;
        public FormRSA()
        {
            InitializeComponent();
        }

        private void FormRSA_Load(object sender, EventArgs e)
        {
        }

        private void btnReadPrivateKey_Click(object sender, EventArgs e)
        {
            string privateKeyBase64 = txtPrivateKey.Text;
            string cipherTextBase64 = txtCipherText.Text;
            string plaintext = Decrypt(cipherTextBase64, privateKeyBase64);
            Console.WriteLine("解密后原文：");
            Console.WriteLine(plaintext);
            txtPlain.Text = plaintext;
        }

        /// <summary>
        /// Invalid Base64 in either argument throws a FormatException. A key that PrivateKeyFactory
        /// cannot parse also throws. Nothing here catches these, so they reach the button's click
        /// handler.
        /// </summary>
        public static string Decrypt(string cipherTextBase64, string privateKeyBase64)
        {
            byte[] privateKeyBytes = Convert.FromBase64String(privateKeyBase64);
            byte[] cipherBytes = Convert.FromBase64String(cipherTextBase64);

            var privateKey = PrivateKeyFactory.CreateKey(privateKeyBytes);
            var engine = new RsaEngine();
            // OAEP is configured with SHA-256 as its hash and SHA-1 for the mask generation
            // function, with no label. The ciphertext must have been produced with the same
            // pairing, or ProcessBlock throws.
            var cipher = new OaepEncoding(engine, new Org.BouncyCastle.Crypto.Digests.Sha256Digest(), new Org.BouncyCastle.Crypto.Digests.Sha1Digest(), null);
            cipher.Init(false, privateKey);

            // The whole ciphertext is handled as one RSA block, so it must be exactly one block
            // long.
            var plainBytes = cipher.ProcessBlock(cipherBytes, 0, cipherBytes.Length);
            return Encoding.UTF8.GetString(plainBytes);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormRSA));
            txtPrivateKey = new TextBox();
            btnReadPrivateKey = new Button();
            txtCipherText = new TextBox();
            txtPlain = new TextBox();
            SuspendLayout();
            // 
            // txtPrivateKey
            // 
            txtPrivateKey.Location = new Point(16, 20);
            txtPrivateKey.Margin = new Padding(4, 5, 4, 5);
            txtPrivateKey.Multiline = true;
            txtPrivateKey.Name = "txtPrivateKey";
            txtPrivateKey.Size = new Size(1033, 206);
            txtPrivateKey.TabIndex = 0;
            txtPrivateKey.Text = resources.GetString("txtPrivateKey.Text");
            // 
            // btnReadPrivateKey
            // 
            btnReadPrivateKey.Location = new Point(1057, 188);
            btnReadPrivateKey.Margin = new Padding(4, 5, 4, 5);
            btnReadPrivateKey.Name = "btnReadPrivateKey";
            btnReadPrivateKey.Size = new Size(164, 38);
            btnReadPrivateKey.TabIndex = 1;
            btnReadPrivateKey.Text = "读入私钥，解密密文";
            btnReadPrivateKey.UseVisualStyleBackColor = true;
            btnReadPrivateKey.Click += btnReadPrivateKey_Click;
            // 
            // txtCipherText
            // 
            txtCipherText.Location = new Point(17, 236);
            txtCipherText.Margin = new Padding(4, 5, 4, 5);
            txtCipherText.Multiline = true;
            txtCipherText.Name = "txtCipherText";
            txtCipherText.Size = new Size(1033, 174);
            txtCipherText.TabIndex = 2;
            txtCipherText.Text = "gB2Xr+Jg960D+tgZjD/TTsk5r/XpBOyrizqJUjXd4CdzPqBMwmjHhrqOuzmukHSmSKIm4gcuz7gj5ZOA+82JBiW/Vnqq95JpwIAlKVkVI/HqpjoDSKDpGZLeDrByBtzG6AnEhSBPU61BininDEJ4Eg4CWfPuUYSRj1KNi/rie1M=";
            // 
            // txtPlain
            // 
            txtPlain.Location = new Point(17, 420);
            txtPlain.Margin = new Padding(4, 5, 4, 5);
            txtPlain.Multiline = true;
            txtPlain.Name = "txtPlain";
            txtPlain.Size = new Size(1033, 68);
            txtPlain.TabIndex = 3;
            // 
            // FormRSA
            // 
            AutoScaleDimensions = new SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1234, 502);
            Controls.Add(txtPlain);
            Controls.Add(txtCipherText);
            Controls.Add(btnReadPrivateKey);
            Controls.Add(txtPrivateKey);
            Font = new Font("微软雅黑", 10.5F, FontStyle.Regular, GraphicsUnit.Point, 134);
            Margin = new Padding(4, 5, 4, 5);
            Name = "FormRSA";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FormRSA";
            Load += FormRSA_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
