/*
 * Prints a VLabel template whose field "code" is shown as text and as CODE_128, rendered with V8
 * to previews, CUPS, virtual printers and printer command streams. Print merges each test's extra
 * options into one request, always with the same template, timeout and single AB12 row. Outputs
 * are checked by decoding the barcode, by page size or by file contents. WaitFile waits for
 * outputs written after the reply.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using BradeNex.Framework.Util;
using Xunit;
using static PrintWorker.Tests.Routes.RenderTests;

namespace PrintWorker.Tests.Routes
{
    /// <summary>VLabel printing (Bradenex.VLabel.BradenexLabel): the data are computed and the pages drawn with V8.</summary>
    public class RenderV8Tests
    {
        // A VLabel template (BradenexLabel.LoadLabel): field "code" shown as text and as CODE_128, 40 x 30 mm at 203 dpi.
        const string Label = "{\"paper\":{\"width\":40,\"height\":30,\"pageWidth\":40,\"pageHeight\":30,\"rows\":1,\"cols\":1,\"point\":203},"
            + "\"labelHead\":{\"name\":\"t\"},\"variables\":{},\"fields\":{\"code\":{\"name\":\"code\",\"type\":\"string\"}},\"elements\":[ELEMENTS]}";
        /// <summary>
        /// Text from 2 to 10 mm down the label, then a barcode from 12 to 27 mm, both 36 mm wide.
        /// </summary>
        const string Elements = "{\"head\":{\"name\":\"t1\",\"elementType\":\"text\",\"valueRef\":\"code\"},\"position\":{\"left\":2,\"top\":2,\"width\":36,\"height\":8},\"frame\":{},\"text\":{\"name\":\"DejaVu Sans\",\"size\":12,\"verticalAlign\":\"top\"}},"
            + "{\"head\":{\"name\":\"b1\",\"elementType\":\"barcode\",\"valueRef\":\"code\",\"scanRef\":\"code\"},\"position\":{\"left\":2,\"top\":12,\"width\":36,\"height\":15},\"frame\":{},\"text\":{\"name\":\"DejaVu Sans\",\"size\":8},\"barcode\":{\"type\":\"CODE_128\"}}";

        /// <summary>A print request for the label; the emulated x64 machine is slow, hence the long timeout.</summary>
        internal static JsonElement Print(string route, string printer, object extra = null, string elements = Elements)
        {
            // The extra object round-trips through JSON into a dictionary, so its properties can
            // be merged with the fixed keys below. Those keys overwrite any of the same name.
            var body = JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, object>>(JsonSerializer.Serialize(extra ?? new { }));
            body["printerName"] = printer;
            body["type"] = "VLabel";
            body["timeout"] = 240;
            body["content"] = Label.Replace("ELEMENTS", elements);
            body["data"] = "[{\"code\":\"AB12\"}]";
            return Post(route, body);
        }

        /// <summary>Waits until the file is written and closed.</summary>
        static string WaitFile(string file)
        {
            // Up to 120 s. The sleep runs after each failed try, because the loop breaks before
            // the increment clause once the file opens.
            for (int i = 0; i < 1200; i++, Thread.Sleep(100))
            {
                // FileShare.None fails while the writer still holds the file open, and an empty
                // file keeps the wait going.
                try { using (var f = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.None)) if (f.Length > 0) break; }
                catch (IOException) { }
            }
            // Returned even on timeout, so the caller's open reports the failure.
            return file;
        }

        [V8Fact]
        public void EmbeddedPreviewReturnsTheLabelAsPng() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            Bitmap png = Png(Print("/EmbeddedPrint/Preview", "").GetProperty("base64").GetString());
            // 40 / 25.4 × 203 = 319.7, which gives 320; 30 mm gives 239.8, which gives 240.
            Assert.Equal(new Size(320, 240), png.Size); // 40 x 30 mm at 203 dpi
            Assert.Equal("AB12", Scan(png));
        });

        [V8Fact]
        public void EmbeddedPrintPrintsOnTheCupsQueue() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            DateTime since = DateTime.Now.AddSeconds(-1);
            JsonElement r = Print("/EmbeddedPrint/Print", "PDF");
            Assert.True(r.GetProperty("ok").GetBoolean(), r.ToString());
            // 40 × 30 mm is 113.4 × 85.0 pt, so 112–113 by 84–85 is accepted.
            Assert.True(PdfPrinted(since, "11[23] 8[45]"), "no 40 x 30 mm page in ~/PDF");
        });

        [V8Fact]
        public void PrintVLabelPrintsOnTheCupsQueue() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            DateTime since = DateTime.Now.AddSeconds(-1);
            Assert.True(Print("/LabelPrint/PrintVLabel", "PDF", new { silence = true }).GetProperty("ok").GetBoolean());
            Assert.True(PdfPrinted(since, "11[23] 8[45]"), "no 40 x 30 mm page in ~/PDF");
        });

        [V8Fact]
        public void PrintVLabelDrawsImagesAndPdfsOnTheVirtualPrinters() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            string dir = Path.Combine(InProgram.Folder, "out");
            Directory.CreateDirectory(dir);
            // This printer returns the page as base64 instead of printing it.
            Assert.Equal("AB12", Scan(Png(Print("/LabelPrint/PrintVLabel", "VALDALIO_BASE64").GetProperty("base64")[0].GetString())));

            // This printer returns a PNG and also writes a PDF, which is deleted once checked.
            JsonElement r = Print("/LabelPrint/PrintVLabel", "GetPNGImage");
            Assert.Equal("AB12", Scan(Png(r.GetProperty("base64")[0].GetString())));
            string pdf = r.GetProperty("fileName").GetString();
            Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            File.Delete(pdf);

            r = Print("/LabelPrint/PrintVLabel", "PrintToImagePDF", new { fullname = Path.Combine(dir, "image.pdf") });
            // The base64 here holds the PDF bytes themselves.
            string imagePdf = Encoding.ASCII.GetString(Convert.FromBase64String(r.GetProperty("base64")[0].GetString()));
            Assert.StartsWith("%PDF", imagePdf);
            Assert.EndsWith("%%EOF", imagePdf.TrimEnd());
            Assert.True(File.Exists(Path.Combine(dir, "image.pdf")));

            Assert.True(Print("/LabelPrint/PrintVLabel", "VALDALIO Image Desktop Writer", new { fullname = Path.Combine(dir, "desk.png") }).GetProperty("completed").GetBoolean());
            Assert.Equal("AB12", Scan(new Bitmap(Path.Combine(dir, "desk.png"))));

            Print("/LabelPrint/PrintVLabel", "VALDALIO Image Document Writer", new { fullname = dir });
            // The document writer names its first page 0_0001.dat in the given folder and writes
            // it as a one-bit image.
            using (var bmp = new Bitmap(WaitFile(Path.Combine(dir, "0_0001.dat"))))
            {
                Assert.Equal(System.Drawing.Imaging.PixelFormat.Format1bppIndexed, bmp.PixelFormat);
            }

            // vector PDF (PDFsharp): the text is drawn with an embedded font
            string vector = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "VALDALIO_IMG", "always.pdf");
            // Deleted first, so WaitFile cannot pick up an older file.
            File.Delete(vector);
            Print("/LabelPrint/PrintVLabel", "码尚PDF(测试)");
            // FontFile2 marks an embedded TrueType font program.
            Assert.Contains("/FontFile2", File.ReadAllText(WaitFile(vector)));
            // a mirrored text, aligned left, lies at the right of its box
            File.Delete(vector);
            Print("/LabelPrint/PrintVLabel", "码尚PDF(测试)", null, Elements.Replace("\"size\":12,", "\"size\":12,\"mirror\":true,\"textAlign\":\"left\","));
            // The page rendered at 203 dpi is 320 px wide. The first 80 rows cover the text box,
            // which sits 2 to 10 mm down, about 16–80 px.
            using (Bitmap page = PdfiumViewer.PdfDocument.Load(WaitFile(vector)).Render(0, 203, 203, PdfiumViewer.PdfRenderFlags.None))
            {
                // Ink is an opaque pixel with red below 128 in columns x0 up to x1.
                Func<int, int, bool> ink = (x0, x1) => Enumerable.Range(x0, x1 - x0).Any(x => Enumerable.Range(0, 80).Any(y => page.GetPixel(x, y).A > 0 && page.GetPixel(x, y).R < 128));
                // Left-aligned mirrored text must mark the right edge of the page and leave the
                // left 100 columns clear.
                Assert.True(ink(250, 320) && !ink(0, 100));
            }
        });

        [V8Fact]
        public void PrintVLabelWritesPrinterCommandStreams() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            Func<string, string> commands = printer => Encoding.ASCII.GetString(Convert.FromBase64String(
                Print("/LabelPrint/PrintVLabel", printer).GetProperty("base64")[0].GetString()));
            // The TSPL stream opens with the label size in millimetres and contains a PRINT
            // command.
            string tspl = commands("GetBlueToothImage_TSPL");
            Assert.StartsWith("SIZE 40 mm,30 mm", tspl);
            Assert.Contains("PRINT", tspl);
            // The ZPL stream is framed by ^XA and ^XZ.
            string zpl = commands("GetBlueToothImage_ZPL");
            Assert.StartsWith("^XA", zpl);
            Assert.Contains("^XZ", zpl);

            string dp = UtilFile.DesktopFile("m_small.dp"); // the file the DP stream is written to without a fullname
            File.Delete(dp);
            Print("/LabelPrint/PrintVLabel", "GetBlueToothImage_DP");
            // The file is written after the reply, so it is waited for.
            Assert.True(new FileInfo(WaitFile(dp)).Length > 0);
            File.Delete(dp);
        });

        [V8Fact]
        public void UnlicensedPrintCarriesTheWatermark() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp();
            // a label without elements: whatever is drawn on it is the watermark (dim gray, across the middle)
            Bitmap png = Png(Print("/LabelPrint/PrintVLabel", "VALDALIO_BASE64", null, "").GetProperty("base64")[0].GetString());
            int gray = 0;
            // Scans the middle third of the rows across the full width.
            for (int x = 0; x < png.Width; x++)
                for (int y = png.Height / 3; y < png.Height * 2 / 3; y++)
                {
                    Color c = png.GetPixel(x, y);
                    // Counts dark pixels whose red and blue differ by under 10, taken as gray.
                    if (c.R < 160 && Math.Abs(c.R - c.B) < 10) gray++;
                }
            // The count is printed with the failure, so the threshold can be judged.
            Assert.True(gray > 200, gray + " watermark pixels");
        });
    }
}
