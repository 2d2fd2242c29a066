/*
 * Lets the user pick one or more image files, preview them, and print each one onto labels whose
 * width and height are given in millimetres. Chosen files go into fileNames, and LoadThumb shows
 * them five at a time as thumbnails. Selecting a thumbnail sets the shared bitmap field, and
 * SelectThumb(Image) then letterboxes the preview, computes zoom and places four green border
 * panels that form a crop frame. Dragging a border runs a drag-and-drop loop; DragOver moves the
 * panels and CalcRectClip turns the frame into rectClip in source pixels. Printing saves the
 * settings, passes a permission check through the owner form, and then PrintToPrinter builds a
 * PrintDocument. Pd_PrintPage reloads, rotates, crops, scales and optionally thresholds one file
 * per page, keeping its position in printPageIndex and copiesIndex.
 */
using System;
using System.Text;
using System.Windows.Forms;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using BradeNex.Framework.Entity;
using System.Drawing.Printing;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using PrintWorker.VLabel;
using PrintWorker.Land;
using System.Runtime.InteropServices;
using PrintWorker.Config;
using PrintWorker.Cloud;
using BradeNex.Framework.WebView;
using System.Drawing.Imaging;

namespace PrintWorker.Cloud
{
	/// <summary>
	/// 图片文件打印窗口
	/// </summary>
	public class FormPrintImage : System.Windows.Forms.Form
    {
        /// <summary>
        /// Win32 import from user32; ReleaseCapture releases the mouse capture held by a window of
        /// the calling thread.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void ReleaseCapture();//出现错误，添加引用"using System.Runtime.InteropServices";即可。
        /// <summary>
        /// Win32 import from user32; SendMessage delivers a message to the window identified by
        /// hwnd and waits for it to be processed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void SendMessage(int hwnd, int wMsg, int wParam, int lParam);
        // 语言包
        private readonly LangPack LP = LangPack.GetLangPack();

        // 定义缩放比例
        private float zoom = 1;
        /// <summary>
        /// Horizontal gap, in preview-box pixels, between the left edge of pctPreview and the
        /// letterboxed image. SelectThumb(Image) sets it, and CalcRectClip subtracts it so crop
        /// coordinates are measured from the image edge.
        /// </summary>
        private int previewImageLeft = 0;
        /// <summary>
        /// Vertical counterpart of previewImageLeft, set and used the same way.
        /// </summary>
        private int previewImageTop = 0;
        // 定义边框
        private int border = 8;
        /// <summary>
        /// Held in pixels of the rotated source bitmap, because CalcRectClip multiplies preview
        /// offsets by zoom. Pd_PrintPage uses it as the source rectangle whenever the crop frame is
        /// visible.
        /// </summary>
        private Rectangle rectClip; // 记录截取区域
        /// <summary>
        /// Number of thumbnail boxes. It is also the step that btnLeft and btnRight add to
        /// startPage, so startPage is always a multiple of five.
        /// </summary>
        private const int THUMB_COUNT = 5;
        /// <summary>
        /// Last pointer position of a border drag. The MouseDown handlers set it in screen
        /// coordinates, and DragOver replaces it with the DragEventArgs position, which is also in
        /// screen coordinates, so each delta compares like with like.
        /// </summary>
        private int startX = 0;
        private int startY = 0;
        /// <summary>
        /// Which crop border is being dragged: "TOP", "BOTTOM", "LEFT" or "RIGHT", or empty before
        /// the first drag. DragOver branches on this value.
        /// </summary>
        private string dragBorder = "";
        // 开始页
        private int startPage = 0;
        // 旋转角度
        private int rotate = 0;
        // 打印页索引
        private int printPageIndex = 0;
        // 预览图像渲染分辨率
        private int previewRenderDPI = 300;

        /// <summary>
        /// PrintImageDocument prints only while this equals "PrintToPrinter"; btnPrint_Click sets
        /// it before the permission check runs.
        /// </summary>
        private string currentAction = "PrintToPrinter";

        // 待打印文件
        private string[] fileNames = new string[0];
        // 转换出来的图片
        private Bitmap bitmap = null;

        // 返回Form实例
        private readonly Form formMain;

        // 标签最多支持打印份数
        private int maximumCopies = 1;
        // 当前打印的份数
        private int copiesIndex = 0;

        /// <summary>
        /// When true, Pd_PrintPage draws a watermark over each printed page after the image.
        /// </summary>
        public bool ADD_WATERMARK = false;

        /// <summary>
        /// Container that owns the tooltip component; it is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// pnlTop, pnlBottom, pnlLeft and pnlRight are the crop frame. Each is border pixels thick,
        /// and pnlTop.Visible is what Pd_PrintPage reads to decide whether to crop.
        /// </summary>
        private System.Windows.Forms.Panel pnlRight;
        private System.Windows.Forms.Label lblSize;
        private System.Windows.Forms.RadioButton radio270;
        private System.Windows.Forms.Panel pnlBottom;
        private System.Windows.Forms.CheckBox chkCut;
        private System.Windows.Forms.Panel pnlLeft;
        private System.Windows.Forms.Panel pnlTop;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton radio0;
        private System.Windows.Forms.RadioButton radio90;
        private System.Windows.Forms.RadioButton radio180;
        /// <summary>
        /// Main preview box. It uses Zoom size mode, and SelectThumb(Image) reproduces the same
        /// letterboxing to align the crop frame with it.
        /// </summary>
        private System.Windows.Forms.PictureBox pctPreview;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblNotice;
        private System.Windows.Forms.Button btnPrint;
        private System.Windows.Forms.NumericUpDown nudCopies;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.NumericUpDown nudFinal;
        private System.Windows.Forms.NumericUpDown nudStart;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cboPrinters;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericUpDown3;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown numericUpDown4;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown nudHeight;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown nudWidth;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.LinkLabel lnkCut;
        private System.Windows.Forms.Button btnSelectFile;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioZoom;
        private System.Windows.Forms.RadioButton radioFull;
        private System.Windows.Forms.Button btnRight;
        private System.Windows.Forms.Button btnLeft;
        /// <summary>
        /// The five thumbnail boxes. Each Tag holds the 1-based file number as a string.
        /// </summary>
        private System.Windows.Forms.PictureBox pctThumb5;
        private System.Windows.Forms.PictureBox pctThumb4;
        private System.Windows.Forms.PictureBox pctThumb3;
        private System.Windows.Forms.PictureBox pctThumb2;
        private System.Windows.Forms.PictureBox pctThumb1;
        private System.Windows.Forms.RadioButton radioOriginal;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolTip tltZoomType;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.PictureBox pictureBox4;
        private System.Windows.Forms.PictureBox pictureBox3;


        /// <summary>
        /// formMain is later cast to FormCloudMain or FormLandMain, depending on the project mode.
        /// Passing a form of the other type makes that cast throw InvalidCastException.
        /// </summary>
        public FormPrintImage(Form formMain)
        {
            this.formMain = formMain;
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();


        }


        /// <summary>
        /// Multi-select file dialog. On OK it resets rotation, sets the page range to cover every
        /// file, sets copies to 1 and shows the first page of thumbnails.
        /// </summary>
        private void btnSelectFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.Filter = LP.L("图片文件") + @"(*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tiff;*.wmf)|*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.tiff;*.wmf";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                fileNames = openFileDialog.FileNames;

                // If this changes the selection, radio0_CheckedChanged runs and reloads whatever
                // txtFileName held before this click; the lines below then replace bitmap with the
                // newly chosen files.
                radio0.Checked = true;
                txtFileName.Text = fileNames[0];
                nudStart.Value = 1;
                // nudFinal accepts at most 10000, so a larger selection makes this assignment
                // throw ArgumentOutOfRangeException.
                nudFinal.Value = fileNames.Length;
                nudCopies.Value = 1;
                startPage = 0;
                loadOriginalBitmap(txtFileName.Text);
                // Loads the thumbnail page starting at startPage 0 and selects its first entry,
                // which sets the preview and the crop frame.
                LoadThumb();
            }
        }

        /// <summary>
        /// Hides all five boxes, then fills as many as remain from startPage onward. Each call to
        /// loadOriginalBitmap creates a new Bitmap, so every box gets its own image object.
        /// Example: with 7 files and startPage 5, only i = 0 and 1 run, the tags become "6" and
        /// "7", and boxes 3 to 5 stay hidden.
        /// </summary>
        private void LoadThumb()
        {
            pctThumb1.Visible = false;
            pctThumb2.Visible = false;
            pctThumb3.Visible = false;
            pctThumb4.Visible = false;
            pctThumb5.Visible = false;
            for (int i = 0; i + startPage < fileNames.Length && i < THUMB_COUNT; i++)
            {
                loadOriginalBitmap(fileNames[i + startPage]);

                switch (i)
                {
                    case 0:
                        pctThumb1.Image = bitmap;
                        pctThumb1.Visible = true;
                        pctThumb1.Tag = (i + startPage + 1).ToString();
                        // The first box is selected as soon as its image and tag are set, so the
                        // preview and page notice show the first file on this page.
                        pctThumb1_Click(null, null);
                        break;
                    case 1:
                        pctThumb2.Image = bitmap;
                        pctThumb2.Visible = true;
                        pctThumb2.Tag = (i + startPage + 1).ToString();
                        break;
                    case 2:
                        pctThumb3.Image = bitmap;
                        pctThumb3.Visible = true;
                        pctThumb3.Tag = (i + startPage + 1).ToString();
                        break;
                    case 3:
                        pctThumb4.Image = bitmap;
                        pctThumb4.Visible = true;
                        pctThumb4.Tag = (i + startPage + 1).ToString();
                        break;
                    case 4:
                        pctThumb5.Image = bitmap;
                        pctThumb5.Visible = true;
                        pctThumb5.Tag = (i + startPage + 1).ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Re-lays out the preview and crop frame from the current bitmap. Passing a Bitmap selects
        /// the SelectThumb(Image) overload, not the PictureBox one. With no bitmap loaded, nothing
        /// happens.
        /// </summary>
        private void LoadImage()
        {
            int actualWidth, actualHeight;
            int dpi = getDpi(cboPrinters.Text);
            if (bitmap != null)
            {
                actualWidth = bitmap.Width;
                actualHeight = bitmap.Height;
               


                SelectThumb(bitmap);
            }
        }

        /// <summary>
        /// 获取 指定 打印机的DPI值
        /// </summary>
        /// <returns></returns>
        private int getDpi(string printerName)
        {
            // Uses the X value of the last resolution entry the driver reports, then clamps it to
            // the range 203..600. With no entries the value stays 203, and any smaller value,
            // including a non-positive one, becomes 203.
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = printerName;
            int dpi = 203;
            if (pd.PrinterSettings.PrinterResolutions.Count > 0)
            {
                dpi = pd.PrinterSettings.PrinterResolutions[pd.PrinterSettings.PrinterResolutions.Count - 1].X;
            }
            // Example: a last entry of 1200 becomes 600, and an entry of 300 is kept as it is.
            if (dpi > 600)
            {
                dpi = 600;
            }
            if (dpi < 203)
            {
                dpi = 203;
            }

            return dpi;
        }


        /// <summary>
        /// Localizes the tooltips and the form, fills the printer list, then restores label size
        /// and scaling mode from CloudConfig.
        /// </summary>
        private void FormPrintImage_Load(object sender, EventArgs e)
        {
            this.tltZoomType.SetToolTip(pictureBox4, LP.L("图片将会根据设置的打印机标签纸尺寸自动拉伸变形，以撑满整个纸张进行打印"));
            this.tltZoomType.SetToolTip(pictureBox3, LP.L("不改变图片尺寸直接打印，但当图片尺寸大于打印机标签纸尺寸时，图片内容将打印不全"));
            this.tltZoomType.SetToolTip(pictureBox2, LP.L("当图片尺寸大于/小于打印机标签纸尺寸，图片将等比例放大/缩小，以保证图片内容完整打印"));
            this.tltZoomType.SetToolTip(radioOriginal, LP.L("不改变图片尺寸直接打印，但当图片尺寸大于打印机标签纸尺寸时，图片内容将打印不全"));
            this.tltZoomType.SetToolTip(radioZoom, LP.L("当图片尺寸大于/小于打印机标签纸尺寸，图片将等比例放大/缩小，以保证图片内容完整打印"));
            this.tltZoomType.SetToolTip(radioFull, LP.L("图片将会根据设置的打印机标签纸尺寸自动拉伸变形，以撑满整个纸张进行打印"));
            this.tltZoomType.ToolTipTitle = LP.L("缩放方式");

            LP.BatchForm(this);

            // 设置默认打印机
            PrintDocument pdoc = new PrintDocument();
            // A new PrintDocument starts out with the system default printer, which is used unless
            // a saved name exists.
            string printerName = pdoc.PrinterSettings.PrinterName;
            // A saved printer name wins over the default. If no installed printer matches it, no
            // item is selected and cboPrinters.Text stays empty.
            string savedPrinterName = CloudConfig.GetAppConfig("PrinterName");
            if(savedPrinterName != null)
            {
                printerName = savedPrinterName;
            }

            System.Drawing.Printing.PrinterSettings.StringCollection printer = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
            for (int i = 0; i < printer.Count; i++)
            {
                this.cboPrinters.Items.Add(printer[i].ToString());
                if (printer[i].ToString().Equals(printerName))
                {
                    this.cboPrinters.SelectedIndex = i;
                }
            }

            // Called explicitly so previewRenderDPI is recomputed even when no item was selected
            // and SelectedIndexChanged never fired.
            cboPrinters_SelectedIndexChanged(null, null);

            // 标签宽度，标签高度
            try
            {
                // 打印宽度
                string strPaperWidth = CloudConfig.GetAppConfig("PaperWidth");
                // Falls back to a 60 by 40 millimetre label when nothing has been saved.
                if (strPaperWidth == null)
                {
                    strPaperWidth = "60";
                }
                // A saved value that is not an integer, or that lies outside the control's range,
                // throws here. The empty catch then skips the remaining restores, so the designer
                // defaults stay.
                nudWidth.Value = int.Parse(strPaperWidth);

                // 打印高度
                string strPaperHeight = CloudConfig.GetAppConfig("PaperHeight");
                if (strPaperHeight == null)
                {
                    strPaperHeight = "40";
                }
                nudHeight.Value = int.Parse(strPaperHeight);

                // 缩放方式
                radioZoom.Checked = true;
                // Only "original" and "full" change the mode; any other saved value leaves the
                // proportional zoom mode checked.
                string zoomType = CloudConfig.GetAppConfig("ZoomType");
                if (zoomType != null)
                {
                    if (zoomType.Equals("original"))
                    {
                        radioOriginal.Checked = true;
                    }
                    else if (zoomType.Equals("full"))
                    {
                        radioFull.Checked = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Removes the highlight from every thumbnail so SelectThumb(PictureBox) can mark just the
        /// chosen one.
        /// </summary>
        private void ClearBorder()
        {
            pctThumb1.BorderStyle = BorderStyle.None;
            pctThumb2.BorderStyle = BorderStyle.None;
            pctThumb3.BorderStyle = BorderStyle.None;
            pctThumb4.BorderStyle = BorderStyle.None;
            pctThumb5.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// Needs a loaded bitmap and a label larger than 1 mm in each direction. It saves the
        /// settings, then routes the job by project mode; if neither mode flag is set, nothing
        /// prints.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (bitmap == null)
            {
                return;
            }

            // Rejects 0 and 1 mm because the dimensions are later used to size the page and the
            // image area.
            if (nudWidth.Value <= 1 || nudHeight.Value <= 1)
            {
                MessageBox.Show("请输入正确的标签宽度和高度（以毫米为单位）。", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            CloudConfig.UpdateAppConfig("PaperWidth", nudWidth.Value.ToString());
            CloudConfig.UpdateAppConfig("PaperHeight", nudHeight.Value.ToString());
            // Uses the same three keywords that FormPrintImage_Load reads back.
            string zoomType = "zoom";
            if (radioOriginal.Checked)
            {
                zoomType = "original";
            }
            else if (radioZoom.Checked)
            {
                zoomType = "zoom";
            }
            else
            {
                zoomType = "full";
            }
            CloudConfig.UpdateAppConfig("ZoomType", zoomType);
            CloudConfig.UpdateAppConfig("PrinterName", cboPrinters.Text);

            // Must be set before either route, because PrintImageDocument checks it when printing
            // finally starts.
            currentAction = "PrintToPrinter";

            // In cloud mode the owner form receives the copy count and the start and end page;
            // this method starts no printing itself on that path.
            if (ProjectConfig.IS_CLOUD)
            {
                ((FormCloudMain)formMain).CheckImagePrintPemission((int)nudCopies.Value, (int)nudStart.Value, (int)nudFinal.Value);
            }
            else if (ProjectConfig.IS_LAND)
            {
                // In land mode the permission request goes through the web bridge asynchronously.
                CheckBeforePrintImageDocument();
            }
        }

        /// <summary>
        /// Sends the page count and copy count to the bridge and prints only when the reply has ok
        /// = true; otherwise it shows the reply's error text. Example: a range of 2 to 5 with 3
        /// copies sends pages 4 and copies 3.
        /// </summary>
        private async void CheckBeforePrintImageDocument()
        {
            var bridge = ((FormLandMain)formMain).bridge;
            var mapReq = new HashMap
            {
                { "pages", (int)nudFinal.Value - (int)nudStart.Value + 1 },
                { "copies", (int)nudCopies.Value }
            };
            // The await resumes on the UI thread's synchronization context, so the controls
            // touched afterwards are accessed from that thread.
            var mapRes = await bridge.RequestWebAsync("checkImagePrintPermission", mapReq);

            if (mapRes.GetBool("ok", false))
            {
                PrintImageDocument();
            }
            else
            {
                UtilMessage.ShowError(mapRes.GetString("error", ""));
            }
        }

        /// <summary>
        /// Public entry point for starting the print job, gated by currentAction.
        /// </summary>
        public void PrintImageDocument()
        {
            if (currentAction == "PrintToPrinter")
            {
                PrintToPrinter();
            }
        }

        // 打印到打印机
        private void PrintToPrinter()
        {
            // Builds a PrintDocument for the selected printer, picks a paper size that matches the
            // label, zeroes the margins, stores the threshold setting and prints. The page and
            // copy counters are reset first.
            if (fileNames.Length == 0)
            {
                return;
            }
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = cboPrinters.Text;

            int paperWidth = UtilPrinter.GetPaperSizeByMM((int)nudWidth.Value);
            int paperHeight = UtilPrinter.GetPaperSizeByMM((int)nudHeight.Value);

            // A custom PaperSize named after the label dimensions, used when the driver lists no
            // close match. PaperSize dimensions are in hundredths of an inch.
            string paperName = "VALDALIO_" + nudWidth.Value.ToString() + "*" + nudHeight.Value.ToString();
            System.Drawing.Printing.PaperSize standardPaperSize = new System.Drawing.Printing.PaperSize(paperName, paperWidth, paperHeight);
            bool paperExists = false;
            // 查找驱动程序中匹配的纸张
            foreach (System.Drawing.Printing.PaperSize item in pd.PrinterSettings.PaperSizes)
            {
                // A driver size within 1 unit in both width and height counts as a match; the
                // first match is set on both page-setting objects.
                if (Math.Abs(item.Width - standardPaperSize.Width) <= 1 && Math.Abs(item.Height - standardPaperSize.Height) <= 1)
                {
                    pd.DefaultPageSettings.PaperSize = item;
                    pd.PrinterSettings.DefaultPageSettings.PaperSize = item;
                    paperExists = true;
                    break;
                }
            }
            if (!paperExists)
            {
                // When there is no match and the printer's default paper is named "A4", the A4
                // setting is kept as it is.
                if (pd.PrinterSettings.DefaultPageSettings.PaperSize.PaperName.Equals("A4"))
                {
                    // 如果碰到A4的话则不进行处理
                }
                else
                {
                    // Otherwise the custom label size is applied to this document's default page
                    // settings.
                    pd.DefaultPageSettings.PaperSize = standardPaperSize;
                    foreach (var item in pd.PrinterSettings.PaperSizes)
                    {
                        if (Math.Abs(((System.Drawing.Printing.PaperSize)item).Width - standardPaperSize.Width) <= 1 && Math.Abs(((System.Drawing.Printing.PaperSize)item).Height - standardPaperSize.Height) <= 1)
                        {
                            pd.DefaultPageSettings.PaperSize = (System.Drawing.Printing.PaperSize)item;
                            pd.PrinterSettings.DefaultPageSettings.PaperSize = (System.Drawing.Printing.PaperSize)item;
                            break;
                        }
                    }
                }
            }

            // 可打印区域（毫米）
            pd.DefaultPageSettings.Margins.Left = 0;
            pd.DefaultPageSettings.Margins.Top = 0;
            pd.DefaultPageSettings.Margins.Right = 0;
            pd.DefaultPageSettings.Margins.Bottom = 0;

            // 打印机动态阈值修订
            pd.DefaultPageSettings.PrinterSettings.PrintFileName = ProjectConfig.THRESHODING_FOR_203;


            // 快速打印控制器
            pd.PrintController = new PrintControllerWithStatusDialog(new FastPrintController());

            pd.DocumentName = LP.L("图片打印");

            // Each print job creates a new PrintDocument, so this handler is attached exactly once
            // per job.
            pd.PrintPage += new PrintPageEventHandler(Pd_PrintPage);

            // Converts the 1-based start page to a 0-based file index, so a start of 3 becomes
            // index 2. Both counters must be set before Print, because the PrintPage handler reads
            // and advances them.
            printPageIndex = (int)nudStart.Value - 1;
            copiesIndex = 0;
            // Print raises PrintPage repeatedly until a handler sets HasMorePages to false; the
            // status-dialog controller shows progress while it runs.
            pd.Print();
        }

        /// <summary>
        /// 开始打印页
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            // Every coordinate below is in device pixels.
            e.Graphics.PageUnit = GraphicsUnit.Pixel;

            if (fileNames.Length == 0)
            {
                e.HasMorePages = false;
                return;
            }
            // Clamps the end page to the number of files; an end of 10 with 4 files gives 4. If
            // the start index is already at or beyond pageTo, the block below is skipped and a
            // single empty page results.
            int pageTo = Math.Min((int)nudFinal.Value, fileNames.Length);
            int width, height, x, y;
            float dpiX = e.Graphics.DpiX;
            // Converts label millimetres to device pixels. At 203 dpi, 60 mm gives 479 and 40 mm
            // gives 319. Height also uses the horizontal DPI.
            width = (int)((int)nudWidth.Value * dpiX / 25.4f);
            height = (int)((int)nudHeight.Value * dpiX / 25.4f);

            // Printing continues while the page index lies inside the range; copies of the last
            // page keep the index there until they are done.
            if (printPageIndex < pageTo && copiesIndex < nudCopies.Value)
            {
                // Reloads the file for every page so the rotation below applies to a fresh image
                // and never builds on an earlier one.
                loadOriginalBitmap(fileNames[printPageIndex]);

                if (radio90.Checked)
                {
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                else if (radio180.Checked)
                {
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
                else if (radio270.Checked)
                {
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }

                e.Graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;

                // rectClip is in pixels of the rotated source bitmap. Without a crop, the size of
                // the file being printed, after rotation, is used instead.
                int printWidth = pnlTop.Visible ? rectClip.Width : bitmap.Width;
                int printHeight = pnlTop.Visible ? rectClip.Height : bitmap.Height;
                int printLeft, printTop;

                // Full mode stretches the image to the whole label without keeping its aspect
                // ratio.
                if (radioFull.Checked)
                {
                    printLeft = 0;
                    printTop = 0;

                    printWidth = width;
                    printHeight = height;
                }
                else
                {
                    // The ratios use integer division, and a zero crop width or height throws
                    // DivideByZeroException. Example: a 50x100 image on a 479x319 label gives 9 >
                    // 3, so the width becomes 50*319/100 = 159 and the height 319. The second
                    // check in each branch shrinks the other side if the first fit overflows.
                    if ((width / printWidth) > (height / printHeight))
                    {
                        printWidth = (int)((float)printWidth * (float)height / printHeight);
                        printHeight = height;
                        if (printWidth > width)
                        {
                            printHeight = (int)((float)printHeight * (float)width / printWidth);
                            printWidth = width;
                        }
                    }
                    else
                    {
                        printHeight = (int)((float)printHeight * (float)width / printWidth);
                        printWidth = width;
                        if (printHeight > height)
                        {
                            printWidth = (int)((float)printWidth * (float)height / printHeight);
                            printHeight = height;
                        }
                    }

                    // Centres the fitted image. In the example above the image is placed at left
                    // (479-159)/2 = 160, top 0.
                    printLeft = (width - printWidth) / 2;
                    printTop = (height - printHeight) / 2;
                }

                // 这里有坑
                Bitmap useBitmap = bitmap;
                // Changes only the bitmap's DPI metadata, not its pixel size; every DrawImage
                // below uses explicit pixel rectangles.
                useBitmap.SetResolution(dpiX, dpiX);

                // Cropping is active whenever the frame is visible. The rectClip area is copied
                // into a new bitmap: at the crop's own size in original mode, or already scaled to
                // the target print size in the other modes.
                if (pnlTop.Visible)
                {
                    Rectangle rectRun = new Rectangle(rectClip.X, rectClip.Y, rectClip.Width, rectClip.Height);

                    if(radioOriginal.Checked)
                    {
                        useBitmap = new Bitmap(rectRun.Width, rectRun.Height);
                    }
                    else
                    {
                        useBitmap = new Bitmap(printWidth, printHeight);
                    }
                    useBitmap.SetResolution(dpiX, dpiX);
                    Graphics g = Graphics.FromImage(useBitmap);

                    if (radioOriginal.Checked)
                    {
                        // Copies the crop one-to-one, so the crop keeps its pixel size.
                        g.DrawImage(bitmap, new Rectangle(0, 0, rectRun.Width, rectRun.Height), rectRun, GraphicsUnit.Pixel);
                    }
                    else
                    {
                        // Scales the crop region into the whole target bitmap during the copy, so
                        // the final draw is one-to-one.
                        g.DrawImage(bitmap, new Rectangle(0, 0, useBitmap.Width, useBitmap.Height), rectRun, GraphicsUnit.Pixel);
                    }


                    useBitmap.SetResolution(dpiX, dpiX);
                }

                Bitmap useBitmap2;

                // A threshold of 128 means the image is passed on unchanged.
                byte useThresholding = 128;
                // Colour printers always receive the image as it is.
                if (e.PageSettings.PrinterSettings.SupportsColor)
                {
                    useBitmap2 = (Bitmap)useBitmap;
                }
                else
                {
                    // 300 DPI 以下的打印机启动阈值化操作
                    if (e.Graphics.DpiX <= 300)
                    {
                        // The threshold comes back from PrinterSettings.PrintFileName, which
                        // PrintToPrinter set. A blank value keeps 128, and text that does not
                        // parse as a byte (for example "300") also falls back to 128.
                        string strThresholding = e.PageSettings.PrinterSettings.PrintFileName;
                        if (strThresholding.Trim().Length > 0)
                        {
                            try
                            {
                                useThresholding = byte.Parse(strThresholding);
                            }
                            catch (Exception)
                            {
                                useThresholding = 128;
                            }
                        }

                        // Only a value other than 128 triggers the conversion to 1 bit per pixel.
                        if (useThresholding == 128)
                        {
                            useBitmap2 = (Bitmap)useBitmap;
                        }
                        else
                        {
                            useBitmap2 = ConvertTo24bppTo1bpp(useBitmap, useThresholding);
                        }
                    }
                    else
                    {
                        useBitmap2 = (Bitmap)useBitmap;
                    }
                }

                // 这里有坑
                useBitmap2.SetResolution(dpiX, dpiX);
                // The bicubic interpolation matters only where DrawImage scales, which is the zoom
                // and full modes without a crop.
                e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                e.Graphics.CompositingQuality = CompositingQuality.Default;
                e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;

                // Original mode draws at the image's own pixel size, centred. A 600-pixel-wide
                // image on a 479-pixel label starts at x = -60, so its edges fall off the page.
                if (radioOriginal.Checked)
                {
                    Rectangle desRect = new Rectangle((width - useBitmap2.Width) / 2, (height - useBitmap2.Height) / 2, useBitmap2.Width, useBitmap2.Height);
                    e.Graphics.DrawImage(useBitmap2, desRect, new Rectangle(0, 0, useBitmap2.Width, useBitmap2.Height), GraphicsUnit.Pixel);
                }
                else
                {
                    e.Graphics.DrawImage(useBitmap2, new Rectangle(printLeft, printTop, printWidth, printHeight), new Rectangle(0, 0, useBitmap2.Width, useBitmap2.Height), GraphicsUnit.Pixel);
                }

                // 绘制水印
                if (this.ADD_WATERMARK)
                {
                    // The watermark size is given in millimetres, together with the page DPI.
                    UtilLand.DrawWatermark(e.Graphics, (int)nudWidth.Value, (int)nudHeight.Value, dpiX, "style2");
                }

                // When copies are repeated here, each page is printed nudCopies times before
                // moving on. Example: pages 1 to 2 with 2 copies give sheets p1, p1, p2, p2, then
                // HasMorePages becomes false.
                if (maximumCopies == 1 && nudCopies.Value > 1)
                {
                    if (copiesIndex < nudCopies.Value - 1)
                    {
                        copiesIndex++;
                        e.HasMorePages = true;
                    }
                    else
                    {
                        if (printPageIndex == pageTo - 1)
                        {
                            e.HasMorePages = false;
                        }
                        else
                        {
                            printPageIndex++;
                            copiesIndex = 0;
                            e.HasMorePages = true;
                        }
                    }
                }
                else
                {
                    // One sheet per page; copiesIndex stays 0 on this path.
                    if (printPageIndex == pageTo - 1)
                    {
                        e.HasMorePages = false;
                    }
                    else
                    {
                        printPageIndex++;
                        e.HasMorePages = true;
                    }
                }
            }
        }





        /// <summary>
        /// 动态调整打印浓度后转换1bpp图像
        /// </summary>
        /// <param name="SrcImg">调整浓度后的图片</param>
        /// <param name="Threshoding">打印浓度值1-255.数字越大越深</param>
        /// <returns></returns>
        public unsafe static System.Drawing.Bitmap ConvertTo24bppTo1bpp(System.Drawing.Bitmap SrcImg,byte Threshoding)
        {
            // A new 1bpp indexed bitmap uses the standard two-colour palette, with index 0 black
            // and index 1 white, so a set bit prints white.
            System.Drawing.Bitmap ResultImg = new System.Drawing.Bitmap(SrcImg.Width, SrcImg.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

            System.Drawing.Imaging.BitmapData SrcBmpData = new System.Drawing.Imaging.BitmapData();
            byte* pSrcFirstPixel, pSrcPixel;
            // LockBits with Format24bppRgb gives a 24-bit buffer whatever the source format is,
            // which is why the loop can always step 3 bytes per pixel.
            SrcImg.LockBits(new System.Drawing.Rectangle(0, 0, SrcImg.Width, SrcImg.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb, SrcBmpData);
            System.Drawing.Imaging.BitmapData ResBmpData = new System.Drawing.Imaging.BitmapData();
            ResultImg.LockBits(new System.Drawing.Rectangle(0, 0, SrcImg.Width, SrcImg.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed, ResBmpData);

            int Width = SrcImg.Width;
            int Height = SrcImg.Height;
            // Strides can include row padding, so each row is found from Scan0 plus y times the
            // stride, not from width times bytes per pixel.
            int sStride = SrcBmpData.Stride;
            int dStride = ResBmpData.Stride;

            byte* pResFirstPixel, pResPixel;

            for (int y = 0; y < Height; y++)
            {
                pSrcFirstPixel = (byte*)SrcBmpData.Scan0 + y * sStride;
                pResFirstPixel = (byte*)ResBmpData.Scan0 + y * dStride;
                int nShift = 7;
                int nResult = 0;
                for (int x = 0; x < Width; x++)
                {
                    // Bytes are stored in blue, green, red order, and this is a brightness
                    // estimate of (B + 2G + R) / 4. Example: R200 G100 B50 gives 112; with a
                    // threshold of 150 it stays black, so a higher threshold makes the output
                    // darker.
                    int sWhite = (*pSrcFirstPixel + (pSrcFirstPixel[1] << 1) + pSrcFirstPixel[2]) >> 2;
                    if (sWhite >= Threshoding)
                    {
                        // Pixels fill each byte from the most significant bit, so x = 0 sets bit
                        // 7.
                        nResult += (1 << nShift);
                    }

                    // Every eighth pixel writes the finished byte and moves to the next one.
                    if (nShift == 0)
                    {
                        *pResFirstPixel = (byte)nResult;
                        nResult = 0;
                        nShift = 7;
                        pResFirstPixel++;
                    }
                    else
                        nShift--;

                    pSrcFirstPixel += 3;//3Byte(24bit)
                }
                // Writes a final partial byte. A width of 10 writes one full byte, then a byte
                // holding pixels 8 and 9 in bits 7 and 6.
                if (nShift != 7)
                {
                    *pResFirstPixel = (byte)nResult;
                }
            }

            // Both bitmaps must be unlocked before the result can be drawn.
            SrcImg.UnlockBits(SrcBmpData);
            ResultImg.UnlockBits(ResBmpData);

            return ResultImg;
        }

        /// <summary>
        /// CheckedChanged fires on both check and uncheck, so only the newly checked button acts.
        /// It reloads the current file before rotating so rotations never pile up, then redraws the
        /// preview.
        /// </summary>
        private void radio90_CheckedChanged(object sender, EventArgs e)
        {
            if (bitmap != null)
            {
                if (radio90.Checked)
                {
                    loadOriginalBitmap(txtFileName.Text);
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    LoadImage();
                }
            }
        }

        /// <summary>
        /// Same pattern as radio90_CheckedChanged, with a half turn.
        /// </summary>
        private void radio180_CheckedChanged(object sender, EventArgs e)
        {
            if (bitmap != null)
            {
                if (radio180.Checked)
                {
                    loadOriginalBitmap(txtFileName.Text);
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    LoadImage();
                }
            }
        }
        
        /// <summary>
        /// Replaces the shared bitmap. Names ending in lowercase ".png" are flattened onto a white
        /// canvas so transparent areas print as white. The check is case-sensitive. GDI+ keeps the
        /// file locked while a Bitmap built from it is alive.
        /// </summary>
        private void loadOriginalBitmap(string fileName)
        {
            bitmap = new Bitmap(fileName);
            if (fileName.EndsWith(".png"))
            {
                Bitmap newBitmap = new Bitmap(bitmap.Width, bitmap.Height);
                // Copies the source resolution so DrawImageUnscaled, which respects physical size,
                // draws pixel for pixel.
                newBitmap.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);
                using (Graphics g = System.Drawing.Graphics.FromImage(newBitmap))
                {
                    g.Clear(Color.White);
                    g.DrawImageUnscaled(bitmap, 0, 0);
                }
                bitmap = newBitmap;
            }
        }
        /// <summary>
        /// Reloads the unrotated file when 0 degrees is chosen.
        /// </summary>
        private void radio0_CheckedChanged(object sender, EventArgs e)
        {
            if (bitmap != null)
            {
                if (radio0.Checked)
                {
                    loadOriginalBitmap(txtFileName.Text);
                    LoadImage();
                }
            }
        }

        /// <summary>
        /// Same pattern as radio90_CheckedChanged, with a three-quarter turn.
        /// </summary>
        private void radio270_CheckedChanged(object sender, EventArgs e)
        {
            if (bitmap != null)
            {
                if (radio270.Checked)
                {
                    loadOriginalBitmap(txtFileName.Text);
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    LoadImage();
                }
            }
        }

        private void btnPrintToImage_Click(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Starts a border drag. It records the start point in screen coordinates, remembers which
        /// border moves, and begins a drag whose text data makes the form's DragOver test succeed.
        /// </summary>
        private void pnlTop_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                pnlTop.BringToFront();
                Point point = pnlTop.PointToScreen(new Point(e.X, e.Y));
                startX = point.X;
                startY = point.Y;

                dragBorder = "TOP";

                // DoDragDrop does not return until the drag ends; during that time the form's
                // DragOver handler moves the panels.
                pnlTop.DoDragDrop("TOP", DragDropEffects.None);
            }
        }

        private void pnlTop_MouseUp(object sender, MouseEventArgs e)
        {
           
        }

        private void FormPrintPDF_DragEnter(object sender, DragEventArgs e)
        {
            
        }

        private void FormPrintPDF_DragDrop(object sender, DragEventArgs e)
        {
            
        }

        /// <summary>
        /// Moves the dragged border by the pointer movement since the last event and keeps the
        /// other three aligned so the frame stays rectangular, then recomputes rectClip. Example:
        /// dragging the top border from screen y 400 to 410 moves it down 10, and both side panels
        /// follow and become 10 shorter.
        /// </summary>
        private void FormPrintPDF_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                if (dragBorder.Equals("TOP"))
                {
                    pnlTop.Top += e.Y - startY;
                    pnlTop.Left = pnlBottom.Left;

                    pnlLeft.Top = pnlTop.Top;
                    pnlRight.Top = pnlTop.Top;

                    // The side panels run from the top of pnlTop to the bottom of pnlBottom, which
                    // is pnlBottom.Top plus its thickness.
                    pnlLeft.Height = pnlBottom.Top - pnlTop.Top + border;
                    pnlRight.Height = pnlLeft.Height;
                }
                else if (dragBorder.Equals("BOTTOM"))
                {
                    pnlBottom.Top += e.Y - startY;
                    pnlBottom.Left = pnlTop.Left;

                    pnlLeft.Height = pnlBottom.Top - pnlTop.Top + border;
                    pnlRight.Height = pnlLeft.Height;
                }
                else if (dragBorder.Equals("LEFT"))
                {
                    pnlLeft.Left += e.X - startX;
                    pnlLeft.Top = pnlRight.Top;

                    pnlTop.Left = pnlLeft.Left;
                    pnlBottom.Left = pnlLeft.Left;

                    pnlTop.Width = pnlRight.Left - pnlLeft.Left + border;
                    pnlBottom.Width = pnlTop.Width;
                }
                else if (dragBorder.Equals("RIGHT"))
                {
                    pnlRight.Left += e.X - startX;
                    pnlRight.Top = pnlLeft.Top;

                    pnlTop.Width = pnlRight.Left - pnlLeft.Left + border;
                    pnlBottom.Width = pnlTop.Width;
                }

                // Stores the current point so the next event adds only the new movement.
                startX = e.X;
                startY = e.Y;
                e.Effect = DragDropEffects.Move;

                CalcRectClip();
            }
        }

        /// <summary>
        /// Converts the inner area of the frame into source-bitmap pixels and shows its size in
        /// millimetres. Example: zoom 2 with the inner left edge 50 preview pixels into the image
        /// gives x = 100.
        /// </summary>
        private void CalcRectClip()
        {
            if (bitmap != null)
            {
                // 当前预览区大小
                int left = pnlTop.Left - pctPreview.Left - previewImageLeft + border;
                int top = pnlTop.Top - pctPreview.Top - previewImageTop + border;
                int width = pnlTop.Width - border * 2;
                int height = pnlLeft.Height - border * 2;

                // Treats source pixels as printed at the printer's DPI. Example: 240 preview
                // pixels at zoom 2 at 300 dpi give 480*25.4/300 = 40.64, rounded to 41 mm.
                double millimeterWidth = Math.Round(width * zoom * 25.4f / previewRenderDPI);
                double millimeterHeight = Math.Round(height * zoom * 25.4f / previewRenderDPI);

                lblSize.Text = LP.L("当前选择部分大小，宽度：{0}毫米，高度：{1}毫米", new object[] { millimeterWidth, millimeterHeight });


                left = (int)(left * zoom);
                top = (int)(top * zoom);
                width = (int)(width * zoom);
                height = (int)(height * zoom);

                rectClip = new Rectangle(left, top, width, height);
            }

        }

        /// <summary>
        /// Same as pnlTop_MouseDown, for the bottom border.
        /// </summary>
        private void pnlBottom_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                pnlBottom.BringToFront();
                Point point = pnlBottom.PointToScreen(new Point(e.X, e.Y));
                startX = point.X;
                startY = point.Y;

                dragBorder = "BOTTOM";

                pnlBottom.DoDragDrop("BOTTOM", DragDropEffects.None);
            }
        }

        /// <summary>
        /// Same as pnlTop_MouseDown, for the left border.
        /// </summary>
        private void pnlLeft_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                pnlLeft.BringToFront();
                Point point = pnlLeft.PointToScreen(new Point(e.X, e.Y));
                startX = point.X;
                startY = point.Y;

                dragBorder = "LEFT";

                pnlLeft.DoDragDrop("LEFT", DragDropEffects.None);
            }
        }

        /// <summary>
        /// Same as pnlTop_MouseDown, for the right border.
        /// </summary>
        private void pnlRight_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                pnlRight.BringToFront();
                Point point = pnlRight.PointToScreen(new Point(e.X, e.Y));
                startX = point.X;
                startY = point.Y;
                dragBorder = "RIGHT";

                pnlRight.DoDragDrop("RIGHT", DragDropEffects.None);
            }
        }


        private void lnkCut_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
           

        }



        /// <summary>
        /// Shows or hides the crop frame and its size label. Because Pd_PrintPage checks
        /// pnlTop.Visible, this checkbox decides whether rectClip is applied.
        /// </summary>
        private void chkCut_CheckedChanged(object sender, EventArgs e)
        {
            if (chkCut.Checked == false)
            {
                pnlTop.Visible = false;
                pnlBottom.Visible = false;
                pnlLeft.Visible = false;
                pnlRight.Visible = false;
                lblSize.Visible = false;

            }
            else
            {
                pnlTop.Visible = true;
                pnlBottom.Visible = true;
                pnlLeft.Visible = true;
                pnlRight.Visible = true;
                lblSize.Visible = true;

                // Recomputes rectClip so it matches the frame as currently laid out.
                CalcRectClip();
            }
        }

        /// <summary>
        /// Refits the preview and the crop frame to the new window size.
        /// </summary>
        private void FormPrintPDF_SizeChanged(object sender, EventArgs e)
        {
            LoadImage();
        }


        /// <summary>
        /// previewRenderDPI only feeds the millimetre size label; the relayout refreshes that label
        /// through CalcRectClip.
        /// </summary>
        private void cboPrinters_SelectedIndexChanged(object sender, EventArgs e)
        {
            previewRenderDPI = getDpi(cboPrinters.Text);
            LoadImage();
        }

        /// <summary>
        /// Thumbnail clicks pick the PictureBox overload of SelectThumb, which loads the file bound
        /// to that box.
        /// </summary>
        private void pctThumb1_Click(object sender, EventArgs e)
        {
            SelectThumb(pctThumb1);
        }

        private void pctThumb2_Click(object sender, EventArgs e)
        {
            SelectThumb(pctThumb2);
        }

        private void pctThumb3_Click(object sender, EventArgs e)
        {
            SelectThumb(pctThumb3);
        }

        private void pctThumb4_Click(object sender, EventArgs e)
        {
            SelectThumb(pctThumb4);
        }

        private void pctThumb5_Click(object sender, EventArgs e)
        {
            SelectThumb(pctThumb5);
        }

        /// <summary>
        /// 在预览框显示图片
        /// </summary>
        /// <param name="img"></param>
        private void SelectThumb(Image img)
        {
            // Computes how many source pixels each preview pixel stands for along the limiting
            // side, and the letterbox gaps, matching PictureBox Zoom mode. It then wraps the frame
            // tightly around the image, which resets any earlier crop, and recomputes rectClip.
            if (bitmap == null)
            {
                return;
            }
            pctPreview.Image = img;

            GraphicsUnit unit = GraphicsUnit.Pixel;
            RectangleF imgRectangle = pctPreview.Image.GetBounds(ref unit);

            //缩放比例
            int pctWidth = pctPreview.Width;
            int pctHeight = pctPreview.Height;
            int imgWidth = pctPreview.Image.Width;
            int imgHeight = pctPreview.Image.Height;
            // Example: a 1200x800 image in a 606x602 box gives ratios 1.98 and 1.33. Width limits,
            // so zoom is 1.98, the shown height is 403, previewImageLeft is 0 and previewImageTop
            // is 99.
            float width = (float)imgWidth / (float)pctWidth;
            float height = (float)imgHeight / (float)pctHeight;

            int nWidth, nHeight;
            if (width > height)
            {
                zoom = width;
                nWidth = pctWidth;
                nHeight = (int)(imgHeight / width);
            }
            else
            {
                zoom = height;
                nHeight = pctHeight;
                nWidth = (int)(imgWidth / height);
            }

            previewImageLeft = (pctWidth - nWidth) / 2;
            previewImageTop = (pctHeight - nHeight) / 2;

            // 显示一条条的绿色细块（那是每一个Panel）
            pnlTop.Width = nWidth + border * 2;
            // The top and left panels start one border thickness above and to the left of the
            // image, so their inner edges touch it.
            pnlTop.Left = (pctWidth - nWidth) / 2 + pctPreview.Left - border;
            pnlTop.Top = (pctHeight - nHeight) / 2 + pctPreview.Top - border;

            pnlBottom.Width = nWidth + border * 2;
            pnlBottom.Left = (pctWidth - nWidth) / 2 + pctPreview.Left - border;
            // The bottom panel sits just below the image's last row.
            pnlBottom.Top = nHeight + (pctHeight - nHeight) / 2 + pctPreview.Top;

            pnlLeft.Height = nHeight + border * 2;
            pnlLeft.Left = (pctWidth - nWidth) / 2 + pctPreview.Left - border;
            pnlLeft.Top = (pctHeight - nHeight) / 2 + pctPreview.Top - border;

            pnlRight.Height = nHeight + border * 2;
            // The right panel sits just past the image's right edge.
            pnlRight.Left = nWidth + (pctWidth - nWidth) / 2   + pctPreview.Left;
            pnlRight.Top = (pctHeight - nHeight) / 2 + pctPreview.Top - border;


            CalcRectClip();
        }

        /// <summary>
        /// 在预览框显示图片
        /// </summary>
        /// <param name="thumb"></param>
        private void SelectThumb(PictureBox thumb)
        {
            // Uses the box's Tag to find the file, updates the file name and the page notice,
            // highlights the box and takes its image as the shared bitmap.
            if (fileNames.Length == 0)
            {
                return;
            }

            // A Tag of "6" selects fileNames[5].
            txtFileName.Text = fileNames[int.Parse((string)thumb.Tag) - 1];

            lblNotice.Text = LP.L("当前第 {0} 页 / 共 {1} 页", new object[] { thumb.Tag, fileNames.Length });

            ClearBorder();
            thumb.BorderStyle = BorderStyle.FixedSingle;
            // bitmap now refers to the same image the thumbnail shows. The rotation handlers
            // reload from disk before rotating, so the thumbnail itself is not rotated.
            bitmap = (Bitmap)thumb.Image;
            LoadImage();
        }


        /// <summary>
        /// Advances one page of five thumbnails only when at least one file lies beyond the current
        /// page. With 7 files, start 0 moves to 5, and start 5 stays put because 10 is not less
        /// than 7.
        /// </summary>
        private void btnRight_Click(object sender, EventArgs e)
        {
            if (fileNames.Length == 0)
            {
                return;
            }
            int nextPage = startPage + THUMB_COUNT;
            if (nextPage < fileNames.Length)
            {
                startPage = nextPage;
                LoadThumb();
            }
        }

        /// <summary>
        /// Goes back five thumbnails unless that would go below zero.
        /// </summary>
        private void btnLeft_Click(object sender, EventArgs e)
        {
            if (fileNames.Length == 0)
            {
                return;
            }
            int previousPage = startPage - THUMB_COUNT;
            if (previousPage >= 0)
            {
                startPage = previousPage;
                LoadThumb();
            }
        }

        /// <summary>
        /// Selects the whole text on entry so typing replaces the value.
        /// </summary>
        private void nudWidth_Enter(object sender, EventArgs e)
        {
            this.nudWidth.Select(0, 100);
        }

        private void nudHeight_FontChanged(object sender, EventArgs e)
        {

        }

        private void nudHeight_Enter(object sender, EventArgs e)
        {
            this.nudHeight.Select(0, 100);
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the component container, which owns the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places every control and attaches the handlers. The crop panels start
        /// hidden, copies and the page range are limited to 1..10000, and the label size fields
        /// allow 0..10000. The form sets AllowDrop so DragOver can drive border dragging.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pnlRight = new System.Windows.Forms.Panel();
            this.lblSize = new System.Windows.Forms.Label();
            this.radio270 = new System.Windows.Forms.RadioButton();
            this.pnlBottom = new System.Windows.Forms.Panel();
            this.chkCut = new System.Windows.Forms.CheckBox();
            this.pnlLeft = new System.Windows.Forms.Panel();
            this.pnlTop = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.radio0 = new System.Windows.Forms.RadioButton();
            this.radio90 = new System.Windows.Forms.RadioButton();
            this.radio180 = new System.Windows.Forms.RadioButton();
            this.lblNotice = new System.Windows.Forms.Label();
            this.btnPrint = new System.Windows.Forms.Button();
            this.nudCopies = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.nudFinal = new System.Windows.Forms.NumericUpDown();
            this.nudStart = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.cboPrinters = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.numericUpDown3 = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.numericUpDown4 = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.nudHeight = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.nudWidth = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lnkCut = new System.Windows.Forms.LinkLabel();
            this.btnSelectFile = new System.Windows.Forms.Button();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.pictureBox4 = new System.Windows.Forms.PictureBox();
            this.pictureBox3 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.radioOriginal = new System.Windows.Forms.RadioButton();
            this.radioZoom = new System.Windows.Forms.RadioButton();
            this.radioFull = new System.Windows.Forms.RadioButton();
            this.btnRight = new System.Windows.Forms.Button();
            this.btnLeft = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tltZoomType = new System.Windows.Forms.ToolTip(this.components);
            this.pctThumb5 = new System.Windows.Forms.PictureBox();
            this.pctThumb4 = new System.Windows.Forms.PictureBox();
            this.pctThumb3 = new System.Windows.Forms.PictureBox();
            this.pctThumb2 = new System.Windows.Forms.PictureBox();
            this.pctThumb1 = new System.Windows.Forms.PictureBox();
            this.pctPreview = new System.Windows.Forms.PictureBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCopies)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFinal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctPreview)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlRight
            // 
            this.pnlRight.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlRight.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.pnlRight.Location = new System.Drawing.Point(874, 210);
            this.pnlRight.Margin = new System.Windows.Forms.Padding(2);
            this.pnlRight.Name = "pnlRight";
            this.pnlRight.Size = new System.Drawing.Size(8, 200);
            this.pnlRight.TabIndex = 93;
            this.pnlRight.Visible = false;
            this.pnlRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlRight_MouseDown);
            // 
            // lblSize
            // 
            this.lblSize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSize.Location = new System.Drawing.Point(750, 650);
            this.lblSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblSize.Name = "lblSize";
            this.lblSize.Size = new System.Drawing.Size(362, 18);
            this.lblSize.TabIndex = 95;
            this.lblSize.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // radio270
            // 
            this.radio270.Location = new System.Drawing.Point(246, 26);
            this.radio270.Margin = new System.Windows.Forms.Padding(2);
            this.radio270.Name = "radio270";
            this.radio270.Size = new System.Drawing.Size(75, 18);
            this.radio270.TabIndex = 11;
            this.radio270.Text = "270度";
            this.radio270.UseVisualStyleBackColor = true;
            this.radio270.CheckedChanged += new System.EventHandler(this.radio270_CheckedChanged);
            // 
            // pnlBottom
            // 
            this.pnlBottom.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlBottom.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.pnlBottom.Location = new System.Drawing.Point(450, 410);
            this.pnlBottom.Margin = new System.Windows.Forms.Padding(2);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new System.Drawing.Size(432, 8);
            this.pnlBottom.TabIndex = 91;
            this.pnlBottom.Visible = false;
            this.pnlBottom.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlBottom_MouseDown);
            // 
            // chkCut
            // 
            this.chkCut.AutoSize = true;
            this.chkCut.Location = new System.Drawing.Point(10, 498);
            this.chkCut.Margin = new System.Windows.Forms.Padding(2);
            this.chkCut.Name = "chkCut";
            this.chkCut.Size = new System.Drawing.Size(278, 18);
            this.chkCut.TabIndex = 94;
            this.chkCut.Text = "裁剪打印区域(拖动绿色边框可调整大小)";
            this.chkCut.UseVisualStyleBackColor = true;
            this.chkCut.CheckedChanged += new System.EventHandler(this.chkCut_CheckedChanged);
            // 
            // pnlLeft
            // 
            this.pnlLeft.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlLeft.Cursor = System.Windows.Forms.Cursors.SizeWE;
            this.pnlLeft.Location = new System.Drawing.Point(450, 210);
            this.pnlLeft.Margin = new System.Windows.Forms.Padding(2);
            this.pnlLeft.Name = "pnlLeft";
            this.pnlLeft.Size = new System.Drawing.Size(8, 200);
            this.pnlLeft.TabIndex = 92;
            this.pnlLeft.Visible = false;
            this.pnlLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlLeft_MouseDown);
            // 
            // pnlTop
            // 
            this.pnlTop.AllowDrop = true;
            this.pnlTop.BackColor = System.Drawing.Color.Chartreuse;
            this.pnlTop.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.pnlTop.Location = new System.Drawing.Point(450, 210);
            this.pnlTop.Margin = new System.Windows.Forms.Padding(2);
            this.pnlTop.Name = "pnlTop";
            this.pnlTop.Size = new System.Drawing.Size(432, 8);
            this.pnlTop.TabIndex = 90;
            this.pnlTop.Visible = false;
            this.pnlTop.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseDown);
            this.pnlTop.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pnlTop_MouseUp);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.radio270);
            this.groupBox2.Controls.Add(this.radio0);
            this.groupBox2.Controls.Add(this.radio90);
            this.groupBox2.Controls.Add(this.radio180);
            this.groupBox2.Location = new System.Drawing.Point(4, 359);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(314, 54);
            this.groupBox2.TabIndex = 85;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "打印方向";
            // 
            // radio0
            // 
            this.radio0.Checked = true;
            this.radio0.Location = new System.Drawing.Point(10, 26);
            this.radio0.Margin = new System.Windows.Forms.Padding(2);
            this.radio0.Name = "radio0";
            this.radio0.Size = new System.Drawing.Size(75, 18);
            this.radio0.TabIndex = 8;
            this.radio0.TabStop = true;
            this.radio0.Text = "0度";
            this.radio0.UseVisualStyleBackColor = true;
            this.radio0.CheckedChanged += new System.EventHandler(this.radio0_CheckedChanged);
            // 
            // radio90
            // 
            this.radio90.Location = new System.Drawing.Point(86, 26);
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
            this.radio180.Location = new System.Drawing.Point(164, 26);
            this.radio180.Margin = new System.Windows.Forms.Padding(2);
            this.radio180.Name = "radio180";
            this.radio180.Size = new System.Drawing.Size(75, 18);
            this.radio180.TabIndex = 10;
            this.radio180.Text = "180度";
            this.radio180.UseVisualStyleBackColor = true;
            this.radio180.CheckedChanged += new System.EventHandler(this.radio180_CheckedChanged);
            // 
            // lblNotice
            // 
            this.lblNotice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblNotice.AutoSize = true;
            this.lblNotice.Location = new System.Drawing.Point(330, 654);
            this.lblNotice.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblNotice.Name = "lblNotice";
            this.lblNotice.Size = new System.Drawing.Size(112, 14);
            this.lblNotice.TabIndex = 75;
            this.lblNotice.Text = "当前第1页/共1页";
            // 
            // btnPrint
            // 
            this.btnPrint.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnPrint.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnPrint.ForeColor = System.Drawing.Color.White;
            this.btnPrint.Location = new System.Drawing.Point(8, 520);
            this.btnPrint.Margin = new System.Windows.Forms.Padding(2);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(318, 38);
            this.btnPrint.TabIndex = 73;
            this.btnPrint.Text = "打印";
            this.btnPrint.UseVisualStyleBackColor = false;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // nudCopies
            // 
            this.nudCopies.Location = new System.Drawing.Point(245, 451);
            this.nudCopies.Margin = new System.Windows.Forms.Padding(2);
            this.nudCopies.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudCopies.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudCopies.Name = "nudCopies";
            this.nudCopies.Size = new System.Drawing.Size(72, 23);
            this.nudCopies.TabIndex = 72;
            this.nudCopies.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(245, 429);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(63, 14);
            this.label12.TabIndex = 71;
            this.label12.Text = "打印份数";
            // 
            // nudFinal
            // 
            this.nudFinal.Location = new System.Drawing.Point(112, 451);
            this.nudFinal.Margin = new System.Windows.Forms.Padding(2);
            this.nudFinal.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudFinal.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudFinal.Name = "nudFinal";
            this.nudFinal.Size = new System.Drawing.Size(72, 23);
            this.nudFinal.TabIndex = 69;
            this.nudFinal.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // nudStart
            // 
            this.nudStart.Location = new System.Drawing.Point(11, 451);
            this.nudStart.Margin = new System.Windows.Forms.Padding(2);
            this.nudStart.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudStart.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudStart.Name = "nudStart";
            this.nudStart.Size = new System.Drawing.Size(72, 23);
            this.nudStart.TabIndex = 68;
            this.nudStart.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(11, 429);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(63, 14);
            this.label10.TabIndex = 67;
            this.label10.Text = "打印范围";
            // 
            // cboPrinters
            // 
            this.cboPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboPrinters.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.cboPrinters.FormattingEnabled = true;
            this.cboPrinters.Location = new System.Drawing.Point(8, 102);
            this.cboPrinters.Margin = new System.Windows.Forms.Padding(2);
            this.cboPrinters.Name = "cboPrinters";
            this.cboPrinters.Size = new System.Drawing.Size(310, 24);
            this.cboPrinters.TabIndex = 66;
            this.cboPrinters.SelectedIndexChanged += new System.EventHandler(this.cboPrinters_SelectedIndexChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(5, 86);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(77, 14);
            this.label8.TabIndex = 65;
            this.label8.Text = "选择打印机";
            // 
            // numericUpDown3
            // 
            this.numericUpDown3.Location = new System.Drawing.Point(198, 646);
            this.numericUpDown3.Margin = new System.Windows.Forms.Padding(2);
            this.numericUpDown3.Name = "numericUpDown3";
            this.numericUpDown3.Size = new System.Drawing.Size(134, 23);
            this.numericUpDown3.TabIndex = 63;
            this.numericUpDown3.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(198, 626);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(35, 14);
            this.label6.TabIndex = 62;
            this.label6.Text = "列距";
            this.label6.Visible = false;
            // 
            // numericUpDown4
            // 
            this.numericUpDown4.Location = new System.Drawing.Point(22, 646);
            this.numericUpDown4.Margin = new System.Windows.Forms.Padding(2);
            this.numericUpDown4.Name = "numericUpDown4";
            this.numericUpDown4.Size = new System.Drawing.Size(134, 23);
            this.numericUpDown4.TabIndex = 61;
            this.numericUpDown4.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(22, 626);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 14);
            this.label7.TabIndex = 60;
            this.label7.Text = "列数";
            this.label7.Visible = false;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(88, 451);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(21, 14);
            this.label11.TabIndex = 70;
            this.label11.Text = "至";
            // 
            // nudHeight
            // 
            this.nudHeight.Location = new System.Drawing.Point(183, 187);
            this.nudHeight.Margin = new System.Windows.Forms.Padding(2);
            this.nudHeight.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudHeight.Name = "nudHeight";
            this.nudHeight.Size = new System.Drawing.Size(134, 23);
            this.nudHeight.TabIndex = 59;
            this.nudHeight.FontChanged += new System.EventHandler(this.nudHeight_FontChanged);
            this.nudHeight.Enter += new System.EventHandler(this.nudHeight_Enter);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(183, 166);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(112, 14);
            this.label5.TabIndex = 58;
            this.label5.Text = "标签高度（毫米)";
            // 
            // nudWidth
            // 
            this.nudWidth.Location = new System.Drawing.Point(8, 187);
            this.nudWidth.Margin = new System.Windows.Forms.Padding(2);
            this.nudWidth.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudWidth.Name = "nudWidth";
            this.nudWidth.Size = new System.Drawing.Size(134, 23);
            this.nudWidth.TabIndex = 57;
            this.nudWidth.Enter += new System.EventHandler(this.nudWidth_Enter);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 166);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(112, 14);
            this.label4.TabIndex = 56;
            this.label4.Text = "标签宽度（毫米)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new System.Drawing.Point(4, 142);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(142, 14);
            this.label3.TabIndex = 55;
            this.label3.Text = "设置打印机标签尺寸";
            // 
            // lnkCut
            // 
            this.lnkCut.AutoSize = true;
            this.lnkCut.Location = new System.Drawing.Point(134, 630);
            this.lnkCut.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lnkCut.Name = "lnkCut";
            this.lnkCut.Size = new System.Drawing.Size(91, 14);
            this.lnkCut.TabIndex = 54;
            this.lnkCut.TabStop = true;
            this.lnkCut.Text = "裁剪部分区域";
            this.lnkCut.Visible = false;
            // 
            // btnSelectFile
            // 
            this.btnSelectFile.BackColor = System.Drawing.Color.RoyalBlue;
            this.btnSelectFile.Font = new System.Drawing.Font("宋体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.btnSelectFile.ForeColor = System.Drawing.Color.White;
            this.btnSelectFile.Location = new System.Drawing.Point(105, 11);
            this.btnSelectFile.Margin = new System.Windows.Forms.Padding(2);
            this.btnSelectFile.Name = "btnSelectFile";
            this.btnSelectFile.Size = new System.Drawing.Size(214, 35);
            this.btnSelectFile.TabIndex = 53;
            this.btnSelectFile.Text = "选择图片文件（可多选）";
            this.btnSelectFile.UseVisualStyleBackColor = false;
            this.btnSelectFile.Click += new System.EventHandler(this.btnSelectFile_Click);
            // 
            // txtFileName
            // 
            this.txtFileName.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.txtFileName.Location = new System.Drawing.Point(8, 50);
            this.txtFileName.Margin = new System.Windows.Forms.Padding(2);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.ReadOnly = true;
            this.txtFileName.Size = new System.Drawing.Size(311, 26);
            this.txtFileName.TabIndex = 52;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.pictureBox4);
            this.groupBox1.Controls.Add(this.pictureBox3);
            this.groupBox1.Controls.Add(this.pictureBox2);
            this.groupBox1.Controls.Add(this.radioOriginal);
            this.groupBox1.Controls.Add(this.radioZoom);
            this.groupBox1.Controls.Add(this.radioFull);
            this.groupBox1.Location = new System.Drawing.Point(4, 234);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(314, 114);
            this.groupBox1.TabIndex = 41;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "缩放方式";
            // 
            // pictureBox4
            // 
            this.pictureBox4.ErrorImage = null;
            this.pictureBox4.Image = global::PrintWorker.Properties.Resources.question;
            this.pictureBox4.Location = new System.Drawing.Point(283, 80);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new System.Drawing.Size(24, 24);
            this.pictureBox4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox4.TabIndex = 10;
            this.pictureBox4.TabStop = false;
            this.tltZoomType.SetToolTip(this.pictureBox4, "图片将会根据设置的打印机标签纸尺寸自动拉伸变形，以撑满整个纸张进行打印");
            // 
            // pictureBox3
            // 
            this.pictureBox3.ErrorImage = null;
            this.pictureBox3.Image = global::PrintWorker.Properties.Resources.question;
            this.pictureBox3.Location = new System.Drawing.Point(283, 50);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new System.Drawing.Size(24, 24);
            this.pictureBox3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox3.TabIndex = 9;
            this.pictureBox3.TabStop = false;
            this.tltZoomType.SetToolTip(this.pictureBox3, "不改变图片尺寸直接打印，但当图片尺寸大于打印机标签纸尺寸时，图片内容将打印不全");
            // 
            // pictureBox2
            // 
            this.pictureBox2.ErrorImage = null;
            this.pictureBox2.Image = global::PrintWorker.Properties.Resources.question;
            this.pictureBox2.Location = new System.Drawing.Point(283, 20);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(24, 24);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 8;
            this.pictureBox2.TabStop = false;
            this.tltZoomType.SetToolTip(this.pictureBox2, "当图片尺寸大于/小于打印机标签纸尺寸，图片将等比例放大/缩小，以保证图片内容完整打印");
            // 
            // radioOriginal
            // 
            this.radioOriginal.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.radioOriginal.Location = new System.Drawing.Point(10, 52);
            this.radioOriginal.Margin = new System.Windows.Forms.Padding(2);
            this.radioOriginal.Name = "radioOriginal";
            this.radioOriginal.Size = new System.Drawing.Size(220, 18);
            this.radioOriginal.TabIndex = 7;
            this.radioOriginal.Text = "固定—图片大小保持不变";
            this.tltZoomType.SetToolTip(this.radioOriginal, "不改变图片尺寸直接打印，但当图片尺寸大于打印机标签纸尺寸时，图片内容将打印不全");
            this.radioOriginal.UseVisualStyleBackColor = true;
            // 
            // radioZoom
            // 
            this.radioZoom.Checked = true;
            this.radioZoom.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.radioZoom.Location = new System.Drawing.Point(10, 20);
            this.radioZoom.Margin = new System.Windows.Forms.Padding(2);
            this.radioZoom.Name = "radioZoom";
            this.radioZoom.Size = new System.Drawing.Size(220, 18);
            this.radioZoom.TabIndex = 5;
            this.radioZoom.TabStop = true;
            this.radioZoom.Text = "等比—图片放大缩小不变形";
            this.tltZoomType.SetToolTip(this.radioZoom, "当图片尺寸大于/小于打印机标签纸尺寸，图片将等比例放大/缩小，以保证图片内容完整打印");
            this.radioZoom.UseVisualStyleBackColor = true;
            // 
            // radioFull
            // 
            this.radioFull.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.radioFull.Location = new System.Drawing.Point(10, 84);
            this.radioFull.Margin = new System.Windows.Forms.Padding(2);
            this.radioFull.Name = "radioFull";
            this.radioFull.Size = new System.Drawing.Size(220, 18);
            this.radioFull.TabIndex = 6;
            this.radioFull.Text = "撑满—图片拉伸变形充满标签";
            this.tltZoomType.SetToolTip(this.radioFull, "图片将会根据设置的打印机标签纸尺寸自动拉伸变形，以撑满整个纸张进行打印");
            this.radioFull.UseVisualStyleBackColor = true;
            // 
            // btnRight
            // 
            this.btnRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRight.Location = new System.Drawing.Point(968, 604);
            this.btnRight.Margin = new System.Windows.Forms.Padding(2);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(146, 32);
            this.btnRight.TabIndex = 102;
            this.btnRight.Text = ">>";
            this.btnRight.UseVisualStyleBackColor = true;
            this.btnRight.Click += new System.EventHandler(this.btnRight_Click);
            // 
            // btnLeft
            // 
            this.btnLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLeft.Location = new System.Drawing.Point(968, 14);
            this.btnLeft.Margin = new System.Windows.Forms.Padding(2);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(144, 32);
            this.btnLeft.TabIndex = 101;
            this.btnLeft.Text = "<<";
            this.btnLeft.UseVisualStyleBackColor = true;
            this.btnLeft.Click += new System.EventHandler(this.btnLeft_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 23);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 14);
            this.label1.TabIndex = 103;
            this.label1.Text = "图片文件";
            // 
            // tltZoomType
            // 
            this.tltZoomType.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.tltZoomType.ToolTipTitle = "缩放方式";
            // 
            // pctThumb5
            // 
            this.pctThumb5.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb5.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb5.Location = new System.Drawing.Point(968, 494);
            this.pctThumb5.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb5.Name = "pctThumb5";
            this.pctThumb5.Size = new System.Drawing.Size(146, 106);
            this.pctThumb5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb5.TabIndex = 100;
            this.pctThumb5.TabStop = false;
            this.pctThumb5.Visible = false;
            this.pctThumb5.Click += new System.EventHandler(this.pctThumb5_Click);
            // 
            // pctThumb4
            // 
            this.pctThumb4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb4.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb4.Location = new System.Drawing.Point(968, 382);
            this.pctThumb4.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb4.Name = "pctThumb4";
            this.pctThumb4.Size = new System.Drawing.Size(146, 106);
            this.pctThumb4.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb4.TabIndex = 99;
            this.pctThumb4.TabStop = false;
            this.pctThumb4.Visible = false;
            this.pctThumb4.Click += new System.EventHandler(this.pctThumb4_Click);
            // 
            // pctThumb3
            // 
            this.pctThumb3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb3.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb3.Location = new System.Drawing.Point(968, 270);
            this.pctThumb3.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb3.Name = "pctThumb3";
            this.pctThumb3.Size = new System.Drawing.Size(146, 106);
            this.pctThumb3.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb3.TabIndex = 98;
            this.pctThumb3.TabStop = false;
            this.pctThumb3.Visible = false;
            this.pctThumb3.Click += new System.EventHandler(this.pctThumb3_Click);
            // 
            // pctThumb2
            // 
            this.pctThumb2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb2.Location = new System.Drawing.Point(968, 160);
            this.pctThumb2.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb2.Name = "pctThumb2";
            this.pctThumb2.Size = new System.Drawing.Size(146, 106);
            this.pctThumb2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb2.TabIndex = 97;
            this.pctThumb2.TabStop = false;
            this.pctThumb2.Visible = false;
            this.pctThumb2.Click += new System.EventHandler(this.pctThumb2_Click);
            // 
            // pctThumb1
            // 
            this.pctThumb1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pctThumb1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctThumb1.Location = new System.Drawing.Point(968, 50);
            this.pctThumb1.Margin = new System.Windows.Forms.Padding(2);
            this.pctThumb1.Name = "pctThumb1";
            this.pctThumb1.Size = new System.Drawing.Size(146, 106);
            this.pctThumb1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctThumb1.TabIndex = 96;
            this.pctThumb1.TabStop = false;
            this.pctThumb1.Visible = false;
            this.pctThumb1.Click += new System.EventHandler(this.pctThumb1_Click);
            // 
            // pctPreview
            // 
            this.pctPreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pctPreview.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pctPreview.Location = new System.Drawing.Point(344, 30);
            this.pctPreview.Margin = new System.Windows.Forms.Padding(2);
            this.pctPreview.Name = "pctPreview";
            this.pctPreview.Size = new System.Drawing.Size(606, 602);
            this.pctPreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pctPreview.TabIndex = 74;
            this.pctPreview.TabStop = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pictureBox1.Location = new System.Drawing.Point(334, 14);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(630, 630);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 83;
            this.pictureBox1.TabStop = false;
            // 
            // FormPrintImage
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1122, 682);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnRight);
            this.Controls.Add(this.btnLeft);
            this.Controls.Add(this.pctThumb5);
            this.Controls.Add(this.pctThumb4);
            this.Controls.Add(this.pctThumb3);
            this.Controls.Add(this.pctThumb2);
            this.Controls.Add(this.pctThumb1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pnlRight);
            this.Controls.Add(this.lblSize);
            this.Controls.Add(this.pnlBottom);
            this.Controls.Add(this.chkCut);
            this.Controls.Add(this.pnlLeft);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.pctPreview);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lblNotice);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.nudCopies);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.nudFinal);
            this.Controls.Add(this.nudStart);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.cboPrinters);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.numericUpDown3);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.numericUpDown4);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label11);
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
            this.Name = "FormPrintImage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "打印图片文件";
            this.Load += new System.EventHandler(this.FormPrintImage_Load);
            this.SizeChanged += new System.EventHandler(this.FormPrintPDF_SizeChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormPrintPDF_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FormPrintPDF_DragEnter);
            this.DragOver += new System.Windows.Forms.DragEventHandler(this.FormPrintPDF_DragOver);
            this.groupBox2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudCopies)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudFinal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudWidth)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctThumb1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pctPreview)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
