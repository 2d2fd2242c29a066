/*
 * A Windows Forms dialog that loads a PDF with PdfiumViewer and lets the user preview, crop,
 * rotate, print or export a page range. The loaded document, the first thumbnail page (startPage),
 * the preview scale and the crop rectangle are shared fields. LoadPDF renders up to five
 * thumbnails and selects the first; SelectThumb fits the preview and places the four green crop
 * panels; CalcRectClip turns the panel positions into rectClip in PDF points. Print, image and PDF
 * buttons set currentAction, pass through a permission check that depends on the build mode, and
 * reach PrintPDFDocument, which dispatches on it. Pd_PrintPage then draws one page or copy per
 * call. A separate merge button joins several files with PDFsharp.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BradeNex.Framework.Entity;

using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using BradeNex.Framework.WebView;
using PdfiumViewer;

namespace PrintWorker.Cloud
{
    public partial class FormPrintPDF : Form
    {

        private readonly LangPack LP = LangPack.GetLangPack();


        /// <summary>
        /// Crop area in PDF points (1/72 inch), relative to the page's top-left corner.
        /// CalcRectClip rebuilds it from the panel positions, and Pd_PrintPage uses it both for the
        /// crop and as the size to fit onto the label, even when cropping is off.
        /// </summary>
        private Rectangle rectClip;

        /// <summary>
        /// When true, Pd_PrintPage draws a watermark over each printed page, sized from the width
        /// and height fields in millimetres.
        /// </summary>
        public bool ADD_WATERMARK = false;
      

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern void ReleaseCapture();

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern void SendMessage(int hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Source-image pixels per on-screen preview pixel, set by SelectThumb. CalcRectClip
        /// multiplies panel distances by it to get back to the 300 DPI render.
        /// </summary>
        private float zoom = 1;
        /// <summary>
        /// Offset of the letterboxed image inside pctPreview. Zoom mode centres the image, so the
        /// first panel pixel is not at the control's edge.
        /// </summary>
        private int previewImageLeft = 0;
        private int previewImageTop = 0;
        /// <summary>
        /// Thickness of each crop panel in pixels. It must match the 8-pixel panels in the
        /// designer, because the placement and clip maths add or subtract it once per side.
        /// </summary>
        private int border = 8;
        /// <summary>
        /// Last drag position in screen coordinates. MouseDown seeds it and DragOver moves the
        /// panel by the difference, then stores the new position.
        /// </summary>
        private int startX = 0;
        private int startY = 0;
        /// <summary>
        /// Which edge is being dragged: "TOP", "BOTTOM", "LEFT" or "RIGHT". DragOver checks it to
        /// choose which panels to move.
        /// </summary>
        private string dragBorder = "";

        /// <summary>
        /// Zero-based page index shown in the first thumbnail. The arrow buttons move it in steps
        /// of THUMB_COUNT.
        /// </summary>
        private int startPage = 0;
        private int rotate = 0;

        /// <summary>
        /// Zero-based page being printed. PrintToPrinter seeds it from nudStart and Pd_PrintPage
        /// advances it.
        /// </summary>
        private int printPageIndex = 0;
        /// <summary>
        /// Matches the five thumbnail PictureBoxes that LoadPDF fills through its switch.
        /// </summary>
        private const int THUMB_COUNT = 5;

        /// <summary>
        /// Owner form. Depending on the build mode it is cast to the cloud or land main form to
        /// reach the permission checks.
        /// </summary>
        Form formMain = null;

        /// <summary>
        /// The working document. After a rotation it is the rotated temporary copy, not the file
        /// named in txtFileName.
        /// </summary>
        PdfDocument pdfDocument = null;

        /// <summary>
        /// Render DPI for thumbnails and preview. CalcRectClip divides by the same value, so the
        /// two must stay equal.
        /// </summary>
        int previewRenderDPI = 300;

        /// <summary>
        /// Selects the branch that PrintPDFDocument takes once permission is granted.
        /// </summary>
        string currentAction = "PrintToPrinter";

        /// <summary>
        /// With the value 1 and more than one copy requested, Pd_PrintPage repeats each page copy
        /// by copy itself.
        /// </summary>
        int maximumCopies = 1;
        int copiesIndex = 0;

        /// <summary>
        /// Keeps the owner form before building the controls. The permission calls cast it and need
        /// it to be set.
        /// </summary>
        public FormPrintPDF(Form formMain)
        {
            this.formMain = formMain;
            InitializeComponent();
        }

        /// <summary>
        /// Lists every installed printer and preselects the system default. If no name matches,
        /// nothing is selected and cboPrinters.Text stays empty.
        /// </summary>
        private void FormPrintPDF_Load(object sender, EventArgs e)
        {
            LP.BatchForm(this);
            PrintDocument pd = new PrintDocument();
            // A new PrintDocument starts out set to the default printer, so reading its name gives
            // the default printer's name.
            string defaultPrinterName = pd.PrinterSettings.PrinterName;// 获取当前打印机名称

            //打印机全名列表
            PrinterSettings.StringCollection collection = PrinterSettings.InstalledPrinters;
            for (int i = 0; i < collection.Count; i++)
            {
                this.cboPrinters.Items.Add(collection[i].ToString());
                if (collection[i].ToString().Equals(defaultPrinterName))
                {
                    // The combo box is filled in the same order, so index i in the collection is
                    // also index i in the list.
                    this.cboPrinters.SelectedIndex = i;
                }
            }
            
        }

        /// <summary>
        /// Opens a PDF, resets orientation, range and copies, and shows the first batch of
        /// thumbnails.
        /// </summary>
        private void btnSelectFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = LP.L("PDF文件(*.pdf)|*.pdf");
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // Resets orientation to 0 degrees. The rotation handler only acts if a document is
                // already loaded.
                this.radio0.Checked = true;
                this.txtFileName.Text = dlg.FileName;
                // Releases the previous document before loading the new one, so the old file's
                // handle is not kept open.
                if (this.pdfDocument != null)
                {
                    pdfDocument.Dispose();
                    this.pdfDocument = null;
                }
                this.pdfDocument = PdfDocument.Load(this.txtFileName.Text);

                this.nudStart.Value = 1;
                // Sets the range to the whole document. For a 10-page file it becomes 1 to 10.
                this.nudFinal.Value = this.pdfDocument.PageCount;
                this.nudCopies.Value = 1;

                // 重置变量
                 this.startPage = 0;

                // startPage is zeroed first so LoadPDF shows pages 1 to 5 of the new file.
                LoadPDF();
            }
        }

        /// <summary>
        /// Rebuilds the thumbnail strip from startPage, updates the label size fields from the
        /// first page, and recomputes the crop rectangle. It is also run on resize and after every
        /// rotation or save.
        /// </summary>
        private void LoadPDF()
        {
            int DPI = previewRenderDPI;
            if (this.pdfDocument != null && this.pdfDocument.PageCount > 0)
            {
                // 计算出宽度和高度
                // 取第一页的尺寸计算
                SizeF s = this.pdfDocument.PageSizes[0];
                // 第一种算法
                this.nudWidth.Value = (int)Math.Round((s.Width * 25.4f / 72f));
                // Converts points to millimetres (25.4 mm per 72 points). An A4 page of 595.28 x
                // 841.89 points gives 210 x 297.
                this.nudHeight.Value = (int)Math.Round((s.Height * 25.4f / 72f));

                // Pixel size at previewRenderDPI. Page 1 of an A4 file gives 595.28 / 72 * 300 =
                // 2480 by 3508. Every thumbnail uses the first page's size, whatever size the
                // other pages are.
                int width = (int)((s.Width / 72f) * DPI);
                int height = (int)(s.Height / 72f * DPI);

                // All thumbnails are hidden first, so slots past the last page stay hidden. With
                // 12 pages and startPage 10, only the first two are shown again.
                this.pctThumb1.Visible = false;
                this.pctThumb2.Visible = false;
                this.pctThumb3.Visible = false;
                this.pctThumb4.Visible = false;
                this.pctThumb5.Visible = false;
                // Stops at THUMB_COUNT or at the last page, whichever comes first.
                for (int i = 0; (i + this.startPage) < this.pdfDocument.PageCount && i < global::PrintWorker.Cloud.FormPrintPDF.THUMB_COUNT; i++)
                {
                    // Each image goes into a PictureBox. The old image in that box is disposed
                    // before the new one is assigned.
                    Image img = this.pdfDocument.Render(i + startPage, width, height, 144f, 144f, PdfRotation.Rotate0, PdfRenderFlags.Annotations);

                    switch (i)
                    {
                        case 0:
                            this.pctThumb1.Image?.Dispose();
                            this.pctThumb1.Image = img;
                            this.pctThumb1.Visible = true;
                            this.pctThumb1.Tag = (i + startPage + 1).ToString();
                            // Selecting the first thumbnail sets zoom, the image offsets and the
                            // panel positions, which CalcRectClip below depends on.
                            this.pctThumb1_Click(null, null);
                            break;
                        case 1:
                            this.pctThumb2.Image?.Dispose();
                            this.pctThumb2.Image = img;
                            this.pctThumb2.Visible = true;
                            this.pctThumb2.Tag = (i + startPage + 1).ToString();
                            break;
                        case 2:
                            this.pctThumb3.Image?.Dispose();
                            this.pctThumb3.Image = img;
                            this.pctThumb3.Visible = true;
                            this.pctThumb3.Tag = (i + startPage + 1).ToString();
                            break;
                        case 3:
                            this.pctThumb4.Image?.Dispose();
                            this.pctThumb4.Image = img;
                            this.pctThumb4.Visible =true;
                            this.pctThumb4.Tag = (i + startPage + 1).ToString();
                            break;
                        case 4:
                            this.pctThumb5.Image?.Dispose();
                            this.pctThumb5.Image = img;
                            this.pctThumb5.Visible = true;
                            this.pctThumb5.Tag = (i + startPage + 1).ToString();
                            break;
                        default:
                            break;
                    }
                }

                // Runs after the selection, so rectClip covers the crop panels as just placed (the
                // full page unless they have been dragged).
                CalcRectClip();
            }
        }

        /// <summary>
        /// Removes the selection frame from all five thumbnails before SelectThumb marks one.
        /// </summary>
        private void ClearBorder()
        {
            this.pctThumb1.BorderStyle = BorderStyle.None;
            this.pctThumb2.BorderStyle = BorderStyle.None;
            this.pctThumb3.BorderStyle = BorderStyle.None;
            this.pctThumb4.BorderStyle = BorderStyle.None;
            this.pctThumb5.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// Shows the chosen thumbnail in the preview, works out the Zoom-mode scale and letterbox
        /// offsets, and places the four crop panels just outside the visible image.
        /// </summary>
        private void SelectThumb(PictureBox thumb)
        {
            // The designer-time handlers can fire before any file is loaded, and the preview maths
            // needs an image.
            if (this.pdfDocument == null)
            {
                return;
            }

            this.ClearBorder();

            thumb.BorderStyle = BorderStyle.FixedSingle;
            // The preview shares the thumbnail's full-resolution image, so the scale below is
            // image pixels per control pixel.
            this.pctPreview.Image = thumb.Image;

            GraphicsUnit gu = GraphicsUnit.Pixel;
            RectangleF rect = pctPreview.Image.GetBounds(ref gu);

            int controlWidth = this.pctPreview.Width;
            int controlHeight = this.pctPreview.Height;

            int imageWidth = this.pctPreview.Image.Width;
            int imageHeight = this.pctPreview.Image.Height;

            // The larger ratio is the dimension that fills the control in Zoom mode. For a
            // 2480x3508 image in 607x601, wRatio = 4.09 and hRatio = 5.84, so the height fills.
            float wRatio = (float)imageWidth / (float)controlWidth;
            float hRatio = (float)imageHeight / (float)controlHeight;

            int realWidth;
            int realHeight;
            // Continuing the example: zoom = 5.84, realHeight = 601, realWidth = 2480 / 5.84 =
            // 424.
            if (wRatio > hRatio)
            {
                zoom = wRatio;

                realWidth = controlWidth;
                realHeight = (int)(imageHeight / wRatio);
            }
            else
            {
                zoom = hRatio;

                realHeight = controlHeight;
                realWidth = (int)(imageWidth / hRatio);
            }

            // Centring offsets. In the example: left (607 - 424) / 2 = 91, top 0.
            this.previewImageLeft = (controlWidth - realWidth) / 2;
            this.previewImageTop = (controlHeight - realHeight) / 2;

            // Top and bottom panels are one border wider on each side so they overlap the side
            // panels at the corners. In the example: width 440, left 91 + 341 - 8 = 424, top 0 +
            // 29 - 8 = 21.
            this.pnlTop.Width = realWidth + this.border * 2;
            this.pnlTop.Left = ((controlWidth - realWidth) / 2) + this.pctPreview.Left - this.border;
            this.pnlTop.Top = ((controlHeight - realHeight) / 2) + this.pctPreview.Top - this.border;

            this.pnlBottom.Width = realWidth + this.border * 2;
            this.pnlBottom.Left = ((controlWidth - realWidth) / 2) + this.pctPreview.Left - this.border;
            // The bottom panel starts right under the image, with no border subtracted, so the
            // image sits between the inner edges of the panels.
            this.pnlBottom.Top = realHeight + ((controlHeight - realHeight) / 2) + this.pctPreview.Top;

            this.pnlLeft.Height = realHeight + this.border * 2;
            this.pnlLeft.Left = ((controlWidth - realWidth) / 2) + this.pctPreview.Left - this.border;
            this.pnlLeft.Top = ((controlHeight - realHeight) / 2) + this.pctPreview.Top - this.border;

            this.pnlRight.Height = realHeight + this.border * 2;
            // Likewise, the right panel starts just past the image's right edge.
            this.pnlRight.Left = realWidth + ((controlWidth - realWidth) / 2) + this.pctPreview.Left;
            this.pnlRight.Top = ((controlHeight - realHeight) / 2) + this.pctPreview.Top - this.border;

            // Tag holds the one-based page number that LoadPDF stored as text.
            lblNotice.Text = LP.L("当前第 {0} 页 / 共 {1} 页", thumb.Tag, this.pdfDocument.PageCount);
        }

        private void pctThumb1_Click(object sender, EventArgs e)
        {
            SelectThumb(this.pctThumb1);
        }

        private void pctThumb2_Click(object sender, EventArgs e)
        {
            SelectThumb(this.pctThumb2);
        }

        private void pctThumb3_Click(object sender, EventArgs e)
        {
            SelectThumb(this.pctThumb3);
        }

        private void pctThumb4_Click(object sender, EventArgs e)
        {
            SelectThumb(this.pctThumb4);
        }

        private void pctThumb5_Click(object sender, EventArgs e)
        {
            SelectThumb(this.pctThumb5);
        }

        /// <summary>
        /// Moves the thumbnail strip back five pages. It stays put if that would go below page 1.
        /// </summary>
        private void btnLeft_Click(object sender, EventArgs e)
        {
            if (this.pdfDocument != null)
            {
                // With startPage 5, next is 0 and the strip moves. With startPage 0, next is -5
                // and nothing happens.
                int next = this.startPage - global::PrintWorker.Cloud.FormPrintPDF.THUMB_COUNT;

                if (next >= 0)
                {
                    this.startPage = next;
                    LoadPDF();
                }
            }
        }

        /// <summary>
        /// Moves forward five pages if at least one page exists there. With 12 pages: 0 → 5 → 10,
        /// and from 10 the next value, 15, is refused.
        /// </summary>
        private void btnRight_Click(object sender, EventArgs e)
        {
            if (this.pdfDocument != null)
            {
                int next = this.startPage + global::PrintWorker.Cloud.FormPrintPDF.THUMB_COUNT;

                if (next < this.pdfDocument.PageCount)
                {
                    this.startPage = next;
                    LoadPDF();
                }
            }
        }

        /// <summary>
        /// Starts printing to the selected printer. In cloud mode the main form runs the permission
        /// check; in land mode the web bridge does.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {
           if (this.pdfDocument == null || this.pdfDocument.PageCount <= 0) 
            {
                return;
            }

            // Set before the check because PrintPDFDocument dispatches on it once permission is
            // granted.
            currentAction = "PrintToPrinter";
           if (global::PrintWorker.Config.ProjectConfig.IS_CLOUD)
            {
                ((FormCloudMain)(this.formMain)).CheckPDFPrintPemission((int)this.nudCopies.Value, (int)this.nudStart.Value, (int)this.nudFinal.Value);
            } else  if (global::PrintWorker.Config.ProjectConfig.IS_LAND)
            {
                CheckBeforePrintPDFDocument();
            }
        }

        /// <summary>
        /// Asks the web side through the bridge whether the page and copy counts may be printed. It
        /// prints only if the reply has "ok" set, and otherwise shows the returned error.
        /// </summary>
        private async void CheckBeforePrintPDFDocument()
        {
            Bridge bridge = ((global::PrintWorker.Land.FormLandMain)this.formMain).bridge;
            HashMap mapReq = new HashMap();
            // Number of pages in the range. Start 3, final 5 gives 3.
            mapReq.Put("pages", (int)this.nudFinal.Value - (int)this.nudStart.Value + 1);
            mapReq.Put("copies", (int)this.nudCopies.Value);
            // The handler is async void, so the click returns right away and printing starts when
            // the reply arrives.
            HashMap mapRes = await bridge.RequestWebAsync("checkPDFPrintPermission", mapReq);
            if (mapRes.GetBool("ok", false))
            {
                this.PrintPDFDocument();
            } else
            {
                UtilMessage.ShowError(mapRes.GetString("error",""));
            }
        }

        /// <summary>
        /// Common entry after a permission check. Any currentAction other than the two named values
        /// saves a new PDF.
        /// </summary>
        public void PrintPDFDocument()
        {
            if (currentAction == "PrintToPrinter")
            {
                PrintToPrinter();
            } else if (currentAction == "PrintToImage")
            {
                PrintToImage();
            }
            else
            {
                PrintToPDF();
            }
        }

        /// <summary>
        /// Sets up a PrintDocument for the chosen printer with a paper size that matches the label
        /// dimensions and zero margins, then starts the print job. Pd_PrintPage renders each page.
        /// </summary>
        private void PrintToPrinter()
        {
            if (this.pdfDocument == null || this.pdfDocument.PageCount <= 0)
            {
                return;
            }
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.PrinterName = this.cboPrinters.Text;

            // Label size in millimetres, converted to paper-size units by UtilPrinter.
            int wPx = UtilPrinter.GetPaperSizeByMM((int)this.nudWidth.Value);
            int hPy = UtilPrinter.GetPaperSizeByMM((int)this.nudHeight.Value);

            String strPaperSizeName = "VALDALIO_" + this.nudWidth.Value.ToString() + "*" + this.nudHeight.Value.ToString();
            // The hard margins are added on both sides, so the area the printer can actually print
            // keeps the label's size.
            PaperSize labelSizeToPrint = new PaperSize(strPaperSizeName, wPx + (int)(pd.DefaultPageSettings.HardMarginX * 2), hPy + (int)(pd.DefaultPageSettings.HardMarginY * 2));

            bool findNameMatched = false;

            ///register the custom paper size - PaperWeight without margin
            foreach (PaperSize ps in pd.PrinterSettings.PaperSizes)
            {
                // Prefers a paper size the driver already lists, within one unit in each
                // dimension, over a new custom size.
                if (Math.Abs(ps.Width - labelSizeToPrint.Width) <= 1 && Math.Abs(ps.Height - labelSizeToPrint.Height) <= 1)
                {
                    pd.DefaultPageSettings.PaperSize = ps;
                    pd.PrinterSettings.DefaultPageSettings.PaperSize = ps;
                    findNameMatched = true;
                    break;
                }
            }

            // With no listed match, the custom size is tried. If the driver's default paper is not
            // named "A4", the custom size is set again and the list is searched once more.
            if (!findNameMatched)
            {
                try
                {
                    pd.DefaultPageSettings.PaperSize = labelSizeToPrint;
                }
                catch (Exception) { }
                // 芯烨 xprinter205py 有BUG
                if (!pd.PrinterSettings.DefaultPageSettings.PaperSize.PaperName.Equals("A4"))
                {
                    pd.DefaultPageSettings.PaperSize = labelSizeToPrint;

                    foreach (PaperSize ps in pd.PrinterSettings.PaperSizes)
                    {
                        if (Math.Abs(ps.Width - labelSizeToPrint.Width) <= 1 && Math.Abs(ps.Height - labelSizeToPrint.Height) <= 1)
                        {
                            pd.DefaultPageSettings.PaperSize = ps;
                            pd.PrinterSettings.DefaultPageSettings.PaperSize = ps;
                            findNameMatched = true;
                            break;
                        }
                    }
                }
            }


            // Zero margins place the drawing origin at the printable corner, which Pd_PrintPage
            // relies on when it draws at (0, 0).
            pd.DefaultPageSettings.Margins.Left = 0;
            pd.DefaultPageSettings.Margins.Top = 0;
            pd.DefaultPageSettings.Margins.Right = 0;
            pd.DefaultPageSettings.Margins.Bottom = 0;

            // PrintFileName carries the configured threshold to Pd_PrintPage, which parses it as a
            // byte on monochrome printers.
            pd.DefaultPageSettings.PrinterSettings.PrintFileName = global::PrintWorker.Config.ProjectConfig.THRESHODING_FOR_203;

            // The print controller is wrapped so a status dialog is shown while the job is
            // spooled.
            pd.PrintController = new PrintControllerWithStatusDialog(new VLabel.FastPrintController());

            pd.DocumentName = "PDF打印";

            // The handler is added to a new PrintDocument on each call, so it is attached only
            // once per job.
            pd.PrintPage += Pd_PrintPage;

            // 打印参数确认
            // 1. 打印页面范围
            // 2. 打印份数
            printPageIndex = (int)this.nudStart.Value - 1;
            // Page and copy counters are reset before Print because Pd_PrintPage only ever moves
            // them forward.
            copiesIndex = 0;
            pd.Print();
        }

        /// <summary>
        /// Prints one page image per call. It renders at the printer DPI, optionally crops to
        /// rectClip, fits or stretches onto the label, and may convert to 1-bit. It then sets
        /// HasMorePages from the page and copy counters.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            DateTime t = System.DateTime.Now;
            // If the document is gone, the job ends without drawing.
            if (this.pdfDocument == null)
            {
                e.HasMorePages = false;
                return;
            }

            int toPage = (int)this.nudFinal.Value;

            int pw, ph;
            int w, h;
            float dpi = e.Graphics.DpiX;

            // Label size in printer pixels. A 210 x 297 mm label at 300 DPI gives 2480 x 3507.
            pw = (int)((int)nudWidth.Value * dpi / 25.4f);
            ph = (int)((int)nudHeight.Value * dpi / 25.4f);

            // If the start page is past the end, nothing is drawn and HasMorePages keeps its
            // default of false, so the job ends.
            if ( (printPageIndex < toPage && printPageIndex < pdfDocument.PageCount) && 
                this.copiesIndex < this.nudCopies.Value )
            {
                // Page size in printer pixels, from its size in points.
                w = (int)(this.pdfDocument.PageSizes[this.printPageIndex].Width * dpi / 72f);
                h = (int)(this.pdfDocument.PageSizes[this.printPageIndex].Height * dpi / 72f);

                e.Graphics.PageUnit = GraphicsUnit.Pixel;
                Image img;
                int previewRenderDPI_Local = 600;

                previewRenderDPI_Local = (int)e.Graphics.DpiX;
                // This local shadows the preview zoom field. It is DpiX / dpi rounded up, and both
                // come from DpiX, so it is 1.
                float zoom = (float)Math.Ceiling(previewRenderDPI_Local / dpi);

                // Printers without colour support get a grayscale render. PdfRenderFlags.None also
                // skips annotations here.
                if (e.PageSettings.PrinterSettings.SupportsColor)
                {
                    img = this.pdfDocument.Render(this.printPageIndex, (int)(w * zoom), (int)(h * zoom), dpi * zoom, dpi * zoom, PdfRotation.Rotate0, PdfRenderFlags.None);
                }
                else
                {
                    img = this.pdfDocument.Render(this.printPageIndex, (int)(w * zoom), (int)(h * zoom), dpi * zoom, dpi * zoom, PdfRotation.Rotate0, PdfRenderFlags.Grayscale);
                }

                // The target size starts as the clip size, still in points. Fit mode scales it to
                // fill one side of the label and caps the other side. Example: clip 594x841 on a
                // 2480x3508 label. Integer division gives 4 and 4, so the width is fixed first: h
                // = 841 * 2480 / 594 = 3511. That exceeds 3508, so w = 2480 * 3508 / 3511 = 2477
                // and h = 3508.
                w = this.rectClip.Width;
                h = this.rectClip.Height;

                // 如果是全部范围，则进行计算
                if (this.radioFull.Checked)
                {
                    // Stretch mode ignores the page's proportions and fills the whole label.
                    w = pw;
                    h = ph;
                }
                else
                {
                    // 如果是比例，则计算填充后的最大宽度和高度
                    if ((pw) / w > (ph) / h)
                    {
                        // 高度固定
                        w = (int)(w * (float)ph / h);
                        h = ph;

                        // 以下是万一宽胖了
                        if (w > pw)
                        {
                            // 宽度固定
                            h = (int)(h * (float)pw / w);
                            w = pw;
                        }
                    }
                    else
                    {
                        // 宽度固定
                        h = (int)(h * (float)pw / w);
                        w = pw;

                        // 以下是万一高胖了
                        if (h > ph)
                        {
                            // 高度固定
                            w = (int)(w * (float)ph / h);
                            h = ph;
                        }
                    }
                }


#pragma warning disable CA1416
               
                // Pdfium returns a Bitmap. Stamping the printer DPI keeps later GDI+ scaling
                // consistent.
                Bitmap bmp = (Bitmap)img;
                bmp.SetResolution(dpi, dpi);

                //cut
                if (this.pnlTop.Visible)
                {
                    // Converts the clip from points to pixels of the render. At 300 DPI, a clip X
                    // of 72 points becomes 300 pixels.
                    Rectangle rect = new Rectangle((int)(this.rectClip.X * dpi * zoom / 72f), (int)(this.rectClip.Y * dpi * zoom / 72f), (int)(this.rectClip.Width * dpi * zoom / 72f), (int)(this.rectClip.Height * dpi * zoom / 72f) );
                    // The cropped area is drawn straight into a bitmap of the final target size,
                    // so the crop and the scaling happen in one DrawImage.
                    bmp = new Bitmap(w, h);
                    bmp.SetResolution(dpi, dpi);
                    Graphics g = Graphics.FromImage(bmp);
                    g.DrawImage(img, new Rectangle(0, 0, bmp.Width, bmp.Height), rect, GraphicsUnit.Pixel);
                    g.Dispose();
                    bmp.SetResolution(dpi, dpi);
                }

                Bitmap myImg = bmp;
                byte iThreshoding = 128; // default value

                // 优化图片 start
                if (e.PageSettings.PrinterSettings.SupportsColor)
                {
                    myImg = bmp;
                }
                else
                {
                    // Only monochrome output at under 299 DPI is considered for 1-bit conversion.
                    // Other output keeps the bitmap as it is.
                    if (e.Graphics.DpiX < 299)
                    {
                        string strThreshoding = e.PageSettings.PrinterSettings.PrintFileName;
                        if (strThreshoding.Trim().Length > 0)
                        {
                            try
                            {
                                // A value that is not a number, or is out of byte range, falls
                                // back to 128.
                                iThreshoding = byte.Parse(strThreshoding);
                            }
                            catch (Exception)
                            {
                                iThreshoding = 128;
                            }
                        }

                        // A threshold of 128 means no conversion, so the printer driver does its
                        // own dithering.
                        if (iThreshoding == 128)
                        {
                            myImg = bmp;
                        }
                        else
                        {
                            myImg = ConvertTo24bppTo1bpp(bmp, iThreshoding);
                        }
                    }
                    else
                    {
                        myImg = bmp;
                    }

                }

                // Sets the resolution to the device DPI before drawing, so GDI+ does not rescale
                // the image by its DPI.
                myImg.SetResolution(previewRenderDPI_Local, previewRenderDPI_Local);

                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;


                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                // PageUnit is Pixel, so w and h are device pixels from the label's top-left
                // corner.
                e.Graphics.DrawImage(myImg, new Rectangle(0, 0, w, h));
                // Each intermediate bitmap is disposed only if it is a separate object from the
                // next one, so no image is disposed twice.
                if (myImg != bmp) myImg.Dispose();
                if (bmp != img) bmp.Dispose();
                img.Dispose();

#pragma warning restore CA1416


                // 水印
                if (ADD_WATERMARK)
                    global::PrintWorker.Land.UtilLand.DrawWatermark(
                        e.Graphics, 
                        (int)this.nudWidth.Value, 
                        (int)this.nudHeight.Value,
                        dpi,
                        "style2");

                // Repeats each page copy by copy before moving on. Start 2, final 3 and 2 copies
                // print pages 2, 2, 3, 3.
                if (this.maximumCopies == 1 &&   this.nudCopies.Value > 1)
                {
                    if (this.copiesIndex < this.nudCopies.Value - 1)
                    {
                        copiesIndex++;
                        e.HasMorePages = true;
                    } else
                    {
                        // The last copy of the last page in range, or of the document, ends the
                        // job.
                        if (printPageIndex == toPage - 1 || printPageIndex == this.pdfDocument.PageCount - 1)
                        {
                            e.HasMorePages = false;
                        }
                        else
                        {
                            printPageIndex++;
                            this.copiesIndex = 0;

                            e.HasMorePages = true;
                        }
                    }
                } else
                {
                    // With one copy, each page is printed once until the range or document ends.
                    if (printPageIndex == toPage - 1 || printPageIndex == this.pdfDocument.PageCount - 1)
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
        /// Turns a 24-bit image into a 1-bit one. A pixel becomes bit 1 when its weighted
        /// brightness is at or above the threshold, and bits are packed most-significant-first,
        /// eight pixels per byte.
        /// </summary>
        public static unsafe Bitmap ConvertTo24bppTo1bpp(Bitmap SrcImg, byte Threshoding)
        {
            byte* srcPtr, destPtr;
            int width, height, stride_source, stride_dest, x, y;
            Bitmap destImg = new Bitmap(SrcImg.Width, SrcImg.Height, PixelFormat.Format1bppIndexed);
            BitmapData bitmapData_source = new BitmapData();
            // Locking as Format24bppRgb gives three bytes per pixel in blue, green, red order,
            // whatever the source format.
            SrcImg.LockBits(new Rectangle(0, 0, SrcImg.Width, SrcImg.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb, bitmapData_source);
            BitmapData bitmapData_dest = new BitmapData();
            destImg.LockBits(new Rectangle(0, 0, SrcImg.Width, SrcImg.Height), ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed, bitmapData_dest);
            width = SrcImg.Width;
            height = SrcImg.Height;
            stride_source = bitmapData_source.Stride;
            stride_dest = bitmapData_dest.Stride;
            for (y = 0; y < height; y++)
            {
                // Each row starts at its stride offset, because strides are padded and are not
                // equal to the width times bytes per pixel.
                srcPtr = (byte*)(void*)bitmapData_source.Scan0 + y * stride_source;
                destPtr = (byte*)(void*)bitmapData_dest.Scan0 + y * stride_dest;
                // destXPos is the bit position for the next pixel, counting down from 7 (leftmost
                // pixel) to 0.
                int destXPos = 7, pixels = 0;
                for (x = 0; x < width; x++)
                {
                    // Brightness is (B + 2G + R) / 4. For R 200, G 100, B 50 it is (50 + 200 +
                    // 200) >> 2 = 112, below 128, so the bit stays 0.
                    if ( ((srcPtr[0] + (srcPtr[1] << 1) + srcPtr[2]) >> 2) >= Threshoding)
                    {
                        pixels += 1 << destXPos;
                    }
                    // A full byte is written after every eighth pixel.
                    if (destXPos == 0)
                    {
                        *destPtr = (byte)pixels;
                        pixels = 0;
                        destXPos = 7;
                        destPtr++;
                    }
                    else
                        destXPos--;
                    srcPtr = srcPtr + 3;
                }
                // A row whose width is not a multiple of 8 writes its partial last byte. Width 10
                // flushes the two leftover pixels here.
                if (destXPos != 7)
                    *destPtr = (byte)pixels;
            }
            SrcImg.UnlockBits(bitmapData_source);
            destImg.UnlockBits(bitmapData_dest);
            return destImg;
        }

        /// <summary>
        /// Reloads the file named in txtFileName, rotates every page 90 degrees, saves and reopens
        /// the result, and rebuilds the thumbnails. Starting from the file each time keeps
        /// rotations from adding up.
        /// </summary>
        private void radio90_CheckedChanged(object sender, EventArgs e)
        {
            if (this.pdfDocument != null)
            {
                // CheckedChanged fires on the radio being unchecked too. This guard lets only the
                // newly checked one act.
                if (this.radio90.Checked)
                {
                    pdfDocument.Dispose();
                    this.pdfDocument = null;
                    // The rotation is applied to a fresh copy, so choosing 90 after 180 still
                    // gives 90.
                    this.pdfDocument = PdfDocument.Load(this.txtFileName.Text);

                    for (int i = 0; i < pdfDocument.PageCount; i++)
                    {
                        pdfDocument.RotatePage(i, PdfRotation.Rotate90);
                    }

                    // The rotated copy is saved under a fixed name in the application folder. It
                    // is saved and reopened so page sizes and rendering reflect the rotation.
                    string tempPDF = Path.Combine(Application.StartupPath, "result90.pdf");
                    pdfDocument.Save(tempPDF);

                    this.pdfDocument = PdfDocument.Load(tempPDF);

                    // 计算出经过90度变换之后的新页面大小
                    LoadPDF();
                }
            }
        }

        private void radio180_CheckedChanged(object sender, EventArgs e)
        {
            if (this.pdfDocument != null)
            {
                if (this.radio180.Checked)
                {
                    pdfDocument.Dispose();
                    this.pdfDocument = null;
                    this.pdfDocument = PdfDocument.Load(this.txtFileName.Text);

                    for (int i = 0; i < pdfDocument.PageCount; i++)
                    {
                        pdfDocument.RotatePage(i, PdfRotation.Rotate180);
                    }
                    string tempPDF = Path.Combine(Application.StartupPath, "result180.pdf");
                    pdfDocument.Save(tempPDF);

                    this.pdfDocument = PdfDocument.Load(tempPDF);
                    LoadPDF();
                }
            }
        }

        private void radio0_CheckedChanged(object sender, EventArgs e)
        {
            if (this.pdfDocument != null)
            {
                if (this.radio0.Checked)
                {
                    pdfDocument.Dispose();
                    this.pdfDocument = null;
                    this.pdfDocument = PdfDocument.Load(this.txtFileName.Text);

                    for (int i = 0; i < pdfDocument.PageCount; i++)
                    {
                        pdfDocument.RotatePage(i, PdfRotation.Rotate0);
                    }

                    string tempPDF = Path.Combine(Application.StartupPath, "result0.pdf");
                    pdfDocument.Save(tempPDF);

                    this.pdfDocument = PdfDocument.Load(tempPDF);
                    LoadPDF();
                }
            }
        }

        private void radio270_CheckedChanged(object sender, EventArgs e)
        {
            if (this.pdfDocument != null)
            {
                if (this.radio270.Checked)
                {
                    pdfDocument.Dispose();
                    this.pdfDocument = null;
                    this.pdfDocument = PdfDocument.Load(this.txtFileName.Text);

                    for (int i = 0; i < pdfDocument.PageCount; i++)
                    {
                        pdfDocument.RotatePage(i, PdfRotation.Rotate270);
                    }

                    string tempPDF = Path.Combine(Application.StartupPath, "result270.pdf");
                    pdfDocument.Save(tempPDF);

                    this.pdfDocument = PdfDocument.Load(tempPDF);
                    LoadPDF();
                }
            }
        }

        /// <summary>
        /// Counts the images the export will write, using the same naming and duplicate rules as
        /// PrintToImage, so the cloud permission check can be charged per image. Outside cloud mode
        /// it exports directly.
        /// </summary>
        private void btnPrintToImage_Click(object sender, EventArgs e)
        {
            // Number of files the export will write, passed to the cloud check as the final page
            // with a start of 1.
            int numImage = 0;
            if (this.pdfDocument != null && this.pdfDocument.PageCount > 0)
            {
                // 去重处理
                HashMap hmRep = new HashMap();
                // j runs from the start page to the final page, capped at the last page.
                // Start 3 and final 5 on a 10-page file covers pages 3 to 5.
                for (int i = (int)this.nudStart.Value - 1, limit = (int)this.nudFinal.Value - (int)this.nudStart.Value + 1, j = 0; ((j + i) < this.pdfDocument.PageCount) && j < limit; j++)
                {
                    // 遍历所有页面
                    int k = j + i;
                    string fileName = this.pdfDocument.GetPdfText(k);

                    if (fileName != null)
                    {
                        // The page's extracted text becomes the file name. The fixed phrase is
                        // removed and line breaks become underscores.
                        fileName = fileName.Replace("Made In China", "").Replace("\r\n", "_");
                    }
                    else
                    {
                        fileName = "page_" + (k + 1);
                    }
                    // Names over 100 characters are cut and given the one-based page number, so
                    // long texts that start the same way still differ.
                    if (fileName.Length > 100)
                    {
                        fileName = fileName.Substring(0, 100) + "_" + (k + 1);
                    }

                    // Colons are removed first, then any remaining invalid file-name characters
                    // become underscores.
                    fileName = ToFileNamePart(fileName.Replace(":", ""));

                    // With duplicates removed, a name seen before adds no image. Three pages whose
                    // text is "A", "B", "A" count as 2.
                    if (this.chkDistinct.Checked)
                    {
                        if (!hmRep.Contains(fileName))
                        {
                            hmRep.Add(fileName, fileName);
                            numImage++;
                        }
                    }
                    else
                    {
                        numImage++;
                    }
                }
                // Set before the cloud check so PrintPDFDocument takes the image branch.
                currentAction = "PrintToImage";
                if (global::PrintWorker.Config.ProjectConfig.IS_CLOUD)
                {
                    ((FormCloudMain)(this.formMain)).CheckPDFPrintPemission((int)this.nudCopies.Value, 1, numImage);
                } else
                {
                    PrintToImage();
                }
            }
        }

        /// <summary>
        /// Asks for a folder and saves each page in the range as a 600 DPI PNG. Names come from
        /// page text when duplicates are removed, and from the page offset otherwise.
        /// </summary>
        private void PrintToImage()
        {
            int width,height;

            int DPI = 600;

            if (this.pdfDocument != null && this.pdfDocument.PageCount > 0)
            {
                string path = "";
                FolderBrowserDialog dlg = new FolderBrowserDialog();
                dlg.Description = "请选择图片文件保存的文件夹目录，您选定范围内的每个PDF页面都将转换为一张独立的图片，因此该文件夹目录下可能会出现多张图片。";
                HashMap hmRep = new HashMap();
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    path = dlg.SelectedPath;

                    // 计算出宽度和高度
                    // 取第一页的尺寸计算
                    SizeF s = this.pdfDocument.PageSizes[0];
                    // All pages use the first page's size at 600 DPI. An A4 first page gives 4960
                    // by 7016 pixels.
                    width = (int)((s.Width / 72f) * DPI);
                    height = (int)(s.Height / 72f * DPI);

                    for (int i = (int)this.nudStart.Value - 1, limit = (int)this.nudFinal.Value - (int)this.nudStart.Value + 1, j = 0; ((j + i) < this.pdfDocument.PageCount) && j < limit; j++)
                    {
                        // 遍历所有页面
                        int k = j + i;
                        // Unlike printing, annotations are included here.
                        Image img = this.pdfDocument.Render(k, width, height, DPI, DPI, PdfRotation.Rotate0, PdfRenderFlags.Annotations);

                        Bitmap bmp = new Bitmap(img);
                        bmp.SetResolution(DPI, DPI);

                        string fileName = this.pdfDocument.GetPdfText(k);

                        if(fileName != null)
                        {
                            fileName = fileName.Replace("Made In China", "").Replace("\r\n", "_");
                        } else
                        {
                            fileName = "page_" + (k + 1);
                        }
                        if (fileName.Length > 100)
                        {
                            fileName = fileName.Substring(0, 100) + "_" + (k + 1);
                        }

                        fileName = ToFileNamePart(fileName.Replace(":", ""));

                        // With duplicates removed, a page whose name is already used is not saved.
                        // Only the first page with each text gets written.
                        if (this.chkDistinct.Checked)
                        {
                            if (!hmRep.Contains(fileName))
                            {
                                hmRep.Add(fileName, fileName);

                                bmp.Save(Path.Combine(path, fileName + ".png"), ImageFormat.Png);

                            }
                        }
                        else
                        {
                            // Without duplicate removal, names use j, the zero-based offset from
                            // the start page. A range starting at page 3 writes page_0.png for
                            // page 3.
                            bmp.Save(Path.Combine(path, "page_" + j + ".png"), ImageFormat.Png);
                        }
                        bmp.Dispose();
                        img.Dispose();
                    }

                    // This message appears even when the loop wrote no files.
                    MessageBox.Show("图片保存成功。", "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Replaces each character the file system rejects with '_'. "A/B?" becomes "A_B_".
        /// </summary>
        private static string ToFileNamePart(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>
        /// Saves the selected page range as a new PDF. Cloud mode checks permission first; land
        /// mode saves directly.
        /// </summary>
        private void btnPrintToPDF_Click(object sender, EventArgs e)
        {
            if (this.pdfDocument == null || this.pdfDocument.PageCount <= 0)
            {
                return;
            }
            currentAction = "PrintToPDF";

            if (global::PrintWorker.Config.ProjectConfig.IS_CLOUD)
            {
                ((FormCloudMain)(this.formMain)).CheckPDFPrintPemission((int)this.nudCopies.Value, (int)this.nudStart.Value, (int)this.nudFinal.Value);
            }
            else if (global::PrintWorker.Config.ProjectConfig.IS_LAND)
            {
                PrintToPDF();
            }
        }

        /// <summary>
        /// Removes the pages outside the range from the working document, saves it under the chosen
        /// name, then reloads the original and applies the chosen rotation again.
        /// </summary>
        private void PrintToPDF()
        {
            if (this.pdfDocument != null && this.pdfDocument.PageCount > 0)
            {
                SaveFileDialog save = new SaveFileDialog() {
                    Filter = LP.L("PDF文件|*.pdf"),
                    Title = LP.L("打印为新的PDF文件为 ……")
                };

                if (save.ShowDialog() == DialogResult.OK)
                {
                    // Pages after the final page are deleted from the end so earlier indexes do
                    // not shift. With 10 pages and final 5, indexes 9 to 5 go.
                    for(int i = this.pdfDocument.PageCount - 1; i >=0; i--)
                    {
                        if (i >= this.nudFinal.Value)
                        {
                            this.pdfDocument.DeletePage(i);
                        }
                    }

                    int pageCount = this.pdfDocument.PageCount;
                    // Leading pages are removed by deleting index 0 again and again. Start 3
                    // removes two pages, leaving pages 3 to 5 of the example.
                    for(int i = 0; i < pageCount; i++)
                    {
                        if (i < this.nudStart.Value - 1)
                        {
                            this.pdfDocument.DeletePage(0);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // The working document may be the rotated copy, so the saved file keeps the
                    // on-screen rotation.
                    this.pdfDocument.Save(save.FileName);

                    this.pdfDocument.Dispose();
                    this.pdfDocument = null;
                    // Deleting pages changed the working document, so it is reloaded from the
                    // original file.
                    this.pdfDocument = PdfDocument.Load(this.txtFileName.Text);
                    // The rotation handlers reload and rotate again when 90, 180 or 270 is chosen.
                    // With 0 the reload above is already correct.
                    if (this.radio90.Checked) radio90_CheckedChanged(null, null);
                    else if (this.radio180.Checked) radio180_CheckedChanged(null, null);
                    else if (this.radio270.Checked) radio270_CheckedChanged(null, null);

                    LoadPDF();
                }
            }
        }

        /// <summary>
        /// Shows the text extracted from the first page.
        /// </summary>
        private void btnConvertToLabel_Click(object sender, EventArgs e)
        {
            string fileName = this.pdfDocument.GetPdfText(0);
            MessageBox.Show(fileName);
        }

		/// <summary>
		/// Starts dragging the top crop edge. The start point is recorded in screen coordinates and
		/// a text drag-and-drop begins, so the form's DragOver events move the panel.
		/// </summary>
		private void pnlTop_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.pnlTop.BringToFront();
                Point p = this.pnlTop.PointToScreen(new Point(e.X, e.Y));
                this.startX = p.X;
                this.startY = p.Y;
                this.dragBorder = "TOP";
                // DoDragDrop blocks until the drag ends. The form's DragOver runs in the meantime.
                this.pnlTop.DoDragDrop("TOP", DragDropEffects.None);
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
        /// Moves the dragged edge by the mouse movement since the last event and keeps the other
        /// panels attached to it. DragEventArgs gives X and Y in screen coordinates, which matches
        /// the recorded start point.
        /// </summary>
        private void FormPrintPDF_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.Text))
            {
                if (this.dragBorder.Equals("TOP"))
                {
                    // Moving the top edge also moves the tops of both side panels.
                    this.pnlTop.Top += e.Y - this.startY;
                    this.pnlTop.Left = this.pnlBottom.Left;
                    this.pnlLeft.Top = this.pnlTop.Top;
                    this.pnlRight.Top = this.pnlTop.Top;

                    // Side panels span from the top panel's top to the bottom panel's bottom. Top
                    // at 21 and bottom at 630 give 630 - 21 + 8 = 617.
                    this.pnlLeft.Height = this.pnlBottom.Top - this.pnlTop.Top + this.border;
                    this.pnlRight.Height = this.pnlLeft.Height;
                }
                else if (this.dragBorder.Equals("BOTTOM"))
                {
                    this.pnlBottom.Top += e.Y - this.startY;
                    this.pnlBottom.Left = this.pnlTop.Left;
                    this.pnlLeft.Height = this.pnlBottom.Top - this.pnlTop.Top + this.border;
                    this.pnlRight.Height = this.pnlLeft.Height;
                }
                else if (this.dragBorder.Equals("LEFT"))
                {
                    // Moving the left edge moves the top and bottom panels with it, then resizes
                    // them to reach the right panel.
                    this.pnlLeft.Left += e.X - this.startX;
                    this.pnlLeft.Top = this.pnlRight.Top;
                    this.pnlTop.Left = this.pnlLeft.Left;
                    this.pnlBottom.Left = this.pnlLeft.Left;
                    // Top panel width is the distance to the right panel plus one border, so it
                    // covers both side panels.
                    this.pnlTop.Width = this.pnlRight.Left - this.pnlLeft.Left + this.border;
                    this.pnlBottom.Width = this.pnlTop.Width;

                }
                else if (this.dragBorder.Equals("RIGHT"))
                {
                    this.pnlRight.Left += e.X - this.startX;
                    this.pnlRight.Top = this.pnlLeft.Top;
                    this.pnlTop.Width = this.pnlRight.Left - this.pnlLeft.Left + this.border;
                    this.pnlBottom.Width = this.pnlTop.Width;
                }

                // The current point becomes the new start, so the next event moves the panel only
                // by the change since this one.
                this.startX = e.X;
                this.startY = e.Y;
                e.Effect = DragDropEffects.Move;

                // Keeps rectClip and the size label current as the edges move.
                this.CalcRectClip();
            }
        }

        /// <summary>
        /// Turns the crop panels' positions into rectClip in PDF points and shows the crop size in
        /// millimetres. It reverses the preview scale and the 300 DPI render.
        /// </summary>
        private void CalcRectClip()
        {
            if (this.pdfDocument != null && this.pdfDocument.PageCount > 0)
            {
                // Inner edge of the top panel relative to the image's top-left corner. In the
                // SelectThumb example: 424 - 341 - 91 + 8 = 0.
                int left = this.pnlTop.Left - this.pctPreview.Left - previewImageLeft + this.border;
                int top = this.pnlTop.Top - this.pctPreview.Top - this.previewImageTop + this.border;
                int width = this.pnlTop.Width - this.border * 2;
                int height = this.pnlLeft.Height - this.border * 2;

                // Preview pixels to millimetres. A width of 424 at zoom 5.84 is 2476 render
                // pixels, or about 210 mm at 300 DPI.
                double w = Math.Round(width * zoom * 25.4f / previewRenderDPI);
                double h = Math.Round(height * zoom * 25.4f / previewRenderDPI);

                lblSize.Text = LP.L("当前选择部分大小，宽度：{0}毫米，高度：{1}毫米", w, h);

                // The same distances in points: 424 * 5.84 * 72 / 300 is about 594, the width of
                // an A4 page.
                left = (int)(left * zoom * 72 / previewRenderDPI);
                top = (int)(top * zoom * 72 / previewRenderDPI);
                width = (int)(width * zoom * 72 / previewRenderDPI);
                height = (int)(height * zoom * 72 / previewRenderDPI);

                this.rectClip = new Rectangle(left, top, width, height);
            }
        }

        /// <summary>
        /// Starts dragging the bottom edge, as with the top.
        /// </summary>
        private void pnlBottom_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.pnlBottom.BringToFront();
                Point p = this.pnlBottom.PointToScreen(new Point(e.X, e.Y));
                this.startX = p.X;
                this.startY = p.Y;
                this.dragBorder = "BOTTOM";
                this.pnlBottom.DoDragDrop("BOTTOM", DragDropEffects.None);
            }
        }

        /// <summary>
        /// Starts dragging the left edge. DragOver uses the horizontal movement.
        /// </summary>
        private void pnlLeft_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.pnlLeft.BringToFront();
                Point p = this.pnlLeft.PointToScreen(new Point(e.X, e.Y));
                this.startX = p.X;
                this.startY = p.Y;
                this.dragBorder = "LEFT";
                this.pnlLeft.DoDragDrop("LEFT", DragDropEffects.None);
            }
        }

        /// <summary>
        /// Starts dragging the right edge. DragOver moves it and widens or narrows the top and
        /// bottom panels.
        /// </summary>
        private void pnlRight_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.pnlRight.BringToFront();
                Point p = this.pnlRight.PointToScreen(new Point(e.X, e.Y));
                this.startX = p.X;
                this.startY = p.Y;
                this.dragBorder = "RIGHT";
                this.pnlRight.DoDragDrop("RIGHT", DragDropEffects.None);
            }
        }

        private void lnkCut_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        /// <summary>
        /// Shows or hides the crop frame. Pd_PrintPage crops only while it is visible. The image,
        /// PDF and duplicate controls are hidden while cropping, so only printing uses the crop.
        /// </summary>
        private void chkCut_CheckedChanged(object sender, EventArgs e)
        {
            if (!this.chkCut.Checked)
            {
                this.pnlTop.Visible = false;
                this.pnlBottom.Visible = false;
                this.pnlLeft.Visible = false;
                this.pnlRight.Visible = false;

                this.btnPrintToImage.Visible = true;
                this.btnPrintToPDF.Visible = true;
                this.chkDistinct.Visible = true;

                this.lblSize.Visible = false;
            }
            else
            {
                this.pnlTop.Visible = true;
                this.pnlBottom.Visible = true;
                this.pnlLeft.Visible = true;
                this.pnlRight.Visible = true;

                // These exports ignore rectClip, so they are hidden while a crop is shown.
                this.btnPrintToImage.Visible = false;
                this.btnPrintToPDF.Visible = false;
                this.chkDistinct.Visible = false;

                this.lblSize.Visible = true;

                // Recalculated so the size label shows the current frame as soon as it appears.
                CalcRectClip();
            }
        }

        /// <summary>
        /// The preview fit depends on the control size, so the thumbnails and panel positions are
        /// rebuilt.
        /// </summary>
        private void FormPrintPDF_SizeChanged(object sender, EventArgs e)
        {
            this.LoadPDF();
        }

        /// <summary>
        /// Joins all pages of the chosen PDFs, in selection order, into one PDFsharp document. It
        /// is saved in the first file's folder under a fixed localised name. The loaded document is
        /// not changed.
        /// </summary>
        private void btnMerge_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog() {
                Filter = LP.L("PDF文件(*.pdf)|*.pdf"),
                Multiselect = true,
                Title = LP.L("请选择要合并的多个PDF文件")
            };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string[] fileNames = dlg.FileNames;

                // PDFsharp
                PdfSharp.Pdf.PdfDocument mergedPDF = new PdfSharp.Pdf.PdfDocument();

                // Import mode opens each source for copying pages. AddPage copies each page into
                // the merged document.
                for (int i = 0; i < fileNames.Length; i++)
                {
                    PdfSharp.Pdf.PdfDocument doc = PdfSharp.Pdf.IO.PdfReader.Open(fileNames[i], PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import);
                    for(int j = 0;j < doc.PageCount; j++)
                    {
                        mergedPDF.AddPage(doc.Pages[j]);
                    }
                }

                string mergedFileName = LP.L("MASO合并后的文件");
                // The output goes in the same folder as the first selected file.
                string fullMergedFileName = Path.Combine(Path.GetDirectoryName(fileNames[0]), mergedFileName);
                mergedPDF.Save(  fullMergedFileName);

                UtilMessage.ShowMessage(LP.L("合并后的文件已保存为 【{0}】。", fullMergedFileName));
            }
        }
    }
}
