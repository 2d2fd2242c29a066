/*
 * Exposes a COM-visible object through which hosted script reaches the desktop side: file dialogs,
 * printer and font lists, USB and hardware identifiers, PDF and image conversion, and label
 * printing through the owning FormCloudMain or a cloud print service. Most methods take or return
 * JSON strings. The list-style methods share one response envelope: Ok and Err accumulate into
 * htbReturnData and listErr, and getReturnResponse serialises both and then clears them. Each such
 * call therefore has to end with getReturnResponse. The fields are not synchronised, so concurrent
 * calls on one instance would mix their results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PdfiumViewer;
using Microsoft.Extensions.ObjectPool;
using ZXing;
using PrintWorker.Controller;
using PrintWorker.Config;
using PrintWorker.Job;
using BradeNex.Framework.Entity;
using BradeNex.Framework.Util;

using BradeNex.Framework.Config;
using System.Net.Http;
using System.Drawing.Printing;
using BradeNex.Framework.Misc;
using System.Management;
using System.Diagnostics;

namespace PrintWorker.Cloud
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ScriptCallbackObject
    {
        /// <summary>
        /// Result data for getReturnResponse; created lazily by ok and cleared once each
        /// response is built.
        /// </summary>
        private Hashtable htbReturnData = null;
        /// <summary>
        /// Error messages collected by err; while non-null, getReturnResponse reports failure,
        /// and the list is reset once each response is built.
        /// </summary>
        private ArrayList listErr = null;

        /// <summary>
        /// The owning form, which receives the PDF, image and label printing requests.
        /// </summary>
        private FormCloudMain mForm;


        /// <summary>
        /// Reads title, filter and filename from the JSON argument, each with a default. It returns
        /// {ok:true, fullname} when the user confirms, and {ok:false, msg} on cancel or on any
        /// exception, such as malformed JSON.
        /// </summary>
        public string SelectSaveFile(string jsp)
        {
            HashMap p;
            try
            {
                p = UtilJson.DeserializeToHashMap(jsp);
                string title = p.GetString("title", "请选择文件保存位置 ...");
                string filter = p.GetString("filter", "保存的文件 (*.*)|*.*");
                string fileName = p.GetString("filename", "新文件");

                SaveFileDialog saveFileDialog = new SaveFileDialog();


                saveFileDialog.Title = title;
                saveFileDialog.Filter = filter;
                saveFileDialog.FileName = fileName;
                // Passing the main form as owner keeps the dialog modal over that window.
                if (saveFileDialog.ShowDialog(CloudConfig.FormMain) == DialogResult.OK)
                {
                    string filename = saveFileDialog.FileName;
                    p = new HashMap
                    {
                        {"ok",true },
                        {"fullname",filename }
                    };
                }
                else
                {
                    p = new HashMap
                    {
                        {"ok",false },
                        {"msg","用户放弃保存" }
                    };
                }
            }
            catch (Exception e)
            {
                p = new HashMap
                {
                    {"ok",false },
                    {"msg",e.Message }
                };
            }
            return UtilJson.SerializeHashtable(p);
        }

        /// <summary>
        /// Builds one Hashtable per Plug and Play entity reported by UtilWMIHelper, turns the ID
        /// and GUID fields into strings, and returns the list as a JSON array.
        /// </summary>
        public string GetAllUsbDevices()
        {
            // 获取所有的USB设备
            UtilWMIHelper.PnPEntityInfo[] devices = UtilWMIHelper.UsbHelper.AllPnPEntities;
            List<Hashtable> l = new List<Hashtable>();
            for (int i = 0; i < devices.Length; i++)
            {
                Hashtable h = new Hashtable
                {
                    { "Name" , devices[i].Name},
                };
                h.Add("VendorID", devices[i].VendorID.ToString() ?? "");
                h.Add("ProductID", devices[i].ProductID.ToString() ?? "");
                h.Add("Description", devices[i].Description ?? "");
                h.Add("PNPDeviceID", devices[i].PNPDeviceID ?? "");
                h.Add("Status", devices[i].Status ?? "");
                h.Add("ClassGuid", devices[i].ClassGuid.ToString() ?? "");
                l.Add(h);
            }
            string json = JsonSerializer.Serialize<List<Hashtable>>(l);

            return json;
        }
        /// <summary>
        /// Starts control.exe with /name Microsoft.DevicesandPrinters, which opens the Devices and
        /// Printers page; the started process is not waited on.
        /// </summary>
        public void ShowPrinterDialog(string printerName)
        {
            Process cmd = new Process();

            // 配置启动 control.exe 并打开打印机设备和扫描仪页面
            ProcessStartInfo startInfo = new ProcessStartInfo("control.exe");
            startInfo.UseShellExecute = false;

            // /name 参数表示打开指定的 Control Panel 控件窗口
            string arguments = "/name Microsoft.DevicesandPrinters";
            startInfo.CreateNoWindow = true;

            startInfo.Arguments = arguments;
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            cmd.StartInfo = startInfo;

            bool result = cmd.Start();
        }

        public ScriptCallbackObject(FormCloudMain form)
        {
            mForm = form;
        }
        public void PrintPDF()
        {
            mForm.ShowFormPDF();
        }

        public void PrintImage()
        {
            mForm.ShowFormImage();
        }

        /// <summary>
        /// Renders only the first page of a base64 PDF, which may come as a data URL, at point dpi.
        /// It fits the page inside maxWidth by maxHeight with its aspect ratio kept, then doubles
        /// both sides. The result is a PNG data URL, or a JPEG one when the PNG exceeds 1 MiB, or
        /// null for a PDF with no pages.
        /// </summary>
        public string PdfToPng(string base64ImageString, int point, int maxWidth, int maxHeight)
        {
            string base64StrHead = "data:application/pdf";
            if (base64ImageString.StartsWith(base64StrHead))
            {
                // Everything up to the first comma is the data-URL header, e.g.
                // "data:application/pdf;base64,".
                int i = base64ImageString.IndexOf(",");
                base64ImageString = base64ImageString.Substring(i + 1);
            }

            // Malformed base64 throws a FormatException out to the caller, since this method has
            // no catch.
            byte[] imgByte = Convert.FromBase64String(base64ImageString);
            MemoryStream ms = new MemoryStream(imgByte);
            var pdfDocument = PdfiumViewer.PdfDocument.Load(ms);

            if (pdfDocument.PageCount > 0)
            {
                Image img = pdfDocument.Render(0, point, point, PdfRenderFlags.Transparent);

                //取得最佳大小
                //比例 = 宽度 / 高度
                //比较宽度
                int width = 0;
                int height = 0;
                // Example: an 800x400 render fitted into 200x200 has ratio 2 > 1, so width is 200
                // and height is 200*400/800 = 100; after doubling, the output is 400x200.
                if (((double)img.Width / img.Height) > ((double)maxWidth / maxHeight))
                {
                    width = maxWidth;
                    height = (int)((maxWidth * img.Height) / img.Width);
                }
                else
                {
                    width = (int)((maxHeight * img.Width) / img.Height);
                    height = (int)(maxHeight);
                }
                width *= 2;
                height *= 2;

                MemoryStream ms1 = new MemoryStream();
                img.Save(ms1, ImageFormat.Png);
                Bitmap ai = new Bitmap(ms1);
                Bitmap bit = new Bitmap(width, height);
                Graphics g = Graphics.FromImage((Image)bit);
                g.DrawImage(ai, new Rectangle(0, 0, width, height));

                ms1 = new MemoryStream();
                bit.Save(ms1, ImageFormat.Png);
                // 1048576 bytes is 1 MiB; above that, the same bitmap is encoded again as JPEG and
                // labelled "image/jpg" in the prefix.
                if (ms1.Length > 1048576)
                {
                    ms1 = new MemoryStream();
                    bit.Save(ms1, ImageFormat.Jpeg);
                    return "data:image/jpg;base64," + Convert.ToBase64String(ms1.ToArray());
                }
                else
                {
                    return "data:image/png;base64," + Convert.ToBase64String(ms1.ToArray());
                }
            }
            else return null;
        }
        public string CompressImageSize(string base64ImageString, int width, int height)
        {
            return CompressImageSizeToPNG(base64ImageString, width, height);
        }

        /// <summary>
        /// Strips any "data:image/..." header up to the first comma and stretches the image to
        /// exactly width by height, with no aspect-ratio fit. It then encodes the result like
        /// PdfToPng: PNG, or JPEG above 1 MiB.
        /// </summary>
        public static string CompressImageSizeToPNG(string base64ImageString, int width, int height)
        {
            string base64StrHead = "data:image/";
            if (base64ImageString.StartsWith(base64StrHead))
            {
                int i = base64ImageString.IndexOf(",");
                base64ImageString = base64ImageString.Substring(i + 1);
            }

            byte[] imgByte = Convert.FromBase64String(base64ImageString);
            Bitmap ai = new Bitmap(new MemoryStream(imgByte));
            Bitmap bit = new Bitmap(width, height);
            Graphics g = Graphics.FromImage((Image)bit);
            g.DrawImage(ai, new Rectangle(0, 0, width, height));

            MemoryStream ms = new MemoryStream();
            bit.Save(ms, ImageFormat.Png);
            if (ms.Length > 1048576)
            {
                ms = new MemoryStream();
                bit.Save(ms, ImageFormat.Jpeg);
                return "data:image/jpg;base64," + Convert.ToBase64String(ms.ToArray());
            }
            else
            {
                return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
        }


        public string GetCloudVersion()
        {
            return CloudConfig.CLOUD_VERSION;
        }

        public string GetVersion()
        {
            return CloudConfig.VERSION;
        }

        //获取本机设备指纹
        public string getDeviceDigest()
        {
            // Returns "" when the CPU and disk serials look unusable, and otherwise the lowercased
            // result of UtilSecurity.GetDeviceDigest. The serials are read only to choose between
            // these two results.
            string CPUSerial = GetCPUSerialNumber();
            string DiskSerial = GetHardDiskSerialNumber();

            string deviceSerial = CPUSerial + DiskSerial;
            //去掉所有的0、横线和空格
            deviceSerial = deviceSerial.Replace("0", "").Replace("-", "").Replace(" ", "");
            //统计硬盘序列号中不同字符的个数，过少视为无效序列号
            HashSet<string> hashDiskSerial = new HashSet<string>();
            for (int i = 0; i < DiskSerial.Length; i++)
            {
                string str = DiskSerial.Substring(i, 1).ToLower();
                if (!hashDiskSerial.Contains(str))
                {
                    hashDiskSerial.Add(str);
                }
            }

            // Example: disk serial "AAAA1111" has 2 distinct characters, which is at most 4, so ""
            // is returned; letters are counted case-insensitively. An empty disk serial also gives
            // "", as does a combined serial made only of zeros, dashes and spaces.
            if (deviceSerial.Length == 0 || DiskSerial.Length == 0 || hashDiskSerial.Count <= 4)
            {
                return "";
            }

            string deviceDigest = UtilSecurity.GetDeviceDigest("<device-digest-key>");

            return deviceDigest.ToLower();
        }
        /// <summary>
        /// 获取CPU序列号
        /// </summary>
        /// <returns></returns>
        public static string GetCPUSerialNumber()
        {
            // Takes the ProcessorId of the first Win32_Processor instance; a WMI failure gives "",
            // and so does the absence of any instance.
            try
            {
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection mn = mc.GetInstances();
                string strSeriand = "";
                foreach (ManagementObject mo in mn)
                {
                    strSeriand = mo.Properties["ProcessorId"].Value.ToString();
                    break;
                }
                return strSeriand;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取硬盘序列号
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskSerialNumber()
        {
            // Skips drives whose InterfaceType contains USB and keeps the longest trimmed
            // SerialNumber among the others. A drive whose serial cannot be read is skipped, and
            // any other failure gives "".
            try
            {
                ManagementClass mc = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection mn = mc.GetInstances();
                string strSeriand = "";
                foreach (ManagementObject mo in mn)
                {
                    string str = mo.Properties["InterfaceType"].Value.ToString().ToUpper();
                    if (str.IndexOf("USB") < 0)
                    {
                        //有些光驱读取空盘时会报错
                        try
                        {
                            str = mo.Properties["SerialNumber"].Value.ToString().Trim();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                            continue;
                        }

                        if (str.Length > strSeriand.Length)
                        {
                            strSeriand = str;
                        }
                    }
                }
                return strSeriand;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// 获取物理介质序列号
        /// </summary>
        /// <returns></returns>
        public static string GetHardDiskSerialNumberWithUSB()
        {
            // Returns the trimmed SerialNumber of the first Win32_PhysicalMedia row, without
            // filtering out USB media; "" on failure or when there are no rows.
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
                string strhard = "";
                foreach (ManagementObject mo in searcher.Get())
                {
                    strhard = mo["SerialNumber"].ToString().Trim();
                    break;
                }
                return strhard;
            }
            catch
            {
                return "";
            }
        }

        //获取网卡硬件地址。
        public static string GetNetCardMACAddress()
        {
            // Returns the MAC address of the first adapter whose manufacturer is not Microsoft and
            // which has one; "" on failure.
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapter WHERE ((MACAddress Is Not NULL) AND (Manufacturer <> 'Microsoft'))");
                string strMac = "";
                foreach (ManagementObject mo in searcher.Get())
                {
                    strMac = mo["MACAddress"].ToString().Trim();
                    break;
                }
                return strMac;
            }
            catch
            {
                return "";
            }
        }

        //获取BIOS编号
        public static string GetBIOSSerialNumber()
        {
            // Serial of the first Win32_BIOS row, or "" on failure.
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_BIOS");
                string strBIOS = "";
                foreach (ManagementObject mo in searcher.Get())
                {
                    strBIOS = mo.GetPropertyValue("SerialNumber").ToString().Trim();
                    break;
                }
                return strBIOS;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Reads the volume serial of drive C: directly; unlike the methods above it has no catch,
        /// so WMI errors reach the caller.
        /// </summary>
        public static string GetDiskVolumeSerialNumber()
        {
            ManagementClass mclass = new ManagementClass("win32_NetworkAdapterConfiguration");
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"c:\"");
            disk.Get();
            return disk.GetPropertyValue("VolumeSerialNumber").ToString();
        }

        /// <summary>
        /// Forwards the raw message to the form and returns whether the form reports success.
        /// </summary>
        public async Task<bool> PrintALabel(string message)
        {
            bool success = await this.mForm.PrintALabel(message);
            return success;
        }

        /// <summary>
        /// Runs an async action on a new STA thread that has its own WinForms message loop. The
        /// returned task completes or faults along with the action.
        /// </summary>
        public static Task TaskRunSTA(Func<Task> action)
        {
            // RunContinuationsAsynchronously keeps the continuations of awaiting callers from
            // running inline on the STA thread when the result is set.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                async void onIdle(object sender, EventArgs e)
                {
                    // Idle fires whenever the loop runs dry, so the handler detaches first;
                    // otherwise the action would start again on the next idle.
                    Application.Idle -= onIdle;
                    try
                    {
                        await action.Invoke();
                        tcs.SetResult(null);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                    // Ending the message loop lets Application.Run return and the thread finish,
                    // whether the action succeeded or failed.
                    Application.ExitThread();
                }
                Application.Idle += onIdle;
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        public string getElementBase64_A(string message)
        {
            return ElementBase64.GetBase64PNG(message);
        }

        //根据数据和协议编码进行打印
        public async Task<bool> PrintALabelWithData(string message)
        {
            // Same forwarding as PrintALabel; the two entry points behave identically.
            bool success = await this.mForm.PrintALabel(message);

            return success;
        }

        /// <summary>
        /// Posts a print-task request to the cloud API with the label code, the parsed data JSON,
        /// quantity and copies, authenticated by a token header. On success it routes the returned
        /// PDF to the image folder, to a PDF copy, or to a real printer. It returns false after
        /// showing a message box when the service reports an error, when the print status is not
        /// "0", or when local printing fails. Malformed data JSON or an HTTP error status throws
        /// instead.
        /// </summary>
        public async Task<bool> RemotePrint(string token, string printerName, string labelCode, int orientation, float pageWidth, float pageHeight, string data, int qty, int copies)
        {
            string url = CloudConfig.url_api_server + "cloud/api/print/task/create";
            // 标签编码、标签名称、明码， JSON

            string jsonStr =
            JsonSerializer.Serialize(new
            {
                labelCode = labelCode, //
                LabelName = "",
                Entry = JsonDocument.Parse(data),
                Qty = qty, //标签数量
                Copies = copies, //打印份数
                Option = new
                {
                    key = "1",
                    value = "打印为矢量PDF文件",
                }
            });

            var jsonContent = new StringContent(jsonStr, System.Text.Encoding.UTF8, "application/json");

            HttpClient httpClient = new HttpClient();
            // A request still pending after 30 seconds is cancelled and throws.
            httpClient.Timeout = new TimeSpan(0, 0, 30);
            httpClient.DefaultRequestHeaders.Add("token", token);
            HttpResponseMessage response = await httpClient.PostAsync(url, jsonContent);

            response.EnsureSuccessStatusCode();

            string jsonResponse1 = await response.Content.ReadAsStringAsync();
            JsonDocument jsonDocument = JsonDocument.Parse(jsonResponse1);
            JsonElement ok = jsonDocument.RootElement;
            ok = ok.GetProperty("ok");
            bool Ok = ok.GetBoolean();
            if (Ok)
            {
                JsonElement printStatus;
                printStatus = jsonDocument.RootElement;
                printStatus = printStatus.GetProperty("printStatus");
                String printStatusStr = printStatus.GetString();

                // Only status "0" leads to reading pdfBase64; any other value shows
                // printStatusMessage and returns false.
                if (printStatusStr.Equals("0"))
                {
                    try
                    {
                        //文件已经以Base64返回
                        JsonElement fileName1;
                        fileName1 = jsonDocument.RootElement;
                        fileName1 = fileName1.GetProperty("pdfBase64");
                        string pdfBase64Str = fileName1.GetString();

                        //保存文件，保存到程序当前的目录下，覆盖原有文件。
                        byte[] bAll = Convert.FromBase64String(pdfBase64Str);
                        string fileName = System.IO.Path.Combine(Application.StartupPath, "valdalio.pdf");
                        // The fixed file in the startup folder is replaced each time; if deleting
                        // it throws, the write goes to the backup name instead.
                        if (File.Exists(fileName))
                        {
                            try
                            {
                                File.Delete(fileName);
                            }
                            catch (Exception ex)
                            {
                                //可能被占用，改用备用文件名
                                fileName = System.IO.Path.Combine(Application.StartupPath, "valdalio_backup.pdf");
                            }
                        }
                        File.WriteAllBytes(fileName, bAll);

                        //进行打印操作
                        PdfDocument pd = PdfiumViewer.PdfDocument.Load(fileName);

                        // The virtual image printer gets one PNG per page and the virtual PDF
                        // printer gets a copy of the PDF in the desktop image folder. Any other
                        // name is treated as a system printer.
                        if (printerName.Equals(ProjectConfig.ValdalioPrintToImage))
                        {
                            //直接输出图片，不打印
                            PrintToDesktop(pd);
                        }
                        else if (printerName.Equals(ProjectConfig.ValdalioPrintToPDF))
                        {
                            string fileName2 = System.IO.Path.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "valdalio.pdf");
                            File.WriteAllBytes(fileName2, bAll);
                        }
                        else
                        {
                            PrintDocument printDoc = pd.CreatePrintDocument(PdfPrintMode.ShrinkToMargin);
                            printDoc.PrinterSettings.PrinterName = printerName;
                            printDoc.PrinterSettings.Copies = (short)copies;

                            // PaperSize takes hundredths of an inch, so millimetres are divided by
                            // 25.4 and multiplied by 100. In landscape, pageWidth 60 and
                            // pageHeight 100 give a 393 x 236 paper with Landscape set.
                            if (orientation == 1)
                            {
                                //是横向 pageHeight 数值是较大的。
                                //设置纸张大小,
                                PaperSize ps = new PaperSize("标签纸", (int)((pageHeight) / 25.4 * 100), (int)((pageWidth) / 25.4 * 100));
                                printDoc.DefaultPageSettings.PaperSize = ps;
                                printDoc.DefaultPageSettings.Landscape = true;

                            }
                            else
                            {
                                PaperSize ps = new PaperSize("标签纸", (int)((pageWidth) / 25.4 * 100), (int)((pageHeight) / 25.4 * 100));
                                printDoc.DefaultPageSettings.PaperSize = ps;
                                printDoc.DefaultPageSettings.Landscape = false;
                            }

                            // StandardPrintController prints without the progress dialog that the
                            // default controller shows.
                            printDoc.PrintController = new StandardPrintController();

                            printDoc.Print();
                            printDoc = null;
                        }

                        pd.Dispose();
                        pd = null;
                    }
                    catch (Exception ex)
                    {
                        ShowMessage(ex.Message);
                        return false;
                    }
                }
                else
                {
                    JsonElement printStatusMessage;
                    printStatusMessage = jsonDocument.RootElement;
                    printStatusMessage = printStatusMessage.GetProperty("printStatusMessage");
                    ShowMessage(printStatusMessage.GetString());
                    return false;
                }
            }
            else
            {
                JsonElement error;
                error = jsonDocument.RootElement;
                error = error.GetProperty("error");
                ShowMessage(error.GetString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Renders each PDF page into its own PNG in the desktop image folder. Files are named with
        /// one timestamp for the whole run plus a four-digit page index, so page 2 ends in
        /// "_0002.png".
        /// </summary>
        private void PrintToDesktop(PdfDocument pd)
        {
            const float dpc = 609.6f;

            // 获取 PDF 文档的页数
            int pageCount = pd.PageCount;
            Size size;
            string fileName;
            string sDatetime = DateTime.Now.ToString("yyMMddHHmmss");
            for (int i = 0; i <= pageCount - 1; i++)
            {
                size = new System.Drawing.Size();
                // Page sizes are in points (1/72 inch): a 72-point-wide page becomes 609 pixels,
                // since 72 / 72 * 609.6 is truncated to 609.
                size.Width = (int)(pd.PageSizes[i].Width / 72 * dpc);
                size.Height = (int)(pd.PageSizes[i].Height / 72 * dpc);
                fileName = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "VALDALIO_" + sDatetime + "_" + i.ToString("0000") + ".png");
                Bitmap img = new Bitmap(size.Width, size.Height);
                Graphics graphics = Graphics.FromImage(img);
                pd.Render(i, graphics, 300, 300, new Rectangle(0, 0, size.Width, size.Height), true);
                img.Save(fileName, ImageFormat.Png);
                graphics.Dispose();
                img.Dispose();
            }
        }

        private DialogResult ShowMessage(string message)
        {
            return MessageBox.Show(message, "提示信息", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        public string GetMessageInfo()
        {
            return CloudConfig.APP_TITLE;
        }

        public void ReceivedMessage(string arg)
        {
            Console.WriteLine(arg);
        }

        /// <summary>
        /// Asks JobBase for the job's result images and answers {ok:false} when it returns null,
        /// otherwise {ok:true, base64:[...]}. It does not use the shared Ok/Err envelope.
        /// </summary>
        public string GetPrintResult(int jobId)
        {
            List<string> base64 = null;
            base64 = JobBase.CheckPrintResult(jobId);

            if (base64 == null)
            {
                Hashtable mapRetrun0 = new Hashtable()
                {
                       { "ok", false},
                };
                string json0 = UtilJson.SerializeHashtable(mapRetrun0);
                return json0;
            }
            Hashtable mapRetrun = new Hashtable()
                {
                       { "base64", base64},
                       { "ok", true},
                };
            string json = UtilJson.SerializeHashtable(mapRetrun);
            return json;
        }


        /// <summary>
        /// Lists the system printers, then the configured own printers by name, then the virtual
        /// image printer, all under data.printers in the shared envelope. Any failure is logged and
        /// returned as an error response.
        /// </summary>
        public string GetPrinterList()
        {
            try
            {
                List<String> printers = UtilPrinter.GetPrinters();
                foreach (var printer in ProjectConfig.BradenexPrinters.Values)  // 加入自有打印机
                {
                    printers.Add(printer.Name);
                }
                printers.Add(ProjectConfig.ValdalioPrintToImage);   //加入虚拟的打印机

                this.Ok("printers", printers);
            }
            catch (Exception e)
            {
                Log.Error(e);
                this.Err(e);
            }
            return this.getReturnResponse();
        }

        /// <summary>
        /// Like GetPrinterList, but returns printer objects. System printers are wrapped with
        /// DataFormat "Ripe" and configured ones are added as they are. Three virtual entries
        /// follow, for image, desktop and PDF output.
        /// </summary>
        public string GetPrinterListPro()
        {
            List<BradenexPrinter> printers = new List<BradenexPrinter>();
            try
            {

                List<string> dos = UtilPrinter.GetPrinters();
                foreach (var printer in dos)
                {
                    printers.Add(new BradenexPrinter
                    {
                        Name = printer,
                        DataFormat = "Ripe"
                    });
                }
                foreach (var printer in ProjectConfig.BradenexPrinters.Values)  // 加入自有打印机
                {
                    printers.Add(printer);
                }
                printers.Add(new BradenexPrinter   //加入虚拟的打印机
                {
                    Name = ProjectConfig.ValdalioPrintToImage,
                    DataFormat = "Ripe"
                });

                printers.Add(new BradenexPrinter   //加入虚拟桌面打印机
                {
                    Name = ProjectConfig.ValdalioPrintToDesktop,
                    DataFormat = "Ripe"
                });
                printers.Add(new BradenexPrinter   //加入PDF打印机
                {
                    Name = ProjectConfig.ValdalioPrintToPDF,
                    DataFormat = "Ripe"

                });
                this.Ok("printers", printers);
            }
            catch (Exception e)
            {
                Log.Error(e);
                this.Err(e);
            }
            return this.getReturnResponse();
        }

        //测试菜单用
        public string GetPrinterListPro1()
        {
            return "test success";
        }
        /// <summary>
        /// Collects the names of the installed font families into data.fonts.
        /// </summary>
        public string GetFontList()
        {
            ArrayList fonts = new ArrayList();
            try
            {
                System.Drawing.Text.InstalledFontCollection fontCollection = new System.Drawing.Text.InstalledFontCollection();
                foreach (System.Drawing.FontFamily item in fontCollection.Families)
                {
                    fonts.Add(item.Name);
                }

                this.Ok("fonts", fonts);
            }
            catch (Exception e)
            {
                Log.Error(e);
                this.Err(e);
            }
            return this.getReturnResponse();
        }

        ///**
        // * 正确返回的内容
        // * @param key
        // * @param obj
        // */
        public void Ok(string key, object obj)
        {
            this.ok(key, obj, true);
        }

        public void Ok(string key, object obj, bool replace)
        {
            this.ok(key, obj, replace);
        }
        /// <summary>
        /// Creates the result table on first use; an existing key is removed and re-added, so the
        /// last value stored under a key wins.
        /// </summary>
        private void ok(string key, object obj, bool replace)
        {
            if (htbReturnData == null)
            {
                htbReturnData = new Hashtable();
            }
            if (htbReturnData.ContainsKey(key))
            {
                htbReturnData.Remove(key);
                htbReturnData.Add(key, obj);
            }
            else
            {
                htbReturnData.Add(key, obj);
            }
        }
        //    /**
        //     * 错误的返回
        //     * @param ex
        //     * @param error
        //     */
        public void Err(Exception e, string error)
        {
            this.err(e, error);
        }
        public void Err(string error)
        {
            this.err(null, error);
        }
        public void Err(Exception e)
        {
            this.err(e, "");
        }
        /// <summary>
        /// Each error adds one entry: the prefix text followed by the exception message. Err(ex,
        /// "load: ") adds "load: " plus ex.Message, and Err(ex) uses no prefix.
        /// </summary>
        private void err(Exception e, string error)
        {
            if (listErr == null)
            {
                listErr = new ArrayList();
            }
            if (e != null)
            {
                listErr.Add(error + e.Message);
            }
            else
            {
                listErr.Add(error);
            }
        }

        /// <summary>
        /// Builds the envelope from whatever Ok and Err collected since the last response. With no
        /// errors it holds the OK flag true, data, msg "success" and code 0. With errors it holds
        /// the flag false, data null, message as the error list, msg as the errors joined by
        /// newlines, and code -1.
        /// </summary>
        public string getReturnResponse()
        {
            Hashtable ret = new Hashtable();
            if (listErr == null)
            {
                ret.Add(BradeNex.Framework.Config.GlobalConfig.OK, true);
                ret.Add("data", htbReturnData);
            }
            else
            {
                ret.Add(BradeNex.Framework.Config.GlobalConfig.OK, false);
                ret.Add("data", null);
                ret.Add("message", listErr);
                ret.Add("msg", String.Join("\n", listErr.ToArray()));
            }

            if (listErr == null)
            {
                if (!(ret.ContainsKey("msg")))
                {
                    ret.Add("msg", "success");
                }

                if (!(ret.ContainsKey("code")))
                {
                    ret.Add("code", 0);
                }
            }
            else
            {
                if (!(ret.ContainsKey("code")))
                {
                    ret.Add("code", -1);
                }
            }



            string json = JsonSerializer.Serialize(ret);
            // Both collections are cleared after serialising so the next call starts empty.
            // Results from a call that never reaches this method carry over into the next
            // response.
            htbReturnData = null;
            listErr = null;
            return json;
        }

    }
}
