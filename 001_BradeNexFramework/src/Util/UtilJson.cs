/*
 * Wraps System.Text.Json to read a string property with a fallback value, and to convert JSON text
 * to and from ArrayList, HashMap, OrderedDictionary and Hashtable objects. GetPropStr has its own
 * handling for a missing key. DeserializeToHashMap treats null or empty input as an empty object.
 * The remaining methods pass straight to JsonSerializer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using BradeNex.Framework.Misc;

namespace BradeNex.Framework.Util
{
    public static class UtilJson
    {
        /// <summary>
        /// 安全获取key的值，
        /// 用于客户端发送的请求数据解析，数据格式错误，但key存在，报错情况，实际业务处理时，提前知道业务请求数据，为程序添加缺省值，
        /// 如：获取key为abc的值，如果不存在，则直接返回缺省值，缺省值为"",业务请求未收到请求时，则跳过，返回正确值。
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string GetPropStr(JsonElement element, string key, string defaultValue = "")
        {
            try
            {
                // GetProperty throws KeyNotFoundException for a missing key, which is logged and
                // turned into defaultValue. A present key whose value is neither a string nor null
                // makes GetString throw, and that exception is rethrown.
                JsonElement value = element.GetProperty(key);
                return value.GetString();
            }
            catch(KeyNotFoundException keye)
            {
                Log.Error("key: " + key + "不存在，请检查。" + keye.Message);
                return defaultValue;
            }
            catch(Exception e) 
            {
                throw e;
            }
        }




        /// <summary>
        /// 反序列化Json字符串到ArrayList对象
        /// </summary>
        /// <param name="jsonString">json字符串</param>
        /// <returns>ArrayList对象</returns>
        public static ArrayList DeserializeToArrayList(string jsonString)
        {
            // Elements deserialized into an object-typed collection such as ArrayList come back as
            // JsonElement values, not as strings or numbers.
            return JsonSerializer.Deserialize<ArrayList>(jsonString);
        }


        /// <summary>
        /// 反序列化Json字符串到Hashtable对象
        /// </summary>
        /// <param name="jsonString">json字符串</param>
        /// <returns>Hashtable对象</returns>
        public static HashMap DeserializeToHashMap(string jsonString)
        {
            if (jsonString == null || jsonString == "") 
            {
                // Null or empty input becomes an empty object, giving an empty map instead of a
                // parse exception; DeserializeToHashMaps has no such guard.
                jsonString = "{}";
            }
            
            return JsonSerializer.Deserialize<HashMap>(jsonString);
        }

        /// <summary>
        /// 反序列化Json字符串到Hashtable对象数组
        /// </summary>
        /// <param name="jsonString">json字符串</param>
        /// <returns>Hashtable对象数组</returns>
        public static HashMap[] DeserializeToHashMaps(string jsonString)
        {
            return JsonSerializer.Deserialize<HashMap[]>(jsonString);
        }


        /// <summary>
        /// 序列化Hashtable对象到Json字符串
        /// </summary>
        /// <param name="htable">Hashtable对象</param>
        /// <returns>Json字符串</returns>
        public static string SerializeHashtable(HashMap map)
        {
            return JsonSerializer.Serialize(map);
        }

        /// <summary>
        /// 序列化OrderedDictionary对象到Json字符串
        /// </summary>
        /// <param name="htable">OrderedDictionary对象</param>
        /// <returns>Json字符串</returns>
        public static string SerializeOrderedDictionary(this System.Collections.Specialized.OrderedDictionary map)
        { 
            // Declared as an extension method, so it can also be called as
            // map.SerializeOrderedDictionary().
            return JsonSerializer.Serialize(map);
        }

        /// <summary>
        /// 序列化Hashtable对象到Json字符串(这个应该弃用)
        /// </summary>
        /// <param name="htable">Hashtable对象</param>
        /// <returns>Json字符串</returns>
        public static string SerializeHashtable(Hashtable htable)
        {
            // Log.Info and Log.Error use this overload when they are given a Hashtable.
            return JsonSerializer.Serialize(htable);
        }


    }
}
