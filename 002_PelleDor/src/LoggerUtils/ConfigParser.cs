/*
 * Turns an XML logging config into a ConfigObject with every field set, using defaults for missing
 * or unusable values. Parse takes the first log-output-path, log-file-max-size and log-level
 * elements as raw strings. A load failure is swallowed and leaves those strings null, which later
 * steps treat as absent. It then clamps the size to 1–100 MiB in bytes, makes the path exist when
 * it can, and maps the level text to LogLevelEnum.
 */
using System;
using SysXml = System.Xml;

namespace PelleDor.LoggerUtils
{
    class ConfigParser
    {
        private const int maxLogSize = 102400;
        private const int minLogSize = 1024;
        private const int defaultLogSize = 10240;
        private const string defaultLogLevel = "info";

        private string outputFilepath;
        private string fileMaxSize;
        private string logLevel;

        private string configFilePath;
        private string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public ConfigParser(string configFilePath)
        {
            this.configFilePath = configFilePath;
        }

        public ConfigObject Parse()
        {
            ConfigObject configObject = new ConfigObject();
            SysXml.XmlDocument xmlDoc = new SysXml.XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // references.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(configFilePath);
                // XmlNodeList's indexer returns null rather than throwing when no element matches,
                // so a missing element gives a null node, which is handled below.
                SysXml.XmlNode outputPathNode = xmlDoc.GetElementsByTagName("log-output-path")[0];
                SysXml.XmlNode fileMaxSizeNode = xmlDoc.GetElementsByTagName("log-file-max-size")[0];
                SysXml.XmlNode logLevelNode = xmlDoc.GetElementsByTagName("log-level")[0];

                outputFilepath = outputPathNode != null ? outputPathNode.InnerText : null;
                fileMaxSize = fileMaxSizeNode != null ? fileMaxSizeNode.InnerText : null;
                logLevel = logLevelNode != null ? logLevelNode.InnerText : null;
            }
            catch (Exception)
            {
            }

            int resultFileMaxSize = 0;
            try
            {
                // The cast applies to the parsed number before the multiplication, so fractional
                // megabytes are truncated: "2.5" gives 2 × 1024 × 1024 = 2097152 bytes.
                resultFileMaxSize = (int)double.Parse(fileMaxSize) * minLogSize * minLogSize;
                if (resultFileMaxSize > 104857600)
                {
                    resultFileMaxSize = 104857600;
                }
                else if (resultFileMaxSize < 1048576)
                {
                    resultFileMaxSize = 1048576;
                }
            }
            catch (Exception)
            {
                // Reached when the size text is null or not a number; the default is 10 MiB.
                resultFileMaxSize = 10 * minLogSize * minLogSize;
            }

            if (outputFilepath == null || outputFilepath == "")
            {
                outputFilepath = dataFolder + @"\ZALLEDEX\ZALLEDEX-PC.log";
            }
            // A path that File.Create cannot create is swapped for the default path, and no
            // attempt is made to create that one.
            if (!FileUtils.FileExists(outputFilepath))
            {
                try
                {
                    FileUtils.CreateFile(outputFilepath);
                }
                catch (Exception)
                {
                    outputFilepath = dataFolder + @"\ZALLEDEX\ZALLEDEX-PC.log";
                }
            }
            if (logLevel == null || logLevel == "")
            {
                logLevel = defaultLogLevel;
            }

            // Matching ignores case, so "WARN" and "Warn" both select Warn; any other text selects
            // Info.
            switch (logLevel.ToLower())
            {
                case "info":
                    configObject.LogLevel = LogLevelEnum.Info;
                    break;
                case "warn":
                    configObject.LogLevel = LogLevelEnum.Warn;
                    break;
                case "error":
                    configObject.LogLevel = LogLevelEnum.Error;
                    break;
                default:
                    configObject.LogLevel = LogLevelEnum.Info;
                    break;
            }

            configObject.FileMaxSize = resultFileMaxSize;
            configObject.OutputFilePath = outputFilepath;
            return configObject;
        }
    }
}
