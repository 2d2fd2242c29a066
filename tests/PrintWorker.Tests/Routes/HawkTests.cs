/*
 * Drives the inspector callback routes against two fake HTTP servers, one playing the inspector
 * and one the result receiver, and checks what each one is asked for. A raw TCP inspector feed is
 * also checked, along with a print_one request that fetches its row from a fake task server. The
 * helpers build the nested Cameras → Operations → serial-operation dictionaries that detection
 * results carry. Each test runs inside InProgram.Run, so ProjectConfig values set here apply only
 * to that run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BradeNex.Framework.Misc;
using PrintWorker.Config;
using PrintWorker.VLabel;
using Xunit;
using static PrintWorker.Tests.Routes.CommonTests;

namespace PrintWorker.Tests.Routes
{
    /// <summary>The Hawk vision inspector's callbacks (/Hawk/*); its server and the result receiver are the test's, on 127.0.0.1.</summary>
    public class HawkTests
    {
        /// <summary>
        /// A one-entry dictionary, used to nest the "#00" camera and operation keys.
        /// </summary>
        static Dictionary<string, object> Map(string key, object value) => new Dictionary<string, object> { { key, value } };

        /// <summary>
        /// One operation entry: its operation name and the text it read.
        /// </summary>
        static Dictionary<string, string> Serial(string name, string sn) => new Dictionary<string, string> { { "Operation name", name }, { "Result string", sn } };

        /// <summary>A passed label whose serial operation read sn; with sn2, a second operation of the same key read that.</summary>
        static object Label(string sn, string sn2 = null) => new Dictionary<string, object>
        {
            { "Result", true },
            { "Cameras", Map("#00", Map("Operations", sn2 == null ? Map("#00", Serial("序号_SN", sn))
                : new Dictionary<string, object> { { "#00", Serial("序号_SN", sn) }, { "#01", Serial("序号_SN$2", sn2) } })) }
        };

        /// <summary>
        /// The status text the Hawk form shows, which the callbacks update.
        /// </summary>
        static string Message => ProjectConfig.FormPW.frmHawk.Controls["lblMessage"].Text;

        /// <summary>
        /// The fake inspector answers product queries by matching the request body: cur_product
        /// yields P0, products_list yields P0 and L1, and anything else yields a bare success.
        /// </summary>
        [Fact]
        public void InspectorSessionRunsThroughTheCallbacks() => InProgram.Run(this, () =>
        {
            using (new App())
            using (var hawk = new FakeHttp(r => r.Contains("\"cur_product\"") ? "{\"status\":\"success\",\"data\":{\"product_name\":\"P0\"}}"
                : r.Contains("\"products_list\"") ? "{\"status\":\"success\",\"data\":{\"product_list\":[\"P0\",\"L1\"]}}" : "{\"status\":\"success\"}"))
            using (var receiver = new FakeHttp(r => "{}"))
            {
                // Callbacks and commands now go to the fake inspector's port.
                ProjectConfig.INSPECTOR_SERVER_PORT = new Uri(hawk.Url).Port.ToString(); // at inspector_server_ip 127.0.0.1
                // Registers the receiver's port, so detection results are forwarded there.
                HashMap notify = Call("/Hawk/regist_inspector_result_notify", new { port = new Uri(receiver.Url).Port.ToString() });
                Assert.Equal(ProjectConfig.BradeNexSV, notify.GetString("BradeNexSV"));

                // Starting a session for product L1 under task T9 sends four requests in turn:
                // start detection, switch to L1 tagged T9, and register both callback routes.
                Assert.True(Call("/Hawk/init_hawk", new { code = "L1", taskId = "T9" }).GetBool("ok"));
                Assert.Contains("\"start\":true", hawk.WaitFor("state_detection_control"));
                Assert.Contains("\"product_tag\":\"T9\"", hawk.WaitFor("\"product_name\":\"L1\""));
                Assert.Contains("/register_callback", hawk.WaitFor("/Hawk/detection_result"));
                Assert.Contains("/register_callback", hawk.WaitFor("/Hawk/detection_state"));

                // A state of code 1 leaves detection unpaused, and the message is built from its
                // description.
                Assert.True(Call("/Hawk/detection_state", new { code = 0, topic = "detection_state", data = new { code = 1, description = "就绪" } }).GetBool("ok"));
                Assert.False(InspectorHawk.DetectionPaused);
                Assert.Equal("检测状态正常：就绪", Message);

                // Each label's serial goes to the receiver; a serial seen before is a sequence alert.
                string sn = Guid.NewGuid().ToString("N");
                // The first sighting of a serial is forwarded with result 1.
                Call("/Hawk/detection_result", new { code = 0, topic = "detection_result", data = Label(sn) });
                Assert.Equal("收到标签检测结果", Message);
                Assert.Contains("\"result\":1", receiver.WaitFor(sn));
                // The same serial again is forwarded with result -2, naming the sn field.
                Call("/Hawk/detection_result", new { code = 0, topic = "detection_result", data = Label(sn) });
                Assert.Contains("\"name\":\"sn\"", receiver.WaitFor("\"result\":-2"));
                // Two serial operations of one label that read the same serial: one alert.
                string twice = Guid.NewGuid().ToString("N");
                // Both operations read one serial, so the label itself repeats it and is reported
                // with -2.
                Call("/Hawk/detection_result", new { code = 0, topic = "detection_result", data = Label(twice, twice) });
                Assert.Contains("\"result\":-2", receiver.WaitFor(twice));

                Assert.True(Call("/Hawk/reset_lights").GetBool("ok")); // no inspector_comm_port: the lights are left alone
                // Minimizing is forwarded to the inspector as a program control code.
                Assert.True(Call("/Hawk/window_minimize").GetBool("ok"));
                hawk.WaitFor("\"program_control_code\":\"window_minimize\"");
            }
        });
    
        /// <summary>
        /// Uses a raw TCP feed rather than HTTP: the inspector's server listens on a free loopback
        /// port, and Inspector.Restart connects to it.
        /// </summary>
        [Fact]
        public void InspectorReceiverGoesOnAfterAMessageWithoutAResult() => InProgram.Run(this, () =>
        {
            var camera = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0); // the inspector's server
            camera.Start();
            Assert.Equal("127.0.0.1", ProjectConfig.INSPECTOR_SERVER_IP); // read first, as the program does: it opens config.ini
            ProjectConfig.INSPECTOR_SERVER_PORT = ((System.Net.IPEndPoint)camera.LocalEndpoint).Port.ToString();
            // Collects each result raised by onReceivedInspectorData, so the order in which
            // messages arrive can be checked.
            var results = new System.Collections.Concurrent.BlockingCollection<Inspector.InspectorResult>();
            Assert.True(Inspector.Restart());
            Inspector.Printing = true;
            Inspector.onReceivedInspectorData += (result, ht) => results.Add(result);
            using (var client = camera.AcceptTcpClient())
            {
                // A message without Result, then a label whose two serial operations have one name.
                var twice = Map("Operations", new Dictionary<string, object> { { "#00", Serial("序号_SN", "A1") }, { "#01", Serial("序号_SN", "A2") } });
                // Both JSON messages go in one write with nothing between them, so the reader must
                // split them itself.
                byte[] messages = System.Text.Encoding.UTF8.GetBytes("{\"Cameras\":{}}" + System.Text.Json.JsonSerializer.Serialize(new Dictionary<string, object> { { "Result", true }, { "Cameras", Map("#00", twice) } }));
                client.GetStream().Write(messages, 0, messages.Length);
                Assert.True(results.TryTake(out var first, 5000));
                Assert.True(results.TryTake(out var second, 5000));
                // A message without Result gives NormalAlert. The second message reads A1 and A2
                // under one operation name, and it still passes as OK because the two serials
                // differ.
                Assert.Equal((Inspector.InspectorResult.NormalAlert, Inspector.InspectorResult.OK), (first, second));
            }
            camera.Stop();
        });

        [V8Fact]
        public void PrintOneFetchesTheRowFromTheServerAndPrintsIt() => InProgram.Run(this, () =>
        {
            // A unique folder, so the existence check below can only be met by this run's print.
            string folder = Path.Combine(InProgram.Folder, "data", "F1-" + Guid.NewGuid().ToString("N"));
            using (var app = new App())
            using (var server = new FakeHttp(r => "{\"ok\":true,\"taskData\":[{\"code\":\"AB12\"}],\"printId\":5}"))
            {
                // Declares printer F1 of brand File, which writes its output into the folder.
                File.WriteAllText(Path.Combine(InProgram.Folder, "config", "printer.ini"), "[{\"Name\":\"F1\",\"Brand\":\"File\",\"DataFormat\":\"Raw\",\"Path\":\"" + folder + "\"}]");
                ProjectConfig.BradeNexSV = server.Url;
                // The H1 template must be cached before print_one names it.
                Assert.True(Call("/Label/CacheTemplet", new { code = "H1", content = LabelTests.Content("code") }).GetBool("ok"));
                HashMap reply = Call("/Hawk/print_one", new { token = "tk", taskId = "T9", rowNo = "3", printerName = "F1", code = "H1" });
                Assert.True(reply.GetBool("ok"), reply.GetString("error"));
                // The row number is passed on to the task server as rowNoFrom.
                Assert.Contains("\"rowNoFrom\":\"3\"", server.WaitFor("POST /aups/print/quick/getTaskData"));
                // Printing finishes after the reply, so this polls up to 60 s (600 × 100 ms) for
                // the folder to appear.
                for (int i = 0; i < 600 && !Directory.Exists(folder); i++) System.Threading.Thread.Sleep(100);
                Assert.Contains("AB12", File.ReadAllText(Directory.GetFiles(folder)[0]));
            }
        });
    }
}
