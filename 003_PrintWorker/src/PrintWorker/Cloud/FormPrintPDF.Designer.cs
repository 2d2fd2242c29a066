namespace PrintWorker.Cloud
{
    partial class FormPrintPDF
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.btnSelectFile = new System.Windows.Forms.Button();
            this.lnkCut = new System.Windows.Forms.LinkLabel();
            this.radioZoom = new System.Windows.Forms.RadioButton();
            this.radioFull = new System.Windows.Forms.RadioButton();
            this.radio0 = new System.Windows.Forms.RadioButton();
            this.radio90 = new System.Windows.Forms.RadioButton();
            this.radio180 = new System.Windows.Forms.RadioButton();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.nudWidth = new System.Windows.Forms.NumericUpDown();
            this.nudHeight = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDown4 = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.cboPrinters = new System.Windows.Forms.ComboBox();
            this.nudStart = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.nudFinal = new System.Windows.Forms.NumericUpDown();
            this.label11 = new System.Windows.Forms.Label();
            this.nudCopies = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.btnPrint = new System.Windows.Forms.Button();
            this.pctPreview = new System.Windows.Forms.PictureBox();
            this.lblNotice = new System.Windows.Forms.Label();
            this.pctThumb1 = new System.Windows.Forms.PictureBox();
            this.pctThumb2 = new System.Windows.Forms.PictureBox();
            this.pctThumb3 = new System.Windows.Forms.PictureBox();
            this.pctThumb4 = new System.Windows.Forms.PictureBox();
            this.pctThumb5 = new System.Windows.Forms.PictureBox();
            this.btnLeft = new System.Windows.Forms.Button();
            this.btnRight = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radio270 = new System.Windows.Forms.RadioButton();
            this.btnPrintToPDF = new System.Windows.Forms.Button();
            this.btnPrintToImage = new System.Windows.Forms.Button();
            this.chkDistinct = new System.Windows.Forms.CheckBox();
            this.btnConvertToLabel = new System.Windows.Forms.Button();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.chkCut = new System.Windows.Forms.CheckBox();
            this.lblSize = new System.Windows.Forms.Label();
            this.btnMerge = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFinal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCopies)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctPreview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtFileName
            // 
            this.txtFileName.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtFileName.Location = new System.Drawing.Point(8, 9);
            this.txtFileName.Margin = new System.Windows.Forms.Padding(2);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.ReadOnly = true;
            this.txtFileName.Size = new System.Drawing.Size(215, 26);
            this.txtFileName.TabIndex = 0;
            // 
            // btnSelectFile
            // 
            this.btnSelectFile.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSelectFile.ForeColor = System.Drawing.Color.RoyalBlue;
            this.btnSelectFile.Location = new System.Drawing.Point(225, 9);
            this.btnSelectFile.Margin = new System.Windows.Forms.Padding(2);
            this.btnSelectFile.Name = "btnSelectFile";
            this.btnSelectFile.Size = new System.Drawing.Size(95, 26);
            this.btnSelectFile.TabIndex = 1;
            this.btnSelectFile.Text = "选择PDF文件";
            this.btnSelectFile.UseVisualStyleBackColor = true;
            this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
            // 
            // lnkCut
            // 
            this.lnkCut.AutoSize = true;
            this.lnkCut.Location = new System.Drawing.Point(132, 631);
            this.lnkCut.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lnkCut.Name = "lnkCut";
            this.lnkCut.Size = new System.Drawing.Size(91, 14);
            this.lnkCut.TabIndex = 2;
            this.lnkCut.TabStop = true;
            this.lnkCut.Text = "裁剪部分区域";
            this.lnkCut.Visible = false;
            this.lnkCut.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkCut_LinkClicked);
            // 
            // radioZoom
            // 
            this.radioZoom.Checked = true;
            this.radioZoom.Location = new System.Drawing.Point(11, 25);
            this.radioZoom.Margin = new System.Windows.Forms.Padding(2);
            this.radioZoom.Name = "radioZoom";
            this.radioZoom.Size = new System.Drawing.Size(246, 29);
            this.radioZoom.TabIndex = 5;
            this.radioZoom.TabStop = true;
            this.radioZoom.Text = "等比—不变形保持原始比例";
            this.radioZoom.UseVisualStyleBackColor = true;
            // 
            // radioFull
            // 
            this.radioFull.Location = new System.Drawing.Point(11, 58);
            this.radioFull.Margin = new System.Windows.Forms.Padding(2);
            this.radioFull.Name = "radioFull";
            this.radioFull.Size = new System.Drawing.Size(214, 26);
            this.radioFull.TabIndex = 6;
            this.radioFull.Text = "撑满—拉伸变形充满整个标签";
            this.radioFull.UseVisualStyleBackColor = true;
            // 
            // radio0
            // 
            this.radio0.Checked = true;
            this.radio0.Location = new System.Drawing.Point(11, 25);
            this.radio0.Margin = new System.Windows.Forms.Padding(2);
            this.radio0.Name = "radio0";
            this.radio0.Size = new System.Drawing.Size(70, 18);
            this.radio0.TabIndex = 8;
            this.radio0.TabStop = true;
            this.radio0.Text = "0度";
            this.radio0.UseVisualStyleBackColor = true;
            this.radio0.CheckedChanged += new System.EventHandler(this.radio0_CheckedChanged);
            // 
            // radio90
            // 
            this.radio90.Location = new System.Drawing.Point(85, 25);
            this.radio90.Margin = new System.Windows.Forms.Padding(2);
            this.radio90.Name = "radio90";
            this.radio90.Size = new System.Drawing.Size(75, 18);
            this.radio90.TabIndex = 9;
            this.radio90.Text = "90度";
            this.radio90.UseVisualStyleBackColor = true;
            this.radio90.CheckedChanged += new System.EventHandler(this.radio90_CheckedChanged);
            // 
            // radio180
            // 
            this.radio180.Location = new System.Drawing.Point(164, 25);
            this.radio180.Margin = new System.Windows.Forms.Padding(2);
            this.radio180.Name = "radio180";
            this.radio180.Size = new System.Drawing.Size(75, 18);
            this.radio180.TabIndex = 10;
            this.radio180.Text = "180度";
            this.radio180.UseVisualStyleBackColor = true;
            this.radio180.CheckedChanged += new System.EventHandler(this.radio180_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new System.Drawing.Point(3, 215);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(37, 14);
            this.label3.TabIndex = 11;
            this.label3.Text = "尺寸";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 238);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(98, 14);
            this.label4.TabIndex = 12;
            this.label4.Text = "宽度（毫米mm)";
            // 
            // nudWidth
            // 
            this.nudWidth.Location = new System.Drawing.Point(6, 260);
            this.nudWidth.Margin = new System.Windows.Forms.Padding(2);
            this.nudWidth.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudWidth.Name = "nudWidth";
            this.nudWidth.Size = new System.Drawing.Size(135, 23);
            this.nudWidth.TabIndex = 13;
            // 
            // nudHeight
            // 
            this.nudHeight.Location = new System.Drawing.Point(181, 260);
            this.nudHeight.Margin = new System.Windows.Forms.Padding(2);
            this.nudHeight.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudHeight.Name = "nudHeight";
            this.nudHeight.Size = new System.Drawing.Size(135, 23);
            this.nudHeight.TabIndex = 15;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(181, 238);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(98, 14);
            this.label5.TabIndex = 14;
            this.label5.Text = "高度（毫米mm)";
            // 
            // numericUpDown3
            // 
            this.numericUpDown3.Location = new System.Drawing.Point(194, 647);
            this.numericUpDown3.Margin = new System.Windows.Forms.Padding(2);
            this.numericUpDown3.Name = "numericUpDown3";
            this.numericUpDown3.Size = new System.Drawing.Size(135, 23);
            this.numericUpDown3.TabIndex = 19;
            this.numericUpDown3.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(194, 625);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(35, 14);
            this.label6.TabIndex = 18;
            this.label6.Text = "列距";
            this.label6.Visible = false;
            // 
            // numericUpDown4
            // 
            this.numericUpDown4.Location = new System.Drawing.Point(19, 647);
            this.numericUpDown4.Margin = new System.Windows.Forms.Padding(2);
            this.numericUpDown4.Name = "numericUpDown4";
            this.numericUpDown4.Size = new System.Drawing.Size(135, 23);
            this.numericUpDown4.TabIndex = 17;
            this.numericUpDown4.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(19, 625);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 14);
            this.label7.TabIndex = 16;
            this.label7.Text = "列数";
            this.label7.Visible = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 326);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(49, 14);
            this.label8.TabIndex = 21;
            this.label8.Text = "打印机";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label9.Location = new System.Drawing.Point(3, 302);
            this.label9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(37, 14);
            this.label9.TabIndex = 20;
            this.label9.Text = "打印";
            // 
            // cboPrinters
            // 
            this.cboPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPrinters.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cboPrinters.FormattingEnabled = true;
            this.cboPrinters.Location = new System.Drawing.Point(6, 342);
            this.cboPrinters.Margin = new System.Windows.Forms.Padding(2);
            this.cboPrinters.Name = "cboPrinters";
            this.cboPrinters.Size = new System.Drawing.Size(310, 24);
            this.cboPrinters.TabIndex = 22;
            // 
            // nudStart
            // 
            this.nudStart.Location = new System.Drawing.Point(8, 404);
            this.nudStart.Margin = new System.Windows.Forms.Padding(2);
            this.nudStart.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudStart.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudStart.Name = "nudStart";
            this.nudStart.Size = new System.Drawing.Size(72, 23);
            this.nudStart.TabIndex = 24;
            this.nudStart.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(8, 382);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(63, 14);
            this.label10.TabIndex = 23;
            this.label10.Text = "打印范围";
            // 
            // nudFinal
            // 
            this.nudFinal.Location = new System.Drawing.Point(109, 404);
            this.nudFinal.Margin = new System.Windows.Forms.Padding(2);
            this.nudFinal.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudFinal.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudFinal.Name = "nudFinal";
            this.nudFinal.Size = new System.Drawing.Size(72, 23);
            this.nudFinal.TabIndex = 25;
            this.nudFinal.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(84, 405);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(21, 14);
            this.label11.TabIndex = 26;
            this.label11.Text = "至";
            // 
            // nudCopies
            // 
            this.nudCopies.Location = new System.Drawing.Point(244, 404);
            this.nudCopies.Margin = new System.Windows.Forms.Padding(2);
            this.nudCopies.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudCopies.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCopies.Name = "nudCopies";
            this.nudCopies.Size = new System.Drawing.Size(72, 23);
            this.nudCopies.TabIndex = 28;
            this.nudCopies.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(244, 382);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(63, 14);
            this.label12.TabIndex = 27;
            this.label12.Text = "打印份数";
            // 
            // btnPrint
            // 
            this.btnPrint.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnPrint.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrint.ForeColor = System.Drawing.Color.White;
            this.btnPrint.Location = new System.Drawing.Point(4, 481);
            this.btnPrint.Margin = new System.Windows.Forms.Padding(2);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(317, 39);
            this.btnPrint.TabIndex = 29;
            this.btnPrint.Text = "打印";
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // pctPreview
            // 
            this.pctPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pctPreview.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctPreview.Location = new System.Drawing.Point(341, 29);
            this.pctPreview.Margin = new System.Windows.Forms.Padding(2);
            this.pctPreview.Name = "pctPreview";
            this.pctPreview.Size = new System.Drawing.Size(607, 601);
            this.pctPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctPreview.TabIndex = 30;
            this.pctPreview.TabStop = false;
            // 
            // lblNotice
            // 
            this.lblNotice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblNotice.AutoSize = true;
            this.lblNotice.Location = new System.Drawing.Point(328, 653);
            this.lblNotice.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNotice.Name = "lblNotice";
            this.lblNotice.Size = new System.Drawing.Size(112, 14);
            this.lblNotice.TabIndex = 31;
            this.lblNotice.Text = "当前第1页/共1页";
            // 
            // pctThumb1
            // 
            this.pctThumb1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb1.Location = new System.Drawing.Point(968, 47);
            this.pctThumb1.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb1.Name = "pctThumb1";
            this.pctThumb1.Size = new System.Drawing.Size(147, 107);
            this.pctThumb1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb1.TabIndex = 32;
            this.pctThumb1.TabStop = false;
            this.pctThumb1.Visible = false;
            this.pctThumb1.Click += new System.EventHandler(this.pctThumb1_Click);
            // 
            // pctThumb2
            // 
            this.pctThumb2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb2.Location = new System.Drawing.Point(968, 158);
            this.pctThumb2.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb2.Name = "pctThumb2";
            this.pctThumb2.Size = new System.Drawing.Size(147, 107);
            this.pctThumb2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb2.TabIndex = 33;
            this.pctThumb2.TabStop = false;
            this.pctThumb2.Visible = false;
            this.pctThumb2.Click += new System.EventHandler(this.pctThumb2_Click);
            // 
            // pctThumb3
            // 
            this.pctThumb3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb3.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb3.Location = new System.Drawing.Point(968, 269);
            this.pctThumb3.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb3.Name = "pctThumb3";
            this.pctThumb3.Size = new System.Drawing.Size(147, 107);
            this.pctThumb3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb3.TabIndex = 34;
            this.pctThumb3.TabStop = false;
            this.pctThumb3.Visible = false;
            this.pctThumb3.Click += new System.EventHandler(this.pctThumb3_Click);
            // 
            // pctThumb4
            // 
            this.pctThumb4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb4.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb4.Location = new System.Drawing.Point(968, 380);
            this.pctThumb4.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb4.Name = "pctThumb4";
            this.pctThumb4.Size = new System.Drawing.Size(147, 107);
            this.pctThumb4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb4.TabIndex = 35;
            this.pctThumb4.TabStop = false;
            this.pctThumb4.Visible = false;
            this.pctThumb4.Click += new System.EventHandler(this.pctThumb4_Click);
            // 
            // pctThumb5
            // 
            this.pctThumb5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb5.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb5.Location = new System.Drawing.Point(968, 491);
            this.pctThumb5.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb5.Name = "pctThumb5";
            this.pctThumb5.Size = new System.Drawing.Size(147, 107);
            this.pctThumb5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb5.TabIndex = 36;
            this.pctThumb5.TabStop = false;
            this.pctThumb5.Visible = false;
            this.pctThumb5.Click += new System.EventHandler(this.pctThumb5_Click);
            // 
            // btnLeft
            // 
            this.btnLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLeft.Location = new System.Drawing.Point(968, 11);
            this.btnLeft.Margin = new System.Windows.Forms.Padding(2);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(144, 32);
            this.btnLeft.TabIndex = 37;
            this.btnLeft.Text = "<<";
            this.btnLeft.UseVisualStyleBackColor = true;
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            // 
            // btnRight
            // 
            this.btnRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRight.Location = new System.Drawing.Point(968, 602);
            this.btnRight.Margin = new System.Windows.Forms.Padding(2);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(147, 32);
            this.btnRight.TabIndex = 38;
            this.btnRight.Text = ">>";
            this.btnRight.UseVisualStyleBackColor = true;
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pictureBox1.Location = new System.Drawing.Point(331, 13);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(629, 630);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 39;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioZoom);
            this.groupBox1.Controls.Add(this.radioFull);
            this.groupBox1.Location = new System.Drawing.Point(5, 47);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(315, 97);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "缩放方式";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radio270);
            this.groupBox2.Controls.Add(this.radio0);
            this.groupBox2.Controls.Add(this.radio90);
            this.groupBox2.Controls.Add(this.radio180);
            this.groupBox2.Location = new System.Drawing.Point(6, 148);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(315, 55);
            this.groupBox2.TabIndex = 41;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "打印方向";
            // 
            // radio270
            // 
            this.radio270.Location = new System.Drawing.Point(247, 25);
            this.radio270.Margin = new System.Windows.Forms.Padding(2);
            this.radio270.Name = "radio270";
            this.radio270.Size = new System.Drawing.Size(75, 18);
            this.radio270.TabIndex = 11;
            this.radio270.Text = "270度";
            this.radio270.UseVisualStyleBackColor = true;
            this.radio270.CheckedChanged += new System.EventHandler(this.radio270_CheckedChanged);
            // 
            // btnPrintToPDF
            // 
            this.btnPrintToPDF.BackColor = System.Drawing.Color.Orange;
            this.btnPrintToPDF.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrintToPDF.ForeColor = System.Drawing.Color.White;
            this.btnPrintToPDF.Location = new System.Drawing.Point(4, 524);
            this.btnPrintToPDF.Margin = new System.Windows.Forms.Padding(2);
            this.btnPrintToPDF.Name = "btnPrintToPDF";
            this.btnPrintToPDF.Size = new System.Drawing.Size(317, 39);
            this.btnPrintToPDF.TabIndex = 42;
            this.btnPrintToPDF.Text = "另存新PDF";
            this.btnPrintToPDF.UseVisualStyleBackColor = false;
            this.btnPrintToPDF.Click += new System.EventHandler(this.btnPrintToPDF_Click);
            // 
            // btnPrintToImage
            // 
            this.btnPrintToImage.BackColor = System.Drawing.Color.Orange;
            this.btnPrintToImage.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrintToImage.ForeColor = System.Drawing.Color.White;
            this.btnPrintToImage.Location = new System.Drawing.Point(109, 567);
            this.btnPrintToImage.Margin = new System.Windows.Forms.Padding(2);
            this.btnPrintToImage.Name = "btnPrintToImage";
            this.btnPrintToImage.Size = new System.Drawing.Size(212, 39);
            this.btnPrintToImage.TabIndex = 43;
            this.btnPrintToImage.Text = "PDF转图片";
            this.btnPrintToImage.UseVisualStyleBackColor = false;
            this.btnPrintToImage.Click += new System.EventHandler(this.btnPrintToImage_Click);
            // 
            // chkDistinct
            // 
            this.chkDistinct.AutoSize = true;
            this.chkDistinct.Checked = true;
            this.chkDistinct.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkDistinct.Location = new System.Drawing.Point(7, 575);
            this.chkDistinct.Name = "chkDistinct";
            this.chkDistinct.Size = new System.Drawing.Size(54, 18);
            this.chkDistinct.TabIndex = 44;
            this.chkDistinct.Text = "去重";
            this.chkDistinct.UseVisualStyleBackColor = true;
            // 
            // btnConvertToLabel
            // 
            this.btnConvertToLabel.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnConvertToLabel.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnConvertToLabel.ForeColor = System.Drawing.Color.White;
            this.btnConvertToLabel.Location = new System.Drawing.Point(333, 640);
            this.btnConvertToLabel.Margin = new System.Windows.Forms.Padding(2);
            this.btnConvertToLabel.Name = "btnConvertToLabel";
            this.btnConvertToLabel.Size = new System.Drawing.Size(314, 39);
            this.btnConvertToLabel.TabIndex = 45;
            this.btnConvertToLabel.Text = "转换为标签去添加文字、图标";
            this.btnConvertToLabel.UseVisualStyleBackColor = false;
            this.btnConvertToLabel.Visible = false;
            this.btnConvertToLabel.Click += new System.EventHandler(this.btnConvertToLabel_Click);
            // 
            // pnlTop
            // 
            this.pnlTop.AllowDrop = true;
            this.pnlTop.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlTop.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.pnlTop.Location = new System.Drawing.Point(446, 211);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(432, 8);
            this.pnlTop.TabIndex = 46;
            this.pnlTop.Visible = false;
            this.pnlTop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseDown);
            this.pnlTop.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseUp);
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlBottom.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.pnlBottom.Location = new System.Drawing.Point(446, 411);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(432, 8);
            this.pnlBottom.TabIndex = 47;
            this.pnlBottom.Visible = false;
            this.pnlBottom.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlBottom_MouseDown);
            // 
            // pnlLeft
            // 
            this.pnlLeft.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlLeft.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.pnlLeft.Location = new System.Drawing.Point(446, 211);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(8, 200);
            this.pnlLeft.TabIndex = 48;
            this.pnlLeft.Visible = false;
            this.pnlLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlLeft_MouseDown);
            // 
            // pnlRight
            // 
            this.pnlRight.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlRight.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.pnlRight.Location = new System.Drawing.Point(870, 211);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(8, 200);
            this.pnlRight.TabIndex = 49;
            this.pnlRight.Visible = false;
            this.pnlRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlRight_MouseDown);
            // 
            // chkCut
            // 
            this.chkCut.AutoSize = true;
            this.chkCut.Location = new System.Drawing.Point(6, 449);
            this.chkCut.Name = "chkCut";
            this.chkCut.Size = new System.Drawing.Size(278, 18);
            this.chkCut.TabIndex = 50;
            this.chkCut.Text = "裁剪打印区域(拖动绿色边框可调整大小)";
            this.chkCut.UseVisualStyleBackColor = true;
            this.chkCut.CheckedChanged += new System.EventHandler(this.chkCut_CheckedChanged);
            // 
            // lblSize
            // 
            this.lblSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSize.Location = new System.Drawing.Point(599, 653);
            this.lblSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(361, 18);
            this.lblSize.TabIndex = 51;
            this.lblSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // btnMerge
            // 
            this.btnMerge.BackColor = System.Drawing.Color.MediumSeaGreen;
            this.btnMerge.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnMerge.ForeColor = System.Drawing.Color.White;
            this.btnMerge.Location = new System.Drawing.Point(4, 609);
            this.btnMerge.Margin = new System.Windows.Forms.Padding(2);
            this.btnMerge.Name = "btnMerge";
            this.btnMerge.Size = new System.Drawing.Size(316, 69);
            this.btnMerge.TabIndex = 52;
            this.btnMerge.Text = "合并PDF";
            this.btnMerge.UseVisualStyleBackColor = false;
            this.btnMerge.Click += new System.EventHandler(this.btnMerge_Click);
            // 
            // FormPrintPDF
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1123, 681);
            this.Controls.Add(this.btnMerge);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.pnlRight);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.chkCut);
            this.Controls.Add(this.pnlLeft);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.btnConvertToLabel);
            this.Controls.Add(this.chkDistinct);
            this.Controls.Add(this.btnPrintToImage);
            this.Controls.Add(this.btnPrintToPDF);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pctPreview);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnRight);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.pctThumb5);
            this.Controls.Add(this.pctThumb4);
            this.Controls.Add(this.pctThumb3);
            this.Controls.Add(this.pctThumb2);
            this.Controls.Add(this.pctThumb1);
            this.Controls.Add(this.lblNotice);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.nudCopies);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.nudFinal);
            this.Controls.Add(this.nudStart);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.cboPrinters);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.numericUpDown3);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.numericUpDown4);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.nudHeight);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.nudWidth);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.lnkCut);
            this.Controls.Add(this.btnSelectFile);
            this.Controls.Add(this.txtFileName);
            this.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FormPrintPDF";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "打印PDF文件";
            this.Load += new System.EventHandler(this.FormPrintPDF_Load);
            this.SizeChanged += new System.EventHandler(this.FormPrintPDF_SizeChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormPrintPDF_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FormPrintPDF_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.FormPrintPDF_DragOver);
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFinal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudCopies)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctPreview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Button btnSelectFile;
        private System.Windows.Forms.LinkLabel lnkCut;
        private System.Windows.Forms.RadioButton radioZoom;
        private System.Windows.Forms.RadioButton radioFull;
        private System.Windows.Forms.RadioButton radio0;
        private System.Windows.Forms.RadioButton radio90;
        private System.Windows.Forms.RadioButton radio180;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown nudWidth;
        private System.Windows.Forms.NumericUpDown nudHeight;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numericUpDown3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numericUpDown4;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.ComboBox cboPrinters;
        private System.Windows.Forms.NumericUpDown nudStart;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.NumericUpDown nudFinal;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown nudCopies;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.PictureBox pctPreview;
        private System.Windows.Forms.Label lblNotice;
        private System.Windows.Forms.PictureBox pctThumb1;
        private System.Windows.Forms.PictureBox pctThumb2;
        private System.Windows.Forms.PictureBox pctThumb3;
        private System.Windows.Forms.PictureBox pctThumb4;
        private System.Windows.Forms.PictureBox pctThumb5;
        private System.Windows.Forms.Button btnLeft;
        private System.Windows.Forms.Button btnRight;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radio270;
        private System.Windows.Forms.Button btnPrintToPDF;
        private System.Windows.Forms.Button btnPrintToImage;
        private System.Windows.Forms.CheckBox chkDistinct;
        private System.Windows.Forms.Button btnConvertToLabel;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.CheckBox chkCut;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.Button btnMerge;
    }
}
