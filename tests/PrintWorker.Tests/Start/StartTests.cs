/*
 * Starts the program in each mode as a child mono process and checks that its HTTP service answers
 * and that its log shows the last line of the main window's Load. The other tests build the main
 * window in this process, run a check on its message loop and click its menu items, reaching
 * private fields by reflection. RunMainWindow and Click both use WinForms timers, so their checks
 * run on the UI thread after a form or dialog is up. Click's timer closes the dialog it finds, so
 * the click can finish.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BradeNex.Framework.Data;
using BradeNex.Framework.Util;
using Dalreza.Config;
using PrintWorker.Config;
using Xunit;

namespace PrintWorker.Tests.Start
{
    public class StartTests
    {
        /// <summary>The program as the README starts it: its HTTP service answers and its main window's Load ran to its end.</summary>
        [Theory]
        [InlineData("PW")]
        [InlineData("CLOUD")]
        [InlineData("LAND")]
        [InlineData("EMBEDDED")]
        public void ProgramStartsInEachMode(string mode)
        {
            // One log file per day, named by yyyyMMdd.
            string log = Path.Combine(InProgram.Folder, "data", DateTime.Now.ToString("yyyyMMdd") + ".log");
            // Only bytes written after this offset are read, so lines from earlier runs cannot
            // satisfy the checks; the offset is 0 when the file does not exist yet.
            long before = File.Exists(log) ? new FileInfo(log).Length : 0;
            // LAND listens on localhost only
            string url = mode == "LAND" ? "http://localhost:4195/" : InProgram.BASE_URL + "/";
            // CLOUD shows its first-run dialog until the exe's .config says IsFirstOpen=0 (Browser tests answer it)
            string exeConfig = Path.Combine(InProgram.Folder, "PrintWorker.exe.config"), keep = File.ReadAllText(exeConfig);
            if (mode == "CLOUD")
                File.WriteAllText(exeConfig, keep.Replace("</configuration>", "<appSettings><add key=\"IsFirstOpen\" value=\"0\" /></appSettings></configuration>"));
            var psi = new ProcessStartInfo("mono", "PrintWorker.exe " + mode) { WorkingDirectory = InProgram.Folder, UseShellExecute = false };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                try
                {
                    string answer = "", logged = "";
                    // Polls up to 120 times at 500 ms, about 60 seconds, and stops early once both
                    // the answer and the log line are seen.
                    for (int i = 0; i < 120 && !(answer.Contains("\"ok\": true") && logged.Contains("\nstart\n")); i++)
                    {
                        Thread.Sleep(500);
                        Assert.False(p.HasExited, mode + ": the program ended");
                        // Until the service listens, the request fails and answer keeps its
                        // previous value.
                        try { answer = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(url); } catch (WebException) { }
                        logged = ReadFrom(log, before);
                    }
                    Assert.Contains("\"ok\": true", answer);
                    // LAND binds localhost only; every other mode binds the wildcard prefix.
                    Assert.Contains(mode == "LAND" ? "http://localhost:4195/" : "http://*:4195/", logged);
                    Assert.Contains("\nstart\n", logged); // the last line of the main window's Load
                }
                finally
                {
                    // Runs even when an assertion fails, so the .config is always restored and no
                    // process outlives the test.
                    p.Kill();
                    p.WaitForExit();
                    File.WriteAllText(exeConfig, keep);
                }
            }
        }

        static string ReadFrom(string file, long offset)
        {
            // Gives an empty string until the program creates the log.
            if (!File.Exists(file)) return "";
            // FileShare.ReadWrite lets this open the log while the running program still has it
            // open for writing.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(fs, Encoding.UTF8).ReadToEnd();
            }
        }

        [Fact]
        public void MenuItemsOpenTheirScreens() => InProgram.Run(this, () => RunMainWindow(form =>
        {
            // the log tab is the one left and shown (the preview tabs are for the WebView2 renderer)
            var tabs = Field<TabControl>(form, "tabMain");
            Assert.Equal(new[] { "tabLog" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Name));
            Assert.True(tabs.SelectedTab.Visible);

            // Each of these clicks must open a screen of the named type, or Click returns null.
            Assert.NotNull(Click(form, "mnuSetup", "FormSetup"));
            Assert.NotNull(Click(form, "mnuDebug", "FormConfig"));
            Assert.NotNull(Click(form, "mnuEmbeddedConfig", "FormEmbeddedConfig"));
            // The register screen's texts must show the device digest and the unregistered marker.
            string register = Click(form, "mnuRegister", "FormRegister");
            Assert.Contains(License.DEVICE_DIGEST, register);
            Assert.Contains("未注册", register);
            Assert.StartsWith("About ...", Click(form, "mnuAbout", "MessageBoxForm"));
        }));

        [Fact]
        public void ClearCacheDeletesTasksTempTablesAndJobFiles() => InProgram.Run(this, () => RunMainWindow(form =>
        {
            var conn = UtilSqlite.GetConnection(ProjectConfig.DB_PrintWorker);
            // Creates the task table so the insert below succeeds.
            UtilDbScheme.UpgradeDatabase(typeof(FormPrintWorkstation).Assembly, conn); // what InitService does in the program
            UtilSqlite.Execute(conn, "INSERT INTO task DEFAULT VALUES");
            UtilSqlite.Execute(conn, "CREATE TABLE _cache (v)");
            string job = Path.Combine(InProgram.Folder, "data", "job", "1.csv");
            string image = Path.Combine(InProgram.Folder, "data", "label", "images", "1.png");
            foreach (string file in new[] { job, image })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "x");
            }

            // A null screen starts no timer, so this only clicks and returns null.
            Click(form, "mnuConfigClearCache", null);

            Assert.Equal(0, UtilSqlite.getInt(conn, "SELECT COUNT(1) FROM task"));
            Assert.Equal(0, UtilSqlite.getInt(conn, "SELECT COUNT(1) FROM sqlite_master WHERE name = '_cache'"));
            Assert.False(File.Exists(job));
            Assert.False(File.Exists(image));
        }));

        /// <summary>Creates the main window as Program.Main does, runs the test on its message loop once it is shown, then closes it.</summary>
        static void RunMainWindow(Action<FormPrintWorkstation> test)
        {
            Exception error = null;
            // Keeps the first exception from the UI thread; later ones are dropped.
            Application.ThreadException += (s, e) => error = error ?? e.Exception;
            var form = new FormPrintWorkstation();
            ProjectConfig.FormPW = form;
            var timer = new System.Windows.Forms.Timer { Interval = 1000 }; // after Load's first layout
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                // A failing check is stored rather than thrown, so the form still closes and
                // Application.Run returns.
                try { test(form); } catch (Exception ex) { error = error ?? ex; }
                Field<NotifyIcon>(form, "notifyIcon").Visible = false; // else Mono's finalizer fails at exit on its balloon
                ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                form.Close();
            };
            form.Shown += (s, e) => timer.Start();
            Application.Run(form);
            // ExceptionDispatchInfo rethrows with the original stack trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Clicks a menu item; returns the texts of the screen of that type it opened (then closed), or null.</summary>
        static string Click(Form form, string item, string screen)
        {
            string opened = null;
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                // Checks every 100 ms by type name and simply waits if the screen is not open yet.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == screen);
                if (dialog == null) return;
                closer.Stop();
                opened = Texts(dialog);
                dialog.Close();
            };
            // Started before the click, because a dialog shown by the handler can keep
            // PerformClick from returning until it is closed.
            if (screen != null) closer.Start();
            Field<ToolStripMenuItem>(form, item).PerformClick();
            // Stops the timer when the screen never opened, so it does not fire later.
            closer.Stop();
            return opened;
        }

        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Depth first: the control's own text comes first, then each child's texts, all joined by
        /// newlines.
        /// </summary>
        static string Texts(Control c) => c.Controls.Cast<Control>().Aggregate(c.Text, (all, child) => all + "\n" + Texts(child));
    }
}
