/*
 * Exercises the program's general HTTP routes by posting JSON bodies through InProgram.Post. It
 * checks both the decoded reply and the side effects the route leaves behind: keys in
 * config\config.ini, static ProjectConfig and LangPack fields, files on the desktop or in the
 * draft folder, and requests that reach local FakeHttp servers. Every test runs inside
 * InProgram.Run and keeps an App open for its body. Call is shared with LabelTests through a
 * static import.
 */
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using BradeNex.Framework.Entity;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Dalreza.Config;
using PrintWorker.Config;
using PrintWorker.Land;
using System.Windows.Forms;
using Xunit;

namespace PrintWorker.Tests.Routes
{
    /// <summary>The Root, Common, Disk and WebDraft routes, called on the program's own HTTP service.</summary>
    public class CommonTests
    {
        /// <summary>
        /// A null body is sent as an empty JSON object. The reply is only decoded, not checked, so
        /// a refused call does not throw, and each test reads ok or error itself.
        /// </summary>
        internal static HashMap Call(string route, object body = null) =>
            UtilJson.DeserializeToHashMap(InProgram.Post(route, JsonSerializer.Serialize(body ?? new { })));

        /// <summary>
        /// Returns the text after "key=" on the first line of config.ini that starts with it, so
        /// the line userId=u1 gives u1 for key userId. A key that is not there gives null, and
        /// sections are not looked at.
        /// </summary>
        static string Ini(string key) => Array.Find(File.ReadAllLines(Path.Combine(InProgram.Folder, "config", "config.ini")), l => l.StartsWith(key + "="))?.Substring(key.Length + 1);

        [Fact]
        public void ServiceSaysItIsOnlineWithItsVersion() => InProgram.Run(this, () =>
        {
            using (new App())
            {
                // The route echoes the posted body under request, so the from field must come back
                // unchanged.
                HashMap hello = Call("/", new { from = "page" });
                Assert.True(hello.GetBool("ok"));
                Assert.Equal("page", hello.GetHashMap("request").GetString("from"));
                Assert.Equal(UtilPrinter.GetPrinters().Count, hello.GetArrayList("printers").Count);
                Assert.EndsWith(ProjectConfig.VERSION, Call("/abc").GetString("summary"));
                Assert.Equal(ProjectConfig.VERSION, Call("/Common/GetVersion").GetString("releaseVersion"));
                Assert.Equal("尚未实现", Call("/Common/ExecUpgrade").GetString("result"));
            }
        });

        [Fact]
        public void UserLanguageAndDeviceAreSetAndRead() => InProgram.Run(this, () =>
        {
            using (new App())
            {
                Assert.Equal("u1", Call("/Common/SetUserId", new { userId = "u1" }).GetString("userId"));
                Assert.Equal("u1", Ini("userId"));
                string mac = Call("/Common/getMacAddress").GetString("macAddress");
                // An empty userId is not stored as empty: the MAC address that getMacAddress
                // reports is used instead, both in the reply and in the file.
                Assert.Equal(mac, Call("/Common/SetUserId", new { userId = "" }).GetString("userId"));
                Assert.Equal(mac, Ini("userId"));

                // GetUserId also takes lang and switches LangPack.LANG as a side effect, which is
                // seen here before SetLang changes it again.
                Assert.Equal(mac, Call("/Common/GetUserId", new { lang = "en" }).GetString("userId"));
                Assert.Equal("en", LangPack.LANG);
                Assert.True(Call("/Common/SetLang", new { lang = "zh-CN" }).GetBool("ok"));
                Assert.Equal("zh-CN", LangPack.LANG);

                HashMap device = Call("/Common/Get_DEVICE_DIGEST");
                Assert.Equal(License.DEVICE_DIGEST, device.GetString("device_digest"));
                Assert.Equal(Environment.MachineName, device.GetString("machine_name"));
            }
        });

        [Fact]
        public void UpgradeSettingsAreStored() => InProgram.Run(this, () =>
        {
            using (new App())
            {
                HashMap reply = Call("/Common/SetUpgrade", new
                {
                    tenantId = 7, version = "0.1", urlUpgradePath = "http://127.0.0.1:1/up", BradeNexSV = "http://127.0.0.1:1/SV",
                    BradeNexUI = ProjectConfig.BradeNexUI, urlPreviewPW = "http://127.0.0.1:1/p.html", imageBaseUrl = "http://127.0.0.1:1/img", jsVer = "42"
                });
                Assert.True(reply.GetBool("ok"));
                // With a default of true, a reply without an upgrade key fails the assertion, so
                // the route must send upgrade as false.
                Assert.False(reply.GetBool("upgrade", true)); // no AutoUpgrade.exe beside the program
                // The stored keys differ from the request names: jsVer becomes ui_js_ver,
                // urlPreviewPW becomes url_preview_pw.
                Assert.Equal("http://127.0.0.1:1/SV", Ini("BradeNexSV"));
                Assert.Equal("42", Ini("ui_js_ver"));
                Assert.Equal("http://127.0.0.1:1/p.html", Ini("url_preview_pw"));
                // url_preview_alabel is never sent; it is derived from BradeNexUI plus a fixed
                // page path.
                Assert.Equal(ProjectConfig.BradeNexUI + "/framework/control/ALabel/form/preview_pw.html", Ini("url_preview_alabel"));
                Assert.Equal("http://127.0.0.1:1/img", Ini("image_base_url"));
                Assert.Equal("http://127.0.0.1:1/up", ProjectConfig.URL_CLIENT_UPGRADE);
            }
        });

        [Fact]
        public void WebSocketSettingsAreStoredAndItConnects() => InProgram.Run(this, () =>
        {
            using (new App())
            using (var ws = new FakeHttp(r => null))
            {
                ProjectConfig.WS_SERVICE_ENABLE = true;
                string url = ws.Url.Replace("http", "ws");
                Assert.True(Call("/Common/SetWebSocketPara", new { tenantId = 5, printWorkerId = "w1", urlServer = url }).GetBool("ok"));
                // The client must open GET /{tenantId}/{printWorkerId}, here /5/w1. The trailing
                // space keeps a longer path such as /5/w10 from matching.
                ws.WaitFor("GET /5/w1 ");
                Assert.Equal(url, Ini("url_ws_server"));
                Assert.Equal("5", Ini("tenant_id"));
                Assert.Equal("w1", Ini("print_worker_id"));
            }
        });

        [Fact]
        public void RegisterPrinterWritesItAsADedicatedPrinter() => InProgram.Run(this, () =>
        {
            // The route posts to a fixed address of the code's: it reaches this test's server as a proxy.
            using (new App())
            using (var decrypt = new FakeHttp(r => r.Contains("\"encryptedStr\":\"E1\"") ? "{\"ok\":true,\"code\":\"M7\"}" : "{\"ok\":false}"))
            {
                // The process-wide default proxy sends the route's outgoing post to decrypt.
                // BypassProxyOnLocal keeps requests to local addresses off the proxy.
                WebRequest.DefaultWebProxy = new WebProxy(decrypt.Url) { BypassProxyOnLocal = true };
                // A unique brand gives a unique folder under ApplicationData, so the finally block
                // removes only this test's folder.
                string brand = "Brand" + Guid.NewGuid().ToString("N");
                try
                {
                    HashMap reply = Call("/Common/RegisterPrinter", new { brand, printerName = "Seal", ip = "127.0.0.1", port = 9100, path = "/tmp", code = "E1" });
                    Assert.True(reply.GetBool("ok"), reply.GetString("error"));
                    Assert.Contains("/aups/api/print/pdf/decryptRSA", decrypt.WaitFor("E1"));
                    Assert.True(Directory.Exists(reply.GetString("imageFilePath")));
                    BradenexPrinter printer = ProjectConfig.GetDedicatedPrinter("Seal");
                    Assert.Equal("M7", printer.Model);
                    Assert.Equal(brand, printer.Brand);
                    Assert.Equal(9100, printer.Port);
                    Assert.Equal("Raw", printer.DataFormat);
                    // A code the decrypt server refuses fails the whole registration, and the
                    // default of true makes a missing ok fail too.
                    Assert.False(Call("/Common/RegisterPrinter", new { brand, printerName = "Seal", code = "bad" }).GetBool("ok", true));
                }
                finally
                {
                    Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), brand), true);
                }
            }
        });

        [Fact]
        public void SaveFileWritesOnTheDesktop() => InProgram.Run(this, () =>
        {
            using (new App())
            {
                string name = "routes-" + Guid.NewGuid().ToString("N") + ".txt";
                Assert.True(Call("/Disk/SaveFile", new { action = "saveToDesktop", fullname = name, content = "标签 1" }).GetBool("ok"));
                string file = UtilFile.DesktopFile(name);
                Assert.Equal("标签 1", File.ReadAllText(file));
                File.Delete(file);
                // A name that climbs out with ../ must be refused, and nothing may appear in the
                // folder above the desktop.
                Assert.False(Call("/Disk/SaveFile", new { action = "saveToDesktop", fullname = "../" + name, content = "x" }).GetBool("ok", true));
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(file), "..", name)));
            }
        });

        [Fact]
        public void LoadTempletGoesToTheLandWindow() => InProgram.Run(this, () =>
        {
            ProjectConfig.IS_LAND = true;
            using (new App())
            {
                // The land window runs its own message loop on an STA thread, marked background so
                // it cannot keep the process alive.
                var ui = new Thread(() => Application.Run(new FormLandMain())) { IsBackground = true };
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // Polls up to 100 times at 100 ms, about ten seconds, for LandConfig.FormMain to
                // be set, and carries on even if it never is.
                for (int i = 0; i < 100 && LandConfig.FormMain == null; i++) Thread.Sleep(100);
                string file = Path.Combine(InProgram.Folder, "data", "t.alb");
                File.WriteAllText(file, "{}");
                HashMap reply = Call("/Disk/LoadTemplet", new { fullname = file });
                Assert.True(reply.GetBool("ok"), reply.GetString("error"));
                Assert.Equal(file, reply.GetString("fullname"));
            }
        });

        [Fact]
        public void DraftFileIsDownloadedOnce() => InProgram.Run(this, () =>
        {
            using (new App())
            using (var site = new FakeHttp(r => "draft 1"))
            {
                // extName is xxx, yet the saved name is tenantId, an underscore and the URL's file
                // name: 3 and d1.txt give 3_d1.txt.
                var draft = new { tenantId = 3, extName = "xxx", urlDraftFile = site.Url + "/files/d1.txt" };
                string file = Path.Combine(ProjectConfig.DRAFT_FILE_PATH, "3_d1.txt");
                File.Delete(file);
                Assert.True(Call("/WebDraft/OpenDraftFile", draft).GetBool("ok"));
                Assert.Equal("draft 1", File.ReadAllText(file));
                // The second open finds the file and must not fetch it again, so the site saw one
                // request.
                Assert.True(Call("/WebDraft/OpenDraftFile", draft).GetBool("ok"));
                Assert.Single(site.Got);
            }
        });
    }
}
