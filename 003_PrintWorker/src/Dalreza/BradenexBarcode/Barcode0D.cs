using System.Drawing;
using BradeNex.Framework.Entity;
using PdfSharp.Drawing;

namespace Dalreza.BradenexBarcode
{
    /// <summary>
    /// 条码绘制的基类：错误提示，以及像素到PDF坐标、颜色、字体的换算。
    /// </summary>
    public class Barcode0D
    {
        /// <summary>条码内容带此前缀时，其后是错误信息，绘制错误信息而不绘制条码</summary>
        public const string ERR_FLAG = "BRADENEX_BARCOE_ERROR: ";

        public static Font FONT_ERROR = new Font("黑体", 9f);

        protected static LangPack LP = LangPack.GetLangPack();

        public static void DrawErr(Graphics g, int x, int y, string msg)
        {
            g.DrawString(msg, FONT_ERROR, Brushes.Red, x, y);
        }

        public static void DrawErr(XGraphics g, int x, int y, string msg)
        {
            // PDFsharp places text by its baseline, while GDI+ places it by its top-left, so the
            // font size is added to push the text down to about the same spot.
            g.DrawString(msg, GetXFont(FONT_ERROR), XBrushes.Red, x, y + FONT_ERROR.Size);
        }

        public static XColor GetXColor(Color color)
        {
            return XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static XFont GetXFont(Font font)
        {
            // The cast works because FontStyle and XFontStyleEx use the same bit values.
            // SizeInPoints is used because PDF units are already points.
            return new XFont(font.Name, font.SizeInPoints, (XFontStyleEx)font.Style);
        }

        /// <summary>dpi下的像素换算为PDF的点（1/72英寸）</summary>
        public static double GetPDFPosition(float px, float dpi)
        {
            return px * 72.0 / dpi;
        }

        public static XRect GetPDFRect(RectangleF rect, float dpi)
        {
            return new XRect(GetPDFPosition(rect.X, dpi), GetPDFPosition(rect.Y, dpi), GetPDFPosition(rect.Width, dpi), GetPDFPosition(rect.Height, dpi));
        }
    }
}
