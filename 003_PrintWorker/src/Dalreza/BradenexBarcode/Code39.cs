/*
 * Draws a Code 39 barcode. ZXing's Code39Writer turns the text into an array of bar and space
 * modules, and Barcode1D.DrawLine renders it on GDI+ or, in the dpi overload, on a PdfSharp page.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using ZXing.OneD;
using PdfSharp.Drawing;

namespace Dalreza.BradenexBarcode
{
	public class Code39 : Barcode1D
	{
		public new static void Draw(Graphics g, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			Code39Writer code39Writer = new Code39Writer();
			// Writer exceptions for characters Code 39 cannot encode are not caught here and reach
			// the caller.
			bool[] code = code39Writer.encode(barcode);
			Barcode1D.DrawLine(g, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}

		public new static void Draw(XGraphics g, float dpi, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			Code39Writer code39Writer = new Code39Writer();
			bool[] code = code39Writer.encode(barcode);
			Barcode1D.DrawLine(g, dpi, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
	}
}
