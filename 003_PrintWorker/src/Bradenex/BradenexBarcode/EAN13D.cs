/*
 * Turns a 12- or 13-digit EAN-13 string into a 95-module bar pattern and paints it, with its
 * digits, on either a GDI+ Graphics or a PDFsharp XGraphics. Both Draw overloads run the same
 * steps. ParseCode settles the length and the check digit, and GetBinString builds the module
 * string from CODES. A module width is then derived from w, DrawLine paints the bars and
 * DrawEan13Text places the digits under them. Draw catches any exception and reports it through
 * DrawErr at the barcode position, while Encode returns the same pattern as booleans and lets
 * exceptions reach its caller.
 */
using System;
using System.Drawing;
using System.Text;
using Dalreza.BradenexBarcode;
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using PdfSharp.Drawing;

namespace Bradenex.BradenexBarcode
{
    /// <summary>
    /// EAN13條碼
    /// </summary>
    public class EAN13D : Barcode0D
    {
        /// <summary>
        /// Indexed as CODES[digit, column]: column 0 tells, for each of the six left-half
        /// positions, which pattern column to use when this row's digit leads the code; columns 1
        /// to 3 hold 7-character module patterns, column 3 serving every right-half digit.
        /// </summary>
        private static readonly string[,] CODES = { { "111111", "0001101", "0100111", "1110010" }, { "112122", "0011001", "0110011", "1100110" }, { "112212", "0010011", "0011011", "1101100" }, { "112221", "0111101", "0100001", "1000010" }, { "121122", "0100011", "0011101", "1011100" }, { "122112", "0110001", "0111001", "1001110" }, { "122211", "0101111", "0000101", "1010000" }, { "121212", "0111011", "0010001", "1000100" }, { "121221", "0110111", "0001001", "1001000" }, { "122121", "0001011", "0010111", "1110100" } };
        /// <summary>
        /// Smallest module width allowed by the width calculations; as a height it is only a seed
        /// that DrawLine overwrites before every fill.
        /// </summary>
        private const int MIN_LINE_WIDTH = 1;
        /// <summary>
        /// Extra modules reserved left of the bars for the leading digit: bars start 11 module
        /// widths right of x, so a width is divided into 95 + 11 = 106 modules.
        /// </summary>
        private const int MIN_SPACE_WIDTH = 11;

        /// <summary>Draw</summary>
        /// <param name="g">Graphics</param>
        /// <param name="ean13">EANString6901234567891</param>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="w">width</param>
        /// <param name="h">height</param>
        /// <param name="textHeight">textHeight</param>
        /// <param name="font">font</param>
        /// <param name="colorText"></param>
        /// <param name="colorBarcode"></param>
        /// <param name="textAlign"></param>
        public static void Draw(Graphics g, string ean13,
            int x, int y, int w, int h, int textHeight, Font font,
            Color colorText, Color colorBarcode, string textAlign, int MF, bool isPureBarcode, bool meet)
        {
            // A checksum mismatch, a too-narrow width, a non-digit character or MF of zero
            // (integer division by zero) all throw into the catch below.
            try
            {
                var ean13String = ParseCode(ean13);
                var ean13BinString = GetBinString(ean13String);
                float lineWidth = 0;
                // With meet at high resolution the module width stays fractional and is cut to one
                // decimal: w = 300 gives 300 / 106 = 2.83, then (int)28.3 / 10 = 2.8. Otherwise it
                // is a whole multiple of MF: w = 300, MF = 2 gives 150 / 106 = 1, times 2 = 2.
                if (meet && g.DpiX > 210f)
                {
                    lineWidth = GetMeetLineWidth(ean13BinString, w);
                    lineWidth = (int)(lineWidth * 10) / 10f;
                }
                else
                {
                    lineWidth = GetLineWidth(ean13BinString, w / MF) * MF;
                }
                // Data bars end textHeight above the bottom, while guard bars reach 40% of
                // textHeight further down; h = 100 and textHeight = 20 give 80 and 88, so the
                // guard bars run into the text band.
                int lineHeightShort = h - (textHeight);
                int lineHeightLong = (int)(h - textHeight * 0.6f);
                SolidBrush brush = new SolidBrush(colorBarcode);
                DrawLine(g, ean13BinString, x, y, lineWidth, brush, lineHeightShort, lineHeightLong, MF, meet);
                if (!isPureBarcode)
                {
                    DrawEan13Text(g, ean13String, x, y + lineHeightShort, h, font, colorText, lineWidth, textAlign, meet);
                }
            }
            catch (Exception ex)
            {
                // The error is drawn where the barcode would be instead of being rethrown, so the
                // caller never sees it.
                DrawErr(g, x, y, ex.Message);
            }
        }

        /// <summary>Draw</summary>
        /// <param name="g">Graphics</param>
        /// <param name="ean13">EANString6901234567891</param>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="w">width</param>
        /// <param name="h">height</param>
        /// <param name="textHeight">textHeight</param>
        /// <param name="font">font</param>
        /// <param name="colorText"></param>
        /// <param name="colorBarcode"></param>
        public static void Draw(XGraphics g, float dpi, string ean13,
            int x, int y, int w, int h, int textHeight, Font font,
            Color colorText, Color colorBarcode, int MF, bool isPureBarcode, bool meet)
        {
            // Same steps as the GDI+ overload, but with dpi passed in rather than read from the
            // device, and with no textAlign, so the digits are always placed one per group.
            try
            {
                var ean13String = ParseCode(ean13);
                var ean13BinString = GetBinString(ean13String);
                float lineWidth = 0;
                if (meet && dpi > 210f)
                {
                    lineWidth = GetMeetLineWidth(ean13BinString, w);
                    lineWidth = (int)(lineWidth * 10) / 10f;
                }
                else
                {
                    lineWidth = GetLineWidth(ean13BinString, w / MF) * MF;
                }
                int lineHeightShort = h - (textHeight);
                int lineHeightLong = (int)(h - textHeight * 0.6f);
                XSolidBrush brush = new XSolidBrush(GetXColor(colorBarcode));
                DrawLine(g, dpi, ean13BinString, x, y, lineWidth, brush, lineHeightShort, lineHeightLong, MF, meet);
                if (!isPureBarcode)
                {
                    DrawEan13Text(g, dpi, ean13String, x, y + lineHeightShort, h, font, colorText, lineWidth, meet);
                }
            }
            catch (Exception ex)
            {
                DrawErr(g, x, y, ex.Message);
            }
        }

        /// <summary>
        /// Walks the 95 modules left to right, filling one rectangle per '1'; X advances by
        /// lineWidth for every module, set or not, so fractional widths accumulate rather than
        /// being rounded per bar.
        /// </summary>
        private static void DrawLine(Graphics g, string ean13BinString, int x, int y, float lineWidth, SolidBrush brush, int lineHeightShort, int lineHeightLong, int MF, bool meet)
        {
            var ean13Array = UtilString.ToArray(ean13BinString);
            if (meet && g.DpiX < 210f)
            {
                lineWidth = (int)lineWidth;
            }
            RectangleF barFrame = new RectangleF(x + (int)(lineWidth * 11), y, lineWidth, MIN_LINE_WIDTH);
            for (var i = 0; i < ean13Array.Length; i++)
            {
                if (ean13Array[i].Equals("1"))
                {
                    // Indexes 0-2, 45-49 and 92-94 are the start, centre and end guards of the 3 +
                    // 42 + 5 + 42 + 3 layout from GetBinString; they get the long height, and
                    // every data module gets the short one.
                    if (!(i >= 3 && (i < 45 || i > 49)) || (i > 91))
                    {
                        barFrame.Height = lineHeightLong;
                    }
                    else
                    {
                        barFrame.Height = lineHeightShort;
                    }
                    g.FillRectangle(brush, barFrame);
                }
                barFrame.X += lineWidth;
            }
        }

        private static void DrawLine(XGraphics g, float dpi, string ean13BinString, int x, int y, float lineWidth, XSolidBrush brush, int lineHeightShort, int lineHeightLong, int MF, bool meet)
        {
            var ean13Array = UtilString.ToArray(ean13BinString);
            if (meet && dpi < 210f)
            {
                lineWidth = (int)lineWidth;
            }
            RectangleF barFrame = new RectangleF(x + (int)(lineWidth * 11), y, lineWidth, MIN_LINE_WIDTH);
            for (var i = 0; i < ean13Array.Length; i++)
            {
                if (ean13Array[i].Equals("1"))
                {
                    if (!(i >= 3 && (i < 45 || i > 49)) || (i > 91))
                    {
                        barFrame.Height = lineHeightLong;
                    }
                    else
                    {
                        barFrame.Height = lineHeightShort;
                    }
                    // Each bar is built in the same coordinates as the GDI+ version and passed
                    // through GetPDFRect with dpi before drawing.
                    g.DrawRectangle(brush, GetPDFRect(barFrame, dpi));
                }
                barFrame.X += lineWidth;
            }
        }

        /// <summary>
        /// The leading digit is centred in the 11-module strip left of the bars; the other twelve
        /// go either in two centred groups (compact) or one per 7-module frame.
        /// </summary>
        private static void DrawEan13Text(Graphics g, string text, int x, int y, int h, Font font, Color fontColor, float lineWidth, string textAlign, bool meet)
        {
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Near;
            if (meet && g.DpiX < 210f)
            {
                lineWidth = (int)lineWidth;
            }
            RectangleF textFrame = new RectangleF(x, y, 11 * lineWidth, h);
            SolidBrush brush = new SolidBrush(fontColor);
            g.DrawString(text.Substring(0, 1), font, brush, textFrame, format);
            if (UtilString.Equals(textAlign, "compact"))
            {
                format.Alignment = StringAlignment.Center;
                // 36 modules from x is the centre of the left half; adding 46 reaches the centre
                // of the right half.
                var textFrameX = x + 36 * lineWidth;
                g.DrawString(text.Substring(1, 6), font, brush, new PointF(textFrameX, y), format);
                textFrameX += 46 * lineWidth;
                g.DrawString(text.Substring(7), font, brush, new PointF(textFrameX, y), format);
            }
            else
            {
                var ean13Array = UtilString.ToArray(text);
                // Frames are 7 modules wide, the first starting 15 modules from x, with 4 more
                // skipped after the sixth digit for the centre guard: lineWidth = 2, x = 0 puts
                // digit 1 at 30 and digit 7 at 30 + 6 * 14 + 8 = 122, module 61.
                textFrame.Width = 7 * lineWidth;
                textFrame.X += 15 * lineWidth;
                for (var i = 1; i < 13; i++)
                {
                    g.DrawString(ean13Array[i], font, brush, textFrame, format);
                    if (i == 6)
                    {
                        textFrame.X += 4 * lineWidth;
                    }
                    textFrame.X += 7 * lineWidth;
                }
            }
        }

        private static void DrawEan13Text(XGraphics g, float dpi, string text, int x, int y, int h, Font font, Color fontColor, float lineWidth, bool meet)
        {
            var ean13Array = UtilString.ToArray(text);
            XStringFormat format = new XStringFormat();
            format.Alignment = XStringAlignment.Center;
            format.LineAlignment = XLineAlignment.Near;
            if (meet && dpi < 210f)
            {
                lineWidth = (int)lineWidth;
            }
            RectangleF textFrame = new RectangleF(x, y, 11 * lineWidth, h);
            XSolidBrush brush = new XSolidBrush(GetXColor(fontColor));
            g.DrawString(ean13Array[0], GetXFont(font), brush, GetPDFRect(textFrame, dpi), format);
            textFrame.Width = 7 * lineWidth;
            textFrame.X += 15 * lineWidth;
            for (var i = 1; i < 13; i++)
            {
                g.DrawString(ean13Array[i], GetXFont(font), brush, GetPDFRect(textFrame, dpi), format);
                if (i == 6)
                {
                    textFrame.X += 4 * lineWidth;
                }
                textFrame.X += 7 * lineWidth;
            }
        }

        /// <summary>
        /// Empty input becomes a sample code. Input shorter than 12 is padded with trailing zeros
        /// ("123" becomes "123000000000"), and input longer than 13 is cut to 13. Null throws at
        /// Equals.
        /// </summary>
        private static string ParseCode(string eanString)
        {
            //Case if eanNumber is empty use demonstrative eanNumber.
            if (eanString.Equals(""))
            {
                eanString = "6 901234 567892".Replace(" ", "");
            }
            else
            {
                if (eanString.Length < 12)
                {
                    eanString = eanString.PadRight(12, '0');
                }
                else if (eanString.Length > 13)
                {
                    eanString = eanString.Substring(0, 13);
                }
            }

            //check digital
            if (eanString.Length == 12)
            {
                // A 12-character code gets its check digit appended, so padded input always
                // passes.
                eanString += UtilBradenexLabel.GetChecksumEAN(eanString);
            }
            else
            {
                // A 13-character code must already carry the check digit computed from its first
                // 12 characters, or it is rejected.
                if (!eanString.Substring(12, 1).Equals(UtilBradenexLabel.GetChecksumEAN(eanString.Substring(0, 12))))
                {
                    throw new Exception("code checksum error");
                }
            }
            return eanString;
        }

        /// <summary>
        /// Builds the 95-character string: 101, six left digits, 01010, six right digits, 101. The
        /// leading digit gets no bars of its own; it only picks the CODES row whose column 0 sets
        /// the left-half pattern columns.
        /// </summary>
        private static string GetBinString(string ean13String)
        {
            int cur;
            int y;// 以哪個碼表開始
            int front = Convert.ToInt32(ean13String.Substring(0, 1));
            var array1 = UtilString.ToArray(ean13String.Substring(1));
            var array2 = UtilString.ToArray(CODES[front, 0]);
            StringBuilder result = new StringBuilder();
            result.Append("101");
            for (var i = 0; i < 6; i++)
            {
                // Row is the digit being encoded and column comes from the leading digit's entry
                // for this position; Convert.ToInt32 throws FormatException on a non-digit.
                y = Convert.ToInt32(array1[i]);
                cur = Convert.ToInt32(array2[i]);
                result.Append(CODES[y, cur]);
            }

            result.Append("01010");

            for (var i = 6; i < 12; i++)
            {
                y = Convert.ToInt32(array1[i]);
                result.Append(CODES[y, 3]);
            }

            result.Append("101");
            return result.ToString();
        }

        /// <summary>Encode</summary>
        /// <param name="ean13String">ean13String</param>
        /// <returns>bool[] : 95bit, 1=true, 0=false</returns>
        public static bool[] Encode(string ean13String)
        {
            // Nothing is caught here; index i of the 95-element result is true where module i is a
            // bar.
            ean13String = ParseCode(ean13String);
            string _s = GetBinString(ean13String);
            char[] _c = _s.ToCharArray();
            bool[] result = new bool[_c.Length];
            for (var i = 0; i < _s.Length; i++)
            {
                result[i] = (_c[i] == '1');
            }
            return result;
        }

        /// <summary>
        /// 計算出本條碼內涵所需的線條寬度（像素）
        /// </summary>
        /// <param name="ean13BinString">二進制字串</param>
        /// <param name="width">條碼寬度（像素）</param>
        /// <returns>條寬（像素數）</returns>
        private static int GetLineWidth(string ean13BinString, int width)
        {
            // width - width % binLength is the largest multiple of 106 not above width, so 250
            // gives 212 / 106 = 2, and any width below 106 gives 0 and throws.
            int binLength = MIN_SPACE_WIDTH + ean13BinString.Length;
            int num = (width - (width % binLength)) / binLength;
            if (num < MIN_LINE_WIDTH)
            {
                throw new Exception("条码宽度不足");
            }
            return num;
        }

        /// <summary>
        /// 計算出本條碼內涵所需的線條寬度（像素）
        /// </summary>
        /// <param name="ean13BinString"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private static float GetMeetLineWidth(string ean13BinString, int width)
        {
            // 300 gives 2.83, and widths below 106 give less than 1 and throw; the GDI+ and PDF
            // Draw paths then truncate the result to one decimal.
            int binLength = MIN_SPACE_WIDTH + ean13BinString.Length;
            float num = (float)width / (float)binLength;
            if (num < MIN_LINE_WIDTH)
            {
                throw new Exception("条码宽度不足");
            }
            return num;
        }
    }
}
