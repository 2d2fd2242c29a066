/*
 * Carries the log file path, size cap in bytes and level that ConfigParser fills in for LogConfig.
 */
namespace PelleDor.LoggerUtils
{
    class ConfigObject
    {
        public string OutputFilePath { get; set; }
        public int FileMaxSize { get; set; }
        public LogLevelEnum LogLevel { get; set; }
    }
}
