/*
 * Shared constants, JSON serializer settings and logger setup. InitGlobalConfig has to run before
 * any Serilog call, otherwise log events do not reach the file.
 */
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using Serilog;

namespace BradeNex.Framework.Config
{
    public static class GlobalConfig
    {
        public const string CHAR1 = "\x0001";
        public const string CHAR2 = "\x0002";
        public const string CHAR3 = "\x0003";
        public const string CHAR4 = "\x0004";
        public static string OK = "ok";
        public static char[] SPLIT_RN = new char[] { '\r', '\n' };

        public static JsonSerializerOptions SerializerOptions = new JsonSerializerOptions()
        {
            Encoder = JavaScriptEncoder.Create(new UnicodeRange[] { UnicodeRanges.All }),
            WriteIndented = true
        };

        /// <summary>
        /// Binds JSON property names to C# properties regardless of letter case when reading.
        /// </summary>
        public static JsonSerializerOptions DeserializerOptions = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true
        };


        public static void InitGlobalConfig()
        {
            // 初始化Log框架
            InitLog();
        }

        private static void InitLog()
        {
            // Writes every level to Log/Log.txt, relative to the working directory. A new file
            // starts each day or once the current one reaches 102400 bytes (100 KB), and at most
            // 100 files are kept.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Verbose()
                .WriteTo.File(
                    path: Path.Combine("Log", "Log.txt"),
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff }[{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    encoding: Encoding.UTF8,
                    fileSizeLimitBytes: 102400,
                    rollingInterval: Serilog.RollingInterval.Day,
                    rollOnFileSizeLimit: true,
                    buffered: false,
                    shared: false,
                    retainedFileCountLimit: 100)
                .CreateLogger();

        }

        

    }
}
