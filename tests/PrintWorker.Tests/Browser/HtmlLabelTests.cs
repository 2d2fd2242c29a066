using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using Xunit;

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

        [Fact]
        public void PrintALabelToPdf() => InProgram.Run(this, () =>
        {
            string pdf = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "valdalio.pdf");
            File.Delete(pdf);
            InProgram.StartHttp();
            string message = UtilJson.SerializeHashtable(new Hashtable {
                { "action", "print" }, { "taskId", 7 }, { "printerName", ProjectConfig.ValdalioPrintToPDF }, { "copies", 1 },
                { "pageWidth", 60 }, { "pageHeight", 40 }, { "orientation", 1 },
                { "htmlString", "<!DOCTYPE html><html><body style=\"margin:0\"><div>标签 A-001</div></body></html>" } });
            Assert.Contains("\"result\": true", InProgram.Post("/WebPrint/PrintALabel", UtilJson.SerializeHashtable(new Hashtable { { "message", message } })));
            for (int i = 0; i < 100 && !File.Exists(pdf); i++) Thread.Sleep(200);
            // Orientation 1 turns the 60 x 40 mm label: 40 x 60 mm, in points.
            double[] size = MediaBox(pdf);
            Assert.InRange(size[0], 112, 114);
            Assert.InRange(size[1], 168, 171);
        });
    }
}
