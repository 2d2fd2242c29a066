/*
 * Makes PDF417 row data through the public writer and exposes it the way ZXing's barcode matrix
 * does. generateBarcodeLogic encodes the message and detects whether the image was turned. It then
 * measures module width and row height, samples one value per module in each row, and reports the
 * ratio back through aspectRatio. getScaledMatrix expands those rows, so generateBarcodeLogic must
 * run first.
 */
using System;
using System.Collections.Generic;
using ZXing.Common;

namespace ZXing.PDF417.Internal
{
    /// <summary>
    /// 基于 ZXing.Net 公开的 PDF417Writer（其 PDF417 编码器与 BarcodeMatrix 为 internal）：
    /// 按同样的长短边与纵横比编码，再把写出的图还原为每行一个模块宽的符号行。
    /// </summary>
    public class PDF417_byZ
    {
        /// <summary>
        /// One array per symbol row and one bool per module, true for black.
        /// </summary>
        private bool[][] rows;

        /// <summary>
        /// Returns this same object, so BarcodeMatrix.getScaledMatrix reads the rows generated
        /// here.
        /// </summary>
        public PDF417_byZ BarcodeMatrix
        {
            get { return this; }
        }

        public void generateBarcodeLogic(string msg, int errorCorrectionLevel, int longDimension, int shortDimension, ref int aspectRatio, int columns)
        {
            Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.MARGIN, 0 },
                { EncodeHintType.ERROR_CORRECTION, (PDF417ErrorCorrectionLevel)errorCorrectionLevel },
                { EncodeHintType.PDF417_ASPECT_RATIO, (PDF417AspectRatio)aspectRatio }
            };
            // A positive column count sets both the minimum and maximum columns to it and allows 3
            // to 90 rows; otherwise the writer's defaults apply.
            if (columns > 0)
            {
                hints.Add(EncodeHintType.PDF417_DIMENSIONS, new Dimensions(columns, columns, 3, 90));
            }
            BitMatrix m = new PDF417Writer().encode(msg, BarcodeFormat.PDF_417, longDimension, shortDimension, hints);
            // 比宽还高的符号被写出器转了90度（此时第一行像素全黑：结束符的最后一条），这里转回来；
            // 写出器还可能把模块整体放大
            bool turned = true;
            // turned stays true only if every pixel in the top row is black.
            for (int x = 0; x < m.Width; x++) turned &= m[x, 0];
            int width = turned ? m.Height : m.Width;
            int height = turned ? m.Width : m.Height;
            // Maps coordinates of the upright symbol onto the written image, so the code below
            // reads the symbol the same way whether or not it was turned.
            Func<int, int, bool> at = (x, y) => turned ? m[y, width - 1 - x] : m[x, y];
            // 起始符以8个模块宽的条开头
            int unit = 0;
            while (unit < width && at(unit, 0)) unit++;
            // A leading bar 24 pixels wide gives a unit of 3; a bar narrower than 8 pixels still
            // gives 1.
            unit = Math.Max(1, unit / 8);
            // 相邻两行的行指示符不同，所以第一行重复的像素行数就是行高
            int rowHeight = 1;
            while (rowHeight < height && RowEquals(at, width, 0, rowHeight)) rowHeight++;
            // With rowHeight 6 and unit 2 the reported ratio is 3; it is never below 1.
            aspectRatio = Math.Max(1, rowHeight / unit);
            // Integer division drops trailing pixels that do not make up a whole row or module.
            rows = new bool[height / rowHeight][];
            for (int r = 0; r < rows.Length; r++)
            {
                rows[r] = new bool[width / unit];
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Each module is sampled at its top-left pixel.
                    rows[r][c] = at(c * unit, r * rowHeight);
                }
            }
        }

        private static bool RowEquals(Func<int, int, bool> at, int width, int y1, int y2)
        {
            for (int x = 0; x < width; x++)
            {
                if (at(x, y1) != at(x, y2)) return false;
            }
            return true;
        }

        /// <summary>同 ZXing 的 getScaledMatrix：每行重复 yScale 次、每个模块重复 xScale 次，自下而上排列</summary>
        public sbyte[][] getScaledMatrix(int xScale, int yScale)
        {
            sbyte[][] result = new sbyte[rows.Length * yScale][];
            for (int i = 0; i < result.Length; i++)
            {
                // Output row i comes from symbol row i / yScale and is stored at the mirrored
                // index, so symbol row 0 ends up at the bottom. For 2 rows with yScale 2, output
                // rows 3 and 2 come from row 0, and rows 1 and 0 from row 1.
                bool[] row = rows[i / yScale];
                result[result.Length - 1 - i] = new sbyte[row.Length * xScale];
                for (int x = 0; x < result[result.Length - 1 - i].Length; x++)
                {
                    // Black modules become 1 and white ones 0.
                    result[result.Length - 1 - i][x] = (sbyte)(row[x / xScale] ? 1 : 0);
                }
            }
            return result;
        }
    }
}
