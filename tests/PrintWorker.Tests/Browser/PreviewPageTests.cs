using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using BradeNex.Framework.Util;
using Microsoft.Web.WebView2.WinForms;
using PrintWorker.Config;
using Xunit;
using static PrintWorker.Tests.Browser.ScreenTests;
using static PrintWorker.Tests.Routes.RenderTests;

namespace PrintWorker.Tests.Browser
{
    /// <summary>Ripe data and HTML labels worked out by the label preview pages (stubs/PreviewPages) that the main window loads.</summary>
    public class PreviewPageTests
    {
        /// <summary>The program's start in PW mode, once both preview pages (DLabel, ALabel) answer with their function.</summary>
        static void StartWithPreviewPages()
        {
            InProgram.StartHttp(); // first: the window's own service would look for the routes in the test exe
            ScreenTests.Start();
            Field<NotifyIcon>(ProjectConfig.FormPW, typeof(FormPrintWorkstation), "notifyIcon").Visible = false; // else Mono's finalizer fails at exit on its balloon
            var tabs = Field<TabControl>(ProjectConfig.FormPW, typeof(FormPrintWorkstation), "tabPreviewArray");
            Until(() => tabs.TabCount == 2 && tabs.TabPages.Cast<TabPage>().All(t =>
                ((WebView2)t.Controls[0]).CoreWebView2?.ExecuteScriptAsync("typeof getElementDataByFieldData").Result == "\"function\""));
        }

        /// <summary>Posts a request while the window's messages are pumped: the pages are asked on its thread.</summary>
        static JsonElement Ask(string route, object body)
        {
            var reply = Task.Run(() => InProgram.Post(route, JsonSerializer.Serialize(body)));
            return JsonDocument.Parse(Until(() => reply.IsCompleted ? reply.Result : null)).RootElement;
        }

        [V8Fact]
        public void PrintDLabelRawPrintsTheRawRowsOnTheCupsQueue() => InProgram.Run(this, () =>
        {
            StartWithPreviewPages();
            DateTime since = DateTime.Now.AddSeconds(-1);
            JsonElement r = Ask("/WebPrint/PrintDLabelRaw", new { printerName = "PDF", content = Routes.RenderTests.DLabel, data = new[] { new[] { "t1", "b1" }, new[] { "Hello", "AB12" } } });
            Assert.True(r.GetProperty("ok").GetBoolean(), r.ToString());
            Assert.True(PdfPrinted(since, "11[56] 7[67]"), "no 41 x 27 mm page in ~/PDF");
            string printed = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF"), "*.pdf").OrderBy(File.GetLastWriteTime).Last();
            Assert.Contains("Hello", PdfiumViewer.PdfDocument.Load(printed).GetPdfText(0));
        });

        [V8Fact]
        public void H5ALabelPrintImageReturnsOnePdfPageARow() => InProgram.Run(this, () =>
        {
            StartWithPreviewPages();
            // The second row names no element: it is no error, its label comes out blank.
            string message = JsonSerializer.Serialize(new
            {
                type = "ALabel", printerName = ProjectConfig.ValdalioPrintToPDF, content = Routes.RenderTests.DLabel, copies = 1, taskId = 8,
                data = new object[] { new { t1 = "Hello", b1 = "AB12" }, new { x = "1" } }
            });
            JsonElement data = Ask("/WebPrint/H5ALabelPrintImage", new { message }).GetProperty("data");
            string pdf = Path.Combine(InProgram.Folder, "h5a.pdf");
            File.WriteAllBytes(pdf, Convert.FromBase64String(data.GetProperty("pdfBase64").GetString()));
            var doc = PdfiumViewer.PdfDocument.Load(pdf);
            Assert.Equal(2, doc.PageCount);
            Assert.InRange(doc.PageSizes[0].Width, 115, 118); // 41 x 27 mm, in points
            Assert.InRange(doc.PageSizes[0].Height, 75, 78);
            Assert.Equal(new[] { "Hello", "AB12" }, doc.GetPdfText(0).Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal("", doc.GetPdfText(1).Trim());
            Assert.InRange(Png(data.GetProperty("pngBase64").GetString()).Width, 950, 975); // the first page, 41 mm (115 pt) at 600 dpi
        });

        [V8Fact]
        public void PrintVLabelToTheVectorPdfPrinterWritesTheScriptsValues() => InProgram.Run(this, () =>
        {
            StartWithPreviewPages();
            string pdf = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "valdalio.pdf");
            File.Delete(pdf);
            // Element t1 shows the combined variable v: "No." and the field code, as data\Res\compute.js works it out.
            string content = "{\"paper\":{\"width\":40,\"height\":30},\"labelHead\":{\"name\":\"t\"},\"fields\":{\"code\":{\"name\":\"code\",\"type\":\"string\"}},"
                + "\"variables\":{\"v\":[{\"type\":\"fixed\",\"value\":\"No.\"},{\"type\":\"field\",\"value\":\"code\"}]},"
                + "\"elements\":[{\"head\":{\"name\":\"t1\",\"elementType\":\"text\",\"valueRef\":\"v\"},\"position\":{\"left\":2,\"top\":2,\"width\":36,\"height\":8}}]}";
            JsonElement r = Ask("/LabelPrint/PrintVLabel", new { type = "VLabel", printerName = ProjectConfig.ValdalioPrintToPDF, content, data = new[] { new { code = "AB12" } } });
            Assert.True(r.GetProperty("ok").GetBoolean(), r.ToString());
            Until(() => File.Exists(pdf));
            Assert.Equal("No.AB12", PdfiumViewer.PdfDocument.Load(pdf).GetPdfText(0).Trim());
        });
    }
}
