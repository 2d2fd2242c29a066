/*
 * Runs a server derived from HttpWebServerBase on a free loopback port and calls it with
 * WebClient. TestServlet's methods are reached through their RestController and RequestMapping
 * paths, and each reply is read back as JSON through HashMap.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Xunit;

namespace PrintWorker.Tests.Framework
{
    [RestController("/Test")]
    public class TestServlet : HttpServletBase
    {
        [RequestMapping("/Echo")]
        public void Echo()
        {
            // The test sends n=1 in the query and n=2 in the JSON body and gets 标签2, so the body's
            // value is the one read here.
            Ok("name", Para("name", "") + ParaInt("n", 0));
        }

        [RequestMapping("/Later")]
        public async void Later()
        {
            await Task.Delay(100);
            Err("late " + Para("x", ""));
        }
    }

    public class HttpWebServerTests
    {
        private class Server : HttpWebServerBase
        {
            public override HttpServletBase GetHttpServlet(string fullClassName)
            {
                return fullClassName == typeof(TestServlet).FullName ? new TestServlet() : null;
            }
        }

        [Fact]
        public void RoutesRequestsAndRepliesWithOkJson()
        {
            // Port 0 lets the system pick a free port, which is read back and then released for
            // the server to take.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";

            Server server = new Server();
            Assert.True(server.Start(new List<string>() { url }, Assembly.GetExecutingAssembly(), "", true));
            try
            {
                using (WebClient client = new WebClient() { Encoding = Encoding.UTF8 })
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    HashMap echo = UtilJson.DeserializeToHashMap(client.UploadString(url + "Test/Echo?n=1", "{\"name\":\"标签\",\"n\":2}"));
                    Assert.True(echo.GetBool("ok"));
                    Assert.Equal("标签2", echo.GetString("name"));

                    // Lower case and a trailing slash still reach Later.
                    HashMap later = UtilJson.DeserializeToHashMap(client.DownloadString(url + "test/later/?x=1"));
                    Assert.False(later.GetBool("ok", true));
                    Assert.Equal("late 1", later.GetString("error"));

                    // A path with no mapping answers 404, which WebClient raises as a
                    // WebException.
                    WebException missing = Assert.Throws<WebException>(() => client.DownloadString(url + "Test/None"));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
