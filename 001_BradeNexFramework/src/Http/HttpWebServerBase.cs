/*
 * Runs an embedded HTTP server that dispatches requests to controller methods found by reflection.
 * Start fills the route table from the given assembly, opens an HttpListener on the URL prefixes
 * and starts a background accept loop, which gives every request its own thread running Process.
 * Process answers CORS preflight and then handles the path in one of two ways. A mapped path goes
 * to Invoke, which creates the controller through the subclass, reads parameters from the query
 * and body, and waits for async void work. Anything else falls back to a static file, a 404 or a
 * 500. The route table is filled in Start before its accept thread starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Config;
using BradeNex.Framework.Util;

namespace BradeNex.Framework.Http
{
    /// <summary>
    /// 内嵌HTTP服务（HttpListener）。路由来自Start所给程序集中带[RestController]并继承HttpServletBase的类，
    /// 路径 = RestController.Value + RequestMapping.Value。每个请求在自己的STA线程上处理，GET/POST均可；
    /// 未映射的GET请求读取basePath下的静态文件。应答为JSON，允许跨域。
    /// </summary>
    public abstract class HttpWebServerBase
    {
        /// <summary>async void处理函数最长等待时间</summary>
        private static readonly TimeSpan ASYNC_TIMEOUT = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Content types by file extension, matched case-insensitively; extensions not listed are
        /// served as application/octet-stream.
        /// </summary>
        private static readonly Dictionary<string, string> MIME = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" }, { ".htm", "text/html; charset=utf-8" },
            { ".js", "application/javascript; charset=utf-8" }, { ".css", "text/css; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" }, { ".svg", "image/svg+xml" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".gif", "image/gif" }, { ".ico", "image/x-icon" }
        };

        /// <summary>路径 -> (类全名, 方法名)</summary>
        private readonly Dictionary<string, string[]> routes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set by Start and cleared by Stop; the accept loop holds its own reference, so clearing
        /// the field does not affect it.
        /// </summary>
        private HttpListener listener;
        private string basePath;

        /// <summary>
        /// 按类全名创建控制器实例，每个请求一个。
        /// </summary>
        public abstract HttpServletBase GetHttpServlet(string fullClassName);

        /// <summary>
        /// 启动服务。失败返回false；logError为false时，失败只记为Info（调用方自行处理）。
        /// </summary>
        public bool Start(List<string> urls, Assembly assembly, string basePath, bool logError = true)
        {
            this.basePath = basePath;
            try
            {
                LoadRoutes(assembly);
                listener = new HttpListener();
                foreach (string url in urls)
                {
                    listener.Prefixes.Add(url);
                }
                listener.Start();
            }
            catch (Exception e)
            {
                string msg = "HTTP服务启动失败(" + string.Join(",", urls) + ")：" + e.Message;
                if (logError) Log.Error(msg); else Log.Info(msg);
                listener = null;
                return false;
            }
            Log.Info("HTTP服务已启动：" + string.Join(",", urls) + "，路由数：" + routes.Count);
            // The listener is passed as state so the loop keeps working on this instance even
            // after Stop clears the field.
            new Thread(AcceptLoop) { IsBackground = true, Name = "HttpWebServer" }.Start(listener);
            return true;
        }

        public void Stop()
        {
            HttpListener l = listener;
            // The field is cleared before stopping, so a second call finds null and returns at
            // once.
            listener = null;
            if (l == null) return;
            try
            {
                l.Stop();
                l.Close();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private void LoadRoutes(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // When some types fail to load, the ones that did load are still scanned; the
                // failed entries are null in Types.
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type t in types)
            {
                try
                {
                    // Only concrete classes with RestController that UtilAnno reports as extending
                    // HttpServletBase become routes; a type that throws while being inspected is
                    // logged through Log.D and skipped.
                    if (!t.IsClass || t.IsAbstract || !UtilAnno.HasAnnotation(t, typeof(RestController)) || !UtilAnno.IsExtendFrom(t, "HttpServletBase"))
                    {
                        continue;
                    }
                    string prefix = AnnoValue(t.GetCustomAttributes(false), typeof(RestController));
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                    {
                        string path = AnnoValue(m.GetCustomAttributes(false), typeof(RequestMapping));
                        if (path != null)
                        {
                            // Example: prefix "/api" and mapping "/user/" give the key
                            // "/api/user"; keys compare case-insensitively, and a path mapped
                            // twice keeps the last method found.
                            routes[NormPath(prefix + path)] = new string[] { t.FullName, m.Name };
                        }
                    }
                }
                catch (Exception e)
                {
                    // 标注所在的程序集无法加载的类型（如只在Windows上有的SDK）不是控制器，跳过
                    Log.D(t.FullName + "：" + e.Message);
                }
            }
        }

        /// <summary>按类型全名匹配标注（与UtilAnno相同），取其Value；没有该标注时返回null。</summary>
        private static string AnnoValue(object[] attrs, Type anno)
        {
            object a = attrs.FirstOrDefault(x => x.GetType().FullName == anno.FullName);
            // A present attribute with a null Value counts as "", so the class adds no prefix; no
            // attribute at all gives null.
            return a == null ? null : (string)a.GetType().GetProperty("Value").GetValue(a) ?? "";
        }

        private static string NormPath(string path)
        {
            if (!path.StartsWith("/")) path = "/" + path;
            // Examples: "api/x/" becomes "/api/x", "" becomes "/", and "/" is kept as the root.
            return path.Length > 1 ? path.TrimEnd('/') : path;
        }

        private void AcceptLoop(object state)
        {
            HttpListener l = (HttpListener)state;
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = l.GetContext();
                }
                catch (Exception)
                {
                    break; // Stop()
                }
                // ctx is declared inside the loop, so each thread captures its own request.
                Thread t = new Thread(() => Process(ctx)) { IsBackground = true };
                try
                {
                    // Gives controller code an STA thread; where the platform does not support
                    // that, the call throws and the thread keeps its default apartment.
                    t.SetApartmentState(ApartmentState.STA);
                }
                catch (Exception)
                {
                }
                t.Start();
            }
        }

        private void Process(HttpListenerContext ctx)
        {
            HttpListenerResponse res = ctx.Response;
            try
            {
                // CORS headers are added first so that every answer carries them, including 404
                // and 500.
                res.AddHeader("Access-Control-Allow-Origin", "*");
                res.AddHeader("Access-Control-Allow-Methods", "GET, POST, OPTIONS");
                res.AddHeader("Access-Control-Allow-Headers", ctx.Request.Headers["Access-Control-Request-Headers"] ?? "*");
                if (ctx.Request.HttpMethod == "OPTIONS")
                {
                    res.StatusCode = 204;
                    return;
                }

                string path = NormPath(ctx.Request.Url.AbsolutePath);
                if (routes.TryGetValue(path, out string[] route))
                {
                    Reply(res, 200, Invoke(route, ReadParameters(ctx.Request)));
                }
                else if (ctx.Request.HttpMethod == "GET" && SendStaticFile(res, path))
                {
                }
                else
                {
                    // Reached by unmapped non-GET requests and by GET paths with no matching file.
                    Reply(res, 404, new Dictionary<string, object>() { { "ok", false }, { "error", "Not found: " + path } });
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                try
                {
                    // Wrapped because the failure may come after output was already written, when
                    // status and body can no longer change.
                    Reply(res, 500, new Dictionary<string, object>() { { "ok", false }, { "error", e.Message } });
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try
                {
                    res.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// 调用控制器方法。async void方法在计数的同步上下文中运行，等它完成后再应答。
        /// </summary>
        private Dictionary<string, object> Invoke(string[] route, Dictionary<string, object> parameters)
        {
            HttpServletBase servlet = GetHttpServlet(route[0]);
            servlet.Init(parameters);
            // Only a parameterless overload is looked up, so mapped methods must take no
            // arguments.
            MethodInfo method = servlet.GetType().GetMethod(route[1], Type.EmptyTypes);
            OperationContext context = new OperationContext();
            SynchronizationContext old = SynchronizationContext.Current;
            // Installed before the call so that an async void method registers with it through
            // OperationStarted and reports back through OperationCompleted.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                method.Invoke(servlet, null);
            }
            catch (TargetInvocationException e)
            {
                Log.Error(e.InnerException);
                // Only a non-async method's exception arrives here wrapped; its inner message
                // becomes the error reply.
                servlet.Err(e.InnerException);
            }
            finally
            {
                // Restores this thread's previous context, so only the controller's own
                // continuations keep using OperationContext.
                SynchronizationContext.SetSynchronizationContext(old);
            }
            // The event starts set, so a plain synchronous method passes at once; pending async
            // void work can hold the reply for up to five minutes.
            if (!context.Wait(ASYNC_TIMEOUT))
            {
                servlet.Err("request timeout");
            }
            return servlet.Response;
        }

        /// <summary>
        /// 查询串、x-www-form-urlencoded和JSON对象请求体的参数；请求体的值覆盖查询串的值。
        /// JSON的值为JsonElement，其它为字符串。
        /// </summary>
        private static Dictionary<string, object> ReadParameters(HttpListenerRequest req)
        {
            Dictionary<string, object> p = new Dictionary<string, object>();
            // Query values go in first so that body values with the same key overwrite them; for
            // example, ?a=1 with body {"a":2} gives a = JsonElement 2.
            ParseForm(req.Url.Query.TrimStart('?'), p);
            if (!req.HasEntityBody) return p;

            string body;
            using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            string contentType = req.ContentType ?? "";
            // A body starting with '{' is read as JSON even without a JSON content type; bodies of
            // other types are ignored.
            if (contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0 || body.TrimStart().StartsWith("{"))
            {
                // Deserializing into object values gives a JsonElement for each value; a body of
                // "null" yields null and adds nothing, while a non-object JSON body throws and
                // ends in a 500.
                Dictionary<string, object> json = JsonSerializer.Deserialize<Dictionary<string, object>>(body);
                if (json != null)
                {
                    foreach (KeyValuePair<string, object> kv in json) p[kv.Key] = kv.Value;
                }
            }
            else if (contentType.IndexOf("x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                ParseForm(body, p);
            }
            return p;
        }

        private static void ParseForm(string form, Dictionary<string, object> p)
        {
            // Example: "a=1&b&&c=x%20y" gives a="1", b="", c="x y"; the empty pair is skipped, and
            // a repeated key keeps its last value.
            foreach (string pair in form.Split('&'))
            {
                if (pair.Length == 0) continue;
                int i = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(i < 0 ? pair : pair.Substring(0, i));
                p[key] = i < 0 ? "" : WebUtility.UrlDecode(pair.Substring(i + 1));
            }
        }

        private bool SendStaticFile(HttpListenerResponse res, string path)
        {
            if (UtilString.IsEmpty(basePath)) return false;
            string root = Path.GetFullPath(UtilFile.Combine(basePath, ""));
            // Combine strips the leading '/', so the URL path resolves relative to root; escapes
            // such as %20 are decoded first.
            string file = Path.GetFullPath(UtilFile.Combine(root, Uri.UnescapeDataString(path)));
            // The resolved file must lie strictly below root: "/../x" resolves outside it and "/"
            // resolves to root itself, and both return false and end in a 404.
            if (!file.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) || !File.Exists(file))
            {
                return false;
            }
            byte[] bytes = File.ReadAllBytes(file);
            res.ContentType = MIME.TryGetValue(Path.GetExtension(file), out string mime) ? mime : "application/octet-stream";
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
            return true;
        }

        private static void Reply(HttpListenerResponse res, int status, Dictionary<string, object> map)
        {
            string json;
            try
            {
                json = JsonSerializer.Serialize(map, GlobalConfig.SerializerOptions);
            }
            catch (Exception e)
            {
                Log.Error(e);
                json = JsonSerializer.Serialize(new Dictionary<string, object>() { { "ok", false }, { "error", e.Message } });
            }
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            res.StatusCode = status;
            res.ContentType = "application/json; charset=utf-8";
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// 统计未完成的异步操作（async void）；回调在线程池上执行。
        /// </summary>
        private class OperationContext : SynchronizationContext
        {
            private int count;
            private readonly ManualResetEvent done = new ManualResetEvent(true);

            public override void OperationStarted()
            {
                // Only the 0→1 change resets the event and only the 1→0 change sets it;
                // Interlocked keeps the count consistent across threads.
                if (Interlocked.Increment(ref count) == 1) done.Reset();
            }

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref count) == 0) done.Set();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // Continuations always run on pool threads, since the request thread is blocked in
                // Wait.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    SetSynchronizationContext(this);
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        // An exception escaping an async void method is rethrown in a posted
                        // callback and is only logged here, not written into the response.
                        Log.Error(e);
                    }
                    finally
                    {
                        SetSynchronizationContext(null);
                    }
                });
            }

            public bool Wait(TimeSpan timeout)
            {
                return done.WaitOne(timeout);
            }
        }
    }
}
