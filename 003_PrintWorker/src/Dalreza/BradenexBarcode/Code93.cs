/*
 * Draws a Code 93 barcode. ZXing's Code93Writer encodes the text into a boolean module array, and
 * Barcode1D.DrawLine renders it on GDI+ or, with dpi, on a PdfSharp page.
 */
using PdfSharp.Drawing;
using System.Drawing;
using ZXing.OneD;

namespace Dalreza.BradenexBarcode
{
	public class Code93 : Barcode1D
	{
		public new static void Draw(Graphics g, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			Code93Writer code93Writer = new Code93Writer();
			// Sizing, colours and alignment are left entirely to DrawLine, and encoding exceptions
			// are not caught here.
			bool[] code = code93Writer.encode(barcode);
			Barcode1D.DrawLine(g, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
		public new static void Draw(XGraphics g, float dpi, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			Code93Writer code93Writer = new Code93Writer();
			bool[] code = code93Writer.encode(barcode);
			Barcode1D.DrawLine(g, dpi, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
	}
}
