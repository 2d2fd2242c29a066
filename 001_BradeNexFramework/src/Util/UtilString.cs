using System;
using System.Linq;
using System.Text;

namespace BradeNex.Framework.Util
{
    public static class UtilString
    {
        /// <summary>
        /// 精确比较（区分大小写），可传null。
        /// </summary>
        public static bool Equals(string a, string b)
        {
            return string.Equals(a, b, StringComparison.Ordinal);
        }

        /// <summary>null或""</summary>
        public static bool IsEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool NotEmpty(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        public static bool StartsWith(string s, string prefix)
        {
            return s != null && prefix != null && s.StartsWith(prefix, StringComparison.Ordinal);
        }

        public static bool EndsWith(string s, string suffix)
        {
            return s != null && suffix != null && s.EndsWith(suffix, StringComparison.Ordinal);
        }

        /// <summary>
        /// 拆为单个字符的字符串数组，如"123"为{"1","2","3"}。
        /// </summary>
        public static string[] ToArray(string s)
        {
            return (s ?? "").Select(c => c.ToString()).ToArray();
        }

        /// <summary>value为空时返回fallback</summary>
        public static string ValueOr(string value, string fallback)
        {
            return IsEmpty(value) ? fallback : value;
        }

        public static bool HasLowerLetter(string s)
        {
            return s != null && s.Any(c => c >= 'a' && c <= 'z');
        }

        public static bool IsAscii(string s)
        {
            return s != null && s.All(c => c < 128);
        }

        /// <summary>非空且只含数字0-9</summary>
        public static bool IsNumber(string s)
        {
            return NotEmpty(s) && s.All(c => c >= '0' && c <= '9');
        }

        /// <summary>Base64解码为UTF-8文本</summary>
        public static string ConvertoFromBase64(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// 大写十六进制；withSpace为true时，字节间以空格分隔。
        /// </summary>
        public static string BytesToHexString(byte[] bytes, bool withSpace)
        {
            return withSpace ? BitConverter.ToString(bytes).Replace('-', ' ') : BitConverter.ToString(bytes).Replace("-", "");
        }
    }
}
