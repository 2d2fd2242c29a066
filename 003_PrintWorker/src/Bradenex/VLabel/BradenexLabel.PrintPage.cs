/*
 * Renders label jobs through a PrintDocument page handler and turns bitmaps into a compact
 * run-length byte stream. Each call of the page handler draws label cells into a grid, either
 * directly on the printer graphics or into an in-memory bitmap that is copied onto the page at the
 * end. The fields row, col, page and copy carry its position from one call to the next. Element
 * visibility conditions run as JavaScript in a pooled V8 engine, and elements can follow the
 * position of another element. The bitmap encoder thresholds and rotates the image, encodes each
 * row as alternating run lengths, and then merges runs of identical rows.
 */
using BradeNex.Framework.Http;
using BradeNex.Framework.Util;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PrintWorker.Cloud;
using PrintWorker.Config;
using PrintWorker.Land;

namespace Bradenex.VLabel
{
    public partial class BradenexLabel : BaseLabel
    {
        /// <summary>
        /// Loads the file, copies it into a new Bitmap and hands that to the Bitmap overload.
        /// Disposing both objects afterwards also releases the lock that Image.FromFile holds on
        /// the file. The width and height returned are those after any job rotation.
        /// </summary>
        private byte[] BmpToRLL(string fileName, bool blackIsZero, out int width, out int height)
        {
            Image image = Image.FromFile(fileName);
            Bitmap b = new Bitmap(image);
            byte[] buff = BmpToRLL(b, blackIsZero, out width, out height);

            image.Dispose();
            image = null;
            b.Dispose();
            b = null;
            return buff;
        }
        /// <summary>
        /// Builds the result in three stages: a six-byte header, run-length bytes for each row, and
        /// then merging of identical consecutive rows. The bitmap passed in is not disposed here;
        /// only the converted copy is.
        /// </summary>
        private byte[] BmpToRLL(Bitmap bmpOld, bool blackIsZero, out int width, out int height)
        {
            // byte.Parse throws if the configured threshold is not an integer from 0 to 255. The
            // 1bpp result lets GetPixel read one bit per pixel. dpiX and dpiY are the same fields
            // Pd_PrintPage fills from the printer graphics.
            Bitmap b = FormPrintPDF.ConvertTo24bppTo1bpp(bmpOld, byte.Parse(ProjectConfig.THRESHODING_FOR_203));

            b.SetResolution(dpiX, dpiY);
            // Rotate values other than 90, 180 and 270 leave the image as it is. Width and height
            // are read after rotating, so 90 and 270 swap them.
            if (Job.Rotate == 90)
            {
                b.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            else if (Job.Rotate == 180)
            {
                b.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            else if (Job.Rotate == 270)
            {
                b.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            width = (int)b.Width;
            height = (int)b.Height;

            // Each row first becomes a string of characters: a set bit is written as '0' and a
            // clear bit as '1'. The run-length stage below counts runs of these characters.
            string[] buff = new string[height];
            BitmapData bitmapData = b.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, b.PixelFormat);
            List<byte>[] rowEncodings = new List<byte>[height];
            // Stride is negative for bottom-up bitmaps. Its absolute value is the byte count
            // copied per row, while Scan0 + y * Stride keeps the sign to reach row y. One row
            // buffer is reused for all rows.
            int stride = Math.Abs(bitmapData.Stride);
            byte[] totalrowData = new byte[stride];
            for (int y = 0; y < height; y++)
            {
                string rowb = "";
                Marshal.Copy(bitmapData.Scan0 + y * bitmapData.Stride, totalrowData, 0, stride);
                for (int x = 0; x < width; x++)
                {
                    bool pixel = GetPixel(totalrowData, x);
                    if (pixel)
                    {
                        rowb += "0";
                    }
                    else
                    {
                        rowb += "1";
                    }
                }
                buff[y] = rowb;
            }
            b.UnlockBits(bitmapData);

            List<byte>[] lineBytes = new List<byte>[height];
            List<byte> infoData = new List<byte>();
            // The header is two fixed bytes followed by width and height, each as two bytes with
            // the high byte first.
            infoData.Add(0x40);
            infoData.Add(0x02);
            // Both branches give the same bytes for values below 256. BitConverter is
            // little-endian on the usual platforms, so p[1] is the high byte and p[0] the low
            // byte. For example, width 384 gives 0x01, 0x80. Bits above 16 are dropped.
            if (width < 256)
            {
                infoData.Add(0);
                infoData.Add((byte)width);
            }
            else
            {
                byte[] p = System.BitConverter.GetBytes(width);
                infoData.Add(p[1]);
                infoData.Add(p[0]);
            }
            if (height < 256)
            {
                infoData.Add(0);
                infoData.Add((byte)height);
            }
            else
            {
                byte[] p = System.BitConverter.GetBytes(height);
                infoData.Add(p[1]);
                infoData.Add(p[0]);
            }

            // Each row becomes alternating run lengths that start with a run of '0' characters.
            // For example, "0001111100" gives [3, 5, 2], and "11000" gives [0, 2, 3].
            for (int z = 0; z < buff.Length; z++)
            {
                List<byte> byte1 = new List<byte>();
                int pp = 0;
                bool flag = true;
                // All rows have the bitmap width, so row 0 gives the length for every row. A
                // zero-width bitmap throws at buff[z][0].
                int len = buff[0].Length;
                // A row that begins with '1' gets a zero-length '0' run first, so the decoder can
                // always read the first count as a '0' run.
                if (buff[z][0] == '1')
                {
                    flag = false;
                    byte1.Add(0);
                }
                for (int j = 1; j < len; j++)
                {
                    if (flag)
                    {
                        if (buff[z][j] == '1')
                        {
                            byte1.Add((byte)(j - pp));
                            pp = j;
                            flag = false;
                        }
                        else
                        {
                            // A run is capped at 127: the code emits 127, then a zero-length run
                            // of the other kind, and carries on with the same kind. Capping keeps
                            // every run byte below 0x80, which leaves the values from 0x80 up free
                            // for the repeat markers in CompressIdenticalRows. For example, 300
                            // '0' characters give [127, 0, 127, 0, 46].
                            if ((j - pp) == 127)
                            {
                                byte1.Add((byte)(j - pp));
                                byte1.Add((byte)0);
                                pp = j;
                            }
                        }
                    }
                    else
                    {
                        if (buff[z][j] == '0')
                        {
                            //加到数组里                            
                            byte1.Add((byte)(j - pp));
                            pp = j;
                            flag = true;
                        }
                        else
                        {
                            // This is the same 127 cap applied to runs of '1', so alternation and
                            // the byte range hold for both kinds.
                            if ((j - pp) == 127)
                            {
                                byte1.Add((byte)(j - pp));
                                byte1.Add((byte)0);
                                pp = j;
                            }
                        }
                    }
                }
                // This closes the last run. A row that ends in '1' then gets a zero-length '0'
                // run, so every row's encoding ends on a '0' entry. For example, "0011" gives [2,
                // 2, 0].
                byte1.Add((byte)(len - pp));
                if (flag == false)
                {
                    byte1.Add(0x00);
                }

                lineBytes[z] = byte1;
            }
            b.Dispose();
            b = null;
            List<byte> result = new List<byte>();
            result.AddRange(infoData);
            result.AddRange(CompressIdenticalRows(lineBytes));
            return result.ToArray();
        }

        /// <summary>
        /// Replaces each stretch of identical consecutive row encodings with one copy placed
        /// between two repeat markers. Rows that differ from the next row are copied unmarked.
        /// </summary>
        private static byte[] CompressIdenticalRows(List<byte>[] rowEncodings)
        {
            List<byte> result = new List<byte>();

            int i = 0;
            while (i < rowEncodings.Length)
            {
                int num = 1;


                // SequenceEqual compares the byte contents of the rows. The stretch stops at 128
                // rows so that -num still fits in an sbyte.
                while (i + num < rowEncodings.Length && rowEncodings[i].SequenceEqual(rowEncodings[i + num]))
                {
                    num++;
                    if (num >= 128)
                        break;
                }

                if (num > 1)
                {
                    // The marker is the negative count as a byte. Three equal rows give 0xFD, the
                    // row, then 0xFD; 128 rows give 0x80. Markers fall between 0x80 and 0xFE, so
                    // they cannot be confused with run bytes, which stay at or below 127.
                    sbyte lineRepeatCount = (sbyte)(-num);
                    result.Add((byte)lineRepeatCount);
                    result.AddRange(rowEncodings[i]);
                    result.Add((byte)lineRepeatCount);

                    i += num;
                }
                else
                {
                    result.AddRange(rowEncodings[i]);
                    i++;
                }
            }

            return result.ToArray();
        }




        private static bool GetPixel(byte[] rowData, int x) //rowData是1bit的图像！rowData要求1bit数组
        {
            // Bits are read most significant first within each byte. For example, x = 10 reads
            // byte 1 with mask 0x20.
            int idx = x / 8;
            int idx2 = 7 - (x % 8);
            int bz = 1 << idx2;//左移的位数就是idx2

            byte xi = rowData[idx];
            bool isTrue = (xi & bz) != 0;

            return isTrue;
        }

        /// <summary>
        /// Draws as many label cells as fit on one printed page and returns. It sets e.HasMorePages
        /// when records remain, and row, col, page and copy let the next call resume. Any error,
        /// whether per element or overall, is logged, stored on the job and uploaded, and the
        /// method returns.
        /// </summary>
        private void Pd_PrintPage(object sender, PrintPageEventArgs e)
        {
            DateTime d0 = DateTime.Now;
            Console.WriteLine("Pd_PrintPage start:" + d0.ToString("yyyy-MM-dd HH:mm:ss.ffff"));

            // Defaults come from the label's page margins. Job margins, and on cloud A3/A4 paper
            // the printable-area correction, adjust them below.
            float textlableOffsetY = this.pageMarginTop;
            float textlableOffsetX = this.pageMarginLeft;

            Graphics graphics = e.Graphics;
            try
            {
                // High-quality rendering settings go onto the printer graphics only when drawing
                // directly. Image mode sets its own settings on the bitmap graphics.
                if (!ProjectConfig.IMAGE_PRINT_MODE)
                {
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    graphics.TextContrast = ProjectConfig.GetTextContrast();
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                }


                // Pixel units make the millimetre-to-pixel conversions using the device DPI map
                // one-to-one onto drawing coordinates.
                graphics.PageUnit = GraphicsUnit.Pixel;
                this.dpiX = graphics.DpiX;
                this.dpiY = graphics.DpiY;
                String TSPL = "";

                MemoryStream memoryStream = null;
                Metafile metafile = null;
                Bitmap currentImage = null;
                Graphics graphicsToImage = null;
                IntPtr hdc = IntPtr.Zero;

                // length is the paper width in pixels along x, and width is the paper height in
                // pixels along y.
                int length = UtilPrinter.GetPrintPixelByMM(paperWidth, dpiX);
                int width = UtilPrinter.GetPrintPixelByMM(paperHeight, dpiY);

                // In image mode the local graphics is replaced by one drawing into a bitmap, so
                // every later draw call lands in the bitmap, which is copied to the printer page
                // before returning. For 90 and 270 the bitmap dimensions are swapped to match the
                // rotated layout. Clear(White) is needed because a new Bitmap starts transparent.
                if (ProjectConfig.IMAGE_PRINT_MODE)
                {
                    if (Job.Rotate == 90 || Job.Rotate == 270)
                    {
                        currentImage = new Bitmap(width, length);
                    }
                    else
                    {
                        currentImage = new Bitmap(length, width);
                    }


                    currentImage.SetResolution(dpiX, dpiY);

                    graphicsToImage = Graphics.FromImage(currentImage);
                    graphics = graphicsToImage;
                    graphics.PageUnit = GraphicsUnit.Pixel;
                    graphics.SmoothingMode = SmoothingMode.HighSpeed;
                    graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                    graphics.TextContrast = ProjectConfig.GetTextContrast();
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.Clear(Color.White);
                }

                // Translating and then rotating keeps rotated drawing in positive coordinates. For
                // 90 a point (x, y) lands at (width - y, x); for 270 at (y, length - x); for 180
                // at (length - x, width - y).
                if (Job.Rotate == 90)
                {
                    width = UtilPrinter.GetPrintPixelByMM(paperHeight, dpiY);
                    graphics.TranslateTransform(width, 0);//平移至指定的位置X、Y（X为横轴，Y为竖轴）
                    graphics.RotateTransform(Job.Rotate);
                }
                else if (Job.Rotate == 270)
                {
                    length = UtilPrinter.GetPrintPixelByMM(paperWidth, dpiX);
                    graphics.TranslateTransform(0, length);
                    graphics.RotateTransform(Job.Rotate);
                }
                else if (Job.Rotate == 180)
                {
                    graphics.TranslateTransform(length, width);
                    graphics.RotateTransform(Job.Rotate);
                }


                if (UtilNumber.NotNULL(Job.PageMarginTop))
                {
                    textlableOffsetY = Job.PageMarginTop;
                }
                if (UtilNumber.NotNULL(Job.PageMarginLeft))
                {
                    textlableOffsetX = Job.PageMarginLeft;
                }

                // PaperSize and PrintableArea are in hundredths of an inch, so multiplying by 25.4
                // / 100 gives millimetres. Half of the unprintable amount is then subtracted from
                // each offset. For example, a 30 difference gives 7.62 mm, and the offset moves by
                // 3.81 mm.
                if (ProjectConfig.IS_CLOUD)
                {

                    if (e.PageSettings.PaperSize.Kind == PaperKind.A4 || e.PageSettings.PaperSize.Kind == PaperKind.A3)
                    {
                        //判断是不是获取到了printableArea的大小,如果大小为0，则打印页面没有扣减边距
                        float areaWidth = e.PageSettings.PaperSize.Width - e.PageSettings.PrintableArea.Width;
                        float areaHeight = e.PageSettings.PaperSize.Height - e.PageSettings.PrintableArea.Height;
                        if (areaWidth > 0 || areaHeight > 0)
                        {
                            textlableOffsetX -= (areaWidth * 25.4F / 100) / 2;
                            textlableOffsetY -= (areaHeight * 25.4F / 100) / 2;
                        }
                    }
                }

                //ClearScript
                V8ScriptEngine v8ProcessEngine = PrintWorker.ClearScript.JsEnginePool.GetEngine();

                // The pooled engine gets no document loading access and no default host member
                // access before any template condition is run in it.
                v8ProcessEngine.DocumentSettings.AccessFlags = DocumentAccessFlags.None;
                v8ProcessEngine.DefaultAccess = ScriptAccess.None;

                // Each pass draws one label cell. The loop is left only by return: when all
                // records are done, when the page's rows are full, or when an element fails.
                while (true)
                {

                    // With reversed order the records are taken from the end. For example, with
                    // pages = 5, page 0 prints record 4.
                    int page2 = Job.FLAG_REVERSE ? pages - page - 1 : page;



                    string recordJson = null;
                    // Visibility conditions are evaluated only when raw records exist to
                    // serialize. Without them, every element is drawn.
                    if (Job.RawData != null)
                    {
                        recordJson = Job.RawData[page2].SerializeOrderedDictionary();
                    }




                    // The transform is saved and restored so the watermark's translation does not
                    // shift the elements. The first cell draws the watermark at the current origin
                    // without translating.
                    if (ProjectConfig.IS_LAND == false && (Job.FLAG_WATERMARK || INVALID))
                    {
                        float watermarkOffsetX = textlableOffsetX + (labelWidth + horizontalSpace) * col;
                        float watermarkOffsetY = textlableOffsetY + (labelHeight + verticalSpace) * row;

                        //绘制水印
                        Matrix ts = graphics.Transform;
                        if (row > 0 || col > 0)
                            graphics.TranslateTransform(UtilPrinter.GetFloatPrintPixelByMM(watermarkOffsetX, dpiX),
                                                       UtilPrinter.GetFloatPrintPixelByMM(watermarkOffsetY, dpiX));

                        DrawWatermark(graphics);
                        graphics.Transform = ts;
                    }



                    // Elements are processed in array order. A follow target earlier in the array
                    // already has this cell's value and size, while a later one still has the
                    // previous cell's.
                    for (int j = 0; j < elementCount; j++)
                    {
                        try
                        {
                            DateTime dsj = DateTime.Now;
                            // The value is set before the visibility test, so a hidden element
                            // still carries this cell's value when another element looks it up for
                            // following.
                            SetElementValue(Job.RipeData[page2], elements[j], copy);

                            double sm = (DateTime.Now - dsj).TotalMilliseconds;
                            if (sm >= 10)
                            {
                                Console.WriteLine("SetElementValue " + elements[j].Name + " ms:" + (DateTime.Now - dsj).TotalMilliseconds);
                            }

                            // This is the cell origin in millimetres. For example, margin 2,
                            // labelWidth 40, horizontalSpace 3 and col 2 give 2 + 43 * 2 = 88.
                            this.labelOffsetX = textlableOffsetX + (labelWidth + horizontalSpace) * col;
                            this.labelOffsetY = textlableOffsetY + (labelHeight + verticalSpace) * row;


                            if (INVALID && UtilNumber.GetChaos(1, 1000) == 1)
                            {
                                continue;
                            }

                            if (recordJson != null && elements[j].position.VisibleCondition.Length > 0)
                            {
                                // The condition is wrapped as a JavaScript expression in which $
                                // is the parsed record. A new fn is compiled for each element and
                                // replaces the previous one in the shared engine.
                                var script = v8ProcessEngine.Compile("function fn(data){var $=JSON.parse(data);return " + elements[j].position.VisibleCondition + "}");

                                v8ProcessEngine.Execute(script);
                                object result = v8ProcessEngine.Script.fn(recordJson);
                                // A result that is not a boolean is re-evaluated as !(condition),
                                // which turns truthiness into a boolean. For example, "$.qty" with
                                // qty 3 is drawn, and with qty 0 it is skipped.
                                if (result == null || result.GetType() != typeof(bool))
                                {
                                    script = v8ProcessEngine.Compile("function fn(data){var $=JSON.parse(data);return !(" + elements[j].position.VisibleCondition + ")}");

                                    v8ProcessEngine.Execute(script);
                                    result = v8ProcessEngine.Script.fn(recordJson);
                                    if ((bool)result)
                                        continue;
                                }
                                else if ((bool)result == false)
                                {
                                    continue;
                                }
                            }

                            BradenexLabelElement element = elements[j];

                            // For single-line text with automatic size, the measured width plus
                            // margins and the alignment-adjusted left are written back into the
                            // shared elements array. Later cells and pages therefore start from
                            // these adjusted values.
                            if (UtilString.Equals(element.head.ElementType, "text") && !element.text.WordWrap && element.text.AutoWidthHeight)
                            {
                                RectangleF r = GetRealRectange(element);
                                elements[j].position.Width = r.Width + element.position.MarginLeft + element.position.MarginRight;
                                elements[j].position.Left = r.Left;
                            }

                            //跟随
                            if (elements[j].position.OffsetX && elements[j].position.OffsetXElement != null)
                            {
                                BradenexLabelElement element2 = null;
                                for (int m = 0; m < elementCount; m++)
                                {
                                    if (UtilString.Equals(elements[m].Name, elements[j].position.OffsetXElement))
                                    {
                                        element2 = elements[m];
                                        break;
                                    }
                                }
                                if (element2 != null)
                                {


                                    string xval = element2.Value ?? "";
                                    // An empty or hidden target gives no offset; the element just
                                    // takes the target's Left.
                                    if (xval.Trim().Length == 0 || element2.position.Visible == false)
                                    {
                                        elements[j].position.Left = element2.position.Left;
                                    }
                                    else
                                    {
                                        // "left" measures from the target's left edge. Any other
                                        // border value measures from its right edge. For example,
                                        // target Left 10, Width 25 and offset 2 give 37.
                                        if (elements[j].position.OffsetXBorder.Equals("left"))
                                        {
                                            elements[j].position.Left = element2.position.Left + elements[j].position.OffsetXValue;
                                        }
                                        else
                                        {
                                            elements[j].position.Left = element2.position.Left + element2.position.Width + elements[j].position.OffsetXValue;
                                        }
                                    }
                                }
                            }
                            // Vertical following uses the same rules, with "top" in place of
                            // "left" and the target's bottom edge in place of its right edge.
                            if (elements[j].position.OffsetY && elements[j].position.OffsetYElement != null)
                            {
                                BradenexLabelElement element2 = null;
                                for (int m = 0; m < elementCount; m++)
                                {
                                    if (UtilString.Equals(elements[m].Name, elements[j].position.OffsetYElement))
                                    {
                                        element2 = elements[m];
                                        break;
                                    }
                                }
                                if (element2 != null)
                                {
                                    string yval = element2.Value ?? "";
                                    if (yval.Trim().Length == 0 || element2.position.Visible == false)
                                    {
                                        elements[j].position.Top = element2.position.Top;
                                    }
                                    else
                                    {
                                        if (elements[j].position.OffsetYBorder.Equals("top"))
                                        {
                                            elements[j].position.Top = element2.position.Top + elements[j].position.OffsetYValue;
                                        }
                                        else
                                        {
                                            elements[j].position.Top = element2.position.Top + element2.position.Height + elements[j].position.OffsetYValue;
                                        }
                                    }
                                }
                            }






                            DrawElement(elements[j], graphics, Job.Layer, false, false);
                        }
                        catch (Exception exception2)
                        {
                            // After reporting, the handler returns with e.HasMorePages unchanged
                            // from its default of false. The remaining elements and any later
                            // pages are not drawn.
                            Log.Error("打印元素 (" + elements[j].Name + ") 遇到意外错误，请检查。");
                            Log.Error(exception2);
                            Job.ErrorMessage = exception2.Message;
                            uploadPrintResult();
                            PrintWorker.Config.UtilNotify.Error("打印元素 (" + elements[j].Name + ") 遇到意外错误，请检查。", exception2.Message);
                            return;
                        }
                    }

                    // The land-mode watermark is drawn once per page, on the first cell, and uses
                    // the label size rather than a cell offset.
                    if ((Job.FLAG_WATERMARK || INVALID) && row == 0 && col == 0)
                    {
                        if (ProjectConfig.IS_LAND)
                        {
                            UtilLand.DrawWatermark(graphics, labelWidth, labelHeight, dpiX, "style2");
                        }
                    }




                    // When MaximumCopies is 1, each record is repeated as separate cells Copies
                    // times before moving on. For example, Copies = 3 prints record 0 in three
                    // cells, then record 1.
                    if (Job.MaximumCopies == 1)
                    {
                        copy++;

                        if (copy >= Job.Copies)
                        {
                            copy = 0;
                            page++;
                        }
                    }
                    else
                    {
                        page++;
                    }

                    // After the last record, image mode copies the bitmap to the page. row and col
                    // are reset, and the handler returns with HasMorePages false, which ends the
                    // document.
                    if (page >= pages)
                    {
                        if (ProjectConfig.IMAGE_PRINT_MODE)
                        {


                            if (metafile != null)
                            {
                                metafile.Dispose();


                                graphics.Dispose();
                                e.Graphics.ReleaseHdc();

                                memoryStream.Position = 0;
                            }

                            Image zImage = currentImage;

                            if (Job.Rotate == 90 || Job.Rotate == 270)
                            {
                                // The destination size equals the bitmap's dimensions for the same
                                // rotation, so the bitmap is copied pixel for pixel in pixel
                                // units.
                                e.Graphics.DrawImage(zImage, 0, 0, width, length);
                            }
                            else
                            {
                                e.Graphics.DrawImage(zImage, 0, 0, length, width);
                            }

                            graphicsToImage.Dispose();
                            zImage.Dispose();
                        }
                        row = 0;
                        col = 0;

                        return;
                    }
                    // The grid fills left to right and then downward. For example, with pageCols
                    // 2, the cell after (0, 1) is (1, 0).
                    col++;
                    if (col == pageCols)
                    {
                        col = 0;
                        row++;
                    }
                    // A full page ends this call. HasMorePages makes PrintDocument call the
                    // handler again, which resumes at row 0 and col 0 with page and copy carried
                    // over, and in image mode with a new bitmap.
                    if (row == pageRows)
                    {
                        row = 0;
                        e.HasMorePages = true;
                        if (ProjectConfig.IMAGE_PRINT_MODE)
                        {

                            if (metafile != null)
                            {
                                metafile.Dispose();

                                graphics.Dispose();
                                e.Graphics.ReleaseHdc();

                                memoryStream.Position = 0;
                            }


                            Image zImage = currentImage;

                            if (Job.Rotate == 90 || Job.Rotate == 270)
                            {
                                e.Graphics.DrawImage(zImage, 0, 0, width, length);
                            }
                            else
                            {
                                e.Graphics.DrawImage(zImage, 0, 0, length, width);
                            }

                            graphicsToImage.Dispose();
                            zImage.Dispose();
                        }

                        return;
                    }
                }
            }
            catch (Exception exception3)
            {
                // This catches failures outside the per-element handler, such as setup, the
                // engine, or paging, and reports them the same way plus a message box.
                Log.Error(exception3);
                Job.ErrorMessage = exception3.Message;
                uploadPrintResult();
                UtilMessage.ShowError(exception3);
            }
            finally
            {
                Console.WriteLine("Pd_PrintPage final:" + (DateTime.Now - d0).TotalMilliseconds);
            }
        }

        /// <summary>
        /// For single-line text, the box width is replaced by the measured text width, and X is
        /// moved so the alignment anchor stays fixed. Other elements keep the box as stored.
        /// </summary>
        private RectangleF GetRealRectange(BradenexLabelElement ele)
        {
            RectangleF r = new RectangleF(ele.position.Left, ele.position.Top, ele.position.Width, ele.position.Height);

            if (UtilString.Equals(ele.head.ElementType, "text") && !ele.text.WordWrap)
            {
                var task = new Dictionary<string, object>();
                task.Add("fontName", ele.text.Name);
                task.Add("fontSize", ele.text.Size);
                task.Add("measureString", ele.Value);
                task.Add("wordWrap", ele.text.WordWrap);
                // A Spacing equal to this constant is sent as 0. A frame with an empty type
                // contributes no frame width.
                task.Add("spacing", ele.text.Spacing == -1.314159E+06f ? 0 : ele.text.Spacing);


                task.Add("scaleX", ele.text.ScaleX);
                task.Add("lineHeight", ele.text.LineHeight);
                task.Add("bold", ele.text.Bold);
                task.Add("italic", ele.text.Italic);
                task.Add("frameWidth", ele.frame.Type.IsEmpty() ? 0 : ele.frame.Width);

                EntityRequest request = new EntityRequest(task);
                SizeF size = PrintWorker.Controller.ElementBase64.GetTextWidthHeight(request);
                // Far keeps the right edge fixed, and Center keeps the middle fixed. For example,
                // Left 50, Width 20 and measured width 30 give X 40 for Far and 45 for Center,
                // while Near keeps 50.
                if (ele.text.Format.Alignment == StringAlignment.Far)
                {
                    r.X -= size.Width - r.Width;
                }
                else if (ele.text.Format.Alignment == StringAlignment.Center)
                {
                    r.X -= (size.Width - r.Width) / 2;
                }


                r.Width = size.Width;
            }

            return r;

        }

        /// <summary>
        /// Draws the image at the page origin. DrawImage with a PointF sizes the image from its
        /// resolution, so setting it to the device DPI draws one image pixel per device pixel.
        /// </summary>
        private void drawFullImage(Graphics graphics, Bitmap image)
        {

            Bitmap newimage = image;
            // Devices below 299 DPI get a 1bpp copy thresholded with the configured value. At 299
            // DPI and above, the original image is drawn as is.
            if (graphics.DpiX < 299)
            {
                newimage = FormPrintPDF.ConvertTo24bppTo1bpp(image, byte.Parse(ProjectConfig.THRESHODING_FOR_203));
                newimage.SetResolution(graphics.DpiX, graphics.DpiY);
            }
            graphics.DrawImage(newimage, new PointF(0, 0));
        }

        /// <summary>
        /// Applies one colour to the colour properties of every element according to its type.
        /// Element types other than text, barcode, shape, line and grid are left unchanged. The
        /// reverse loop order makes no difference to the result.
        /// </summary>
        private void SetElementColor(Color color)
        {
            for (int i = elements.Length - 1; i >= 0; i--)
            {
                BradenexLabelElement element = elements[i];
                string type = element.head.ElementType;
                if (UtilString.Equals(type, "text"))
                {
                    element.text.Color = color;
                    element.frame.ForeColor = color;
                }
                else if (UtilString.Equals(type, "barcode"))
                {
                    element.text.Color = color;
                    element.barcode.Color = color;
                    element.frame.ForeColor = color;
                }

                else if (UtilString.Equals(type, "shape"))
                {
                    element.frame.ForeColor = color;
                }
                else if (UtilString.Equals(type, "line"))
                {
                    element.line.ForeColor = color;
                }
                else if (UtilString.Equals(type, "grid"))
                {
                    element.grid.ForeColor = color;
                }
            }
        }

    }

}
