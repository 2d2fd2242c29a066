/*
 * Calls the HTTP routes that draw, measure and list without V8, and checks their output. Images
 * are checked by decoding barcodes from the returned PNGs, and prints by finding a page of the
 * right size written by the CUPS "PDF" queue. Post, Png, Scan, PdfPrinted and the DLabel template
 * are shared with the other route test classes. Routes that need the HTTP server call
 * InProgram.StartHttp first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace PrintWorker.Tests.Routes
{
    /// <summary>Element previews, lists, text metrics and DLabel printing: the routes that need no V8.</summary>
    public class RenderTests
    {
        // A DLabel template (Bradenex.DLabel.BradenexLabel): a text and a CODE_128 with its text below, 41 x 27 mm.
        internal const string DLabel = "{\"paper\":{\"width\":41,\"height\":27,\"pageWidth\":41,\"pageHeight\":27,\"rows\":1,\"cols\":1},\"elements\":["
            + "{\"head\":{\"name\":\"t1\",\"elementType\":\"text\"},\"sections\":[],\"font\":{\"name\":\"DejaVu Sans\",\"size\":12},\"frame\":{},\"position\":{\"left\":2,\"top\":1,\"width\":36,\"height\":7}},"
            + "{\"head\":{\"name\":\"b1\",\"elementType\":\"barcode\",\"barcodeType\":\"CODE_128\"},\"font\":{\"name\":\"DejaVu Sans\",\"size\":8},\"frame\":{},\"position\":{\"left\":2,\"top\":9,\"width\":36,\"height\":16,\"verticalAlign\":\"bottom\"}}]}";

        /// <summary>
        /// Posts a body and returns the parsed JSON reply. A string body is sent as it is, and any
        /// other object is serialized first.
        /// </summary>
        internal static JsonElement Post(string route, object body)
        {
            return JsonDocument.Parse(InProgram.Post(route, body as string ?? JsonSerializer.Serialize(body))).RootElement;
        }

        /// <summary>The PNG of a base64 string (with or without its data: prefix), laid on white.</summary>
        internal static Bitmap Png(string base64)
        {
            // Decodes the text after the first comma. With no comma, IndexOf returns -1, so the
            // whole string is decoded.
            using (var img = Image.FromStream(new MemoryStream(Convert.FromBase64String(base64.Substring(base64.IndexOf(',') + 1)))))
            {
                var bmp = new Bitmap(img.Width, img.Height);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // Transparent pixels become white, so dark bars stand out for the barcode
                    // reader.
                    g.Clear(Color.White);
                    g.DrawImage(img, 0, 0, img.Width, img.Height);
                }
                return bmp;
            }
        }

        internal static string Scan(Bitmap bmp)
        {
            // Returns null when no barcode is found, so an Assert.Equal against the expected text
            // fails instead of throwing.
            return new ZXing.BarcodeReader { Options = { TryHarder = true } }.Decode(bmp)?.Text;
        }

        [Fact]
        public void TextWidthHeightMeasuresInMillimetres() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            // 10 pt "Hello" is about 9 mm wide and 4 mm high
            JsonElement r = Post("/ElementBase64/TextWidthHeight", new { fontName = "DejaVu Sans", fontSize = 10, measureString = "Hello", frameWidth = 0.5 });
            // The ranges are loose because glyph widths depend on the font files installed.
            Assert.InRange(r.GetProperty("width").GetDouble(), 8.5, 11.5);
            Assert.InRange(r.GetProperty("height").GetDouble(), 4, 6);
        });

        [Fact]
        public void ElementPreviewsDrawOneVLabelAndOneDLabelElement() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            JsonElement v = Post("/ElementBase64/Base64", new
            {
                dpiX = 300, dpiY = 300,
                headString = "{\"name\":\"b1\",\"elementType\":\"barcode\",\"value\":\"AB12\",\"scan\":\"AB12\"}",
                positionString = "{\"width\":40,\"height\":15}", frameString = "{}",
                textString = "{\"name\":\"DejaVu Sans\",\"size\":8}", barcodeString = "{\"type\":\"CODE_128\"}"
            });
            Bitmap bmp = Png(v.GetProperty("base64").GetString());
            // 40 mm / 25.4 × 300 = 472.4, which gives 472 px; 15 mm gives 177.2, which gives 177
            // px.
            Assert.Equal(new Size(472, 177), bmp.Size); // 40 x 15 mm at 300 dpi
            Assert.Equal("AB12", Scan(bmp));
            // A rectangular (DMRE) size is drawn as a square symbol.
            v = Post("/ElementBase64/Base64", new
            {
                dpiX = 300, dpiY = 300,
                headString = "{\"name\":\"d1\",\"elementType\":\"barcode\",\"value\":\"HELLO-123\",\"scan\":\"HELLO-123\"}",
                positionString = "{\"width\":15,\"height\":15,\"marginLeft\":1,\"marginTop\":1,\"marginRight\":1,\"marginBottom\":1}", frameString = "{}",
                textString = "{\"name\":\"DejaVu Sans\",\"size\":8}", barcodeString = "{\"type\":\"DATA_MATRIX\",\"size\":\"dmre 8*48\"}"
            });
            // Only the decoded text is checked, since the symbol's shape is not compared.
            Assert.Equal("HELLO-123", Scan(Png(v.GetProperty("base64").GetString())));

            JsonElement d = Post("/ElementGenerator/Base64", new
            {
                dpiX = 300, dpiY = 300, text = "AB12", value = "AB12",
                headString = "{\"name\":\"b1\",\"elementType\":\"barcode\",\"barcodeType\":\"CODE_128\"}",
                positionString = "{\"width\":40,\"height\":15,\"verticalAlign\":\"bottom\"}", frameString = "{}",
                fontString = "{\"name\":\"DejaVu Sans\",\"size\":8}"
            });
            bmp = Png(d.GetProperty("base64").GetString());
            // Twice the 472.4 × 177.2 px of the first preview gives 945 × 354.
            Assert.Equal(new Size(945, 354), bmp.Size); // drawn twice as large below 600 dpi
            Assert.Equal("AB12", Scan(bmp));
            // A UPC without a value shows the sample code.
            d = Post("/ElementGenerator/Base64", new
            {
                dpiX = 300, dpiY = 300, text = "", value = "",
                headString = "{\"name\":\"u1\",\"elementType\":\"barcode\",\"barcodeType\":\"UPC\"}",
                positionString = "{\"width\":40,\"height\":20}", frameString = "{}",
                fontString = "{\"name\":\"DejaVu Sans\",\"size\":8}"
            });
            // With empty text and value, the UPC symbol still decodes to a fixed code.
            Assert.Equal("639382000393", Scan(Png(d.GetProperty("base64").GetString())));
        });

        [Fact]
        public void PdfPaperSizeIsSetOnEveryPageWhateverTheLengthOfItsCropBox() => InProgram.Run(this, () =>
        {
            // Not a real PDF: only the CropBox text is rewritten, so plain text stands in for it.
            string pdf = Path.Combine(InProgram.Folder, "crop.pdf");
            File.WriteAllText(pdf, "A/CropBox [0 0 10 20]\n/MediaBox B/CropBox [0.0 0.0 100.25 20]\n/MediaBox C");
            Bradenex.VLabel.UtilBradenexLabel.ModifyPdfPaperSize(pdf, 40, 30);
            // 40 mm is 113.386 pt and 30 mm is 85.039 pt, so the bottom is 20 − 85.039 = −65.039.
            // Both boxes, of different text lengths, are replaced by the same string.
            string box = "/CropBox [ 0.0 -65.039 113.386 20 ]\n"; // 40 x 30 mm, the top of the first box kept
            Assert.Equal("A" + box + "/MediaBox B" + box + "/MediaBox C", File.ReadAllText(pdf));
        });

        [Fact]
        public void PrinterAndFontListsNameTheQueueTheVirtualPrintersAndTheFonts() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            // The list routes return entries either as plain names or as objects with a Name, and
            // both forms are accepted.
            Func<string, string[]> names = route => Post(route, "{\"withDPI\":true}").GetProperty("printers").EnumerateArray()
                .Select(p => p.ValueKind == JsonValueKind.String ? p.GetString() : p.GetProperty("Name").GetString()).ToArray();
            Assert.Contains("PDF", names("/EmbeddedPrint/GetPrinterList"));
            // Except leaves nothing only if the list holds all three virtual printers.
            Assert.Empty(new[] { "PDF", "VALDALIO Image Document Writer", "VALDALIO Image Desktop Writer" }.Except(names("/WebPrint/GetPrinterList")));
            JsonElement pro = Post("/WebPrint/GetPrinterListPro", "{\"withDPI\":true}").GetProperty("printers");
            JsonElement pdf = pro.EnumerateArray().First(p => p.GetProperty("Name").GetString() == "PDF");
            Assert.True(pdf.GetProperty("DPI").GetDouble() > 0);
            Assert.Contains("打印为矢量PDF文件", names("/WebPrint/GetPrinterListPro"));
            // No USB printers exist where the tests run.
            Assert.Empty(names("/WebPrint/GetUSBPrinterList"));

            JsonElement fonts = Post("/WebPrint/GetFontList", "{}");
            // The count the route reports must agree with the array it returns.
            Assert.Equal(fonts.GetProperty("count").GetInt32(), fonts.GetProperty("fonts").GetArrayLength());
            Assert.Contains("DejaVu Sans", fonts.GetProperty("fonts").EnumerateArray().Select(f => f.GetString()));
        });

        [Fact]
        public void CalcMultiLineAndHeightBreaksTextIntoLinesOfTheElementWidth() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            string text = "Labels printed here wrap over several lines of one text element";
            JsonElement r = Post("/WebPrint/CalcMultiLineAndHeight", new
            {
                eleJsonString = "{\"head\":{\"name\":\"t\",\"elementType\":\"text\"},\"position\":{\"width\":20,\"height\":10},\"frame\":{},\"text\":{\"name\":\"DejaVu Sans\",\"size\":10,\"wordWrap\":true}}",
                value = text, paperString = "{\"width\":40,\"height\":30,\"point\":203}", fieldsString = "{}", variablesString = "{}"
            });
            JsonElement[] lines = JsonDocument.Parse(r.GetProperty("calcResult").GetString()).RootElement.EnumerateArray().ToArray();
            Assert.True(lines.Length > 1);
            Assert.All(lines, l => Assert.True(l.GetProperty("height").GetDouble() > 0));
            // Joining the first word of each line, with spaces removed, rebuilds the text only if
            // every line carries its whole text and no text is lost or repeated across lines.
            Assert.Equal(text.Replace(" ", ""), string.Concat(lines.Select(l => l.GetProperty("words")[0].GetProperty("word").GetString())).Replace(" ", ""));
        });

        /// <summary>The CUPS queue "PDF" (cups-pdf) writes each job into ~/PDF; the label's page size tells it apart.</summary>
        internal static bool PdfPrinted(DateTime since, string mediaBox)
        {
            // cups-pdf output goes into $HOME/PDF.
            string dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // Polls for up to 60 s (600 × 100 ms).
            for (int i = 0; i < 600; i++)
            {
                // A file matches only if it was written since the given time and its MediaBox
                // starts at 0 0 with the given width and height in points. The regex accepts both
                // roundings.
                if (Directory.Exists(dir) && Directory.GetFiles(dir, "*.pdf").Any(f => File.GetLastWriteTime(f) >= since
                    && Regex.IsMatch(File.ReadAllText(f), @"MediaBox\s*\[0 0 " + mediaBox + @"\]")))
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void PrintDLabelPrintsOnTheCupsQueue() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            // One second back, so a file stamped within the same second still counts.
            DateTime since = DateTime.Now.AddSeconds(-1);
            JsonElement r = Post("/WebPrint/PrintDLabel", new { printerName = "PDF", content = DLabel, data = new object[] { new { t1 = "Hello", b1 = new { value = "AB12", text = "AB12" } } } });
            Assert.True(r.GetProperty("ok").GetBoolean());
            // 41 × 27 mm is 116.2 × 76.5 pt, so widths of 115 or 116 and heights of 76 or 77 are
            // accepted.
            Assert.True(PdfPrinted(since, "11[56] 7[67]"), "no 41 x 27 mm page in ~/PDF");
        });

        [Fact]
        public void ShowPrinterSettingsOpensThePrintDialogOverATopForm() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            // The route replies only once the dialog closes, so it is posted on another thread.
            Task<string> reply = Task.Run(() => InProgram.Post("/WebPrint/ShowPrinterSettings", "{\"title\":\"x\",\"printerName\":\"PDF\"}"));
            Form dialog = null;
            // Polls up to 10 s for the top form, then looks for the dialog titled Print among the
            // open forms.
            for (int i = 0; i < 100 && dialog == null; i++)
            {
                Thread.Sleep(100);
                Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                if (open.Any(f => f is global::PrintWorker.PrintWorker.FormTopDialog))
                    dialog = open.FirstOrDefault(f => f.Text == "Print");
            }
            Assert.NotNull(dialog);
            // Closed on its own UI thread through BeginInvoke.
            dialog.BeginInvoke((Action)dialog.Close);
            // Closing the dialog lets the request finish. The reply's result must still be true.
            Assert.True(reply.Wait(20000));
            Assert.True(JsonDocument.Parse(reply.Result).RootElement.GetProperty("result").GetBoolean());
        });
    }
}
