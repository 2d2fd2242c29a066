/*
 * Draws a PDF417 symbol onto either a GDI+ Graphics or a PdfSharp XGraphics surface. Both Draw
 * overloads call Encode with half the target height and pass the resulting ByteMatrix to the
 * matching Barcode2D.DrawMatrix overload. If anything throws, they draw the exception message at
 * (x, y) instead. Encode builds the symbol with PDF417_byZ and converts its scaled matrix into a
 * ByteMatrix.
 */
using System;
using ZXing.Common;
using ZXing.QrCode.Internal;
using ZXing.PDF417.Internal;
using ZXing.Common.ReedSolomon;
using System.Drawing;
using PdfSharp.Drawing;

namespace Dalreza.BradenexBarcode
{
    public class BradenexPDF417 : Barcode2D
    {
        public static void Draw(Graphics g, string value, PDF417ErrorCorrectionLevel eclevel, PDF417AspectRatio ratio, int pdf417Col, int x, int y, int w, int h, Color blackColor, Color whiteColor, string textAlign, string verticalAlign, string textPosition, int MF, int minLineWidthPixel)
        {
            int errorCorrectionLevel = (int)eclevel;
            int aspectRatio = (int)ratio;

            try
            {
                // Encode receives half the height through integer division, so h = 41 becomes 20.
                global::ZXing.QrCode.Internal.ByteMatrix matrix = Encode(value, w, h / 2, errorCorrectionLevel, aspectRatio, pdf417Col);

                Barcode2D.DrawMatrix(g, matrix, x, y, w, h, textAlign, verticalAlign, textPosition, "", blackColor, blackColor, "", null, whiteColor, minLineWidthPixel * MF);
            }
            catch (System.Exception ex)
            {
                DrawErr(g, x, y, ex.Message);
            }
        }

        public static void Draw(XGraphics g, float dpi, string value, PDF417ErrorCorrectionLevel eclevel, PDF417AspectRatio ratio, int pdf417Col, int x, int y, int w, int h, Color blackColor, Color whiteColor, string textAlign, string verticalAlign, string textPosition, int MF, int minLineWidthPixel)
        {
            int errorCorrectionLevel = (int)eclevel;
            int aspectRatio = (int)ratio;

            try
            {
                global::ZXing.QrCode.Internal.ByteMatrix matrix = Encode(value, w, h / 2, errorCorrectionLevel, aspectRatio, pdf417Col);

                Barcode2D.DrawMatrix(g, dpi, matrix, x, y, w, h, textAlign, verticalAlign, textPosition, "", blackColor, blackColor, "", null, whiteColor, minLineWidthPixel * MF);
            }
            catch (System.Exception ex)
            {
                DrawErr(g, x, y, ex.Message);
            }
        }

        private static ByteMatrix Encode(string contents, int w, int h, int errorCorrectionLevel, int aspectRatio, int pdf417Col)
        {
            ZXing.PDF417.Internal.PDF417_byZ dw = new ZXing.PDF417.Internal.PDF417_byZ();
            // The larger of the two sizes is always passed first, so a 50 by 120 area is encoded
            // as if it were 120 by 50.
            if (w >= h)
            {
                dw.generateBarcodeLogic(contents, errorCorrectionLevel, w, h, ref aspectRatio, pdf417Col);
            }
            else
            {
                dw.generateBarcodeLogic(contents, errorCorrectionLevel, h, w, ref aspectRatio, pdf417Col);
            }

            // aspectRatio was passed by ref above, so the row scale used here is whatever value
            // generateBarcodeLogic left in it.
            sbyte[][] array = dw.BarcodeMatrix.getScaledMatrix(1, aspectRatio);

            // Reading array[0] requires at least one row; an empty result throws here, and Draw
            // catches it and draws the error.
            int outputHeight = array.Length;
            int outputWidth = array[0].Length;
            ByteMatrix output = new ByteMatrix(outputWidth, outputHeight);

            for (int y = 0; y < outputWidth; y++)
            {
                for (int x = 0; x < outputHeight; x++)
                {
                    // Source rows are flipped vertically, so with 10 rows, row 0 lands in output
                    // row 9; only cells equal to 1 are set.
                    if (array[x][y] == 1)
                    {
                        output.set(y, outputHeight - x - 1, true);
                    }
                }
            }

            return output;
        }
    }
}
