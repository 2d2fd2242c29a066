/*
 * Drives an inspection server and its indicator lights. Commands go to the server as JSON posts to
 * mServerUrl, and ConnectHawk registers callbacks so the server posts detection results back to
 * this process. ReceiveMessage parses each result, checks serial values against the sets of values
 * already seen, and forwards the outcome either to a local HTTP port or to the
 * onReceivedInspectorData event. All state is static and shared: the result, the seen-value sets,
 * the printing flag and one serial port that every light command opens and closes around a single
 * write. Restart resets that state and then reconnects, so it is the entry point before results
 * are handled.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Windows.Forms;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;

namespace PrintWorker.VLabel
{
    class InspectorHawk
    {
        static byte[] mBuffer = new Byte[2097152];
        /// <summary>
        /// Rebuilt on every access from the configured IP and port, so a configuration change is
        /// used by the next call without restarting.
        /// </summary>
        private static string mServerUrl => "http://" + Config.ProjectConfig.INSPECTOR_SERVER_IP + ":" + Config.ProjectConfig.INSPECTOR_SERVER_PORT + "/general_v1";
        /// <summary>
        /// Set when a segmentation failure switches the warning lights on. The next forwarded
        /// result during printing clears it and restores the normal light pattern.
        /// </summary>
        private static bool mWarningOpened = false;
        /// <summary>
        /// Starts as true; the value is only read and written through DetectionPaused.
        /// </summary>
        private static bool _paused = true;
        public static bool DetectionPaused
        {
            get { return _paused; }
            set { _paused = value; }
        }

        /// <summary>
        /// Kept across calls. Each non-empty message first sets OK or NormalAlert, then a duplicate
        /// may raise it to SequenceAlert. The segmentation-failure path returns before any
        /// assignment, so the previous value remains.
        /// </summary>
        private static Inspector.InspectorResult _result = Inspector.InspectorResult.None;
        static HashSet<string> hsKeys = new HashSet<string>();
        /// <summary>
        /// Maps a lower-cased serial field name to every value seen for it. Entries are only ever
        /// added, and Restart does not clear it, so a value repeated after a restart is still
        /// flagged as a duplicate.
        /// </summary>
        static Dictionary<string, HashSet<string>> dicKeys = new Dictionary<string, HashSet<string>>();
        public delegate void ReceivedInspectorData(Inspector.InspectorResult result, Hashtable ht);
        /// <summary>
        /// Restart assigns null to this event, which drops every subscriber, so handlers must
        /// subscribe again after each restart.
        /// </summary>
        public static event ReceivedInspectorData onReceivedInspectorData;

        /// <summary>
        /// The order matters here: the externally supplied data and the subscribers are dropped,
        /// every light is switched off, printing is cleared, light 2 is switched on, and only then
        /// is the server contacted. The return value is that of ConnectHawk.
        /// </summary>
        public static bool Restart()
        {
            InspectorData = null;
            onReceivedInspectorData = null;
            CloseAllLight();
            _printing = false;
            OpenLight(2);
            Config.ProjectConfig.FormPW.ShowHawk = false;
            return ConnectHawk();
        }

        /// <summary>
        /// Asks the server to start detection. The reply is only logged, so the method returns true
        /// whatever the server answered. There is no try block, so an exception from the post
        /// reaches the caller.
        /// </summary>
        public static bool StartDetection()
        {
            var ht = new HashMap();
            var htData = new HashMap();
            ht.Add("cmd", "state_detection_control");
            htData.Add("start", true);
            ht.Add("data", htData);
            var htResult = UtilAjax.Post(mServerUrl, ht);
            Log.Info(htResult.ToString());
            return true;
        }

        /// <summary>
        /// Sends the window-minimize program command. Like StartDetection, it ignores the reply,
        /// returns true and lets exceptions propagate.
        /// </summary>
        public static bool WindowMinimized()
        {
            var ht = new HashMap();
            var htData = new HashMap();
            ht.Add("cmd", "program_control");
            htData.Add("program_control_code", "window_minimize");
            ht.Add("data", htData);
            var htResult = UtilAjax.Post(mServerUrl, ht);
            Log.Info(htResult.ToString());
            return true;
        }

        /// <summary>
        /// Makes labelCode the server's active product and tags it with taskId. If the current
        /// product already matches (case-insensitive), only the tag is updated. Otherwise the
        /// product list is fetched and a change_product request is sent with automatic start of
        /// detection. The method returns false when a status is not "success", when the code is not
        /// in the list, or on any exception. A true result means the final request was sent; its
        /// reply is not inspected.
        /// </summary>
        public static bool TrySetProduct(string labelCode, string taskId)
        {
            try
            {
                var ht = new HashMap();
                ht.Add("cmd", "cur_product");
                var htResult = UtilAjax.Post(mServerUrl, ht);
                var status = htResult.GetString("status", "");
                if (status == "success")
                {
                    // The "data" field holds a JSON string, so it is deserialized a second time to
                    // reach product_name and product_tag.
                    var ht2 = UtilJson.DeserializeToHashMap(htResult.GetString("data", ""));
                    var productName = ht2.GetString("product_name", "");
                    var productTag = ht2.GetString("product_tag", "");
                    if (labelCode.Equals(productName, StringComparison.OrdinalIgnoreCase))
                    {
                        ht = new HashMap();
                        ht.Add("cmd", "set_cur_product_info");
                        var htData = new HashMap();
                        htData.Add("product_tag", taskId);
                        ht.Add("data", htData);
                        htResult = UtilAjax.Post(mServerUrl, ht);
                        return true;
                    }
                    else
                    {
                        ht = new HashMap();
                        ht.Add("cmd", "products_list");
                        htResult = UtilAjax.Post(mServerUrl, ht);
                        status = htResult.GetString("status", "");
                        if (status == "success")
                        {
                            ht2 = UtilJson.DeserializeToHashMap(htResult.GetString("data", ""));
                            var productList = ht2.GetArrayList("product_list");
                            // The first case-insensitive match wins and returns at once; later
                            // entries are not examined.
                            for (var i = 0; i < productList.Count; i++)
                            {
                                if (labelCode.Equals(productList[i].ToString(), StringComparison.OrdinalIgnoreCase))
                                {
                                    ht = new HashMap();
                                    ht.Add("cmd", "change_product");
                                    var htData = new HashMap();
                                    htData.Add("product_name", labelCode);
                                    htData.Add("product_tag", taskId);
                                    htData.Add("auto_start_detection",true);
                                    ht.Add("data", htData);
                                    htResult = UtilAjax.Post(mServerUrl, ht);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Mirrors the registration in ConnectHawk. It posts the same two topic, URL and path pairs
        /// to the unregister endpoint and also hides the inspector view. With no try block, a
        /// failed post throws to the caller; otherwise the method returns true.
        /// </summary>
        public static bool Unregister()
        {
            Config.ProjectConfig.FormPW.ShowHawk = false;
            var register_callback_url = "http://" + Config.ProjectConfig.INSPECTOR_SERVER_IP + ":"
                    + Config.ProjectConfig.INSPECTOR_SERVER_PORT + "/unregister_callback";
            var ht = new HashMap();
            ht.Add("topic", "detection_result");
            ht.Add("callback_url", "http://localhost:4195");
            ht.Add("callback_path", "/Hawk/detection_result");
            var htResult = UtilAjax.Post(register_callback_url, ht);
            Log.Info(htResult.ToString());
            ht = new HashMap();
            ht.Add("topic", "detection_state");
            ht.Add("callback_url", "http://localhost:4195");
            ht.Add("callback_path", "/Hawk/detection_state");
            htResult = UtilAjax.Post(register_callback_url, ht);
            return true;
        }

        /// <summary>
        /// It checks that the server is reachable through cur_product before registering the
        /// result and state callbacks to localhost:4195. Returns false if
        /// the reply status is not "success" or on any error.
        /// </summary>
        public static bool ConnectHawk()
        {
            try
            {
                var ht = new HashMap();
                ht.Add("cmd", "cur_product");
                var htResult = UtilAjax.Post(mServerUrl, ht);
                var status = htResult.GetString("status", "");
                Log.Info(htResult.ToString());
                if (!status.Equals("success"))
                {
                    return false;
                }
                // Callback registration uses the same host and port as the command endpoint but a
                // different path.
                var register_callback_url = "http://" + Config.ProjectConfig.INSPECTOR_SERVER_IP + ":"
                    + Config.ProjectConfig.INSPECTOR_SERVER_PORT + "/register_callback";
                ht = new HashMap();
                ht.Add("topic", "detection_result");
                ht.Add("callback_url", "http://localhost:4195");
                ht.Add("callback_path", "/Hawk/detection_result");
                htResult = UtilAjax.Post(register_callback_url, ht);
                Log.Info(htResult.ToString());
                ht = new HashMap();
                ht.Add("topic", "detection_state");
                ht.Add("callback_url", "http://localhost:4195");
                ht.Add("callback_path", "/Hawk/detection_state");
                // Only the first registration reply is logged; the second is neither logged nor
                // checked before returning true.
                UtilAjax.Post(register_callback_url, ht);
                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// One port object is shared by all light methods. Each method closes any open session,
        /// sets the configured port name, opens the port, writes one command and closes it again.
        /// </summary>
        static SerialPort serialPort1 = new SerialPort();

        /// <summary>
        /// Only switches the lights off; the server callbacks stay registered until Unregister is
        /// called.
        /// </summary>
        public static void CloseHawk()
        {
            CloseAllLight();
        }

        static int inspectorDataIndex = -1;

        /// <summary>
        /// Externally supplied sets of already-used serial values, keyed by field name.
        /// ReceiveMessage looks keys up after lower-casing, so keys must be lower-case to match. A
        /// null value disables the check.
        /// </summary>
        static Dictionary<string, HashSet<string>> _inspectorData = null;
        public static Dictionary<string, HashSet<string>> InspectorData
        {
            get { return _inspectorData; }
            set { _inspectorData = value; }
        }

        /// <summary>
        /// Gates forwarding in ReceiveMessage. Outside printing, a bad result instead opens a
        /// blocking warning dialog.
        /// </summary>
        static bool _printing = false;
        public static bool Printing
        {
            get { return _printing; }
            set { _printing = value; }
        }

        static string _lastKeyValue = "";
        public static string LastKeyValue
        {
            get { return _lastKeyValue; }
            set { _lastKeyValue = value; }
        }
        /// <summary>
        /// Handles one detection callback body. An empty string does nothing and returns true.
        /// Otherwise the JSON is parsed, a result is chosen, warning lights are driven, and the
        /// outcome is forwarded when printing. It returns false for a blank label, a segmentation
        /// failure or any exception. A null argument throws at the Length check and also ends in
        /// the catch block.
        /// </summary>
        public static bool ReceiveMessage(string data)
        {
            try
            {
                // Collects what is forwarded: one value per serial field name, "sn" and "name"
                // when a duplicate is found, the raw JSON and the image path.
                Hashtable ht = new Hashtable();
                int count = data.Length;
                if (count > 0)
                {
                    var htData = UtilJson.DeserializeToHashMap(data);
                    // "Result" must parse as a boolean. Any other text throws a FormatException,
                    // which the catch below turns into a false return and an on-screen message.
                    if (Boolean.Parse(htData["Result"].ToString()) == true)
                    {
                        _result = Inspector.InspectorResult.OK;
                        var htCameras = UtilJson.DeserializeToHashMap(htData["Cameras"].ToString());
                        // Only camera "#00" is examined; results from other cameras in the same
                        // message are ignored.
                        var ht00 = UtilJson.DeserializeToHashMap(htCameras["#00"].ToString());
                        var htOperations = UtilJson.DeserializeToHashMap(ht00["Operations"].ToString());
                        var htValuesChecked = new List<String>();
                        foreach (string key in htOperations.Keys)
                        {
                            // Only keys beginning with "#" are treated as operations; other keys
                            // under Operations are skipped.
                            if (key.StartsWith("#"))
                            {
                                var keySet = hsKeys;
                                var htInner = UtilJson.DeserializeToHashMap(htOperations[key].ToString());
                                // An operation with neither a "Result string" nor a "Code string"
                                // takes no part in the serial or blank checks.
                                if (htInner.ContainsKey("Result string") || htInner.ContainsKey("Code string"))
                                {
                                    var opKey = htInner["Operation name"].ToString();
                                    var dataList = new HashSet<string>();
                                    if (opKey.StartsWith("序号_"))
                                    {
                                        // The three-character prefix is removed, the rest is
                                        // lower-cased and cut at the first "$". For example,
                                        // "序号_Box$2" becomes "box", so operations differing only
                                        // after "$" share one field name.
                                        var name5 = opKey.Substring(3).ToLower();
                                        if (name5.IndexOf("$") >= 0)
                                        {
                                            name5 = name5.Substring(0, name5.IndexOf("$"));
                                        }
                                        // dataList stays an empty set when no external data was
                                        // given or it has no entry for this name, so only values
                                        // seen at run time can then cause a duplicate.
                                        if (_inspectorData != null)
                                        {
                                            if (_inspectorData.ContainsKey(name5))
                                            {
                                                dataList = _inspectorData[name5];
                                            }
                                        }
                                        // The per-name set is created on the first use of a name
                                        // and reused by every later message.
                                        if (!dicKeys.ContainsKey(name5))
                                        {
                                            dicKeys.Add(name5, new HashSet<string>());
                                        }
                                        keySet = dicKeys[name5];
                                        // "Result string" takes precedence over "Code string" when
                                        // both are present.
                                        var checkedValue = htInner.ContainsKey("Result string")
                                            ? htInner["Result string"].ToString()
                                            : htInner["Code string"].ToString();
                                        htValuesChecked.Add(checkedValue);
                                        Console.WriteLine(key + ":" + checkedValue);
                                        // Asterisks are removed before the duplicate check and
                                        // before storing, so "12*34" and "1234" count as the same
                                        // value. htValuesChecked keeps the raw text.
                                        checkedValue = checkedValue.Replace("*", "");
                                        // A duplicate is not added to the set, so keySet grows by
                                        // one only for each distinct value. The "sn" and "name"
                                        // entries record the duplicate for the receiver. A later
                                        // duplicate in the same callback replaces those entries.
                                        if (keySet.Contains(checkedValue) || dataList.Contains(checkedValue))
                                        {
                                            _result = Inspector.InspectorResult.SequenceAlert;
                                            ht["sn"] = checkedValue;
                                            ht["name"] = name5;
                                            Log.Error("检测到序列号重复，序列号：" + checkedValue);
                                        }
                                        else
                                        {
                                            keySet.Add(checkedValue);
                                        }
                                        // When several operations map to one name, the first value
                                        // is kept for forwarding. Their values still go into the
                                        // same set, so two equal values in one message are flagged
                                        // against each other.
                                        if (!ht.ContainsKey(name5))
                                        {
                                            ht.Add(name5, checkedValue);
                                        }
                                    }
                                    else if (opKey.ToLower().StartsWith("ocr_"))
                                    {
                                        // OCR results are used only by the blank-label check
                                        // below, not by the duplicate check or the forwarded
                                        // table.
                                        htValuesChecked.Add(htInner.ContainsKey("Result string")
                                            ? htInner["Result string"].ToString()
                                            : htInner["Code string"].ToString());
                                    }
                                }
                            }

                        }
                        // If at least one value was read and every one is null or whitespace, the
                        // label counts as blank. The counter is increased, a message is shown and
                        // false is returned, with no forwarding and no light change. A message
                        // with no serial or OCR operations skips this check entirely.
                        if (htValuesChecked.Count > 0)
                        {
                            bool emptyLabel = true;
                            for (var k=0; k < htValuesChecked.Count; k++)
                            {
                                if (htValuesChecked[k] != null && htValuesChecked[k].Trim().Length > 0)
                                {
                                    emptyLabel = false;
                                    break;
                                }
                            }
                            if (emptyLabel)
                            {
                                Config.ProjectConfig.FormPW.frmHawk.AddBlankQty();
                                Config.ProjectConfig.FormPW.frmHawk.SetMessage("检测到空白标签", true);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // A failed result is searched along Cameras, "#00", Operations, "#00",
                        // "$Dev" for an error message. Any missing level simply falls through to
                        // NormalAlert.
                        if (htData.ContainsKey("Cameras"))
                        {
                            var htCameras = UtilJson.DeserializeToHashMap(htData["Cameras"].ToString());
                            if (htCameras.ContainsKey("#00"))
                            {
                                var htResultOne = UtilJson.DeserializeToHashMap(htCameras["#00"].ToString());
                                if (htResultOne.ContainsKey("Operations"))
                                {
                                    var htOperationsOne = UtilJson.DeserializeToHashMap(htResultOne["Operations"].ToString());
                                    if (htOperationsOne.ContainsKey("#00"))
                                    {
                                        var htOne = UtilJson.DeserializeToHashMap(htOperationsOne["#00"].ToString());
                                        if (htOne.ContainsKey("$Dev"))
                                        {
                                            var htDev = UtilJson.DeserializeToHashMap(htOne["$Dev"].ToString());
                                            if (htDev.ContainsKey("Error message"))
                                            {
                                                string eMsg = htDev.GetString("Error message", "");
                                                // A message starting with this prefix is treated as
                                                // blank paper feeding through. The warning lights
                                                // are switched on through the Inspector class,
                                                // mWarningOpened is set so they are restored later,
                                                // the blank counter is increased, and false is
                                                // returned without forwarding.
                                                if (eMsg != null && eMsg.StartsWith("分割失败"))
                                                {
                                                    Log.Info("分割失败，判断为空白标签走纸，不处理，直接接收下一张的信息");
                                                    Inspector.OpenLight(1);
                                                    Inspector.OpenLight(3);
                                                    Inspector.CloseLight(2);

                                                    mWarningOpened = true;
                                                    Config.ProjectConfig.FormPW.frmHawk.AddBlankQty();
                                                    Config.ProjectConfig.FormPW.frmHawk.SetMessage("分割失败，判断为空白标签走纸，不处理，直接接收下一张的信息", true);
                                                    return false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        _result = Inspector.InspectorResult.NormalAlert;
                    }
                    // The raw JSON is stored under this key whatever its format. The image path
                    // follows only if camera "#00" reports one.
                    ht.Add("inspector_result_xml", data);
                    if (htData.ContainsKey("Cameras"))
                    {
                        var htCameras = UtilJson.DeserializeToHashMap(htData["Cameras"].ToString());
                        if (htCameras.ContainsKey("#00"))
                        {
                            var ht00 = UtilJson.DeserializeToHashMap(htCameras["#00"].ToString());
                            if (ht00.ContainsKey("Image Save Path"))
                            {
                                ht.Add("inspector_image", ht00.GetString("Image Save Path", ""));
                            }
                        }
                    }
                    // Any non-OK result while not printing, including a duplicate, switches the
                    // warning lights on and shows a modal box. The box blocks this thread until
                    // the operator closes it, and the lights are restored afterwards.
                    if (!_printing && _result != Inspector.InspectorResult.OK)
                    {
                        OpenLight(1);
                        OpenLight(3);
                        CloseLight(2);
                        string errorMsg = "检测到标签质量问题（当前无打印任务）。";
                        Log.Error(errorMsg);
                        DialogResult error = MessageBox.Show(errorMsg, "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        CloseLight(1);
                        CloseLight(3);
                        OpenLight(2);
                    }
                    // Forwarding needs printing plus a sink. A non-zero notify port takes
                    // precedence, and the event is used only when the port is zero.
                    if (_printing && (Config.ProjectConfig.InspectorResultNotifyPort != 0 || onReceivedInspectorData != null))
                    {
                        if (mWarningOpened)
                        {
                            Inspector.CloseLight(1);
                            Inspector.CloseLight(3);
                            Inspector.OpenLight(2);
                            mWarningOpened = false;
                        }
                        Log.Info("处理接收到的数据和结果");
                        if (Config.ProjectConfig.InspectorResultNotifyPort != 0)
                        {
                            // The raw JSON and the image path are removed before the HTTP send, so
                            // only event subscribers receive them.
                            if (ht.ContainsKey("inspector_result_xml"))
                            {
                                ht.Remove("inspector_result_xml");
                            }
                            if (ht.ContainsKey("inspector_image"))
                            {
                                ht.Remove("inspector_image");
                            }
                            // A NormalAlert and a SequenceAlert switch different light
                            // combinations; an OK result leaves the lights unchanged.
                            if (_result == Inspector.InspectorResult.NormalAlert)
                            {
                                Inspector.OpenLight(1);
                                Inspector.OpenLight(3);
                                Inspector.CloseLight(2);
                            }
                            else if (_result == Inspector.InspectorResult.SequenceAlert)
                            {
                                Inspector.OpenLight(0);
                                Inspector.OpenLight(3);
                                Inspector.CloseLight(2);
                            }
                            Log.Info("开始发送检测结果给打印方。");
                            // PrintStopped is cleared before the result is posted to the printing
                            // side.
                            Config.ProjectConfig.PrintStopped = false;
                            sendInspectorResultToPLC(_result, ht);
                        }
                        else
                        {
                            // This is reached only with the port at zero, so the condition above
                            // guarantees the event is non-null here.
                            onReceivedInspectorData(_result, ht);
                        }
                    }
                }
                // True is also returned when nothing was forwarded because printing was off or no
                // sink was set.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Config.ProjectConfig.FormPW.frmHawk.SetMessage(ex.Message, false);
                return false;
            }
        }

        /// <summary>
        /// Adds the result under "result" to the caller's table, copies every entry into a HashMap
        /// and posts it to localhost on the notify port. If the table already has a "result" key,
        /// Add throws. That and any post failure are only logged, never rethrown.
        /// </summary>
        private static void sendInspectorResultToPLC(Inspector.InspectorResult result, Hashtable ht)
        {
            try
            {
                Log.Info("启动Ajax连接。");
                ht.Add("result", result);
                HashMap htResult = new HashMap();
                foreach (string key in ht.Keys)
                {
                    htResult.Add(key, ht[key]);
                }
                UtilAjax.Post("http://localhost:" + Config.ProjectConfig.InspectorResultNotifyPort, htResult);
                Log.Info("数据发送完成。");
            }
            catch (Exception ex)
            {
                Log.Info("发送检测结果到PLC失败：");
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Parses space-separated tokens such as "0x1F" into bytes with ByteConverter and writes as
        /// many bytes as there are tokens. The buffer holds 100 bytes, so more tokens throw an
        /// index exception. A closed port only produces a message box.
        /// </summary>
        private static void sendData(string code)
        {
            if (!serialPort1.IsOpen)
            {
                MessageBox.Show("串口未打开");
            }
            else
            {
                byte[] SendCommand = new byte[100];
                string[] str = code.Split(' ');
                for (int i = 0; i < str.Length; i++)
                {
                    SendCommand[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(str[i]);
                }
                serialPort1.Write(SendCommand, 0, str.Length);
            }
        }

        /// <summary>
        /// Writes the whole array. A closed port shows a message box instead of throwing.
        /// </summary>
        private static void sendData(byte[] command)
        {
            if (!serialPort1.IsOpen)
            {
                MessageBox.Show("串口未打开");
            }
            else
                serialPort1.Write(command, 0, command.Length);
        }
        /// <summary>
        /// Sends one 4-byte switch-on command. Index 1, 0 and 2 select their own command, and any
        /// other value, including negatives, selects the last one. An empty configured port name
        /// disables lights silently. A failed Open throws to the caller, as in ReceiveMessage,
        /// where the catch handles it.
        /// </summary>
        public static void OpenLight(int index)
        {
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }

            if (Config.ProjectConfig.INSPECTOR_COMM_PORT.Length == 0)
            {
                return;
            }
            serialPort1.PortName = Config.ProjectConfig.INSPECTOR_COMM_PORT;
            serialPort1.Open();
            string code = "";
            if (index == 1)
            {
                code = "0xA0 0x01 0x02 0xA3";
            }
            else if (index == 0)
            {
                code = "0xA0 0x03 0x02 0xA5";
            }
            else if (index == 2)
            {
                code = "0xA0 0x02 0x01 0xA3";
            }
            else
            {
                code = "0xA0 0x04 0x02 0xA6";
            }
            // Each hex token is converted the same way as in the string overload of sendData. The
            // port was just opened, so the IsOpen check in sendData passes.
            byte[] SendCommand = new byte[4];
            string[] str = code.Split(' ');
            for (int i = 0; i < str.Length; i++)
            {
                SendCommand[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(str[i]);
            }
            sendData(SendCommand);
            serialPort1.Close();
        }

        /// <summary>
        /// Same structure and index mapping as OpenLight, but each index selects the matching
        /// switch-off command. Any index outside 0 to 2 falls to the last one.
        /// </summary>
        public static void CloseLight(int index)
        {
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }

            if (Config.ProjectConfig.INSPECTOR_COMM_PORT.Length == 0)
            {
                return;
            }
            serialPort1.PortName = Config.ProjectConfig.INSPECTOR_COMM_PORT;
            serialPort1.Open();
            string code = "";
            if (index == 1)
            {
                code = "0xA0 0x01 0x00 0xA1";
            }
            else if (index == 0)
            {
                code = "0xA0 0x03 0x00 0xA3";
            }
            else if (index == 2)
            {
                code = "0xA0 0x02 0x00 0xA2";
            }
            else 
            {
                code = "0xA0 0x04 0x00 0xA4";
            }
            byte[] SendCommand = new byte[4];
            string[] str = code.Split(' ');
            for (int i = 0; i < str.Length; i++)
            {
                SendCommand[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(str[i]);
            }
            sendData(SendCommand);
            serialPort1.Close();
        }

        /// <summary>
        /// Sends a single command for all lights instead of one per index. It is used by Restart
        /// and CloseHawk before individual lights are set.
        /// </summary>
        public static void CloseAllLight()
        {
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }

            if (Config.ProjectConfig.INSPECTOR_COMM_PORT.Length == 0)
            {
                return;
            }
            serialPort1.PortName = Config.ProjectConfig.INSPECTOR_COMM_PORT;
            serialPort1.Open();
            string code = "0xA0 0x00 0x00 0xA0";
            byte[] SendCommand = new byte[4];
            string[] str = code.Split(' ');
            for (int i = 0; i < str.Length; i++)
            {
                SendCommand[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(str[i]);
            }
            sendData(SendCommand);
            serialPort1.Close();
        }
    }
}
