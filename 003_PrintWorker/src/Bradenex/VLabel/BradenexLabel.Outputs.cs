/*
 * Fills label elements with per-record values and renders them, either onto GDI+ Graphics or onto
 * PdfSharp XGraphics, and drives whole-job outputs: desktop PNGs, image files in a chosen format,
 * one PDF document, or a list of Base64 images. Each output method prepares a canvas and loops,
 * calling PrintToImage or PrintToPDFSharpPage until it returns false, and saves or collects one
 * result per pass. Element drawing relies on the shared label offsets, dpiX/dpiY and a
 * translate-then-rotate transform that is undone afterwards, so the next element starts from the
 * same origin. PrintToImages can raise dpiX/dpiY to 400 and leaves them raised, while
 * PrintToBase64 restores them on exit.
 */
using BradeNex.Framework.Form;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.VLabel;
using PdfSharp.Drawing;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PrintWorker.BradenexBarcode;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 打印格式类。
    /// </summary>
    public partial class BradenexLabel : BaseLabel
    {
        /// <summary>
        /// 赋值打印对象格式文件中对象的属性值，变量Value、Scan及Anchor。
        /// <para>除线条(<code>linetype</code>)和矩形(<code>recttype</code>)外。</para>
        /// @param record 普通字段集(<code>Hashtable&lt;String, String&gt;</code>类型)
        /// </summary>
        /// <param name="record">field set.</param>
        /// <param name="element">print object.</param>
        /// <param name="copy">copies already printed.</param>
        private void SetElementValue(HashMap record, BradenexLabelElement element, int copy)
        {
            // The element type picks the branch below; the record is looked up by the element's
            // name.
            String type = element.head.ElementType;

            // When the record has no entry for this element, its Value, Scan and image URL are
            // left as they were.
            if (record.Contains(element.Name))
            {
                String value, scan, Copy;

                HashMap hmValue = record.GetHashMap(element.Name);
                // A missing "value" or "scan" key reads as an empty string, which the barcode
                // fallbacks below rely on.
                value = hmValue.GetString("value", "");
                scan = hmValue.GetString("scan", "");


                // The copy count is zero-based, so the text substituted for the "\f1" placeholder
                // is one higher: with copy 2, "SN-\f1" becomes "SN-3".
                Copy = (copy + 1).ToString();

                value = value.Replace("\f" + "1", Copy);
                scan = scan.Replace("\f" + "1", Copy);

                if (UtilString.Equals(type, "barcode"))
                {
                    // Each barcode side falls back to the other. An empty value takes the scan. An
                    // empty scan takes the value unless the barcode is pure; in that case Scan
                    // stays empty and DrawElement/DrawPDFElement then draw no barcode.
                    if (UtilString.IsEmpty(value))
                    {
                        value = scan;
                    }
                    else if (UtilString.IsEmpty(scan))
                    {
                        if (!element.barcode.IsPureBarcode)
                        {
                            scan = value;
                        }
                    }
                    // GS1 parsing runs on the scan text and, if it differs, separately on the
                    // value text. When both are equal, one GS1 object serves both, and Scan and
                    // Value are read from its two properties.
                    if (element.barcode.IsGS1 && !element.barcode.Russion)
                    {
                        PrintWorker.BradenexBarcode.GS1 gsscan = new PrintWorker.BradenexBarcode.GS1(element.barcode.Type, scan);
                        PrintWorker.BradenexBarcode.GS1 gsvalue = (value == scan) ? gsscan : new PrintWorker.BradenexBarcode.GS1(element.barcode.Type, value);
                        scan = gsscan.Scan;
                        value = gsvalue.Value;
                    }
                    element.Value = value;
                    element.Scan = scan;
                }
                else if (UtilString.Equals(type, "text"))
                {
                    element.Value = value;
                }
                else if (UtilString.Equals(type, "rfid"))
                {
                    element.Value = value;
                }
                else if (UtilString.Equals(type, "image") || UtilString.Equals(type, "vector") || UtilString.Equals(type, "icon"))
                {
                    // The image URL is reassigned only when it is null or differs from the new
                    // value, so an unchanged record keeps the current assignment.
                    string Url = element.image.Url;
                    if (Url == null || !Url.Equals(value))
                    {
                        element.image.Url = value;
                    }
                }
                else
                {
                    // Any other element type whose name appears in the record ends up here and
                    // throws, so such names must not be present in the record.
                    throw new System.Exception("debug here: VLabel.SetElementValue");
                }
            }
        }

        /// <summary>
        /// 绘制元素。
        /// </summary>
        /// <param name="element">the printer element</param>
        /// <param name="g">the target graphics to print</param>
        /// <param name="layer">null or a sub string of "1,2,3,4,5"</param>
        private void DrawElement(BradenexLabelElement element, Graphics g, string layer = "", bool imageCommand = false, bool isPreview = false)
        {
            string type = element.head.ElementType;
            ElementPosition pos = element.position;
            ElementFrame frame = element.frame;
            ElementText text = element.text;
            float offsetX, offsetY;
            // Hidden elements return before any transform is applied, so nothing needs undoing.
            if (pos.Hidden)
                return;
            // The layer filter is a substring search for the element's layer number in the layer
            // string, so "1,3" lets layers 1 and 3 through. An empty or null layer draws every
            // layer.
            if (UtilString.NotEmpty(layer))
            {
                if (layer.IndexOf(pos.Layer+"")<0)
                {
                    return;
                }
            }

            float x0, y0;
            // For a rotated element, the top-left corner is rotated about the box centre. Alpha is
            // the diagonal's angle plus the rotation in Radian, and L is the half-diagonal, so
            // centre minus L·(cos, sin) is where that corner lands. Translating there and rotating
            // by Angle then turns the box about its centre.
            if (pos.Angle != 0)
            {
                double Alpha = Math.Atan(pos.Height / pos.Width) + pos.Radian;
                double L = Math.Sqrt(Math.Pow(pos.Width / 2, 2) + Math.Pow(pos.Height / 2, 2));

                x0 = (float)(pos.X0 + (pos.Width / 2) - (L * Math.Cos(Alpha)));
                y0 = (float)(pos.Y0 + (pos.Height / 2) - (L * Math.Sin(Alpha)));
            }
            else
            {
                x0 = pos.X0;
                y0 = pos.Y0;
            }

            // The label offset is added in millimetres before the whole position is converted to
            // device pixels at the current dpi.
            offsetX = UtilPrinter.GetPrintPixelByMM(labelOffsetX + x0, dpiX);
            offsetY = UtilPrinter.GetPrintPixelByMM(labelOffsetY + y0, dpiY);


            // With imageCommand set, no transform is applied here, and none is removed at the end.
            // The element is drawn in whatever coordinate space the caller has set up.
            if (!imageCommand)
            {
                g.TranslateTransform(offsetX, offsetY);
                g.RotateTransform(pos.Angle);
            }

            // The frame is drawn before the content, so text, barcodes and images paint over it.
            if (!frame.Type.Equals(""))
            {
                DrawFrame(g, pos, frame);
            }

            if (type.Equals("text"))
            {
                // Word-wrapped text gets a variable only when ValueRef names an entry in
                // this.variables. Only then, and only if Job.RawData exists, are fields refreshed
                // from the current page's row before drawing. Every other case passes nulls.
                if (text.WordWrap)
                {
                    // 寻找自定义变量
                    String valueRef = element.head.ValueRef;
                    if (valueRef != "")
                    {
                        BradenexLabelVariable variable = null;

                        if (valueRef.Length > 0)
                        {
                            if (this.variables.ContainsKey(valueRef))
                            {
                                variable = this.variables[valueRef];
                            }
                        }

                        if (variable == null)
                        {
                            DrawMultiText(g, element.Value, pos, frame, text, element.head, null, null, 1);
                        }
                        else
                        {
                            // With FLAG_REVERSE, rows are read from the end: with 5 pages, page 0
                            // reads row 4 and page 4 reads row 0.
                            int pageIndex = Job.FLAG_REVERSE ? this.pages - this.page - 1 : this.page;
                            if (Job.RawData != null)
                            {
                                OrderedDictionary pd = Job.RawData[pageIndex];
                                // Only keys that already exist in fields are updated. Extra keys
                                // in the row are ignored, and fields missing from the row keep
                                // their previous value.
                                foreach (string key in pd.Keys)
                                {
                                    if (fields.ContainsKey(key))
                                    {
                                        fields[key].Value = pd[key].ToString();
                                    }
                                }
                                DrawMultiText(g, element.Value, pos, frame, text, element.head, variable, fields, 1);
                            }
                            else
                            {
                                DrawMultiText(g, element.Value, pos, frame, text, element.head, null, null, 1);
                            }
                        }
                    }
                    else
                    {
                        DrawMultiText(g, element.Value, pos, frame, text, element.head, null, null, 1);
                    }
                }
                else
                {
                    DrawSingleText(g, element.Value, pos, frame, text);
                }
            }
            else if (type.Equals("barcode"))
            {
                // A barcode with an empty Scan draws nothing beyond its frame.
                if (UtilString.NotEmpty(element.Scan))
                {
                    DrawBarcode(this, g, element.Scan, element.Value, element.barcode, pos, frame, text, 1, element.head);
                }

            }
            else if (type.Equals("image") || type.Equals("vector") || type.Equals("icon"))
            {
                // SVG images under SVG_TO_PNG are drawn inside lockEMF, so threads sharing that
                // lock run this call one at a time. The preview flag is passed only on this path;
                // the other path always passes false.
                if (element.image.IsSvg && PrintWorker.Config.ProjectConfig.SVG_TO_PNG)
                {
                    lock (lockEMF)
                    {
                        DrawImage(g, frame, pos, element.image, isPreview);
                    }
                }
                else
                {
                    DrawImage(g, frame, pos, element.image, false);
                }
            }
            else if (type.Equals("shape"))
            {
            }
            else if (type.Equals("line"))
            {
                DrawLine(g, pos, element.line);
            }
            else if (type.Equals("grid"))
            {
                DrawGrid(g, pos, element.grid);
            }
            else if (type.Equals("rfid"))
            {
                //skip rfid
            }
            else
            {
                // Any unrecognised element type is marked by drawing its name in red 15-point text
                // at its Left/Top, so it shows up on the output. RFID elements are skipped above
                // instead.
                g.DrawString(element.Name,
                    new Font("宋体", 15),
                   System.Drawing.Brushes.Red,
                   element.position.Left,
                   element.position.Top
                    );
            }

            // The transform is undone in reverse order, rotation first and then translation,
            // because the translation was applied before the rotation.
            if (!imageCommand)
            {
                g.RotateTransform(-pos.Angle);
                g.TranslateTransform(-offsetX, -offsetY);
            }
        }


        /// <summary>
        /// Converts millimetres to PDF points, at 72 points per 25.4 mm: 25.4 mm gives 72 pt and 10
        /// mm gives about 28.35 pt.
        /// </summary>
        private static float GetPDFPoint(float mm)
        {
            return mm * 72 / 25.4f;
        }

        /// <summary>
        /// 绘制元素。
        /// </summary>
        /// <param name="element">the printer element</param>
        /// <param name="g">the target graphics to print</param>
        /// <param name="dpi">Dot Per Inch</param>
        /// <param name="layer">null or a sub string of "1,2,3,4,5"</param>
        private void DrawPDFElement(BradenexLabelElement element, XGraphics g, float dpi, string layer = "", bool imageCommand = false)
        {
            // Mirrors DrawElement for PdfSharp output, with these differences: offsets are in
            // points, not pixels; text ignores ValueRef variables; RFID elements have no branch
            // and so fall through to the red-name marker; and image drawing takes no preview flag
            // on either path.
            string type = element.head.ElementType;
            ElementPosition pos = element.position;
            ElementFrame frame = element.frame;
            ElementText text = element.text;
            float offsetX, offsetY;
            if (pos.Hidden)
                return;

            if (UtilString.NotEmpty(layer))
            {
                if (layer.IndexOf(pos.Layer + "") < 0)
                {
                    return;
                }
            }

            float x0, y0;
            if (pos.Angle != 0)
            {
                double Alpha = Math.Atan(pos.Height / pos.Width) + pos.Radian;
                double L = Math.Sqrt(Math.Pow(pos.Width / 2, 2) + Math.Pow(pos.Height / 2, 2));

                x0 = (float)(pos.X0 + (pos.Width / 2) - (L * Math.Cos(Alpha)));
                y0 = (float)(pos.Y0 + (pos.Height / 2) - (L * Math.Sin(Alpha)));
            }
            else
            {
                x0 = pos.X0;
                y0 = pos.Y0;
            }

            // Offsets are converted to points through GetPDFPoint, not to pixels, because the PDF
            // page is laid out in points.
            offsetX = GetPDFPoint(labelOffsetX + x0);
            offsetY = GetPDFPoint(labelOffsetY + y0);


            if (!imageCommand)
            {
                g.TranslateTransform(offsetX, offsetY);
                g.RotateTransform(pos.Angle);
            }

            if (!frame.Type.Equals(""))
            {
                DrawPDFFrame(g, pos, frame);
            }

            if (type.Equals("text"))
            {
                if (text.WordWrap)
                {
                    DrawPDFMultiText(g, dpi, element.Value, pos, frame, text);
                }
                else
                {
                    DrawPDFSingleText(g, dpi, element.Value, pos, frame, text);
                }
            }
            else if (type.Equals("barcode"))
            {

                if (UtilString.NotEmpty(element.Scan))
                {
                    DrawPDFBarcode(g, dpi, element.Scan, element.Value, element.barcode, pos, frame, text, 1, element.head);
                }

            }
            else if (type.Equals("image") || type.Equals("vector") || type.Equals("icon"))
            {
                if (element.image.IsSvg && PrintWorker.Config.ProjectConfig.SVG_TO_PNG)
                {
                    lock (lockEMF)
                    {
                        DrawPDFImage(g, dpi, frame, pos, element.image);
                    }
                }
                else
                {
                    DrawPDFImage(g, dpi, frame, pos, element.image);
                }
            }
            else if (type.Equals("shape"))
            {
            }
            else if (type.Equals("line"))
            {
                DrawPDFLine(g, pos, element.line);
            }
            else if (type.Equals("grid"))
            {
                DrawPDFGrid(g, pos, element.grid);
            }
            else
            {
                g.DrawString(element.Name,
                    new PdfSharp.Drawing.XFont("宋体", 15),
                    PdfSharp.Drawing.XBrushes.Red,
                    element.position.Left,
                    element.position.Top
                    );
            }

            if (!imageCommand)
            {
                g.RotateTransform(-pos.Angle);
                g.TranslateTransform(-offsetX, -offsetY);
            }
        }

        /// <summary>
        /// 生成桌面的PNG
        /// </summary>
        /// <param name="jobId">任务的ID标识</param>
        /// <param name="finish">桌面PNG不判断SUCCESS这事需要强制上传</param>
        public void PrintToDesktop(int jobId, bool finish)
        {
            // The canvas is the full paper size in pixels at the current dpi, and the same bitmap
            // is reused for every page.
            int width = UtilPrinter.GetPrintPixelByMM(paperWidth, dpiX);
            int height = UtilPrinter.GetPrintPixelByMM(paperHeight, dpiY);

            Bitmap bitmap = new Bitmap(width, height);
            bitmap.SetResolution(dpiX, dpiY);

            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            bool state = true;

            // An empty Fullname becomes MASO.png on the desktop. Otherwise slashes are normalised
            // to backslashes. A name ending in a backslash is treated as a directory; any other
            // name is passed through UtilFile.DesktopFile.
            if (UtilString.IsEmpty(Job.Fullname))
            {
                Job.Fullname = UtilFile.DesktopFile("MASO.png");
            }
            else
            {
                Job.Fullname = Job.Fullname.Replace("/", "\\");
                if (!Job.Fullname.EndsWith("\\"))
                {
                    Job.Fullname = UtilFile.DesktopFile(Job.Fullname);
                }
            }

            int counter = 0;
            while (state)
            {
                // The shared canvas is cleared to the background colour before each page, so no
                // earlier page shows through.
                graphics.Clear(backgroundColor);
                state = PrintToImage(graphics);

                // The page is copied into an 8bpp indexed bitmap, and rotation is applied only to
                // that copy, so the shared canvas stays upright for the next page.
                Bitmap newBitmap = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format8bppIndexed);

                // Total rotation is Rotate plus 90 when landscape, taken modulo 360: Rotate 270 in
                // landscape gives 0, so no rotation. Only exact 90, 180 and 270 rotate the image.
                int r = this.Rotate;
                if (this.landscape)
                {
                    r += 90;
                }
                r = r % 360;
                if (r == 90)
                {
                    newBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                }
                else if (r == 180)
                {
                    newBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
                else if (r == 270)
                {
                    newBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                }

                // In directory mode each page gets its own file, named Id_n.png with n counting
                // from 1. Otherwise every pass saves to the same path, so only the last page
                // remains.
                if (Job.Fullname.EndsWith("\\"))
                {
                    newBitmap.Save(Job.Fullname + Job.Id.ToString() + "_" + (counter + 1).ToString() + ".png", ImageFormat.Png);
                }
                else
                {
                    newBitmap.Save(Job.Fullname, ImageFormat.Png);
                }

                newBitmap.Dispose();
                counter++;
            }

            // Set finish to upload the print result after all pages are written; the PNGs
            // themselves are saved regardless.
            if (finish)
            {
                uploadPrintResult();
            }
        }

        /// <summary>
        /// 按照打印格式的顺序生成对应的图片到指定目录。
        /// </summary>
        /// <param name="path">若为空字符串，弹出目录选择对话框由操作员选择</param>
        /// <param name="format">打印图片格式：PNG, JPG, GIF,TIFF,BMP,EMF</param>
        public void PrintToImages(int jobId, string path, ImageFormat format)
        {
            bool state = true;
            int serialNumber = 1;
            string basename = null;

            // A null path is treated like an empty one and opens a folder dialog. Cancelling
            // leaves the path empty and returns. A folder that already contains files needs
            // confirmation first.
            if (path == null)
            {
                path = "";
            }

            // 选择目录
            if (path.Length == 0)
            {
                FolderSelectDialog dialog = new FolderSelectDialog();
                dialog.Title = "请选择打印图片的输出目录...";
                if (dialog.ShowDialog())
                {
                    path = dialog.FileName;
                }
                if (path.Equals(""))
                    return;

                // 检查是否存在文件
                string[] subFiles = Directory.GetFiles(path);
                if (subFiles.Length > 0)
                {
                    if (UtilMessage.ShowConfirm("目标文件夹下存在文件，是否要打印图片到该目录？") != DialogResult.Yes)
                    {
                        return;
                    }
                }
            }

            if (path.Equals(""))
                return;

            // 1bpp output raises dpi to at least 400 by writing the fields, so the higher
            // resolution persists after this call.
            if (this.Job.Format1bppIndexed && dpiX < 400)
            {
                dpiX = 400;
                dpiY = 400;
            }
            int width = UtilPrinter.GetPrintPixelByMM(paperWidth, dpiX);
            int height = UtilPrinter.GetPrintPixelByMM(paperHeight, dpiY);

            // 初始化画布
            Bitmap bitmap = new Bitmap(width, height);
            bitmap.SetResolution(dpiX, dpiY);

            Graphics graphics = Graphics.FromImage(bitmap);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            // 运行生成代码
            while (state)
            {
                graphics.Clear(backgroundColor);
                state = this.PrintToImage(graphics);

                string extentsion = "";

                if (!path.Equals(""))
                {
                    // Files are named TaskID followed by a four-digit serial, which advances on
                    // each page: the third page is TaskID_0003.
                    basename = UtilFile.Combine(path, Job.TaskID.ToString() + "_" + (serialNumber++).ToString("0000"));

                    // The extension follows the ImageFormat. A format not listed here leaves the
                    // extension empty, and the file is saved with no extension.
                    if (format == ImageFormat.Png)
                    {
                        extentsion = ".png";
                    }
                    else if (format == ImageFormat.Jpeg)
                    {
                        extentsion = ".jpg";
                    }
                    else if (format == ImageFormat.Bmp)
                    {
                        extentsion = ".bmp";
                    }
                    else if (format == ImageFormat.Gif)
                    {
                        extentsion = ".gif";
                    }
                    else if (format == ImageFormat.Emf)
                    {
                        extentsion = ".Emf";
                    }
                    else if (format == ImageFormat.Exif)
                    {
                        extentsion = ".exif";
                    }
                    else if (format == ImageFormat.Icon)
                    {
                        extentsion = ".ico";
                    }
                    else if (format == ImageFormat.Tiff)
                    {
                        extentsion = ".tiff";
                    }
                    else if (format == ImageFormat.Wmf)
                    {
                        extentsion = ".wmf";
                    }
                }

                // In 1bpp mode the chosen format is ignored: the thresholded bitmap is written
                // PNG-encoded under a ".dat" extension.
                if (this.Job.Format1bppIndexed)
                {
                    Bitmap bitmap1bppIndex = ConvertTo24bppTo1bpp(bitmap);
                    bitmap1bppIndex.SetResolution(dpiX, dpiY);
                    bitmap1bppIndex.Save(basename + ".dat", ImageFormat.Png);
                    bitmap1bppIndex.Dispose();
                }
                else
                {
                    bitmap.Save(basename + extentsion, format);
                }
            }
        }


        public static unsafe Bitmap ConvertTo24bppTo1bpp(Bitmap SrcImg)
        {
            // Reads the source as 24bpp RGB and packs each row into a 1bpp bitmap, eight pixels
            // per byte, starting from the most significant bit.
            Bitmap DestImg = new Bitmap(SrcImg.Width, SrcImg.Height, PixelFormat.Format1bppIndexed);
            BitmapData SrcData = new BitmapData();
            //Lock the image to system memory with read only
            SrcImg.LockBits(new Rectangle( 0, 0, SrcImg.Width, SrcImg.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb , SrcData);
            BitmapData DestData = new BitmapData();
            //Lock the new image to system memory with read and write mode
            DestImg.LockBits(new Rectangle( 0, 0, SrcImg.Width, SrcImg.Height ), ImageLockMode.ReadWrite , PixelFormat.Format1bppIndexed , DestData);

            int w = SrcImg.Width;
            int h = SrcImg.Height;

            int sStride = SrcData.Stride;
            int dStride = DestData.Stride;
            for (int y = 0; y < h; y++)
            {
                // Rows are addressed through their strides, because locked rows may be padded
                // beyond width×bytes-per-pixel.
                byte* src = (byte*)SrcData.Scan0 + y * sStride;
                byte* dest = (byte*)DestData.Scan0 + y * dStride;

                // The pixel test is src[0] + 2·src[1] + src[2] ≥ 512, with the middle byte counted
                // twice and a maximum of 1020. Grey 128,128,128 sums to 512 and sets the bit; grey
                // 127,127,127 sums to 508 and leaves it clear.
                int mask = 0x80;
                int dTmp = 0;

                for (int x = 0; x < w; x++)
                {
                    //Using the average to convert color to grey value
                    if (src[0] + (src[1] << 1) + src[2] >= 0x200)//Half threshold
                        dTmp += mask;
                    mask >>= 1;

                    if (mask == 0)
                    {
                        //Every eight pixel is combined into one byte
                        *dest = (byte)dTmp;
                        dTmp = 0;
                        mask = 0x80;
                        dest++;
                    }

                    src += 3;//offset to next pixel
                }
                // When the width is not a multiple of 8, the bits collected so far are written as
                // a final partial byte. With width 10, the second byte holds two bits in its top
                // positions.
                if (!mask.Equals(0x80))
                    *dest = (byte)dTmp;
            }
            // Both bitmaps are unlocked before returning, so the caller gets a usable destination
            // bitmap.
            SrcImg.UnlockBits(SrcData);
            DestImg.UnlockBits(DestData);
            return DestImg;
        }
        /// <summary>
        /// 生成整个批次的PDF。
        /// </summary>
        /// <param name="path">文件目录，若为空则弹出选择对话框由用户选择</param>
        public void PrintToPDFSharp(int jobId,string path)
        {
            // A null or empty path opens a save dialog; cancelling it returns without creating a
            // document.
            bool state = true;
            if (path == null)
            {
                path = "";
            }

            if (path.Length == 0)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = "PDF文件保存为...";
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    path = dialog.FileName;
                }
                if (path.Equals(""))
                    return;
            }

            if (path.Equals(""))
                return;

            // The font resolver is set globally before any page is drawn, so PDF text can find
            // fonts.
            PdfSharp.Fonts.GlobalFontSettings.FontResolver = new PDFSharpFontResolver();

            PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();

            while (state)
            {
                // Each pass adds a page sized to the paper in millimetres and lets
                // PrintToPDFSharpPage draw on it. The document is saved once, after the last page.
                PdfSharp.Pdf.PdfPage page = document.AddPage();

                page.Width = new PdfSharp.Drawing.XUnit(paperWidth, PdfSharp.Drawing.XGraphicsUnit.Millimeter);
                page.Height = new PdfSharp.Drawing.XUnit(paperHeight, PdfSharp.Drawing.XGraphicsUnit.Millimeter);

                PdfSharp.Drawing.XGraphics graphics = PdfSharp.Drawing.XGraphics.FromPdfPage(page);

                state = PrintToPDFSharpPage(graphics);
            }

            if (!path.Equals(""))
            {
                document.Save(path);
            }
        }
        /// <summary>
        /// 打印为Base64图片
        /// </summary>
        /// <param name="jobId">任务的ID标识</param>
        public void PrintToBase64(int jobId)
        {
            // Each page gets its own bitmap, which is encoded to Base64 and then disposed. All the
            // strings are reported together at the end.
            bool state = true;
            int width, height;

            string imageBase64;
            System.Drawing.Bitmap bitmap;
            System.Drawing.Graphics graphics;
            List<string> imageBase64List = new List<string>();

            // dpiX/dpiY are copied into locals and written back to the fields after the loop, so
            // any change made to the fields during printing is undone.
            float dpiX = this.dpiX;
            float dpiY = this.dpiY;

            DateTime startTime = DateTime.Now;
            width = UtilPrinter.GetPrintPixelByMM(paperWidth, dpiX);
            height = UtilPrinter.GetPrintPixelByMM(paperHeight, dpiY);

            // With a single label per page (1×1), the canvas is the label size instead of the
            // paper size.
            if (pageRows == 1 && pageCols == 1)
            {
                width = UtilPrinter.GetPrintPixelByMM(Job.Templet.LabelWidth, dpiX);
                height = UtilPrinter.GetPrintPixelByMM(Job.Templet.LabelHeight, dpiY);
            }

            while (state)
            {
                bitmap = new System.Drawing.Bitmap(width, height);
                bitmap.SetResolution(dpiX, dpiY);

                graphics = System.Drawing.Graphics.FromImage(bitmap);
                graphics.PageUnit = System.Drawing.GraphicsUnit.Pixel;
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                graphics.Clear(backgroundColor);

                state = PrintToImage(graphics);

                // LogTime measures from the start of the method, so each logged figure is
                // cumulative across pages.
                LogTime(startTime, "打印完成");
                imageBase64 = UtilImage.ToBase64(bitmap);
                LogTime(startTime, "转Base64耗时");
                imageBase64List.Add(imageBase64);

                graphics.Dispose();
                bitmap.Dispose();
                bitmap = null;
            }

            this.dpiX = dpiX;
            this.dpiY = dpiY;

            

            // After every page is rendered, the RipeString is recorded and the full Base64 list is
            // handed over, both under jobId.
            PrintWorker.Job.JobBase.AddRipeData(jobId, Job.RipeString);
            PrintWorker.Job.JobStatus.JobImage(jobId, imageBase64List);
        }
        /// <summary>
        /// Logs the stage name with the elapsed milliseconds truncated to an int: 1534.7 ms logs as
        /// 1534ms.
        /// </summary>
        private void LogTime(DateTime startTime,string stage)
        {
            DateTime now = DateTime.Now;
            Log.Info(stage + "：" + ((int)(now - startTime).TotalMilliseconds) + "ms");
        }
    }
}
