using System;
using System.Collections.Generic;
using System.Drawing;
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using PdfSharp.Drawing;
using ZXing.OneD;

namespace Dalreza.BradenexBarcode
{
    /// <summary>
    /// ITF-14：13位数字加校验位的交叉25码，两侧留空白区（blankLeft/blankRight，单位为模块宽X），
    /// 可带边框：borderType 为 rectangle 时四周框住，其他非空值为上下两条保护条（border，单位X）。
    /// </summary>
    public class ITF14 : Barcode1D
    {
        /// <summary>补足为13位数字并加校验位；空值、非数字或已满14位的不变</summary>
        public static string Makeup(string value)
        {
            if (value.Length == 0 || value.Length >= 14 || !UtilString.IsNumber(value))
            {
                return value;
            }
            // Example: "12345" becomes "0000000012345", and the check digit makes it 14 digits.
            value = value.PadLeft(13, '0');
            return value + UtilBradenexLabel.GetChecksumEAN(value);
        }

        public static void Draw(Graphics g, string value, int x, int y, int w, int h, Color colorLine, Color colorSpace, string textAlign, string borderType, int border, int blankLeft, int blankRight, int minLineWidthPixel, int MF, bool meet)
        {
            if (value.StartsWith(ERR_FLAG))
            {
                DrawErr(g, x, y, value.Substring(ERR_FLAG.Length));
                return;
            }
            List<Rectangle> borders = Layout(value, x, y, w, h, textAlign, borderType, border, blankLeft, blankRight, minLineWidthPixel, MF, meet, out bool[] code, out Rectangle bars);
            // The bars rectangle already has its alignment and quiet zones applied, so it is drawn
            // left-aligned with no extra offset.
            DrawLine(g, code, bars.X, bars.Y, bars.Width, bars.Height, colorLine, colorSpace, "left", 0, 1, meet);
            borders.ForEach(r => g.FillRectangle(new SolidBrush(colorLine), r));
        }

        public static void Draw(XGraphics g, float dpi, string value, int x, int y, int w, int h, Color colorLine, Color colorSpace, string textAlign, string borderType, int border, int blankLeft, int blankRight, int minLineWidthPixel, int MF, bool meet)
        {
            if (value.StartsWith(ERR_FLAG))
            {
                DrawErr(g, x, y, value.Substring(ERR_FLAG.Length));
                return;
            }
            List<Rectangle> borders = Layout(value, x, y, w, h, textAlign, borderType, border, blankLeft, blankRight, minLineWidthPixel, MF, meet, out bool[] code, out Rectangle bars);
            DrawLine(g, dpi, code, bars.X, bars.Y, bars.Width, bars.Height, colorLine, colorSpace, "left", 0, 1, meet);
            borders.ForEach(r => g.DrawRectangle(new XSolidBrush(GetXColor(colorLine)), GetPDFRect(r, dpi)));
        }

        /// <summary>
        /// 计算条的区域和边框的矩形。模块宽取整像素（meet 时按宽度均分），不足1像素时抛出异常。
        /// </summary>
        private static List<Rectangle> Layout(string value, int x, int y, int w, int h, string textAlign, string borderType, int border, int blankLeft, int blankRight, int minLineWidthPixel, int MF, bool meet, out bool[] code, out Rectangle bars)
        {
            code = new ITFWriter().encode(Makeup(value));
            bool hasBorder = border > 0 && UtilString.NotEmpty(borderType) && !UtilString.Equals(borderType, "none");
            bool frame = hasBorder && UtilString.Equals(borderType, "rectangle");
            int side = frame ? border : 0;
            // Width in modules. A frame adds border modules on both sides. Example: blank 10 +
            // code 100 + blank 10 + 2 * 2 = 124.
            int total = blankLeft + code.Length + blankRight + 2 * side;
            // With meet, the unit is fractional so the barcode fills w exactly. Otherwise it is
            // replaced below by a whole multiple of MF.
            float unit = 1f * w / total;
            if (!meet)
            {
                // Integer division gives the whole pixels per module, divided by MF. Example: w
                // 600, MF 2, total 124 gives 300 / 124 = 2, so unit is 4. MF must be positive.
                int lineWidth = w / MF / total;
                // If minLineWidthPixel is set, it becomes the exact module width, and the layout
                // fails when even that does not fit in w.
                if (lineWidth < Math.Max(1, minLineWidthPixel))
                {
                    throw new Exception(LP.L("条码宽度不足"));
                }
                unit = (minLineWidthPixel > 0 ? minLineWidthPixel : lineWidth) * MF;
            }
            int width = (int)(unit * total);
            // With meet the barcode already spans w, so alignment only matters for the leftover
            // space in fixed-unit mode.
            int left = meet || UtilString.Equals(textAlign, "left") ? x : UtilString.Equals(textAlign, "right") ? x + w - width : x + (w - width) / 2;
            // Border thickness in pixels is the same for all sides. The bars lose 2t of height, so
            // h must exceed 2t.
            int t = hasBorder ? (int)(unit * border) : 0;
            // Example: unit 4, side 2, blankLeft 10 puts the bars at left + 48. The quiet zones
            // stay inside the frame.
            bars = new Rectangle(left + (int)(unit * (side + blankLeft)), y + t, (int)(unit * code.Length), h - 2 * t);
            List<Rectangle> borders = new List<Rectangle>();
            if (hasBorder)
            {
                borders.Add(new Rectangle(left, y, width, t));
                borders.Add(new Rectangle(left, y + h - t, width, t));
                if (frame)
                {
                    // The side bars span the full height and overlap the top and bottom bars at
                    // the corners.
                    borders.Add(new Rectangle(left, y, t, h));
                    borders.Add(new Rectangle(left + width - t, y, t, h));
                }
            }
            return borders;
        }
    }
}
