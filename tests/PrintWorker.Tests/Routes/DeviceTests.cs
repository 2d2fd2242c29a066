/*
 * Checks how jobs posted to the print routes reach each kind of dedicated printer. WithPrinters
 * writes the test's printers to config\printer.ini, upgrades the SQLite database and starts the
 * HTTP service, then runs the body and restores the file. Network printers are Device objects: TCP
 * listeners on loopback that serve one connection, record each read and reply through a function
 * the test chooses. The assertions therefore compare the exact messages the program wrote. File
 * printers are judged by the files they leave under the test folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using BradeNex.Framework.Data;
using BradeNex.Framework.Entity;
using BradeNex.Framework.Util;
using Xunit;

namespace PrintWorker.Tests.Routes
{
    public class DeviceTests
    {
        /// <summary>A device on 127.0.0.1: takes one connection and answers each message it reads with answer(message) until the client closes.</summary>
        sealed class Device
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, read back into Port after Start.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly Task task;
            /// <summary>
            /// Filled by the background task, so read it only after Wait has returned.
            /// </summary>
            public readonly List<string> Got = new List<string>();

            public Device(Func<string, string> answer)
            {
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                task = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        NetworkStream s = client.GetStream();
                        byte[] buffer = new byte[4096];
                        // Each Read counts as one message of at most 4096 bytes. The loop ends
                        // when Read returns 0, that is, when the program closes its side.
                        for (int n; (n = s.Read(buffer, 0, buffer.Length)) > 0;)
                        {
                            string message = Encoding.UTF8.GetString(buffer, 0, n);
                            Got.Add(message);
                            byte[] reply = Encoding.UTF8.GetBytes(answer(message));
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                    listener.Stop();
                });
            }

            public readonly int Port;

            /// <summary>What the device was sent, once the client has closed.</summary>
            public List<string> Wait()
            {
                Assert.True(task.Wait(20000), "the device was not called, or not closed");
                return Got;
            }
        }

        /// <summary>
        /// A header and two rows. The first code holds a semicolon and one column is $raw, so tests
        /// see how each format escapes separators and which columns it drops.
        /// </summary>
        const string DATA = "[[\"code\",\"$raw\",\"qty\"],[\"A;1\",\"x\",\"5\"],[\"B\",\"y\",\"6\"]]";

        /// <summary>Writes config\printer.ini, makes the database and starts the HTTP service as the program does, runs body, and puts printer.ini back.</summary>
        static void WithPrinters(Action body, params BradenexPrinter[] printers)
        {
            string ini = Path.Combine(InProgram.Folder, "config", "printer.ini");
            // The old printer.ini is kept in memory so the finally block can put it back, or
            // delete the file if there was none.
            string old = File.Exists(ini) ? File.ReadAllText(ini) : null;
            File.WriteAllText(ini, JsonSerializer.Serialize(printers));
            UtilDbScheme.UpgradeDatabase(typeof(global::PrintWorker.Service.HttpServer).Assembly, UtilSqlite.GetConnection(UtilFile.Combine(InProgram.Folder, "data\\PrintWorker.db")));
            InProgram.StartHttp();
            try { body(); }
            finally
            {
                if (old == null) File.Delete(ini); else File.WriteAllText(ini, old);
            }
        }

        static BradenexPrinter Tcp(string name, string brand, string model, Device device)
            => new BradenexPrinter { Name = name, Brand = brand, Model = model, Ip = "127.0.0.1", Port = device.Port, DataFormat = "Raw" };

        /// <summary>
        /// The body is built by hand. extra must be empty or whole fields ending in a comma, since
        /// it is spliced between content and data.
        /// </summary>
        static void PrintRaw(string printerName, string extra = "", string route = "/WebPrint/PrintDLabelRaw")
        {
            string reply = InProgram.Post(route, "{\"printerName\":\"" + printerName + "\",\"content\":\"{}\"," + extra + "\"data\":" + DATA + "}");
            Assert.True(UtilJson.DeserializeToHashMap(reply).GetBool("ok"), reply);
        }

        /// <summary>Also through /WebPrint/PrintDLabel, which takes any dedicated printer.</summary>
        [Fact]
        public void VideoJetGetsTheFirstRowAsSetVars() => InProgram.Run(this, () =>
        {
            Func<Device> videoJet = () => new Device(m => m.StartsWith("SetVars;") && m.EndsWith("\r\n") ? "\u0006;0000;\r\n" : "\u0015;0001;\r\n");
            Device raw = videoJet(), ripe = videoJet();
            BradenexPrinter p = Tcp("VJ2", "VideoJet", "Laser", ripe);
            p.DataFormat = "Ripe";
            WithPrinters(() => { PrintRaw("VJ"); PrintRaw("VJ2", "", "/WebPrint/PrintDLabel"); }, Tcp("VJ", "VideoJet", "Laser", raw), p);
            // Only the first row goes out, in name;value pairs. $raw is dropped and the semicolon
            // in A;1 is escaped, giving SetVars;code;A\;1;qty;5 in one write.
            Assert.Equal(new[] { "SetVars;code;A\\;1;qty;5\r\n" }, raw.Wait());
            // Ripe format through PrintDLabel must send exactly the same message as Raw.
            Assert.Equal(raw.Got, ripe.Wait());
        });

        /// <summary>A Hans laser marks after its template is loaded and the data taken; a template it lacks ends the job there.</summary>
        [Fact]
        public void HansLaserInitializesSendsDataAndMarks() => InProgram.Run(this, () =>
        {
            // Each device knows one template: Initialize with it answers OK, with any other Error.
            // A Data message is accepted only if it has exactly two comma fields, and MarkStart is
            // the only other message answered OK.
            Func<string, Device> hans = template => new Device(m =>
                m.StartsWith("\u0002$Initialize_") ? (m == "\u0002$Initialize_" + template + "\u0003" ? "\u0002$Initialize_OK\u0003" : "\u0002$Initialize_Error\u0003")
                : m.StartsWith("\u0002$Data_") ? (m.Split(',').Length == 2 ? "\u0002$Receive_OK\u0003" : "\u0002$Receive_Error\u0003")
                : m == "\u0002$MarkStart_\u0003" ? "\u0002$MarkStart_OK\u0003" : "\u0002$Error\u0003");
            Device ok = hans("ICD正面"), other = hans("ICD背面");
            Device prisaTor = new Device(m => "OK " + m.Split('\n').Length);
            WithPrinters(() => { PrintRaw("Hans"); PrintRaw("Hans2"); PrintRaw("PrisaTor"); },
                Tcp("Hans", "Hans", "Laser", ok), Tcp("Hans2", "Hans", "Laser", other), Tcp("PrisaTor", "Hans", "Laser_PrisaTor", prisaTor));
            Assert.Equal(new[] { "\u0002$Initialize_ICD正面\u0003", "\u0002$Data_A\\;1,5\u0003", "\u0002$MarkStart_\u0003" }, ok.Wait());
            // After the failed Initialize nothing more is sent and the connection is closed, or
            // Wait would time out.
            Assert.Equal(new[] { "\u0002$Initialize_ICD正面\u0003" }, other.Wait());
            // This model gets every row in one message: each row's values in brackets, joined by
            // commas, with $raw kept and nothing escaped, and CR LF between rows.
            Assert.Equal(new[] { "[A;1,x,5]\r\n[B,y,6]" }, prisaTor.Wait());
        });

        /// <summary>The UV printer: the detection system is told first, then clear, one content command a row, start; a failed command ends the job.</summary>
        [Fact]
        public void GarmetecUvClearsCachesEachRowAndStarts() => InProgram.Run(this, () =>
        {
            // RS: 0 done, 1 unknown command, 2 failed (a code the printer cannot print)
            Func<string, Device> uv = bad => new Device(m =>
            {
                JsonElement c = JsonDocument.Parse(m).RootElement;
                int key = c.GetProperty("KEY").GetInt32();
                // KEY 66 and 83 always succeed, any key but 67 is unknown, and a 67 fails only
                // when its DATA.T equals bad.
                int rs = key == 66 || key == 83 ? 0 : key != 67 ? 1 : c.GetProperty("DATA").GetProperty("T").GetString() == bad ? 2 : 0;
                return "{\"KEY\":" + key + ",\"RS\":" + rs + "}";
            });
            Device uv1 = uv(null), uv2 = uv("A;1");
            // Binding port 0 finds a free port, which is released again so HttpListener can take
            // it as a fixed prefix.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            HttpListener detect = new HttpListener();
            detect.Prefixes.Add(url);
            detect.Start();
            Task<string> detected = detect.GetContextAsync().ContinueWith(t =>
            {
                string body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                byte[] ok = Encoding.UTF8.GetBytes("{\"ok\":true}");
                t.Result.Response.OutputStream.Write(ok, 0, ok.Length);
                t.Result.Response.Close();
                return body;
            });
            BradenexPrinter p1 = Tcp("UV", "GARMETEC", "UV", uv1), p2 = Tcp("UV2", "GARMETEC", "UV", uv2);
            // Only UV clears first. Both start automatically, but UV2 never reaches its start
            // because its first row fails.
            p1.AutoClear = p1.AutoPrint = p2.AutoPrint = true;
            p1.UrlPost = url + "detect";
            // outputTemplet maps content fields to data columns, T from code and N from qty.
            // detectTemplet names the column posted for detection.
            const string LABEL = "\"code\":\"L1\",\"outputTemplet\":\"{\\\"T\\\":\\\"code\\\",\\\"N\\\":\\\"qty\\\"}\",\"detectTemplet\":\"code\",";
            WithPrinters(() => { PrintRaw("UV", LABEL); PrintRaw("UV2", LABEL); }, p1, p2);
            string a = "{\"KEY\": 67, \"DATA\": {\"T\":\"A;1\",\"N\":\"5\"}}", b = "{\"KEY\": 67, \"DATA\": {\"T\":\"B\",\"N\":\"6\"}}";
            Assert.Equal(new[] { "{\"KEY\": 66}", a, b, "{\"KEY\": 83}" }, uv1.Wait());
            Assert.Equal(new[] { a }, uv2.Wait());
            Assert.True(detected.Wait(5000));
            // The body carries the device's address and port as strings, the request's label code,
            // and for each row an object holding only the detectTemplet column.
            Assert.Equal("{\"ip\": \"127.0.0.1\", \"port\": \"" + uv1.Port + "\", \"labelCode\": \"L1\", \"data\": [{\"code\": \"A;1\"},{\"code\": \"B\"}]}", detected.Result);
            detect.Stop();
        });

        /// <summary>The File printer writes each job into its folder as its settings say.</summary>
        [Fact]
        public void FilePrinterWritesTheRows() => InProgram.Run(this, () =>
        {
            string csv = Path.Combine(InProgram.Folder, "out", "csv"), json = Path.Combine(InProgram.Folder, "out", "json");
            WithPrinters(() =>
            {
                PrintRaw("FileCsv");
                PrintRaw("FileJson");
                for (int i = 0; i < 100 && !(Directory.Exists(json) && Directory.GetFiles(json).Length > 0); i++) System.Threading.Thread.Sleep(100);
            },
                new BradenexPrinter { Name = "FileCsv", Brand = "File", Path = csv, FileType = "csv", Separator = ";", DataFormat = "Raw" },
                new BradenexPrinter { Name = "FileJson", Brand = "File", Path = json, JsonFormat = true, DataFormat = "Raw" });
            // Header and $raw are kept, values are joined by the printer's ; without quoting, and
            // every line ends in CR LF.
            Assert.Equal("code;$raw;qty\r\nA;1;x;5\r\nB;y;6\r\n", File.ReadAllText(Directory.GetFiles(csv, "*.csv").Single()));
            Assert.Equal("[{\"code\":\"A;1\",\"$raw\":\"x\",\"qty\":\"5\"},{\"code\":\"B\",\"$raw\":\"y\",\"qty\":\"6\"}]", File.ReadAllText(Directory.GetFiles(json, "*.json").Single()));
            Directory.Delete(Path.Combine(InProgram.Folder, "out"), true);
        });
    
        /// <summary>A VLabel job for a File printer: the raw rows, once the template's scripts have worked them out, are written with the fields' date formats.</summary>
        [V8Fact]
        public void VLabelRowsGoToTheFilePrinterWithDateFormats() => InProgram.Run(this, () =>
        {
            string dir = Path.Combine(InProgram.Folder, "out", "vlabel");
            const string FIELDS = "{\"code\":{\"type\":\"text\"},\"day\":{\"type\":\"date\",\"rule_date_format\":\"yyyyMMdd\"}}";
            // content is a JSON string whose fields is itself a JSON string, so FIELDS is
            // serialized twice inside the request.
            string request = JsonSerializer.Serialize(new { printerName = "FileV", type = "VLabel", content = JsonSerializer.Serialize(new { fields = FIELDS }), data = "[[\"code\",\"day\"],[\"A1\",\"2024-03-05\"]]" });
            WithPrinters(() =>
            {
                Assert.True(UtilJson.DeserializeToHashMap(InProgram.Post("/LabelPrint/PrintVLabel", request)).GetBool("ok"));
                // Waits up to sixty seconds, longer than the other File test, because the
                // template's scripts run before the file is written.
                for (int i = 0; i < 600 && !(Directory.Exists(dir) && Directory.GetFiles(dir).Length > 0); i++) System.Threading.Thread.Sleep(100);
            }, new BradenexPrinter { Name = "FileV", Brand = "File", Path = dir, DataFormat = "Raw" });
            Assert.Equal("code,day\r\nA1,20240305\r\n", File.ReadAllText(Directory.GetFiles(dir).Single()));
            Directory.Delete(dir, true);
        });
    }
}
