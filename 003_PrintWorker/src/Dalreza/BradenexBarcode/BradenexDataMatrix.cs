/*
 * Draws Data Matrix symbols onto a GDI+ Graphics or a PdfSharp XGraphics surface by turning a text
 * value and a size setting into a module matrix and passing it to Barcode2D.DrawMatrix. In the
 * GDI+ overload, when russion is true, two JavaScript files run in a pooled ClearScript engine and
 * the matrix is rebuilt from the JSON the script returns. Otherwise that overload, like the PDF
 * overload, encodes with a ZXing-based writer. ZXing output 30 or more modules wide first goes
 * through FixedMatrix, which inserts separator rows and columns between data regions. A value
 * carrying the error prefix, or any failure inside the try blocks, is drawn as error text through
 * Barcode0D.DrawErr instead of a symbol.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BradeNex.Framework.Util;
using ZXing;
using ZXing.Common;
using ZXing.Datamatrix.Encoder;
using ArgumentException = BradeNex.Framework.Ex.ArgumentException;
using BradeNex.Framework.Ex;
using System.Text.Json;

using System.Reflection;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;

namespace Dalreza.BradenexBarcode
{
    /// <summary>
    /// 【2024-02-23新增】基于ZXing.net特别定制的DataMatrix条码绘制类
    /// </summary>
    public class BradenexDataMatrix : Barcode2D
    {
        /// <summary>
        /// Renders value at (x, y) within w by h. size must be empty, one of the AUTO- keywords,
        /// "R*C", or "dmre" plus one separator character plus "R*C". Any other form throws from the
        /// size parsing, which sits outside the try blocks, so the exception reaches the caller.
        /// </summary>
        public static void Draw(Graphics g, string value, string characterSet, string size, bool isGS1,
            int x, int y, int w, int h, Color blackColor, Color whiteColor, string textAlign, string verticalAlign, string textPosition, int MF, int minLineWidthPixel, bool russion)
        {
            // On every call the script path gets an engine from the pool, then re-reads,
            // recompiles and runs both script files, so the raw function exists before it is
            // called further down.
            if (russion)
            {
                var jsEngine = global::PrintWorker.ClearScript.JsEnginePool.GetEngine();
                jsEngine.DocumentSettings.AccessFlags = Microsoft.ClearScript.DocumentAccessFlags.EnableFileLoading;
                jsEngine.DefaultAccess = Microsoft.ClearScript.ScriptAccess.Full;
                // Both scripts are read from data\Res under the application's startup folder. A
                // missing file throws out of Draw, because this step runs before the try block.
                var path = UtilFile.Combine(Application.StartupPath, "data\\Res");
                string path1 = path + "\\bwip-js-min.js";
                string bwipstr = System.IO.File.ReadAllText(path1);
                path1 = path + "\\barcoderaw.js";
                string barcodestr = System.IO.File.ReadAllText(path1);

                // The two sources are joined with a line break and compiled as one script, so
                // whatever the first file defines is already in place when the second file's code
                // runs.
                string jsstr = bwipstr + "\r\n" + barcodestr;
                Microsoft.ClearScript.V8.V8Script v8 = jsEngine.Compile(jsstr);
                jsEngine.Execute(v8);

                // str2 is the symbology name passed to the script. It starts as square Data
                // Matrix, or the GS1 variant when isGS1 is set, and is switched to a rectangular
                // name below when the size calls for one.
                string str2 = "datamatrix";
                if (isGS1)
                {
                    str2 = "gs1datamatrix";
                }
                // options collects space-separated settings for the script. It stays empty for an
                // empty size or AUTO-SQUARE.
                string options = "";

                if (false == UtilString.IsEmpty(size))
                {
                    // Both AUTO-RECTANGLE forms choose the rectangular symbology without fixing
                    // rows or columns. The DMRE form also adds the dmre flag, giving options "dmre
                    // ".
                    if (UtilString.Equals(size, "AUTO-RECTANGLE") || UtilString.Equals(size, "AUTO-RECTANGLE-DMRE"))
                    {
                        if (isGS1)
                        {
                            str2 = "gs1datamatrixrectangular";
                        }
                        else
                        {
                            str2 = "datamatrixrectangular";
                        }

                        if (UtilString.Equals(size, "AUTO-RECTANGLE-DMRE"))
                        {
                            options += "dmre ";
                        }
                    }
                    else if (UtilString.Equals(size, "AUTO-SQUARE"))
                    {
                        str2 = "datamatrix";
                        if (isGS1)
                        {
                            str2 = "gs1datamatrix";
                        }
                    }
                    else
                    {
                        if (size.StartsWith("dmre"))
                        {
                            // Skips "dmre" and one separator character, so "dmre-8*48" leaves
                            // "8*48", which gives rows 8 and columns 48. Because these differ, the
                            // rectangular name is used and options becomes "dmre rows=8
                            // columns=48".
                            var tempsize = size.Substring("dmre".Length + 1);
                            var tempsizes = tempsize.Split('*');
                            var temp1 = Convert.ToInt32(tempsizes[0]);
                            var temp2 = Convert.ToInt32(tempsizes[1]);

                            if (temp1 != temp2)
                            {
                                if (isGS1)
                                {
                                    str2 = "gs1datamatrixrectangular";
                                }
                                else
                                {
                                    str2 = "datamatrixrectangular";
                                }
                            }
                            options += string.Format("dmre rows={0} columns={1}", temp1, temp2);
                        }
                        else
                        {
                            // A plain "R*C" size fixes exact rows and columns. For example,
                            // "16*16" keeps the square name and gives "rows=16 columns=16", while
                            // "12*36" switches to the rectangular name.
                            var sizes = size.Split('*');
                            var rows = Convert.ToInt32(sizes[0]);
                            var columns = Convert.ToInt32(sizes[1]);
                            if (rows != columns)
                            {
                                if (isGS1)
                                {
                                    str2 = "gs1datamatrixrectangular";
                                }
                                else
                                {
                                    str2 = "datamatrixrectangular";
                                }
                            }
                            options+= string.Format("rows={0} columns={1}", rows, columns);
                        }
                    }
                }
                // A value with this prefix carries an error from upstream: the text after the
                // prefix is drawn instead of a symbol, e.g. "too long" from
                // "BRADENEX_BARCOE_ERROR: too long". Here the check sits outside the try, so a
                // null value throws to the caller.
                if (value.StartsWith("BRADENEX_BARCOE_ERROR: "))
                {
                    Barcode0D.DrawErr(g, x, y, value.Substring("BRADENEX_BARCOE_ERROR: ".Length));
                    return;
                }
                try
                {
                // Calls the script's raw function with the name, the data and the options. The
                // result must be JSON text whose first array element holds pixs (a flat row-major
                // list of 0/1 modules), pixx (the width) and pixy (the height).
                dynamic val = jsEngine.Script.raw(str2, value, options);

                JsonElement root = JsonSerializer.Deserialize<JsonElement>(val);
                JsonElement unzip = root[0];
                var pixsBool = unzip.GetProperty("pixs");
                unzip = root[0];
                unzip = unzip.GetProperty("pixx");
                int pixsX=unzip.GetInt32();
                unzip = root[0];
                unzip = unzip.GetProperty("pixy");
                int pixsY = unzip.GetInt32();

                // Rebuilds the module grid by reading module (x1, y1) from index y1*pixx + x1.
                // With pixx 10, column 3 of row 2 comes from index 23. Only a value of exactly 1
                // is set dark.
                ZXing.QrCode.Internal.ByteMatrix renMatrix = new ZXing.QrCode.Internal.ByteMatrix(pixsX,pixsY);

                for (int y1 = 0; y1 < pixsY; y1++)
                {
                    for(int x1=0;x1 < pixsX; x1++)
                    {
                        unzip = pixsBool[y1 * pixsX + x1];
                        renMatrix.set(x1, y1, unzip.GetInt32()==1);
                    }
                }

                // Script output is drawn as it is, without the FixedMatrix step used for ZXing
                // output.
                Barcode2D.DrawMatrix(g, renMatrix, x, y, w, h, textAlign, verticalAlign, textPosition, "",
            blackColor, blackColor, "", null, whiteColor, minLineWidthPixel * MF);
                }
                catch (Exception ex)
                {
                    Barcode0D.DrawErr(g, x, y, ex.Message);
                }
            }
            else
            {
                // The ZXing path always requests a square shape, so every call's hints carry that
                // shape, the character set and the GS1 flag.
                string shape = "FORCE_SQUARE";

                IDictionary<EncodeHintType, object> encodeOpt = new Dictionary<EncodeHintType, object>
                {
                    { EncodeHintType.DATA_MATRIX_SHAPE,shape},
                    { EncodeHintType.CHARACTER_SET,characterSet},
                    { EncodeHintType.GS1_FORMAT,isGS1}
                };

                if (UtilString.Equals(shape, "FORCE_SQUARE"))
                {
                    // Empty and AUTO sizes add no size hint, which leaves the symbol size to the
                    // encoder. AUTO-RECTANGLE values are still encoded with the square shape hint
                    // here.
                    if (UtilString.IsEmpty(size) || UtilString.Equals(size, "AUTO-SQUARE") || UtilString.Equals(size, "AUTO-RECTANGLE") || UtilString.Equals(size, "AUTO-RECTANGLE-DMRE"))
                    {

                    }
                    else
                    {
                        // An explicit size, with any "dmre" prefix plus its separator removed,
                        // becomes a MIN_SIZE hint built from the first number and then the second.
                        // For example, "dmre-8*48" gives Dimension(8, 48).
                        var sizes = (size.StartsWith("dmre") ? size.Substring("dmre".Length + 1) : size).Split('*');
                        var rows = Convert.ToInt32(sizes[0]);
                        var columns = Convert.ToInt32(sizes[1]);
                        encodeOpt.Add(EncodeHintType.MIN_SIZE, new Dimension(rows, columns));
                    }
                }
                else
                {
                    throw new UnImplementException();
                }

                try
                {
                    // Unlike in the script path, this prefix check is inside the try, so a null
                    // value ends up drawn as an error message.
                    if (value.StartsWith("BRADENEX_BARCOE_ERROR: "))
                    {
                        Barcode0D.DrawErr(g, x, y, value.Substring("BRADENEX_BARCOE_ERROR: ".Length));
                        return;
                    }
                    // 生成矩阵
                    ZXing.Datamatrix.DataMatrixWriter_byZ gen = new ZXing.Datamatrix.DataMatrixWriter_byZ();
                    ZXing.QrCode.Internal.ByteMatrix bitMatrix = gen.Encode(value, BarcodeFormat.DATA_MATRIX, encodeOpt);

                    // Matrices narrower than 30 are drawn unchanged, and wider ones get region
                    // separators from FixedMatrix. A width that FixedMatrix does not list throws
                    // there, is caught below, and the exception message is drawn.
                    if (bitMatrix.Width >= 30)
                    {
                        bitMatrix = FixedMatrix(bitMatrix);
                    }
                    // The last argument is minLineWidthPixel times MF, e.g. 2 and 3 give 6.
                    Barcode2D.DrawMatrix(g, bitMatrix, x, y, w, h, textAlign, verticalAlign, textPosition, "",
                blackColor, blackColor, "", null, whiteColor, minLineWidthPixel * MF);
                }
                catch (Exception ex)
                {
                    Barcode0D.DrawErr(g, x, y, ex.Message);
                }
            }
        }

        /// <summary>
        /// 绘制DataMatrix条码图像到PDFSharp的图像引擎
        /// </summary>
        /// <param name="dpi">PDF渲染的DPI数值</param>
        public static void Draw(PdfSharp.Drawing.XGraphics g, float dpi, string value, string characterSet, string size, bool isGS1,
            int x, int y, int w, int h, Color blackColor, Color whiteColor, string textAlign, string verticalAlign, string textPosition, int MF, int minLineWidthPixel)
        {
            // Follows the ZXing branch of the Graphics overload step for step, with no script
            // path. Only the final DrawMatrix call differs, because it also passes dpi.
            string shape = "FORCE_SQUARE";

            IDictionary<EncodeHintType, object> encodeOpt = new Dictionary<EncodeHintType, object>
            {
                { EncodeHintType.DATA_MATRIX_SHAPE,shape},
                { EncodeHintType.CHARACTER_SET,characterSet},
                { EncodeHintType.GS1_FORMAT,isGS1}
            };

            if (UtilString.Equals(shape, "FORCE_SQUARE"))
            {
                if (UtilString.IsEmpty(size) || UtilString.Equals(size, "AUTO-SQUARE") || UtilString.Equals(size, "AUTO-RECTANGLE") || UtilString.Equals(size, "AUTO-RECTANGLE-DMRE"))
                {

                }
                else
                {
                    // As in the GDI+ path, a malformed explicit size such as "12" with no '*'
                    // throws here, outside the try, and reaches the caller.
                    var sizes = (size.StartsWith("dmre") ? size.Substring("dmre".Length + 1) : size).Split('*');
                    var rows = Convert.ToInt32(sizes[0]);
                    var columns = Convert.ToInt32(sizes[1]);
                    encodeOpt.Add(EncodeHintType.MIN_SIZE, new Dimension(rows, columns));
                }
            }
            else
            {
                throw new UnImplementException();
            }

            try
            {
                if (value.StartsWith("BRADENEX_BARCOE_ERROR: "))
                {
                    Barcode0D.DrawErr(g, x, y, value.Substring("BRADENEX_BARCOE_ERROR: ".Length));
                    return;
                }
                // 生成矩阵
                ZXing.Datamatrix.DataMatrixWriter_byZ gen = new ZXing.Datamatrix.DataMatrixWriter_byZ();
                ZXing.QrCode.Internal.ByteMatrix bitMatrix = gen.Encode(value, BarcodeFormat.DATA_MATRIX, encodeOpt);

                if (bitMatrix.Width >= 30)
                {
                    bitMatrix = FixedMatrix(bitMatrix);
                }
                Barcode2D.DrawMatrix(g, dpi, bitMatrix, x, y, w, h, textAlign, verticalAlign, textPosition, "",
                    blackColor, blackColor, "", null, whiteColor, minLineWidthPixel * MF);
            }
            catch (Exception ex)
            {
                Barcode0D.DrawErr(g, x, y, ex.Message);
            }
        }

        /// <summary>
        /// Widens a square matrix by inserting a two-line separator between adjacent data regions,
        /// both across rows and across columns. regions is the number of regions along one side,
        /// looked up from the input width; any width not listed throws UnexpectedException.
        /// </summary>
        private static ZXing.QrCode.Internal.ByteMatrix FixedMatrix(ZXing.QrCode.Internal.ByteMatrix matrix)
        {
            int width = matrix.Width;
            int regions;
            switch (width)
            {
                case 30:
                case 34:
                case 38:
                case 42:
                case 46:
                case 50:
                    regions = 2;
                    break;

                case 58:
                case 66:
                case 74:
                case 82:
                case 90:
                case 98:
                    regions = 4;
                    break;

                case 110:
                case 122:
                case 134:
                    regions = 6;
                    break;

                default:
                    throw new BradeNex.Framework.Ex.UnexpectedException("十字形DM遇到异常错误，调试。");
            }
            // With width 30: regions 2, newSize 32, and regionSize 32/2-2 = 14. Width 58 gives 64
            // and 14; width 110 gives 120 and 18.
            int newSize = width + 2 * (regions - 1);
            int regionSize = newSize / regions - 2;
            ZXing.QrCode.Internal.ByteMatrix res = new ZXing.QrCode.Internal.ByteMatrix(newSize, newSize);
            // row is the next output row and rowCounter is the position inside the current region.
            // The first and last source rows, which form the outer border, do not advance the
            // counter.
            int row = 0;
            int rowCounter = 0;
            for (int i = 0; i < width; i++)
            {
                if (i > 0 && i < width - 1)
                    rowCounter++;
                if (rowCounter > regionSize)
                    rowCounter = 1;
                // When the counter restarts at 1 after a full region (never at i=1), two rows are
                // written before the source row: one all dark, then one dark at even columns. For
                // width 30 this happens at i=15: output rows 15 and 16 are filled, and source row
                // 15 is copied into output row 17.
                if (rowCounter == 1 && i > 1)
                {
                    for (int j = 0; j < newSize; j++)
                    {
                        res.Array[row][j] = 1;
                        res.Array[row + 1][j] = (byte)((j % 2 == 0) ? 1 : 0);
                    }
                    row += 2;
                }
                // Resetting to 0 at regionSize makes the next inner row count as 1, which triggers
                // a separator. For width 30 the reset happens at i=14 and i=28. After i=28 the
                // next row is the border, which does not increment the counter, so no separator
                // follows the last region.
                if (rowCounter == regionSize)
                    rowCounter = 0;
                int col = 0;
                int colCounter = 0;
                // Columns are counted the same way. In each inserted column pair, the first column
                // is dark on odd output rows and the second is dark throughout. These writes touch
                // only the current source row, so the separator rows already written stay intact.
                for (int k = 0; k < width; k++)
                {
                    if (k > 0 && k < width - 1)
                        colCounter++;
                    if (colCounter > regionSize)
                        colCounter = 1;
                    if (colCounter == 1 && k > 1)
                    {
                        res.Array[row][col] = (byte)((row % 2 == 1) ? 1 : 0);
                        res.Array[row][col + 1] = 1;
                        col += 2;
                    }
                    // Copies the source module into its shifted position. After the last source
                    // row, row equals newSize, e.g. 30 + 2 = 32.
                    res.Array[row][col] = matrix.Array[i][k];
                    col++;
                }
                row++;
            }
            return res;
        }
    }
}
