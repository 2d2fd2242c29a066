using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using Xunit;
using static PrintWorker.Tests.Browser.ScreenTests;

namespace PrintWorker.Tests.Browser
{
    public class HtmlLabelTests
    {
        /// <summary>The label's page, read off the PDF: [x0 y0 x1 y1] in points.</summary>
        internal static double[] MediaBox(string pdf)
        {
            Match m = Regex.Match(File.ReadAllText(pdf), @"MediaBox\s*\[\s*([\d.]+)\s+([\d.]+)\s+([\d.]+)\s+([\d.]+)");
            Assert.True(m.Success, pdf);
            return new[] { double.Parse(m.Groups[3].Value), double.Parse(m.Groups[4].Value) };
        }

        /// <summary>
        /// The program as Program.Main runs it, its main window on its own message loop: HTML labels print to PDF one after
        /// another, then a request that asks the main window is answered, the log tab shows the last print, and the window closes.
        /// </summary>
        [Fact]
        public void PrintALabelAgainWhileTheMainWindowRuns() => InProgram.Run(this, () =>
        {
            InProgram.StartHttp(); // first: the window's own service would look for the routes in the test exe
            var form = new FormPrintWorkstation();
            ProjectConfig.FormPW = form;
            bool closed = false;
            Task requests = null;
            form.Shown += (s, e) => requests = Task.Run(() =>
            {
                try
                {
                    string pdf = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "valdalio.pdf");
                    for (int task = 1; task <= 3; task++)
                    {
                        File.Delete(pdf);
                        string message = UtilJson.SerializeHashtable(new Hashtable {
                            { "action", "print" }, { "taskId", task }, { "printerName", ProjectConfig.ValdalioPrintToPDF }, { "copies", 1 },
                            { "pageWidth", 60 }, { "pageHeight", 40 }, { "orientation", task == 3 ? 3 : 1 },
                            { "htmlString", "<!DOCTYPE html><html><body style=\"margin:0\"><div>标签 A-00" + task + "</div></body></html>" } });
                        // the reply comes once the print is done
                        Assert.Contains("\"result\": true", InProgram.Post("/WebPrint/PrintALabel", UtilJson.SerializeHashtable(new Hashtable { { "message", message } })));
                        // Orientations 1 and 3 turn the 60 x 40 mm label: 40 x 60 mm, in points.
                        double[] size = MediaBox(pdf);
                        Assert.InRange(size[0], 112, 114);
                        Assert.InRange(size[1], 168, 171);
                    }
                    // the label preview page is looked up on the main window's thread
                    Assert.Contains("\"ok\": true", InProgram.Post("/WebPrint/PrintDLabelRaw", JsonSerializer.Serialize(new
                        { printerName = "PDF", content = Routes.RenderTests.DLabel, data = new[] { new[] { "t1", "b1" }, new[] { "Hello", "AB12" } } })));
                    var log = Field<RichTextBox>(form, typeof(FormPrintWorkstation), "rtbLog");
                    Func<string> logTab = () => (string)form.Invoke((Func<string>)(() => log.Text));
                    for (int i = 0; i < 50 && !logTab().Contains("任务单3开始打印"); i++) Thread.Sleep(100);
                    Assert.Contains("任务单3开始打印", logTab());
                }
                finally
                {
                    form.BeginInvoke((Action)(() =>
                    {
                        Field<NotifyIcon>(form, typeof(FormPrintWorkstation), "notifyIcon").Visible = false; // else Mono's finalizer fails at exit on its balloon
                        ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                        closed = true;
                        form.Close();
                    }));
                }
            });
            Application.Run(form);
            Assert.True(closed, "the main window's message loop ended before the window was closed");
            requests.GetAwaiter().GetResult();
        });
    }
}
