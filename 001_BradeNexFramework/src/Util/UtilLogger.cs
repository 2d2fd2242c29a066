/*
 * Writes colored, time-stamped lines into one registered RichTextBox, deleting the oldest line
 * once the entry count passes MAX_SIZE. Each level method forwards to Log with a type tag that
 * picks the color. RegisterLogContainer must be called first; otherwise every call fails inside
 * the try block and the error is written to the console.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BradeNex.Framework.Util
{
    public static class UtilLogger
    {
        private const int MAX_SIZE = 115;      // 控制文本行数
        /// <summary>
        /// Counts appended entries and is never reset, so past MAX_SIZE every new entry removes one
        /// old line: the 116th entry triggers the first deletion and the box then holds about 115
        /// entries.
        /// </summary>
        private static int count = 0;        // 用来计数行数 

        private static RichTextBox rtbLog = null;

        /// <summary>
        /// 注册一个可以显示日志的空间，一般就是RTB，也可以是你扩展后可以显示的控件。
        /// </summary>
        /// <param name="rtb"></param>
        public static void RegisterLogContainer(RichTextBox rtb)
        {
            rtbLog = rtb;
        }

        /// <summary>
        /// 记录成功类型的日志
        /// </summary>
        /// <param name="text"></param>
        public static void Success(string text)
        {
            Log(text, "SUCCESS");
        }

        /// <summary>
        /// 记录信息类型的日志
        /// </summary>
        /// <param name="text"></param>
        public static void Info(string text) 
        {
            Log(text, "INFO");
        }

        /// <summary>
        /// 记录警告类型的日志
        /// </summary>
        /// <param name="text"></param>
        public static void Warn(string text) 
        {
            Log(text, "WARN");
        }

        /// <summary>
        /// 记录错误类型的日志
        /// </summary>
        /// <param name="text"></param>
        public static void Error(string text) 
        {
            Log(text, "ERROR");
        }

        /// <summary>
        /// 记录错误类型的日志
        /// </summary>
        /// <param name="e"></param>
        public static void Error(Exception e)
        {
            // Only the exception message is shown, without its type or stack trace.
            Error(e.Message);
        }

        private static void Log(string text, string type)
        {
            try
            {
                if (type.Equals("ERROR"))
                {
                    // The color is set on the current selection before appending, so the appended
                    // text takes that color.
                    rtbLog.SelectionColor = Color.Red;
                }
                else if (type.Equals("WARN"))
                {
                    rtbLog.SelectionColor = Color.Orange;
                }
                else if (type.Equals("SUCCESS"))
                {
                    rtbLog.SelectionColor = Color.Green;
                }
                else 
                {
                    rtbLog.SelectionColor = Color.Black;
                }

                // 添加时间前缀 
                rtbLog.AppendText(DateTime.Now.ToString("HH:mm:ss") + " " + type + "\t" + text + "\r\n");
                count++;

                // 是否已达到限定行数 
                if (count > MAX_SIZE)
                {
                    // 删除第1行
                    DelLines(rtbLog, 1, 1);
                }
                // 定位焦点指针,滚底部
                rtbLog.Select(rtbLog.TextLength, 0);
                // The caret was moved to the end first, so scrolling keeps the newest entry
                // visible and the next color change applies at the end of the text.
                rtbLog.ScrollToCaret();
            }
            catch (Exception e) 
            {
                Console.WriteLine("rtbLog受不了了");
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary> 
        /// 删除text中指定行，删除顺序要按行号从大到小，否则会错位       
        /// </summary> 
        /// <param name="rtb">richTextBox</param> 
        /// <param name="lineBegin">起始行，第一行为1</param> 
        /// <param name="lineEnd">结束行</param> 
        private static void DelLines(RichTextBox rtb, int lineBegin, int lineEnd)
        {
            // 该行第一个字符位置 
            int begin = rtb.GetFirstCharIndexFromLine(lineBegin - 1);
            // 该行结束位置 
            int end = rtb.GetFirstCharIndexFromLine(lineEnd); 

            rtb.Select(begin, end - begin); // 选中该行 
            rtb.SelectedText = "";          // 删除Rich Text中选中的部分 
        }
    }
}
