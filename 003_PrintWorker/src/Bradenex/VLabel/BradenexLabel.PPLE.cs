/*
 * Turns labels into a list of printer command byte arrays, one sheet per call. PrintToPPLE walks
 * the class's shared page, copy, column and row counters. For each label cell it writes a header,
 * then emits each element as a native command where it can: grid lines, straight lines, rectangles
 * and RFID writes. Any other element is drawn by DrawElement into a bitmap and packed by BmpToBit.
 * Visibility conditions run as JavaScript in a V8 engine against the label's raw data, and
 * DrawFrame and DrawPDFFrame route a frame to its rectangle or ellipse drawer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using BradeNex.Framework.Util;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using ZXing.QrCode.Internal;
using Microsoft.CSharp.RuntimeBinder;
using System.Drawing.Text;
using System.Drawing.Printing;
using PrintWorker.Config;
using System.Text.Json.Nodes;
using System.Text.Json;

namespace Bradenex.VLabel
{
    public partial class BradenexLabel : BaseLabel
    {
        /// <summary>
        /// Reports whether any character is above 127, meaning any non-ASCII character and not only
        /// Chinese ones. An empty string gives false, and a null string throws when Length is read.
        /// </summary>
        private static bool HasChinese(string text)
        {
            bool chinese = false;
            for(int i = 0; i < text.Length; i++)
            {
                if (text[i] > 127)
                {
                    chinese = true;
                    break;
                }
            }
            return chinese;
        }

        /// <summary>
        /// Emits commands for label cells until the sheet's row counter wraps, then returns true so
        /// the caller can ask for the next sheet. When the last page has been emitted it appends
        /// the closing W1 and returns false. The page, copy, col and row fields live on the object,
        /// so each call resumes where the previous one stopped. An exception outside the
        /// per-element handler is shown to the user, and the method still appends W1 and returns
        /// true.
        /// </summary>
        private bool PrintToPPLE(out List<byte[]> list)
        {
            list = new List<byte[]>();
            int _p;
            // Class margins are the defaults; a job-level value replaces each one only when
            // UtilNumber.NotNULL accepts it.
            float _pageMarginTop = pageMarginTop;
            float _pageMarginLeft = pageMarginLeft;
            try
            {

                if (UtilNumber.NotNULL(Job.PageMarginTop))
                {
                    _pageMarginTop = Job.PageMarginTop;
                }
                if (UtilNumber.NotNULL(Job.PageMarginLeft))
                {
                    _pageMarginLeft = Job.PageMarginLeft;
                }

                using V8ScriptEngine _jsEngine = new V8ScriptEngine();
                //SCRIPT仅计算条件表达式，不访问宿主成员与文件
                _jsEngine.DocumentSettings.AccessFlags = DocumentAccessFlags.None;
                _jsEngine.DefaultAccess = ScriptAccess.None;

                // One iteration produces one label cell; copies of a record and successive records
                // fill the sheet column by column, then row by row.
                while (true)
                {
                    // With FLAG_REVERSE the data index runs backwards: for pages = 5, page 0 maps
                    // to record 4 and page 4 maps to record 0.
                    _p = Job.FLAG_REVERSE ? pages - page - 1 : page;
                    // Every label starts with a fresh header, followed by the width and height
                    // commands built below.
                    string tsplstring = "I8,1,001\r\nZN\r\n";
                    list.Add(Encoding.Default.GetBytes(tsplstring));
                    Size size;
                    size = new Size();
                    // Millimetres are turned into dots as mm * dpi / 25.4, truncated; for example,
                    // 100 mm at 203 dpi gives 799.2, so 799. Height also uses dpiX.
                    size.Width = (int)(paperWidth * dpiX / 25.4f);
                    size.Height = (int)(paperHeight * dpiX / 25.4f);

                    tsplstring = $"q{size.Width}\r\n";
                    list.Add(Encoding.Default.GetBytes(tsplstring));
                    tsplstring = "JF\r\n";
                    list.Add(Encoding.Default.GetBytes(tsplstring));
                    tsplstring = "ZB\r\n";
                    list.Add(Encoding.Default.GetBytes(tsplstring));
                    tsplstring = $"Q{size.Height}\r\n";
                    list.Add(Encoding.Default.GetBytes(tsplstring));
                    tsplstring = "N\r\n";
                    list.Add(Encoding.Default.GetBytes(tsplstring));
                    for (int o = 0; o < elementCount; o++)
                    {
                        try
                        {
                            // Fills the element's value from the current record and copy number
                            // before any measuring or drawing, because later steps read
                            // element.Value.
                            SetElementValue(Job.RipeData[_p], elements[o], copy);
                            // Offset of the current cell on the sheet. With left margin 2, label
                            // width 40, spacing 3 and col 2, the result is 2 + 43 * 2 = 88 mm.
                            labelOffsetX = _pageMarginLeft + (labelWidth + horizontalSpace) * col;
                            labelOffsetY = _pageMarginTop + (labelHeight + verticalSpace) * row;
                            if (INVALID && UtilNumber.GetChaos(1, 1000) == 1)
                            {
                                continue;
                            }

                            // Visibility conditions are checked only when raw data exists and the
                            // element has a non-empty condition expression.
                            if (Job.RawData != null && elements[o].position.VisibleCondition.Length > 0)
                            {
                                // The expression is wrapped in a function that parses the record's
                                // JSON into $ and returns the expression. The function is compiled
                                // and redefined for every element of every label, so fn always
                                // holds the current condition.
                                var script = _jsEngine.Compile($"function fn(data){{var $=JSON.parse(data);return {elements[o].position.VisibleCondition}}}");
                                _jsEngine.Execute(script);
                                string d = UtilJson.SerializeOrderedDictionary(Job.RawData[_p]);
                                var result = _jsEngine.Script.fn(d);
                                // A real boolean decides directly, and false skips the element.
                                // Any other result, such as a number, string or null, falls
                                // through to a second run of the negated expression. That run uses
                                // JavaScript truthiness, so a condition "$.qty" with qty 0 gives
                                // !0 = true and the element is skipped.
                                if (result != null && result.GetType() == typeof(bool))
                                {
                                    if (!result)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    script = _jsEngine.Compile($"function fn(data){{var $=JSON.parse(data);return !({elements[o].position.VisibleCondition})}}");
                                    _jsEngine.Execute(script);
                                    result = _jsEngine.Script.fn(d);
                                    if (result)
                                    {
                                        continue;
                                    }
                                }
                            }
                            var element = elements[o];
                            // Element box converted from mm to dots, all four values at dpiX; px
                            // and py are the element's position within the label.
                            int pw = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Width, dpiX);
                            int ph = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Height, dpiX);
                            int px = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Left, dpiX);
                            int py = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Top, dpiX);
                            var type = element.head.ElementType;
                            // Non-wrapping auto-size text is re-measured, and its stored width and
                            // left are overwritten with the measured box plus the left and right
                            // margins. The new values stay on the element for later labels too.
                            if (UtilString.Equals(type, "text") && element.text.WordWrap == false && element.text.AutoWidthHeight == true)
                            {
                                RectangleF rectangle = GetRealRectange(element);
                                elements[o].position.Width = rectangle.Width + element.position.MarginLeft + element.position.MarginRight;
                                elements[o].position.Left = rectangle.Left;
                                pw = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Width, dpiX);
                                px = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Left, dpiX);
                            }
                            // A white bitmap of the element's size is made for every element; it
                            // supplies the DPI for the vector conversions below and is the canvas
                            // for the raster fallback.
                            using var bitmap = new Bitmap(pw, ph);
                            bitmap.SetResolution(dpiX, dpiY);
                            using var graphics = Graphics.FromImage(bitmap);
                            graphics.Clear(Color.White);
                            graphics.PageUnit = GraphicsUnit.Pixel;
                            if (UtilString.Equals(type, "grid"))
                            {
                                int penWidth = UtilPrinter.GetPrintPixelByMM(element.grid.Width, graphics.DpiX);
                                Pen pen = new Pen(element.grid.ForeColor, UtilPrinter.GetPrintPixelByMM(element.grid.Width, graphics.DpiX));
                                int startX = UtilPrinter.GetPrintPixelByMM(0, graphics.DpiX);
                                int width = UtilPrinter.GetPrintPixelByMM(element.position.Width, graphics.DpiX);
                                // Horizontal grid lines start half a line width down, and each
                                // next line adds the previous row height plus one line width. With
                                // line width 0.5 and rows [5, 5], the lines sit at 0.25, 5.75 and
                                // 11.25 mm, which is RowCount + 1 lines in all.
                                float py1 = element.grid.Width / 2;
                                for (int by = 0; by <= element.grid.RowCount; by++)
                                {
                                    if (by > 0)
                                    {
                                        py1 += element.grid.Rows[by - 1] + element.grid.Width;
                                    }
                                    int y1 = UtilPrinter.GetPrintPixelByMM(py1, graphics.DpiX);
                                    // Each horizontal line is a filled bar spanning the grid's
                                    // width, with the pen width as its thickness.
                                    tsplstring = $"LO {startX + px},{y1 + py},{width - startX},{penWidth}\r\n";
                                    list.Add(Encoding.Default.GetBytes(tsplstring));

                                }
                                // Vertical lines start half a line width down and stop that much
                                // short of the full height, so they meet the horizontal bars.
                                // Their x steps by column width plus line width, starting from 0.
                                int startY = UtilPrinter.GetPrintPixelByMM(element.grid.Width / 2, graphics.DpiX);
                                int heigth = UtilPrinter.GetPrintPixelByMM(element.position.Height, graphics.DpiX);
                                float px1 = 0;
                                for (int bx = 0; bx <= element.grid.ColCount; bx++)
                                {
                                    if (bx > 0)
                                    {
                                        px1 += element.grid.Columns[bx - 1] + element.grid.Width;
                                    }
                                    int x1 = UtilPrinter.GetPrintPixelByMM(px1, graphics.DpiX);
                                    tsplstring = $"LO {x1 + px},{startY + py},{penWidth},{heigth - startY}\r\n";
                                    list.Add(Encoding.Default.GetBytes(tsplstring));
                                }
                            }
                            else if (UtilString.Equals(type, "shape") && UtilString.Equals(element.frame.Type, "rectangle"))
                            {
                                // The rectangle is one command giving the top-left corner, the
                                // border thickness and the bottom-right corner. The top edge is
                                // inset by half the border width, and the right and bottom edges
                                // are pulled in by the same amount. The radius is computed but not
                                // placed in the command.
                                int Width = UtilPrinter.GetPrintPixelByMM(element.frame.Width, graphics.DpiX);
                                int Lradius = UtilPrinter.GetPrintPixelByMM(element.frame.Radius, graphics.DpiX);
                                int x1 = UtilPrinter.GetPrintPixelByMM(0, graphics.DpiX);
                                int y1 = UtilPrinter.GetPrintPixelByMM(element.frame.Width / 2, graphics.DpiY);
                                int x2 = x1 + UtilPrinter.GetPrintPixelByMM(element.position.Width - element.frame.Width / 2, graphics.DpiX);
                                int y2 = y1 + UtilPrinter.GetPrintPixelByMM(element.position.Height - element.frame.Width / 2, graphics.DpiY);
                                tsplstring = $"X{x1 + px},{y1 + py},{Width},{x2 + px},{y2 + py}\r\n";
                                list.Add(Encoding.Default.GetBytes(tsplstring));
                            }
                            else
                            {
                                // Set to true whenever an element has been emitted as a native
                                // command; if it stays false, the element is rasterized further
                                // down.
                                bool hand = false;
                                if (UtilString.Equals(type, "line"))
                                {
                                    int x1 = 0;
                                    int y1 = 0;
                                    int x2 = 0;
                                    int y2 = 0;
                                    ElementLine line = element.line;
                                    ElementPosition position = element.position;
                                    string direction = line.Direction;
                                    string style = line.Style;
                                    string cap = line.Cap;
                                    int width = UtilPrinter.GetPrintPixelByMM(line.Width, graphics.DpiX);
                                    // H draws a bar at the top edge, half a line width down, as
                                    // long as the element is wide and as thick as the line.
                                    if (UtilString.Equals(direction, "H"))
                                    {
                                        x1 = UtilPrinter.GetPrintPixelByMM(0, graphics.DpiX);
                                        y1 = UtilPrinter.GetPrintPixelByMM(line.Width / 2, graphics.DpiY);
                                        x2 = UtilPrinter.GetPrintPixelByMM(position.Width, graphics.DpiX);
                                        y2 = y1;
                                        tsplstring = $"LO{x1 + px},{y1 + py},{x2 - x1},{width}\r\n";
                                        list.Add(Encoding.Default.GetBytes(tsplstring));
                                        hand = true;
                                    }
                                    else if (UtilString.Equals(direction, "V"))
                                    {
                                        x1 = UtilPrinter.GetPrintPixelByMM(0, graphics.DpiX);
                                        y2 = UtilPrinter.GetPrintPixelByMM(position.Height, graphics.DpiY);
                                        x2 = x1;
                                        y1 = UtilPrinter.GetPrintPixelByMM(line.Width / 2, graphics.DpiY);
                                        // The vertical bar's length is (height - half width) +
                                        // half width, so it ends at the full element height.
                                        tsplstring = $"LO {x1 + px},{y1 + py},{width},{(y2 - y1) + UtilPrinter.GetPrintPixelByMM(line.Width / 2, graphics.DpiY)}\r\n";
                                        list.Add(Encoding.Default.GetBytes(tsplstring));
                                        hand = true;
                                    }
                                    else if (UtilString.Equals(direction, "L"))
                                    {
                                        x1 = UtilPrinter.GetPrintPixelByMM(0, graphics.DpiX);
                                        y2 = UtilPrinter.GetPrintPixelByMM(position.Height, graphics.DpiY);
                                        x2 = UtilPrinter.GetPrintPixelByMM(position.Width, graphics.DpiX);
                                        y1 = UtilPrinter.GetPrintPixelByMM(line.Width / 2, graphics.DpiY);
                                        tsplstring = $"LS {x1 + px},{y1 + py},{width},{x2 + px},{y2 + py}\r\n";
                                        list.Add(Encoding.Default.GetBytes(tsplstring));
                                        hand = true;
                                    }
                                    else if (UtilString.Equals(direction, "R"))
                                    {
                                        x1 = UtilPrinter.GetPrintPixelByMM(0, graphics.DpiX);
                                        y2 = UtilPrinter.GetPrintPixelByMM(position.Height, graphics.DpiY);
                                        x2 = UtilPrinter.GetPrintPixelByMM(position.Width, graphics.DpiX);
                                        y1 = UtilPrinter.GetPrintPixelByMM(line.Width / 2, graphics.DpiY);
                                        tsplstring = $"LS {x1 + px},{y2 + py},{width},{x2 + px},{y1 + py}\r\n";
                                        list.Add(Encoding.Default.GetBytes(tsplstring));
                                        hand = true;
                                    }
                                }

                                if (UtilString.Equals(element.head.ElementType, "text") && element.text.WordWrap == false)
                                {
                                    // Only plain text is considered for a printer text command: no
                                    // angle, italic, bold, strikeout, underline, frame, mirror,
                                    // right-to-left or Meet.
                                    if (element.position.Angle == 0 && element.text.Italic == false && element.text.Bold == false
                                        && element.text.Font.Strikeout == false && element.text.Font.Underline == false
                                        && UtilString.IsEmpty(element.frame.Type) && element.text.Meet == false
                                        && element.text.Mirror == false && element.text.Rtl == false)
                                    {
                                        string fontname = null;

                                        float fontsize = element.text.Font.Size;
                                        float hscale = fontsize;
                                        // Point size is converted to dots as size * dpi / 72, so
                                        // 10 pt at 203 dpi gives about 28.2. The horizontal scale
                                        // gets the same factor only when ScaleX is positive.
                                        float vscale = fontsize * dpiX / 72;

                                        if (element.text.ScaleX > 0)
                                        {
                                            hscale = hscale * element.text.ScaleX * dpiX / 72;
                                        }
                                        // The text command is emitted only when a font name is
                                        // set; otherwise hand stays false and the text is drawn as
                                        // a bitmap.
                                        if (fontname != null)
                                        {
                                            tsplstring = $"T {px}, {py},0,\"{fontname}\",{hscale},{vscale},N,\"{element.Value}\"\r\n";
                                            list.Add(Encoding.Default.GetBytes(tsplstring));
                                            hand = true;
                                        }
                                    }
                                }

                                if (element.head.ElementType.Equals("rfid"))
                                {
                                    int select = 1, startAddress = 0;

                                    int dataType = 0;
                                    int length;
                                    string passwordMask = "00100";
                                    // Text data counts one unit per character. Any other data type
                                    // is treated as two characters per unit, so "A1B2C3" gives a
                                    // length of 3.
                                    if (element.rfid.DataType == "text")
                                    {
                                        dataType = 1;
                                        length = element.Value.Length;
                                    }
                                    else
                                    {
                                        length = element.Value.Length / 2;
                                    }
                                    // The EPC store writes with select 1 from address 2; any other
                                    // store uses select 3 from address 0. Each store has its own
                                    // password mask.
                                    if (element.rfid.Store == "epc")
                                    {
                                        select = 1;
                                        startAddress = 2;
                                        passwordMask = "00100";
                                    }
                                    else
                                    {
                                        select = 3;
                                        startAddress = 0;
                                        passwordMask = "00001";
                                    }
                                    // The old password is sent before the data write and the new
                                    // one after it. A zero-length value skips the write, but the
                                    // element is still counted as handled.
                                    if (!UtilString.IsEmpty(element.rfid.OldPassword))
                                    {
                                        tsplstring = $"RZ0,{passwordMask},\"{element.rfid.OldPassword}\"\r\n";
                                        list.Add(Encoding.Default.GetBytes(tsplstring));
                                    }
                                    if (length > 0)
                                    {
                                        tsplstring = $"RF1,{dataType},{startAddress},{length},{select},\"{element.Value}\"\r\n";
                                        list.Add(Encoding.Default.GetBytes(tsplstring));
                                    }
                                    if (!UtilString.IsEmpty(element.rfid.NewPassword))
                                    {
                                        tsplstring = $"RZ1,{passwordMask},\"{element.rfid.NewPassword}\"\r\n";
                                        list.Add(Encoding.Default.GetBytes(tsplstring));
                                    }
                                    hand = true;
                                }
                                if (!hand)
                                {
                                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                                    graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    // Fallback: the element is drawn with GDI+ into the white
                                    // bitmap, then sent as a graphic.
                                    DrawElement(elements[o], graphics, Job.Layer, true, false);


                                    // A 90- or 270-degree turn swaps the bitmap's width and
                                    // height, so the origin is moved to keep the centre fixed.
                                    // With pw 100, ph 40, px 10 and py 20, the new origin is (10 +
                                    // 50 - 20, 20 + 20 - 50) = (40, -10). A 180-degree turn keeps
                                    // the size, so the origin stays.
                                    if (element.position.Angle == 90)
                                    {
                                        bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                        int x1 = px + pw / 2 - ph / 2;
                                        int y1 = py + ph / 2 - pw / 2;
                                        px = x1;
                                        py = y1;
                                    }
                                    else if (element.position.Angle == 180)
                                    {
                                        bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                    }
                                    else if (element.position.Angle == 270)
                                    {
                                        bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                        int x1 = px + pw / 2 - ph / 2;
                                        int y1 = py + ph / 2 - pw / 2;
                                        px = x1;
                                        py = y1;
                                    }
                                    var bits = BmpToBit(bitmap, true, out int _pw, out int _ph);
                                    // The GW header text, the raw bits and a closing CR LF are
                                    // joined into one array, so the binary data is added to the
                                    // list as-is.
                                    tsplstring = "GW" + px.ToString() + "," + py.ToString() + "," + _pw.ToString() + "," + _ph.ToString() + ",";
                                    byte[] tspl = Encoding.GetEncoding("GBK").GetBytes(tsplstring);
                                    byte[] tspl2 = new byte[tspl.Length + bits.Length + 2];
                                    Array.Copy(tspl, 0, tspl2, 0, tspl.Length);
                                    Array.Copy(bits, 0, tspl2, tspl.Length, bits.Length);
                                    tspl2[tspl2.Length - 2] = 13; //回车 \r
                                    tspl2[tspl2.Length - 1] = 10; //换行 \n
                                    list.Add(tspl2);
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            // A failure in one element is logged by name, and the loop moves on to
                            // the next element of the same label.
                            Log.Error("打印元素 (" + elements[o].Name + " 遇到意外错误，请检查。 )");
                            Log.Error(exc);
                        }
                    }
                    // Each record is printed Copies times in a row; only when the copy count
                    // reaches Copies does page move on to the next record.
                    copy += 1;
                    if (copy >= Job.Copies)
                    {
                        copy = 0;
                        page++;
                    }
                    // After the last record, the closing W1 is appended here and false tells the
                    // caller no labels remain.
                    if (page >= pages)
                    {
                        list.Add(Encoding.GetEncoding("GBK").GetBytes("W1\r\n"));
                        return false;
                    }
                    // Cells fill left to right; when col reaches pageCols the next row begins, and
                    // when row reaches pageRows the sheet is full and the loop ends.
                    col++;
                    if (col == pageCols)
                    {
                        col = 0;
                        row++;
                    }
                    if (row == pageRows)
                    {
                        row = 0;
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                UtilMessage.ShowError(exc);
            }
            list.Add(Encoding.GetEncoding("GBK").GetBytes("W1\r\n"));
            return true;
        }

        /// <summary>
        /// Does nothing when the frame has neither a border width nor a fill colour. Rectangle and
        /// ellipse frames go to their own drawers; any other type is only logged, so nothing is
        /// drawn.
        /// </summary>
        public static void DrawFrame(Graphics g, ElementPosition position, ElementFrame frame)
        {
            if (frame.Width == 0 && frame.FillColor == Color.Empty)
            {
                return;
            }
            if (UtilString.Equals(frame.Type, "rectangle"))
            {
                DrawRectangle(g, position, frame);
                return;
            }
            if (UtilString.Equals(frame.Type, "ellipse"))
            {
                DrawEllipse(g, position, frame);
                return;
            }
            Log.Error("不支持的形状：" + frame.Type);
        }

        #region APDF
        /// <summary>
        /// 绘制PDF边框和填充
        /// </summary>
        /// <param name="g"></param>
        /// <param name="position"></param>
        /// <param name="frame"></param>
        public static void DrawPDFFrame(PdfSharp.Drawing.XGraphics g, ElementPosition position, ElementFrame frame)
        {
            // Same routing as DrawFrame, but with PdfSharp's XGraphics: skip an empty frame, draw
            // rectangle or ellipse, and log any other type.
            if (frame.Width == 0 && frame.FillColor == Color.Empty)
            {
                return;
            }
            if (UtilString.Equals(frame.Type, "rectangle"))
            {
                DrawPDFRectangle(g, position, frame);
                return;
            }
            if (UtilString.Equals(frame.Type, "ellipse"))
            {
                DrawPDFEllipse(g, position, frame);
                return;
            }
            Log.Error("不支持的形状：" + frame.Type);
        }
        #endregion
    }
}
