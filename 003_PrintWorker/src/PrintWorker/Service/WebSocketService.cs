/*
 * Keeps one shared WebSocket client to the print server behind a single lock. Start, Stop and
 * Heart each take lockWS, and C# locks are re-entrant, so Heart can call Start and Start can call
 * Stop while the lock is held. Heart doubles as the reconnect path: a missing or not-open socket
 * is restarted instead of pinged. OnMessage parses each incoming message, skips heart messages and
 * hands the rest to PrintOneTask, the same route the HTTP print request takes.
 */
using BradeNex.Framework.Http;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Controller;
using PrintWorker.Job;
using PrintWorker.Templet;
using System;
using System.Collections.Generic;
using System.Text.Json;
using WebSocket4Net;

namespace PrintWorker.Service
{
    /// <summary>
    /// 与服务器的WebSocket连接：连接 url_ws_server/{tenant_id}/{print_worker_id}，定时发送心跳
    /// {"action":"heart","tenantId":..,"printWorkerId":..}。收到的每条消息是一个打印请求
    /// （与HTTP打印接口相同的参数，JSON对象），交给PrintOneTask。断开后由GuardService调用Start重连。
    /// </summary>
    public static class WebSocketService
    {
        private static readonly object lockWS = new object();
        private static WebSocket ws;

        public static void Start()
        {
            lock (lockWS)
            {
                // Nothing happens when the service is disabled or no server URL is configured.
                if (!ProjectConfig.WS_SERVICE_ENABLE || UtilString.IsEmpty(ProjectConfig.URL_WS_SERVER)) return;
                // An open or still-connecting socket is left alone, so repeated calls do not open
                // a second connection.
                if (ws != null && (ws.State == WebSocketState.Open || ws.State == WebSocketState.Connecting)) return;
                // Any earlier socket, such as a closed, closing or failed one, is closed and
                // dropped before a new one is made.
                Stop();
                // A trailing slash on the base URL is trimmed, so the base, tenant id and worker
                // id are joined with exactly one slash each.
                string url = ProjectConfig.URL_WS_SERVER.TrimEnd('/') + "/" + ProjectConfig.TENANT_ID + "/" + ProjectConfig.PRINT_WORKER_ID;
                try
                {
                    ws = new WebSocket(url);
                    ws.Opened += (s, e) => Log.Info("WebSocket已连接：" + url);
                    ws.Closed += (s, e) => Log.Info("WebSocket已断开：" + url);
                    ws.Error += (s, e) => Log.Error("WebSocket错误：" + e.Exception.Message);
                    ws.MessageReceived += OnMessage;
                    // Open starts the connection; whether it succeeds is reported later through
                    // the Opened, Closed and Error handlers attached above.
                    ws.Open();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    // A failed construction leaves ws null, so the next Start or Heart tries
                    // again.
                    ws = null;
                }
            }
        }

        public static void Stop()
        {
            lock (lockWS)
            {
                try
                {
                    // Close is skipped for a socket that is already closed or was never opened.
                    if (ws != null && ws.State != WebSocketState.Closed && ws.State != WebSocketState.None) ws.Close();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                // ws is cleared even if Close threw.
                ws = null;
            }
        }

        public static void ReStart()
        {
            // Stop and Start each take the lock on their own, so another thread can run between
            // them.
            Stop();
            Start();
        }

        /// <summary>
        /// 心跳：连接正常时发送，否则重新连接
        /// </summary>
        public static void Heart()
        {
            lock (lockWS)
            {
                // "Not open" covers null, connecting, closing and closed. Start itself returns
                // early while Connecting, so a slow handshake is not restarted.
                if (ws == null || ws.State != WebSocketState.Open)
                {
                    Start();
                    return;
                }
                try
                {
                    // A send failure is only logged; the socket is kept, and the next Heart checks
                    // its state again.
                    ws.Send(JsonSerializer.Serialize(new Dictionary<string, object>()
                    {
                        { "action", "heart" },
                        { "tenantId", ProjectConfig.TENANT_ID },
                        { "printWorkerId", ProjectConfig.PRINT_WORKER_ID }
                    }));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private static void OnMessage(object sender, MessageReceivedEventArgs e)
        {
            try
            {
                // Each message must be a JSON object; anything else throws and is logged below, so
                // one bad message does not affect the connection.
                Dictionary<string, object> dicRequestData = JsonSerializer.Deserialize<Dictionary<string, object>>(e.Message);
                EntityRequest entityReq = new EntityRequest(dicRequestData);
                // Messages whose action is heart are skipped before any printing.
                if (UtilString.Equals(entityReq.GetString("action", ""), "heart")) return;
                Log.Info("收到WebSocket打印任务");
                // print defaults to true, so a request without it prints.
                JobBase job = PrintOneTask(entityReq, dicRequestData, entityReq.GetBool("print", true));
                if (job != null) Log.Info("标签打印任务（job_id = " + job.Id + "）创建成功");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// 打印一个任务，与HTTP打印接口同一流程：BarTender模板进BarTender任务队列，其余按VLabel打印。
        /// 返回任务（异步生成的PDF任务为null）。
        /// </summary>
        public static JobBase PrintOneTask(EntityRequest entityReq, Dictionary<string, object> dicRequestData, bool flagPrint)
        {
            // Any type other than BarTender, or none at all, takes the VLabel path.
            if (UtilString.Equals(entityReq.GetString("type", ""), "BarTender"))
            {
                // The cast throws if the pool returns a template that is not a TempletBT for this
                // request.
                TempletBT templet = (TempletBT)TempletPool.GetTemplet(entityReq);
                // Without printerName the default printer is used, and copies defaults to 0.
                return JobPoolBT.AddJob(entityReq.GetString("printerName", UtilPrinter.DefaultPrinterName), templet,
                    entityReq.GetJsonElement("data"), flagPrint, entityReq.GetInt("copies", 0));
            }
            // The VLabel path takes the whole dictionary, so the flag is written into it,
            // replacing any print value the message carried.
            dicRequestData["print"] = flagPrint;
            // as gives null when the result is not a JobBase, and the caller then logs no job.
            return LabelPrint.PrintVLabelPrintMode(dicRequestData) as JobBase;
        }
    }
}
