/*
 * Each getter looks the key up in the wrapped dictionary and passes the raw value to the HashMap
 * conversions, so request values read the same way as HashMap values. A missing key, a null key or
 * a JSON null gives the caller's default. GetJsonElement and GetColor are the only readers that
 * return something other than text or numbers.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using BradeNex.Framework.Misc;

namespace BradeNex.Framework.Http
{
    /// <summary>
    /// 请求参数的类型读取。包装传入的字典本身（不复制），SetString之后的读取能看到新值。
    /// 值可以是JsonElement、字符串或代码放入的CLR对象。
    /// </summary>
    public class EntityRequest
    {
        private readonly Dictionary<string, object> data;

        public EntityRequest(Dictionary<string, object> data)
        {
            this.data = data;
        }

        private object Value(string key)
        {
            // A null key is treated as missing rather than passed to TryGetValue, which would
            // throw.
            return key != null && data.TryGetValue(key, out object v) ? v : null;
        }

        public string GetString(string key, string defaultValue = "")
        {
            return HashMap.AsString(Value(key), defaultValue);
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return HashMap.AsInt(Value(key), defaultValue);
        }

        public float GetFloat(string key, float defaultValue = 0f)
        {
            return HashMap.AsFloat(Value(key), defaultValue);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return HashMap.AsBool(Value(key), defaultValue);
        }

        /// <summary>
        /// 键不存在或无法解析时返回default（ValueKind为Undefined）。字符串值按JSON解析。
        /// </summary>
        public JsonElement GetJsonElement(string key)
        {
            object v = Value(key);
            try
            {
                if (v is JsonElement e) return e;
                // Clone detaches the element from the parsed document; text that is not valid JSON
                // throws JsonException and ends in default.
                if (v is string s) return JsonDocument.Parse(s).RootElement.Clone();
                if (v != null) return JsonSerializer.SerializeToElement(v);
            }
            catch (JsonException)
            {
            }
            return default;
        }

        /// <summary>
        /// 未指定或无法识别的颜色返回Color.Empty（表示“无”）。
        /// </summary>
        public Color GetColor(string key)
        {
            string s = GetString(key, "");
            if (s.Length == 0) return Color.Empty;
            try
            {
                // Accepts HTML forms such as "#FF0000" or a known color name; anything else throws
                // and maps to Color.Empty.
                return ColorTranslator.FromHtml(s);
            }
            catch
            {
                return Color.Empty;
            }
        }

        public void SetString(string key, string value)
        {
            data[key] = value;
        }
    }
}
