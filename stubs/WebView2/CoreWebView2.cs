// Stand-in for the WebView2 browser control's core (Microsoft.Web.WebView2.Core), which has no runtime on Mono:
// only the members PrintWorker calls. The page (file or http) is loaded and its scripts, the host's scripts and
// host objects run in ClearScript V8 (x64 only: elsewhere a script call fails, saying so). Printing hands the page
// to Debian's chromium in headless mode (PDF), and the PDF to the printer with lp.
using Microsoft.ClearScript.V8;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2PrintMediaSize { Default, Custom }
    public enum CoreWebView2PrintCollation { Default, Collated, Uncollated }
    public enum CoreWebView2PrintColorMode { Default, Color, Grayscale }
    public enum CoreWebView2PrintDuplex { Default, OneSided, TwoSidedLongEdge, TwoSidedShortEdge }
    public enum CoreWebView2PrintStatus { Succeeded, PrinterUnavailable, OtherError }

    /// <summary>Sizes and margins in inches. The page size, margins, header/footer, printer and copies are used.</summary>
    public class CoreWebView2PrintSettings
    {
        public bool ShouldPrintBackgrounds { get; set; }
        public bool ShouldPrintHeaderAndFooter { get; set; }
        public CoreWebView2PrintMediaSize MediaSize { get; set; }
        public double PageWidth { get; set; } = 8.5;
        public double PageHeight { get; set; } = 11;
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
        public CoreWebView2PrintCollation Collation { get; set; }
        public CoreWebView2PrintColorMode ColorMode { get; set; }
        public CoreWebView2PrintDuplex Duplex { get; set; }
        public int Copies { get; set; } = 1;
        public string HeaderTitle { get; set; }
        public double ScaleFactor { get; set; } = 1;
        public string PrinterName { get; set; }

        internal string PageRule()
        {
            string In(double v) => v.ToString(CultureInfo.InvariantCulture) + "in";
            return "<style>@page{" + (MediaSize == CoreWebView2PrintMediaSize.Custom ? "size:" + In(PageWidth) + " " + In(PageHeight) + ";" : "")
                + "margin:" + In(MarginTop) + " " + In(MarginRight) + " " + In(MarginBottom) + " " + In(MarginLeft) + "}</style>";
        }
    }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2InitializationCompletedEventArgs(Exception e) { InitializationException = e; }
        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool ok) { IsSuccess = ok; }
        public bool IsSuccess { get; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string json) { WebMessageAsJson = json; }
        public string WebMessageAsJson { get; }
    }

    /// <summary>
    /// These switches are only stored and nothing here reads them, whereas WebView2 applies them to
    /// its browser.
    /// </summary>
    public class CoreWebView2Settings
    {
        public bool AreDevToolsEnabled { get; set; } = true;
        public bool IsZoomControlEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }

    public class CoreWebView2Profile
    {
        /// <summary>Nothing is kept between pages: each print runs with a fresh profile.</summary>
        public Task ClearBrowsingDataAsync() => Task.CompletedTask;
    }

    public class CoreWebView2Environment
    {
        private const string BROWSER = "chromium";
        private static string version;

        /// <summary>The version of Debian's chromium, null when it is not installed.</summary>
        public static string GetAvailableBrowserVersionString()
        {
            // When chromium is missing or fails, this gives null, whereas WebView2 throws
            // WebView2RuntimeNotFoundException when no runtime is found. If the output holds no
            // version number, the empty match is cached and chromium is not asked again.
            try
            {
                if (version == null) version = Regex.Match(Run(BROWSER, "--version", out int _), @"\d+(\.\d+)+").Value;
            }
            catch (Exception) { }
            return string.IsNullOrEmpty(version) ? null : version;
        }

        internal static CoreWebView2Environment Create()
        {
            if (GetAvailableBrowserVersionString() == null) throw new InvalidOperationException("No browser: Debian's chromium is not installed.");
            return new CoreWebView2Environment();
        }

        public CoreWebView2PrintSettings CreatePrintSettings() => new CoreWebView2PrintSettings();

        internal static bool PrintToPdf(string url, string pdf, bool headerAndFooter)
        {
            string profile = Path.Combine(Path.GetTempPath(), "webview2-" + Guid.NewGuid().ToString("N"));
            try
            {
                File.Delete(pdf);
                Run(BROWSER, "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking"
                    + " --disable-component-update --disable-sync --user-data-dir=\"" + profile + "\"" + (headerAndFooter ? "" : " --no-pdf-header-footer")
                    + " --print-to-pdf=\"" + pdf + "\" \"" + url + "\"", out int code);
                return code == 0 && File.Exists(pdf);
            }
            finally
            {
                if (Directory.Exists(profile)) Directory.Delete(profile, true);
            }
        }

        internal static string Run(string file, string args, out int exitCode)
        {
            var output = new StringBuilder();
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process p = Process.Start(psi))
            {
                p.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                p.ErrorDataReceived += (s, e) => { };
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                if (!p.WaitForExit(120000)) p.Kill();
                p.WaitForExit();
                exitCode = p.ExitCode;
            }
            lock (output) return output.ToString();
        }
    }

    public class CoreWebView2
    {
        private static Exception v8Error;
        private readonly WinForms.WebView2 view;
        private readonly List<string> documentScripts = new List<string>();
        private readonly Dictionary<string, object> hostObjects = new Dictionary<string, object>();
        private V8ScriptEngine engine;
        private Uri page;

        internal CoreWebView2(WinForms.WebView2 view, CoreWebView2Environment environment)
        {
            this.view = view;
            Environment = environment;
        }

        public CoreWebView2Environment Environment { get; }
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public CoreWebView2Profile Profile { get; } = new CoreWebView2Profile();

        /// <summary>The page finds it as chrome.webview.hostObjects.NAME and chrome.webview.hostObjects.sync.NAME.</summary>
        public void AddHostObjectToScript(string name, object rawObject)
        {
            hostObjects[name] = rawObject;
            if (engine != null) Expose(name, rawObject);
        }

        /// <summary>Runs before the scripts of every page loaded from now on.</summary>
        public Task<string> AddScriptToExecuteOnDocumentCreatedAsync(string javaScript)
        {
            documentScripts.Add(javaScript);
            return Task.FromResult(documentScripts.Count.ToString());
        }

        /// <summary>There is no browser window to show developer tools in.</summary>
        public void OpenDevToolsWindow() { }

        /// <summary>The result as JSON; "null" when the script throws or has no JSON value, as in WebView2.</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            try
            {
                return Task.FromResult((string)Engine().Invoke("__run", javaScript));
            }
            catch (NotSupportedException e)
            {
                // When V8 cannot load, the task fails with NotSupportedException. WebView2 has no
                // such case: a script that throws there gives "null".
                return Task.FromException<string>(e);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("WebView2 script: " + e.Message);
                return Task.FromResult("null");
            }
        }

        public Task<bool> PrintToPdfAsync(string ResultFilePath, CoreWebView2PrintSettings printSettings = null)
        {
            Uri uri = page;
            return Task.Run(() =>
            {
                // For a page that is not a local file, or when no settings are given, only the
                // header and footer choice reaches chromium. Size and margins are ignored, unlike
                // WebView2, which applies them to any page.
                if (uri == null || printSettings == null || !uri.IsFile) return CoreWebView2Environment.PrintToPdf(uri?.AbsoluteUri ?? "about:blank", ResultFilePath, printSettings?.ShouldPrintHeaderAndFooter ?? true);
                // The print settings reach the browser as the page's @page rule, in a copy beside the page.
                string copy = uri.LocalPath + "." + Guid.NewGuid().ToString("N") + ".html";
                try
                {
                    File.WriteAllText(copy, File.ReadAllText(uri.LocalPath) + printSettings.PageRule(), Encoding.UTF8);
                    return CoreWebView2Environment.PrintToPdf(new Uri(copy).AbsoluteUri, ResultFilePath, printSettings.ShouldPrintHeaderAndFooter);
                }
                finally
                {
                    File.Delete(copy);
                }
            });
        }

        public async Task<CoreWebView2PrintStatus> PrintAsync(CoreWebView2PrintSettings printSettings)
        {
            string printer = printSettings?.PrinterName ?? new PrinterSettings().PrinterName;
            if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(printer)) return CoreWebView2PrintStatus.PrinterUnavailable;
            string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                if (!await PrintToPdfAsync(pdf, printSettings)) return CoreWebView2PrintStatus.OtherError;
                CoreWebView2Environment.Run("lp", "-d \"" + printer + "\" -n " + (printSettings?.Copies ?? 1) + " \"" + pdf + "\"", out int code);
                return code == 0 ? CoreWebView2PrintStatus.Succeeded : CoreWebView2PrintStatus.OtherError;
            }
            finally
            {
                File.Delete(pdf);
            }
        }

        /// <summary>Loads the page, runs its scripts (inline and src, in order; one that fails is reported and skipped).</summary>
        internal async Task Navigate(Uri uri)
        {
            string html = null;
            try
            {
                html = await Fetch(uri);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("WebView2: " + uri + ": " + e.Message);
            }
            engine?.Dispose();
            engine = null;
            page = uri;
            if (html != null)
            {
                try
                {
                    // A regular expression finds the script tags, and their code runs in a bare V8
                    // engine that defines window, self and chrome but has no document or DOM. A
                    // script that touches the page throws and is skipped, unlike in a real
                    // browser.
                    foreach (Match m in Regex.Matches(html, @"<script\b([^>]*)>([\s\S]*?)</script>", RegexOptions.IgnoreCase))
                    {
                        Match src = Regex.Match(m.Groups[1].Value, @"\bsrc\s*=\s*[""']?([^""'\s>]+)", RegexOptions.IgnoreCase);
                        try
                        {
                            Engine().Execute(src.Success ? src.Groups[1].Value : uri.ToString(), src.Success ? await Fetch(new Uri(uri, src.Groups[1].Value)) : m.Groups[2].Value);
                        }
                        catch (Exception e) when (!(e is NotSupportedException))
                        {
                            Console.Error.WriteLine("WebView2 script: " + e.Message);
                        }
                    }
                }
                catch (NotSupportedException e)
                {
                    Console.Error.WriteLine("WebView2: " + uri + ": the page's scripts did not run: " + e.Message);
                }
            }
            view.OnNavigationCompleted(html != null);
        }

        /// <summary>Asynchronous: a download waiting on a pool thread starves Mono's small pool, whose HTTP scheduler needs one.</summary>
        private static async Task<string> Fetch(Uri uri)
        {
            if (uri.IsFile) return await Task.Run(() => File.ReadAllText(uri.LocalPath));
            using (var wc = new WebClient { Encoding = Encoding.UTF8 }) return await wc.DownloadStringTaskAsync(uri);
        }

        /// <summary>The page's script engine: made on first use, with window, chrome.webview and the host's scripts.</summary>
        private V8ScriptEngine Engine()
        {
            if (engine != null) return engine;
            if (v8Error == null)
            {
                try
                {
                    engine = new V8ScriptEngine();
                }
                catch (Exception e)
                {
                    v8Error = new NotSupportedException("Scripts need ClearScript V8, which cannot load on this machine ("
                        + RuntimeInformation.OSArchitecture + "): " + e.Message, e);
                }
            }
            if (engine == null) throw v8Error;
            engine.AddHostObject("__post", new Action<string>(view.OnWebMessage));
            engine.Execute("var window = this, self = this;"
                + "var chrome = { webview: { hostObjects: { sync: {} }, postMessage: function (m) { __post(JSON.stringify(m)); } } };"
                + "function __run(s) { var j = JSON.stringify((0, eval)(s)); return j === undefined ? 'null' : j; }");
            foreach (var o in hostObjects) Expose(o.Key, o.Value);
            foreach (string s in documentScripts)
            {
                try { engine.Execute(s); }
                catch (Exception e) { Console.Error.WriteLine("WebView2 script: " + e.Message); }
            }
            return engine;
        }

        private void Expose(string name, object o)
        {
            engine.AddHostObject("__host_" + name, o);
            // Both names point at the same raw object, so a call through hostObjects.NAME returns
            // its value directly. In WebView2 that path gives asynchronous proxies whose calls
            // return promises.
            engine.Execute("chrome.webview.hostObjects." + name + " = chrome.webview.hostObjects.sync." + name + " = __host_" + name + ";");
        }
    }
}
