/*
 * Builds the list of directly attached USB printers by combining two device enumerations on
 * background threads, and exposes a page description language for each printer. QueryUsbPrinter
 * aborts any earlier run and starts t1, which gets device paths from UtilUsbDevice, and t2, which
 * gets PnP entities from UtilWMIHelper. It also starts tM, which polls their finished flags once a
 * second and then calls ProcessQueryResult. That method matches the two sources by vendor and
 * product id, keeps usbprint devices, applies overrides read by ReadVidPid and replaces
 * usbPrinters. All state is static, and errors are reported through DisplayError.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Util;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json;
using PrintWorker.Config;
using PrintWorker.Land;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace PrintWorker.Printer
{
    public static class UsbPrinter
    {
        /// <summary>
        /// Worker threads of the current query, kept so that a new query can abort them.
        /// </summary>
        private static Thread t1 = null;
        private static Thread t2 = null;
        private static Thread tM = null;

        /// <summary>
        /// Filled by Task1 and Task2 and read by ProcessQueryResult once both finished flags are
        /// set.
        /// </summary>
        private static List<string> deviceNames = null;
        private static BradeNex.Framework.Util.UtilWMIHelper.PnPEntityInfo[] deviceModels = null;

        /// <summary>
        /// Null until GetUsbPrinters first runs; after that, each completed query replaces the
        /// whole list rather than editing it.
        /// </summary>
        private static List<BradenexPrinter> usbPrinters = null;//USB设备

        /// <summary>
        /// Raised after each completed query except the first one.
        /// </summary>
        public static event EventHandler QueryUsbPrinterFinished;

        /// <summary>
        /// True until the first query result is processed; it suppresses QueryUsbPrinterFinished
        /// exactly once.
        /// </summary>
        private static bool FLAG_FIRST = true;
        public static void QueryUsbPrinter()
        {
            try
            {
                // Aborting first also clears both finished flags, so tM cannot act on flags left
                // by the previous run.
                AbortAllTask();

                t1 = new Thread(Task1);
                t1.IsBackground = true;
                t1.Start();

                t2 = new Thread(Task2);
                t2.IsBackground = true;
                t2.Start();

                tM = new Thread(TaskM);
                tM.IsBackground = true;
                tM.Start();
            }
            catch (Exception e)
            {
                DisplayError(e);
            }
        }

        /// <summary>
        /// 取USB列表
        /// </summary>
        /// <returns></returns>
        public static List<BradenexPrinter> GetUsbPrinters()
        {
            // The first call creates an empty list, starts the query and returns that empty list
            // at once. The filled list replaces it later, and that first completion raises no
            // QueryUsbPrinterFinished, so callers must call again later.
            if (usbPrinters == null)
            {
                usbPrinters = new List<BradenexPrinter>();
                try
                {
                    QueryUsbPrinter();
                }
                catch (Exception e)
                {
                    DisplayError(e, "GetUsbPrinters");
                }
            }
            return usbPrinters;
        }

        /// <summary>
        /// 取打印机数据格式
        /// </summary>
        /// <param name="printerName"></param>
        /// <returns></returns>
        public static string GetPrinterPDL(string printerName)
        {
            string pdl = "";
            try
            {
                // If GetUsbPrinters has never run, usbPrinters is null, this throws, the error is
                // shown and an empty string is returned instead of the default.
                for (var i = 0; i < usbPrinters.Count; i++)
                {
                    var usbPrinter = usbPrinters[i];
                    // printerName must equal the Name set in ProcessQueryResult, which is the USB
                    // device path.
                    if (usbPrinter.Name.Equals(printerName))
                    {
                        pdl = usbPrinter.PDL;
                        break;
                    }
                }
                if (UtilString.IsEmpty(pdl))
                {
                    // No match or an empty PDL falls back to TSPL.
                    pdl = "TSPL";
                }
            }
            catch (Exception e)
            {
                DisplayError(e, "GetPrinterPDL");
            }
            return pdl;
        }


        private static void AbortAllTask()
        {
            try
            {
                if (tM != null) { tM.Abort(); tM = null; }
                if (t1 != null) { t1.Abort(); t1 = null; }
                if (t2 != null) { t2.Abort(); t2 = null; }
                FLAG_t1_FINISHED = false;
                FLAG_t2_FINISHED = false;
            }
            catch (Exception e)
            {
            }
        }

        private static bool FLAG_t1_FINISHED = false;
        private static bool FLAG_t2_FINISHED = false;
        private static void Task1()
        {
            try
            {
                FLAG_t1_FINISHED = false;
                deviceNames = new List<string>();
                // GetAllUsbDevice fills deviceNames through ref.
                UtilUsbDevice.GetAllUsbDevice(ref deviceNames);
                // If the call above throws, the flag stays false and tM keeps waiting until the
                // next query aborts it.
                FLAG_t1_FINISHED = true;
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                DisplayError(e, "Task1");
            }
        }
        private static void Task2()
        {
            try
            {
                FLAG_t2_FINISHED = false;
                deviceModels = null;
                deviceModels = UtilWMIHelper.UsbHelper.AllUsbDevices;
                FLAG_t2_FINISHED = true;
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                DisplayError(e, "Task2");
            }
        }
        private static void TaskM()
        {
            try
            {
                while (true)
                {
                    // Waits in one-second steps with no timeout.
                    if (!FLAG_t1_FINISHED || !FLAG_t2_FINISHED)
                    {
                        Thread.Sleep(1000);
                    }
                    else { break; }
                }
                ProcessQueryResult();
            }
            catch (ThreadAbortException e)
            {
            }
            catch (Exception e)
            {
                DisplayError(e, "ProcessQueryResult");
            }
        }

        /// <summary>
        /// 返回USB设备
        /// </summary>
        /// <returns></returns>
        private static void ProcessQueryResult()
        {
            int iStart;
            string deviceName, device_pnp, vid, pid, vid_pid;
            // Localized suffix appended to every model name shown for these printers.
            string usb_driver_free = " " + LangPack.GetLangPack().L("【免驱动打印】");
            List<BradenexPrinter> list = new List<BradenexPrinter>();
            var mapDeviceVidPid = new Dictionary<string, string>();
            var mapVidPidModel = ReadVidPid();
            // Without device names nothing is done: usbPrinters stays as it was and no event
            // fires.
            if (deviceNames == null)
            {
            }
            else
            {
                for (int i = 0; i < deviceNames.Count; i++)
                {
                    deviceName = deviceNames[i];
                    // Takes the 4 characters after "#vid_" and after "&pid_"; e.g.
                    // "...#vid_1a2b&pid_3c4d#..." gives the key "1A2B_3C4D".
                    iStart = deviceName.IndexOf("#vid_");
                    vid = deviceName.Substring(iStart + 5, 4);
                    iStart = deviceName.IndexOf("&pid_");
                    pid = deviceName.Substring(iStart + 5, 4);
                    vid_pid = (vid + "_" + pid).ToUpper();
                    // Only the first path for each vendor/product pair is kept, so two identical
                    // printers collapse into one entry.
                    if (!mapDeviceVidPid.ContainsKey(vid_pid))
                    {
                        mapDeviceVidPid.Add(vid_pid, deviceName);
                    }
                }

                if (deviceModels == null)
                {
                    // Returns without replacing usbPrinters or raising the event.
                    return;
                }
                for (int i = 0; i < deviceModels.Length; i++)
                {
                    BradeNex.Framework.Util.UtilWMIHelper.PnPEntityInfo deviceInfo = deviceModels[i];

                    // The PnP id is uppercased before searching for "VID_" and "PID_", giving the
                    // same key shape as the device paths above.
                    device_pnp = deviceInfo.PNPDeviceID.ToUpper();
                    iStart = device_pnp.IndexOf("VID_");
                    vid = device_pnp.Substring(iStart + 4, 4);
                    iStart = device_pnp.IndexOf("PID_");
                    pid = device_pnp.Substring(iStart + 4, 4);
                    vid_pid = (vid + "_" + pid).ToUpper();
                    if (mapDeviceVidPid.ContainsKey(vid_pid))
                    {
                        // Only entities served by usbprint become printers; other interfaces of
                        // the same device are skipped.
                        if (UtilString.Equals(deviceInfo.Service, "usbprint"))
                        {
                            // Name is the device path from the first enumeration, and
                            // GetPrinterPDL matches on it.
                            BradenexPrinter printer1 = new BradenexPrinter()
                            {
                                Name = mapDeviceVidPid[vid_pid],
                                Brand = "USBPrinter",
                                Model = deviceInfo.Name.Trim() + usb_driver_free,
                                DataFormat = "Ripe"
                            };

                            // The override key uses the PnP name untrimmed and uppercased,
                            // matching the key form built in ReadVidPid.
                            var key = (vid + "_" + pid + "_" + deviceInfo.Name).ToUpper();
                            if (mapVidPidModel.ContainsKey(key))
                            {
                                var vidPidModel = mapVidPidModel[key];
                                printer1.PDL = vidPidModel.pdl;
                                if (UtilString.NotEmpty(vidPidModel.modelAlias))
                                {
                                    printer1.Model = vidPidModel.modelAlias + usb_driver_free;
                                }
                            }
                            else
                            {
                                // In LAND mode an unknown device is reported to the WebView2 page
                                // with its vid, pid and trimmed model. BeginInvoke posts the
                                // script call to the control's thread because this code runs on
                                // tM.
                                if (ProjectConfig.IS_LAND)
                                {
                                    WebView2 webview = LandConfig.FormMain.GetWebView2();
                                    var data = new Dictionary<string, string>
                                    {
                                        {"vid",vid},
                                        {"pid",pid},
                                        {"model",deviceInfo.Name.Trim()}
                                    };
                                    string jsonString = JsonConvert.SerializeObject(data);
                                    webview.BeginInvoke(new Action(() =>
                                    {
                                        webview.CoreWebView2.ExecuteScriptAsync("aux.reportVidPid(" + jsonString + ")");
                                    }));
                                }
                            }
                            list.Add(printer1);
                        }
                    }
                    else
                    {
                        Console.WriteLine("Debug Here: UsbPrinter.ProcessQueryResult");
                    }
                }

                // Because the reference is replaced, a list returned earlier by GetUsbPrinters is
                // not updated.
                usbPrinters = list;
                if (FLAG_FIRST)
                {
                    FLAG_FIRST = false;
                }
                else
                {
                    QueryUsbPrinterFinished?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        private static Dictionary<string, VidPidPdlModel> ReadVidPid()
        {
            Dictionary<string, VidPidPdlModel> map = new Dictionary<string, VidPidPdlModel>();
            try
            {
                var filePath = LandConfig.VID_PID_PATH;
                if (File.Exists(filePath))
                {
                    string str = File.ReadAllText(filePath, new UTF8Encoding(false));
                    using (var document = System.Text.Json.JsonDocument.Parse(str))
                    {
                        // The file must be a JSON array of objects with vid, pid, model, pdl and
                        // model_alias as strings or null. A missing property, another value type
                        // or a duplicate key throws, and the entries read before that point are
                        // still returned.
                        foreach (var element in document.RootElement.EnumerateArray())
                        {
                            string vid = element.GetProperty("vid").GetString();
                            string pid = element.GetProperty("pid").GetString();
                            string model = element.GetProperty("model").GetString();
                            string pdl = element.GetProperty("pdl").GetString();
                            string modelAlias = element.GetProperty("model_alias").GetString();
                            var vidPidModel = new VidPidPdlModel(pdl, modelAlias);
                            // Key example: vid "1a2b", pid "3c4d" and model "X" give
                            // "1A2B_3C4D_X".
                            map.Add((vid + "_" + pid + "_" + model).ToUpper(), vidPidModel);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DisplayError(e, "ReadVidPid");
            }
            return map;
        }

        /// <summary>
        /// 对外显示错误信息的接口
        /// </summary>
        /// <param name="e"></param>
        private static void DisplayError(Exception e, string more = "")
        {
            try
            {
                // Any context text gets ": " appended so the message reads like "Task1: ...".
                if (more != null && !more.Equals(""))
                {
                    more += ": ";
                }
                if (ProjectConfig.IS_LAND)
                {
                    // Invoke blocks the calling worker thread until the form has shown the error;
                    // any exception raised while reporting is swallowed below.
                    LandConfig.FormMain.Invoke(new Action(() =>
                    {
                        UtilMessage.ShowError(more + e.ToString());
                    }));
                }
                else
                {
                    // Outside LAND mode only the exception message is printed, without the context
                    // text.
                    Console.WriteLine(e.Message);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }

    /// <summary>
    /// Override entry read from the vid/pid file: the PDL to report and an optional display name
    /// for the model.
    /// </summary>
    public class VidPidPdlModel
    {
        public string pdl;
        public string modelAlias;
        public VidPidPdlModel(string pdl, string modelAlias)
        {
            this.pdl = pdl;
            this.modelAlias = modelAlias;
        }
    }
}
