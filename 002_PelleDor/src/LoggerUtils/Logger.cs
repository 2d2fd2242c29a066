/*
 * Static logging entry point. Each level method prefixes the level name to the tag and hands that
 * level's switch from LogConfig to Output, which timestamps the line and writes it to the
 * configured file. The one-argument overloads use the fixed ZALLEDEX tag. Every public method
 * catches all exceptions, so logging never throws into the caller.
 */
using System;
using System.Linq;
using PelleDor.LoggerUtils;

namespace PelleDor.LoggerUtils
{
    public class Logger
    {
        /// <summary>
        /// Reading this runs LogConfig's one-time setup the first time Logger is used.
        /// </summary>
        private static LogConfig config = LogConfig.GetLogConfig();
        private const String TAG = "ZALLEDEX";

        public static void Info(String tag, String message)
        {
            try
            {
                if (config != null)
                {
                    Output(config.InfoOpen, "[INFO] " + tag, message);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Info(String message)
        {
            Info(TAG, message);
        }

        public static void Warn(String tag, String message)
        {
            try
            {
                if (config != null)
                {
                    Output(config.WarnOpen, "[WARN] " + tag, message);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Warn(String message)
        {
            Warn(TAG, message);
        }

        public static void Error(String tag, String message)
        {
            try
            {
                if (config != null)
                {
                    Output(config.ErrorOpen, "[ERROR] " + tag, message);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void Error(String message)
        {
            Error(TAG, message);
        }

        private static void Output(bool logOpen, String tag, String message)
        {
            string format = "MM/dd/yyyy HH:mm:ss:fff";
            // Each entry is one CRLF-terminated line: a timestamp with milliseconds, the bracketed
            // level and tag, a colon, then the message.
            String content = DateTime.Now.ToString(format) + " " + tag + ": " + message  + "\r\n";


            if (config != null && config.ConfigObject != null && config.OutputLogFlag && logOpen)
            {
                // Once the file reaches the cap, it is deleted and recreated holding only this
                // line; with a cap of 1048576, a file at exactly 1048576 bytes is restarted. A
                // missing file makes the size call throw, which the level method's catch swallows.
                if (FileUtils.GetFileSizeBytes(config.ConfigObject.OutputFilePath) >= config.ConfigObject.FileMaxSize)
                {
                    FileUtils.DeleteFile(config.ConfigObject.OutputFilePath);
                    FileUtils.WriteFile(config.ConfigObject.OutputFilePath, content, System.IO.FileMode.Create);
                }
                else
                {
                    FileUtils.WriteFile(config.ConfigObject.OutputFilePath, content, System.IO.FileMode.Append);
                }
            }
        }
    }
}
