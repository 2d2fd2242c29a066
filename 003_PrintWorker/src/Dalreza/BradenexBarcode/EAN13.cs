/*
 * Draws an EAN-13 barcode from the module array produced by EAN13D.Encode, rendering it with
 * Barcode1D.DrawLine on GDI+ or, with dpi, on a PdfSharp page.
 */
using Bradenex.BradenexBarcode;
using PdfSharp.Drawing;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZXing.Common;
using ZXing.OneD;

namespace Dalreza.BradenexBarcode
{
	public class EAN13 : Barcode1D
	{
		public new static void Draw(Graphics g, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			// Unlike the other one-dimensional classes here, this one encodes through EAN13D
			// rather than a ZXing writer, and the same call serves both overloads.
			bool[] code = EAN13D.Encode(barcode);
			Barcode1D.DrawLine(g, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
		public new static void Draw(XGraphics g, float dpi, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			bool[] code = EAN13D.Encode(barcode);
			Barcode1D.DrawLine(g, dpi, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
	}
}
