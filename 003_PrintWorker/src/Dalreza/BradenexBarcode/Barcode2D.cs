/*
 * Renders a ZXing ByteMatrix, such as a QR symbol, as a grid of square modules on a GDI+ Graphics
 * or a PdfSharp XGraphics. Each of the three drawing methods works out one module size from the
 * target box and the matrix dimensions. It then places the symbol inside the box according to the
 * alignment strings, walks every cell row by row and fills the dark ones. Colouring depends on
 * colorType: a single brush, a gradient whose stops GetSingleColorList builds before the loop, or
 * a background image drawn first with light modules painted over it. The methods keep no shared
 * state, and each returns the module size it used.
 */
using Bradenex.VLabel;
using PdfSharp.Drawing;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using ZXing;
using ZXing.Common;
using ZXing.QrCode.Internal;

namespace Dalreza.BradenexBarcode
{
    /// <summary>
    /// Static drawing helpers for 2D matrix symbols, inherited by BradenexQRCode; colour and PDF
    /// rectangle conversion come from Barcode0D.
    /// </summary>
    public class Barcode2D : Barcode0D
    {
        /// <summary>
        /// Whole-pixel GDI+ renderer. The module size is a whole number of pixels, so the symbol
        /// may be smaller than the box, and the alignment rules place it within the leftover space.
        /// x, y, w and h give the target box, and a positive minLineWidthPixel replaces the
        /// computed module size. Returns that module size as a float.
        /// </summary>
        public static float DrawMatrix(Graphics g, ByteMatrix matrix, int x, int y, int w, int h, string textAlign, string verticalAlign, string textPosition, string colorType, Color blackColor, Color blackColor1, string colorMode, ElementImage elImage, Color whiteColor, int minLineWidthPixel)
        {
            int tAlignX = 0;
            int tAlignY = 0;
            // Largest whole module width that fits; subtracting the remainder makes the division
            // exact, e.g. w = 103 over 25 columns gives (103 - 3) / 25 = 4.
            int nw = (w - (w % matrix.Width)) / matrix.Width;
            int nh = (h - (h % matrix.Height)) / matrix.Height;

            // Modules stay square, so the tighter axis wins: with w = 100, h = 60 and a 21x21
            // matrix this is min(4, 2) = 2.
            int nlw = Math.Min(nw, nh);
            if (minLineWidthPixel > 0)
            {
                // A positive override is used as is, even when it makes the symbol larger than the
                // box; the alignment offsets below then turn negative and the symbol extends past
                // the box's left or top edge.
                nlw = minLineWidthPixel;
            }

            // One reusable cell rectangle; only its X and Y change inside the loop.
            Rectangle pixelRect = new Rectangle(0, 0, nlw, nlw);

            // With textPosition "top" the symbol defaults to the bottom of the box; verticalAlign
            // below may still replace this offset.
            if (BradeNex.Framework.Util.UtilString.Equals(textPosition, "top"))
            {
                tAlignY = h - nlw * matrix.Height;
            }
            // Alignment only applies when textPosition is "top" or "bottom". For any other value
            // both offsets stay 0 and the symbol sits in the top-left corner of the box. An
            // unrecognised textAlign or verticalAlign also leaves that axis at 0.
            if (BradeNex.Framework.Util.UtilString.Equals(textPosition, "top") || BradeNex.Framework.Util.UtilString.Equals(textPosition, "bottom"))
            {
                if (BradeNex.Framework.Util.UtilString.Equals(textAlign, "right"))
                {
                    tAlignX = w - nlw * matrix.Width;
                }
                else if (BradeNex.Framework.Util.UtilString.Equals(textAlign, "center"))
                {
                    // Centring example: w = 100 with 21 columns of 4 pixels uses 84, so the offset
                    // is (100 - 84) / 2 = 8; an odd leftover is rounded down by integer division.
                    tAlignX = (w - nlw * matrix.Width) / 2;
                }

                if (BradeNex.Framework.Util.UtilString.Equals(verticalAlign, "bottom"))
                {
                    tAlignY = h - nlw * matrix.Height;
                }
                else if (BradeNex.Framework.Util.UtilString.Equals(verticalAlign, "middle"))
                {
                    tAlignY = (h - nlw * matrix.Height) / 2;
                }
            }

            // Default dark brush for single-colour drawing; whiteBrush is used only in image mode,
            // to paint light modules.
            SolidBrush brush = new SolidBrush(blackColor);
            SolidBrush whiteBrush = new SolidBrush(whiteColor);

            // Both arrays are sized by matrix height. Gradient setup may replace byteArrColor with
            // a shorter list, and the box modes fill only the first 4 or 3 brushes.
            Color[] byteArrColor = new Color[matrix.Height];
            SolidBrush[] byteArr = new SolidBrush[matrix.Height];
            bool bColorIsImage = false;
            bool bSingleColor = true;
            // An empty colorType falls back to a single colour, and an empty colorMode falls back
            // to top-to-bottom.
            if (BradeNex.Framework.Util.UtilString.IsEmpty(colorType))
            {
                colorType = "single";
            }
            if (BradeNex.Framework.Util.UtilString.IsEmpty(colorMode))
            {
                colorMode = "topToBottom";
            }
            if (colorType.Equals("single"))
            {
                bSingleColor = true;
            }
            else if (colorType.Equals("gradient"))
            {
                // A gradient between two equal colours is drawn as a single colour, which skips
                // the per-cell brush selection.
                if (blackColor != blackColor1)
                {
                    bSingleColor = false;
                    if (colorMode.Equals("topToBottom") || colorMode.Equals("leftToRight"))
                    {
                        // One colour per row, running from blackColor towards blackColor1;
                        // leftToRight uses this same row-count list but indexes it by column.
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, matrix.Height);
                        for (int i = 0; i < matrix.Height; i++)
                        {
                            byteArr[i] = new SolidBrush(byteArrColor[i]);
                        }
                    }
                    else if (colorMode.Equals("box4"))
                    {
                        // box4 needs one colour per quadrant.
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, 4);
                        for (int i = 0; i < 4; i++)
                        {
                            byteArr[i] = new SolidBrush(byteArrColor[i]);
                        }
                    }
                    else if (colorMode.Equals("box9"))
                    {
                        // box9 needs three colours, reused across the nine regions in the diagonal
                        // pattern below.
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, 3);
                        for (int i = 0; i < 3; i++)
                        {
                            byteArr[i] = new SolidBrush(byteArrColor[i]);
                        }
                    }
                }
            }
            else
            {
                // Any colorType other than "single" or "gradient" means image mode, but only when
                // an image is supplied; otherwise drawing falls back to the single dark brush.
                if (elImage != null && elImage.Image != null)
                {
                    bColorIsImage = true;
                    Image image = elImage.Image;
                    // The image is stretched over exactly the symbol area and drawn before the
                    // module loop, so it shows wherever the loop does not paint. x and y are added
                    // explicitly here because the offsets are not yet absolute.
                    g.DrawImage(image, new Rectangle(tAlignX + x, tAlignY + y, nlw * matrix.Width, nlw * matrix.Height));
                }
            }
            // From here the offsets are absolute coordinates, used for every cell.
            tAlignX += x;
            tAlignY += y;
            for (int row = 0; row < matrix.Height; row++)
            {
                // topToBottom picks the brush once per row, which is why its branch inside the
                // cell loop is empty.
                if (!bSingleColor && colorMode.Equals("topToBottom"))
                {
                    brush = byteArr[row];
                }
                for (int column = 0; column < matrix.Width; column++)
                {
                    // Cell (row, column) starts at the aligned origin plus whole multiples of the
                    // module size, so neighbouring cells touch without gaps or overlap.
                    pixelRect.X = tAlignX + (column) * nlw;
                    pixelRect.Y = tAlignY + (row) * nlw;
                    if (!bSingleColor)
                    {
                        if (colorMode.Equals("topToBottom"))
                        {

                        }
                        else if (colorMode.Equals("leftToRight"))
                        {
                            brush = byteArr[column];
                        }
                        else if (colorMode.Equals("box4"))
                        {
                            // The quadrant split uses <=, so the middle row and column go to the
                            // top and left parts: with 21 rows, rows 0 to 10 are top and rows 11
                            // to 20 are bottom.
                            if (row <= matrix.Height / 2)
                            {
                                if (column <= matrix.Width / 2)
                                {
                                    brush = byteArr[0];
                                }
                                else
                                {
                                    brush = byteArr[1];
                                }
                            }
                            else
                            {
                                if (column <= matrix.Width / 2)
                                {
                                    brush = byteArr[2];
                                }
                                else
                                {
                                    brush = byteArr[3];
                                }
                            }
                        }
                        else if (colorMode.Equals("box9"))
                        {
                            // Thirds are also split with <=: with 21 rows the bands are rows 0-7,
                            // 8-14 and 15-20. Colour indices run 0,1,2 across the top band, 1,2,1
                            // across the middle and 2,1,0 across the bottom. The first colour
                            // therefore sits in the top-left and bottom-right corners, and the
                            // third runs along the other diagonal through the centre.
                            if (row <= matrix.Height / 3)
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[0];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else
                                {
                                    brush = byteArr[2];
                                }
                            }
                            else if (row <= 2 * matrix.Height / 3)
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[2];
                                }
                                else
                                {
                                    brush = byteArr[1];
                                }
                            }
                            else
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[2];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else
                                {
                                    brush = byteArr[0];
                                }
                            }
                        }
                    }
                    // Only a value of 1 counts as a dark module; any other value is treated as
                    // light.
                    if (matrix.Array[row][column] == 1)
                    {
                        // In image mode dark modules are left unpainted, so the image supplies
                        // their colour.
                        if (!bColorIsImage)
                        {
                            g.FillRectangle(brush, pixelRect);
                        }
                    }
                    else
                    {
                        // Light modules are painted with whiteColor only in image mode, masking
                        // the image there; in colour modes they are left untouched and whatever
                        // lies beneath shows through.
                        if (bColorIsImage)
                        {
                            g.FillRectangle(whiteBrush, pixelRect);
                        }
                    }
                }
            }
            // The caller receives the module size actually used, including any override.
            return nlw;
        }

        /// <summary>
        /// Fit-to-box variant of DrawMatrix for GDI+. The module size may be fractional, so the
        /// symbol fills the tighter dimension of the box, and all coordinates are floats. Colour,
        /// image and alignment handling match DrawMatrix.
        /// </summary>
        public static float DrawMatrixMeet(Graphics g, ByteMatrix matrix, int x, int y, int w, int h, string textAlign, string verticalAlign, string textPosition, string colorType, Color blackColor, Color blackColor1, string colorMode, ElementImage elImage, Color whiteColor, int minLineWidthPixel)
        {
            float tAlignX = 0;
            float tAlignY = 0;
            // Exact float ratio, not the floored integer used by DrawMatrix.
            float nw = ((float)w) / ((float)matrix.Width);
            float nh = ((float)h) / ((float)matrix.Height);

            float nlw = Math.Min(nw, nh);
            // Snaps to whole pixels when the fraction is below 0.1: 85 / 21 = 4.048 becomes 4,
            // while 100 / 21 = 4.762 stays fractional.
            if (nlw - (int)nlw < 0.1)
            {
                nlw = (int)nlw;
            }
            if (minLineWidthPixel > 0)
            {
                nlw = minLineWidthPixel;
            }

            // A float rectangle keeps fractional cell positions instead of rounding them.
            RectangleF pixelRect = new RectangleF(0, 0, nlw, nlw);

            if (BradeNex.Framework.Util.UtilString.Equals(textPosition, "top"))
            {
                tAlignY = h - nlw * matrix.Height;
            }
            if (BradeNex.Framework.Util.UtilString.Equals(textPosition, "top") || BradeNex.Framework.Util.UtilString.Equals(textPosition, "bottom"))
            {
                if (BradeNex.Framework.Util.UtilString.Equals(textAlign, "right"))
                {
                    tAlignX = w - nlw * matrix.Width;
                }
                else if (BradeNex.Framework.Util.UtilString.Equals(textAlign, "center"))
                {
                    // Float division here, so centring can place the symbol at a half-pixel
                    // offset.
                    tAlignX = (w - nlw * matrix.Width) / 2;
                }

                if (BradeNex.Framework.Util.UtilString.Equals(verticalAlign, "bottom"))
                {
                    tAlignY = h - nlw * matrix.Height;
                }
                else if (BradeNex.Framework.Util.UtilString.Equals(verticalAlign, "middle"))
                {
                    tAlignY = (h - nlw * matrix.Height) / 2;
                }
            }

            SolidBrush brush = new SolidBrush(blackColor);
            SolidBrush whiteBrush = new SolidBrush(whiteColor);

            Color[] byteArrColor = new Color[matrix.Height];
            SolidBrush[] byteArr = new SolidBrush[matrix.Height];
            bool bColorIsImage = false;
            bool bSingleColor = true;
            if (BradeNex.Framework.Util.UtilString.IsEmpty(colorType))
            {
                colorType = "single";
            }
            if (BradeNex.Framework.Util.UtilString.IsEmpty(colorMode))
            {
                colorMode = "topToBottom";
            }
            if (colorType.Equals("single"))
            {
                bSingleColor = true;
            }
            else if (colorType.Equals("gradient"))
            {
                if (blackColor != blackColor1)
                {
                    bSingleColor = false;
                    if (colorMode.Equals("topToBottom") || colorMode.Equals("leftToRight"))
                    {
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, matrix.Height);
                        for (int i = 0; i < matrix.Height; i++)
                        {
                            byteArr[i] = new SolidBrush(byteArrColor[i]);
                        }
                    }
                    else if (colorMode.Equals("box4"))
                    {
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, 4);
                        for (int i = 0; i < 4; i++)
                        {
                            byteArr[i] = new SolidBrush(byteArrColor[i]);
                        }
                    }
                    else if (colorMode.Equals("box9"))
                    {
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, 3);
                        for (int i = 0; i < 3; i++)
                        {
                            byteArr[i] = new SolidBrush(byteArrColor[i]);
                        }
                    }
                }
            }
            else
            {
                if (elImage != null && elImage.Image != null)
                {
                    bColorIsImage = true;
                    Image image = elImage.Image;
                    // The image area matches the fractional symbol size, nlw times the matrix
                    // dimensions.
                    g.DrawImage(image, new RectangleF(tAlignX + x, tAlignY + y, nlw * matrix.Width, nlw * matrix.Height));
                }
            }
            tAlignX += x;
            tAlignY += y;
            for (int row = 0; row < matrix.Height; row++)
            {
                if (!bSingleColor && colorMode.Equals("topToBottom"))
                {
                    brush = byteArr[row];
                }
                for (int column = 0; column < matrix.Width; column++)
                {
                    // With a fractional nlw, cell edges fall between pixels and GDI+ rasterises
                    // them as given.
                    pixelRect.X = tAlignX + (column) * nlw;
                    pixelRect.Y = tAlignY + (row) * nlw;
                    if (!bSingleColor)
                    {
                        if (colorMode.Equals("topToBottom"))
                        {

                        }
                        else if (colorMode.Equals("leftToRight"))
                        {
                            brush = byteArr[column];
                        }
                        else if (colorMode.Equals("box4"))
                        {
                            if (row <= matrix.Height / 2)
                            {
                                if (column <= matrix.Width / 2)
                                {
                                    brush = byteArr[0];
                                }
                                else
                                {
                                    brush = byteArr[1];
                                }
                            }
                            else
                            {
                                if (column <= matrix.Width / 2)
                                {
                                    brush = byteArr[2];
                                }
                                else
                                {
                                    brush = byteArr[3];
                                }
                            }
                        }
                        else if (colorMode.Equals("box9"))
                        {
                            if (row <= matrix.Height / 3)
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[0];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else
                                {
                                    brush = byteArr[2];
                                }
                            }
                            else if (row <= 2 * matrix.Height / 3)
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[2];
                                }
                                else
                                {
                                    brush = byteArr[1];
                                }
                            }
                            else
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[2];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else
                                {
                                    brush = byteArr[0];
                                }
                            }
                        }
                    }
                    if (matrix.Array[row][column] == 1)
                    {
                        if (!bColorIsImage)
                        {
                            g.FillRectangle(brush, pixelRect);
                        }
                    }
                    else
                    {
                        if (bColorIsImage)
                        {
                            g.FillRectangle(whiteBrush, pixelRect);
                        }
                    }
                }
            }
            // Returns the module size, which may be fractional.
            return nlw;
        }
        /// <summary>
        /// PDF counterpart of DrawMatrix, with the same whole-pixel module size and alignment.
        /// Drawing goes to a PdfSharp XGraphics, and every pixel rectangle is passed through
        /// Barcode0D.GetPDFRect with dpi. Colours are converted with Barcode0D.GetXColor. Returns
        /// the module size in pixels as an int.
        /// </summary>
        public static int DrawMatrix(XGraphics g, float dpi, ByteMatrix matrix, int x, int y, int w, int h, string textAlign, string verticalAlign, string textPosition, string colorType, Color blackColor, Color blackColor1, string colorMode, ElementImage elImage, Color whiteColor, int minLineWidthPixel)
        {
            int tAlignX = 0;
            int tAlignY = 0;
            // The module size is computed in pixel units exactly as in the GDI+ version; the dpi
            // only comes in when each rectangle is drawn.
            int nw = (w - (w % matrix.Width)) / matrix.Width;
            int nh = (h - (h % matrix.Height)) / matrix.Height;

            int nlw = Math.Min(nw, nh);
            if (minLineWidthPixel > 0)
            {
                nlw = minLineWidthPixel;
            }

            Rectangle pixelRect = new Rectangle(0, 0, nlw, nlw);

            if (BradeNex.Framework.Util.UtilString.Equals(textPosition, "top"))
            {
                tAlignY = h - nlw * matrix.Height;
            }
            if (BradeNex.Framework.Util.UtilString.Equals(textPosition, "top") || BradeNex.Framework.Util.UtilString.Equals(textPosition, "bottom"))
            {
                if (BradeNex.Framework.Util.UtilString.Equals(textAlign, "right"))
                {
                    tAlignX = w - nlw * matrix.Width;
                }
                else if (BradeNex.Framework.Util.UtilString.Equals(textAlign, "center"))
                {
                    tAlignX = (w - nlw * matrix.Width) / 2;
                }

                if (BradeNex.Framework.Util.UtilString.Equals(verticalAlign, "bottom"))
                {
                    tAlignY = h - nlw * matrix.Height;
                }
                else if (BradeNex.Framework.Util.UtilString.Equals(verticalAlign, "middle"))
                {
                    tAlignY = (h - nlw * matrix.Height) / 2;
                }
            }

            // PdfSharp uses its own brush type, so each System.Drawing colour is converted first.
            XSolidBrush brush = new XSolidBrush(Barcode0D.GetXColor(blackColor));
            XSolidBrush whiteBrush = new XSolidBrush(Barcode0D.GetXColor(whiteColor));

            Color[] byteArrColor = new Color[matrix.Height];
            XSolidBrush[] byteArr = new XSolidBrush[matrix.Height];
            bool bColorIsImage = false;
            bool bSingleColor = true;
            if (BradeNex.Framework.Util.UtilString.IsEmpty(colorType))
            {
                colorType = "single";
            }
            if (BradeNex.Framework.Util.UtilString.IsEmpty(colorMode))
            {
                colorMode = "topToBottom";
            }
            if (colorType.Equals("single"))
            {
                bSingleColor = true;
            }
            else if (colorType.Equals("gradient"))
            {
                if (blackColor != blackColor1)
                {
                    bSingleColor = false;
                    if (colorMode.Equals("topToBottom") || colorMode.Equals("leftToRight"))
                    {
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, matrix.Height);
                        for (int i = 0; i < matrix.Height; i++)
                        {
                            // Each gradient stop is converted to an XColor as its brush is
                            // created.
                            byteArr[i] = new XSolidBrush(Barcode0D.GetXColor(byteArrColor[i]));
                        }
                    }
                    else if (colorMode.Equals("box4"))
                    {
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, 4);
                        for (int i = 0; i < 4; i++)
                        {
                            byteArr[i] = new XSolidBrush(Barcode0D.GetXColor(byteArrColor[i]));
                        }
                    }
                    else if (colorMode.Equals("box9"))
                    {
                        byteArrColor = Barcode2D.GetSingleColorList(blackColor, blackColor1, 3);
                        for (int i = 0; i < 3; i++)
                        {
                            byteArr[i] = new XSolidBrush(Barcode0D.GetXColor(byteArrColor[i]));
                        }
                    }
                }
            }
            else
            {
                if (elImage != null && elImage.Image != null)
                {
                    bColorIsImage = true;
                    Image image = elImage.Image;
                    // Symbol area in pixels, built before the offsets become absolute, which is
                    // why x and y are added explicitly.
                    Rectangle r = new Rectangle(tAlignX + x, tAlignY + y, nlw * matrix.Width, nlw * matrix.Height);
                    var ms = new MemoryStream();
                    // The System.Drawing image is re-encoded as PNG into memory and loaded back as
                    // an XImage for XGraphics; Position is reset so that FromStream reads from the
                    // start.
                    image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    XImage xImage = XImage.FromStream(ms);
                    g.DrawImage(xImage, Barcode0D.GetPDFRect(r, dpi));
                }
            }
            tAlignX += x;
            tAlignY += y;
            for (int row = 0; row < matrix.Height; row++)
            {
                if (!bSingleColor && colorMode.Equals("topToBottom"))
                {
                    brush = byteArr[row];
                }
                for (int column = 0; column < matrix.Width; column++)
                {
                    // pixelRect is an integer Rectangle here; the dpi-based conversion is applied
                    // to each cell as it is drawn.
                    pixelRect.X = tAlignX + (column) * nlw;
                    pixelRect.Y = tAlignY + (row) * nlw;
                    if (!bSingleColor)
                    {
                        if (colorMode.Equals("topToBottom"))
                        {

                        }
                        else if (colorMode.Equals("leftToRight"))
                        {
                            brush = byteArr[column];
                        }
                        else if (colorMode.Equals("box4"))
                        {
                            if (row <= matrix.Height / 2)
                            {
                                if (column <= matrix.Width / 2)
                                {
                                    brush = byteArr[0];
                                }
                                else
                                {
                                    brush = byteArr[1];
                                }
                            }
                            else
                            {
                                if (column <= matrix.Width / 2)
                                {
                                    brush = byteArr[2];
                                }
                                else
                                {
                                    brush = byteArr[3];
                                }
                            }
                        }
                        else if (colorMode.Equals("box9"))
                        {
                            if (row <= matrix.Height / 3)
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[0];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else
                                {
                                    brush = byteArr[2];
                                }
                            }
                            else if (row <= 2 * matrix.Height / 3)
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[2];
                                }
                                else
                                {
                                    brush = byteArr[1];
                                }
                            }
                            else
                            {
                                if (column <= matrix.Width / 3)
                                {
                                    brush = byteArr[2];
                                }
                                else if (column <= 2 * matrix.Width / 3)
                                {
                                    brush = byteArr[1];
                                }
                                else
                                {
                                    brush = byteArr[0];
                                }
                            }
                        }
                    }
                    if (matrix.Array[row][column] == 1)
                    {
                        if (!bColorIsImage)
                        {
                            // DrawRectangle with only a brush fills the rectangle without an
                            // outline, matching FillRectangle in the GDI+ versions.
                            g.DrawRectangle(brush, Barcode0D.GetPDFRect(pixelRect, dpi));
                        }
                    }
                    else
                    {
                        if (bColorIsImage)
                        {
                            // Light modules are masked in white over the image, as in DrawMatrix.
                            g.DrawRectangle(whiteBrush, Barcode0D.GetPDFRect(pixelRect, dpi));
                        }
                    }
                }
            }
            // Module size in pixels, not PDF units.
            return nlw;
        }
        /// <summary>
        /// Builds count colours stepping linearly from srcColor towards desColor. desColor itself
        /// is never reached, because the last step adds only (count - 1) / count of the difference.
        /// A count of 0 yields an empty array.
        /// </summary>
        public static System.Drawing.Color[] GetSingleColorList(System.Drawing.Color srcColor, Color desColor, int count)
        {
            Color[] ret = new Color[count];
            // Signed per-channel differences, so a gradient can run towards either darker or
            // lighter values.
            int R = desColor.R - srcColor.R;
            int G = desColor.G - srcColor.G;
            int B = desColor.B - srcColor.B;

            for (int i = 0; i < count; i++)
            {
                // Each channel is srcColor plus i / count of the difference, truncated toward
                // zero: from R = 0 to R = 255 with count 4 this gives 0, 63, 127 and 191. The
                // three-argument FromArgb makes every colour fully opaque, whatever the input
                // alpha.
                System.Drawing.Color color = System.Drawing.Color.FromArgb(srcColor.R + (int)(((double)i / count) * R),
                    srcColor.G + (int)(((double)i / count) * G),
                    srcColor.B + (int)(((double)i / count) * B));
                ret[i] = color;
            }

            return ret;
        }
    }
}
