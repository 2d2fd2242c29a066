/*
 * Sends a POST with a UTF-8 body, optionally with a token header, and parses the reply into a
 * HashMap with UtilJson. Any failure along the way is logged and returned as a HashMap with ok
 * false and the error message.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using BradeNex.Framework.Misc;

namespace BradeNex.Framework.Util
{
    /// <summary>
    /// 以JSON POST到服务端，应答解析为HashMap。失败时返回 {ok:false, error:...}，不抛出。
    /// </summary>
    public static class UtilAjax
    {
        public static HashMap Post(string url, HashMap data)
        {
            return Post(url, data, null);
        }

        public static HashMap Post(string url, HashMap data, string token)
        {
            // A null map is sent as "{}"; the Hashtable entries serialize as JSON object members.
            return Post(url, JsonSerializer.Serialize(data ?? new HashMap()), "application/json;charset=utf-8", token);
        }

        /// <summary>token非空时，放在请求头"token"中</summary>
        public static HashMap Post(string url, string body, string contentType, string token)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Method = "POST";
                req.ContentType = contentType;
                if (UtilString.NotEmpty(token)) req.Headers["token"] = token;
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                using (Stream s = req.GetRequestStream())
                {
                    s.Write(bytes, 0, bytes.Length);
                }
                // A non-success status makes GetResponse throw WebException, so that case also
                // ends in the catch below.
                using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
                using (StreamReader reader = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                {
                    return UtilJson.DeserializeToHashMap(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                Log.Error("POST " + url + "：" + e.Message);
                return new HashMap() { { "ok", false }, { "error", e.Message } };
            }
        }

        /// <summary>无法解析时返回0</summary>
        public static int ParseTenantId(string tenantId)
        {
            // Examples: "12" gives 12, while null, "" or "abc" give 0.
            return int.TryParse(tenantId, out int id) ? id : 0;
        }
    }
}
