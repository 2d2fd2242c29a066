/*
 * Holds the single process-wide logging configuration, built once on first use from
 * ZALLEDEX/Log.config under the machine-wide application data folder. When that file exists, it is
 * parsed and its level becomes three on/off switches. When it does not, OutputLogFlag stays false,
 * ConfigObject stays null and every switch stays off, so nothing is logged.
 */
using System;

namespace PelleDor.LoggerUtils
{
    class LogConfig
    {
        /// <summary>
        /// Must stay declared above Config: static initializers run in textual order, and Config's
        /// constructor needs this path already set.
        /// </summary>
        private static String dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        private static LogConfig Config = new LogConfig(dataFolder + "/" + "ZALLEDEX" + "/" + "Log.config");

        public bool InfoOpen { get; private set; }

        public bool WarnOpen { get; private set; }

        public bool ErrorOpen { get; private set; }

        public bool OutputLogFlag { get; private set; }

        public ConfigObject ConfigObject { get; private set;}

        private LogConfig(string configFilePath)
        {
            if (FileUtils.FileExists(configFilePath))
            {
                this.OutputLogFlag = true;
                this.ConfigObject = new ConfigParser(configFilePath).Parse();
                if (this.ConfigObject != null)
                {
                    // Each level enables itself and every more severe one, so Warn turns on Warn
                    // and Error but not Info.
                    switch (this.ConfigObject.LogLevel)
                    {
                        case LogLevelEnum.Info:
                            this.InfoOpen = true;
                            this.WarnOpen = true;
                            this.ErrorOpen = true;
                            break;
                        case LogLevelEnum.Warn:
                            this.InfoOpen = false;
                            this.WarnOpen = true;
                            this.ErrorOpen = true;
                            break;
                        case LogLevelEnum.Error:
                            this.InfoOpen = false;
                            this.WarnOpen = false;
                            this.ErrorOpen = true;
                            break;
                    }
                }
            }
            else
            {
                this.OutputLogFlag = false;
            }
        }

        public static LogConfig GetLogConfig() 
        {
            return Config; 
        }
    }
}
