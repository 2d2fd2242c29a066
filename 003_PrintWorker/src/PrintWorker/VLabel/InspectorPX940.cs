/*
 * Runs a networked print-and-verify printer over three TCP connections to the host chosen by
 * SetPrinter. Port 9301 carries command requests and their replies. Ports 9302 (verification
 * feedback) and 9303 (captured label images) are each read on a background thread that raises a
 * receive handler. All state is static, so there is one printer connection per process. The calls
 * must come in this order: SetPrinter, then SetTaskId (the folder where files are saved), then
 * optionally SetBarcodePosition and InspectorData, then ConnectPX940, then setting Printing. For
 * each verification result, the feedback handler saves the XML, checks barcode values for repeats,
 * voids failed labels, raises onReceivedInspectorData, and sends Pass or Fail back over the
 * command channel.
 */
using BradeNex.Framework.Util;
using static PrintWorker.VLabel.Inspector;
using PrintWorker.PX940;
using PrintWorker.Printer;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Net;
using System.Printing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace PrintWorker.VLabel
{
    internal class InspectorPX940
    {
        private static NetworkConnection mNSCommand = null;
        private static NetworkConnection mNSFeedback = null;
        private static NetworkConnection mNSImage = null;
        private static byte[] mBuffer = new byte[10485760];
        private static bool mWarningOpened = false;
        private static Thread mThreadFeedback = null;
        private static Thread mThreadImage = null;
        /// <summary>
        /// Outcome of the verification being handled now. The feedback handler sets it for each
        /// label and reads it straight after.
        /// </summary>
        private static InspectorResult _result = InspectorResult.None;
        private static HashSet<string> hsKeys = new HashSet<string>();
        /// <summary>
        /// For each field key, the barcode values already accepted in this process. Nothing here
        /// clears it, not even Restart, so repeats are checked against every value seen since the
        /// process started.
        /// </summary>
        private static Dictionary<string, HashSet<string>> dicKeys = new Dictionary<string, HashSet<string>>();

        //串口通信使用的
        private static SerialPort serialPort1 = new System.IO.Ports.SerialPort();

        private static int inspectorDataIndex = -1;
        /// <summary>
        /// Barcode values the caller supplies for each field key. These also count as repeats. Null
        /// means only dicKeys is checked.
        /// </summary>
        private static Dictionary<string, HashSet<string>> _inspectorData = null;
        /// <summary>
        /// Maps a field key to the barcode ID the printer reports. While it is null, no barcode
        /// values are read or checked.
        /// </summary>
        private static Dictionary<string, string> _inspectorPosition = null;
        private static Object mLockFeedback = new Object();
        /// <summary>
        /// Makes bitmap building and saving in the image handler run one at a time.
        /// </summary>
        private static Object mLockImage = new Object();

        /// <summary>
        /// The handler may set stopped to true to end the print run. The feedback handler then
        /// clears Printing and skips the rest of the current packet.
        /// </summary>
        public delegate void ReceivedInspectorData(InspectorResult result, string labelId, Hashtable ht, out bool stopped);
        public static event ReceivedInspectorData onReceivedInspectorData;
        private static string mDirectory = "";

        /// <summary>
        /// Default host, replaced by SetPrinter. The CUPS path may set it to null, and ConnectPX940
        /// then fails.
        /// </summary>
        private static string mPrinterIP = "192.168.1.43";

        /// <summary>
        /// Each flag is set as soon as its own port opens. If a later port fails, the earlier flags
        /// stay true.
        /// </summary>
        private static bool cmdChannelConnected = false;
        private static bool imageChannelConnected = false;
        private static bool feedbackChannelConnected = false;

        public static bool CommandChannelConnected()
        {
            return cmdChannelConnected;
        }

        public static bool ImageChannelConnected()
        {
            return imageChannelConnected;
        }

        public static bool FeedbackChannelConnected()
        {
            return feedbackChannelConnected;
        }

        /// <summary>
        /// Finds the local print queue with this exact, case-sensitive name and takes its printer's
        /// IP from the queue port. It returns false when no queue matches, or when the port
        /// resolves to no IP and its name is not an IP literal either. Without System.Printing
        /// (Mono) the queue is a CUPS queue, whose port is its device URI: its host is the IP.
        /// </summary>
        public static bool SetPrinter(string printerName)
        {
            try
            {
                return SetPrintQueue(printerName);
            }
            catch (FileNotFoundException)
            {
                // 没有 System.Printing：CUPS 队列的设备URI，如 socket://192.168.1.43:9100
                string uri = UtilPrinterDriver.GetCupsOption(printerName, "device-uri");
                if (uri == null)
                    return false;
                // The URI host must parse as an IP address. A URI with a host name gives null and
                // false.
                mPrinterIP = Uri.TryCreate(uri, UriKind.Absolute, out Uri u) && IPAddress.TryParse(u.Host, out var _) ? u.Host : null;
                return mPrinterIP != null;
            }
        }

        /// <summary>
        /// The lookup through System.Printing, which Mono lacks: compiling this method throws
        /// FileNotFoundException to its caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool SetPrintQueue(string printerName)
        {
            // 获取所有打印队列
            LocalPrintServer printServer = new LocalPrintServer();
            PrintQueueCollection printerQueues = printServer.GetPrintQueues();

            foreach (PrintQueue pq in printerQueues)
            {
                // Logs every queue it looks at, up to and including the one that matches.
                Console.WriteLine("打印机名称: " + pq.Name);
                Console.WriteLine("位置: " + pq.Location);
                Console.WriteLine("队列端口: " + pq.QueuePort.Name);

                if (pq.Name.Equals(printerName))
                {
                    mPrinterIP = GetPrinterIPFromPortName(pq.QueuePort.Name);
                    if (mPrinterIP == null)
                    {
                        // Fallback for ports that are simply named after the printer's IP address.
                        if (IPAddress.TryParse(pq.QueuePort.Name, out var _))
                        {
                            mPrinterIP = pq.QueuePort.Name;
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks WMI for the port. The backslash and single quote are escaped so the name stays
        /// inside the WQL string literal. A standard TCP/IP port gives its HostAddress. Otherwise,
        /// ports named IP_ or PORTPROMPT: give the text before the first colon of their
        /// Description, so "host:9100" yields "host". Returns null when neither lookup matches.
        /// </summary>
        public static string GetPrinterIPFromPortName(string portName)
        {
            string escapedPortName = (portName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");

            // 方法 1：通过 Win32_TCPIPPrinterPort 获取 IP
            string query = $"SELECT * FROM Win32_TCPIPPrinterPort WHERE Name = '{escapedPortName}'";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Returns on the first row even when HostAddress is null, so the second lookup
                    // is skipped in that case.
                    return queryObj["HostAddress"]?.ToString();
                }
            }

            // 方法 2：通过 Win32_PrinterPort 获取描述信息
            query = $"SELECT * FROM Win32_PrinterPort WHERE Name = '{escapedPortName}'";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    if (queryObj["Name"].ToString().StartsWith("IP_") ||
                        queryObj["Name"].ToString().StartsWith("PORTPROMPT:"))
                    {
                        string desc = queryObj["Description"]?.ToString();
                        if (desc != null && desc.Contains(":"))
                        {
                            return desc.Split(':')[0]; // 提取 IP 地址
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds data/inspector/&lt;taskId&gt; under the application path, creating each level if
        /// it is missing. Saved images and XML files go there.
        /// </summary>
        public static void SetTaskId(string taskId)
        {
            string dir = UtilFile.Combine(UtilEnv.ApplicationPath, "data");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dir = UtilFile.Combine(dir, "inspector");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            dir = UtilFile.Combine(dir, taskId);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // The trailing backslash is needed because file names are added later by plain string
            // concatenation.
            mDirectory = dir + @"\";
        }

        public static Dictionary<string, HashSet<string>> InspectorData
        {
            get{ return _inspectorData; }
            set{ _inspectorData = value; }
        }

        public static void SetBarcodePosition(Dictionary<string, string> map)
        {
            _inspectorPosition = map;
        }

        private static bool _printing = false;
        public static bool Printing
        {
            get { return _printing; }
            set { _printing = value; }
        }

        private static string _lastKeyValue = "";
        public static string LastKeyValue
        {
            get { return _lastKeyValue; }
            set { _lastKeyValue = value; }
        }

        /// <summary>
        /// Clears the caller's barcode data and the printing flag, then closes and reopens all
        /// three channels. dicKeys and the printer IP are kept.
        /// </summary>
        public static bool Restart()
        {
            InspectorData = null;
            _printing = false;
            ClosePX940();
            return ConnectPX940();
        }

        public static bool CancelAllJobs()
        {
            // "00" means success. Any other code, "error", or "" (when not connected) is logged
            // and gives false.
            string response = SendCommandToPrinter(
                    "<VII Action=\"CancelAllJobs\"></VII>\n",
                    "<VII Action=\"CancelAllJobs\" Status=.+</VII>\n");
            if (response == "00")
                return true;
            else
            {
                Log.Error("CancelAllJobs Error:" + response);
                return false;
            }
        }

        /// <summary>
        /// Opens the command, feedback and image ports in that order and stops with false at the
        /// first one that fails. Ports opened before the failure stay open until ClosePX940. Any
        /// exception, including IPAddress.Parse failing on a null or malformed IP, is written to
        /// the console and gives false.
        /// </summary>
        public static bool ConnectPX940() 
        {
            try
            {
                // Create network connection that will be used for sending commands
                IPAddress ipAddress = System.Net.IPAddress.Parse(mPrinterIP);
                mNSCommand = new NetworkConnection(ipAddress, 9301);
                bool connected = mNSCommand.OpenPort();
                if (!connected)
                    return false;
                else
                    cmdChannelConnected = true;

                // Create network connection that will be used to receive
                // feedback data
                mNSFeedback = new NetworkConnection(ipAddress, 9302);
                connected = mNSFeedback.OpenPort();
                if (!connected)
                    return false;
                else
                    feedbackChannelConnected = true;

                // Create network connection that will be used to receive image data
                mNSImage = new NetworkConnection(ipAddress, 9303);
                connected = mNSImage.OpenPort();
                if (!connected)
                    return false;
                else
                    imageChannelConnected = true;

                Console.WriteLine("连接服务器成功");
                // Register event handlers

                mNSFeedback.FeedbackDataReceive += MNSFeedback_FeedbackDataReceive;
                // Run thread that will keep receiving feedback data as they
                // arrive
                mThreadFeedback = new Thread(() =>
                {
                    mNSFeedback.ReceiveFeedbackData();
                });
                mThreadFeedback.Start();

                mNSImage.ImageDataReceive += MNSImage_ImageDataReceive;
                mThreadImage = new Thread(() =>
                {
                    mNSImage.ReceiveImageData();
                });
                mThreadImage.Start();

                // Set SDK to Asynchronous mode.
                string cmd = String.Format("<VII Action=\"SetExecutionMode\"><Option>{0}</Option></VII>\n",
                                      "Async");
                string response = SendCommandToPrinter(cmd, "<VII Action=\"SetExecutionMode\" Status=.+</VII>\n");

                // Set verification mode
                cmd = String.Format("<VII Action=\"SetVerifierMode\"><Option>{0}</Option></VII>\n",
                                      2);
                response = SendCommandToPrinter(cmd, "<VII Action=\"SetVerifierMode\" Status=.+</VII>\n");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Turns one raw image packet into a grayscale JPEG named after its ID in the task folder.
        /// Malformed packets and any exception are only written to debug output.
        /// </summary>
        private static void MNSImage_ImageDataReceive(object sender, DataReceiveEventArgs e)
        {
            string id = string.Empty;
            string str = string.Empty;
            try
            {
                // ISO-8859-1 maps each byte 0–255 to exactly one character and back, so binary
                // pixel data survives the text regex unchanged. Singleline lets "." match newline
                // bytes inside the image data.
                str = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(e.Data);

                Match m = Regex.Match(str, "<VII Action=\"ImageTransfer\" Type=\"RAW\" ID=\"(?<id>\\d+)\" Width=\"(?<width>\\d+)\">\n"
                                            + "<Image>(?<data>.+)</Image>\n"
                                            + "</VII>\n",
                                            RegexOptions.Singleline);
                if (m.Success)
                {
                    id = m.Groups["id"].Value;
                    int width = System.Convert.ToInt32(m.Groups["width"].Value);
                    byte[] data = Encoding.GetEncoding("ISO-8859-1").GetBytes(m.Groups["data"].Value);
                    // Assumes rows of exactly `width` bytes. For example, 40000 bytes at width 200
                    // gives 200 rows. Any remainder is dropped and not copied below.
                    Int32 height = data.Length / width;

                    lock (mLockImage)
                    {
                        using (MemoryStream stream = new MemoryStream(data))
                        {
                            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format8bppIndexed))
                            {
                                ColorPalette pal = bitmap.Palette;

                                // Grayscale palette: index i maps to red, green and blue all equal
                                // to i.
                                for (int i = 0; i < 256; i++)
                                {
                                    pal.Entries[i] = Color.FromArgb((int)0, i, i, i);
                                }

                                bitmap.Palette = pal;

                                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                                                                        ImageLockMode.WriteOnly, bitmap.PixelFormat);

                                // Copy data from byte array to bitmap
                                IntPtr pNative = bitmapData.Scan0;
                                // Copies row by row because the bitmap Stride is padded to a
                                // multiple of 4 bytes and can be larger than width. For example,
                                // width 201 gives a stride of 204.
                                for (int row = 0; row < height; row++)
                                {
                                    System.Runtime.InteropServices.Marshal.Copy(data, row * width, IntPtr.Add(pNative, row * bitmapData.Stride), width);
                                }
                                bitmap.UnlockBits(bitmapData);
                                // Rotating 180° and then flipping on X is the same as a vertical
                                // flip, so the rows are stored bottom to top.
                                bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);

                                // With no SetTaskId call, mDirectory is "" and the file is written
                                // relative to the current directory.
                                bitmap.Save(mDirectory + id + ".jpg", ImageFormat.Jpeg);
                            }
                        }
                    }
                }
                else
                {
                    Debug.WriteLine("Received image data format is not correct.");
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Processes one feedback packet. The packet is split on "&lt;/VII&gt;\n" and the
        /// terminator is put back on each piece. The empty piece after the last terminator matches
        /// neither tag check. labelId is declared outside the loop, so it carries over from one
        /// piece to the next.
        /// </summary>
        private static void MNSFeedback_FeedbackDataReceive(object sender, DataReceiveEventArgs e)
        {
            String s = Encoding.ASCII.GetString(e.Data);

            string labelId = "";
            string result = "";
            string status;
            string[] del = { "</VII>\n" };
            string[] strs = s.Split(del, StringSplitOptions.None);

            foreach (string j in strs)
            {
                string sj = j + "</VII>\n";

                Hashtable ht = new Hashtable();

                if (sj.IndexOf("<PrintJobStatus>") > -1)
                {
                    string jobstatus = "";
                    int labelIdStart = sj.IndexOf("<LabelID>");
                    int labelIdEnd = sj.IndexOf("</LabelID>");
                    int jobstatusStart = sj.IndexOf("<PrintJobStatus>");
                    int jobstatusEnd = sj.IndexOf("</PrintJobStatus>");

                    // The +9 and +16 offsets are the lengths of "<LabelID>" and
                    // "<PrintJobStatus>". The "> 0" test also rejects a tag that sits at index 0.
                    if (labelIdStart > 0 && labelIdEnd > labelIdStart)
                    {
                        labelId = sj.Substring(labelIdStart + 9, labelIdEnd - labelIdStart - 9);
                    }
                    if (jobstatusStart > 0 && jobstatusEnd > jobstatusStart)
                    {
                        jobstatus = sj.Substring(jobstatusStart + 16, jobstatusEnd - jobstatusStart - 16);
                    }
                    string filename = mDirectory + labelId + "_" + jobstatus + ".txt";
                }

                if (sj.IndexOf("<VerificationResult>") > -1)
                {
                    System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                    // On a developer machine, the raw piece is also copied to a fixed desktop
                    // path.
                    if (global::PrintWorker.Config.ProjectConfig.IS_DEVELOPER_PC)
                    {
                        File.WriteAllText(global::PrintWorker.Config.ProjectConfig.PATH_VALDALIO_IMG_DESKTOP + "t.xml", sj);
                    }
                    // Removing the declaration stops LoadXml failing when any text comes before it
                    // in the piece.
                    sj = sj.Replace("<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "");
                    xmlDoc.LoadXml(sj);

                    // Each verification piece must contain /VII/LabelID and
                    // /VII/VerificationResult. Otherwise SelectSingleNode returns null and the
                    // next line throws.
                    System.Xml.XmlNode xn = xmlDoc.SelectSingleNode("/VII/LabelID");
                    labelId = xn.InnerText;
                    xn = xmlDoc.SelectSingleNode("/VII/VerificationResult");
                    result = xn.InnerText;

                    if (labelId != "")
                    {
                        string filename = mDirectory + labelId + ".xml";
                        // Rejects label IDs containing ".." or separators that would place the
                        // file outside the task folder.
                        if (IsPathInDirectory(mDirectory, filename))
                        {
                            File.WriteAllText(filename, sj);
                        }
                        else
                        {
                            Log.Error("LabelID is not a valid file name:" + labelId);
                        }

                        if (UtilString.Equals(result, "Pass"))
                        {
                            _result = InspectorResult.OK;

                            if (_inspectorPosition != null)
                            {
                                // Each reported barcode is matched to the first field key whose
                                // position equals the barcode's ID. A value is a repeat if it was
                                // already accepted under the same key or is in the caller's set
                                // for that key. A repeat is not recorded again. For example, with
                                // key "SN" mapped to ID "2", value "A1" is accepted the first
                                // time, and a later label with "A1" gives SequenceAlert.
                                XmlNodeList nodeList = xmlDoc.SelectNodes("/VII/VerificationReport/Label/Barcode");
                                foreach (XmlNode node in nodeList)
                                {
                                    string barcodeId = node.Attributes.GetNamedItem("ID").InnerText;
                                    string symbology = node.SelectSingleNode("Symbology").InnerText;
                                    string barcodeValue = node.SelectSingleNode("Data").InnerText;
                                    string grade = node.SelectSingleNode("Grade").InnerText;
                                    int x = int.Parse(node.SelectSingleNode("XPos").InnerText);
                                    int y = int.Parse(node.SelectSingleNode("YPos").InnerText);

                                    HashSet<string> hsReceived = new HashSet<string>();
                                    HashSet<string> hsKeysTemp = hsKeys;

                                    foreach (string key in _inspectorPosition.Keys)
                                    {
                                        string position = _inspectorPosition[key];

                                        if (barcodeId== position)
                                        {
                                            if (_inspectorData != null)
                                            {
                                                if(_inspectorData.ContainsKey(key))
                                                {
                                                    hsReceived = _inspectorData[key];
                                                }
                                            }

                                            if (!dicKeys.ContainsKey(key))
                                            {
                                                dicKeys.Add(key, new HashSet<string>());
                                            }

                                            hsKeysTemp = dicKeys[key];

                                            if (hsKeysTemp.Contains(barcodeValue) ||
                                                hsReceived.Contains(barcodeValue))
                                            {
                                                _result = InspectorResult.SequenceAlert;
                                                Log.Error("检测到序列号重复，序列号：" + barcodeValue);
                                            }
                                            else
                                            {
                                                hsKeysTemp.Add(barcodeValue);
                                            }

                                            // The value goes into ht even when it is a repeat, so
                                            // the event handler still sees it.
                                            ht.Add(key, barcodeValue);
                                            break;
                                        }
                                    }
                                }
                            }
                                
                        }
                        else
                        {
                            // Any result other than "Pass", compared through UtilString.Equals,
                            // counts as a quality alert.
                            _result = InspectorResult.NormalAlert;
                        }

                        if (!_printing)
                        {
                            // With no print run, a failure only shows a modal message box on the
                            // feedback thread, which blocks further feedback until it is closed.
                            // No event is raised and no result is sent to the printer.
                            if (_result != InspectorResult.OK)
                            {
                                string msg = "检测到标签质量问题（当前无打印任务）。";
                                Log.Error(msg);
                                DialogResult dr = MessageBox.Show(msg, "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            // During a print run, a failed label is voided first, then the event
                            // is raised, and then Fail or Pass is sent back.
                            if (_result != InspectorResult.OK) // 检测到标签问题，先废弃此标签
                            {
                                string cmd = String.Format("<VII Action=\"VoidLabel\"><LabelID>{0}</LabelID><Option>{1}</Option></VII>\n", labelId,
                                                                        "Single");
                                status = SendCommandToPrinter(cmd, "<VII Action=\"VoidLabel\" Status=.+</VII>\n");
                            }

                            bool stopped = false;
                            // The event is invoked without a null check, so a subscriber must be
                            // attached before Printing is set.
                            onReceivedInspectorData(_result, labelId, ht, out stopped);

                            if (_result != InspectorResult.OK)
                            {
                                status = DoEnsureResultToPrint(labelId, "Fail");
                            }
                            else
                            {
                                status = DoEnsureResultToPrint(labelId, "Pass");
                            }

                            // Stopping clears both printing flags, and the break skips any
                            // remaining pieces of this packet.
                            if (stopped)
                            {
                                _printing = false;
                                global::PrintWorker.Config.ProjectConfig.PrintStopped = false;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves both paths to full paths, with an empty directory meaning the current one. A
        /// separator is added to the base so that a sibling folder is not treated as inside it:
        /// base ".../t1/" does not contain ".../t10/x.xml". The comparison ignores case.
        /// </summary>
        private static bool IsPathInDirectory(string directory, string path)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends the Pass or Fail decision for a label and repeats it once if the status is "01".
        /// Any final status other than "00" is only written to debug output. The status string is
        /// returned.
        /// </summary>
        public static string DoEnsureResultToPrint(string labelId, string arg)
        {
            string cmd = String.Format("<VII Action=\"SendVerificationResult\"><LabelID>{0}</LabelID><VerificationResult>{1}</VerificationResult></VII>\n",
                                labelId, arg);
            string status = SendCommandToPrinter(cmd, "<VII Action=\"SendVerificationResult\" Status=.+</VII>\n");
            if (status == "01")
            {
                status = SendCommandToPrinter(cmd, "<VII Action=\"SendVerificationResult\" Status=.+</VII>\n");
            }            
            if (status != "00")
            {
                Debug.Print("result=" + status);
            }

            return status;
        }

        private static string SendCommandToPrinter(string command, string commandResponsePattern)
        {
            // Without a command connection, shows a message box and returns "". Callers treat ""
            // as failure.
            if (!cmdChannelConnected)
            {
                MessageBox.Show("Please first setup connection to command channel.");
                return "";
            }
            else
            {
                string receivedString = mNSCommand.SendReceive(command, commandResponsePattern, false);

                if (receivedString != "")
                {
                    int statusIndex = receivedString.IndexOf("Status=");
                    // Skips "Status=" and the opening quote, then takes two characters. For
                    // example, Status="02" yields "02". Codes 00–03 are returned as they are, and
                    // any other code or an empty reply becomes "error".
                    string result = receivedString.Substring(statusIndex + "Status=".Length + 1, 2);
                    if (result == "00")
                    {
                        return "00";
                    }
                    else if (result == "01")
                    {
                        return "01";
                    }
                    else if (result == "02")
                    {
                        return "02";
                    }
                    else if (result == "03")
                    {
                        return "03";
                    }
                    else
                    {
                        return "error";
                    }
                }
                else
                {
                    return "error";
                }
            }
        }

        /// <summary>
        /// The connected flags are cleared first, so SendCommandToPrinter refuses new commands
        /// while the ports close. Each connection is closed and set to null if present, then
        /// PrintStopped and Printing are reset.
        /// </summary>
        public static void ClosePX940()
        {
            cmdChannelConnected = false;
            feedbackChannelConnected = false;
            imageChannelConnected = false;

			if (mNSCommand != null)
			{
				mNSCommand.ClosePort();
                mNSCommand = null;
			}

			if (mNSFeedback != null)
			{
				mNSFeedback.ClosePort();
                mNSFeedback = null;
            }

			if (mNSImage != null)
			{
				mNSImage.ClosePort();
                mNSImage = null;
			}

            global::PrintWorker.Config.ProjectConfig.PrintStopped = false;

            Printing = false;
        }
    }
}
