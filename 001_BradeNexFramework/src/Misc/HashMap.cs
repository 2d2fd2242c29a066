/*
 * A string-keyed Hashtable with typed getters, plus the value conversions that EntityRequest
 * reuses. Every typed read first turns the value into text with AsString and then parses that
 * text, so a JsonElement, a string and a CLR number all read the same way. Nested maps and lists
 * are rebuilt from JSON text through UtilJson unless they are already stored as HashMap or
 * ArrayList.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.Json;
using BradeNex.Framework.Util;

namespace BradeNex.Framework.Misc
{
    /// <summary>
    /// 字符串为键的Hashtable，带类型读取。也是JSON对象的类型：UtilJson反序列化后，值为JsonElement；
    /// 代码放入的值为CLR对象。键不存在或值为JSON null时，返回缺省值。
    /// </summary>
    public class HashMap : Hashtable
    {
        public HashMap()
        {
        }

        public void Put(string key, object value)
        {
            this[key] = value;
        }

        public string GetString(string key, string defaultValue = "")
        {
            // Hashtable returns null for a missing key, which AsString turns into the default.
            return AsString(this[key], defaultValue);
        }

        public int GetInt(string key, int defaultValue = 0)
        {
            return AsInt(this[key], defaultValue);
        }

        public float GetFloat(string key, float defaultValue = 0f)
        {
            return AsFloat(this[key], defaultValue);
        }

        public bool GetBool(string key, bool defaultValue = false)
        {
            return AsBool(this[key], defaultValue);
        }

        public HashMap GetHashMap(string key)
        {
            object v = this[key];
            if (v is HashMap map) return map;
            // A JsonElement object yields its raw text here, and a string holding JSON text is
            // parsed as is; a missing key returns null.
            string json = AsString(v, null);
            return json == null ? null : UtilJson.DeserializeToHashMap(json);
        }

        public ArrayList GetArrayList(string key)
        {
            object v = this[key];
            if (v is ArrayList list) return list;
            string json = AsString(v, null);
            return json == null ? null : UtilJson.DeserializeToArrayList(json);
        }

        #region 值转换（EntityRequest共用）
        /// <summary>
        /// JSON字符串取其文本，其它JSON值取原文（true/false为小写），数字按InvariantCulture。
        /// 集合等CLR对象序列化为JSON。
        /// </summary>
        internal static string AsString(object v, string defaultValue)
        {
            switch (v)
            {
                case null:
                    return defaultValue;
                // string must come before IEnumerable, since a string is itself enumerable and
                // would otherwise be serialized as a quoted JSON string.
                case string s:
                    return s;
                case JsonElement e:
                    if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined) return defaultValue;
                    return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
                case bool b:
                    // Boolean is not IFormattable and its ToString gives "True", so it is written
                    // in JSON's lowercase form.
                    return b ? "true" : "false";
                case IFormattable f:
                    // Invariant culture keeps 1.5 as "1.5" whatever the machine's decimal
                    // separator is.
                    return f.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable _:
                    return JsonSerializer.Serialize(v);
                default:
                    return v.ToString();
            }
        }

        internal static int AsInt(object v, int defaultValue)
        {
            string s = AsString(v, null);
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
            // Fallback for decimals: "3.7" fails the integer parse and becomes 3, and "-3.7"
            // becomes -3, by truncation.
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return (int)d;
            return defaultValue;
        }

        internal static float AsFloat(object v, float defaultValue)
        {
            string s = AsString(v, null);
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }

        internal static bool AsBool(object v, bool defaultValue)
        {
            string s = AsString(v, null);
            if (s == null) return defaultValue;
            // Accepts true or false in any case, and 1 or 0; values such as "yes" or "2" give the
            // default.
            if (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1") return true;
            if (s.Equals("false", StringComparison.OrdinalIgnoreCase) || s == "0") return false;
            return defaultValue;
        }
        #endregion
    }
}
