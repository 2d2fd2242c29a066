using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

// The tests share port 4195 and the program's folders: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintWorker.Tests
{
    /// <summary>
    /// Runs a test's body in a process of its own, started from the test output folder as the program is started
    /// from its own: Application.StartupPath (the program's AppPath) is then that folder, which holds the program's
    /// config\ and data\. The test host's StartupPath is the SDK's folder. Each such process starts unlicensed.
    /// </summary>
    public static class InProgram
    {
        public const string BASE_URL = "http://127.0.0.1:4195";

        public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

        static bool Inside => Assembly.GetEntryAssembly() == typeof(InProgram).Assembly;

        public static void Run(object test, Action body, [CallerMemberName] string method = null)
        {
            if (Inside)
            {
                body();
                return;
            }
            string output = Start(Path.Combine(Folder, "PrintWorker.Tests.exe"), test.GetType().FullName + " " + method, out Process p);
            Assert.True(p.ExitCode == 0, output);
        }

        /// <summary>Starts mono with the program's environment; waits for its end and returns what it wrote.</summary>
        public static string Start(string exe, string args, out Process p, int timeoutSeconds = 300)
        {
            var psi = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + args)
            {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            var sb = new StringBuilder();
            p = Process.Start(psi);
            p.OutputDataReceived += (s, e) => { lock (sb) sb.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { lock (sb) sb.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            if (!p.WaitForExit(timeoutSeconds * 1000))
            {
                p.Kill();
                throw new TimeoutException(exe + " " + args + "\n" + sb);
            }
            p.WaitForExit();
            lock (sb) return sb.ToString();
        }

        /// <summary>Starts the program's own HTTP service on 127.0.0.1:4195 with the program's controllers; it ends with the process Run started.</summary>
        public static global::PrintWorker.Service.HttpServer StartHttp()
        {
            var server = new global::PrintWorker.Service.HttpServer();
            Assert.True(server.Start(new List<string> { BASE_URL + "/" }, typeof(global::PrintWorker.Service.HttpServer).Assembly,
                Path.Combine(Folder, "data", "WebRoot"), true));
            return server;
        }

        /// <summary>POSTs JSON to a route of the running HTTP service and returns the reply's text.</summary>
        public static string Post(string route, string json = "{}")
        {
            using (var wc = new WebClient { Encoding = Encoding.UTF8 })
            {
                wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                return wc.UploadString(BASE_URL + route, json);
            }
        }

        /// <summary>The child process: runs one test method (argv: class, method) inside the program's folder.</summary>
        [STAThread]
        public static int Main(string[] args)
        {
            int code = 0;
            try
            {
                Type t = typeof(InProgram).Assembly.GetType(args[0]);
                object o = Activator.CreateInstance(t);
                try { t.GetMethod(args[1]).Invoke(o, null); }
                finally { (o as IDisposable)?.Dispose(); }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
                code = 1;
            }
            Environment.Exit(code); // the program's own threads (monitors, timers) need not end
            return code;
        }
    }

    /// <summary>A test that renders through ClearScript V8, whose native library is served for linux-x64 only.</summary>
    public sealed class V8FactAttribute : FactAttribute
    {
        public V8FactAttribute()
        {
            if (RuntimeInformation.OSArchitecture != Architecture.X64)
                Skip = "needs V8: ClearScript's native library is served for x64 only, this machine is " + RuntimeInformation.OSArchitecture;
        }
    }
}
