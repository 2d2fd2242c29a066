/*
 * Exposes HTTP endpoints under /Common that a web page calls to read and change this print
 * client's settings, which are held as shared statics in ProjectConfig. Each handler reads request
 * parameters with Para or ParaInt and writes response fields with Ok. Most handlers also log any
 * exception and report it through Err. Several handlers act beyond the response. Upgrade handling
 * may restart the application or start an exit thread. Changing connection parameters restarts the
 * WebSocket service. Registering a printer rewrites config\printer.ini, creates data folders and
 * clears the shared printer list.
 */
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BradeNex.Framework.Http;
using System.Management;
using BradeNex.Framework.Entity;
using PrintWorker.Cloud;
using System.Threading;
using Dalreza.Config;
using System.Runtime.InteropServices;
using WebSocket4Net;
using System.Text.Json;

namespace PrintWorker.Controller
{
    [RestController("/Common")]
    public class Common : HttpServletBase
    {
        /// <summary>
        /// Binding to the Win32 computer-name call. The caller passes a buffer and its capacity in
        /// lpnSize, and the function writes the name and updates the size.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetComputerNameEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetComputerNameEx(COMPUTER_NAME_FORMAT NameType, [Out] StringBuilder lpBuffer, ref uint lpnSize);

        /// <summary>
        /// 获取用户ID
        /// </summary>
        [RequestMapping("/GetUserId")]
        public void GetUserId()
        {
            string userId = "";
            // The language defaults to zh-CN and is applied before the id lookup, so it still
            // takes effect if the lookup throws.
            string lang = base.Para("lang", "zh-CN");
            try
            {
                LangPack.LANG = lang;
                // A stored userId is read from the ini file only under this flag. When the flag is
                // off, or the stored value is empty, the MAC address is used instead.
                if (ProjectConfig.IS_DAVID_PC)
                {
                    userId = ProjectConfig.GetIniValue("userId", "", false);
                }
                if (UtilString.IsEmpty(userId))
                {
                    userId = UtilSecurity.GetMacAddress();
                }
                // The id and the program version are returned together in one response.
                this.Ok("userId", userId);
                this.Ok("version", ProjectConfig.VERSION);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }
        /// <summary>
        /// 设置用户ID
        /// </summary>
        [RequestMapping("/SetUserId")]
        public void SetUserId()
        {
            try
            {
                // An omitted or empty userId is replaced by the MAC address before it is stored
                // and echoed back.
                string userId = this.Para("userId", "");
                if (UtilString.IsEmpty(userId))
                {
                    userId = UtilSecurity.GetMacAddress();
                }
                ProjectConfig.SetIniValue("userId", userId);
                this.Ok("userId", userId);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        [RequestMapping("/SetLang")]
        public void SetLang()
        {
            string lang = this.Para("lang", "zh-CN");
            try
            {
                LangPack.LANG = lang;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        [RequestMapping("/Get_DEVICE_DIGEST")]
        public void Get_DEVICE_DIGEST()
        {
            try
            {
                // Returns the license device digest together with the machine name reported by the
                // runtime.
                this.Ok("device_digest", License.DEVICE_DIGEST);
                this.Ok("machine_name", System.Environment.MachineName);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// 取得本机MAC地址
        /// </summary>
        [RequestMapping("/getMacAddress")]
        public void GetMacAddress()
        {
            try
            {
                string mac = UtilSecurity.GetMacAddress();
                Log.Info("MAC_ADDRESS: " + mac);
                this.Ok("macAddress", mac);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// 设置升级包的路径
        /// </summary>
        [RequestMapping("/SetUpgrade")]
        public void SetUpgrade()
        {
            // When IS_LAND is set the handler returns at once, without writing any response field.
            if (ProjectConfig.IS_LAND) return;
            int tenantId = this.ParaInt("tenantId", 0);// 用户编号
            string version = base.Para("version", "");// 客户端程序发布版本
            string urlUpgradePath = this.Para("urlUpgradePath", "");
            string BradeNexSV = this.Para("BradeNexSV", "");
            string BradeNexUI = this.Para("BradeNexUI", "");
            string urlPreviewPW = this.Para("urlPreviewPW", "");
            string imageBaseUrl = this.Para("imageBaseUrl", "");
            string jsVer = this.Para("jsVer", ""); // JS静态资源版本
            try
            {
                // Every URL setting is overwritten with the request value, empty strings included,
                // before the version is compared.
                ProjectConfig.URL_CLIENT_UPGRADE = urlUpgradePath;
                // The previous UI base URL is kept so that a change of site can be detected after
                // the new values are stored.
                string OLD_UI_URL = ProjectConfig.BradeNexUI;
                string OLD_UI_JS_VER = ProjectConfig.UI_JS_VER;
                ProjectConfig.BradeNexSV = BradeNexSV;
                ProjectConfig.BradeNexUI = BradeNexUI;
                ProjectConfig.UI_JS_VER = jsVer;

                ProjectConfig.URL_PREVIEW_PW = urlPreviewPW;
                // The ALabel preview URL is derived from the new UI base by appending a fixed
                // path. For example, a base X gives
                // X/framework/control/ALabel/form/preview_pw.html.
                ProjectConfig.URL_PREVIEW_ALABEL = BradeNexUI + "/framework/control/ALabel/form/preview_pw.html";
                ProjectConfig.IMAGE_BASE_URL = imageBaseUrl;
                Log.Info("登录到网站：" + BradeNexUI);
                // 检查升级
                if (UtilString.Equals(ProjectConfig.VERSION, version))
                {
                    // With the same version no upgrade is reported. If the UI base URL changed,
                    // FLAG_SYSTEM_CLOSE is set and the application restarts.
                    this.Ok("upgrade", false);
                    if (!UtilString.Equals(ProjectConfig.BradeNexUI, OLD_UI_URL))
                    {
                        ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                        Application.Restart();
                    }
                }
                else
                {
                    // The versions differ. Cloud builds ask the user first, while other builds
                    // upgrade only when the auto-upgrade executable is present.
                    if (ProjectConfig.IS_CLOUD)
                    {
                        // 判断上次用户不想升级的版本，如果新发布的一样了，说明用户还是不想升级，
                        bool IsTipNewVersion = true;
                        // NoNewVesionTips holds the last version the user declined, and the prompt
                        // is skipped only when it equals the offered version. For example,
                        // declining 2.1 and then being offered 2.1 shows no prompt, but an offer
                        // of 2.2 prompts again.
                        string oldVersion = CloudConfig.GetAppConfig("NoNewVesionTips");
                        if (oldVersion != null)
                        {
                            if (oldVersion != version)
                            {
                                IsTipNewVersion = true;
                            }
                            else
                            {
                                IsTipNewVersion = false;
                            }
                        }
                        else
                        {
                            IsTipNewVersion = true;
                        }
                        if (IsTipNewVersion)
                        {

                            DialogResult dr = MessageBox.Show("发现新版本程序【" + version + "】，需要更新吗？", "提示信息", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            // Declining records this version and returns without writing any
                            // response field.
                            if (dr != DialogResult.Yes)
                            {
                                CloudConfig.UpdateAppConfig("NoNewVesionTips", version);
                                return;
                            }
                            // Accepting reports upgrade=true and runs ApplicationExit on a new
                            // thread with argument true, so this handler returns without waiting
                            // for it.
                            this.Ok("upgrade", true);

                            Thread upgradeThread = new Thread(ProjectConfig.ApplicationExit);
                            upgradeThread.Start(true);
                        }
                    }
                    else
                    {
                        // Outside the cloud build, whether to upgrade depends only on the
                        // auto-upgrade executable existing on disk.
                        if (System.IO.File.Exists(UtilEnv.AutoUpgradeExeFile))
                        {
                            this.Ok("upgrade", true);

                            Thread upgradeThread = new Thread(ProjectConfig.ApplicationExit);
                            upgradeThread.Start(true);
                        }
                        else
                        {
                            Log.Info("没有AutoUpgrade.exe文件，不自动升级");
                            this.Ok("upgrade", false);

                            // Without the upgrader, a changed UI URL still triggers the same
                            // restart as in the same-version case.
                            if (!UtilString.Equals(ProjectConfig.BradeNexUI, OLD_UI_URL))
                            {
                                ProjectConfig.FLAG_SYSTEM_CLOSE = true;
                                Application.Restart();
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// 升级客户端程序
        /// </summary>
        [RequestMapping("/ExecUpgrade")]
        public void ExecUpgrade()
        {
            this.Ok("result", "尚未实现");
        }
        /// <summary>
        /// 取得版本号
        /// </summary>
        [RequestMapping("/GetVersion")]
        public void GetVersion()
        {
            // Reports the configured release version alongside the assembly's product version.
            this.Ok("releaseVersion", ProjectConfig.VERSION);
            this.Ok("productVersion", System.Windows.Forms.Application.ProductVersion);
        }

        /// <summary>
        /// 设置WebSocket连接参数
        /// </summary>
        [RequestMapping("/SetWebSocketPara")]
        public void SetWebSocketPara()
        {
            int tenantId = this.ParaInt("tenantId", 0);// 用户编号
            string printWorkerId = this.Para("printWorkerId", "");// 打印WORKER编号
            string urlServer = this.Para("urlServer", "");// 接入访问路径
            try
            {
                // The WebSocket service is restarted only when the tenant, the worker id or the
                // server URL actually changed. Repeated calls with identical values leave the
                // service as it is.
                if (tenantId != ProjectConfig.TENANT_ID || !UtilString.Equals(ProjectConfig.PRINT_WORKER_ID, printWorkerId) || !UtilString.Equals(ProjectConfig.URL_WS_SERVER, urlServer))
                {
                    ProjectConfig.TENANT_ID = tenantId;
                    ProjectConfig.PRINT_WORKER_ID = printWorkerId;
                    ProjectConfig.URL_WS_SERVER = urlServer;

                    WebSocketService.ReStart();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// 取得打印机是否离线
        /// </summary>
        [RequestMapping("/GetPrinterIsOffline")]
        public void GetPrinterIsOffline()
        {
            string printerName = this.Para("printerName", "");
            bool isOffline = false;
            // Non-Windows platforms query the CUPS printer-state instead of WMI.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // CUPS：停用的队列（cupsdisable，printer-state 5）照收任务却不送往打印机，即 Windows 的“脱机使用打印机”（WorkOffline）
                this.Ok("isOffline", Printer.UtilPrinterDriver.GetCupsOption(printerName, "printer-state") == "5");
                return;
            }

            // Backslashes and single quotes are escaped for the WQL string literal, and null
            // becomes empty. For example, \\srv\Lab's becomes \\\\srv\\Lab\'s.
            string escapedName = (printerName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            string strSql = string.Format("SELECT * from Win32_Printer where Name='{0}'", escapedName);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(strSql);
            ManagementObjectCollection moc = searcher.Get();
            // If several printers match, the last one's WorkOffline value wins. If none match,
            // isOffline stays false.
            foreach (ManagementObject mo in moc)
            {
                isOffline = (bool)mo.Properties["WorkOffline"].Value;
            }
            this.Ok("isOffline", isOffline);
        }

        /// <summary>
        /// 注册签章机
        /// </summary>
        [RequestMapping("/RegisterPrinter")]
        public void RegisterPrinter()
        {
            string brand = this.Para("brand", "");
            string printerName = this.Para("printerName", "");
            string ip = this.Para("ip", "");
            int port = this.ParaInt("port", 0);
            string path = this.Para("path", "");
            string encryptedString = this.Para("code", "");


            string UrlCodeNative = "http://partner.printcloud.example/BradeNexSV/aups/api/print/pdf/decryptRSA";

            // The encrypted code is posted with the current tenant and worker id to the decrypt
            // endpoint. A result without ok=true rejects the registration before anything is
            // written.
            HashMap param = new HashMap();
            HashMap header = new HashMap();
            param.Add("tenantId", ProjectConfig.TENANT_ID);
            param.Add("printWorkerId", ProjectConfig.PRINT_WORKER_ID);
            param.Add("encryptedStr", encryptedString);
            HashMap result = UtilAjax.Post(UrlCodeNative, param);
            if (!result.GetBool("ok"))
            {
                this.Err("code不正确");
                return;
            }
            // The decrypted code becomes the printer's Model below.
            string code = result.GetString("code", "");// 用来标识某一类打印机


            // Every printer registered here is stored with Raw data format and image file type.
            BradenexPrinter printer = new BradenexPrinter();
            printer.Brand = brand;
            printer.Name = printerName;
            printer.Ip = ip;
            printer.Port = port;
            printer.DataFormat = "Raw";
            printer.FileType = "image";
            printer.Model = code;
            printer.Path = path;
            printer.EncryptedString = encryptedString;

            string appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Both directories sit under the roaming application-data folder, in a subfolder named
            // after the brand. The first one is returned to the caller as the image path.
            string configPath = Path.Combine(appDataPath, brand + "\\3b96bc7f-b515-409d-bd68-53c1bdae1dda\\09af68dc-f597-4bbb-bao0-c078f657c6bf");
            string hashPath = Path.Combine(appDataPath, brand + "\\3b96bc7f-b515-409d-bd68-53c1bdae1dda\\09af68dc-f597-4bbb-ba00-c078f657c6bf");
            printer.ImagePath = configPath;
            Dictionary<string, BradenexPrinter> printers = new Dictionary<string, BradenexPrinter>();
            // 读取已有的配置，如果存在，重写keys
            string PRINTERS_FILE = UtilFile.Combine(UtilEnv.ApplicationPath, "\\config\\printer.ini");
            // Existing entries are read with case-insensitive property names and keyed by Name.
            // Entries that are null or have no name are dropped, and a later duplicate name
            // overwrites an earlier one.
            if (File.Exists(PRINTERS_FILE))
            {
                string jsonArray = UtilFile.ReadFile(PRINTERS_FILE);
                var deserializeOptions = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                };
                BradenexPrinter[] exsitedPrinters = JsonSerializer.Deserialize<BradenexPrinter[]>(jsonArray, deserializeOptions);
                foreach (BradenexPrinter bradenexPrinter in exsitedPrinters)
                {
                    if (bradenexPrinter != null && bradenexPrinter.Name != null)
                    {
                        printers[bradenexPrinter.Name] = bradenexPrinter;
                    }
                }
            }

            // 重置该打印机的配置
            if (printers.ContainsKey(printerName))
            {
                // Removing and then adding replaces any earlier entry of the same name with this
                // registration.
                printers.Remove(printerName);
            }
            printers.Add(printerName, printer);

            // 重写printer.ini文件
            StringBuilder printersJsonString = new StringBuilder();

            // The dictionary values are copied into an array, so the file is written as a JSON
            // array, the same shape that is read above.
            BradenexPrinter[] bradenexPrinters = new BradenexPrinter[printers.Keys.Count];
            int idx = 0;
            foreach (string key in printers.Keys)
            {
                bradenexPrinters[idx] = printers[key];
                idx++;
            }
            string json = JsonSerializer.Serialize(bradenexPrinters);
            UtilFile.WriteFile(PRINTERS_FILE, json);
            // Both directories are created after the ini file is written. The first one is then
            // marked Hidden while its other attributes are kept.
            UtilFile.CheckDirectory(configPath, true);
            UtilFile.CheckDirectory(hashPath, true);
            // 增加隐藏标识
            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(configPath);
            System.IO.File.SetAttributes(configPath, System.IO.FileAttributes.Hidden | attributes);
            // After the response, the shared printer list is set to null, so it no longer holds
            // the entries from before this registration.
            this.Ok("imageFilePath", configPath);
            // 刷新
            ProjectConfig.BradenexPrinters = null;
        }

        /// <summary>
        /// Values of the Win32 COMPUTER_NAME_FORMAT enumeration, passed as NameType to
        /// GetComputerNameEx.
        /// </summary>
        private enum COMPUTER_NAME_FORMAT : int
        {
            ComputerNameNetBIOS = 0,
            ComputerNameDnsHostname = 1,
            ComputerNameDnsDomain = 2,
            ComputerNameDnsFullyQualified = 3,
            ComputerNamePhysicalNetBIOS = 4,
            ComputerNamePhysicalDnsHostname = 5,
            ComputerNamePhysicalDnsDomain = 6,
            ComputerNamePhysicalDnsFullyQualified = 7,
        }
    }
}
