/*
 * Splits GS1 element strings written with bracketed application identifiers, such as
 * "(01)...(21)...", into GS1DataElement records that hold the identifier, its data and a label
 * from AiDefinitions. ParseGS1String walks the string one character at a time.
 * ExtractAIFromBrackets accepts a bracket only when its content is a known numeric identifier.
 * ExtractDataForAI then takes a fixed number of characters for identifiers in FixedLengthAI, or
 * scans up to the next accepted bracket for all others. ParseGS1WithRobustHandling does the same
 * split with one regular expression and accepts any identifier of two to four digits, while
 * PrintParsedData writes a parsed list to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PrintWorker.BradenexBarcode
{
    /// <summary>
    /// GS1解析类
    /// </summary>
    public class GS1Parser
    {
        // GS1 AI定义字典
        private static readonly Dictionary<string, string> AiDefinitions = new Dictionary<string, string>
        {
            {"00", "SSCC"},
            {"01", "GTIN"},
            {"02", "CONTENT"},
            {"10", "BATCH/LOT"},
            {"11", "PROD DATE"},
            {"12", "DUE DATE"},
            {"13", "PACK DATE"},
            {"15", "BEST BEFORE"},
            {"17", "EXPIRY"},
            {"21", "SERIAL"},
            {"91", "INTERNAL"},
            {"92", "INTERNAL"},
            {"93", "INTERNAL"},
            {"94", "INTERNAL"},
            {"95", "INTERNAL"},
            {"96", "INTERNAL"},
            {"97", "INTERNAL"},
            {"98", "INTERNAL"},
            {"99", "INTERNAL"}
        };

        // 固定长度AI（需要精确长度的AI）
        private static readonly Dictionary<string, int> FixedLengthAI = new Dictionary<string, int>
        {
            {"00", 18},  // SSCC
            {"01", 14},  // GTIN
            {"02", 14},  // CONTENT
            {"11", 6},   // PROD DATE
            {"12", 6},   // DUE DATE
            {"13", 6},   // PACK DATE
            {"15", 6},   // BEST BEFORE
            {"17", 6},   // EXPIRY
        };

        /// <summary>
        /// 解析GS1字符串
        /// </summary>
        /// <param name="gs1Data">GS1格式的字符串，如 "(91)13968762045854(21)S095B21180"</param>
        /// <returns>解析后的GS1数据元素列表</returns>
        public static List<GS1DataElement> ParseGS1String(string gs1Data)
        {
            var result = new List<GS1DataElement>();
            
            // position is advanced by the helpers through ref, so each loop pass either consumes
            // an identifier with its data or moves one character forward.
            int position = 0;
            // A null gs1Data throws here; an empty one yields an empty list.
            while (position < gs1Data.Length)
            {
                // 查找AI的起始位置（通常以括号开头）
                if (gs1Data[position] == '(')
                {
                    // For "(91)13968762045854(21)S095B21180" this returns "91" and leaves position
                    // on the first digit after ")".
                    string ai = ExtractAIFromBrackets(gs1Data, ref position);
                    if (!string.IsNullOrEmpty(ai))
                    {
                        // Continuing the example, "91" is not fixed length, so its data runs up to
                        // the "(21)" bracket and is "13968762045854".
                        string data = ExtractDataForAI(gs1Data, ai, ref position);
                        result.Add(new GS1DataElement
                        {
                            AI = ai,
                            Data = data,
                            Description = AiDefinitions.ContainsKey(ai) ? AiDefinitions[ai] : "UNKNOWN"
                        });
                    }
                    else
                    {
                        // A bracket whose content is unknown, non-numeric or unclosed skips only
                        // the "(" so the text after it is scanned as plain characters.
                        position++;
                    }
                }
                else
                {
                    // 不是以括号开头，跳过
                    position++;
                }
            }
            
            return result;
        }

        /// <summary>
        /// 从括号中提取AI
        /// </summary>
        private static string ExtractAIFromBrackets(string data, ref int position)
        {
            if (data[position] != '(') return null;
            
            int start = position + 1; // 跳过左括号
            // Takes the first ")" anywhere after the bracket, so "(1x...)" yields a long candidate
            // that then fails the dictionary lookup.
            int end = data.IndexOf(')', start);
            if (end == -1) return null;
            
            string ai = data.Substring(start, end - start);
            // 检查是否为有效AI（已定义且为数字）
            if (!AiDefinitions.ContainsKey(ai) || !IsNumericAI(ai)) 
                return null;
                
            // position moves only on success; every null return leaves the caller's position
            // untouched, which the look-ahead in ExtractDataForAI relies on.
            position = end + 1; // 移动到右括号之后
            return ai;
        }

        /// <summary>
        /// 为特定AI提取数据
        /// </summary>
        private static string ExtractDataForAI(string data, string ai, ref int position)
        {
            // An identifier at the very end, as in a trailing "(21)", gets empty data.
            if (position >= data.Length) return string.Empty;
            
            // 根据AI类型确定数据提取逻辑
            if (FixedLengthAI.ContainsKey(ai))
            {
                // 固定长度的AI
                int length = FixedLengthAI[ai];
                // With fewer characters left than required, e.g. "(17)2501" where 6 are needed,
                // nothing is consumed and an empty string is returned, so the outer loop then
                // skips those digits as ordinary text.
                if (position + length <= data.Length)
                {
                    string result = data.Substring(position, length);
                    position += length;
                    return result;
                }
            }
            else
            {
                // 可变长度的AI，根据下一个AI确定边界
                StringBuilder sb = new StringBuilder();
                int start = position;
                
                // 扫描直到遇到下一个AI
                while (position < data.Length)
                {
                    // A "(" that is not a known identifier, such as "(AB)", stays part of the
                    // current data.
                    if (data[position] == '(') 
                    {
                        // A copy of position is probed so the next identifier is not consumed
                        // here.
                        int temp = position;
                        string nextAI = ExtractAIFromBrackets(data, ref temp);
                        if (!string.IsNullOrEmpty(nextAI))
                        {
                            break; // 遇到下一个AI，当前数据结束
                        }
                    }
                    
                    sb.Append(data[position]);
                    position++;
                }
                
                string result = sb.ToString();
                return result;
            }
            
            // Reached only from the fixed-length branch when the input is too short.
            return string.Empty;
        }

        /// <summary>
        /// 检查字符串是否为数字AI
        /// </summary>
        private static bool IsNumericAI(string ai)
        {
            foreach (char c in ai)
            {
                if (!char.IsDigit(c)) return false;
            }
            // An empty string passes the loop untouched, so this check makes it return false.
            return !string.IsNullOrEmpty(ai);
        }

        /// <summary>
        /// 基于正则表达式的解析器
        /// </summary>
        public static List<GS1DataElement> ParseGS1WithRobustHandling(string gs1Data)
        {
            var result = new List<GS1DataElement>();
            
            // 匹配格式 (AI)data
            string pattern = @"\((\d{2,4})\)([^\(]*)";
            // Captures two to four digits in brackets and everything up to the next "(", so data
            // never contains "(" and fixed lengths are not enforced; "(01)123(10)AB" gives 01 with
            // "123" and 10 with "AB".
            MatchCollection matches = Regex.Matches(gs1Data, pattern);
            
            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    string ai = match.Groups[1].Value;
                    string data = match.Groups[2].Value;
                    
                    result.Add(new GS1DataElement
                    {
                        AI = ai,
                        Data = data,
                        Description = AiDefinitions.ContainsKey(ai) ? AiDefinitions[ai] : "UNKNOWN"
                    });
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// 打印解析结果
        /// </summary>
        public static void PrintParsedData(List<GS1DataElement> parsedData)
        {
            Console.WriteLine("Parsed GS1 Data:");
            Console.WriteLine("=================");
            foreach (var element in parsedData)
            {
                // Each element is printed twice, first labelled and then re-bracketed as in the
                // input.
                Console.WriteLine($"(AI {element.AI}) {element.Description}: {element.Data}");
                Console.WriteLine($"   Raw: ({element.AI}){element.Data}");
            }
        }
    }

    /// <summary>
    /// GS1数据元素
    /// </summary>
    public class GS1DataElement
    {
        public string AI { get; set; }           // 应用标识符
        public string Data { get; set; }         // 数据
        public string Description { get; set; }  // 描述
    }
}
