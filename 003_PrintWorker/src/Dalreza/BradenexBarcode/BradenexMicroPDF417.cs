/*
 * Renders a MicroPDF417 symbol by running JavaScript barcode code in a pooled V8 engine and
 * reading its module grid back as JSON. The grid is copied into a ByteMatrix and passed to the
 * shared Barcode2D drawing routine. Any exception is drawn as an error message at (x, y) instead.
 */
using BradeNex.Framework.Util;
using Microsoft.ClearScript.V8;
using PrintWorker.ClearScript;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ZXing.Common;
using ZXing.PDF417.Internal;
using ZXing.QrCode.Internal;

namespace Dalreza.BradenexBarcode
{
    public class BradenexMicroPDF417 : Barcode2D
    {
        public static void Draw(Graphics g, string value, PDF417ErrorCorrectionLevel eclevel, PDF417AspectRatio ratio, string version, int x, int y, int w, int h, Color blackColor, Color whiteColor, string textAlign, string verticalAlign, string textPosition, int MF, int minLineWidthPixel)
        {
            int errorCorrectionLevel = (int)eclevel;
            int aspectRatio = (int)ratio;

            try
            {
                V8ScriptEngine eng = JsEnginePool.GetEngine();
                // These settings are applied every time an engine is taken from the pool, before
                // any script is compiled or run on it.
                eng.DocumentSettings.AccessFlags = Microsoft.ClearScript.DocumentAccessFlags.EnableFileLoading;
                eng.DefaultAccess = Microsoft.ClearScript.ScriptAccess.Full;

                string path = UtilFile.Combine(Application.StartupPath, @"data\Res");
                string text1 = path + @"\bwip-js-min.js";
                string js1 = File.ReadAllText(text1);
                text1 = path + @"\barcoderaw.js";
                string js2 = File.ReadAllText(text1);

                // The two sources are joined in this order and executed as one script before raw
                // is called on the engine below.
                string js = js1 + "\r\n" + js2;
                V8Script script = eng.Compile(js);

                eng.Execute(script);

                string type = "micropdf417";
                string param = "rowmult=2";
                // Enum values below 5 are used directly as the row multiplier, so a value of 3
                // gives "rowmult=3"; any other value keeps 2.
                if (aspectRatio < 5)
                {
                    param = string.Format("rowmult={0}", aspectRatio);
                }
                // A blank or "auto" version adds nothing; otherwise a version of "4" turns
                // "rowmult=2" into "rowmult=2 version=4".
                if (version != null && version.Trim().Length > 0 && !version.Equals("auto", StringComparison.OrdinalIgnoreCase))
                {
                    param += " version=" + version;
                }
                dynamic js_result = eng.Script.raw(type, value, param);

                System.Text.Json.JsonElement js_result_deserialze = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(js_result);

                // Only the first element of the result is read: pixs is a flat row-major list of
                // pixx * pixy values, so column cc of row rr is at index rr * pixx + cc, and 1
                // marks a dark module.
                System.Text.Json.JsonElement pixs = js_result_deserialze[0].GetProperty("pixs");
                int pixx = js_result_deserialze[0].GetProperty("pixx").GetInt32();
                int pixy = js_result_deserialze[0].GetProperty("pixy").GetInt32();
                ByteMatrix byteMatrix = new ByteMatrix(pixx, pixy);
                for (int rr = 0; rr < pixy; rr++)
                {
                    for (int cc = 0; cc < pixx; cc++)
                    {
                        byteMatrix.set(cc, rr, pixs[rr * pixx + cc].GetInt32() == 1);
                    }
                }

                // The minimum line width is scaled by MF, so minLineWidthPixel 2 with MF 3 gives
                // 6.
                DrawMatrix(g, byteMatrix, x, y, w, h, textAlign, verticalAlign, textPosition,
                    "", blackColor, blackColor, "",
                    null,
                    whiteColor, minLineWidthPixel * MF);
            }
            catch (Exception ex)
            {
                DrawErr(g, x, y, ex.Message);
            }
        }
    }
}
