using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BradeNex.Framework.Data;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Service;

namespace PrintWorker.Tests.Routes
{
    /// <summary>
    /// An HTTP server of the test's on 127.0.0.1: keeps each request as "first line\nbody" and answers it with
    /// answer(request) as JSON. Requests sent through it as a proxy keep their full URL in the first line.
    /// </summary>
    public sealed class FakeHttp : IDisposable
    {
        readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Got = new List<string>();

        public FakeHttp(Func<string, string> answer)
        {
            listener.Start();
            new Thread(() =>
            {
                try { while (true) using (TcpClient c = listener.AcceptTcpClient()) Serve(c.GetStream(), answer); }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public string Url => "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

        void Serve(NetworkStream s, Func<string, string> answer)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n")) { int b = s.ReadByte(); if (b < 0) return; head.Append((char)b); }
            Match m = Regex.Match(head.ToString(), @"Content-Length: *(\d+)", RegexOptions.IgnoreCase);
            byte[] body = new byte[m.Success ? int.Parse(m.Groups[1].Value) : 0];
            for (int n = 0; n < body.Length;) n += s.Read(body, n, body.Length - n);
            string got = head.ToString().Split('\r')[0] + "\n" + Encoding.UTF8.GetString(body);
            lock (Got) Got.Add(got);
            byte[] reply = Encoding.UTF8.GetBytes(answer(got) ?? "{}");
            byte[] h = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n");
            s.Write(h, 0, h.Length);
            s.Write(reply, 0, reply.Length);
        }

        /// <summary>Waits up to 10 s for a request whose text contains part.</summary>
        public string WaitFor(string part)
        {
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                lock (Got) { string r = Got.Find(g => g.Contains(part)); if (r != null) return r; }
            lock (Got) throw new TimeoutException(part + " not among:\n" + string.Join("\n", Got));
        }

        public void Dispose() => listener.Stop();
    }

    /// <summary>The program as Program.Main starts it, and its HTTP service; the settings files are put back afterwards.</summary>
    public sealed class App : IDisposable
    {
        readonly Dictionary<string, byte[]> kept = new Dictionary<string, byte[]>();

        public App()
        {
            foreach (string f in new[] { "config/config.ini", "config/printer.ini", "upgrade/local.ini" })
                kept[f] = File.Exists(Path.Combine(InProgram.Folder, f)) ? File.ReadAllBytes(Path.Combine(InProgram.Folder, f)) : null;
            Log.RegistLogInterceptor((type, text) => Console.WriteLine(type + " " + text)); // shown when a test fails
            // InitService.InitOnStart with the program's assembly: here the process's exe is the test's.
            UtilDbScheme.UpgradeDatabase(typeof(HttpServer).Assembly, UtilSqlite.GetConnection(ProjectConfig.DB_PrintWorker));
            CacheService.ClearCacheOnStart();
            ProjectConfig.FormPW = new FormPrintWorkstation();
            InProgram.StartHttp();
        }

        public void Dispose()
        {
            foreach (var f in kept)
                if (f.Value == null) File.Delete(Path.Combine(InProgram.Folder, f.Key));
                else File.WriteAllBytes(Path.Combine(InProgram.Folder, f.Key), f.Value);
        }
    }
}
