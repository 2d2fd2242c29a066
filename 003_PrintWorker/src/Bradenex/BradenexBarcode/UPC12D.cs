/*
 * Draws UPC barcodes on a GDI+ Graphics surface or a PdfSharp XGraphics page, choosing UPC-E or
 * UPC-A from the input length. ParseCode normalizes the value to 8 or 12 characters and appends or
 * verifies the check digit. GetBinsE or GetBinsA then builds a boolean module array from the
 * pattern tables, framed by blank margins. GetLineWidth picks an integer module width, and the
 * matching DrawLine and DrawText helpers draw bars and digits on that one module grid, so their
 * index ranges must stay consistent with the array layout. Any exception is passed to DrawErr
 * rather than thrown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Dalreza.BradenexBarcode;
using BradeNex.Framework.Util;
using PdfSharp.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Bradenex.BradenexBarcode
{
    /// <summary>
    /// Stateless: all members are static, and the tables below are read-only.
    /// </summary>
    public class UPC12D : Barcode0D
    {

        /// <summary>
        /// Nine light modules placed at both ends of every module array as blank margin; they count
        /// toward the length GetLineWidth divides by.
        /// </summary>
        private static readonly string CODE_BLANK = "000000000";

        /// <summary>
        /// Seven-module patterns indexed by digit value; GetBinsA uses them for the first six
        /// digits.
        /// </summary>
        private static readonly string[] CODES_L = {"0001101", "0011001", "0010011", "0111101", "0100011", "0110001", "0101111", "0111011", "0110111", "0001011"};

        /// <summary>
        /// Seven-module patterns indexed by digit value; GetBinsA uses them for the last six
        /// digits.
        /// </summary>
        private static readonly string[] CODES_R = {"1110010", "1100110", "1101100", "1000010", "1011100", "1001110", "1010000", "1000100", "1001000", "1110100"};

        /// <summary>
        /// One row per digit value. Column 0 holds the digit as text and is not read; GetBinsE
        /// picks column 1 or 2 as that digit's seven-module pattern.
        /// </summary>
        private static readonly string[,] UPC_E_CODES = {{"0", "0001101", "0100111"}, {"1", "0011001", "0110011"}, {"2", "0010011", "0011011"}, {"3", "0111101", "0100001"}, {"4", "0100011", "0011101"}, {"5", "0110001", "0111001"}, {"6", "0101111", "0000101"}, {"7", "0111011", "0010001"}, {"8", "0110111", "0001001"}, {"9", "0001011", "0010111"}};

        /// <summary>
        /// Indexed by check digit, then digit position 0–5. Each entry, 1 or 2, selects the
        /// UPC_E_CODES column, so the check digit is carried by which patterns are chosen rather
        /// than by bars of its own.
        /// </summary>
        private static readonly int[,] UPC_E_CHECKSUM_CODES = {{2, 2, 2, 1, 1, 1}, {2, 2, 1, 2, 1, 1}, {2, 2, 1, 1, 2, 1}, {2, 2, 1, 1, 1, 2}, {2, 1, 2, 2, 1, 1}, {2, 1, 1, 2, 2, 1}, {2, 1, 1, 1, 2, 2}, {2, 1, 2, 1, 2, 1}, {2, 1, 2, 1, 1, 2}, {2, 1, 1, 2, 1, 2}};
        /// <summary>
        /// Smallest module width GetLineWidth accepts before reporting the area as too narrow.
        /// </summary>
        private const int MIN_LINE_WIDTH = 1;

        /// <summary>
        /// 绘制Alis.Web.Framework2.Barcode.UPC12D条码
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="barcode">要绘制的Alis.Web.Framework2.Barcode.UPC12D的内容</param>
        /// <param name="x">绘制区左上角的坐标x</param>
        /// <param name="y">绘制区左上角的坐标y</param>
        /// <param name="w">整个区域的宽度</param>
        /// <param name="h">整个区域的高度,包括下部文字部分</param>
        /// <param name="textHeight">文字部分的高度</param>
        /// <param name="font">文字的字体</param>
        /// <param name="fontColor">文字的颜色</param>
        /// <param name="textAlign">文字对齐方式</param>
        /// <param name="MF">缩小放大倍数，条码宽度将以这个数值的倍数来计算。MF=1，正常尺寸绘制，MF=2，宽度偏大50%，MF=3，宽度偏大60%</param>
        public static void Draw(Graphics g, string barcode, int x, int y, int w, int h, int textHeight, Font font, Color fontColor, string textAlign,int MF)
        {
            // The symbology is chosen by raw length before any parsing. "12345" has five
            // characters, so it goes to UPC-E, is padded to "1234500", gets a check digit and then
            // fails the leading-zero rule in ParseCode. Inputs longer than 12 go to UPC-A and are
            // cut to 12.
            try
            {
                string mode;
                string upcString;
                bool[] bins;

                // An input of 1 to 8 characters is treated as UPC-E. Empty input and lengths 9 to 11
                // become UPC-A and are padded with zeros before the check digit is added.
                if (barcode.Length <= 8 && barcode.Length > 0)
                {
                    mode = "UPC-E";
                    upcString = ParseCode(barcode, 8);
                    bins = GetBinsE(upcString);
                }
                else
                {
                    mode = "UPC-A";
                    upcString = ParseCode(barcode, 12);
                    bins = GetBinsA(upcString);
                }
                //条码的宽度可能无法被整除。我们计算出一个略小的值，然后绘制出来。
                int lineWidth = GetLineWidth(bins, w / MF) * MF;
                // All bars start at y. Short bars end at the top of the text band, and long bars
                // reach 40% of textHeight into it; e.g. h=100, textHeight=20 gives 80 and 88.
                int lineHeightShort = h - textHeight;
                int lineHeightLong = (int)(h - (textHeight * 0.6f));
                // x0 is the left edge of the module array, while x is kept so the catch reports at
                // the area's corner. Example UPC-A: w=300, MF=1, 113 modules gives lineWidth 2,
                // 226 units wide; "center" gives x0 = x+37, "right" gives x+74, and any other
                // value leaves x0 = x.
                var x0 = x;
                if (UtilString.Equals(textAlign, "right"))
                {
                    x0 = x + (w - lineWidth * bins.Length);
                }
                else if (UtilString.Equals(textAlign, "center"))
                {
                    x0 = x + (w - lineWidth * bins.Length) / 2;
                }

                SolidBrush brush = new SolidBrush(fontColor);
                // Bars and digits each use the helper for the chosen mode, because the two arrays
                // differ in length and guard positions.
                if (UtilString.Equals(mode, "UPC-E"))
                {
                    DrawLineE(g, bins, x0, y, lineWidth, brush, lineHeightShort, lineHeightLong, textAlign);
                    DrawTextE(g, upcString, x0, y + lineHeightShort, h, font, fontColor, lineWidth);
                }
                else
                {
                    DrawLineA(g, bins, x0, y, lineWidth, brush, lineHeightShort, lineHeightLong, textAlign);
                    DrawTextA(g, upcString, x0, y + lineHeightShort, h, font, fontColor, lineWidth);
                }
            }
            catch (Exception ex)
            {
                // Parse errors, checksum errors, width errors, and FormatException from non-digit
                // characters in GetBinsA/GetBinsE all end here.
                DrawErr(g, x, y, ex.Message);
            }
        }

        /// <summary>
        /// 绘制Alis.Web.Framework2.Barcode.UPC12D条码
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="dpi">绘制PDF的精度</param>
        /// <param name="barcode">要绘制的Alis.Web.Framework2.Barcode.UPC12D的内容</param>
        /// <param name="x">绘制区左上角的坐标x</param>
        /// <param name="y">绘制区左上角的坐标y</param>
        /// <param name="w">整个区域的宽度</param>
        /// <param name="h">整个区域的高度,包括下部文字部分</param>
        /// <param name="textHeight">文字部分的高度</param>
        /// <param name="font">文字的字体</param>
        /// <param name="fontColor">文字的颜色</param>
        /// <param name="textAlign">文字对齐方式</param>
        /// <param name="MF">缩小放大倍数，条码宽度将以这个数值的倍数来计算。MF=1，正常尺寸绘制，MF=2，宽度偏大50%，MF=3，宽度偏大60%</param>
        public static void Draw(XGraphics g,float dpi, string barcode, int x, int y, int w, int h, int textHeight, Font font, Color fontColor, string textAlign, int MF)
        {
            // Same flow as the GDI+ overload; only the brush, font and rectangles are converted to
            // PdfSharp types.
            try
            {
                string mode;
                string upcString;
                bool[] bins;

                if (barcode.Length <= 8 && barcode.Length > 0)
                {
                    mode = "UPC-E";
                    upcString = ParseCode(barcode, 8);
                    bins = GetBinsE(upcString);
                }
                else
                {
                    mode = "UPC-A";
                    upcString = ParseCode(barcode, 12);
                    bins = GetBinsA(upcString);
                }
                //条码的宽度可能无法被整除。我们计算出一个略小的值，然后绘制出来。
                int lineWidth = GetLineWidth(bins, w/MF)*MF;
                int lineHeightShort = h - textHeight;
                int lineHeightLong = (int)(h - (textHeight * 0.6f));
                var x0 = x;
                if (UtilString.Equals(textAlign, "right"))
                {
                    x0 = x + (w - lineWidth * bins.Length);
                }
                else if (UtilString.Equals(textAlign, "center"))
                {
                    x0 = x + (w - lineWidth * bins.Length) / 2;
                }

                // The text helpers build their own brush from fontColor, so bars and digits share
                // the color but not the brush object.
                XSolidBrush brush = new XSolidBrush(GetXColor(fontColor));
                if (UtilString.Equals(mode, "UPC-E"))
                {
                    DrawLineE(g, dpi, bins, x0, y, lineWidth, brush, lineHeightShort, lineHeightLong, textAlign);
                    DrawTextE(g, dpi, upcString, x0, y + lineHeightShort, h, font, fontColor, lineWidth);
                }
                else
                {
                    DrawLineA(g,dpi, bins, x0, y, lineWidth, brush, lineHeightShort, lineHeightLong, textAlign);
                    DrawTextA(g,dpi, upcString, x0, y + lineHeightShort, h, font, fontColor, lineWidth);
                }
            }
            catch (Exception ex)
            {
                DrawErr(g, x, y, ex.Message);
            }
        }

        /// <summary>
        /// 绘制条码部分
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="bins">条码部分二进制</param>
        /// <param name="x0">条码部分起始坐标X</param>
        /// <param name="y">条码部分起始坐标Y</param>
        /// <param name="lineWidth">线条宽度</param>
        /// <param name="brush">填充画刷</param>
        /// <param name="lineHeightShort">1对50%的高度</param>
        /// <param name="lineHeightLong">1对65%的高度,</param>
        /// <param name="textAlign">排列对齐</param>
        private static void DrawLineA(Graphics g, bool[] bins, int x0, int y, int lineWidth, Brush brush, int lineHeightShort, int lineHeightLong, string textAlign = "left")
        {
            Rectangle rect = new Rectangle(x0, y, lineWidth, 1);
            for (var i = 0; i < bins.Length; i++)
            {
                if (bins[i])
                {
                    // In the 113-module UPC-A array, indices below 19 cover the 9 blank modules,
                    // the 3-module start guard and the first digit's 7 modules. 54–58 is the
                    // 5-module middle pattern, and 94 onward is the last digit, end guard and
                    // blank. Those are drawn long and the rest short.
                    if (!((i >= 19 && (i < 54 || i >= 59)) && i < 94))
                    {
                        rect.Height = lineHeightLong;
                    }
                    else
                    {
                        rect.Height = lineHeightShort;
                    }
                    g.FillRectangle(brush, rect);
                }
                // The position also advances on light modules, so gaps keep their width.
                rect.X += lineWidth;
            }
        }

        /// <summary>
        /// 绘制条码部分
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="dpi">绘制PDF的精度</param>
        /// <param name="bins">条码部分二进制</param>
        /// <param name="x0">条码部分起始坐标X</param>
        /// <param name="y">条码部分起始坐标Y</param>
        /// <param name="lineWidth">线条宽度</param>
        /// <param name="brush">填充画刷</param>
        /// <param name="lineHeightShort">1对50%的高度</param>
        /// <param name="lineHeightLong">1对65%的高度,</param>
        /// <param name="textAlign">排列对齐</param>
        private static void DrawLineA(XGraphics g, float dpi, bool[] bins, int x0, int y, int lineWidth, XSolidBrush brush, int lineHeightShort, int lineHeightLong, string textAlign = "left")
        {
            Rectangle rect = new Rectangle(x0, y, lineWidth, 1);
            for (var i = 0; i < bins.Length; i++)
            {
                if (bins[i])
                {
                    // Same index rule as the GDI+ overload; each rectangle is converted by
                    // GetPDFRect with dpi before drawing.
                    if (!((i >= 19 && (i < 54 || i >= 59)) && i < 94))
                    {
                        rect.Height = lineHeightLong;
                    }
                    else
                    {
                        rect.Height = lineHeightShort;
                    }
                    g.DrawRectangle(brush, GetPDFRect(rect, dpi));
                }
                rect.X += lineWidth;
            }
        }
        /// <summary>
        /// 绘制字符
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="text">字符内容</param>
        /// <param name="x0">绘制起点X</param>
        /// <param name="y">绘制起点Y</param>
        /// <param name="h">整个字符绘制的区域高度</param>
        /// <param name="font">字体</param>
        /// <param name="fontColor">字体颜色</param>
        /// <param name="lineWidth">线条宽度</param>
        private static void DrawTextA(Graphics g, string text, int x0, int y, int h, Font font, Color fontColor, int lineWidth)
        {
            // Places the 12 characters on DrawLineA's grid: the first is left-aligned in the 19
            // modules before index 19. Characters 2–6 are centered in 7-module cells at 19, 26,
            // 33, 40, 47, and a 5-module jump clears the middle pattern. Characters 7–11 sit at
            // 59, 66, 73, 80, 87, and the last is right-aligned in the 19 modules from 94, ending
            // at 113.
            string[] txt = UtilString.ToArray(text);
            StringFormat format = new StringFormat { LineAlignment = StringAlignment.Near };
            Rectangle rect = new Rectangle(x0, y, lineWidth, h);

            SolidBrush brush = new SolidBrush(fontColor);

            format.Alignment = StringAlignment.Near;
            rect.Width = 19 * lineWidth;
            g.DrawString(txt[0], font, brush, rect, format);

            rect.X += 19*lineWidth;
            format.Alignment = StringAlignment.Center;
            rect.Width = 7*lineWidth;
            for (var i = 1; i < 11; i++)
            {
                g.DrawString(txt[i], font, brush, rect, format);

                if (i == 5)
                {
                    //绘制第6个字符时，要多加5个线宽。
                    rect.X += 5*lineWidth;
                }
                rect.X += 7 * lineWidth;
            }
            format.Alignment = StringAlignment.Far;
            rect.Width = 19*lineWidth;
            g.DrawString(txt[11], font, brush, rect, format);
        }
        /// <summary>
        /// 绘制字符
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="dpi">绘制PDF的精度</param>
        /// <param name="text">字符内容</param>
        /// <param name="x0">绘制起点X</param>
        /// <param name="y">绘制起点Y</param>
        /// <param name="h">整个字符绘制的区域高度</param>
        /// <param name="font">字体</param>
        /// <param name="fontColor">字体颜色</param>
        /// <param name="lineWidth">线条宽度</param>
        private static void DrawTextA(XGraphics g,float dpi, string text, int x0, int y, int h, Font font, Color fontColor, int lineWidth)
        {
            // Same cell arithmetic as the GDI+ overload; each cell is converted by GetPDFRect and
            // the font by GetXFont.
            string[] txt = UtilString.ToArray(text);
            XStringFormat format = new XStringFormat { LineAlignment = XLineAlignment.Near };
            Rectangle rect = new Rectangle(x0, y, lineWidth, h);

            XSolidBrush brush = new XSolidBrush(GetXColor(fontColor));

            format.Alignment = XStringAlignment.Near;
            rect.Width = 19 * lineWidth;
            g.DrawString(txt[0], GetXFont(font), brush, GetPDFRect(rect,dpi), format);

            rect.X += 19 * lineWidth;
            format.Alignment = XStringAlignment.Center;
            rect.Width = 7 * lineWidth;
            for (var i = 1; i < 11; i++)
            {
                g.DrawString(txt[i], GetXFont(font), brush, GetPDFRect(rect, dpi), format);

                if (i == 5)
                {
                    //绘制第6个字符时，要多加5个线宽。
                    rect.X += 5 * lineWidth;
                }
                rect.X += 7 * lineWidth;
            }
            format.Alignment = XStringAlignment.Far;
            rect.Width = 19 * lineWidth;
            g.DrawString(txt[11], GetXFont(font), brush, GetPDFRect(rect, dpi), format);
        }

        /// <summary>
        /// 绘制条码部分
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="bins">条码部分二进制</param>
        /// <param name="x0">条码部分起始坐标X</param>
        /// <param name="y">条码部分起始坐标Y</param>
        /// <param name="lineWidth">线条宽度</param>
        /// <param name="brush">填充画刷</param>
        /// <param name="lineHeightShort">1对50%的高度</param>
        /// <param name="lineHeightLong">1对65%的高度,</param>
        /// <param name="textAlign">排列对齐</param>
        private static void DrawLineE(Graphics g, bool[] bins, int x0, int y, int lineWidth, Brush brush, int lineHeightShort, int lineHeightLong, string textAlign = "left")
        {
            Rectangle rect = new Rectangle(x0, y, lineWidth, 1);
            for (var i = 0; i < bins.Length; i++)
            {
                if (bins[i])
                {
                    // In the 69-module UPC-E array, indices below 12 are the blank margin and
                    // start guard, and 54 onward is the 6-module end pattern plus blank. Those are
                    // long; the six digit patterns at 12–53 are short.
                    if (i < 12 || i >= 54)
                    {
                        rect.Height = lineHeightLong;
                    }
                    else
                    {
                        rect.Height = lineHeightShort;
                    }
                    g.FillRectangle(brush, rect);
                }
                rect.X += lineWidth;
            }
        }

        /// <summary>
        /// 绘制条码部分
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="bins">条码部分二进制</param>
        /// <param name="x0">条码部分起始坐标X</param>
        /// <param name="y">条码部分起始坐标Y</param>
        /// <param name="lineWidth">线条宽度</param>
        /// <param name="brush">填充画刷</param>
        /// <param name="lineHeightShort">1对50%的高度</param>
        /// <param name="lineHeightLong">1对65%的高度,</param>
        /// <param name="textAlign">排列对齐</param>
        private static void DrawLineE(XGraphics g,float dpi, bool[] bins, int x0, int y, int lineWidth, XSolidBrush brush, int lineHeightShort, int lineHeightLong, string textAlign = "left")
        {
            // Same index rule as the GDI+ overload, with rectangles converted through GetPDFRect
            // and dpi.
            Rectangle rect = new Rectangle(x0, y, lineWidth, 1);
            for (var i = 0; i < bins.Length; i++)
            {
                if (bins[i])
                {
                    if (i < 12 || i >= 54)
                    {
                        rect.Height = lineHeightLong;
                    }
                    else
                    {
                        rect.Height = lineHeightShort;
                    }
                    g.DrawRectangle(brush, GetPDFRect(rect, dpi));
                }
                rect.X += lineWidth;
            }
        }

        /// <summary>
        /// 绘制字符
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="text">字符内容</param>
        /// <param name="x0">绘制起点X</param>
        /// <param name="y">绘制起点Y</param>
        /// <param name="h">整个字符绘制的区域高度</param>
        /// <param name="font">字体</param>
        /// <param name="fontColor">字体颜色</param>
        /// <param name="lineWidth">线条宽度</param>
        private static void DrawTextE(Graphics g, string text, int x0, int y, int h, Font font, Color fontColor, int lineWidth)
        {
            // The leading '0' is left-aligned in the first 12 modules, and the six data digits are
            // centered in 7-module cells at 12, 19, …, 47. The check digit is right-aligned in the
            // 15 modules from 54, ending at 69. Neither outer character has bars of its own.
            string[] txt = UtilString.ToArray(text);
            StringFormat format = new StringFormat {LineAlignment = StringAlignment.Near};
            Rectangle rect = new Rectangle(x0, y, lineWidth, h);

            SolidBrush brush = new SolidBrush(fontColor);
            
            format.Alignment = StringAlignment.Near;
            rect.Width = 12 * lineWidth;
            g.DrawString(txt[0], font, brush, rect, format);

            rect.X += 12 * lineWidth;
            format.Alignment = StringAlignment.Center;
            rect.Width = 7 * lineWidth;
            for (var i = 1; i < 7; i++)
            {
                g.DrawString(txt[i], font, brush, rect, format);
                rect.X += 7 * lineWidth;
            }
            format.Alignment = StringAlignment.Far;
            rect.Width = 15 * lineWidth;
            g.DrawString(txt[7], font, brush, rect, format);
        }

        /// <summary>
        /// 绘制字符
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="dpi">绘制PDF的精度</param>
        /// <param name="text">字符内容</param>
        /// <param name="x0">绘制起点X</param>
        /// <param name="y">绘制起点Y</param>
        /// <param name="h">整个字符绘制的区域高度</param>
        /// <param name="font">字体</param>
        /// <param name="fontColor">字体颜色</param>
        /// <param name="lineWidth">线条宽度</param>
        private static void DrawTextE(XGraphics g,float dpi, string text, int x0, int y, int h, Font font, Color fontColor, int lineWidth)
        {
            // Same layout as the GDI+ overload, with each box converted by GetPDFRect.
            string[] txt = UtilString.ToArray(text);
            XStringFormat format = new XStringFormat { LineAlignment = XLineAlignment.Near };
            Rectangle rect = new Rectangle(x0, y, lineWidth, h);
            XSolidBrush brush = new XSolidBrush(GetXColor(fontColor));

            format.Alignment = XStringAlignment.Near;
            rect.Width = 12 * lineWidth;
            g.DrawString(txt[0], GetXFont(font), brush, GetPDFRect(rect,dpi), format);

            rect.X += 12 * lineWidth;
            format.Alignment = XStringAlignment.Center;
            rect.Width = 7 * lineWidth;
            for (var i = 1; i < 7; i++)
            {
                g.DrawString(txt[i], GetXFont(font), brush, GetPDFRect(rect, dpi), format);
                rect.X += 7 * lineWidth;
            }
            format.Alignment = XStringAlignment.Far;
            rect.Width = 15 * lineWidth;
            g.DrawString(txt[7], GetXFont(font), brush, GetPDFRect(rect, dpi), format);
        }

        /// <summary>
        /// 条码内容转换为具体的条码值
        /// </summary>
        /// <param name="upcString"></param>
        /// <param name="len">长度，UPC-A为12，UPC-E为8</param>
        /// <returns></returns>
        private static string ParseCode(string upcString,int len)
        {           
            // Normalizes to exactly len characters. Empty input takes the built-in 12-digit
            // default, fewer than len−1 characters are right-padded with '0', and longer input is
            // cut to the first len. Exactly len−1 characters get a computed check digit; exactly
            // len must already carry the right one. E.g. UPC-A "0123456789" becomes "01234567890"
            // plus GetChecksumEAN's digit.
            if (upcString.Equals(""))
            {
                upcString = "6 39382 00039 3".Replace(" ", "");//默认条码值
            }
            else
            {
                if (upcString.Length < len - 1)
                {
                    upcString = upcString.PadRight(len - 1, '0');
                }
                else if (upcString.Length > len)
                {
                    upcString = upcString.Substring(0, len);
                }
            }

            string checksum;
            if (len == 12)//UPC-A
            {
                // UPC-A uses the EAN check-digit routine over the first 11 characters, and a
                // mismatch on the twelfth throws.
                if (upcString.Length == 11)
                {
                    checksum = Bradenex.VLabel.UtilBradenexLabel.GetChecksumEAN(upcString);//返回checksum是1个字符的
                    upcString += checksum;
                }
                else
                {
                    checksum = Bradenex.VLabel.UtilBradenexLabel.GetChecksumEAN(upcString.Substring(0, 11));
                    if (!upcString.Substring(11, 1).Equals(checksum))
                    {
                        throw new Exception("code checksum error");
                    }
                }
            }
            else if (len == 8)
            {
                // For UPC-E only characters 1–6 feed GetChecksumUpcE, so the leading character
                // does not affect the check digit computed here.
                if (upcString.Length == 7)
                {
                    checksum = Bradenex.VLabel.UtilBradenexLabel.GetChecksumUpcE(upcString.Substring(1, 6));//返回checksum是1个字符的
                    upcString += checksum;
                }
                else
                {
                    checksum = Bradenex.VLabel.UtilBradenexLabel.GetChecksumUpcE(upcString.Substring(1, 6));
                    if (!upcString.Substring(7, 1).Equals(checksum))
                    {
                        throw new Exception("code checksum error");
                    }
                }
            }
            else
            {
                throw new Exception("unsupport upc type");
            }

            //验证条码是不是非0开头的，如果是,就抛出异常
            if (len == 8)
            {
                if (!upcString.StartsWith("0"))
                {
                    throw new Exception("UPC-E的条码值必须是0开头。");
                }
            }
            
            return upcString;
        }

        /// <summary>
        /// 获取UPC-A条码的二进制表示，元素顺序为：左OO/右OO空白(9),左保护L(3),左编码(42),中间保护M(5),右编码(42),右保护L(3),右OO空白(9)
        /// </summary>
        /// <param name="upcString"></param>
        /// <returns></returns>
        private static bool[] GetBinsA(string upcString)
        {
            // Builds the module string 9 + 3 + 6×7 + 5 + 6×7 + 3 + 9 = 113 long, then converts
            // each '1' to true. Each character goes through Convert.ToInt32, so a non-digit throws
            // FormatException, which Draw's catch reports.
            bool[] rtn;

            int code;
            int len;
            string b;
            string[] findCodes = UtilString.ToArray(upcString);
            StringBuilder sb = new StringBuilder();
            sb.Append(CODE_BLANK);//开始位
            sb.Append("101");//起始标志或结束标志
            for (var i = 0; i < 6; i++)
            {
                code = Convert.ToInt32(findCodes[i]);
                sb.Append(CODES_L[code]);
            }
            //中间
            sb.Append("01010");
            for (var i = 6; i < 12; i++)
            {
                code = Convert.ToInt32(findCodes[i]);
                sb.Append(CODES_R[code]);
            }
            //最终位
            sb.Append("101");
            sb.Append(CODE_BLANK); //末位
            //转换成110010101数组
            b = sb.ToString();
            len = b.Length;
            rtn = new bool[len];
            for (var i = 0; i < len; i++)
            {
                rtn[i] = b.Substring(i, 1) == "1";
            }
            return rtn;
        }

        /// <summary>
        /// 获取UPC-E条码的二进制表示，元素顺序为：左OO/右OO空白(9),左保护L(3),左编码(36),右编码(36),右保护L(3),右OO空白(9)
        /// </summary>
        /// <param name="upcString"></param>
        /// <returns></returns>
        private static bool[] GetBinsE(string upcString)
        {
            // Builds 9 + 3 + 6×7 + 6 + 9 = 69 modules from characters 1–6 only. Character 0 (a '0'
            // after ParseCode) is not encoded, and character 7, the check digit, selects the
            // UPC_E_CHECKSUM_CODES row.
            bool[] rtn;

            int check = Convert.ToInt32(upcString.Substring(7, 1));
            int code, len;
            String ab;
            string[] findCodes = UtilString.ToArray(upcString.Substring(1, 6));
            StringBuilder sb = new StringBuilder();

            sb.Append(CODE_BLANK); //开始位
            sb.Append("101");//UPC-E的开始标志固定值(end2beginPattern)
            for (int i = 0; i < 6; i++)
            {
                code = Convert.ToInt32(findCodes[i]);
                sb.Append(UPC_E_CODES[code, UPC_E_CHECKSUM_CODES[check, i]]);
            }
            sb.Append("010101"); //UPC-E的结束标志固定值(middle2endPattern)
            sb.Append(CODE_BLANK); //末位

            //转换成110010101数组
            ab = sb.ToString();
            len = ab.Length;
            rtn = new bool[len];
            // The fixed bound 69 matches the length the appends above produce, so every element of
            // rtn is set.
            for (var i = 0; i < 69; i++)
            {
                rtn[i] = ab.Substring(i, 1) == "1";
            }
            return rtn;            
        }

        /// <summary>
        /// 获取一个字符的宽度（不是指定的条码宽度，尺寸经过缩放，结果1的倍数）
        /// </summary>
        /// <param name="bins">条码</param>
        /// <param name="width">可用宽度（程序内部计算，已经除于1或2或91或3）</param>
        /// <returns></returns>
        private static int GetLineWidth(bool[] bins, int width)
        {
            // Floor of width over module count. width is already divided by MF, and Draw
            // multiplies the result back, so lineWidth is a multiple of MF. E.g. UPC-E, w=150,
            // MF=2: 75 / 69 = 1 gives lineWidth 2; with MF=3, 50 / 69 = 0 and this throws.
            int length = bins.Length;
            var lineWidth = (width - width%length)/length;
            if (lineWidth < MIN_LINE_WIDTH)
            {
                throw new Exception("条码宽度不足");
            }
            return lineWidth;
        }
    }
    
}
