/*
 * Base for per-request controllers: the server calls Init with the parsed parameters, the mapped
 * method reads them through the Para helpers and writes results with Ok or Err, and the server
 * then serializes Response. Response starts as {"ok": true}, and only Err (or an explicit Ok("ok",
 * ...)) changes that flag.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace BradeNex.Framework.Http
{
    /// <summary>
    /// 控制器的基类：一次请求一个实例。持有请求参数，生成JSON应答 {"ok": true, ...}。
    /// </summary>
    public class HttpServletBase
    {
        private Dictionary<string, object> request = new Dictionary<string, object>();
        private EntityRequest entityRequest;

        /// <summary>应答内容，由HttpWebServerBase序列化</summary>
        internal readonly Dictionary<string, object> Response = new Dictionary<string, object>() { { "ok", true } };

        internal void Init(Dictionary<string, object> parameters)
        {
            request = parameters;
            // Drops the cached reader so the next GetEntiRequest wraps the new dictionary instead
            // of the old one.
            entityRequest = null;
        }

        public Dictionary<string, object> GetRequest()
        {
            return request;
        }

        public EntityRequest GetEntiRequest()
        {
            if (entityRequest == null) entityRequest = new EntityRequest(request);
            return entityRequest;
        }

        public string Para(string key, string defaultValue)
        {
            return GetEntiRequest().GetString(key, defaultValue);
        }

        public int ParaInt(string key, int defaultValue)
        {
            return GetEntiRequest().GetInt(key, defaultValue);
        }

        public bool ParaBool(string key, bool defaultValue)
        {
            return GetEntiRequest().GetBool(key, defaultValue);
        }

        public float ParaFloat(string key, float defaultValue)
        {
            return GetEntiRequest().GetFloat(key, defaultValue);
        }

        public JsonElement ParaJsonElement(string key)
        {
            return GetEntiRequest().GetJsonElement(key);
        }

        public void Ok(string key, object value)
        {
            // Any key can be written, including "ok" itself; a repeated key overwrites the earlier
            // value.
            Response[key] = value;
        }

        public void Err(string message)
        {
            Response["ok"] = false;
            Response["error"] = message;
        }

        public void Err(Exception ex)
        {
            // Only the message reaches the client; the exception object itself is not kept.
            Err(ex.Message);
        }
    }
}
