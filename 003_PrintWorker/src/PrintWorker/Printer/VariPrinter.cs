/*
 * Queries label printers through two vendor SDKs and returns status text. GetVariCommandResult
 * runs device discovery from the XT3000 library and waits for its completion handler to store the
 * printer list. It then sends a ZPL command in the background through zplCommandExecute and polls
 * ProjectConfig.FormPW.VariHIeResult, which it only clears and reads. GetVariResultVT3000
 * discovers printers with the PelleDor library, connects to one and formats its firmware, serial
 * or material data as a comma-separated string prefixed with "*****". Discovered lists are kept in
 * instance fields set by the discovery callbacks.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelleDor.Printers.Responses;
using XT3000PrinterLibrary.Discovery;
using XT3000PrinterLibrary.Printers;

namespace PrintWorker.Printer
{
    public class VariPrinter
    {
        /// <summary>
        /// Set by Dm_OnDiscoveredCompleted, where null means discovery has not reported yet. It is
        /// never reset, so a later call on the same instance stops waiting at once and uses the
        /// earlier list.
        /// </summary>
        List<LanrotorAbstractPrinter> _variPrinters = null;
        /// <summary>
        /// Set by DmVT3000_OnDiscoveredCompleted and, like the field above, never reset.
        /// </summary>
        List<PelleDor.Printers.LanrotorAbstractPrinter> _variPrintersVT3000 = null;
        public VariPrinter()
        { }
        /// <summary>
        /// 处理带料号的命令
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public string GetVariCommandResult(string command, string printerName)
        {
            try
            {
                // This discovery is tied to the form's window handle.
                DiscoveryManager dm = new DiscoveryManager(ProjectConfig.FormPW.Handle, DiscoveryManager.DiscoverMode.All);
                dm.OnDiscoveredCompleted += Dm_OnDiscoveredCompleted;
                dm.StartDiscovery();
                int sleepMs = 100;
                // times starts at 100, so with 100 ms sleeps discovery gets about 10 seconds.
                int times = sleepMs;
                while (times > 0)
                {
                    Thread.Sleep(sleepMs);
                    if (_variPrinters != null)
                    {
                        break;
                    }
                    times--;
                }
                // With no printers, discovery is stopped and null is returned; other failures in
                // this method return an empty string.
                if (_variPrinters == null || _variPrinters.Count == 0)
                {
                    Log.Error("请打开打印机电源，并将其正确连接到电脑终端上。");
                    dm.OnDiscoveredCompleted -= Dm_OnDiscoveredCompleted;
                    dm.StopDiscovery();
                    dm = null;
                    return null;
                }

                //匹配usb打印机
                var printerList = new List<BradenexPrinter>();
                if (_variPrinters != null && _variPrinters.Count > 0)
                {
                    var printerSet = new HashSet<string>();
                    for (int i = 0; i < _variPrinters.Count; i++)
                    {
                        // Names are stored with " Printer" removed before the XT3000 check.
                        printerSet.Add(_variPrinters[i].Name.Replace(" Printer", ""));
                    }
                    bool match = false;
                    foreach (var item in printerSet)
                    {
                        if (item.IndexOf("XT3000") >= 0)
                        {
                            match = true;
                            break;
                        }
                    }
                    // If no discovered name contains XT3000, an empty string is returned and no
                    // command is sent.
                    if (!match)
                    {
                        return "";
                    }

                    List<string> list = UtilPrinter.GetPrinters();
                    for (int i = 0; i < list.Count; i++)
                    {
                        string deviceModel = UtilPrinterHelper.GetPrinterAndDriverList(list[i]).Replace(" Driver", "");
                        if (printerSet.Contains(deviceModel))
                        {
                            printerList.Add(new BradenexPrinter { Name = list[i], DataFormat = "Raw" });
                        }
                    }
                }

                // The command is handed to a BackgroundWorker, and zplCommandExecute passes the
                // actual send to Task.Run, so this method goes on without waiting for the send.
                var t = new BackgroundWorker();
                t.DoWork += async (object source, DoWorkEventArgs args) =>
                {
                    zplCommandExecute(printerName, command);
                };
                t.RunWorkerAsync();

                // The result is cleared before polling so a reply from an earlier call is not
                // taken. 60 checks of 100 ms give about 6 seconds, and DoEvents keeps the calling
                // thread's message loop running meanwhile.
                ProjectConfig.FormPW.VariHIeResult = "";
                sleepMs = 100;
                times = 60;
                while (times > 0)
                {
                    Thread.Sleep(sleepMs);
                    Application.DoEvents();
                    if (ProjectConfig.FormPW.VariHIeResult != null && ProjectConfig.FormPW.VariHIeResult.Length > 0)
                    {
                        break;
                    }
                    times--;
                }

                // Still empty if no reply arrived within the wait.
                string result = ProjectConfig.FormPW.VariHIeResult;
                return result;
            }
            catch (Exception e)
            {
                // Errors are logged and an empty string is returned.
                Log.Error(e);
            }
            return "";
        }

        public string GetVariResultVT3000(string command, string printerName)
        {
            PelleDor.Discovery.DiscoveryManager dm = new PelleDor.Discovery.DiscoveryManager(PelleDor.Discovery.DiscoveryManager.DiscoverMode.All);
            dm.OnDiscoveredCompleted += DmVT3000_OnDiscoveredCompleted;
            dm.StartDiscovery();
            int sleepMs = 100;
            // Same wait as in GetVariCommandResult: up to 100 × 100 ms for discovery.
            int times = sleepMs;
            while (times > 0)
            {
                Thread.Sleep(sleepMs);
                if (_variPrintersVT3000 != null)
                {
                    break;
                }
                times--;
            }
            if (_variPrintersVT3000 == null || _variPrintersVT3000.Count == 0)
            {
                Log.Error("请打开打印机电源，并将其正确连接到电脑终端上。");
                dm.StopDiscovery();
                dm = null;
                // Returns empty here, but null when the connection fails below.
                return "";
            }
            PelleDor.Printers.LanrotorAbstractPrinter printer = null;
            // A single discovered printer is used whatever printerName is; with several, the name
            // without " Printer" must equal printerName exactly.
            if (_variPrintersVT3000.Count == 1)
            {
                printer = _variPrintersVT3000[0];
            }
            else
            {
                for (int i = 0; i < _variPrintersVT3000.Count; i++)
                {
                    if (_variPrintersVT3000[i].Name.Replace(" Printer", "").Equals(printerName))
                    {
                        printer = _variPrintersVT3000[i];
                        break;
                    }
                }
            }
            // Every reply starts with "*****"; if no printer matched, the prefix alone is
            // returned.
            var result = "*****";
            if (printer != null)
            {
                // 0 means waiting, 1 means prepared after a handshake and 2 means the connection
                // failed; the SDK callbacks below set it.
                int connectState = 0;
                printer.PrinterPrepared = (o, connected) =>
                {
                    var str = " printer " + connected.Name + " Connect Successfully and Handshake OK";
                    connectState = 1;
                };
                printer.ConnectionModule.ConnectFailed = (o, connected) =>
                {
                    var str = " printer " + connected.Name + " Connect Failed, handshake not required";
                    connectState = 2;
                };
                printer.ConnectionModule.DisconnectedCallback = (o, connected) =>
                {
                    var str = " printer " + connected.Name + " Disconnected";
                };

                printer.StartConnect();
                try
                {
                    // Allows about 3 seconds (30 × 100 ms) for one of the callbacks to fire.
                    int timeMax = 30;
                    while (connectState == 0 && timeMax > 0)
                    {
                        Thread.Sleep(100);
                        timeMax--;
                    }
                    if (connectState == 2 || connectState == 0)//Connect正常未能连通
                    {
                        // This return still runs the finally block, so the printer is
                        // disconnected.
                        return null;
                    }

                    // For "^HIr" the fields after the prefix are firmware, three empty slots,
                    // serial number and 1, each followed by a comma, e.g. "*****FW,,,,SN,1,".
                    if (command.Equals("^HIr"))
                    {
                        result += printer.GetFirmwareVersion() + ",";//GetFirmwareVersion
                        result += ",";//Chipset
                        result += ",";//Board,2604
                        result += ",";//PCB V1.1
                        result += printer.GetSerialNumber() + ",";//SN
                        result += "1,";//dpiX
                    }
                    else
                    {
                        // Any other command yields material status: pause 0, cover 1 when the
                        // cabin is open, two zeros, the article number four times, 1, the ribbon
                        // flag, paper and ribbon colours, "AA", then remaining-material fields.
                        MaterialStatus materialStatus = printer.GetMaterialStatus();
                        result += "0,";//PAUSE
                        if (materialStatus.CabinOpen)
                        {
                            result += "1,";//COVER_OPEN
                        }
                        else
                        {
                            result += "0,";//COVER_OPEN
                        }
                        result += "0,";
                        result += "0,";
                        var articileNo = printer.GetMaterialArticleNumber();
                        result += articileNo + ",";
                        result += articileNo + ",";
                        result += articileNo + ",";
                        result += articileNo + ",";
                        result += "1,";
                        MaterialTypeEnum material = printer.GetPaperType();
                        // Direct thermal paper reports 0; any other type reports 1.
                        if (material == MaterialTypeEnum.DirectThermal)
                        {
                            result += "0,";
                        }
                        else
                        {
                            result += "1,";//MATERIAL_THERMAL_RIBBON
                        }
                        result += printer.GetPaperColor().ToString() + ",";// MATERIAL_PAPER_COLOR
                        result += printer.GetRibbonColor().ToString() + ",";// MATERIAL_RIBBON_COLOR
                        result += "AA,";//MATERIAL_THERMAL_TRANSFER_OPTION
                        MaterialLeftStruct materialLeft = printer.GetMaterialRemainingState();
                        string materialName = materialLeft.MaterialType.ToString();
                        string subMaterialName = ":";
                        // Direct thermal ends with the remaining amount, the paper width and
                        // 0,0,0. Other types end with 0,0, the remaining amount, 0 and the width,
                        // e.g. 120 left and width 50 give ",0,0,120,0,50".
                        if (material == MaterialTypeEnum.DirectThermal)
                        {
                            result += materialLeft.MaterialLeft.ToString() + ",";
                            result += printer.GetPaperWidth().ToString() + ",";
                            result += "0,0,0";
                        }
                        else
                        {
                            result += "0,0,";
                            result += materialLeft.MaterialLeft.ToString() + ",";
                            result += "0,";
                            result += printer.GetPaperWidth().ToString();

                        }
                    }
                    Log.Info(command + "返回结果：");
                    Log.Info(result);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                finally
                {
                    // Runs after success, after an exception and after the early null return.
                    printer.Disconnect();
                }
            }
            return result;
        }

        void DmVT3000_OnDiscoveredCompleted(object sender, PelleDor.Discovery.DiscoveryCompleteEventArgs e)
        {
            _variPrintersVT3000 = e.PrinterList;
        }

        void zplCommandExecute(string printerName, string command)
        {
            // Needs the list stored by the XT3000 discovery; without it the command is only logged
            // as an error.
            if (_variPrinters == null || _variPrinters.Count == 0)
            {
                Log.Error("未初始化打印机列表，请重新打开打印界面");
                return;
            }

            LanrotorAbstractPrinter _printer = null;
            // Uses the same selection rule as GetVariResultVT3000: the only printer, or the one
            // whose name without " Printer" equals printerName.
            if (_variPrinters.Count == 1)
            {
                _printer = _variPrinters[0];
            }
            else
            {
                for (int i = 0; i < _variPrinters.Count; i++)
                {
                    if (_variPrinters[i].Name.Replace(" Printer", "").Equals(printerName))
                    {
                        _printer = _variPrinters[i];
                        break;
                    }
                }
            }
            if (_printer == null)
            {
                Log.Error("未找到打印机" + printerName);
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    // Disconnects first so the printer is reconnected for each command. Wait
                    // blocks this pool thread until the send finishes, and any failure is logged.
                    _printer.Disconnect();
                    _printer.StartConnect();
                    //以下命令是无判断限制打印，也就是强制打印
                    _printer.XTPrintZPLCommand(command).Wait();
                    Log.Info("ZPL command is run!\r\n");
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            });
        }

        void Dm_OnDiscoveredCompleted(object sender, DiscoveryCompleteEventArgs e)
        {
            _variPrinters = e.PrinterList;
        }
    }

}
