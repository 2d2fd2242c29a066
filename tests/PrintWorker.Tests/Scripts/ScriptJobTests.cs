/*
 * Runs label jobs end to end by posting JSON requests to the program's HTTP routes, then checks
 * the computed per-row values and the rendered PNG images. Each test runs its body through
 * InProgram.Run, with WithHttp starting the HTTP side first, and sends a label template plus row
 * data through Post. Results are checked as exact JSON strings, by decoding barcodes with ZXing,
 * or by measuring pixel regions with Ink and pixel bands. Several tests share the Label and Memo
 * templates, so editing a field or variable there changes several expected strings at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using ZXing;
using Xunit;
using global::PrintWorker.Job;

namespace PrintWorker.Tests.Scripts
{
    /// <summary>The jobs that run data\Res scripts in V8, through the program's own routes.</summary>
    public class ScriptJobTests
    {
        // 字段、组合变量（固定、字段、日期格式、换行、脚本）、afterCompute，与一个二维码
        const string Label = @"{""paper"":{""width"":50,""height"":30,""pageWidth"":50,""pageHeight"":30,""point"":203},
""labelHead"":{""name"":""T1"",""afterCompute"":""CS.setValue('code', CS.getValue('code') + '/' + $.qty)""},
""fields"":{""code"":{""value"":""X""},""qty"":{""value"":""1""},""day"":{""type"":""date"",""rule_date_format"":""dd.MM.yyyy"",""value"":""2000-01-01""}},
""variables"":{""line"":[{""type"":""fixed"",""value"":""Q:""},{""type"":""field"",""value"":""qty""},{""type"":""script"",""value"":""'x2=' + $.qty*2""}],
""stamp"":[{""type"":""field"",""value"":""day"",""format"":""yyyyMMdd""},{""type"":""symbol"",""value"":""BR""},{""type"":""scriptBlock"",""value"":""return CS.getValue('code').length""}]},
""elements"":[{""head"":{""name"":""b1"",""elementType"":""barcode"",""valueRef"":""code"",""scanRef"":""code""},""position"":{""left"":1,""top"":1,""width"":14,""height"":14},""barcode"":{""type"":""QR_CODE""}},
{""head"":{""name"":""t1"",""elementType"":""text"",""valueRef"":""line""},""position"":{""left"":2,""top"":18,""width"":40,""height"":4},""text"":{""size"":8}},
{""head"":{""name"":""t2"",""elementType"":""text"",""valueRef"":""day""},""position"":{""left"":2,""top"":22,""width"":40,""height"":4},""text"":{""size"":8}},
{""head"":{""name"":""t3"",""elementType"":""text"",""valueRef"":""stamp""},""position"":{""left"":20,""top"":2,""width"":25,""height"":8},""text"":{""size"":8}}]}";

        /// <summary>
        /// The first inner array is the header that names the fields, and each later array is one
        /// label row. The second date carries a time part, and the expected output shows it still
        /// formats to 31.12.2024.
        /// </summary>
        const string Rows = "[[\"code\",\"qty\",\"day\"],[\"A-17\",\"3\",\"2024-03-05\"],[\"B\",\"5\",\"2024-12-31 08:00:00\"]]";

        // 分组标签：两个换行文本元素（组合变量：脚本；带字体的片段）各只容一行，其余行接到后续标签（高 h 毫米）
        static string Memo(int h) => @"{""paper"":{""width"":40,""height"":" + h + @",""pageWidth"":40,""pageHeight"":" + h + @",""point"":203},
""fields"":{""memo"":{""value"":""""}},""variables"":{""mv"":[{""type"":""script"",""value"":""CS.getValue('memo')""}],
""fv"":[{""type"":""field"",""value"":""memo"",""sectionFont"":{""name"":""Arial"",""size"":""8"",""bold"":true}}]},
""elements"":[{""head"":{""name"":""m"",""elementType"":""text"",""valueRef"":""mv""},""position"":{""left"":1,""top"":1,""width"":38,""height"":2.5},""text"":{""size"":10,""wordWrap"":true}},
{""head"":{""name"":""f"",""elementType"":""text"",""valueRef"":""fv""},""position"":{""left"":1,""top"":5,""width"":38,""height"":2.5},""text"":{""size"":10,""wordWrap"":true}}]}";

        /// <summary>
        /// Serializes the anonymous request object to JSON, posts it in-process and returns the
        /// parsed root, so tests can read properties such as ok, error, base64 or cvData.
        /// </summary>
        static JsonElement Post(string route, object req) => JsonDocument.Parse(InProgram.Post(route, JsonSerializer.Serialize(req))).RootElement;

        /// <summary>
        /// Drops everything up to the first comma, which removes a data-URL prefix. With no comma,
        /// IndexOf gives -1, the start index becomes 0, and the whole string is decoded.
        /// </summary>
        static Bitmap Png(string base64) => new Bitmap(new MemoryStream(Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1))));

        /// <summary>
        /// ZXing looks only for the one expected format. PureBarcode is set for every format except
        /// QR, because the QR code is decoded from a full label page with text beside it.
        /// </summary>
        static string Decode(Bitmap bmp, BarcodeFormat format) => new BarcodeReader
        {
            Options = { PossibleFormats = new[] { format }, TryHarder = true, PureBarcode = format != BarcodeFormat.QR_CODE }
        }.Decode(bmp)?.Text;

        /// <summary>
        /// Returns the bounding box of pixels that are not fully transparent and pass the dark
        /// predicate. The right and bottom edges are exclusive.
        /// </summary>
        static Rectangle Ink(Bitmap b, Func<Color, bool> dark)
        {
            // The box starts inverted, with the minimums at full size and the maximums at zero, so
            // the first matching pixel sets all four edges.
            int x0 = b.Width, y0 = b.Height, x1 = 0, y1 = 0;
            for (int y = 0; y < b.Height; y++)
                for (int x = 0; x < b.Width; x++)
                    if (b.GetPixel(x, y).A > 0 && dark(b.GetPixel(x, y)))
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x + 1); y1 = Math.Max(y1, y + 1);
                    }
            // If no pixel matched, x1 stays 0 and x0 stays at Width, so Empty is returned. Tests
            // use IsEmpty to assert that no pixel of a colour was drawn.
            return x1 > x0 ? Rectangle.FromLTRB(x0, y0, x1, y1) : Rectangle.Empty;
        }

        static void WithHttp(Action body)
        {
            // The HTTP side must be started before the body, because every test body reaches the
            // routes through Post.
            InProgram.StartHttp();
            body();
        }

        [V8Fact]
        public void RawDataIsMadeRipeAndPrinted()
        {
            InProgram.Run(this, () => WithHttp(() =>
            {
                // Row 1 traced: afterCompute turns code A-17 into A-17/3, which shows in both the
                // b1 value and scan. The line variable joins Q:, qty 3 and the script result x2=6.
                JsonElement r = Post("/LabelPrint/PrintVLabel", new { printerName = "VALDALIO_BASE64", type = "VLabel", content = Label, data = Rows });
                // stamp ends in 4 and 1, which are the lengths of A-17 and B before afterCompute
                // appended /qty. The expected values therefore show the scriptBlock variable is
                // evaluated before afterCompute.
                Assert.Equal(
                    "[{\"b1\":{\"value\":\"A-17/3\",\"scan\":\"A-17/3\"},\"t1\":{\"value\":\"Q:3x2=6\"},\"t2\":{\"value\":\"05.03.2024\"},\"t3\":{\"value\":\"20240305\\n4\"}}," +
                    "{\"b1\":{\"value\":\"B/5\",\"scan\":\"B/5\"},\"t1\":{\"value\":\"Q:5x2=10\"},\"t2\":{\"value\":\"31.12.2024\"},\"t3\":{\"value\":\"20241231\\n1\"}}]",
                    r.GetProperty("ripDataString").GetString());
                Bitmap page = Png(r.GetProperty("base64")[0].GetString());
                // At point 203 per inch, 50 mm is 399.6 pixels and 30 mm is 239.8, which round to
                // 400 by 240.
                Assert.Equal(new Size(400, 240), page.Size);
                // The QR code carries the value after afterCompute, not the raw field value.
                Assert.Equal("A-17/3", Decode(page, BarcodeFormat.QR_CODE));
            }));
        }

        [V8Fact]
        public void MissingReferenceFailsTheJob()
        {
            InProgram.Run(this, () => WithHttp(() =>
            {
                // The replace only hits t3's valueRef, because the variables key "stamp" is
                // followed by a colon rather than a closing brace.
                JsonElement r = Post("/EmbeddedPrint/Print", new { printerName = "VALDALIO_BASE64", timeout = 200, content = Label.Replace("\"stamp\"}", "\"nope\"}"), data = Rows });
                Assert.False(r.GetProperty("ok").GetBoolean());
                Assert.Contains("Element refers to a variable (nope) that does not exist", r.GetProperty("error").GetString());
                // ripe data that is no JSON
                r = Post("/LabelPrint/PrintVLabel", new { printerName = "VALDALIO_BASE64", type = "VLabel", content = Label, data = "[{", dataIsRaw = false });
                // With dataIsRaw false, the data is read as ripe JSON, and the truncated "[{" must
                // make the job report failure.
                Assert.False(r.GetProperty("ok").GetBoolean());
            }));
        }

        [V8Fact]
        public void CombinedVariablesAreComputedAndUploaded()
        {
            InProgram.Run(this, () => WithHttp(() =>
            {
                // Per row, the combined-variable output holds only the variables line and stamp,
                // with the same values the print route produced.
                const string cv = "[{\"line\":\"Q:3x2=6\",\"stamp\":\"20240305\\n4\"},{\"line\":\"Q:5x2=10\",\"stamp\":\"20241231\\n1\"}]";
                Assert.Equal(cv, Post("/LabelPrint/LocalGetCombineVariantData", new { type = "VLabel", content = Label, data = Rows }).GetProperty("cvData").GetString());
                // a row without a date leaves the formatted date empty
                Assert.Equal("[{\"line\":\"Q:3x2=6\",\"stamp\":\"\\n4\"}]", Post("/LabelPrint/LocalGetCombineVariantData",
                    new { type = "VLabel", content = Label, data = "[[\"code\",\"qty\",\"day\"],[\"A-17\",\"3\",\"\"]]" }).GetProperty("cvData").GetString());

                // 云端路由还把结果上传到 BradeNexSV（指向本机的监听）
                var listener = new HttpListener();
                // This listener receives the upload that the cloud route sends once the server
                // address field below is pointed at this port.
                listener.Prefixes.Add("http://127.0.0.1:4196/");
                listener.Start();
                string upload = null;
                // Only the first request is captured: its path and body, joined by a space. The
                // response is then closed so the sender is not left waiting.
                var got = listener.GetContextAsync().ContinueWith(t =>
                {
                    upload = t.Result.Request.Url.AbsolutePath + " " + new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                    t.Result.Response.Close();
                });
                try
                {
                    // Sets a non-public static address field by reflection so the upload goes to
                    // the local listener. The field is looked up by name, so renaming it makes
                    // this lookup fail.
                    typeof(global::PrintWorker.Service.HttpServer).Assembly.GetType("PrintWorker.Config.ProjectConfig")
                        .GetField("_BradeNexSV", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, "http://127.0.0.1:4196");
                    Assert.Equal(cv, Post("/LabelPrint/GetCombineVariantData", new { type = "VLabel", content = Label, data = Rows, taskId = 7 }).GetProperty("cvData").GetString());
                    // Waits up to 60 seconds for the upload; the finally block then stops the
                    // listener.
                    Assert.True(got.Wait(60000));
                }
                finally { listener.Stop(); }
                Assert.StartsWith("/cloud/api/print/pdf/uploadCVData ", upload);
                // The substring starts at the space, and JSON parsing skips it as leading
                // whitespace.
                var body = JsonDocument.Parse(upload.Substring(upload.IndexOf(' '))).RootElement;
                Assert.Equal("returnCombineVariantData", body.GetProperty("action").GetString());
                Assert.Equal(cv, body.GetProperty("cvData").GetString());
                // The taskId from the request comes back unchanged in the upload body.
                Assert.Equal(7, body.GetProperty("taskId").GetInt32());
            }));
        }

        [V8Fact]
        public void GroupLabelContinuesOnTheNextLabels()
        {
            InProgram.Run(this, () => WithHttp(() =>
            {
                // 三行文本：第一张用 G1（12 mm），其余两张用 G2（20 mm），拼成一张图，间隔 IMAGE_MARGIN
                JsonElement r = Post("/LabelPrint/PrintGroupLabel", new
                {
                    printerName = "GetPNGImage", type = "VLabel", group = new[] { "G1", "G2" },
                    allLabels = new Dictionary<string, string> { { "G1", Memo(12) }, { "G2", Memo(20) } },
                    data = new[] { new { memo = "one\ntwo\nthree" } }
                });
                Bitmap all = Png(r.GetProperty("base64")[0].GetString());
                // At 203 per inch, 40 mm is 320 pixels wide. In height, 12 mm is 96 and each 20 mm
                // label is 160, with two 30-pixel gaps between the three labels.
                Assert.Equal(new Size(320, 96 + 160 + 160 + 2 * 30), all.Size);
                // 第二、三张的文本行不同（"two"、"three"）
                Func<int, string> band = top => string.Concat(Enumerable.Range(0, 64 * 320).Select(i => all.GetPixel(i % 320, top + i / 320).R > 128 ? '0' : '1'));
                // band reads 64 rows of the 320-pixel-wide image starting at top, writing 1 for
                // dark pixels (red at most 128). Top 126 is 96 + 30, the start of the second
                // label, and 316 is 126 + 160 + 30, the start of the third. Differing bands show
                // different lines were printed.
                Assert.NotEqual(band(126), band(316));
            }));
        }

        [V8Fact]
        public void EmbeddedGroupLabelPrintsEachRow()
        {
            InProgram.Run(this, () => WithHttp(() =>
            {
                Post("/EmbeddedPrint/PrintGroupLabel", new
                {
                    printerName = "VALDALIO_BASE64", type = "VLabel", group = "[\"G1\"]",
                    allLabels = new Dictionary<string, string> { { "G1", Memo(12) } }, data = "[[\"memo\"],[\"alpha\"],[\"beta\"]]"
                });
                // The test expects the two data rows to become jobs 1 and 2, each with one image
                // and its own ripe data.
                foreach (var (id, memo) in new[] { (1, "alpha"), (2, "beta") })
                {
                    Assert.Single(JobStatus.GetJobImage(id));
                    // The script variable mv and the field variable fv with a section font both
                    // resolve to the row's memo text.
                    Assert.Equal("[{\"m\":{\"value\":\"" + memo + "\"},\"f\":{\"value\":\"" + memo + "\"}}]", JobBase.getRipeDataString(id));
                }
            }));
        }

        /// <summary>
        /// Renders a single barcode element at 300 dpi, using the value as the scan data too. w and
        /// h go into the position as its size.
        /// </summary>
        static JsonElement DrawBarcode(string value, string barcode, int w, int h) => Post("/ElementBase64/Base64", new
        {
            dpiX = 300, dpiY = 300, textString = "{}", frameString = "{}", barcodeString = barcode,
            headString = JsonSerializer.Serialize(new { name = "bc", elementType = "barcode", value, scan = value }),
            positionString = JsonSerializer.Serialize(new { width = w, height = h })
        });

        [V8Fact]
        public void BwipJsDrawsDataMatrixAndMicroPdf417()
        {
            InProgram.Run(this, () => WithHttp(() =>
            {
                Bitmap dm = Png(DrawBarcode("HELLO-123", "{\"type\":\"DATA_MATRIX\",\"russion\":true}", 15, 15).GetProperty("base64").GetString());
                Assert.Equal("HELLO-123", Decode(dm, BarcodeFormat.DATA_MATRIX));
                // AUTO-RECTANGLE in a 30 by 10 box should give a rectangular symbol. The check
                // below confirms the ink is more than twice as wide as it is tall.
                Bitmap rect = Png(DrawBarcode("RECT-42", "{\"type\":\"DATA_MATRIX\",\"russion\":true,\"size\":\"AUTO-RECTANGLE\"}", 30, 10).GetProperty("base64").GetString());
                Assert.Equal("RECT-42", Decode(rect, BarcodeFormat.DATA_MATRIX));
                // Dark means a red channel below 60, which counts black modules and ignores the
                // lighter background.
                Rectangle ink = Ink(rect, c => c.R < 60);
                Assert.True(ink.Width > 2 * ink.Height, ink.ToString());

                // ZXing 不读 MicroPDF417：检查画出了模块（黑色），而不是错误文字（红色）
                Bitmap mp = Png(DrawBarcode("HELLO-123", "{\"type\":\"MICRO_PDF_417\",\"aspectRatio\":\"2\"}", 30, 15).GetProperty("base64").GetString());
                // Finding no strongly red pixels means no error text was drawn.
                Assert.True(Ink(mp, c => c.R > 200 && c.G < 80).IsEmpty);
                // Dark ink wider than 100 pixels shows that modules were drawn across the symbol.
                Assert.True(Ink(mp, c => c.R < 60).Width > 100);
            }));
        }
    }
}
