/*
 * Draws label elements onto either a GDI+ Graphics surface or a PDFsharp XGraphics page: wrapped
 * multi-line text, barcodes and straight lines. Text is split into tokens by TextToArray, packed
 * greedily into lines by measured width, and drawn line by line, either with the string format's
 * alignment or justified token by token. The barcode methods compute the barcode area in pixels
 * from the position and frame. They dispatch on the barcode.Type string to a type-specific drawer,
 * fall back to a bitmap from GetBarcodeByZxing, and then draw the readable text unless the type
 * drew its own. Pixel values become PDF points through px / dpi * 72, and the text and PDF barcode
 * paths write back into the passed elText and position objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Dalreza.BradenexBarcode;
using BradeNex.Framework.Util;
using Bradenex.BradenexBarcode;
using PdfSharp.Drawing;
using PrintWorker.Config;
using PrintWorker.VLabel;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 表示一个标签
    /// </summary>
    public partial class BradenexLabel : BaseLabel
    {
        #region 绘制PDF文本
        //绘制PDF文本
        public static void DrawPDFMultiText(XGraphics g, float dpi, string value, ElementPosition position, ElementFrame frame, ElementText elText)
        {
            // Empty values return before anything is measured, so neither the font nor the
            // position is modified for them.
            if (UtilString.IsEmpty(value)) return;
            // Scaling is applied only when either axis differs from 1, which keeps the transform
            // untouched in the common case.
            bool scale = elText.ScaleX != 1 || elText.ScaleY != 1;
            // The converted font is stored back on elText, so the caller's element keeps the font
            // from GetPDFFont after this call.
            elText.Font = GetPDFFont(elText.Font);
            double startX;
            //得出LineHeight，方便后面做校验
            Bitmap bitmap = new Bitmap(1, 1);
            // A 1x1 bitmap at the output resolution gives a GDI+ Graphics whose pixel metrics
            // match the target dpi. It is used only for measuring and is disposed at the end of
            // the method.
            bitmap.SetResolution(dpi, dpi);
            Graphics g2 = Graphics.FromImage(bitmap);
            // FontSize is measured in pixels on the GDI+ surface and supplies LineHeight,
            // SpaceWidth and PaddingLeft for the layout below.
            FontSize fontSize = new FontSize(g2, elText);

            Rectangle oRect = position.GetRectangleSingle(g2, frame, fontSize);
            // Pixels become PDF points as px / dpi * 72. For example, 300 px at 300 dpi is 72 pt,
            // one inch. This single-line rectangle supplies the wrap width.
            XRect oData = new XRect(oRect.X / dpi * 72, oRect.Y / dpi * 72, oRect.Width / dpi * 72, oRect.Height / dpi * 72);
            XStringFormat format;
            XMatrix matrix;

            //单色
            XSolidBrush br = new XSolidBrush(new XColor()
            {
                ColorSpace = XColorSpace.Rgb,
                R = elText.Color.R,
                G = elText.Color.G,
                B = elText.Color.B,
                A = elText.Color.A
            });
            // The style starts as Regular and each font flag is OR-ed in, so any combination of
            // bold, italic, underline and strikeout carries over to the PDF font.
            XFontStyleEx style = XFontStyleEx.Regular;
            if (elText.Font.Bold)
            {
                style = style | XFontStyleEx.Bold;
            }
            if (elText.Font.Italic)
            {
                style = style | XFontStyleEx.Italic;
            }
            if (elText.Font.Underline)
            {
                style = style | XFontStyleEx.Underline;
            }
            if (elText.Font.Strikeout)
            {
                style = style | XFontStyleEx.Strikeout;
            }
            XFont font = new XFont(elText.Font.Name, elText.Font.Size, style);
            // When Meet is set, CalMeetFontSizeForMutilText runs against the measuring surface and
            // the whole text, and the XFont is rebuilt from elText.Font.Size afterwards, so any
            // size it sets on elText takes effect here.
            if (elText.Meet)
            {
                elText.CalMeetFontSizeForMutilText(g2, oRect, value);
                font = new XFont(elText.Font.Name, elText.Font.Size, style);
            }
            if (scale)
            {
                matrix = g.Transform;
                // ScaleTransform multiplies into the current PDF transform. The matching
                // reciprocal call at the end of the method must stay paired with this one, or
                // later drawing on the page inherits the scale.
                g.ScaleTransform(elText.ScaleX, elText.ScaleY);
            }
            //不分格的打印
            format = new XStringFormat()
            {
                Alignment = (XStringAlignment)elText.Format.Alignment,
                LineAlignment = (XLineAlignment)elText.Format.LineAlignment
            };

            string tmpValue;
            //重新组装一行行的文本
            string line = "";
            List<string> lines = new List<string>();
            // With wordWrap true, words of ASCII letters stay whole, while spaces, newlines,
            // digits and non-ASCII characters become single tokens that a line may break before.
            List<string> array = TextToArray(value, true);
            for (int i = 0; i < array.Count; i++)
            {
                tmpValue = array[i].ToString();
                // A newline token closes the current line even when it is empty, so blank lines
                // are kept. For example, "a\n\nb" yields the lines "a", "" and "b".
                if (tmpValue.Equals("\n"))
                {
                    if (line != null)
                    {
                        lines.Add(line);
                        line = "";
                    }
                    continue;
                }
                // Greedy fit: the token joins the line unless the measured width of line plus
                // token exceeds the box width in points.
                if (g.MeasureString(line + tmpValue, font, format).Width > oData.Width)
                {
                    // A token wider than the box on an empty line gets a line of its own without
                    // being split. The line stays "", so the next token starts fresh.
                    if (line.Equals(""))
                    {
                        lines.Add(tmpValue);
                    }
                    else
                    {
                        // Otherwise the current line is closed and the token that did not fit
                        // starts the next one, which may be a leading space.
                        lines.Add(line);
                        line = tmpValue;
                    }
                    continue;
                }
                line += tmpValue;
            }
            // This flushes the last line, which has no trailing newline to close it.
            if (!line.Equals("")) lines.Add(line);
            //重新计算区域
            oRect = position.GetRectangleMulti(g2, frame, fontSize, lines.Count, elText.VerticalAlign);
            // The rectangle is recomputed for the actual number of lines and converted to points
            // again, because the box from the first pass covers only one line.
            oData = new XRect(oRect.X / dpi * 72, oRect.Y / dpi * 72, oRect.Width / dpi * 72, oRect.Height / dpi * 72);
            // The left edge is saved because justified drawing advances oData.X token by token and
            // has to return to it for each line.
            startX = oData.X;
            for (int i = 0; i < lines.Count; i++)
            {
                line = lines[i].ToString();
                //每次都清零
                if (UtilString.Equals(elText.TextAlign, "justify"))
                {
                    // Justify re-tokenizes the line and spreads the unused width evenly between
                    // its tokens. For example, a 100 pt box, an 80 pt line and 5 tokens give (100
                    // - 80) / 4 = 5 pt extra after each token.
                    array = TextToArray(line, true);
                    double lineWidth = g.MeasureString(line, font, format).Width;
                    double surplus = (oData.Width - lineWidth) / (array.Count - 1);
                    if (surplus < -fontSize.PaddingLeft)
                    {
                    }
                    for (int j = 0; j < array.Count; j++)
                    {
                        tmpValue = array[j].ToString();
                        // Each token is drawn into the full rectangle from the current X, so the
                        // format's alignment still applies to every token within what is left of
                        // the box.
                        g.DrawString(tmpValue, font, br, oData, format);
                        if (tmpValue.Equals(" "))
                        {
                            // A space advances by FontSize.SpaceWidth converted from pixels to
                            // points instead of by a measured width. The int cast truncates X to
                            // whole points at every step.
                            oData.X = (int)(oData.X + fontSize.SpaceWidth * 72 / dpi + surplus);
                        }
                        else
                        {
                            // Other tokens advance by their measured width plus the surplus. The
                            // whole-point truncation accumulates along the line.
                            oData.X = (int)(oData.X + g.MeasureString(tmpValue, font, format).Width + surplus);
                        }
                    }
                    // X is restored so the next line starts at the left edge again.
                    oData.X = startX;
                }
                else
                {
                    // Without justify, the whole line is drawn once and the format's Alignment
                    // places it horizontally within the rectangle.
                    g.DrawString(line, font, br, oData, format);
                }
                // Y moves down by one line height converted from pixels to points. The rectangle's
                // height stays fixed, so each line is laid out in a copy of the box shifted down.
                oData.Y += fontSize.LineHeight * 72 / dpi;
            }

            //按文本位置
            if (position.OffsetYReferenced)
            {
                // The reference height converts the rectangle height from points to millimetres (/
                // 72 * 25.4) and multiplies it by the line count. For example, 14.4 pt is 5.08 mm,
                // so 3 lines give 15.24 mm.
                double refheight = oData.Height / 72f * 25.4 * lines.Count;
                if (elText.VerticalAlign.Equals("bottom"))
                {
                    // Bottom alignment moves Top so the shrunk element keeps its old bottom edge.
                    // For example, Top 10, Height 30 and margins 1 + 1 with refheight 15.24 give
                    // Top = 10 + 30 - 17.24 = 22.76.
                    position.Top = (float)(position.Top + position.Height - (position.MarginTop + refheight + position.MarginBottom));
                }
                else if (elText.VerticalAlign.Equals("middle"))
                {
                    // Middle alignment keeps the old vertical centre: Top moves by half the old
                    // height minus half the new height.
                    position.Top = (float)(position.Top + position.Height / 2f - (position.MarginTop + refheight + position.MarginBottom) / 2);
                }
                else
                {
                }
                // Height becomes margins plus text height for every alignment. Top is changed only
                // for bottom and middle, so any other alignment keeps its top edge. The caller's
                // position object is modified.
                position.Height = (float)(position.MarginTop + refheight + position.MarginBottom);
            }

            //恢复矩阵
            if (scale)
            {
                // Scaling by the reciprocals undoes the earlier ScaleTransform.
                g.ScaleTransform(1.0 / elText.ScaleX, 1.0 / elText.ScaleY);
            }
            g2.Dispose();
            bitmap.Dispose();
        }
        //获取单个文本
        public static List<string> TextToArray(string text, bool wordWrap=true)
        {
            // A null text throws when Length is read. An empty text returns an empty list.
            int start = 0, len = text.Length;
            char current;
            //wordWrap true 保证单词连续，中文一定换行
            List<string> list = new List<string>();
            // The loop runs one step past the last character so the final iteration can flush any
            // pending word.
            for (int i = 0; i <= len; i++)
            {
                //截取
                if (i < len)
                {
                    current = text[i];
                    // A character is split off alone when wordWrap is false, or when it is
                    // non-ASCII, a space, a newline or a digit. Runs of other ASCII characters
                    // (letters, punctuation, '\r') collect into one token. For example, "ab 12中"
                    // yields "ab", " ", "1", "2", "中".
                    if (!wordWrap || wordWrap && (!(current <= 127 && current != ' ' && current != '\n') || (current >= '0' && current <= '9')))
                    {
                        // The pending word before a splitting character is emitted first, so the
                        // token order follows the text.
                        if (start < i)
                        {
                            list.Add(text.Substring(start, i - start));
                        }
                        if (current == ' ')
                        {
                            list.Add(" ");
                        }
                        else if (current == '\n')
                        {
                            list.Add("\n");
                        }
                        else
                        {
                            list.Add((current).ToString());
                        }
                        // The next word starts after the character that was split off.
                        start = i + 1;
                    }
                }
                //最后一个
                else
                {
                    if (start < len)
                    {
                        // This emits the trailing word when the text ends without a splitting
                        // character.
                        list.Add(text.Substring(start));
                    }

                }
            }
            return list;
        }

        /// <summary>
        /// Applies the same splitting rules to each (text, font) segment and tags every token with
        /// its segment's font. Words never merge across segments because start resets for each one,
        /// so ("ab", F1), ("cd", F2) stays "ab"/F1, "cd"/F2.
        /// </summary>
        public static List<(string, Font)> TextToArray(List<(string, Font)> lst, bool wordWrap = true)
        {
            List<(string, Font)> li = new List<(string, Font)>();
            for (int j = 0; j < lst.Count; j++)
            {
                string text = lst[j].Item1;
                Font f = lst[j].Item2;
                int start = 0, len = text.Length;
                char current;
                //wordWrap true 保证单词连续，中文一定换行
                for (int i = 0; i <= len; i++)
                {
                    //截取
                    if (i < len)
                    {
                        current = text[i];
                        if (!wordWrap || wordWrap && (!(current <= 127 && current != ' ' && current != '\n') || (current >= '0' && current <= '9')))
                        {
                            if (start < i)
                            {
                                li.Add(new(text.Substring(start, i - start),f));
                            }
                            if (current == ' ')
                            {
                                li.Add(new(" ", f));
                            }
                            else if (current == '\n')
                            {
                                li.Add(new("\n", f));
                            }
                            else
                            {
                                li.Add(new((current).ToString(),f));
                            }
                            start = i + 1;
                        }
                    }
                    //最后一个
                    else
                    {
                        if (start < len)
                        {
                            li.Add(new(text.Substring(start),f));
                        }

                    }
                }
            }
            return li;
        }

        #endregion 绘制PDF文本
        #region 绘制条码

        //绘制条码
        public static void DrawBarcode(BradenexLabel instance, Graphics g, string scan, string value, ElementBarcode barcode, ElementPosition position, ElementFrame frame, ElementText elText, int MF = 1, ElementHead head = null)
        {
            // Every exception in the drawing is caught and logged, and when an instance is given
            // its message is stored on instance.Job.ErrorMessage. Nothing is rethrown, so a failed
            // barcode can leave partial output on the surface.
            try
            {
                // Font metrics for the readable text are measured on the target surface. They feed
                // the height and Y of the barcode area and the text line height.
                FontSize fontSize = new FontSize(g, elText);
                //条码显示区域
                int barcodeWidth = position.GetBarcodeW(g, frame);
                // The area height and Y depend on whether the barcode is drawn alone
                // (IsPureBarcode) and on the text's vertical alignment.
                int barcodeHeight = position.GetBarcodeH(g, frame, fontSize, barcode.IsPureBarcode, elText.VerticalAlign);
                //左上角坐标
                int barcodeX = position.GetBarcodeX(g, frame);
                int barcodeY = position.GetBarcodeY(g, frame, fontSize, barcode.IsPureBarcode, elText.VerticalAlign);

                //最小单元宽度
                int bmpMinUnitWidth = 0;
                // The minimum bar width is given in mil and converted to pixels at the surface's
                // vertical dpi. For example, 10 mil is 0.01 inch, which is 3 px at 300 dpi. It
                // stays 0 when no minimum is set.
                if (barcode.MinUnitWidth > 0)
                {
                    bmpMinUnitWidth = UtilPrinter.GetPrintPixelByMil(barcode.MinUnitWidth, g.DpiY);
                }
                //空白区域填充颜色
                Color emptyColor = Color.White;
                //通用方法用到的
                Rectangle oData = new Rectangle(barcodeX, barcodeY, barcodeWidth, barcodeHeight);
                int itextHeight;
                // Dispatch is by type string. EAN_8, EAN_13 and UPC receive a millimetre height of
                // position.Height minus twice the frame width minus MarginY, converted to pixels,
                // plus the text line height and font, because they draw their digits themselves.
                if (UtilString.Equals(barcode.Type, "EAN_8"))
                {
                    itextHeight = UtilPrinter.GetPrintPixelByMM(position.Height - 2 * frame.Width - position.MarginY, g.DpiY);
                    EAN8D.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, itextHeight,
                        Convert.ToInt32(fontSize.LineHeight), elText.Font, elText.Color, MF, barcode.TextAlign, barcode.IsPureBarcode);
                }
                else if (UtilString.Equals(barcode.Type, "EAN_13"))
                {
                    int mFontSizePX = UtilPrinter.GetPrintPixelByMM(position.Height - 2 * frame.Width - position.MarginY, g.DpiY);
                    EAN13D.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, mFontSizePX,
                        Convert.ToInt32(fontSize.LineHeight), elText.Font, elText.Color, barcode.Color, elText.TextAlign, MF, barcode.IsPureBarcode, barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "EAN_13_S"))
                {
                    // EAN_13_S goes through the generic drawer with the area height and no text
                    // font, unlike EAN_13.
                    EAN13.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                        emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF,barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "CODE_128"))
                {
                    Code128.Draw(g, scan, barcode.CodeSet, barcode.IsGS1, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                        emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "CODE_39"))
                {
                    Code39.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                        emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "CODE_93"))
                {
                    Code93.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                        emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "Interleaved_2of5"))
                {
                    ITF.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                        emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "ITF_14"))
                {
                    //ITF名称不要改，兼容校验代码，另外C#也不支持以数字开头的名称
                    ITF14.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                        emptyColor, barcode.TextAlign, barcode.BorderType, barcode.Border, barcode.BlankLeft, barcode.BlankRight, bmpMinUnitWidth, MF, barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "UPC"))
                {
                    int mFontSizePX = UtilPrinter.GetPrintPixelByMM(position.Height - 2 * frame.Width - position.MarginY, g.DpiY);
                    UPC12D.Draw(g, scan, barcodeX, barcodeY, barcodeWidth, mFontSizePX, Convert.ToInt32(fontSize.LineHeight),
                        elText.Font, elText.Color, barcode.TextAlign, MF);
                }
                else if (UtilString.Equals(barcode.Type, "QR_CODE"))
                {
                    // When ColorImage is set, head.Value is overwritten with it and an
                    // ElementImage is built, so a head must be supplied in that case. A null head
                    // throws into the catch below.
                    ElementImage img = null;
                    if (!UtilString.IsEmpty(barcode.ColorImage))
                    {
                        head.Value = barcode.ColorImage;
                        img = new ElementImage(head, position, "", ProjectConfig.IMAGE_BASE_URL, g.DpiX);
                    }
                    BradenexQRCode.Draw(g, scan, barcode.ErrorCorrectionLevel, barcode.CharacterSet, barcode.IsGS1, barcodeX, barcodeY, barcodeWidth, barcodeHeight,
                        barcode.ColorType, barcode.Color, barcode.Color1, barcode.ColorMode, barcode.ColorImage,
                        emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign, MF, barcode.Qrversion, bmpMinUnitWidth, img, barcode.Meet);
                }
                else if (UtilString.Equals(barcode.Type, "DATA_MATRIX"))
                {
                    // DataMatrix takes its size and the Russion flag. The other arguments follow
                    // the same order as the QR and PDF417 calls.
                    BradenexDataMatrix.Draw(g, scan, barcode.CharacterSet, barcode.Size, barcode.IsGS1, barcodeX, barcodeY, barcodeWidth, barcodeHeight,
                        barcode.Color, emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign, 
                        MF, bmpMinUnitWidth, barcode.Russion); //用重载也不好，因为用了默认参数，最终会变顺序
                }
                else if (UtilString.Equals(barcode.Type, "PDF_417"))
                {
                    BradenexPDF417.Draw(g, scan, barcode.Pdf417ECLevel, barcode.PDF417Ratio, barcode.PDF417Col, barcodeX, barcodeY, barcodeWidth, barcodeHeight,
                        barcode.Color, emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign,MF, bmpMinUnitWidth);
                }
                else if (UtilString.Equals(barcode.Type, "MICRO_PDF_417"))
                {
                    BradenexMicroPDF417.Draw(g, scan, barcode.Pdf417ECLevel, barcode.PDF417Ratio, barcode.Size, barcodeX, barcodeY, barcodeWidth, barcodeHeight,
                        barcode.Color, emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign, MF, bmpMinUnitWidth);
                }
                else
                {
                    // Any other type is rendered as a bitmap of the area's size and scaled into
                    // the area from its full pixel extent.
                    Bitmap bmpCode = GetBarcodeByZxing(barcode.Type, scan, oData.Width, oData.Height, barcode.IsGS1, barcode.CharacterSet);
                    g.DrawImage(bmpCode, oData, new Rectangle(0, 0, bmpCode.Width, bmpCode.Height), GraphicsUnit.Pixel);
                }
                //按区域显示
                if (!barcode.IsPureBarcode)
                {
                    // EAN_8, EAN_13 and UPC already drew their text, so drawing it again here
                    // would duplicate it.
                    if (UtilString.Equals(barcode.Type, "EAN_8") || UtilString.Equals(barcode.Type, "EAN_13") || UtilString.Equals(barcode.Type, "UPC"))
                    {
                        //这3种条码打印的时候已经打印了文本
                    }
                    else
                    {
                        if (UtilString.Equals(barcode.Type,"Interleaved_2of5"))
                        {
                            // For Interleaved_2of5, an odd-length display value gets a check
                            // character from GetChecksumEAN appended, so "1234567" is shown with 8
                            // characters. Only the displayed text changes; scan is passed
                            // unchanged.
                            if ((value.Length % 2) != 0)
                            {
                                value = value + UtilBradenexLabel.GetChecksumEAN(value);
                            }
                        }
                        DrawSingleText(g, value, position, frame, elText);
                    }
                }
            }
            catch (Exception ex)
            {
                // Both the message and the full exception are logged.
                Log.Error(ex.Message);
                Log.Error(ex);
                if (instance != null)
                {
                    instance.Job.ErrorMessage = ex.Message;
                }
            }
        }


        //绘制条码
        public static void DrawPDFBarcode(XGraphics g, float dpi, string scan, string value, ElementBarcode barcode, 
            ElementPosition position, ElementFrame frame, ElementText elText, int MF = 1, ElementHead head = null)
        {
            // Unlike DrawBarcode, this PDF version has no try/catch, so exceptions reach the
            // caller. It also stores the converted font back on elText.
            elText.Font = GetPDFFont(elText.Font);
            // PDFFontSize takes the dpi explicitly, because an XGraphics page has no pixel
            // resolution to read.
            PDFFontSize fontSize = new PDFFontSize(g, dpi, elText);
            //条码显示区域
            int barcodeWidth = position.GetBarcodeW(dpi, frame);
            int barcodeHeight = position.GetBarcodeH(dpi, frame, fontSize.LineHeight, barcode.IsPureBarcode, elText.VerticalAlign);
            //左上角坐标
            int barcodeX = position.GetBarcodeX(dpi, frame);
            int barcodeY = position.GetBarcodeY(dpi, frame, fontSize.LineHeight, barcode.IsPureBarcode, elText.VerticalAlign);

            //最小单元宽度
            int bmpMinUnitWidth = 0;
            if (barcode.MinUnitWidth > 0)
            {
                // The given dpi is used in place of the surface dpi for the mil-to-pixel
                // conversion.
                bmpMinUnitWidth = UtilPrinter.GetPrintPixelByMil(barcode.MinUnitWidth, dpi);
            }
            //空白区域填充颜色
            Color emptyColor = Color.White;

            //通用方法用到的
            Rectangle oData = new Rectangle(barcodeX, barcodeY, barcodeWidth, barcodeHeight);

            int itextHeight;
            if (UtilString.Equals(barcode.Type, "EAN_8"))
            {
                itextHeight = UtilPrinter.GetPrintPixelByMM(position.Height - 2 * frame.Width - position.MarginY, dpi);
                EAN8D.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, itextHeight,
                    Convert.ToInt32(fontSize.LineHeight), elText.Font, elText.Color, MF, barcode.TextAlign, barcode.IsPureBarcode);
            }
            else if (UtilString.Equals(barcode.Type, "EAN_13"))
            {
                int mFontSizePX = UtilPrinter.GetPrintPixelByMM(position.Height - 2 * frame.Width - position.MarginY, dpi);
                EAN13D.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, mFontSizePX,
                    Convert.ToInt32(fontSize.LineHeight), elText.Font, elText.Color, barcode.Color, MF, barcode.IsPureBarcode, barcode.Meet);
            }
            else if (UtilString.Equals(barcode.Type, "EAN_13_S"))
            {
                EAN13.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                    emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
            }
            else if (UtilString.Equals(barcode.Type, "CODE_128"))
            {
                Code128.Draw(g, dpi, scan, barcode.CodeSet, barcode.IsGS1, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                    emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
            }
            else if (UtilString.Equals(barcode.Type, "CODE_39"))
            {
                Code39.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                    emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
            }
            else if (UtilString.Equals(barcode.Type, "CODE_93"))
            {
                Code93.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                    emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
            }
            else if (UtilString.Equals(barcode.Type, "Interleaved_2of5"))
            {
                ITF.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                    emptyColor, barcode.TextAlign, bmpMinUnitWidth, MF, barcode.Meet);
            }
            else if (UtilString.Equals(barcode.Type, "ITF_14"))
            {
                //ITF名称不要改，兼容校验代码，另外C#也不支持以数字开头的名称
                ITF14.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, barcodeHeight, barcode.Color,
                    emptyColor, barcode.TextAlign, barcode.BorderType, barcode.Border, barcode.BlankLeft, barcode.BlankRight, bmpMinUnitWidth, MF, barcode.Meet);
            }
            else if (UtilString.Equals(barcode.Type, "UPC"))
            {
                int mFontSizePX = UtilPrinter.GetPrintPixelByMM(position.Height - 2 * frame.Width - position.MarginY, dpi);
                //重写了UPCA方法
                UPC12D.Draw(g, dpi, scan, barcodeX, barcodeY, barcodeWidth, mFontSizePX, Convert.ToInt32(fontSize.LineHeight),
                    elText.Font, elText.Color, barcode.TextAlign, MF);
            }
            else if (UtilString.Equals(barcode.Type, "QR_CODE"))
            {
                ElementImage img = null;
                if (!UtilString.IsEmpty(barcode.ColorImage))
                {
                    head.Value = barcode.ColorImage;
                    img = new ElementImage(head, position, "", ProjectConfig.IMAGE_BASE_URL, dpi);
                }
                BradenexQRCode.Draw(g, dpi, scan, barcode.ErrorCorrectionLevel, barcode.CharacterSet, barcode.IsGS1, barcodeX, barcodeY, barcodeWidth, barcodeHeight,
                    barcode.ColorType, barcode.Color, barcode.Color1, barcode.ColorMode, barcode.ColorImage,
                    emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign, MF, barcode.Qrversion, bmpMinUnitWidth, img);
            }
            else if (UtilString.Equals(barcode.Type, "DATA_MATRIX"))
            {
                BradenexDataMatrix.Draw(g, dpi, scan, barcode.CharacterSet, barcode.Size, barcode.IsGS1, barcodeX, barcodeY, barcodeWidth, barcodeHeight,
                   barcode.Color, emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign, 
                   MF, bmpMinUnitWidth);
            }
            else if (UtilString.Equals(barcode.Type, "PDF_417"))
            {
                BradenexPDF417.Draw(g, dpi, scan, barcode.Pdf417ECLevel, barcode.PDF417Ratio, barcode.PDF417Col, barcodeX, barcodeY, barcodeWidth, barcodeHeight,
                    barcode.Color, emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign, MF, bmpMinUnitWidth);
            }
            else
            {
                // Types without a PDF encoder are drawn on a bitmap the size of the area and placed
                // into the PDF as an image.
                Bitmap bmpCode;
                // MICRO_PDF_417 is drawn with the GDI+ drawer on a white bitmap at the target dpi.
                // It starts at 0,0 because the bitmap itself is the barcode area.
                if (UtilString.Equals(barcode.Type, "MICRO_PDF_417"))
                {
                    bmpCode = new Bitmap(oData.Width, oData.Height);
                    bmpCode.SetResolution(dpi, dpi);
                    using (Graphics gCode = Graphics.FromImage(bmpCode))
                    {
                        gCode.Clear(emptyColor);
                        BradenexMicroPDF417.Draw(gCode, scan, barcode.Pdf417ECLevel, barcode.PDF417Ratio, barcode.Size, 0, 0, oData.Width, oData.Height,
                            barcode.Color, emptyColor, barcode.TextAlign, barcode.VerticalAlign, elText.VerticalAlign, MF, bmpMinUnitWidth);
                    }
                }
                else
                {
                    bmpCode = GetBarcodeByZxing(barcode.Type, scan, oData.Width, oData.Height, barcode.IsGS1, barcode.CharacterSet);
                }
                // The bitmap is encoded as PNG into memory because the PDF page takes images from
                // a stream.
                MemoryStream ms = new MemoryStream();
                bmpCode.Save(ms, ImageFormat.Png);
                // The bitmap can be disposed once saved, since the stream holds the encoded bytes.
                bmpCode.Dispose();
                // Rewinding the stream is required; without it XImage would read from the end and
                // find no image.
                ms.Position = 0;
                // GetPDFRect maps the pixel area at this dpi onto the PDF rectangle where the
                // image is placed.
                g.DrawImage(XImage.FromStream(ms), Barcode0D.GetPDFRect(oData, dpi));
            }
            //按区域显示
            if (!barcode.IsPureBarcode)
            {
                if (UtilString.Equals(barcode.Type, "EAN_8") || UtilString.Equals(barcode.Type, "EAN_13") || UtilString.Equals(barcode.Type, "UPC"))
                {
                    //这3种条码打印的时候已经打印了文本
                }
                else
                {
                    if (UtilString.Equals(barcode.Type, "Interleaved_2of5"))
                    {
                        if ((value.Length % 2) != 0)
                        {
                            value = value + UtilBradenexLabel.GetChecksumEAN(value);
                        }
                    }


                    // Readable text follows the same rules as the GDI+ path and is drawn with the
                    // PDF single-line text routine.
                    DrawPDFSingleText(g, dpi, value, position, frame, elText);
                }
            }
        }

        #endregion 绘制条码
        #region 画线
        public static void DrawLine(Graphics g, ElementPosition position, ElementLine line)
        {
            // Endpoints are relative to the element's top-left corner at 0,0 and are computed in
            // pixels from millimetre sizes.
            float startX = 0, startY = 0, endX = 0, endY = 0;
            string direction = line.Direction;
            string style = line.Style;
            string cap = line.Cap;
            // The pen width is converted from millimetres to pixels at the horizontal dpi.
            Pen p = new Pen(line.ForeColor, UtilPrinter.GetFloatPrintPixelByMM(line.Width, g.DpiX));
            if (UtilString.Equals(direction, "H"))
            {
                //横线 位置为 线条的中线  坐标表示，需要交叉线，需要考虑长度补尝
                startX = UtilPrinter.GetFloatPrintPixelByMM(0, g.DpiX);
                // A horizontal line is stroked along its centre, so Y is half the line width and
                // the stroke's top edge touches 0. For example, a 0.4 mm line is drawn at 0.2 mm.
                startY = UtilPrinter.GetFloatPrintPixelByMM(line.Width / 2, g.DpiY);
                endX = UtilPrinter.GetFloatPrintPixelByMM(position.Width, g.DpiX);
                endY = startY;
            }
            else if (UtilString.Equals(direction, "V"))
            {
                //竖线位置暂时为中线
                startX = UtilPrinter.GetFloatPrintPixelByMM(line.Width / 2, g.DpiX);
                // A vertical line runs the element's full height, offset by half the width so its
                // left edge touches 0.
                endY = UtilPrinter.GetFloatPrintPixelByMM(position.Height, g.DpiY);
                endX = startX;
                startY = UtilPrinter.GetFloatPrintPixelByMM(0, g.DpiY);
            }
            else if (UtilString.Equals(direction, "R"))
            {
                // "R" runs diagonally from top-left to bottom-right, inset by half the width at
                // both ends so the stroke stays within the element.
                startX = UtilPrinter.GetFloatPrintPixelByMM(line.Width / 2, g.DpiX);
                startY = UtilPrinter.GetFloatPrintPixelByMM(line.Width / 2, g.DpiY);
                endX = UtilPrinter.GetFloatPrintPixelByMM(position.Width - line.Width / 2, g.DpiX);
                endY = UtilPrinter.GetFloatPrintPixelByMM(position.Height - line.Width / 2, g.DpiY);
                // Triangle caps point the diagonal's ends, and they are overwritten below if an
                // arrow cap is chosen.
                p.StartCap = LineCap.Triangle;//顶部相当于两点画的90°，可以按需调整
                p.EndCap = LineCap.Triangle;//顶部相当于两点画的90°，可以按需调整
            }
            else if (UtilString.Equals(direction, "L"))
            {
                // "L" runs diagonally from bottom-left to top-right with the same half-width
                // inset.
                startX = UtilPrinter.GetFloatPrintPixelByMM(line.Width / 2, g.DpiX);
                startY = UtilPrinter.GetFloatPrintPixelByMM(position.Height - line.Width / 2, g.DpiY);
                endX = UtilPrinter.GetFloatPrintPixelByMM(position.Width - line.Width / 2, g.DpiX);
                endY = UtilPrinter.GetFloatPrintPixelByMM(line.Width / 2, g.DpiY);
                p.StartCap = LineCap.Triangle;//顶部相当于两点画的90°，可以按需调整
                p.EndCap = LineCap.Triangle;//顶部相当于两点画的90°，可以按需调整

            }
            //设置两端箭头及宽度      缩小的原因是,三角显示切八角(skia)，这种都缩小一倍看着比较协调
            if (UtilString.Equals(cap, "ArrowTriangle"))
            {
                // An arrow on both ends halves the pen width. Each arrow option halves it once, so
                // a 2 px pen becomes 1 px.
                p.StartCap = LineCap.ArrowAnchor;
                p.EndCap = LineCap.ArrowAnchor;
                p.Width = p.Width / 2;
            }
            else if (UtilString.Equals(cap, "StartArrowTriangle"))
            {
                p.StartCap = LineCap.ArrowAnchor;
                p.Width = p.Width / 2;
            }
            else if (UtilString.Equals(cap, "EndArrowTriangle"))
            {
                p.EndCap = LineCap.ArrowAnchor;
                p.Width = p.Width / 2;
            }
            //设置样式
            if (UtilString.Equals(style, "dashed_3_2"))
            {
                // Style names map to GDI+ dash styles, and any unrecognised or empty style falls
                // back to Solid.
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            }
            else if (UtilString.Equals(style, "dashed_1_1"))
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            }
            else if (UtilString.Equals(style, "dashed_3_2_1_2"))
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
            }
            else if (UtilString.Equals(style, "dashed_3_2_1_1_1_2"))
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
            }
            else
            {
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            }
            // The line is drawn once with the final pen. An unknown direction leaves all four
            // points at 0.
            g.DrawLine(p, startX, startY, endX, endY);
        }

        //绘制PDF线条
        public static void DrawPDFLine(XGraphics g, ElementPosition position, ElementLine line)
        {
            // Coordinates stay in millimetres here and are converted to points only at the draw
            // call.
            float startX = 0, startY = 0, endX = 0, endY = 0;
            string direction = line.Direction;
            string style = line.Style;
            string cap = line.Cap;
            // The pen colour copies the line's ARGB channels into an RGB XColor, and the width is
            // converted from millimetres with GetPDFPoint.
            XPen p = new XPen(new XColor()
            {
                ColorSpace = XColorSpace.Rgb,
                R = line.ForeColor.R,
                G = line.ForeColor.G,
                B = line.ForeColor.B,
                A = line.ForeColor.A
            }, GetPDFPoint(line.Width));
            if (UtilString.Equals(direction, "H"))
            {
                //横线 位置为 线条的中线  坐标表示，需要交叉线，需要考虑长度补尝
                startX = 0;
                // The endpoints follow the same half-width centring as DrawLine, but in
                // millimetres.
                startY = line.Width / 2;
                endX = position.Width;
                endY = startY;
            }
            else if (UtilString.Equals(direction, "V"))
            {
                //竖线位置暂时为中线
                startX = line.Width / 2;
                endY = position.Height;
                endX = startX;
                startY = 0;
            }
            else if (UtilString.Equals(direction, "R"))
            {
                // The diagonals use the same half-width insets as DrawLine.
                startX = line.Width / 2;
                startY = line.Width / 2;
                endX = position.Width - line.Width / 2;
                endY = position.Height - line.Width / 2;
            }
            else if (UtilString.Equals(direction, "L"))
            {
                startX = line.Width / 2;
                startY = position.Height - line.Width / 2;
                endX = position.Width - line.Width / 2;
                endY = line.Width / 2;
            }
            //设置样式
            if (UtilString.Equals(style, "dashed_3_2"))
            {
                // The style mapping mirrors DrawLine, using PDFsharp dash styles with Solid as the
                // fallback.
                p.DashStyle = XDashStyle.Dash;
            }
            else if (UtilString.Equals(style, "dashed_1_1"))
            {
                p.DashStyle = XDashStyle.Dot;
            }
            else if (UtilString.Equals(style, "dashed_3_2_1_2"))
            {
                p.DashStyle = XDashStyle.DashDot;
            }
            else if (UtilString.Equals(style, "dashed_3_2_1_1_1_2"))
            {
                p.DashStyle = XDashStyle.DashDotDot;

            }
            else
            {
                p.DashStyle = XDashStyle.Solid;
            }
            // Each millimetre coordinate is converted to points just before drawing.
            g.DrawLine(p, GetPDFPoint(startX), GetPDFPoint(startY), GetPDFPoint(endX), GetPDFPoint(endY));
        }
        #endregion

    }
}
