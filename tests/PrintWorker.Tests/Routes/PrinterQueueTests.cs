using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using PrintWorker.Config;
using Xunit;
using static PrintWorker.Tests.Routes.RenderTests;

namespace PrintWorker.Tests.Routes
{
    /// <summary>What the program learns of a CUPS queue: its driver (make and model), its device URI and its state.</summary>
    public class PrinterQueueTests
    {
        /// <summary>Runs a command as root (through sudo where the tests run as another user): lpadmin, cupsdisable and the spool need it.</summary>
        static string Sh(string file, string args)
        {
            var psi = Environment.UserName == "root" ? new ProcessStartInfo(file, args) : new ProcessStartInfo("sudo", "-n " + file + " " + args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = psi.RedirectStandardError = true;
            Process p = Process.Start(psi);
            string s = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return s;
        }

        /// <summary>Adds a CUPS queue of its own name whose driver (the PPD's NickName) is model, printing to socket://127.0.0.1:9100.</summary>
        static string AddQueue(string model)
        {
            string name = "pw_" + Guid.NewGuid().ToString("N").Substring(0, 8), ppd = Path.Combine(InProgram.Folder, name + ".ppd");
            File.WriteAllText(ppd, "*PPD-Adobe: \"4.3\"\n*ModelName: \"" + model + "\"\n*NickName: \"" + model + "\"\n*OpenUI *PageSize: PickOne\n"
                + "*DefaultPageSize: Letter\n*PageSize Letter: \"<</PageSize[612 792]>>setpagedevice\"\n*CloseUI: *PageSize\n");
            Sh("lpadmin", "-p " + name + " -E -v socket://127.0.0.1:9100 -P " + ppd);
            File.Delete(ppd);
            return name;
        }

        /// <summary>The documents of the queue's jobs as CUPS spooled them (seen through cupsd's own root), once count jobs are there.</summary>
        static List<string> Spooled(string queue, int count)
        {
            List<string> ids = null;
            Until(() => (ids = Regex.Matches(Sh("lpstat", "-o " + queue), "^" + queue + "-(\\d+)", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToList()).Count >= count);
            string spool = "/proc/" + File.ReadAllText("/run/cups/cupsd.pid").Trim() + "/root/var/spool/cups/d";
            return ids.Select(id => Sh("cat", spool + int.Parse(id).ToString("D5") + "-001")).ToList();
        }

        static void Until(Func<bool> done)
        {
            for (int i = 0; i < 1200 && !done(); i++) Thread.Sleep(100);
        }

        [Fact]
        public void GetPrinterIsOfflineTellsADisabledQueue() => InProgram.Run(this, () =>
        {
            string queue = AddQueue("Generic Label");
            InProgram.StartHttp();
            try
            {
                Func<bool> offline = () => Post("/Common/GetPrinterIsOffline", new { printerName = queue }).GetProperty("isOffline").GetBoolean();
                Assert.False(offline());
                Sh("cupsdisable", queue);
                Assert.True(offline());
            }
            finally { Sh("lpadmin", "-x " + queue); }
        });

        [V8Fact]
        public void InspectedPrintIsVerifiedByThePX940() => InProgram.Run(this, () =>
        {
            string queue = AddQueue("Verifier PX940V");
            // the verifier at the queue's host: commands (9301) are answered with their Action and Status="00",
            // reports go out on the feedback channel (9302), images (9303) are not sent
            TcpListener[] channels = new[] { 9301, 9302, 9303 }.Select(p => new TcpListener(IPAddress.Loopback, p)).ToArray();
            foreach (TcpListener l in channels) l.Start();
            var commands = new List<string>();
            new Thread(() =>
            {
                NetworkStream s = channels[0].AcceptTcpClient().GetStream();
                var reader = new StreamReader(s, Encoding.ASCII);
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    lock (commands) commands.Add(line);
                    byte[] reply = Encoding.ASCII.GetBytes("<VII Action=\"" + Regex.Match(line, "Action=\"(\\w+)\"").Groups[1].Value + "\" Status=\"00\"></VII>\n");
                    s.Write(reply, 0, reply.Length);
                }
            }) { IsBackground = true }.Start();
            var feedback = channels[1].AcceptTcpClientAsync();
            channels[2].AcceptTcpClientAsync();
            InProgram.StartHttp();
            try
            {
                JsonElement r = RenderV8Tests.Print("/LabelPrint/PrintVLabel", queue, new { silence = true, taskId = 7, inspectorData = "[[\"code\"],[\"OLD1\"]]", inspectorPosition = "{\"code\":\"1\"}" });
                Assert.True(r.GetProperty("ok").GetBoolean(), r.ToString());
                Spooled(queue, 1); // the label is printed, then verified
                Until(() => ProjectConfig.PrintStopped);
                Assert.True(ProjectConfig.PrintStopped); // no other print until the verifier answers
                byte[] report = Encoding.ASCII.GetBytes("<VII><LabelID>1</LabelID><VerificationResult>Pass</VerificationResult><VerificationReport><Label><Barcode ID=\"1\">"
                    + "<Symbology>Code128</Symbology><Data>AB12</Data><Grade>A</Grade><XPos>0</XPos><YPos>0</YPos></Barcode></Label></VerificationReport></VII>\n");
                // it comes in two reads, split inside its closing tag
                feedback.Result.GetStream().Write(report, 0, report.Length - 4);
                Thread.Sleep(300);
                feedback.Result.GetStream().Write(report, report.Length - 4, 4);
                Until(() => { lock (commands) return commands.Count == 3; });
                lock (commands) Assert.Equal(new[] {
                    "<VII Action=\"SetExecutionMode\"><Option>Async</Option></VII>", "<VII Action=\"SetVerifierMode\"><Option>2</Option></VII>",
                    "<VII Action=\"SendVerificationResult\"><LabelID>1</LabelID><VerificationResult>Pass</VerificationResult></VII>" }, commands);
                Assert.False(ProjectConfig.PrintStopped);
                Assert.Contains("AB12", File.ReadAllText(Path.Combine(InProgram.Folder, "data", "inspector", "7", "1.xml")));
            }
            finally { Sh("lpadmin", "-x " + queue); foreach (TcpListener l in channels) l.Stop(); }
        });

        [V8Fact]
        public void RfidLabelGoesToAPostekQueueAsPPLE() => InProgram.Run(this, () =>
        {
            string queue = AddQueue("Postek RFID");
            InProgram.StartHttp();
            try
            {
                RenderV8Tests.Print("/LabelPrint/PrintVLabel", queue, new { silence = true },
                    "{\"head\":{\"name\":\"r1\",\"elementType\":\"rfid\",\"valueRef\":\"code\"},\"position\":{\"width\":1,\"height\":1},\"frame\":{},\"rfid\":{\"store\":\"epc\",\"dataType\":\"text\"}}");
                string pple = Spooled(queue, 1)[0];
                Assert.StartsWith("I8,1,001\r\nZN\r\nq319\r\n", pple); // 40 mm at 203 dpi, cut to whole dots
                Assert.Contains("RF1,1,2,4,1,\"AB12\"\r\n", pple); // the text AB12 written to the EPC
            }
            finally { Sh("lpadmin", "-x " + queue); }
        });
    }
}
