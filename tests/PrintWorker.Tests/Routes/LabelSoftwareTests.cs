/*
 * Checks the variable, info, preview and print routes of three label programs against label files
 * written as JSON, with printed output going to the CUPS queue named PDF. The print routes leave a
 * job that the main window's timer tick sends. The test calls that tick through reflection, then
 * counts new PDF jobs with lpstat until enough have come. Label makes uniquely named files, and
 * AssertVariablesAndInfo and AssertPreview check what the three programs share, each in its own
 * reply shape.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Xunit;

namespace PrintWorker.Tests.Routes
{
    /// <summary>BarTender, NiceLabel and CodeSoft through their stand-ins: a label file in the stand-ins' JSON form, printed to CUPS's "PDF" printer.</summary>
    public class LabelSoftwareTests
    {
        const string LABEL = "{\"width\":60,\"height\":40,\"orientation\":\"Landscape\",\"variables\":[{\"name\":\"code\",\"type\":\"Text\",\"value\":\"A1\"},{\"name\":\"qty\",\"type\":\"Text\",\"value\":\"1\"}]}";
        /// <summary>
        /// A header and two rows. Two of the programs print them as two CUPS jobs, and the third as
        /// a single job.
        /// </summary>
        const string DATA = "[[\"code\",\"qty\"],[\"B2\",\"3\"],[\"C3\",\"4\"]]";
        /// <summary>
        /// The main window is made on the first Tick and kept, so later ticks and the monitor
        /// lookup use the same instance.
        /// </summary>
        object form;

        /// <summary>A label file of a name no other test uses (cups-pdf names the PDF after the job); with a database, its .csv beside it.</summary>
        static string Label(string name, bool database = false)
        {
            // Eight hex digits of a new Guid keep names apart; the .json and the optional .csv
            // share one base name.
            string file = Path.Combine(InProgram.Folder, "labels", name + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            if (database) File.WriteAllText(file + ".csv", "code,qty\r\n");
            File.WriteAllText(file + ".json", database ? LABEL.Replace("\"variables", "\"database\":\"" + Path.GetFileName(file) + ".csv\",\"variables") : LABEL);
            return file + ".json";
        }

        static HashMap Post(string route, string json)
        {
            string reply = InProgram.Post(route, json);
            HashMap map = UtilJson.DeserializeToHashMap(reply);
            Assert.True(map.GetBool("ok"), reply);
            return map;
        }

        /// <summary>Runs the main window's job timer's tick once, as the timer does.</summary>
        void Tick(string timer)
        {
            // Finds FormPrintWorkstation by name and invokes its private handler named timer plus
            // _Tick, with a null sender, exactly once.
            Type t = typeof(global::PrintWorker.Service.HttpServer).Assembly.GetType("PrintWorker.FormPrintWorkstation");
            form = form ?? Activator.CreateInstance(t);
            t.GetMethod(timer + "_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
        }

        /// <summary>The newest job of CUPS's "PDF" printer (Mono sends every job as "Untitled", and cups-pdf names its files by that).</summary>
        static int LastJob()
        {
            Process p = Process.Start(new ProcessStartInfo("lpstat", "-W all -o PDF") { UseShellExecute = false, RedirectStandardOutput = true });
            string jobs = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // The highest PDF- number is the newest job, or 0 with none: lines PDF-12 and PDF-15
            // give 15.
            return Regex.Matches(jobs, @"^PDF-(\d+)", RegexOptions.Multiline).Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).DefaultIfEmpty(0).Max();
        }

        /// <summary>Waits for the jobs sent to the "PDF" printer after job since; false if fewer came (others may print too).</summary>
        static bool Printed(int since, int expected)
        {
            // Polls up to 300 times at 100 ms, about thirty seconds, counting job numbers rather
            // than matching jobs.
            for (int i = 0; i < 300 && LastJob() - since < expected; i++) Thread.Sleep(100);
            return LastJob() - since >= expected;
        }

        static void WithHttp(Action body)
        {
            InProgram.StartHttp();
            body();
        }

        static string Json(string s) => System.Text.Json.JsonSerializer.Serialize(s);

        static void AssertVariablesAndInfo(string software, string type, object landscape)
        {
            string label = Label(software);
            HashMap variables = Post("/WebPrint/Get" + software + "Variables", "{\"labelFileName\":" + Json(label) + "}");
            // Each variable comes back as its name mapped to type____value, for instance
            // Text____A1.
            Assert.Equal("[{\"code\":\"" + type + "____A1\"},{\"qty\":\"" + type + "____1\"}]", System.Text.Json.JsonSerializer.Serialize(variables["variables"]));
            HashMap info = UtilJson.DeserializeToHashMap(System.Text.Json.JsonSerializer.Serialize(Post("/WebPrint/Get" + software + "Info", "{\"labelFileName\":" + Json(label) + "}")["settings"]));
            // The label's 60 by 40 comes back multiplied by 1000.
            Assert.Equal(60000, info.GetInt("width"));
            Assert.Equal(40000, info.GetInt("height"));
            Assert.Equal(landscape.ToString(), info.GetString("orientation"));
        }

        static void AssertPreview(string route, string label)
        {
            string base64 = Post(route, "{\"printerName\":\"GetPNGImage\",\"content\":" + Json(label) + ",\"data\":" + DATA + "}").GetString("base64");
            // Only the 60:40 aspect ratio is checked, to one decimal place, so any image size
            // passes.
            using (Bitmap png = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
                Assert.Equal(60 / 40f, png.Width / (float)png.Height, 1);
        }

        [Fact]
        public void BarTenderVariablesInfoPreviewAndPrint() => InProgram.Run(this, () => WithHttp(() =>
        {
            AssertVariablesAndInfo("BarTender", "Text", 1);
            string label = Label("bt"), web = Path.Combine(InProgram.Folder, "data", "WebRoot", "bt");
            Directory.CreateDirectory(web);
            // A copy under data\WebRoot is served by the program at BASE_URL, so the preview is
            // also tried with a label given by URL.
            File.Copy(label, Path.Combine(web, "bt.json"));
            AssertPreview("/WebPrint/PrintBarTender1", InProgram.BASE_URL + "/bt/bt.json"); // a label file by its URL
            Directory.Delete(web, true);
            int job = LastJob();
            Post("/WebPrint/PrintBarTender1", "{\"printerName\":\"PDF\",\"content\":" + Json(label) + ",\"data\":" + DATA + "}");
            // This tick sends the job that the route left, as two jobs for the two rows.
            Tick("timerJobBT");
            Assert.True(Printed(job, 2));
        }));

        /// <summary>A job with a BarTender template: its data, in the columns of the template's CSV data source, becomes that source, and the monitor window prints it.</summary>
        [Fact]
        public void BarTenderTempletJobPrintsThroughTheMonitor() => InProgram.Run(this, () => WithHttp(() =>
        {
            // The LabelPrint cases send objects: copies 2 repeats the row, and {qty:3,code:B2} is
            // written as B2,3 because the CSV header's order wins. A value holding a comma is
            // quoted.
            foreach (var (route, data, rows) in new[] { ("/WebPrint/PrintBarTender", DATA, "B2,3 C3,4"), ("/LabelPrint/Print", "[{\"qty\":\"3\",\"code\":\"B2\"}],\"copies\":2", "B2,3 B2,3"),
                ("/LabelPrint/Print", "[{\"qty\":\"3\",\"code\":\"B,2\"}],\"copies\":1", "\"B,2\",3") })
            {
                string label = Label("btt", true);
                string csv = Path.ChangeExtension(label, "csv");
                int job = LastJob();
                Post(route, "{\"printerName\":\"PDF\",\"diskBtw\":" + Json(label) + ",\"diskCsv\":" + Json(csv) + ",\"data\":" + data + "}");
                Tick("timerJobBT");
                // The template's CSV is rewritten as its header plus the rows, then printed as one
                // job.
                Assert.Equal(("code,qty " + rows).Split(' '), File.ReadAllLines(csv));
                Assert.True(Printed(job, 1));
            }

            // A job that comes while the monitor still prints waits for a later tick.
            object monitor = form.GetType().GetField("frmBtMonitor", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            FieldInfo running = monitor.GetType().GetField("FLAG_RUNNING");
            string waiting = Label("btt", true);
            int last = LastJob();
            running.SetValue(monitor, true);
            Post("/WebPrint/PrintBarTender", "{\"printerName\":\"PDF\",\"diskBtw\":" + Json(waiting) + ",\"diskCsv\":" + Json(Path.ChangeExtension(waiting, "csv")) + ",\"data\":" + DATA + "}");
            // With FLAG_RUNNING true this tick must leave the job waiting.
            Tick("timerJobBT");
            running.SetValue(monitor, false);
            // Once the flag is cleared, the next tick writes the CSV and prints.
            Tick("timerJobBT");
            Assert.Equal("code,qty B2,3 C3,4".Split(' '), File.ReadAllLines(Path.ChangeExtension(waiting, "csv")));
            Assert.True(Printed(last, 1));
        }));

        [Fact]
        public void NiceLabelVariablesInfoPreviewPdfAndPrint() => InProgram.Run(this, () => WithHttp(() =>
        {
            AssertVariablesAndInfo("NiceLabel", "Text", "Landscape");
            string label = Label("nl");
            AssertPreview("/WebPrint/PrintNiceLabel", label);
            // This printer name returns a PDF in base64, which must hold two pages.
            string pdf = Post("/WebPrint/PrintNiceLabel", "{\"printerName\":\"打印为矢量PDF文件\",\"content\":" + Json(label) + ",\"data\":" + DATA + "}").GetString("base64");
            Assert.Contains("/Count 2", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(pdf))); // a page a row
            int job = LastJob();
            Post("/WebPrint/PrintNiceLabel", "{\"printerName\":\"PDF\",\"content\":" + Json(label) + ",\"data\":" + DATA + "}");
            Tick("timerJobNL");
            // Here both rows print as a single CUPS job.
            Assert.True(Printed(job, 1));
        }));

        [Fact]
        public void CodeSoftVariablesInfoPreviewAndPrint() => InProgram.Run(this, () => WithHttp(() =>
        {
            AssertVariablesAndInfo("CodeSoft", "lppxBaseDecimal", 2);
            string label = Label("cs");
            AssertPreview("/WebPrint/PrintCodeSoft", label);
            int job = LastJob();
            Post("/WebPrint/PrintCodeSoft", "{\"printerName\":\"PDF\",\"content\":" + Json(label) + ",\"data\":" + DATA + "}");
            Tick("timerJobCS");
            Assert.True(Printed(job, 2));
        }));
    }
}
