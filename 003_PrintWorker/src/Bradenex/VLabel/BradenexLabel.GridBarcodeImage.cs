/*
 * Static helpers for label rendering: two grid painters, barcode type checks, ZXing bitmap
 * creation and a rotated bounding box. DrawGrid and DrawPDFGrid make the same three passes. They
 * build one full-length line for each row and column boundary, turn each merged-cell range in
 * grid.Combinations into gaps on the interior lines it covers, then sort those gaps and draw each
 * line as segments that skip them. DrawGrid converts to device pixels up front through
 * UtilPrinter.GetPrintPixelByMM at g.DpiX, while DrawPDFGrid keeps floats and converts each
 * coordinate with GetPDFPoint only when drawing. IsBarcode1D is the negation of IsBarcode2D, and
 * GetBarcodeByZxing maps the same type strings to ZXing formats.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Collections.Generic;

using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using BradeNex.Framework.Data;
using ZXing;
using ZXing.Common;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;


namespace Bradenex.VLabel
{
	/// <summary>
	/// Summary description for BradenexLabel.
	/// </summary>
	public partial class BradenexLabel : BaseLabel
	{
		#region lock Define
		/// <summary>
		/// Static, so each lock object is shared by every BradenexLabel instance in the process.
		/// </summary>
		private static readonly object locker = new object();
		private static readonly object lockEMF = new object();
		#endregion
		
		#region static method
        /// <summary>
        /// Draws the grid's lines into g, converting both axes with g.DpiX; a Width of zero or less
        /// draws nothing. Boundary i lies at Width/2 plus the sum over k &lt; i of (Rows[k] +
        /// Width), which is the centre of that line. Example with Width 2 and Rows {10, 10}: the
        /// horizontal lines sit at 1, 13 and 25 before conversion.
        /// </summary>
        public static void DrawGrid(Graphics g, ElementPosition position, ElementGrid grid)
        {
            if (grid.Width <= 0)
                return;

            int x1, y1, x2, y2;
            float end, mid;
            List<int[]> horiLines = new List<int[]>();
            List<int[]> vertiLines = new List<int[]>();
            List<int[]> horiFills = new List<int[]>();
            List<int[]> vertiFills = new List<int[]>();
            // Pen thickness is the line width converted to whole pixels, so each line is centred
            // on the coordinates computed below.
            Pen pen = new Pen(grid.ForeColor, UtilPrinter.GetPrintPixelByMM(grid.Width, g.DpiX));

            x1 = UtilPrinter.GetPrintPixelByMM(0, g.DpiX);
            x2 = UtilPrinter.GetPrintPixelByMM(position.Width, g.DpiX);
            end = grid.Width / 2;
            // RowCount + 1 lines: the top border, one per row boundary, and the bottom border,
            // each spanning the full position width.
            for (int i = 0; i <= grid.RowCount; i++)
            {
                if (i > 0)
                    end += grid.Rows[i - 1] + grid.Width;
                y1 = UtilPrinter.GetPrintPixelByMM(end, g.DpiX);
                horiLines.Add(new int[] { x1, y1, x2, y1 });
            }
            y1 = UtilPrinter.GetPrintPixelByMM(0, g.DpiX);
            y2 = UtilPrinter.GetPrintPixelByMM(position.Height, g.DpiX);
            end = grid.Width / 2;
            for (int i = 0; i <= grid.ColCount; i++)
            {
                if (i > 0)
                    end += grid.Columns[i - 1] + grid.Width;
                x1 = UtilPrinter.GetPrintPixelByMM(end, g.DpiX);
                vertiLines.Add(new int[] { x1, y1, x1, y2 });
            }

            // Each combination is {row1, col1, row2, col2}, a merged block from cell (row1, col1)
            // to (row2, col2) inclusive; its indexes must be valid for Rows and Columns.
            int[][] combinations = grid.Combinations;
            float locaX, locaY, length, high;
            for (int i = 0; i < combinations.Length; i++)
            {
                int row1 = combinations[i][0];
                int col1 = combinations[i][1];
                int row2 = combinations[i][2];
                int col2 = combinations[i][3];
                locaX = 0;
                locaY = 0;
                length = 0;
                high = 0;
                // locaX is the inner left edge of column col1, past the lines before it. length
                // spans columns col1 to col2 plus the line widths between them, so each gap stops
                // short of the merged block's own border lines.
                locaX = grid.Width;
                for (int j = 0; j < col1; j++)
                    locaX += grid.Columns[j] + grid.Width;
                for (int j = col1; j <= col2; j++)
                {
                    length += grid.Columns[j];
                    if (j != col2)
                        length += grid.Width;
                }
                locaY = grid.Width;
                for (int j = 0; j < row1; j++)
                    locaY += grid.Rows[j] + grid.Width;
                for (int j = row1; j <= row2; j++)
                {
                    high += grid.Rows[j];
                    if (j != row2)
                        high += grid.Width;
                }
                #region horizontal
                mid = locaY;
                for (int j = row1; j < row2; j++)
                {
                    mid += grid.Rows[j];
                    x1 = UtilPrinter.GetPrintPixelByMM(locaX, g.DpiX);
                    x2 = UtilPrinter.GetPrintPixelByMM(locaX + length, g.DpiX);
                    y1 = UtilPrinter.GetPrintPixelByMM(mid + grid.Width / 2, g.DpiX);
                    y2 = y1;
                    // Despite the list name, this records a gap {line index, start x, end x} on
                    // horizontal line j + 1.
                    vertiFills.Add(new int[] { j + 1, x1, x2 });
                    mid += grid.Width;
                }
                #endregion
                #region vertical
                mid = locaX;
                for (int j = col1; j < col2; j++)
                {
                    mid += grid.Columns[j];
                    x1 = UtilPrinter.GetPrintPixelByMM(mid + grid.Width / 2, g.DpiX);
                    x2 = x1;
                    y1 = UtilPrinter.GetPrintPixelByMM(locaY, g.DpiX);
                    y2 = UtilPrinter.GetPrintPixelByMM(locaY + high, g.DpiX);
                    // Likewise records a gap {line index, start y, end y} on vertical line j + 1.
                    horiFills.Add(new int[] { j + 1, y1, y2 });
                    mid += grid.Width;
                }
                #endregion
            }
            // Orders gaps by line index, then by start coordinate, so the drawing loops meet the
            // gaps of one line from left to right or top to bottom. Unsorted, a segment could be
            // drawn across a gap that was already passed.
            Comparison<int[]> comparison = delegate(int[] ele1, int[] ele2)
            {
                if (ele1[0] != ele2[0]) return ele1[0].CompareTo(ele2[0]);
                else return ele1[1].CompareTo(ele2[1]);
            };
            vertiFills.Sort(comparison);
            horiFills.Sort(comparison);

            for (int i = 0; i < horiLines.Count; i++)
            {
                int[] tmp = horiLines[i];
                x1 = tmp[0];
                // Draws from the current start to each gap's start, then resumes at that gap's
                // end; the final DrawLine closes the line to its far end, so a line with no gaps
                // is drawn in one stroke.
                for (int j = 0; j < vertiFills.Count; j++)
                {
                    if (vertiFills[j][0] == i)
                    {
                        g.DrawLine(pen, x1, tmp[1], vertiFills[j][1], tmp[3]);
                        x1 = vertiFills[j][2];
                    }
                }
                x2 = tmp[2];
                g.DrawLine(pen, x1, tmp[1], x2, tmp[3]);
            }
            for (int i = 0; i < vertiLines.Count; i++)
            {
                int[] tmp = vertiLines[i];
                y1 = tmp[1];
                for (int j = 0; j < horiFills.Count; j++)
                {
                    if (horiFills[j][0] == i)
                    {
                        g.DrawLine(pen, tmp[0], y1, tmp[2], horiFills[j][1]);
                        y1 = horiFills[j][2];
                    }
                }
                y2 = tmp[3];
                g.DrawLine(pen, tmp[0], y1, tmp[2], y2);
            }
        }
        /// <summary>
        /// Same geometry as DrawGrid, but every value stays a float in the grid's own units and
        /// passes through GetPDFPoint only at each DrawLine call, so nothing is rounded to device
        /// pixels here.
        /// </summary>
        public static void DrawPDFGrid(XGraphics g, ElementPosition position, ElementGrid grid)
        {
            if (grid.Width <= 0)
                return;

            float x1, y1, x2, y2;
            List<float[]> horiLines = new List<float[]>();
            List<float[]> vertiLines = new List<float[]>();
            List<float[]> horiFills = new List<float[]>();
            List<float[]> vertiFills = new List<float[]>();

            x1 = 0;
            x2 = position.Width;
            float position_1 = grid.Width / 2;
            for (int i = 0; i <= grid.RowCount; i++)
            {
                if (i > 0)
                    position_1 += grid.Rows[i - 1] + grid.Width;
                y1 = position_1;
                horiLines.Add(new float[] { x1, y1, x2, y1 });
            }
            y1 = 0;
            y2 = position.Height;
            float position_2 = grid.Width / 2;
            for (int i = 0; i <= grid.ColCount; i++)
            {
                if (i > 0)
                    position_2 += grid.Columns[i - 1] + grid.Width;
                x1 = position_2;
                vertiLines.Add(new float[] { x1, y1, x1, y2 });
            }

            int[][] combinations = grid.Combinations;
            float locaX, locaY, length, high;
            for (int i = 0; i < combinations.Length; i++)
            {
                int row1 = combinations[i][0];
                int col1 = combinations[i][1];
                int row2 = combinations[i][2];
                int col2 = combinations[i][3];
                locaX = 0;
                locaY = 0;
                length = 0;
                high = 0;
                locaX = grid.Width;
                for (int j = 0; j < col1; j++)
                    locaX += grid.Columns[j] + grid.Width;
                for (int j = col1; j <= col2; j++)
                {
                    length += grid.Columns[j];
                    if (j != col2)
                        length += grid.Width;
                }
                locaY = grid.Width;
                for (int j = 0; j < row1; j++)
                    locaY += grid.Rows[j] + grid.Width;
                for (int j = row1; j <= row2; j++)
                {
                    high += grid.Rows[j];
                    if (j != row2)
                        high += grid.Width;
                }
                #region horizontal
                float mid1 = locaY;
                for (int j = row1; j < row2; j++)
                {
                    mid1 += grid.Rows[j];
                    x1 = locaX;
                    x2 = locaX + length;
                    y1 = mid1 + grid.Width / 2;
                    y2 = y1;
                    vertiFills.Add(new float[] { j + 1, x1, x2 });
                    mid1 += grid.Width;
                }
                #endregion
                #region vertical
                float mid2 = locaX;
                for (int j = col1; j < col2; j++)
                {
                    mid2 += grid.Columns[j];
                    x1 = mid2 + grid.Width / 2;
                    x2 = x1;
                    y1 = locaY;
                    y2 = locaY + high;
                    horiFills.Add(new float[] { j + 1, y1, y2 });
                    mid2 += grid.Width;
                }
                #endregion
            }
            Comparison<float[]> comparison = delegate(float[] ele1, float[] ele2)
            {
                if (ele1[0] != ele2[0]) return ele1[0].CompareTo(ele2[0]);
                else return ele1[1].CompareTo(ele2[1]);
            };
            vertiFills.Sort(comparison);
            horiFills.Sort(comparison);

            // The pen copies the ARGB channels of ForeColor and takes the line width converted
            // with GetPDFPoint.
            XPen pen = new XPen(new XColor(){ 
                                                ColorSpace = XColorSpace.Rgb, 
                                                R = grid.ForeColor.R, 
                                                G = grid.ForeColor.G, 
                                                B = grid.ForeColor.B, 
                                                A = grid.ForeColor.A
            }, GetPDFPoint(grid.Width));
            for (int i = 0; i < horiLines.Count; i++)
            {
                float[] tmp = horiLines[i];
                x1 = tmp[0];
                for (int j = 0; j < vertiFills.Count; j++)
                {
                    if (vertiFills[j][0] == i)
                    {
                        g.DrawLine(pen, GetPDFPoint(x1), GetPDFPoint(tmp[1]), GetPDFPoint(vertiFills[j][1]), GetPDFPoint(tmp[3]));
                        x1 = vertiFills[j][2];
                    }
                }
                x2 = tmp[2];
                g.DrawLine(pen, GetPDFPoint(x1), GetPDFPoint(tmp[1]), GetPDFPoint(x2), GetPDFPoint(tmp[3]));
            }
            for (int i = 0; i < vertiLines.Count; i++)
            {
                float[] tmp = vertiLines[i];
                y1 = tmp[1];
                for (int j = 0; j < horiFills.Count; j++)
                {
                    if (horiFills[j][0] == i)
                    {
                        g.DrawLine(pen, GetPDFPoint(tmp[0]), GetPDFPoint(y1), GetPDFPoint(tmp[2]), GetPDFPoint(horiFills[j][1]));
                        y1 = horiFills[j][2];
                    }
                }
                y2 = tmp[3];
                g.DrawLine(pen, GetPDFPoint(tmp[0]), GetPDFPoint(y1), GetPDFPoint(tmp[2]), GetPDFPoint(y2));
            }
        }
        /// <summary>
        /// Any type not in the IsBarcode2D list counts as 1D, including strings that
        /// GetBarcodeByZxing rejects.
        /// </summary>
        public static bool IsBarcode1D(string barcodeType)
        {
            return !IsBarcode2D(barcodeType);
        }
        public static bool IsBarcode2D(string barcodeType)
        {
            // These five strings are the 2D types, compared through UtilString.Equals.
            if (UtilString.Equals(barcodeType, "QR_CODE") || UtilString.Equals(barcodeType, "QR_CODE_EX") ||
                UtilString.Equals(barcodeType, "DATA_MATRIX") || UtilString.Equals(barcodeType, "PDF_417") ||
                UtilString.Equals(barcodeType, "MICRO_PDF_417"))
                return true;
            return false;
        }
        /// <summary>
        /// Sets up a ZXing BarcodeWriter for the named type at widthPixel by heightPixel, with no
        /// margin and PureBarcode set, and returns the rendered bitmap. barcodeValue must not be
        /// null, and an empty value returns a 1 by 1 bitmap without encoding. The QR types call
        /// Equals on characterSet, so it must be non-null there; an empty string keeps ZXing's
        /// default character set.
        /// </summary>
        public static Bitmap GetBarcodeByZxing(string barcodeType, string barcodeValue, int widthPixel, int heightPixel, bool isGS1, string characterSet)
        {
            EncodingOptions enc = new EncodingOptions();
            BarcodeWriter write = new BarcodeWriter();
            enc.Width = widthPixel;
            enc.Height = heightPixel;
            enc.GS1Format = isGS1;
            enc.PureBarcode = true;
            enc.Hints.Add(EncodeHintType.MARGIN, 0);
            if (barcodeValue.Equals(""))
            {
                return new Bitmap(1, 1);
            }
            if (UtilString.Equals(barcodeType, "QR_CODE"))
            {
                write.Format = BarcodeFormat.QR_CODE;
                if (!characterSet.Equals(""))
                    enc.Hints.Add(EncodeHintType.CHARACTER_SET, characterSet);
            }
            else if (UtilString.Equals(barcodeType, "QR_CODE_EX"))
            {
                write.Format = BarcodeFormat.QR_CODE;
                if (!characterSet.Equals(""))
                    enc.Hints.Add(EncodeHintType.CHARACTER_SET, characterSet);
            }
            else if (UtilString.Equals(barcodeType, "DATA_MATRIX"))
            {
                // Forces a square Data Matrix symbol rather than a rectangular one.
                enc.Hints.Add(EncodeHintType.DATA_MATRIX_SHAPE, "FORCE_SQUARE");
				write.Format = BarcodeFormat.DATA_MATRIX;
			}
            else if (UtilString.Equals(barcodeType, "PDF_417"))
            {
                write.Format = BarcodeFormat.PDF_417;
                // Replaces enc with PDF417-specific options, so the margin hint added above is
                // dropped. Margin, size, GS1 and PureBarcode are set again here, and no character
                // set is passed for this type.
                enc = new ZXing.PDF417.PDF417EncodingOptions()
                {
                    AspectRatio = ZXing.PDF417.Internal.PDF417AspectRatio.A4,
                    Compact = false,
                    Compaction = ZXing.PDF417.Internal.Compaction.AUTO,
                    DisableECI = true,
                    ErrorCorrection = ZXing.PDF417.Internal.PDF417ErrorCorrectionLevel.AUTO,
                    PureBarcode = true,
                    GS1Format = isGS1,
                    Width = widthPixel,
                    Height = heightPixel,
                    Margin = 0,
                };
            }
            else if (UtilString.Equals(barcodeType, "CODE_128"))
            {
                write.Format = BarcodeFormat.CODE_128;
            }
            else if (UtilString.Equals(barcodeType, "EAN_13"))
            {
                write.Format = BarcodeFormat.EAN_13;
                // Values longer than 13 are cut to 13 digits, and values shorter than 12 are
                // left-padded with zeros to 12. Values of 12 or 13 digits pass unchanged, so the
                // encoder can add or check the check digit. Example: "12345" becomes
                // "000000012345".
                if (barcodeValue.Length > 13)
                {
                    barcodeValue = barcodeValue.Substring(0, 13);
                }
                else if (barcodeValue.Length < 12)
                {
                    barcodeValue = barcodeValue.PadLeft(12, '0');
                }
            }
            else if (UtilString.Equals(barcodeType, "CODE_39"))
            {
                write.Format = BarcodeFormat.CODE_39;
            }
            else if (UtilString.Equals(barcodeType, "Interleaved_2of5"))
            {				
                // Interleaved_2of5 maps to ZXing's ITF format.
                write.Format = BarcodeFormat.ITF;
            }
            else
            {
                // Any other type string throws, with the type appended to the message.
                throw new Exception("暂不支持的条码类型: " + barcodeType);
            }

            // Options are assigned after the type branches because the PDF_417 branch may replace
            // enc with a new object.
            write.Options = enc;
            Bitmap loBmp = write.Write(barcodeValue);
            return loBmp;
        }
        /// <summary>
        /// Returns, at origin 0,0, the size of the axis-aligned box that holds a width by height
        /// rectangle rotated by angle degrees. Each max of the two terms equals |width·cos| +
        /// |height·sin| for the width, and the matching sine/cosine sum for the height. Example:
        /// 100 by 50 at 90 degrees gives 50 by 100, and the results are truncated to int.
        /// </summary>
        public static System.Drawing.Rectangle GetRotateRectangle(float width, float height, float angle)
        {
            double radian = angle * Math.PI / 180;
            double cos = Math.Cos(radian);
            double sin = Math.Sin(radian);

            int newWidth = (int)(Math.Max(Math.Abs(width * cos - height * sin), Math.Abs(width * cos + height * sin)));
            int newHeight = (int)(Math.Max(Math.Abs(width * sin - height * cos), Math.Abs(width * sin + height * cos)));
            return new System.Drawing.Rectangle(0, 0, newWidth, newHeight);
        }
        #endregion

		#region variables
		private static bool dialogMessageShowing = false;
		#endregion
    }
}
