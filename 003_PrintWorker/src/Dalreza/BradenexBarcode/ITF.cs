/*
 * Draws an interleaved 2 of 5 (ITF) barcode with ZXing's ITFWriter and Barcode1D.DrawLine, on GDI+
 * or, with dpi, on a PdfSharp page.
 */
using Bradenex.VLabel;
using PdfSharp.Drawing;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZXing.Common;
using ZXing.OneD;

namespace Dalreza.BradenexBarcode
{
	public class ITF : Barcode1D
	{
		public new static void Draw(Graphics g, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			// ITF encodes digits in pairs, so odd-length input is extended with the result of
			// UtilBradenexLabel.GetChecksumEAN before encoding; even-length input is encoded
			// unchanged.
			bool isOddLength = barcode.Length % 2 != 0;
			if (isOddLength)
			{
				barcode += UtilBradenexLabel.GetChecksumEAN(barcode);
			}
			ITFWriter itfWriter = new ITFWriter();
			bool[] code = itfWriter.encode(barcode);
			Barcode1D.DrawLine(g, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
		public new static void Draw(XGraphics g, float dpi, string barcode, int x, int y, int width, int height, System.Drawing.Color colorLine, System.Drawing.Color colorSpace, string textAlign, int minLineWidthPixel, int MF, bool meet)
		{
			// Same odd-length padding as the GDI+ overload, so both outputs encode the same
			// digits.
			bool isOddLength = barcode.Length % 2 != 0;
			if (isOddLength)
			{
				barcode += UtilBradenexLabel.GetChecksumEAN(barcode);
			}
			ITFWriter itfWriter = new ITFWriter();
			bool[] code = itfWriter.encode(barcode);
			Barcode1D.DrawLine(g, dpi, code, x, y, width, height, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
		}
	}
}
