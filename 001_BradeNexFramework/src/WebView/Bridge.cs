/*
 * Carries calls both ways between C# and the page hosted in a WebView2. RequestWebAsync numbers
 * each outgoing call, keeps a RequestIdentity for it in KV and runs the named JavaScript function
 * with the serialized map. It then polls that identity until ProcessWebResponse, given the page's
 * reply, finds the same timingId and marks it returned, or until the timeout passes.
 * ProcessWebRequest serves calls that the page starts: it hands action and data to the dispatch
 * delegate and sends the result, tagged with the page's timingId, to the function named in
 * dispatchName.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using BradeNex.Framework.Misc;
using Microsoft.Web.WebView2.WinForms;
using System.Text.Json;
using BradeNex.Framework.Util;

namespace BradeNex.Framework.WebView
{
    /// <summary>
    /// Web端和C#端通路。Web端和C#端资源和请求相互独立，为了管理资源和请求，需要唯一标识。
    /// </summary>
    public class Bridge
    {
        /// <summary>
        /// 任务管理接口的签名
        /// </summary>
        public delegate Task<HashMap> Dispatch(string action, HashMap mapDATA);

        /// <summary>默认超时时间：秒</summary>
        private const int TIMEOUT = 15;

        /// <summary>默认轮询定时器间隔：1/10 秒</summary>
        private const int INTERVAL = 100;

        /// <summary>发送到WEB端的请求</summary>
        private readonly ConcurrentDictionary<long, RequestIdentity> KV;

        /// <summary>WEB容器</summary>
        private readonly WebView2 webView;

        /// <summary>
        /// 标识发送到WEB端的每次请求。
        /// </summary>
        private long TimingId = 1;

        /// <summary>与Web端通信的工具</summary>
        public Dispatch dispatch;

        /// <summary>构造函数</summary>
        public Bridge(WebView2 webView, Dispatch dispatch)
        {
            this.KV = new ConcurrentDictionary<long, RequestIdentity>();
            this.webView = webView;
            this.dispatch = dispatch;
        }

        /// <summary>
        /// 处理C#端发送到WEB端的请求
        /// </summary>
        /// <param name="jsFunction"></param>
        /// <param name="mapReq">
        /// 可选，其中以下项如果存在，将影响本函数行为：
        /// key: timeout - 超时时间，单位：秒，如果Web端响应超时默认时间，也会抛出错误
        /// key: interval - 以多少毫秒为间隔来检测WEB端响应
        /// </param>
        public async Task<HashMap> RequestWebAsync(string jsFunction, HashMap mapReq = null)
        {
            int timeout = TIMEOUT;
            int interval = INTERVAL;

            // The caller's map is reused and gets a timingId entry added below.
            if (mapReq == null) mapReq = new HashMap();
            if (mapReq.Contains("timeout"))
            {
                timeout = mapReq.GetInt("timeout", TIMEOUT);
            }
            if (mapReq.Contains("interval"))
            {
                interval = mapReq.GetInt("interval", INTERVAL);
            }

            // The id is read before the increment, so the first request gets 1 and the counter
            // moves to 2.
            long timingId = TimingId++;
            KV.TryAdd(timingId, new RequestIdentity(timingId));
            // The loop keeps this reference because ProcessWebResponse removes the entry from KV
            // once the reply arrives.
            RequestIdentity requestIdentity = KV[timingId];
            mapReq.Add("timingId", timingId++);
            string requestString = JsonSerializer.Serialize(mapReq);

            // This await covers only running the script; the answer comes later through
            // ProcessWebResponse.
            await webView.ExecuteScriptAsync(jsFunction + "(" + requestString + ")");

            while (true)
            {
                if (requestIdentity.Returned)
                {
                    return requestIdentity.MapDATA;
                }

                // Seconds is truncated, so with the default 15 the loop gives up once 16 whole
                // seconds have passed, plus up to one interval.
                if (requestIdentity.Seconds > timeout)
                {
                    return new HashMap()
                    {
                        { "ok", false },
                        { "code", "timeout" },
                        { "error", "request timeout" }
                    };
                }

                await Task.Delay(interval);
            }
        }

        /// <summary>
        /// 收集从WEB端返回的结果
        /// </summary>
        public void ProcessWebResponse(HashMap mapRes)
        {
            if (!mapRes.ContainsKey("timingId"))
            {
                Log.Error("Web端响应未提供参数：timingId，请检查。");
                return;
            }

            // Ids start at 1, so the fallback 0 for a missing value never matches a pending
            // request.
            long timingId = mapRes.GetInt("timingId", 0);
            if (!KV.ContainsKey(timingId))
            {
                Log.Error("返回结果已超时，丢弃数据(timingId = " + timingId + ")");
                return;
            }

            RequestIdentity requestIdentity = KV[timingId];
            // Data is stored before Returned is set. MapDATA throws while Returned is false, and
            // the polling loop reads it as soon as it sees the flag.
            requestIdentity.MapDATA = mapRes;
            requestIdentity.Returned = true;
            // A second reply with the same id then falls into the branch above and is dropped.
            KV.TryRemove(timingId, out var _);
        }

        /// <summary>
        /// 处理Web端的请求
        /// </summary>
        public async void ProcessWebRequest(HashMap mapReq)
        {
            // The page's own id is echoed back so the page can pair the reply; it is 0 when
            // absent.
            int timingId = mapReq.GetInt("timingId", 0);
            string jsDispatchName = mapReq.GetString("dispatchName", "");
            string action = mapReq.GetString("action", "");
            string data = mapReq.GetString("data", "");

            HashMap mapRes;
            if (dispatch != null)
            {
                try
                {
                    // data arrives as a JSON string. Parsing it inside the try means malformed
                    // data is answered the same way as a failed dispatch.
                    HashMap mapData = UtilJson.DeserializeToHashMap(data);
                    mapRes = await dispatch(action, mapData);
                }
                catch (Exception ex)
                {
                    Log.Error("处理Web端请求失败(action = " + action + ")：" + ex.Message);
                    mapRes = new HashMap()
                    {
                        {"ok", false},
                        {"error", ex.Message}
                    };
                }
            }
            else
                mapRes = new HashMap()
                {
                    {"ok", false},
                    {"error", "未提供Bridge.dispatch，无法处理Web端主动请求。"}
                };
            // The id is added to whatever map dispatch returned, or to the error map.
            mapRes.Add("timingId", timingId);
            string responseString = JsonSerializer.Serialize(mapRes);
            webView.ExecuteScriptAsync(jsDispatchName + "(" + responseString + ")");
        }
    }

    /// <summary>主要用于处理超时的请求</summary>
    public class RequestIdentity
    {
        /// <summary>请求的产生时间</summary>
        private readonly DateTime dateStart;

        /// <summary>请求的ID</summary>
        private long timingId;

        /// <summary>是否已返回</summary>
        private bool returned = false;

        /// <summary>返回的数据</summary>
        private HashMap mapDATA = null;

        /// <summary>构造函数</summary>
        public RequestIdentity(long timmingId)
        {
            this.TimmingId = timmingId;
            // Seconds measures elapsed time against this local clock reading.
            this.dateStart = DateTime.Now; // 请求开始时间
        }

        /// <summary>属性</summary>
        public long TimmingId
        {
            get => timingId;
            set => timingId = value;
        }

        /// <summary>属性</summary>
        public long Seconds => (long)(DateTime.Now - dateStart).TotalSeconds;

        /// <summary>属性</summary>
        public bool Returned
        {
            get => returned;
            set => returned = value;
        }

        /// <summary>属性</summary>
        public HashMap MapDATA
        {
            // Reading before the reply has arrived throws, so callers must check Returned first.
            get => returned ? mapDATA : throw new Exception("数据尚未返回，访问时机不正确。");
            set => mapDATA = value;
        }
    }
}
