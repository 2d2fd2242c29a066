/*
 * Draws an EAN-8 barcode on GDI+ only: ZXing's EAN8Writer encodes the digits into a module array,
 * and Barcode1D.DrawLine renders it with the given colours and alignment.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using ZXing.OneD;

namespace Dalreza.BradenexBarcode
{
	public class EAN8 : Barcode1D
	{
		public new static void Draw(Graphics g, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			OneDimensionalCodeWriter ean8Writer = new EAN8Writer();
			bool[] code = ean8Writer.encode(barcode);
			Barcode1D.DrawLine(g, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
	}
}
