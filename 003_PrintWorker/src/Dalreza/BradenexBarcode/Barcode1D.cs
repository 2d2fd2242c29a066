/*
 * Draws a one-dimensional barcode from an array of dark and light modules, such as the one Code128
 * gets from ZXing, onto a GDI+ Graphics surface or a PdfSharp XGraphics page. Each DrawLine first
 * settles the module width. In meet mode it splits w evenly as a float; otherwise GetLineWidth
 * works out a whole-pixel width that must reach a minimum. DrawLine then places the bars by the
 * alignment, collapses the array into runs of equal modules and fills every second run with the
 * line colour. The two GetLineWidth overloads differ when space is short: the Graphics one throws,
 * and the XGraphics one writes a red notice and returns -1.
 */
using System;
using System.Drawing;
using BradeNex.Framework.Util;
using PdfSharp.Drawing;

namespace Dalreza.BradenexBarcode {
    /// <summary>
    /// 1D barcode image provider
    /// </summary>
    public class Barcode1D : Barcode0D {
        // consts
        private const Int32 MIN_LINE_WIDTH = 1;
        private const Int32 MIN_SPACE_WIDTH = 0;

        /// <summary>
        /// Draw a barcode with a known pixel array.
        /// </summary>
        /// <param name="g">The Graphics intance.</param>
        /// <param name="blackWhite">A blacnWhite array.</param>
        /// <param name="x">The upper-left point x.</param>
        /// <param name="y">The upper-left point y.</param>
        /// <param name="w">The rect width.</param>
        /// <param name="h">The rect height.</param>
        /// <param name="colorLine">The line color.</param>
        /// <param name="colorSpace">The space color.</param>
        /// <param name="textAlign">The horizontal layout mode/Align mode.</param>
        /// <param name="minLineWidthPixel">The minimum width of line.MIL as unit</param>
        /// <param name="MF">MF > 1 then use more pixels to draw image, then shrink.</param>
        /// <param name="meet">信息是否饱满编码</param>
        protected static void DrawLine(Graphics g, Boolean[] blackWhite, Int32 x, Int32 y, Int32 w, Int32 h, Color colorLine, Color colorSpace, String textAlign, Int32 minLineWidthPixel, Int32 MF, bool meet ) {
            int num;
            int lineWidth = 0;
            int xBeging;
            float floatLine = 0;
            var brushLine = new SolidBrush(colorLine);
            var brushSpace = new SolidBrush(colorSpace);

            num = blackWhite.Length;
            // In meet mode the whole width w is shared out among the modules as a fractional
            // width, so the bars fill the box exactly; w = 300 with 95 modules gives floatLine ≈
            // 3.158. floatLine is zero or less only when w is, and then nothing is drawn.
            if (meet) 
            { 
                floatLine = 1.0F * w / num;              
                if (floatLine <= 0) return;//超长
            }
            else
            {
                //是否超长，宽度足够
                lineWidth = GetLineWidth(g, w / MF, h / MF, num, minLineWidthPixel) * MF;
                if (lineWidth <= 0) return;//超长
            }


            //线条横向位置
            if (meet) { xBeging = x; }
            else if (UtilString.Equals(textAlign, "right")) { xBeging = x + w - lineWidth * num; }
            else if (UtilString.Equals(textAlign, "left")) { xBeging = x; }
            else { xBeging = x + (w - lineWidth * num) / 2; }

            var rect = meet ? new Rectangle(x + xBeging, y, Convert.ToInt32(floatLine), h) : new Rectangle(x + xBeging, y, lineWidth, h);

            // Collapses the modules into runs of equal colour: lenArray[k] is the length of run k
            // and max ends as the index of the last run. For [true, true, false, true] this gives
            // lenArray = {2, 1, 1} and max = 2.
            int[] lenArray = new int[num];
            int max = 0;
            Boolean color = false;
            for (int i = 0; i < num; i++) {
                if (i == 0) {
                    color = blackWhite[i];
                    lenArray[max] = 1;
                    continue;
                }
                if (blackWhite[i] == color) lenArray[max]++;
                else {
                    max++;
                    color = blackWhite[i];
                    lenArray[max] = 1;
                }
            }
            int sum = 0;
            //线条宽度
            int xEnding = 0;
            // Only even-numbered runs are filled with brushLine; odd runs keep whatever background
            // is already there. The output is therefore right only when run 0 is a dark module.
            // sum counts the modules passed so far, and xEnding is where the next run starts.
            for (int i = 0; i <= max; i++) {
                sum += lenArray[i];
                // draw black lines
                if (i % 2 == 0) {
                    var drawWidth = lineWidth * lenArray[i];
                    if (meet) drawWidth = Convert.ToInt32(floatLine * lenArray[i]);
                    rect = new Rectangle(xEnding + xBeging, y, drawWidth, h);
                    g.FillRectangle(brushLine, rect);
                }
                // In meet mode the next start is rounded from the running total instead of by
                // adding rounded widths, so rounding errors do not add up. For example, floatLine
                // = 3.158 and sum = 5 give Convert.ToInt32(15.79) = 16.
                if (meet) xEnding = Convert.ToInt32(sum * floatLine);
                else xEnding = sum * lineWidth;
            }
        }

        /// <summary>
        /// PDF counterpart of the Graphics overload, with the same sizing, alignment and run logic.
        /// Rectangles are built in pixels and passed with dpi through Barcode0D.GetPDFRect before
        /// PdfSharp fills them.
        /// </summary>
        protected static void DrawLine(XGraphics g, float dpi, Boolean[] blackWhite, Int32 x, Int32 y, Int32 w, Int32 h, Color colorLine, Color colorSpace, String textAlign, Int32 minLineWidthPixel, Int32 MF, bool meet)
        {
            int num;
            int lineWidth = 0;
            int xBeging;
            float floatLine = 0;
            // PdfSharp needs its own XColor, so the GDI+ line colour is copied channel by channel,
            // alpha included.
            XSolidBrush brushLine = new XSolidBrush(new XColor() { ColorSpace = XColorSpace.Rgb, R = colorLine.R, G = colorLine.G, B = colorLine.B, A = colorLine.A});

            SolidBrush brushSpace = new SolidBrush(colorSpace);

            num = blackWhite.Length;
            if (meet)
            {
                floatLine = 1.0F * w / num;
                if (floatLine <= 0) return;//超长
            }
            else
            {
                //是否超长，宽度足够
                lineWidth = GetLineWidth(g, w / MF, h / MF, num, minLineWidthPixel) * MF;
                if (lineWidth <= 0) return;//超长
            }


            //线条横向位置
            if (meet) { xBeging = x; }
            else if (UtilString.Equals(textAlign, "right")) { xBeging = x + w - lineWidth * num; }
            else if (UtilString.Equals(textAlign, "left")) { xBeging = x; }
            else { xBeging = x + (w - lineWidth * num) / 2; }

            var rect = meet ? new Rectangle(x + xBeging, y, Convert.ToInt32(floatLine), h) : new Rectangle(x + xBeging, y, lineWidth, h);

            int[] lenArray = new int[num];
            int max = 0;
            Boolean color = false;
            for (int i = 0; i < num; i++)
            {
                if (i == 0)
                {
                    color = blackWhite[i];
                    lenArray[max] = 1;
                    continue;
                }
                if (blackWhite[i] == color) lenArray[max]++;
                else
                {
                    max++;
                    color = blackWhite[i];
                    lenArray[max] = 1;
                }
            }
            int sum = 0;
            //线条宽度
            int xEnding = 0;
            for (int i = 0; i <= max; i++)
            {
                sum += lenArray[i];
                // draw black lines
                if (i % 2 == 0)
                {
                    var drawWidth = lineWidth * lenArray[i];
                    if (meet) drawWidth = Convert.ToInt32(floatLine * lenArray[i]);
                    rect = new Rectangle(xEnding + xBeging, y, drawWidth, h);
                    // XGraphics.DrawRectangle with only a brush fills the rectangle without an
                    // outline.
                    g.DrawRectangle(brushLine, Barcode0D.GetPDFRect(rect, dpi));
                }
                if (meet) xEnding = Convert.ToInt32(sum * floatLine);
                else xEnding = sum * lineWidth;
            }
        }

        /// <summary>
        /// 计算基本线条宽度
        /// 如果不够，抛出异常。
        /// </summary>
        /// <param name="g"></param>
        /// <param name="width">绘制矩形宽度</param>
        /// <param name="height">绘制矩形高度</param>
        /// <param name="lineCount">总的线条数</param>
        /// <param name="fixedMil">固定宽度</param>
        /// <returns></returns>
        private static Int32 GetLineWidth(Graphics g, Int32 width, Int32 height, Int32 lineCount, Int32 fixedMil)
        {
            int w;
            int lineWidth;

            // A requested fixed width is also the minimum, so the computed width must reach
            // fixedMil.
            int MpixelWidth = fixedMil > 0 ? fixedMil : MIN_LINE_WIDTH; ;//最小宽度：1条宽度线，1空白区

            w = width;
            // Whole pixels per module, the same as width / lineCount in integer division: width
            // 300 with 95 modules gives (300 − 15) / 95 = 3.
            lineWidth = (w - w % lineCount) / lineCount;
            //如小于当前分辨率的最小宽度，则提示宽度不足
            System.Console.WriteLine("widthLine = " + lineWidth);
            // With fixedMil = 4 in that example, 3 < 4 and the width is rejected; with fixedMil =
            // 0 the limit is MIN_LINE_WIDTH.
            if (lineWidth < MpixelWidth)
            {
                string TEXT = LP.L("条码宽度不足");
                int fontSize = Math.Min(Math.Min(width / (TEXT.Length + 1), height), 120);
                // The exception travels up to the caller; Code128.Draw catches it and shows its
                // message through DrawErr.
                throw new Exception("条码宽度不足");//不够的话，则进行错误处理
            }
            // A fixed width replaces the computed one even when more room is available. Width 300,
            // 95 modules and fixedMil = 2 return 2, not 3, so the bars take 190 pixels and
            // alignment places the rest.
            if (fixedMil > 0) lineWidth = fixedMil;
            return lineWidth;
        }
        /// <summary>
        /// XGraphics twin of the overload above; it reports lack of space by its return value
        /// instead of an exception.
        /// </summary>
        private static Int32 GetLineWidth(XGraphics g, Int32 width, Int32 height, Int32 lineCount, Int32 fixedMil)
        {
            int w;
            int lineWidth;

            int MpixelWidth = fixedMil > 0 ? fixedMil : MIN_LINE_WIDTH; ;//最小宽度：1条宽度线，1空白区

            w = width;
            lineWidth = (w - w % lineCount) / lineCount;
            //如小于当前分辨率的最小宽度，则提示宽度不足
            if (lineWidth < MpixelWidth)
            {
                string TEXT = "宽度不足";
                // Notice size is width divided by the text length plus one, capped by height and
                // by 120; width 200 gives 200 / 5 = 40.
                int fontSize = Math.Min(Math.Min(width / (TEXT.Length+1), height), 120);
                // The notice is written at the page origin (0, 0), not at the barcode position.
                g.DrawString(TEXT, new XFont("黑体", fontSize), XBrushes.Red, 0, 0);
                return -1;//不够的话，则进行错误处理
            }
            if (fixedMil > 0) lineWidth = fixedMil;
            return lineWidth;
        }

    }
}
