/*
 * Holds the cloud printing client's process-wide settings in static members. These are the name
 * and version strings, the server, login and register URLs, a table of USB label printers keyed by
 * vendor and product ID, and helpers that read and write appSettings in the executable's .config
 * file. setUrl and getUrl share one private static field holding the current start URL, which
 * begins as the login URL. PRINTER_VID_PID turns the printer table into hashtables tagged with a
 * command-language code, then adds one hard-coded entry each for ZPL, PPLE and CPCL.
 * UpdateAppConfig saves to disk, so a later GetAppConfig call sees the new value.
 */
using BradeNex.Framework.Entity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;

namespace PrintWorker.Cloud
{
    internal class CloudConfig
    {
        /// <summary>
        /// Shared reference to the main form for other classes to reach; it stays null until some
        /// code assigns it, and nothing in this class does.
        /// </summary>
        public static FormCloudMain FormMain;
        /// <summary>
        /// Read from the assembly's product version on each access, separate from the fixed
        /// CLOUD_VERSION string used in the titles below.
        /// </summary>
        public static string VERSION => Application.ProductVersion;
        /// <summary>
        /// CLOUD_VERSION is a property, so it is evaluated here even though it is declared below,
        /// giving "valdalio2.5.7". If it became a static field declared after these lines, it would
        /// still be null at this point and the suffix would vanish.
        /// </summary>
        public static string APP_SOURCE = "valdalio"+CLOUD_VERSION;
        /// <summary>
        /// Built the same way as APP_SOURCE, giving the title with "2.5.7" appended, fixed once the
        /// class is initialized.
        /// </summary>
        public static string APP_TITLE = "码尚云标签"+ CLOUD_VERSION;

        /// <summary>
        /// A second source and title pair built from CLOUD_VERSION in the same way, e.g.
        /// "always2.5.7".
        /// </summary>
        public static string APP_SOURCE1 = "always" + CLOUD_VERSION;
        public static string APP_TITLE1 = "敖维标签云打印" + CLOUD_VERSION;

        /// <summary>
        /// Unlike the pairs above, this pair hard-codes 2.8.8, so editing CLOUD_VERSION leaves it
        /// unchanged.
        /// </summary>
        public static string APP_SOURCE2 = "valdalio2.8.8";
        public static string APP_TITLE2 = "码尚云标签2.8.8";

        /// <summary>
        /// Editing this value changes APP_SOURCE, APP_TITLE, APP_SOURCE1 and APP_TITLE1, which read
        /// it once during type initialization.
        /// </summary>
        public static string CLOUD_VERSION => "2.5.7";
        /// <summary>
        /// TSPL 指令集打印机：名称、KEY、VID、PID
        /// </summary>
        static string[,] tspl_device_ist = new string[,]
        {
            { "Deli DL-610KII", "VID_0A5F&PID_0202", "0x0A5F", "0x0202" },
            { "Deli DL-630KII", "VID_0A5F&PID_0147", "0x0A5F", "0x0147" },
            { "Deli DL-720C", "VID_09C5&PID_0668", "0x09C5", "0x0668" },
            { "Deli DL-730C", "VID_08BD&PID_020B", "0x08BD", "0x020B" },
            { "Deli DL-730C(NEW)", "VID_353D&PID_1115", "0x353D", "0x1115" },
            { "Deli DL-820T", "VID_0AAF&PID_106B", "0x0AAF", "0x106B" },
            { "Deli DL-825T(NEW)", "VID_0A5F&PID_0211", "0x0A5F", "0x0211" },
            { "Deli DL-885A", "VID_1203&PID_0170", "0x1203", "0x0170" },
            { "Deli DL-886A(NEW)", "VID_0A5F&PID_0210", "0x0A5F", "0x0210" },
            { "Deli DL-886BW(NEW)", "VID_2867&PID_1102", "0x2867", "0x1102" },
            { "Deli DL-888D PRO", "VID_0A5F&PID_0196", "0x0A5F", "0x0196" },
            { "Deli DL-888TW", "VID_353D&PID_1116", "0x353D", "0x1116" },
            { "Deli GE430", "VID_2D37&PID_4084", "0x2D37", "0x4084" },
            { "Deli GE430-W", "VID_0A5F&PID_0144", "0x0A5F", "0x0144" },
            { "Deli GE435", "VID_0A5F&PID_0054", "0x0A5F", "0x0054" },
            { "Deli GE435-W", "VID_0A5F&PID_0161", "0x0A5F", "0x0161" },
            { "Deli GE500", "VID_0A5F&PID_0060", "0x0A5F", "0x0060" },
            { "Deli GE500-W", "VID_0A5F&PID_0073", "0x0A5F", "0x0073" },
            { "Deli GE550", "VID_0A5F&PID_0119", "0x0A5F", "0x0119" },
            { "Deli M2000DW", "VID_0A5F&PID_0068", "0x0A5F", "0x0068" },
            { "Deli M2500ADN", "VID_0A5F&PID_0187", "0x0A5F", "0x0187" },
            { "HPRT D35", "VID_09C5&PID_0258", "0x09C5", "0x0258" },
            { "HPRT N41", "VID_0417&PID_0055", "0x0417", "0x0055" },
            { "HPRT N41BT", "VID_6868&PID_0500", "0x6868", "0x0500" },
            { "KM-100", "VID_353D&PID_1114", "0x353D", "0x1114" },
            { "KM-106M", "VID_2AAF&PID_9007", "0x2AAF", "0x9007" },
            { "KM-118(NEW)", "VID_09C5&PID_0588", "0x09C5", "0x0588" },
            { "TSC  TTP-243E Pro", "VID_0A5F&PID_0105", "0x0A5F", "0x0105" },
            { "TSC  TTP-244 Pro", "VID_0471&PID_0055", "0x0471", "0x0055" },
            { "TSC  TTP-247", "VID_2D37&PID_41A6", "0x2D37", "0x41A6" },
            { "TSC  TTP-342 Pro", "VID_353D&PID_1125", "0x353D", "0x1125" },
            { "TSC DA200", "VID_0A5F&PID_0085", "0x0A5F", "0x0085" },
            { "TSC DC2700", "VID_0FE6&PID_8800", "0x0FE6", "0x8800" },
            { "TSC MA3400", "VID_0A5F&PID_0127", "0x0A5F", "0x0127" },
            { "TSC ME240", "VID_0A5F&PID_0093", "0x0A5F", "0x0093" },
            { "TSC ME340", "VID_0A5F&PID_0096", "0x0A5F", "0x0096" },
            { "TSC TE244", "VID_1203&PID_0153", "0x1203", "0x0153" },
            { "TSC TE344", "VID_1203&PID_0235", "0x1203", "0x0235" },
            { "TSC TTP-244CE", "VID_1203&PID_0143", "0x1203", "0x0143" },
            { "TSC TTP-244M Pro", "VID_1203&PID_0171", "0x1203", "0x0171" },
            { "TSC TTP-246M Pro", "VID_0A5F&PID_0188", "0x0A5F", "0x0188" },
            { "TSC TTP-344M Plus", "VID_0A5F&PID_0148", "0x0A5F", "0x0148" },
            { "TSC TTP-345", "VID_2D37&PID_83D7", "0x2D37", "0x83D7" },
            { "TSC TX600", "VID_0A5F&PID_0186", "0x0A5F", "0x0186" },
            { "TSC TX610", "VID_0A5F&PID_0087", "0x0A5F", "0x0087" },
            { "Xprinter XP-420B", "VID_20D1&PID_7008", "0x20D1", "0x7008" },
            { "Xprinter XP-430B", "VID_0A5F&PID_0080", "0x0A5F", "0x0080" },
            { "Xprinter XP-450B", "VID_1203&PID_0130", "0x1203", "0x0130" },
            { "Xprinter XP-460B", "VID_300E&PID_1003", "0x300E", "0x1003" },
            { "Xprinter XP-470E", "VID_2D37&PID_4384", "0x2D37", "0x4384" },
            { "Xprinter XP-490B", "VID_2D37&PID_529C", "0x2D37", "0x529C" },
            { "Xprinter XP-D10", "VID_0A5F&PID_0154", "0x0A5F", "0x0154" },
            { "Xprinter XP-D3601B", "VID_353D&PID_1118", "0x353D", "0x1118" },
            { "Xprinter XP-D361B", "VID_2D37&PID_3DBE", "0x2D37", "0x3DBE" },
            { "Xprinter XP-D362B_", "VID_1203&PID_0232", "0x1203", "0x0232" },
            { "Xprinter XP-D463B", "VID_1203&PID_0134", "0x1203", "0x0134" },
            { "Xprinter XP-DT108A LABEL", "VID_2D37&PID_DEF4", "0x2D37", "0xDEF4" },
            { "Xprinter XP-DT108B LABEL", "VID_1203&PID_0273", "0x1203", "0x0273" },
            { "Xprinter XP-DT426B", "VID_2AAF&PID_9006", "0x2AAF", "0x9006" },
            { "Xprinter XP-H500B", "VID_0A5F&PID_0075", "0x0A5F", "0x0075" },
            { "Xprinter XP-H500E", "VID_0A5F&PID_0061", "0x0A5F", "0x0061" },
            { "Xprinter XP-T451B", "VID_0A5F&PID_0074", "0x0A5F", "0x0074" },
            { "Xprinter XP-TT426B", "VID_2D37&PID_B374", "0x2D37", "0xB374" },
            { "Zebra 888-TT", "VID_0A5F&PID_0117", "0x0A5F", "0x0117" },
        };
        /// <summary>
        /// 根据指令集获取VID_PID
        /// 注意前端的标签指令集要对应上
        /// </summary>
        /// <returns></returns>
        public static List<Hashtable> PRINTER_VID_PID
        {
            // Builds a new list on every read, so a caller may change its copy without affecting
            // others, and edits to the table show up on the next read.
            get
            {
                List <Hashtable> result = new List<Hashtable>();
                Hashtable item;
                // UInt16Converter accepts the "0x" prefix and parses the rest as hex, so "0x0A5F"
                // becomes the UInt16 2655, the same boxed type as the literal VIDs added after the
                // loop.
                System.ComponentModel.UInt16Converter u = new System.ComponentModel.UInt16Converter();
                //TSPL
                for (int i = 0; i < tspl_device_ist.Length / 4; i++)
                {
                    // Length of a two-dimensional array counts every cell, so with four columns
                    // per row Length/4 is the row count (a 64-row table has Length 256). Column 0,
                    // the model name, is not copied; KEY keeps the VID_xxxx&PID_xxxx string, and
                    // every table row is tagged TSPL.
                    item = new Hashtable() { { "VID", u.ConvertFromString(tspl_device_ist[i, 2]) }, { "PID", u.ConvertFromString(tspl_device_ist[i, 3]) }, { "KEY", tspl_device_ist[i, 1] }, { "CODE", "TSPL" } };
                    result.Add(item);
                }
                //zpl
                item = new Hashtable() { { "VID", (UInt16)2655 }, { "PID", (UInt16)348 }, { "KEY", "VID_0A5F&PID_015C" }, { "CODE", "ZPL" } };
                // Entries after the loop use decimals; 2655 and 348 are 0x0A5F and 0x015C,
                // matching the KEY string. Another language needs another hashtable with the same
                // four keys.
                result.Add(item);
                //pplb
                item = new Hashtable() { { "VID", (UInt16)1137 }, { "PID", (UInt16)3 }, { "KEY", "VID_0471&PID_0003" }, { "CODE", "PPLE" } };
                // 1137 and 3 are 0x0471 and 0x0003, as in the KEY string.
                result.Add(item);
                //cpcl
                item = new Hashtable() { { "VID", (UInt16)8137 }, { "PID", (UInt16)155 }, { "KEY", "VID_1FC9&PID_009B" }, { "CODE", "CPCL" } };
                // 8137 and 155 are 0x1FC9 and 0x009B; the list thus ends with the TSPL rows in
                // table order, then ZPL, PPLE and CPCL.
                result.Add(item);

                return result;
            }
        }
        /// <summary>
        /// 保存Url
        /// </summary>
        /// <param name="url"></param>
        public static void setUrl(string url)
        {
            // Stores the URL without checks; null or empty is kept as given and returned by
            // getUrl.
            mUrl = url;
        }
        /// <summary>
        /// 获取 Url
        /// </summary>
        public static string getUrl()
        {
            // Until setUrl runs this returns url_login, because static initializers run in
            // declaration order and url_login is declared before mUrl; placing mUrl above it would
            // make the initial value null.
            return mUrl;
        }
        /// <summary>
        /// 围绕网址。 
        /// </summary>
        public static string url_api_server = "https://labelcloud.example/BradeNexSV/";

        /// <summary>
        /// 登录地址。 
        /// </summary>
        public static string url_login = "https://labelcloud.example/BradeNexUI/project/cloud/html/login/anonymous.html?source=winform&version=";

        /// <summary>
        /// 注册地址。 
        /// </summary>
        public static string url_register = "https://labelcloud.example/BradeNexUI/project/cloud/html/login/anonymous.html?source=winform&version=";

        /// <summary>
        /// 是否开启debug。 
        /// </summary>
        public static bool isDebug = false;
        /// <summary>
        /// 网址。
        /// </summary>
        private static string mUrl = url_login;

        /// <summary>
        /// Opens the running executable's configuration on each call, scans the appSettings keys
        /// with a case-sensitive match and returns the matching value, or null when the key is
        /// absent.
        /// </summary>
        public static string GetAppConfig(string strkey)
        {
            string file = Application.ExecutablePath;
            Configuration config = ConfigurationManager.OpenExeConfiguration(file);
            foreach (string key in config.AppSettings.Settings.AllKeys)
            {

                if (key == strkey)
                {
                    return config.AppSettings.Settings[strkey].Value.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Writes one appSettings entry and saves it to the executable's .config file; e.g.
        /// UpdateAppConfig("IsFirstOpen", "0") followed by GetAppConfig("IsFirstOpen") returns "0".
        /// </summary>
        public static void UpdateAppConfig(string newKey, string newValue)
        {
            string file = Application.ExecutablePath;
            Configuration config = ConfigurationManager.OpenExeConfiguration(file);
            bool exist = false;
            foreach (string key in config.AppSettings.Settings.AllKeys)
            {

                if (key == newKey)
                {
                    exist = true;
                }
            }
            if (exist)
            {

                // Removing an existing entry first means the following Add inserts a single entry
                // holding only newValue.
                config.AppSettings.Settings.Remove(newKey);

            }
            config.AppSettings.Settings.Add(newKey, newValue);

            // Modified mode writes only changed settings back; an exception from Save is not
            // caught here.
            config.Save(ConfigurationSaveMode.Modified);

            try
            {
                // Makes ConfigurationManager.AppSettings reread the section on next access; a
                // failure here is swallowed, with the value already saved on disk.
                ConfigurationManager.RefreshSection("appSettings");
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// USB直连打印机列表
        /// </summary>
        public static List<BradenexPrinter> usb_print_list = null;
    }
}
