/*
 * Routes log text at three levels (info, error, debug) to the static Serilog logger. It then sends
 * the text to one registered interceptor delegate, or to Debug.WriteLine when none has been
 * registered. The interceptor gets a level tag plus the text prefixed with an HH:mm:ss.fff
 * timestamp, while Serilog and the debug output get the bare text. Hashtable overloads serialize
 * their argument to JSON first.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using BradeNex.Framework.Config;

namespace BradeNex.Framework.Util
{
    // https://github.com/serilog/serilog-sinks-file
    public static class Log
    {

        #region LogInterceptor
        // 定义可订阅的日志拦截器
        public delegate void LogInterceptor(string logType, string logString);

        // 全局拦截器实例
        private static bool _hasLogInterceptor = false;
        /// <summary>
        /// Only one interceptor is kept; registering again replaces the previous one, and the flag
        /// stays set once any registration has happened.
        /// </summary>
        private static LogInterceptor _logInterceptor;

        // 注册当前项目输出Log的拦截器
        public static void RegistLogInterceptor(LogInterceptor outLog)
        {
            _logInterceptor = outLog;
            _hasLogInterceptor = true;
        }
        #endregion

        public static void Info(string infoString)
        {
            info(infoString);
        }

        public static void Info(Hashtable htbInfo)
        {
            info(UtilJson.SerializeHashtable(htbInfo));
        }

        private static void info(string infoString)
        {

            //Serilog应该是更优解
            
            Serilog.Log.Information(infoString);


            if (_hasLogInterceptor)
            {
                _logInterceptor("INFO", DateTime.Now.ToString("HH:mm:ss.fff") + ":  " + infoString);
            }
            else
            {
                Debug.WriteLine(infoString);
            }
        }

        public static void Error(string errorString)
        {
            error(errorString);
        }

        public static void Error(Hashtable htbError)
        {
            error(UtilJson.SerializeHashtable(htbError));
        }

        public static void Error(Exception ex)
        {
            bool displayTime = true;
            // Each non-empty line of the exception text is logged separately, and only the first
            // keeps the timestamp. A stack trace therefore shows as one timestamped block followed
            // by indented lines.
            string[] estr = ex.ToString().Split(GlobalConfig.SPLIT_RN);
            foreach (string estrv in estr)
            {
                if (!estrv.Equals(""))
                {
                    error("\t" + estrv, displayTime);
                    displayTime = false;
                }
            }
        }

        private static void error(string errorString, bool displayTime = true)
        {
            Serilog.Log.Error(errorString);

            if (_hasLogInterceptor)
            {
                // With displayTime false the prefix is a tab, so exception continuation lines
                // reach the interceptor as two tabs followed by the text.
                _logInterceptor("ERROR", (displayTime ? DateTime.Now.ToString("HH:mm:ss.fff") + ":  " : "\t") + errorString);
            }
            else
            {
                Debug.WriteLine(errorString);
            }
        }

        public static void D(string debugString)
        {
            d(debugString);
        }
        
        private static void d(string debugString)
        {
            Serilog.Log.Debug(debugString);

            if (_hasLogInterceptor)
            {
                _logInterceptor("DEBUG", (DateTime.Now.ToString("HH:mm:ss.fff") + ":  " + debugString));
            }
            else
            {
                Debug.WriteLine(debugString);
            }

        }

    }
}
