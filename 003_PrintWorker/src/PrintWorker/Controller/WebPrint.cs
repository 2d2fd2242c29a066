/*
 * Exposes the print workstation's HTTP endpoints under the WebPrint route. They list printers, USB
 * devices and fonts, and show a printer-settings dialog. They also take label print requests for
 * the built-in DLabel and H5A formats and for the BarTender, NiceLabel and CodeSoft engines. Every
 * handler reads request values through the base class's Para/ParaBool/ParaInt helpers (or an
 * EntityRequest) and writes results with Ok under named keys. Print handlers either turn the
 * request into a job queued per printer name (PrinterMonitorFactory or the JobPool classes), or
 * answer directly with an image or PDF for special virtual printer names. Failures inside a
 * handler's try block are logged and passed to Err.
 */
using Dalreza.Config;
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Entity;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using BradeNex.Framework.WindowsApi;
using Bradenex.VLabel;
using PrintWorker.BarTender;
using PrintWorker.Config;
using PrintWorker.H5Print;
using PrintWorker.Job;
using PrintWorker.LabelSoftware;
using PrintWorker.PrintWorker;
using PrintWorker.Service;
using PrintWorker.Templet;
using PrintWorker.VLabel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace PrintWorker.Controller
{
    /// <summary>
    /// webprint 接口
    /// </summary>
    [RestController("/WebPrint")]
    public class WebPrint : HttpServletBase
    {
        #region windows查找指定窗体
        /// <summary>
        /// 指定windows绑定
        /// </summary>
        /// <param name="lpClassName"></param>
        /// <param name="lpWindowName"></param>
        /// <returns></returns>
        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// windows接口
        /// </summary>
        public class WindowWrapper : System.Windows.Forms.IWin32Window
        {
            /// <summary>
            /// Raw native window handle handed to ShowDialog as the dialog's owner; it may be
            /// IntPtr.Zero when no window was found.
            /// </summary>
            private IntPtr _hwnd;

            /// <summary>
            /// windows
            /// </summary>
            /// <param name="handle"></param>
            public WindowWrapper(IntPtr handle)
            {
                _hwnd = handle;
            }

            /// <summary>
            /// Implements IWin32Window.Handle, so any handle, including one from FindWindow, can be
            /// passed to WinForms as an owner window.
            /// </summary>
            public IntPtr Handle
            {
                get { return _hwnd; }
            }
        }
        #endregion

        #region 打印机设置（X86使用）
        /// <summary>
        /// 弹出指定窗口
        /// </summary>
        [RequestMapping("/ShowPrinterSettings")]
        public void ShowPrinterSettings()
        {
            try
            {
                // The title is used twice: to find the owning window and as the dialog's own
                // title.
                string title = Para("title", "");
                string printerName = Para("printerName", "");
                // FindWindow with a null class name matches a top-level window by caption alone.
                // It returns IntPtr.Zero when nothing matches, and that zero handle is also used
                // on non-NT platforms.
                IntPtr hWndOwerW = Environment.OSVersion.Platform == PlatformID.Win32NT ? FindWindow(null, title) : IntPtr.Zero; // 非 Windows 无 user32
                WindowWrapper iwndParentFormW = new WindowWrapper(hWndOwerW);
                // ShowDialog is modal, so the request thread blocks until the user closes the
                // dialog, and only then are Close and the true result reached.
                FormTopDialog frmTopDialog = new FormTopDialog(title, printerName);
                frmTopDialog.ShowDialog(iwndParentFormW);
                frmTopDialog.Close();
                Ok("result", true);
            }
            catch (Exception e)
            {
                // The false result is written before Err, so the caller gets result=false along
                // with the error details.
                Ok("result", false);
                Log.Error(e);
                Err(e);
            }
        }
        #endregion

        /// <summary>
        /// 获取驱动打印机列表
        /// </summary>
        [RequestMapping("/GetPrinterList")]
        public void GetPrinterList()
        {
            try
            {
                // Starts from the installed printers reported by UtilPrinter. The configured
                // font-driven printers and two virtual output targets are appended after them, so
                // installed names always come first.
                List<string> list = UtilPrinter.GetPrinters();
                //字体驱动打印
                foreach (BradenexPrinter item in ProjectConfig.BradenexPrinters.Values)
                {
                    // Only the names of the configured printers go into this list;
                    // GetPrinterListPro returns the full objects instead.
                    list.Add(item.Name);
                }
                // These two virtual printer names go last; print handlers elsewhere compare
                // printer names against ProjectConfig fields like these to route output away from
                // a physical device.
                list.Add(ProjectConfig.ValdalioPrintToImage);
                list.Add(ProjectConfig.ValdalioPrintToDesktop);
                Ok("printers", list);
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// 获取驱动打印机列表(DPI和附加打印机等信息）
        /// </summary>
        [RequestMapping("/GetPrinterListPro")]
        public void GetPrinterListPro()
        {
            // Builds a richer list than GetPrinterList. Each entry carries a data format and DPI,
            // and some virtual PDF printers are added depending on what is installed and on the
            // machine flag.
            List<BradenexPrinter> printers = new List<BradenexPrinter>();
            // Querying DPI sets PrinterName on a PrintDocument for each printer, so callers must
            // ask for it with withDPI.
            bool withDPI = ParaBool("withDPI", false);
            
            try
            {
                PrintDocument p = new PrintDocument();
                // DPIX is shared across loop iterations. With withDPI false it stays -1 for every
                // installed printer. With withDPI true each iteration either overwrites it or sets
                // it to 600 in the catch, so no stale value carries over.
                float DPIX = -1;

                // hasPDF24 becomes true when either the Microsoft PDF printer name or a printer
                // named exactly "PDF24" is installed. It controls whether ALWAYS_PRINT_TO_PDF is
                // offered.
                bool hasPDF24 = false;
                // Starts true and turns false only if a printer named ValdalioPrintToPDF is
                // already installed. This keeps that name from appearing twice in the result.
                bool append_microsoft_printer = true;

                List<string> list = UtilPrinter.GetPrinters();

                foreach (string pn in list) {
                    // Equals is ordinal and case-sensitive here, so a printer named "pdf24" does
                    // not count.
                    if (pn.Equals(ProjectConfig.MicrosoftPrintToPdf) || pn.Equals("PDF24")) {
                        hasPDF24 = true;
                    }
                    if (pn.Equals(ProjectConfig.ValdalioPrintToPDF)) {
                        append_microsoft_printer = false;
                    }
                    try
                    {
                        // Reads the X resolution of the default page settings after switching the
                        // document to this printer, for example 203 for a printer whose default
                        // resolution is 203×203.
                        if (withDPI)
                        {
                            p.PrinterSettings.PrinterName = pn;
                            DPIX = p.DefaultPageSettings.PrinterResolution.X;
                        }
                    }
                    catch (Exception)
                    {
                        // A printer whose settings cannot be read falls back to 600 DPI, the same
                        // value given to the virtual printers below.
                        DPIX = 600;
                    }
                    // Installed printers are all reported with DataFormat "Ripe".
                    printers.Add(new BradenexPrinter()
                    {
                        Name = pn,
                        DataFormat = "Ripe",
                        DPI = DPIX
                    });
                }

                //字体驱动打印
                foreach (var item in ProjectConfig.BradenexPrinters.Values)
                {
                    // Configured font-driven printers are added as stored, keeping whatever
                    // DataFormat and DPI their configuration holds.
                    printers.Add(item);
                }

                // The image and desktop virtual targets are always listed, each with a fixed 600
                // DPI.
                printers.Add(new BradenexPrinter()
                {
                    Name = ProjectConfig.ValdalioPrintToImage,
                    DataFormat = "Ripe",
                    DPI = 600
                });
                printers.Add(new BradenexPrinter()
                {
                    Name = ProjectConfig.ValdalioPrintToDesktop,
                    DataFormat = "Ripe",
                    DPI = 600
                });
                // Adds the built-in PDF target only when no installed printer already has that
                // name.
                if (append_microsoft_printer) {
                    printers.Add(new BradenexPrinter() {
                        Name = ProjectConfig.ValdalioPrintToPDF,
                        DataFormat = "Ripe",
                        DPI = 600
                    });
                }
                // The always-PDF target is offered only when an installed PDF printer was seen in
                // the loop above.
                if (hasPDF24) {
                    printers.Add(new BradenexPrinter() {
                        Name = ProjectConfig.ALWAYS_PRINT_TO_PDF,
                        DataFormat = "Ripe",
                        DPI = 600
                    });
                }
                // The PDFSharp-based target is listed only on machines where
                // ProjectConfig.IS_DEVELOPER_PC is set.
                if (ProjectConfig.IS_DEVELOPER_PC) {
                    printers.Add(new BradenexPrinter() {
                        Name = ProjectConfig.ValdalioPrintToPDFSharp,
                        DataFormat = "Ripe",
                        DPI = 600
                    });
                }

                // Order of the result: installed printers, configured printers, image, desktop,
                // then the optional PDF, always-PDF and PDFSharp entries.
                Ok("printers", printers);
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// 获取USB打印机列表
        /// </summary>
        [RequestMapping("/GetUSBPrinterList")]
        public void GetUSBPrinterList()
        {
            // The USB scan runs only while the shared cache is null. Later calls return the stored
            // list, including an empty one, without scanning again.
            if (Cloud.CloudConfig.usb_print_list == null)
            {
                Cloud.CloudConfig.usb_print_list = GetUSBPrinters();
            }
            Ok("printers", Cloud.CloudConfig.usb_print_list);
        }

        /// <summary>
        /// Finds USB printers by matching each configured VID/PID pair against both the raw USB
        /// device strings from UtilUsbDevice and the WMI PnP entities. The WMI names supply a
        /// friendlier model label. Any exception is logged and whatever was collected so far is
        /// returned, so callers never see an exception from here.
        /// </summary>
        public static List<BradenexPrinter> GetUSBPrinters()
        {
            List<BradenexPrinter> list = new List<BradenexPrinter>();
            try
            {
                List<string> lst = new List<string>();
                // Fills lst with one string per USB device; these strings become the printer names
                // returned to callers.
                UtilUsbDevice.GetAllUsbDevice(ref lst);
                // Each Hashtable in PRINTER_VID_PID supplies one "VID" and one "PID" entry
                // describing a printer to look for.
                List<Hashtable> ht_lst = Cloud.CloudConfig.PRINTER_VID_PID;
                var all_devices = UtilWMIHelper.UsbHelper.AllUsbDevices;
                // When WMI yields no device array, nothing is matched and an empty list is
                // returned.
                if (all_devices != null)
                {
                    foreach (var ht in ht_lst)
                    {
                        // These are unboxing casts, so the Hashtable values must be boxed UInt16.
                        // Any other numeric type throws InvalidCastException, which ends the scan
                        // through the outer catch.
                        var vender = (UInt16)(ht["VID"]);
                        var product = (UInt16)(ht["PID"]);
                        // Formats as four uppercase hex digits, for example 4660 becomes "1234".
                        // Both sides are lowercased before the substring test below.
                        var vid = string.Format("{0:X4}", vender);
                        var pid = string.Format("{0:X4}", product);

                        List<UtilWMIHelper.PnPEntityInfo> pnp_list = new List<UtilWMIHelper.PnPEntityInfo>();
                        Dictionary<string, string> add_pnp_ids = new Dictionary<string, string>();
                        // Collects the WMI devices whose numeric vendor and product IDs equal the
                        // configured pair.
                        for (var i = 0; i < all_devices.Length; i++)
                        {
                            if (all_devices[i].VendorID == vender && all_devices[i].ProductID == product)
                            {
                                pnp_list.Add(all_devices[i]);
                            }
                        }
                        // Builds a map from the last backslash-separated segment of each matching
                        // PNPDeviceID, lowercased, to its WMI name. For example
                        // "USB\VID_1234&PID_5678\AB12" gives the key "ab12". Two devices with the
                        // same final segment make Dictionary.Add throw, which aborts the whole
                        // scan.
                        if (pnp_list.Count > 0)
                        {
                            foreach (var item in pnp_list)
                            {
                                add_pnp_ids.Add(item.PNPDeviceID.Substring(item.PNPDeviceID.LastIndexOf("\\") + 1).ToLower(), item.Name);
                            }
                        }

                        //遍历所有USB端口设备
                        foreach (string str in lst)
                        {
                            // A device string counts as a match when it contains both the VID and
                            // PID hex text anywhere, ignoring case. This is a substring test, not
                            // a parse of the string.
                            if (str.ToLower().Contains(vid.ToLower()) && str.ToLower().Contains(pid.ToLower()))
                            {
                                string model = str;
                                // If the device string contains one of the PnP instance keys, the
                                // model becomes that WMI name plus the driverless-print marker;
                                // otherwise the raw device string is kept as the model.
                                foreach (var key in add_pnp_ids.Keys)
                                {
                                    if (str.ToLower().IndexOf(key) >= 0)
                                    {
                                        model = add_pnp_ids[key] + "【无驱动打印】";
                                        break;
                                    }
                                }
                                Debug.WriteLine(str);
                                // USB entries are marked with Brand "USBPrinter" and DataFormat
                                // "Ripe"; the name stays the full device string.
                                list.Add(new BradenexPrinter()
                                {
                                    Name = str,
                                    Brand = "USBPrinter",
                                    Model = model,
                                    DataFormat = "Ripe"
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the method still returns the list built so far.
                Log.Error(e);
            }
            // Entries are grouped by configured VID/PID pair, in PRINTER_VID_PID order. A device
            // matching two pairs would appear twice.
            return list;
        }

        /// <summary>
        /// 获取系统字体列表
        /// </summary>
        [RequestMapping("/GetFontList")]
        public void GetFontList()
        {
            try
            {
                // The count and the font list are written as separate keys in the same response.
                Ok("count", SysFont.Fonts.Count);
                Ok("fonts", SysFont.Fonts);
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// 打印DLabel标签
        /// </summary>
        [RequestMapping("/PrintDLabel")]
        public void PrintDLabel()
        {
            // Request options and their defaults: print true, reverse false, copies 1, and the
            // system default printer when printerName is missing.
            bool flagPrint = ParaBool("print", true);
            bool flagReverse = ParaBool("reverse", false);
            int copies = ParaInt("copies", 1);

            string printerName = Para("printerName", UtilPrinter.DefaultPrinterName);

            // When the license is invalid or expired, dtLastValid is stamped with the current time
            // before the origin check below runs.
            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                License.dtLastValid = DateTime.Now;
            }

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                string md5_origin = Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                // A non-empty md5Origin is checked with UtilBradenexLabel.CheckOrigin; success
                // stamps dtLastValid again. Either outcome, and a missing code, is only logged,
                // and execution continues to the print steps.
                if (!md5_origin.Equals(""))
                {
                    if (UtilBradenexLabel.CheckOrigin(md5_origin))
                    {
                        License.dtLastValid = DateTime.Now;
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }
                }
                else
                {
                    Log.Error("未收到接口授权码");
                }
            }
            try
            {
                Log.Info("收到打印请求");
                // The template is resolved from the whole request entity, so the template fields
                // must travel in the same request as the data.
                EntityRequest eRequest = GetEntiRequest();

                // The cast requires the pool to return a DLabel template; any other template type
                // throws InvalidCastException and is reported through Err.
                TempletDLabel templet = (TempletDLabel)TempletPool.GetTemplet(eRequest);

                //获取任务数据
                var data = ParaJsonElement("data");
                // A missing "data" value gives a default JsonElement whose ValueKind is Undefined.
                // The handler then replies with a hint instead of an error and creates no job.
                if (data.ValueKind == System.Text.Json.JsonValueKind.Undefined)
                {
                    Log.Error("缺少打印数据或数据格式不正确。");
                    
                    Ok("hint", "缺少打印数据或数据格式不正确。");
                    return;
                }

                //创建打印job
                JobDLabel job = new JobDLabel(printerName, templet, data)
                {
                    FLAG_PRINT = flagPrint,
                    FLAG_REVERSE = flagReverse,
                    Copies = copies,
                    PageMarginLeft = ParaFloat("marginLeft", -1314159f),
                    PageMarginTop = ParaFloat("marginTop", -1314159f),
                    Rotate = ParaInt("rotate", -1314159)
                };

                //将此job加入任务缓存池
                PrinterMonitorFactory.AddPrintTask(printerName, job, false);
                // Job creation is reported only in the log; the response carries no job id for
                // this endpoint.
                Log.Info("标签打印任务（job_id = " + job.Id.ToString() + "）创建成功");
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// 打印DLabel标签
        /// 当dataFormat为Raw时使用自带的DLabel模板打印驱动格式数据（无字体库）
        /// </summary>
        [RequestMapping("/PrintDLabelRaw")]
        public void PrintDLabelRaw()
        {
            bool flagPrint = ParaBool("print", true);
            bool flagReverse = ParaBool("reverse", false);
            int copies = ParaInt("copies", 1);
            string printerName = Para("printerName", UtilPrinter.DefaultPrinterName);
            string data_format = Para("dataFormat", "DLabel");

            EntityRequest eRequest = GetEntiRequest();

            // Data is read from the same EntityRequest that is passed to the template pool and the
            // ripe-data service below.
            var data = eRequest.GetJsonElement("data");

            // Looks up a configured printer for this name. Only a configured printer whose
            // DataFormat is "Raw" gets the incoming data queued as it is.
            BradenexPrinter dp = ProjectConfig.GetDedicatedPrinter(printerName);

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                License.dtLastValid = DateTime.Now;
            }

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                string md5_origin = Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                if (!md5_origin.Equals(""))
                {
                    if (UtilBradenexLabel.CheckOrigin(md5_origin))
                    {
                        License.dtLastValid = DateTime.Now;
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }
                }
                else
                {
                    Log.Error("未收到接口授权码");
                }
            }
            try
            {
                Log.Info("收到打印请求");
                //初始化打印模板
                TempletDLabel templet = (TempletDLabel)TempletPool.GetTemplet(eRequest);
                // This acknowledgement is written right after the template is resolved, before any
                // job exists.
                Ok("cacheTemplet", "模板缓存成功");
                // Two paths. A configured printer with DataFormat "Raw" gets a job built from the
                // request data at once. Every other printer, including names with no
                // configuration, first has the data converted by PrintApiService.GetRipeData, and
                // its job is built in the continuation.
                if (dp != null && UtilString.Equals(dp.DataFormat, "Raw"))
                {
                    //创建打印job
                    JobDLabel job = new JobDLabel(printerName, templet, data)
                    {
                        FLAG_PRINT = flagPrint,
                        FLAG_REVERSE = flagReverse,
                        Copies = copies,
                        PageMarginLeft = ParaFloat("marginLeft", -1314159f),
                        PageMarginTop = ParaFloat("marginTop", -1314159f),
                        Rotate = ParaInt("rotate", -1314159)
                    };

                    //将此job加入任务缓存池
                    PrinterMonitorFactory.AddPrintTask(printerName, job, false);
                    Log.Info("标签打印任务（job_id = " + job.Id.ToString() + "）创建成功");
                }
                else
                {
                    // GetRipeData runs asynchronously and the handler does not wait for it. The
                    // reply below is sent before the job exists, so any later failure shows up
                    // only in the log.
                    PrintApiService.GetRipeData(printerName, templet, data, copies, eRequest).ContinueWith(res =>
                    {
                        var dt_res = res.Result;
                        // An Undefined result from the conversion means no usable data; the
                        // continuation then logs and returns without queueing a job.
                        if (dt_res.ValueKind == System.Text.Json.JsonValueKind.Undefined)
                        {
                            Log.Error("缺少打印数据或数据格式不正确。");
                            return;
                        }

                        //创建打印job
                        JobDLabel job = new JobDLabel(printerName, templet, dt_res)
                        {
                            FLAG_PRINT = flagPrint,
                            FLAG_REVERSE = flagReverse,
                            Copies = copies,
                            PageMarginLeft = ParaFloat("marginLeft", -1314159f),
                            PageMarginTop = ParaFloat("marginTop", -1314159f),
                            Rotate = ParaInt("rotate", -1314159),
                        };

                        //将此job加入任务缓存池
                        PrinterMonitorFactory.AddPrintTask(printerName, job, false);
                        Log.Info("标签打印任务（job_id = " + job.Id.ToString() + "）创建成功");
                    });
                }
                // Sent on both paths, so the caller is told the request was received whether or
                // not queueing has finished.
                Ok("message", "打印工作站收到打印请求");
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// H5A标签打印
        /// </summary>
        [RequestMapping("/PrintALabel")]
        public void PrintALabel()
        {
            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                License.dtLastValid = DateTime.Now;
            }

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                string md5_origin = Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                if (!md5_origin.Equals(""))
                {
                    if (UtilBradenexLabel.CheckOrigin(md5_origin))
                    {
                        License.dtLastValid = DateTime.Now;
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }
                }
                else
                {
                    Log.Error("未收到接口授权码");
                }
            }
            try
            {
                Log.Info("收到打印请求");
                // The whole print description travels as one JSON string in the "message"
                // parameter; an empty string gets a hint and no print.
                string message = Para("message", "");

                if (message.Length == 0)
                {
                    Log.Error("缺少打印数据或数据格式不正确。");
                    
                    Ok("hint", "缺少打印数据或数据格式不正确。");
                    return;
                }
                // Malformed JSON makes JsonDocument.Parse throw, and the outer catch reports it
                // through Err.
                var doc = System.Text.Json.JsonDocument.Parse(message);
                var data = doc.RootElement;
                // GetProperty throws KeyNotFoundException when "action", "printerName",
                // "pageWidth" or "pageHeight" is missing, so all four must be present for the
                // request to reach StartWebPrint.
                string action = data.GetProperty("action").GetString();

                string printerName = data.GetProperty("printerName").GetString();
                float pageWidth;
                float pageHeight;
                int orientation = 0;

                // Width and height may be sent either as JSON numbers or as strings. A string goes
                // through int.Parse, so "60" works but "60.5" throws FormatException.
                if (data.GetProperty("pageWidth").ValueKind == System.Text.Json.JsonValueKind.Number)
                {
                    pageWidth = (float)data.GetProperty("pageWidth").GetDecimal();
                }
                else
                {
                    pageWidth = int.Parse(data.GetProperty("pageWidth").GetString());
                }

                if (data.GetProperty("pageHeight").ValueKind == System.Text.Json.JsonValueKind.Number)
                {
                    pageHeight = (float)data.GetProperty("pageHeight").GetDecimal();
                }
                else
                {
                    pageHeight = int.Parse(data.GetProperty("pageHeight").GetString());
                }
                // A missing or non-integer orientation is read as 0 instead of failing the
                // request.
                try
                {
                    orientation = data.GetProperty("orientation").GetInt32();
                }
                catch (Exception)
                {
                    orientation = 0;
                }

                // Orientation 1 swaps the two sizes, for example a 60 by 40 page becomes 40 wide
                // and 60 high.
                if (orientation == 1)
                {
                    float w = pageWidth;
                    pageWidth = pageHeight;
                    pageHeight = w;
                }

                PrintDocument p = new PrintDocument();
                PrinterSettings.StringCollection settings = PrinterSettings.InstalledPrinters;
                // The printer name is applied only if it exactly matches an installed printer;
                // otherwise the document keeps its default printer.
                for (int i = 0; i < settings.Count; i++)
                {
                    if (settings[i].Equals(printerName))
                    {
                        p.PrinterSettings.PrinterName = printerName;
                        break;
                    }
                }

                // The original message string, not the parsed values above, is handed to
                // ALabelPrint.StartWebPrint.
                ALabelPrint aLabel = new ALabelPrint();
                aLabel.StartWebPrint(message, "");
                Log.Info("标签打印任务创建完成");
                Ok("result", true);
                Ok("message", "打印工作站收到打印请求");

            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }
		
		/// <summary>
        /// H5A标签预览
        /// </summary>
        [BradeNex.Framework.Annotation.RequestMapping("/H5ALabelPrintImage")]
        public async void H5ALabelPrintImage()
        {

            try
            {
                Log.Info("收到打印请求");
                string message = Para("message", "");

                // The "message" parameter must hold a JSON object. Its properties become the
                // EntityRequest that the preview service reads; empty or malformed text throws and
                // is reported through Err.
                var dicRequestData = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(message);
                EntityRequest eRequest = new EntityRequest(dicRequestData);

                // The awaited preview result is returned under "data" together with the result and
                // message keys.
                HashMap rmp = await H5ALabelPreview.PrintH5ALabelRaw(eRequest);
                Ok("data", rmp);
                Ok("result", true);
                Ok("message", "打印工作站收到打印请求");
			
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }
        /// <summary>
        /// H5A标签预印
        /// </summary>
        [BradeNex.Framework.Annotation.RequestMapping("/H5ALabelPrintRaw")]
        public async void H5ALabelPrintRaw()
        {

            try
            {
                Log.Info("收到打印请求");
                string message = Para("message", "");

                var dicRequestData = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(message);
                EntityRequest eRequest = new EntityRequest(dicRequestData);

                // Uses H5ALabelPreview.PrintH5ALabelRaw and returns its result under "data", as
                // H5ALabelPrintImage does.
                HashMap rmp = await H5ALabelPreview.PrintH5ALabelRaw(eRequest);
                Ok("data", rmp);
                Ok("result", true);
                Ok("message", "打印工作站收到打印请求");
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// 计算文字是否超行
        /// </summary>
        [RequestMapping("/CalcMultiLineAndHeight")]
        public void CalcMultiLineAndHeight()
        {
            EntityRequest eRequest = GetEntiRequest();
            // All five inputs arrive as strings, with empty strings as defaults, and are passed
            // unchanged to ForClearScript, whose string result is returned under "calcResult".
            string eleJsonString = eRequest.GetString("eleJsonString", "");//前端传过来一个element元素对象的JSON格式字符串
            string value = eRequest.GetString("value", "");
            string paperString = eRequest.GetString("paperString", "");
            string fieldsString = eRequest.GetString("fieldsString", "");
            string variablesString = eRequest.GetString("variablesString", "");

            ForClearScript forClearScript = new ForClearScript();
            string calcResult = forClearScript.CalcMultiLineAndHeight(eleJsonString, value, paperString, fieldsString, variablesString);
            Ok("calcResult", calcResult);
        }

        /// <summary>
        /// 打印BarTender标签
        /// </summary>
        [RequestMapping("/PrintBarTender")]
        public void PrintBarTender()
        {
            EntityRequest eRequest = GetEntiRequest();
            bool flagPrint = eRequest.GetBool("print", true);
            // Unlike the other print endpoints, copies defaults to 0 here when the request does
            // not send it.
            int copies = eRequest.GetInt("copies", 0);
            string printerName = eRequest.GetString("printerName", UtilPrinter.DefaultPrinterName);

            try
            {
                // The template is resolved before data is checked, so a request without data still
                // goes through TempletPool before getting the hint below.
                TempletBT templet = (TempletBT)TempletPool.GetTemplet(eRequest);

                var data = eRequest.GetJsonElement("data");
                // A missing "data" value leaves ValueKind Undefined; the reply is then a hint and
                // no job is added.
                if (data.ValueKind == System.Text.Json.JsonValueKind.Undefined)
                {
                    Log.Error("模板缓存成功，缺少打印数据或数据格式不正确。");
                    
                    Ok("hint", "模板缓存成功，缺少打印数据或数据格式不正确。");
                    return;
                }
                // Queues a BarTender job through JobPoolBT; this endpoint does not report a job
                // id.
                JobPoolBT.AddJob(printerName, templet, data, flagPrint, copies);
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// 打印BarTender标签
        /// </summary>
        [RequestMapping("/PrintBarTender1")]
        public void PrintBarTender1()
        {
            bool flagPrint = ParaBool("print", true);
            bool flagReverse = ParaBool("reverse", false);
            bool dataIsRaw = ParaBool("dataIsRaw", true);
            int copies = ParaInt("copies", 1);
            string layerName = Para("layer", "");
            string printerName = Para("printerName", UtilPrinter.DefaultPrinterName);
            string data = Para("data", "");

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                License.dtLastValid = DateTime.Now;
            }

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                string md5_origin = Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                if (!md5_origin.Equals(""))
                {
                    if (UtilBradenexLabel.CheckOrigin(md5_origin))
                    {
                        License.dtLastValid = DateTime.Now;
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }
                }
                else
                {
                    Log.Error("未收到接口授权码");
                }
            }
            try
            {
                Log.Info("收到打印请求");
                // The full request dictionary is passed to each BarTender service call; the
                // printer name read above only picks the route.
                Dictionary<string, object> res = GetRequest();
                // Printer names matching either Base64 name get a PNG rendering returned inline as
                // base64 text instead of printing.
                if (UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64) || UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64_1))
                {
                    byte[] bImage = BarTenderService.GetPng(res);
                    Ok("base64", Convert.ToBase64String(bImage));
                }
                else if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF))
                {
                    // The PDF target is compared with string.Equals, ordinal and case-sensitive.
                    // This route returns only a message and the fixed job id "1", not the PDF
                    // bytes.
                    BarTenderService.PrintPDF(res);
                    string msgText = "BarTender标签打印PDF成功";
                    Ok("message", msgText);
                    Ok("jobId", "1");
                    Log.Info(msgText);
                }
                else
                {
                    // Any other printer name queues a job in JobPoolBT and returns that job's id.
                    JobBase job = JobPoolBT.AddJob(res);
                    string msgText = "打印任务已生成";
                    Log.Info(msgText + ",JobId=" + job.Id.ToString());
                    Ok("message", msgText);
                    Ok("jobId", job.Id);
                    Log.Info(msgText);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }

        }

        /// <summary>
        /// 获取指定BarTender标签文件的变量
        /// </summary>
        [RequestMapping("/GetBarTenderVariables")]
        public void GetBarTenderVariables()
        {
            string labelFileName = Para("labelFileName", "");

            // Reads the variables of the named BarTender label file and returns them under
            // "variables"; this endpoint has no try/catch.
            object[] settings = BarTenderService.GetVariables(labelFileName);
            Ok("variables", settings);
        }

        /// <summary>
        /// 获取指定BarTender标签文件的信息
        /// </summary>
        [RequestMapping("/GetBarTenderInfo")]
        public void GetBarTenderInfo()
        {
            string labelFileName = Para("labelFileName", "");
            
            // Returns BarTender's information for the named label file under "settings".
            object settings = BarTenderService.GetLabelInfo(labelFileName);
            Ok("settings", settings);
        }

        /// <summary>
        /// 获取指定NiceLabel标签文件的变量
        /// </summary>
        [RequestMapping("/GetNiceLabelVariables")]
        public void GetNiceLabelVariables()
        {
            string labelFileName = Para("labelFileName", "");

            // Returns the variables of the named NiceLabel file under "variables".
            object[] settings = NLPrintService.GetVariables(labelFileName);
            Ok("variables", settings);
        }

        /// <summary>
        /// 获取指定NiceLabel标签文件的信息
        /// </summary>
        [RequestMapping("/GetNiceLabelInfo")]
        public void GetNiceLabelInfo()
        {
            string labelFileName = Para("labelFileName", "");

            // Returns NiceLabel's information for the named label file under "settings".
            object settings = NLPrintService.GetLabelInfo(labelFileName);
            Ok("settings", settings);
        }

        /// <summary>
        /// 打印NiceLabel标签
        /// </summary>
        [RequestMapping("/PrintNiceLabel")]
        public void PrintNiceLabel()
        {
            bool flagPrint = ParaBool("print", true);
            bool flagReverse = ParaBool("reverse", false);
            bool dataIsRaw = ParaBool("dataIsRaw", true);
            int copies = ParaInt("copies", 1);
            string layerName = Para("layer", "");
            string printerName = Para("printerName", UtilPrinter.DefaultPrinterName);
            string data = Para("data", "");

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                License.dtLastValid = DateTime.Now;
            }
            
            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                string md5_origin = Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                if (!md5_origin.Equals(""))
                {
                    if (UtilBradenexLabel.CheckOrigin(md5_origin))
                    {
                        License.dtLastValid = DateTime.Now;
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }
                }
                else
                {
                    Log.Error("未收到接口授权码");
                }
            }
            try
            {
                Log.Info("收到打印请求");
                // Routing follows PrintBarTender1: the Base64 names get an inline PNG, the PDF
                // name gets an immediate PDF, and any other name gets a queued NiceLabel job.
                Dictionary<string, object> res = GetRequest();
                if (UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64) || UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64_1))
                {
                    byte[] bImage = NLPrintService.GetPng(res, 1);
                    Ok("base64", Convert.ToBase64String(bImage));
                }
                else if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF))
                {
                    // Unlike the BarTender and CodeSoft PDF routes, the NiceLabel PDF bytes are
                    // returned as base64 along with the fixed job id "1".
                    byte[] pdf = NLPrintService.PrintPDF(res);
                    Ok("base64", Convert.ToBase64String(pdf));
                    string msgText = "NiceLabel标签打印PDF成功";
                    Ok("message", msgText);
                    Ok("jobId", "1");
                    Log.Info(msgText);
                }
                else
                {
                    // Queues the request in JobPoolNL and reports the new job's id.
                    JobBase job = JobPoolNL.AddJob(res);
                    string msgText = "打印任务已生成";
                    Log.Info(msgText + ",JobId=" + job.Id.ToString());
                    Ok("message", msgText);
                    Ok("jobId", job.Id);
                    Log.Info(msgText);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }

        /// <summary>
        /// 获取指定CodeSoft标签文件的变量
        /// </summary>
        [RequestMapping("/GetCodeSoftVariables")]
        public void GetCodeSoftVariables()
        {
            string labelFileName = Para("labelFileName", "");

            // Returns the variables of the named CodeSoft file under "variables".
            object[] settings = CSPrintService.GetVariables(labelFileName);
            Ok("variables", settings);
        }

        /// <summary>
        /// 获取指定CodeSoft标签文件的信息
        /// </summary>
        [RequestMapping("/GetCodeSoftInfo")]
        public void GetCodeSoftInfo()
        {
            string labelFileName = Para("labelFileName", "");

            // Returns CodeSoft's information for the named label file under "settings".
            object settings = CSPrintService.GetLabelInfo(labelFileName);
            Ok("settings", settings);
        }

        /// <summary>
        /// 打印CodeSoft标签
        /// </summary>
        [RequestMapping("/PrintCodeSoft")]
        public void PrintCodeSoft()
        {
            bool flagPrint = ParaBool("print", true);
            bool flagReverse = ParaBool("reverse", false);
            bool dataIsRaw = ParaBool("dataIsRaw", true);
            int copies = ParaInt("copies", 1);
            string layerName = Para("layer", "");
            string printerName = Para("printerName", UtilPrinter.DefaultPrinterName);
            string data = Para("data", "");

            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                License.dtLastValid = DateTime.Now;
            }
            
            if (!License.IS_VALID || License.EXP_DAYS <= 0)
            {
                string md5_origin = Para("md5Origin", "");
                Log.Info("未注册，需要注册或接口授权");
                if (!md5_origin.Equals(""))
                {
                    if (UtilBradenexLabel.CheckOrigin(md5_origin))
                    {
                        License.dtLastValid = DateTime.Now;
                        Log.Info("接口授权通过");
                    }
                    else
                    {
                        Log.Error("接口授权失败");
                    }
                }
                else
                {
                    Log.Error("未收到接口授权码");
                }
            }
            try
            {
                Log.Info("收到打印请求");
                // Routing follows the BarTender and NiceLabel handlers: the Base64 names get an
                // inline PNG, the PDF name gets a PDF, and any other name gets a queued CodeSoft
                // job.
                Dictionary<string, object> res = GetRequest();
                if (UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64) || UtilString.Equals(printerName, ProjectConfig.ValdalioPrintToBase64_1))
                {
                    byte[] bImage = CSPrintService.GetPng(res);
                    Ok("base64", Convert.ToBase64String(bImage));
                }
                else if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF))
                {
                    // The PDF is produced by CSPrintService.PrintPDF; the reply carries only a
                    // message and the fixed job id "1".
                    CSPrintService.PrintPDF(res);
                    string msgText = "CodeSoft标签打印PDF成功";
                    Ok("message", msgText);
                    Ok("jobId", "1");
                    Log.Info(msgText);
                }
                else
                {
                    // Queues the request in JobPoolCS and returns the created job's id.
                    JobBase job = JobPoolCS.AddJob(res);
                    string msgText = "打印任务已生成";
                    Log.Info(msgText + ",JobId=" + job.Id.ToString());
                    Ok("message", msgText);
                    Ok("jobId", job.Id);
                    Log.Info(msgText);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                Err(e);
            }
        }
    }
}
