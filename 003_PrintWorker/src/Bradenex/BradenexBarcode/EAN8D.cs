/*
 * Draws an EAN-8 barcode onto either a GDI+ Graphics surface or a PdfSharp XGraphics page, with or
 * without the digits underneath. Both Draw overloads run the same pipeline. ParseCode pads or
 * verifies the input and supplies the check digit. The shared ZXing EAN8Writer turns the eight
 * digits into an array of dark and light modules. GetLineWidth and GetStartPosition fit that array
 * into the w-wide area, then DrawLine paints the bars and DrawEanText lays the digits on the same
 * module grid. The PDF overloads compute in the same integer units and convert each rectangle with
 * GetPDFPosition and dpi just before drawing, and any exception is handed to DrawErr instead of
 * propagating.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using Dalreza.BradenexBarcode;
using BradeNex.Framework.Util;
using PdfSharp.Drawing;
using ZXing.OneD;

namespace Bradenex.BradenexBarcode
{
    /// <summary>
    /// Every member is static; the only state shared between calls is the lazily created encoder
    /// behind the Encoder property.
    /// </summary>
    public class EAN8D:Barcode0D
    {
        /// <summary>
        /// Smallest module width GetLineWidth accepts; an area that cannot give every module at
        /// least this many units is reported as an error.
        /// </summary>
        private const int MIN_LINE_WIDTH = 1;
        private const int MIN_SPACE_WIDTH = 0;
        /// <summary>
        /// Backing field for Encoder; it stays null until the first Draw call and is then reused by
        /// both overloads.
        /// </summary>
        private static EAN8Writer encoder;
        
        /// <summary>
        /// 绘制Alis.Web.Framework2.Barcode.EAN8D条码
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="value">要绘制的Alis.Web.Framework2.Barcode.EAN8D的内容</param>
        /// <param name="x">绘制区左上角的坐标x</param>
        /// <param name="y">绘制区左上角的坐标y</param>
        /// <param name="w">整个区域的宽度</param>
        /// <param name="h">整个区域的高度,包括下部文字部分</param>
        /// <param name="textHeight">文字部分的高度</param>
        /// <param name="font">文字的字体</param>
        /// <param name="fontColor">文字的颜色</param>
        /// <param name="MF">缩小放大倍数，条码宽度将以这个数值的倍数来计算。MF=1，正常尺寸绘制，MF=2，宽度偏大50%，MF=3，宽度偏大60%</param>
        /// <param name="textAlign">文字对齐方式</param>
        /// <param name="isPureBarcode"></param>
        public static void Draw(Graphics g, string value, int x, int y, int w, int h, int textHeight, Font font,Color fontColor,int MF, string textAlign, bool isPureBarcode)
        {
            // Every failure below ends in the catch and is drawn as an error message rather than
            // thrown: an over-long value, a wrong check digit, or an area too narrow for one unit
            // per module.
            try
            {
                var eanString = ParseCode(value);
                bool[] blackWhite = Encoder.encode(eanString);
                //条码的宽度可能无法被整除。我们计算出一个略小的值，然后绘制出来。
                int lineWidth = GetLineWidth(blackWhite, w/MF)*MF;
                // The offset is measured against the full w, not w/MF, so MF changes only the
                // module width and the leftover margin.
                int index = GetStartPosition(w, lineWidth, blackWhite.Length, textAlign);
                // All bars start at y. Short bars stop where the text band begins, and long bars
                // reach 40% of textHeight into it; e.g. h=100, textHeight=20 gives 80 and 88.
                int lineHeightShort = h - textHeight;
                int lineHeightLong = (int)(h - (textHeight * 0.6f));

                // Brush for the bars only; DrawEanText builds its own brush from the same
                // fontColor.
                SolidBrush brush = new SolidBrush(fontColor);

                // From here x is the left edge of the module array, and DrawEanText measures from
                // the same point so digits line up under their bars.
                x += index;
                DrawLine(g, blackWhite, x, y, lineWidth, brush, lineHeightShort, lineHeightLong, MF);
                // isPureBarcode suppresses only the digits; the bar heights still follow the
                // long/short rule.
                if (!isPureBarcode)
                {
                    DrawEanText(g, eanString, x, y + lineHeightShort, h, font, fontColor, lineWidth);
                }
            }
            catch (Exception ex)
            {
                // x is the caller's value unless the failure came after the alignment shift above,
                // in which case it includes that offset.
                DrawErr(g, x, y, ex.Message);
            }
        }

        /// <summary>
        /// 绘制Alis.Web.Framework2.Barcode.EAN8D条码
        /// </summary>
        /// <param name="g">画布</param>
        /// <param name="dpi"></param>
        /// <param name="value">要绘制的Alis.Web.Framework2.Barcode.EAN8D的内容</param>
        /// <param name="x">绘制区左上角的坐标x</param>
        /// <param name="y">绘制区左上角的坐标y</param>
        /// <param name="w">整个区域的宽度</param>
        /// <param name="h">整个区域的高度,包括下部文字部分</param>
        /// <param name="textHeight">文字部分的高度</param>
        /// <param name="font">文字的字体</param>
        /// <param name="fontColor">文字的颜色</param>
        /// <param name="MF">缩小放大倍数，条码宽度将以这个数值的倍数来计算。MF=1，正常尺寸绘制，MF=2，宽度偏大50%，MF=3，宽度偏大60%</param>
        /// <param name="textAlign">文字对齐方式</param>
        /// <param name="isPureBarcode"></param>
        public static void Draw(XGraphics g,float dpi,string value,int x,int y,int w,int h,int textHeight,Font font ,Color fontColor, int MF, string textAlign, bool isPureBarcode)
        {
            // Same flow as the GDI+ overload; only the brush, font and rectangles are converted to
            // PdfSharp types.
            try
            {
                var eanString = ParseCode(value);
                bool[] blackWhite = Encoder.encode(eanString);
                //条码的宽度可能无法被整除。我们计算出一个略小的值，然后绘制出来。
                int lineWidth = GetLineWidth(blackWhite, w/MF)*MF;
                int index = GetStartPosition(w, lineWidth, blackWhite.Length, textAlign);
                int lineHeightShort = h - textHeight;
                int lineHeightLong = (int)(h - (textHeight * 0.6f));
                // The GDI+ color is copied channel by channel, alpha included, into an RGB XColor;
                // this one brush serves both the bars and the digits.
                XSolidBrush brush = new XSolidBrush(new XColor { ColorSpace = XColorSpace.Rgb, R = fontColor.R, G = fontColor.G, B = fontColor.B, A = fontColor.A});
                x += index;
                DrawLine(g, dpi, blackWhite, x, y, lineWidth, brush, lineHeightShort, lineHeightLong, MF);
                if (!isPureBarcode)
                {
                    // The GDI+ Font is converted only when digits are actually drawn.
                    XFont xFont = GetXFont(font);
                    DrawEanText(g, dpi, eanString, x, y + lineHeightShort, h, xFont, brush, lineWidth);
                }
            }
            catch (Exception ex)
            {
                DrawErr(g, x, y, ex.Message);
            }
        }

        /// <summary>
        /// Same long/short rule as the GDI+ overload; rectangles are built in integer units and
        /// each is converted through GetPDFPosition with dpi before it is drawn.
        /// </summary>
        private static void DrawLine(XGraphics g,float dpi, bool[] blackWhite, int x, int y, int lineWidth, XSolidBrush brush, int lineHeightShort, int lineHeightLong, int MF)
        {
            Rectangle rect = new Rectangle(x, y, lineWidth, 1);
            for (var i = 0; i < blackWhite.Length; i++)
            {
                if (blackWhite[i])
                {
                    // Long bars are dark modules at indices 0–2, 31–35 and from 64 on, and all
                    // others are short; these are exactly the columns DrawEanText leaves free (it
                    // starts at 3 and skips 31–35 after the fourth digit).
                    if (!(i >= 3 && (i < 31 || i > 35)) || i > 63)
                    {
                        rect.Height = lineHeightLong;
                    }
                    else
                    {
                        rect.Height = lineHeightShort;
                    }
                    XRect rectnew = new XRect(GetPDFPosition(rect.X,dpi),GetPDFPosition(rect.Y,dpi),GetPDFPosition(rect.Width,dpi),GetPDFPosition(rect.Height,dpi));
                    g.DrawRectangle(brush, rectnew);
                }
                // The position also advances on light modules, so gaps keep their width.
                rect.X += lineWidth;
            }
        }

        /// <summary>
        /// Paints each dark module as a lineWidth-wide rectangle from y downward, choosing the
        /// height by index with the same rule as the PDF overload.
        /// </summary>
        private static void DrawLine(Graphics g, bool[] blackWhite, int x, int y, int lineWidth, SolidBrush brush, int lineHeightShort, int lineHeightLong, int MF)
        {
            Rectangle rect = new Rectangle(x, y, lineWidth, 1);
            for (var i = 0; i < blackWhite.Length; i++)
            {
                if (blackWhite[i])
                {
                    if (!(i >= 3 && (i < 31 || i > 35)) || i > 63)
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
        /// Digits are centered in 7-module cells starting 3 modules in, and after the fourth digit
        /// the origin jumps 5 extra modules; with lineWidth 2 the cells start at x+6, 20, 34, 48,
        /// 72, 86, 100 and 114. txt[0..7] must exist, which ParseCode's eight-character result
        /// provides.
        /// </summary>
        private static void DrawEanText(Graphics g, string text, int x, int y, int h, Font font, Color fontColor, int lineWidth)
        {
            string[] txt = UtilString.ToArray(text);
            StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near };
            // y already points at the text band, and LineAlignment Near puts each digit at the top
            // of its box.
            Rectangle rect = new Rectangle(x, y, 0, h);

            SolidBrush brush = new SolidBrush(fontColor);
            
            rect.Width = 7 * lineWidth;
            rect.X += 3 * lineWidth;
            for (int i = 0; i < 8; i++)
            {
                g.DrawString(txt[i], font, brush, rect, format);
                if (i == 3)
                {
                    rect.X += 5 * lineWidth;
                }
                rect.X += 7*lineWidth;
            }
        }

        /// <summary>
        /// Same cell arithmetic as the GDI+ overload, with each cell converted through
        /// GetPDFPosition and dpi.
        /// </summary>
        private static void DrawEanText(XGraphics g, float dpi, string text, int x, int y, int h, XFont font, XBrush brush, int lineWidth)
        {
            string[] txt = UtilString.ToArray(text);
            XStringFormat format = new XStringFormat { Alignment = XStringAlignment.Center, LineAlignment = XLineAlignment.Near };
            Rectangle rect = new Rectangle(x, y, 0, h);

            rect.Width = 7 * lineWidth;
            rect.X += 3 * lineWidth;
            for (int i = 0; i < 8; i++)
            {
                XRect temrect = new XRect(GetPDFPosition(rect.X,dpi), GetPDFPosition(rect.Y,dpi), GetPDFPosition(rect.Width,dpi), GetPDFPosition(rect.Height,dpi));
                g.DrawString(txt[i], font, brush, temrect, format);
                if (i == 3)
                {
                    rect.X += 5 * lineWidth;
                }
                rect.X += 7 * lineWidth;
            }
        }

        /// <summary>
        /// Creates the EAN8Writer on first access and returns that same instance for every later
        /// call.
        /// </summary>
        private static EAN8Writer Encoder
        {
            get
            {
                if (encoder == null)
                {
                    encoder = new EAN8Writer();
                }
                return encoder;
            }
        }

        /// <summary>
        /// Normalizes to eight characters: empty input takes the built-in default, and fewer than
        /// seven characters are right-padded with '0'. Exactly seven get a computed check digit,
        /// and eight must already end in the correct one. E.g. "123" becomes "1230000" plus
        /// GetChecksumEAN's digit.
        /// </summary>
        private static string ParseCode(string eanString)
        {
            if (eanString.Equals(""))
            {
                // The default has eight characters, so it goes through the same check-digit
                // verification below as any eight-character input.
                eanString = "2123 4569".Replace(" ", "");//默认条码值
            }
            else
            {
                if (eanString.Length < 7)
                {
                    eanString = eanString.PadRight(7, '0');
                }
                else if (eanString.Length > 8)
                {
                    throw new Exception("错误：条码长度超过8位");
                }
            }

            if (eanString.Length == 7)
            {
                eanString += Bradenex.VLabel.UtilBradenexLabel.GetChecksumEAN(eanString);//返回checksum是1个字符的
            }
            else
            {
                String checksum = Bradenex.VLabel.UtilBradenexLabel.GetChecksumEAN(eanString.Substring(0, 7));
                // Only the eighth character is compared against the checksum of the first seven; a
                // mismatch throws with the expected digit, which Draw shows through DrawErr.
                if (!eanString.Substring(7, 1).Equals(checksum))
                {
                    throw new Exception("校验位错误，应该为"+checksum);
                }
            }

            return eanString;
        }

        /// <summary>
        /// Floor of width over module count. E.g. width 200 and 67 modules: 200 % 67 = 66 and (200
        /// − 66) / 67 = 2. The unused units become margin that GetStartPosition places.
        /// </summary>
        private static int GetLineWidth(bool[] blackWhite, int width)
        {
            int length = blackWhite.Length;
            int lineWidth = (width - width%length)/length;
            if (lineWidth < MIN_LINE_WIDTH)
            {
                throw new Exception("The bar code area is too small");
            }
            return lineWidth;
        }

        /// <summary>
        /// Offset of the module array inside the area. "right" puts all leftover units on the left,
        /// and "center" halves them, rounding down. Any other value gives 0. E.g. 200 − 2×67 = 66
        /// leftover gives a center offset of 33.
        /// </summary>
        private static int GetStartPosition(int width, int lineWidth, int len, string textAlign)
        {
            int rtn = 0;
            if (UtilString.Equals(textAlign, "right"))
            {
                rtn = width - lineWidth * len;
            }
            else if (UtilString.Equals(textAlign, "center"))
            {
                rtn = (width - lineWidth * len) / 2;
            }
            return rtn;
        }
    }
}
