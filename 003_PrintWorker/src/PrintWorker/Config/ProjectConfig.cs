/*
 * Holds application-wide settings as static properties, most of them backed by the config.ini file
 * under the application's config folder. GetIniValue opens that file on first use and adds any
 * missing key with its default, and SetIniValue writes and saves values. SetIniValue needs
 * GetIniValue to have run at least once first. Some settings cache their value after the first
 * read, and the boolean flags re-read the file on every get. A private APP string selects the
 * running mode, and the version text is chosen from it. The upgrade URL comes from a separate
 * local.ini, and dedicated printers come from a JSON file.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using BradeNex.Framework.Entity;
using BradeNex.Framework.Util;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Printing;
using System.Drawing.Printing;
using System.Text.Json;
using System.Threading;
using PrintWorker.Land;
using PrintWorker.Cloud;

namespace PrintWorker.Config
{
    static class ProjectConfig
    {
        //BRADENEX_BARCOE_ERROR: 标签条码打印组件
        public const string BradenexBarcodeError = "BRADENEX_BARCOE_ERROR: ";

        /// <summary>
        /// Assigned by other code; the PRINT_WORKER_ID setter calls RefreshStatus on it only when
        /// it is non-null.
        /// </summary>
        public static FormPrintWorkstation FormPW;

        public static int InspectorResultNotifyPort { get; set; }


        public static string Token { get; set; }

        /// <summary>
        /// The IS_ properties all read and write the shared APP string, which starts as "PW". Their
        /// setters ignore the assigned value, so assigning even false selects that mode; the only
        /// way to leave a mode is to select another one.
        /// </summary>
        public static bool IS_PW
        {
            get { return UtilString.Equals(APP, "PW"); }
            set { APP = "PW"; }
        }

        public static bool IS_CLOUD
        {
            get { return UtilString.Equals(APP, "CLOUD"); }
            set { APP = "CLOUD"; }
        }

        public static bool IS_LAND
        {
            get { return UtilString.Equals(APP, "LAND"); }
            set { APP = "LAND"; }
        }

        public static bool IS_EMBEDDED
        {
            get { return UtilString.Equals(APP, "EMBEDDED"); }
            set { APP = "EMBEDDED"; }
        }

        /// <summary>
        /// Reads and sets the same "PW" value as IS_PW.
        /// </summary>
        public static bool IS_PRINTWORKER
        {
            get { return UtilString.Equals(APP, "PW"); }
            set { APP = "PW"; }
        }

        /// <summary>
        /// EMBEDDED mode gets one product label and every other mode gets the other; both labels go
        /// through L for translation.
        /// </summary>
        public static string APP_TEXT
        {
            get
            {
                if (IS_EMBEDDED)
                {
                    return L("码尚云标签打印助手");
                }
                else
                {
                    return L("码尚标签打印助手");
                }
            }
        }

        public static string APP_TITLE
        {
            get
            {
                // Produces "<app text>  <VERSION>  -  <major.minor.build.revision>", with two
                // spaces before the version and " - " padded by two spaces on each side.
                string text = APP_TEXT + "  " + VERSION + "  -  " + AssemblyVersion;
                return text;
            }
        }

        /// <summary>
        /// CLOUD and LAND report their own config's version; PW, EMBEDDED and any other APP value
        /// fall through to the product version from the assembly metadata.
        /// </summary>
        public static string VERSION
        {
            get
            {
                if (UtilString.Equals(APP, "CLOUD"))
                {
                    return CloudConfig.VERSION;
                }
                else if (UtilString.Equals(APP, "LAND"))
                {
                    return LandConfig.VERSION;
                }
                else
                {
                    return Application.ProductVersion;
                }
            }
        }

        public static string AssemblyVersion
        {
            get
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                Version version = assembly.GetName().Version;
                // Formats the four parts explicitly, so all four always appear, zeros included.
                string str = string.Format("{0}.{1}.{2}.{3}", version.Major, version.Minor, version.Build, version.Revision);
                return str;
            }
        }

        /// <summary>
        /// Loaded once when the type initializes. L below does not use this field and fetches the
        /// pack again on every call.
        /// </summary>
        public static readonly LangPack LP = LangPack.GetLangPack();
        public static readonly int IMAGE_MARGIN = 30;
        private static string APP = "PW";

        private static string _debug = null;
        public static bool DEBUG
        {
            get
            {
                // Read from the "debug" key only while the cache is null. Once set, by the first
                // read or by the setter, the INI is not consulted again.
                if (_debug == null)
                {
                    _debug = GetIniValue("debug", "false", false);
                }
                // Accepts exactly "true" or "1"; any other text counts as off.
                return _debug.Equals("true") || _debug.Equals("1");
            }
            set
            {
                // Changes only the in-memory value; the INI file is not updated.
                _debug = (value ? "true" : "false");
            }
        }

        public static string L(string text, params object[] args)
        {
            return LangPack.GetLangPack().L(text, args);
        }

        public static bool IS_DEVELOPER_PC { get; set; }
        static HashSet<string> setComputer = null;
        /// <summary>
        /// True only when Environment.MachineName is in a one-entry set, which is built on first
        /// access.
        /// </summary>
        public static bool IS_DAVID_PC
        {
            get
            {
                if (setComputer == null)
                {
                    setComputer = new HashSet<string>()
                    {
                        "DEV-PC01"
                    };
                }
                return setComputer.Contains(Environment.MachineName);
            }
        }

        private static bool _printStopped = false;
        /// <summary>
        /// A plain in-memory flag that is not persisted to the INI.
        /// </summary>
        public static bool PrintStopped
        {
            get
            {
                return _printStopped;
            }
            set
            {
                _printStopped = value;
            }
        }


        
        //每次打印元素时输出的屏幕截图，纯输出调试用途

        public static string _path_element_img = null;
        public static string PATH_ELEMENT_IMG
        {
            get
            {
                // On first access, the fixed debug folder has its files matching "*" deleted.
                // Later accesses return the cached path without clearing it again.
                if (_path_element_img == null)
                {
                    _path_element_img = @"C:\Users\DevUser\Desktop\ElementImg\";
                    UtilFile.DeleteFiles(_path_element_img, "*", true);
                }

                return _path_element_img;
            }
        }
        
        private static PrinterSettings _printer_settings = null;
        public static PrinterSettings PrinterSettings
        {
            get { return _printer_settings; }
            set { _printer_settings = value; }
        }

        private static string _path_valdalio_img_desktop = null;
        public static string PATH_VALDALIO_IMG_DESKTOP
        {
            get
            {
                if (_path_valdalio_img_desktop == null)
                {
                    // The path is built once from the desktop folder plus VALDALIO_IMG. The
                    // existence check below runs on every access, so the folder is recreated if it
                    // is removed while running.
                    _path_valdalio_img_desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

                    _path_valdalio_img_desktop = UtilFile.Combine(_path_valdalio_img_desktop, "VALDALIO_IMG");
                }

                if (!System.IO.Directory.Exists(_path_valdalio_img_desktop))
                {
                    System.IO.Directory.CreateDirectory(_path_valdalio_img_desktop);
                }
                return _path_valdalio_img_desktop;
            }
        }

        public static string ALWAYS_PRINT_TO_PDF = "Always Print To PDF";
        public static string MicrosoftPrintToPdf = "Microsoft Print to PDF";
        public static string ValdalioPrintToImage = "VALDALIO Image Document Writer";
        public static string ValdalioPrintToDesktop = "VALDALIO Image Desktop Writer";
        public static string ValdalioPrintToDesktopImage = "打印为桌面图片文件";
        public static string ValdalioPrintToPDF = "打印为矢量PDF文件";
        public static string ValdalioPrintToPDFSharp = "码尚PDF(测试)";
        public static string ValdalioPrintToPDF_1 = "PrintToImagePDF";
        public static string ValdalioPrintToBase64 = "VALDALIO_BASE64";
        public static string ValdalioPrintToBase64_1 = "GetPNGImage";
        public static string ValdalioPrintToBlueTooth_TSPL = "GetBlueToothImage_TSPL";
        public static string ValdalioPrintToBlueTooth_ZPL = "GetBlueToothImage_ZPL";
        public static string ValdalioPrintToBlueTooth_PPLE = "GetBlueToothImage_PPLE";
        public static string ValdalioPrintToBlueTooth_CPCL = "GetBlueToothImage_CPCL";
        public static string ValdalioPrintToBlueTooth_DP = "GetBlueToothImage_DP";

        private static string _image_print_mode = "";
        /// <summary>
        /// The flags built this way read the INI on every get instead of caching, so an edit to
        /// config.ini takes effect at the next read. "true", "T" and "1" give true; anything else,
        /// including an empty value, gives false.
        /// </summary>
        public static bool IMAGE_PRINT_MODE
        {
            get
            {
                _image_print_mode = GetIniValue("image_print_mode", "false");
                if (UtilString.Equals(_image_print_mode, "true") || (UtilString.Equals(_image_print_mode, "T") || (UtilString.Equals(_image_print_mode, "1"))))
                {
                    _image_print_mode = "true";
                }
                else
                {
                    _image_print_mode = "false";
                }
                return _image_print_mode.Equals("true");
            }

            set
            {
                // Stores the flag as a normalized "true" or "false" and persists it through
                // SetIniValue.
                _image_print_mode = (value == true ? "true" : "false");
                SetIniValue("image_print_mode", _image_print_mode);
            }
        }

        private static string _inspector_mode = "";
        /// <summary>
        /// Follows the same pattern as IMAGE_PRINT_MODE: the value is re-read and normalized on
        /// each get and persisted on each set.
        /// </summary>
        public static bool INSPECTOR_MODE
        {
            get
            {
                _inspector_mode = GetIniValue("inspector_mode", "false");
                if (UtilString.Equals(_inspector_mode, "true") || (UtilString.Equals(_inspector_mode, "T") || (UtilString.Equals(_inspector_mode, "1"))))
                {
                    _inspector_mode = "true";
                }
                else
                {
                    _inspector_mode = "false";
                }
                return _inspector_mode.Equals("true");
            }

            set
            {
                _inspector_mode = (value == true ? "true" : "false");
                SetIniValue("inspector_mode", _inspector_mode);
            }
        }

        private static string _svg_to_png = "";

        /// <summary>
        /// Same pattern: re-read from "svg_to_png" on every get; the default is false.
        /// </summary>
        public static bool SVG_TO_PNG
        {
            get
            {
                _svg_to_png = GetIniValue("svg_to_png", "false");
                if (UtilString.Equals(_svg_to_png, "true") || (UtilString.Equals(_svg_to_png, "T") || (UtilString.Equals(_svg_to_png, "1"))))
                {
                    _svg_to_png = "true";
                }
                else
                {
                    _svg_to_png = "false";
                }
                return _svg_to_png.Equals("true");
            }

            set
            {
                _svg_to_png = (value == true ? "true" : "false");
                SetIniValue("svg_to_png", _svg_to_png);
            }
        }


        private static string _debug_mode = "";
        /// <summary>
        /// Same pattern under "debug_mode". It is separate from DEBUG, which reads the "debug" key
        /// once and caches it.
        /// </summary>
        public static bool DEBUG_MODE
        {
            get
            {
                _debug_mode = GetIniValue("debug_mode", "false");
                if (UtilString.Equals(_debug_mode, "true") || (UtilString.Equals(_debug_mode, "T") || (UtilString.Equals(_debug_mode, "1"))))
                {
                    _debug_mode = "true";
                }
                else
                {
                    _debug_mode = "false";
                }
                return _debug_mode.Equals("true");
            }

            set
            {
                _debug_mode = (value == true ? "true" : "false");
                SetIniValue("debug_mode", _debug_mode);
            }
        }

        private static string _landscape_to_rotate = "";

        /// <summary>
        /// Same pattern under "landscape_to_rotate", with a default of false.
        /// </summary>
        public static bool LANDSCAPE_TO_ROTATE
        {
            get
            {
                _landscape_to_rotate = GetIniValue("landscape_to_rotate", "false");
                if (UtilString.Equals(_landscape_to_rotate, "true") || (UtilString.Equals(_landscape_to_rotate, "T") || (UtilString.Equals(_landscape_to_rotate, "1"))))
                {
                    _landscape_to_rotate = "true";
                }
                else
                {
                    _landscape_to_rotate = "false";
                }
                return _landscape_to_rotate.Equals("true");
            }

            set
            {
                _landscape_to_rotate = (value == true ? "true" : "false");
                SetIniValue("landscape_to_rotate", _landscape_to_rotate);
            }
        }

        private static string _clearScript = "";

        /// <summary>
        /// The getter returns true without reading the field or the INI; the setter writes only to
        /// the "clearscript" key.
        /// </summary>
        public static bool ClearScript
        {
            get
            {
                return true;
            }
            set
            {
                _clearScript = value ? "true" : "false";
                SetIniValue("clearscript", _clearScript);
            }
        }
        private static string _icon_to_png = "";
        /// <summary>
        /// Same re-read-every-get pattern under "icon_to_png".
        /// </summary>
        public static bool ICON_TO_PNG
        {
            get
            {
                _icon_to_png = GetIniValue("icon_to_png", "false");
                if (UtilString.Equals(_icon_to_png, "true") || (UtilString.Equals(_icon_to_png, "T") || (UtilString.Equals(_icon_to_png, "1"))))
                {
                    _icon_to_png = "true";
                }
                else
                {
                    _icon_to_png = "false";
                }
                return _icon_to_png.Equals("true");
            }

            set
            {
                _icon_to_png = (value == true ? "true" : "false");
                SetIniValue("icon_to_png", _icon_to_png);
            }
        }

        private static string _threshoding_for_203 = "";
        /// <summary>
        /// An empty string marks "not loaded yet". Because GetIniValue is called with
        /// notNullOrEmpty false, an empty value in the file stays empty, so the INI is read again
        /// on every access. The default written for a missing key is "144".
        /// </summary>
        public static string THRESHODING_FOR_203
        {
            get
            {
                if (_threshoding_for_203.Equals(""))
                {
                    _threshoding_for_203 = GetIniValue("threshoding_for_203", "144", false);
                }
                return _threshoding_for_203;
            }
            set
            {
                _threshoding_for_203 = value;
                SetIniValue("threshoding_for_203", _threshoding_for_203);
            }
        }

        /// <summary>
        /// Maps the threshold to a contrast value: 1 gives 12, 96 gives 8, 128 gives 4, and every
        /// other number gives 0. For example, the default "144" yields 0. A non-numeric setting
        /// makes int.Parse throw a FormatException.
        /// </summary>
        public static int GetTextContrast()
        {
            int result = 4;
            int threshodingFor203Value = int.Parse( THRESHODING_FOR_203);
            if (threshodingFor203Value == 1)
            {
                result = 12;
            }
            else if (threshodingFor203Value == 96)
            {
                result = 8;
            }
            else if (threshodingFor203Value == 128)
            {
                result = 4;
            }
            else
            {
                result = 0;
            }
            return result;
        }


        private static string _inspector_server_ip = "";
        /// <summary>
        /// Loaded lazily and kept as a string; parsing is left to callers. The "" sentinel means an
        /// empty INI value is re-read on each access, and the default is 127.0.0.1.
        /// </summary>
        public static string INSPECTOR_SERVER_IP
        {
            get
            {
                if (_inspector_server_ip.Equals(""))
                {
                    _inspector_server_ip = GetIniValue("inspector_server_ip", "127.0.0.1", false);
                }
                return _inspector_server_ip;
            }
            set
            {
                _inspector_server_ip = value;
                SetIniValue("inspector_server_ip", _inspector_server_ip);
            }
        }

        private static string _inspector_server_port = "";
        /// <summary>
        /// Same lazy string pattern, with a default of "30000". Callers must parse it themselves.
        /// </summary>
        public static string INSPECTOR_SERVER_PORT
        {
            get
            {
                if (_inspector_server_port.Equals(""))
                {
                    _inspector_server_port = GetIniValue("inspector_server_port", "30000", false);
                }
                return _inspector_server_port;
            }
            set
            {
                _inspector_server_port = value;
                SetIniValue("inspector_server_port", _inspector_server_port);
            }
        }

        private static string _inspector_timeout = "";
        /// <summary>
        /// Same lazy string pattern, with a default of "0".
        /// </summary>
        public static string INSPECTOR_TIMEOUT
        {
            get
            {
                if (_inspector_timeout.Equals(""))
                {
                    _inspector_timeout = GetIniValue("inspector_timeout", "0", false);
                }
                return _inspector_timeout;
            }
            set
            {
                _inspector_timeout = value;
                SetIniValue("inspector_timeout", _inspector_timeout);
            }
        }

        private static string _heart_minutes = "";
        /// <summary>
        /// Same lazy string pattern, with a default of "0".
        /// </summary>
        public static string HEART_MINUTES
        {
            get
            {
                if (_heart_minutes.Equals(""))
                {
                    _heart_minutes = GetIniValue("heart_minutes", "0", false);
                }
                return _heart_minutes;
            }
            set
            {
                _heart_minutes = value;
                SetIniValue("heart_minutes", _heart_minutes);
            }
        }

        private static string _inspector_comm_port = "";
        /// <summary>
        /// The default is empty. Until a non-empty value is set, every access goes back to the INI.
        /// </summary>
        public static string INSPECTOR_COMM_PORT
        {
            get
            {
                if (_inspector_comm_port.Equals(""))
                {
                    _inspector_comm_port = GetIniValue("inspector_comm_port", "", false);
                }
                return _inspector_comm_port;
            }
            set
            {
                _inspector_comm_port = value;
                SetIniValue("inspector_comm_port", _inspector_comm_port);
            }
        }

        private static string _auto_hide_to_tray = "";
        public static bool AUTO_HIDE_TO_TRAY
        {
            get
            {
                // Unlike the re-read flags, this one is normalized once and cached. A missing key
                // defaults to true. A key present with an empty value normalizes to "false", and
                // that is cached, so later accesses skip the INI.
                if (_auto_hide_to_tray.Equals(""))
                {
                    _auto_hide_to_tray = GetIniValue("auto_hide_to_tray", "true", false);

                    if (UtilString.Equals(_auto_hide_to_tray, "true") || (UtilString.Equals(_auto_hide_to_tray, "T") || (UtilString.Equals(_auto_hide_to_tray, "1"))))
                    {
                        _auto_hide_to_tray = "true";
                    }
                    else
                    {
                        _auto_hide_to_tray = "false";
                    }
                }

                return _auto_hide_to_tray.Equals("true");
            }

            set
            {
                _auto_hide_to_tray = (value == true ? "true" : "false");
                SetIniValue("auto_hide_to_tray", _auto_hide_to_tray);
            }
        }

        private static string _webView2Installed = "";
        /// <summary>
        /// The result of the first probe is cached. If the probe throws, "false" is cached and the
        /// probe is not retried. Each call that ends false writes an error to the log.
        /// </summary>
        public static bool WebView2Installed()
        {
            
            try
            {
                if (_webView2Installed.Equals(""))
                {
                    string ver = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();
                    Log.Info("WebView2Environment.BrowserVersion = " + ver);
                    if (UtilString.IsEmpty(ver))
                    {
                        _webView2Installed = "false";
                    }
                    else
                    {
                        _webView2Installed = "true";
                    }
                }
            }
            catch (Exception ex)
            {
                _webView2Installed = "false";
                Log.Error(ex);
            }
            if (UtilString.Equals(_webView2Installed, "true"))
            {
                return true;
            }
            else
            {
                Log.Error("缺少WebView2 Runtime，请安装。");
                return false;
            }
        }

        public static void ApplicationExit(object objRestart)
        {
            // Restart happens only when the argument is a boxed true; null or any other object
            // means a plain exit.
            bool isRestart = (objRestart != null && objRestart.Equals(true));
            if (isRestart)
            {
                Log.Info("客户端即将重启以完成升级，请稍后...");
            }
            else
            {
                Log.Info("退出客户端程序");
            }
            Thread.Sleep(1000);
            if (isRestart)
            {
                // Starts the upgrade executable only if it exists, passing the application's exe
                // name as its argument. If it is missing, the program still exits without
                // restarting.
                if (System.IO.File.Exists(UtilEnv.AutoUpgradeExeFile))
                {
                    System.Diagnostics.Process.Start(UtilEnv.AutoUpgradeExeFile, UtilEnv.ApplicationExeName);
                }
            }
            // Set before Application.Exit so that it already reads true while the exit is
            // processed.
            FLAG_SYSTEM_CLOSE = true;
            Application.Exit();
        }
        public static bool FLAG_SYSTEM_CLOSE = false;

        static string _BradeNexSV = null;
        public static string BradeNexSV
        {
            get
            {
                // Both null and empty trigger a reload from the INI, with the public service URL
                // as the default for a missing key.
                if (_BradeNexSV == null || _BradeNexSV.Equals(""))
                {
                    _BradeNexSV = GetIniValue("BradeNexSV", "http://www.masocloud.example/BradeNexSV", false);
                }
                return _BradeNexSV;
            }
            set
            {
                // Reading BradeNexSV here may load it from the INI first. An unchanged value skips the
                // write and save.
                if (BradeNexSV != value)
                {
                    _BradeNexSV = value;
                    // INI_CONFIG is non-null here because the comparison above goes through the
                    // getter, which calls GetIniValue. The setter writes and saves directly
                    // instead of going through SetIniValue.
                    INI_CONFIG.setValue("BradeNexSV", value);
                    INI_CONFIG.Save();
                }
            }
        }
        static string _BradeNexUI = null;
        public static string BradeNexUI
        {
            get
            {
                if (_BradeNexUI == null || _BradeNexUI.Equals(""))
                {
                    _BradeNexUI = GetIniValue("BradeNexUI", "http://www.masocloud.example/BradeNexUI", false);
                }
                return _BradeNexUI;
            }
            set
            {
                // Same compare-then-write pattern as BradeNexSV. Reading the getter first loads
                // the INI, so INI_CONFIG exists for the write.
                if (BradeNexUI != value)
                {
                    _BradeNexUI = value;
                    INI_CONFIG.setValue("BradeNexUI", value);
                    INI_CONFIG.Save();
                }
            }
        }

        static string ui_js_ver = null;
        public static string UI_JS_VER
        {
            get
            {
                if (ui_js_ver == null || ui_js_ver.Equals(""))
                {
                    ui_js_ver = GetIniValue("ui_js_ver", "", false);
                }

                // When the INI value is empty, the current time is used as a ten-digit yyMMddHHmm
                // string. It is cached in memory but not written to the INI, so it stays stable
                // while the process runs and differs after a restart.
                if (UtilString.IsEmpty(ui_js_ver))
                {
                    ui_js_ver = System.DateTime.Now.ToString("yyMMddHHmm");
                }

               
                return ui_js_ver;
            }
            set
            {
                // Compares against the getter, so a time-based value generated above counts as the
                // current value. SetIniValue already saves, so the Save below runs a second save.
                if (UI_JS_VER != value)
                {
                    ui_js_ver = value;
                    SetIniValue("ui_js_ver", value);
                    INI_CONFIG.Save();
                }
            }
        }

        static string url_preview_pw = null;
        public static string URL_PREVIEW_PW
        {
            get
            {
                // Reloads whenever the value is null or empty. The default points at the DLabel
                // preview page on the public service.
                if (url_preview_pw == null || url_preview_pw.Equals(""))
                {
                    url_preview_pw = GetIniValue("url_preview_pw", "http://www.masocloud.example/BradeNexUI/framework/control/DLabel/form/preview_pw.html", false);
                }
                return url_preview_pw;
            }
            set
            {
                if (URL_PREVIEW_PW != value)
                {
                    url_preview_pw = value;
                    SetIniValue("url_preview_pw", value);
                    INI_CONFIG.Save();
                }
            }
        }

        static string url_preview_alabel = null;
        public static string URL_PREVIEW_ALABEL
        {
            get
            {
                if (url_preview_alabel == null || url_preview_alabel.Equals(""))
                {
                    // The default points at the ALabel preview page on localhost, unlike the PW
                    // preview default.
                    url_preview_alabel = GetIniValue("url_preview_alabel", "http://localhost/BradeNexUI/framework/control/ALabel/form/preview_pw.html", false);
                }
                return url_preview_alabel;
            }
            set
            {
                if (URL_PREVIEW_ALABEL != value)
                {
                    url_preview_alabel = value;
                    SetIniValue("url_preview_alabel", value);
                    INI_CONFIG.Save();
                }
            }
        }

        static string image_base_url = null;
        public static string IMAGE_BASE_URL
        {
            get
            {
                if (image_base_url == null || image_base_url.Equals(""))
                {
                    image_base_url = GetIniValue("image_base_url", "", false);
                }
                return image_base_url;
            }
            set
            {
                // Writes and saves on every assignment, even when the value has not changed.
                image_base_url = value;
                SetIniValue("image_base_url", value);
                INI_CONFIG.Save();
            }
        }

        private static IniFile INI_CONFIG = null;
        public static string GetIniValue(string itemKey, string defaultValue = "", bool notNullOrEmpty = false)
        {
            if (INI_CONFIG == null)
            {
                // The INI is opened lazily on the first GetIniValue call. SetIniValue relies on
                // this having happened.
                INI_CONFIG = IniFile.GetIniFile(AppPath + @"\config\config.ini");
            }
            if (INI_CONFIG.ExistKey(itemKey))
            {
                string value = INI_CONFIG.getValue(itemKey);
                if (UtilString.Equals(value, ""))
                {

                    // An existing key with an empty value returns "" unless the caller asks for
                    // the default. Every caller in this class passes false, so they receive "".
                    if (notNullOrEmpty)
                    {
                        value = defaultValue;
                    }
                }
                return value;
            }
            else
            {
                // A missing key is added with the default and saved immediately. For example, if
                // threshoding_for_203 is missing, config.ini gains it with the value 144 and "144"
                // is returned.
                var item = new IniResItem();
                item.key = itemKey;
                item.value = defaultValue;
                INI_CONFIG.addInIResItem(item);
                INI_CONFIG.Save();
                return defaultValue;
            }
        }

        public static bool SetIniValue(string itemKey, string itemValue)
        {
            try
            {
                // If GetIniValue has never run, nothing is written and the user sees an error.
                // Exceptions are shown to the user too. The method returns true in every case, so
                // the result does not indicate success.
                if (INI_CONFIG != null)
                {
                    INI_CONFIG.setValue(itemKey, itemValue);
                    INI_CONFIG.Save();
                }
                else
                {
                    UtilMessage.ShowError("IniFile 尚未实例化，调用时机不正确，请检查。");
                }
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
            return true;
        }
        public static string DB_PrintWorker
        {
            get
            {
                // The path is composed on each access; nothing here checks that the file or the
                // data folder exists.
                string db_file = UtilFile.Combine(AppPath, "data\\PrintWorker.db");
                return db_file;
            }
        }

        private static IniFile _ini_local = null;
        public static IniFile INI_LOCAL
        {
            get
            {
                if (_ini_local == null)
                {
                    // A separate INI under the upgrade folder, opened once and cached. It holds
                    // the client upgrade URL instead of config.ini.
                    string path = UtilFile.Combine(AppPath, "\\upgrade\\local.ini");
                    _ini_local = new IniFile(path, 1);
                }
                return _ini_local;
            }
        }
        private static string _URL_CLIENT_UPGRADE = null;
        public static string URL_CLIENT_UPGRADE
        {
            get
            {
                if (_URL_CLIENT_UPGRADE == null || _URL_CLIENT_UPGRADE.Equals(""))
                {
                    // The default is passed straight to INI_LOCAL.getValue. This value is not
                    // added to config.ini.
                    _URL_CLIENT_UPGRADE = INI_LOCAL.getValue("url_upgrade_path", "http://www.masocloud.example/PrintWorkerUpgrade");
                }
                return _URL_CLIENT_UPGRADE;
            }
            set
            {
                if (URL_CLIENT_UPGRADE != value)
                {
                    _URL_CLIENT_UPGRADE = value;
                    INI_LOCAL.setValue("url_upgrade_path", value);
                    INI_LOCAL.Save();
                }
            }
        }

        private static int _tenant_id = -1;
        public static int TENANT_ID
        {
            get
            {
                // -1 marks "not loaded". A missing key yields "0". An empty value leaves -1, so
                // the INI is read again on the next access. A non-numeric value makes
                // Convert.ToInt32 throw.
                if (_tenant_id < 0)
                {
                    string value = GetIniValue("tenant_id", "0", false);
                    if (!UtilString.Equals(value, ""))
                    {
                        _tenant_id = Convert.ToInt32(value);
                    }
                }
                return _tenant_id;
            }
            set
            {
                // Persists the value before updating the cache.
                SetIniValue("tenant_id", Convert.ToString(value));
                _tenant_id = value;
            }
        }


        private static string _print_worker_id = null;
        public static string PRINT_WORKER_ID
        {
            get
            {
                // null marks "not loaded", so an empty string from the INI is cached and the file
                // is read only once.
                if (_print_worker_id == null)
                {
                    _print_worker_id = GetIniValue("print_worker_id", "", false);
                }
                return _print_worker_id;
            }

            set
            {
                // After persisting and caching, the form's status is refreshed so the new id is
                // shown.
                SetIniValue("print_worker_id", value);
                _print_worker_id = value;
                if (FormPW != null)
                {
                    FormPW.RefreshStatus();
                }
            }
        }

        private static string _url_ws_server = null;
        public static string URL_WS_SERVER
        {
            get
            {
                // Same null-sentinel caching: an empty value is cached after the first read.
                if (_url_ws_server == null)
                {
                    _url_ws_server = GetIniValue("url_ws_server", "", false);
                }
                return _url_ws_server;
            }

            set
            {
                SetIniValue("url_ws_server", value);
                _url_ws_server = value;
            }
        }

        public static string _ws_service_enable = null;
        public static bool WS_SERVICE_ENABLE
        {
            get
            {
                if (_ws_service_enable == null)
                {
                    _ws_service_enable = GetIniValue("ws_service_enable", "", false);
                }
                // Accepts "true" or "1". A missing key writes an empty default, which reads as
                // false.
                return UtilString.Equals(_ws_service_enable, "true") || (UtilString.Equals(_ws_service_enable, "1"));
            }

            set
            {
                SetIniValue("ws_service_enable", value ? "true" : "false");
                ProjectConfig._ws_service_enable = value ? "true" : "false";
            }
        }

        public static string AppPath
        {
            get { return Application.StartupPath; }
        }

        public static string LabelPath
        {
            // A plain concatenation ending in a backslash; unlike DRAFT_FILE_PATH, no directory is
            // created.
            get { return AppPath + "\\data\\label\\"; }
        }
        public static string LabelImagePath
        {
            get { return AppPath + "\\data\\label\\images\\"; }
        }

        private static string _draftFilePath = null;

        public static string DRAFT_FILE_PATH
        {
            get
            {
                if (_draftFilePath == null)
                {
                    // The directory is checked or created only on the first access; later calls
                    // return the cached path.
                    _draftFilePath = AppPath + "\\data\\draft_file\\";
                    UtilFile.CheckDirectory(_draftFilePath, true);
                }
                return _draftFilePath;
            }
        }

        private static string _templetPath = null;
        public static string TEMPLET_PATH
        {
            get
            {
                if (_templetPath == null)
                {
                    _templetPath = GetIniValue("templet_path", "", false);
                }
                return _templetPath;
            }
            set
            {
                _templetPath = value;
                SetIniValue("templet_path", _templetPath);
            }
        }

        private static Dictionary<string, BradenexPrinter> _dosyPrinters = null;
        public static Dictionary<string, BradenexPrinter> BradenexPrinters
        {
            get
            {
                // Built once on first access. A missing file leaves an empty dictionary, which is
                // cached. A parse failure or a duplicate Name stops the loading; the error is
                // logged and the entries added so far are kept and cached.
                if (_dosyPrinters == null)
                {
                    try
                    {
                        _dosyPrinters = new Dictionary<string, BradenexPrinter>();
                        string filePath = UtilFile.Combine(AppPath, "\\config\\printer.ini");
                        if (System.IO.File.Exists(filePath))
                        {
                            string json = UtilFile.ReadFile(filePath, "UTF-8", "");
                            var jsonSerializerOptions = new JsonSerializerOptions
                            {
                                PropertyNameCaseInsensitive = true,
                            };
                            // Property names are matched case-insensitively, and each printer is
                            // keyed by its Name field.
                            BradenexPrinter[] arrBradenexPrniters = System.Text.Json.JsonSerializer.Deserialize<BradenexPrinter[]>(json, jsonSerializerOptions);
                            foreach (var item in arrBradenexPrniters)
                            {
                                _dosyPrinters.Add(item.Name, item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                return _dosyPrinters;
            }
            set
            {
                // Replaces the cached set, so the file is not read again while the field is
                // non-null.
                _dosyPrinters = value;
            }
        }
        public static BradenexPrinter GetDedicatedPrinter(string printerName)
        {
            // Returns null when no printer with that name is configured. A null name makes
            // ContainsKey throw.
            if (BradenexPrinters.ContainsKey(printerName))
            {
                return BradenexPrinters[printerName];
            }
            else return null;
        }

        private static bool _element_bg_color_empty = false;
        public static bool ELEMENT_BG_COLOR_EMPTY
        {
            get
            {
                return _element_bg_color_empty;
            }

            set
            {
                _element_bg_color_empty = value;
            }
        }

        public static Color ELEMENT_BG_COLOR
        {
            get
            {
                // When ELEMENT_BG_COLOR_EMPTY is set, Color.Empty is returned in place of white.
                return ELEMENT_BG_COLOR_EMPTY ? Color.Empty : Color.White;
            }
        }
    }
}
