/*
 * Connects to an inspection server over TCP and drives indicator lights through a serial port.
 * ConnectHawk opens the socket and starts ReceiveMessage on a new thread. That thread splits the
 * incoming bytes into JSON messages and turns each into an InspectorResult plus a table of codes.
 * Serial-number codes are checked against every code already seen (dicKeys) and against
 * InspectorData. While Printing is true and onReceivedInspectorData has a subscriber, each result
 * is raised to it. The printing side sets InspectorData, Printing and LastKeyValue and subscribes
 * to the event; Restart clears all of these, resets the lights and reconnects. The static state is
 * shared between the receive thread and the callers without locks.
 */
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Linq;

namespace PrintWorker.VLabel
{
    class Inspector
    {
        static Socket mSocket = null;
        /// <summary>
        /// One 2 MiB buffer is reused by every Receive. TakeMessages copies the received bytes out
        /// of it before the next read.
        /// </summary>
        static byte[] mBuffer = new byte[1024 * 1024 * 2];
        /// <summary>
        /// Set when a blank-feed message has switched to the warning lights. The next result
        /// reported during printing switches back to light 2 and clears it.
        /// </summary>
        static bool mWarningOpened = false;

        static InspectorResult _result = InspectorResult.None;
        /// <summary>
        /// Success is positive and alerts are negative. Each message that reaches the reporting
        /// step sets _result before it is used.
        /// </summary>
        public enum InspectorResult
        {
            None = 0,
            OK = 1,
            NormalAlert = -1,
            SequenceAlert = -2,
        }

        static HashSet<string> hsKeys = new HashSet<string>();

        /// <summary>
        /// Maps each lowercased serial key to every code received for it. Nothing shown clears it,
        /// not even Restart, so a repeated code is caught for as long as the process runs.
        /// </summary>
        static Dictionary<string, HashSet<string>> dicKeys = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// ht maps lowercased serial keys to their codes. It is null when the timeout dialog's
        /// Retry reports OK.
        /// </summary>
        public delegate void ReceivedInspectorData(InspectorResult result, Hashtable ht);
        public static event ReceivedInspectorData onReceivedInspectorData;


        /// <summary>
        /// Also called from the receive thread when the operator chooses Abort. It drops all event
        /// subscribers, so the printing side must subscribe again. It turns all lights off, turns
        /// light 2 on and then opens a new connection.
        /// </summary>
        public static bool Restart()
        {
            InspectorData = null;
            onReceivedInspectorData = null;
            CloseAllLight();
            _printing = false;

            OpenLight(2);

            return ConnectHawk();
        }
        /// <summary>
        /// Any failure returns false after writing to the console: an unparsable IP or port, or a
        /// refused or failed connect.
        /// </summary>
        public static bool ConnectHawk()
        {
            try
            {
                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPAddress ip = IPAddress.Parse(ProjectConfig.INSPECTOR_SERVER_IP);
                IPEndPoint point = new IPEndPoint(ip, int.Parse(ProjectConfig.INSPECTOR_SERVER_PORT));

                mSocket.Connect(point);
                Console.WriteLine("连接服务器成功");

                // ReceiveMessage reads the static mSocket, not the object passed to it, so it
                // always uses the most recently created socket.
                Thread t = new Thread(ReceiveMessage);
                t.Start(mSocket);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Closing the socket makes the pending Receive throw. The receive loop logs that exception
        /// and ends.
        /// </summary>
        public static void CloseHawk()
        {
            if (mSocket != null)
            {
                mSocket.Close();
            }
            CloseAllLight();
        }

        /// <summary>
        /// Runs on its own thread until the server closes the connection or an error occurs.
        /// Received bytes are gathered and split into whole JSON messages, each handled in turn.
        /// </summary>
        private static void ReceiveMessage(object socket)
        {
            try
            {
                // The timeout is in seconds. Zero or a negative value leaves the socket's default
                // of no receive timeout. A non-numeric value throws and ends the thread through
                // the outer catch.
                int timeout = int.Parse(ProjectConfig.INSPECTOR_TIMEOUT);
                if (timeout > 0)
                {
                    mSocket.ReceiveTimeout = timeout * 1000;
                }
                List<byte> pending = new List<byte>();
                while (true)
                {
                    int i = 0;
                    try
                    {
                        i = mSocket.Receive(mBuffer);
                    }
                    catch (SocketException ex)
                    {
                        // 10060 is the Winsock error for a timed-out receive. Any other socket
                        // error leaves this catch with i still 0, so the loop takes the
                        // zero-length branch below and the thread ends.
                        if (ex.ErrorCode == 10060)
                        {
                            if (_printing)
                            {
                                // The dialog blocks the receive thread until the operator answers.
                                // Retry reports OK with a null table so printing can move on.
                                // Abort restarts, which starts a new receive thread, and this one
                                // returns. Ignore waits again. If Retry is chosen after printing
                                // has stopped or with no subscriber, the catch is left with i = 0
                                // and the thread ends.
                                DialogResult dr = MessageBox.Show("打印标签出现超时（" + _lastKeyValue + "），请选择下一步操作。点击【中止】将中止打印，点击【重试】将打印下一张标签，点击【忽略】将继续等待检测结果", "提示信息", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Question, MessageBoxDefaultButton.Button3);
                                if (dr == DialogResult.Retry)
                                {
                                    if (_printing && onReceivedInspectorData != null)
                                    {
                                        Log.Info("出现跳过检测现象，序号：" + _lastKeyValue);
                                        onReceivedInspectorData(InspectorResult.OK, null);
                                        continue;
                                    }
                                }
                                else if (dr == DialogResult.Abort)
                                {
                                    Restart();
                                    return;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        break;
                    }

                    // Receive returns 0 when the server closes the connection.
                    if (i > 0)
                    {
                        // One read can yield no message, one or several, and each is handled in
                        // turn. An exception while handling one (bad JSON, a missing "Operation
                        // name" value) reaches the outer catch and ends the thread.
                        foreach (string receivedText in TakeMessages(pending, i))
                        {
                        HashMap ht = UtilJson.DeserializeToHashMap(receivedText);
                        Log.Info("接收到数据：" + receivedText);

                        Hashtable ht2 = new Hashtable();
                        // A missing or non-boolean Result counts as a failure.
                        if (ht.GetBool("Result", false))
                        {
                            _result = InspectorResult.OK;

                            // Cameras, then "#00", then Operations: each level is read as text and
                            // parsed again, and a missing level becomes an empty map. A successful
                            // message without operations therefore reports OK with an empty table.
                            HashMap jobj_cameras = UtilJson.DeserializeToHashMap(ht.GetString("Cameras", "{}"));
                            HashMap jobj_camera = UtilJson.DeserializeToHashMap(jobj_cameras.GetString("#00", "{}"));
                            HashMap jobj_operations = UtilJson.DeserializeToHashMap(jobj_camera.GetString("Operations", "{}"));

                            List<string> lstAll = new List<string>();

                            // Only operation keys starting with "#" are read, and only those
                            // holding "Result string" or "Code string". When both are present,
                            // "Result string" is used.
                            foreach (string keyTool in ((Hashtable)jobj_operations).Keys)
                            {
                                if (keyTool.StartsWith("#"))
                                {
                                    var hsKeysUse = hsKeys;
                                    HashMap jobj_info = UtilJson.DeserializeToHashMap(((Hashtable)jobj_operations)[keyTool].ToString());
                                    if (((Hashtable)jobj_info).ContainsKey("Result string") || ((Hashtable)jobj_info).ContainsKey("Code string"))
                                    {
                                        var key = ((Hashtable)jobj_info)["Operation name"].ToString();
                                        HashSet<string> inspectorDatas = new HashSet<string>();

                                        //判断是否是序号标识符开头
                                        if (key.StartsWith("序号_"))
                                        {
                                            // Substring(3) drops the three-character prefix, so
                                            // "序号_SN" becomes "sn". The lowercase name is used for
                                            // both InspectorData and dicKeys lookups.
                                            var keyUse = key.Substring(3).ToLower();
                                            //判断批次是否已经生成了队列，若已生成，那么，直接取出该队列
                                            if (_inspectorData != null)
                                            {
                                                if (_inspectorData.ContainsKey(keyUse))
                                                {
                                                    // Codes listed in InspectorData under this key count
                                                    // as duplicates, just like codes already received.
                                                    inspectorDatas = _inspectorData[keyUse];
                                                }
                                            }

                                            if (!dicKeys.ContainsKey(keyUse))
                                            {
                                                dicKeys.Add(keyUse, new HashSet<string>());
                                            }
                                            hsKeysUse = dicKeys[keyUse];

                                            string code;
                                            if (((Hashtable)jobj_info).ContainsKey("Result string"))
                                            {
                                                code = ((Hashtable)jobj_info)["Result string"].ToString();
                                            }
                                            else
                                            {
                                                code = ((Hashtable)jobj_info)["Code string"].ToString();
                                            }

                                            // lstAll holds the code before "*" is removed. It is
                                            // used only for the all-empty check below.
                                            lstAll.Add(code);

                                            Console.WriteLine(keyTool + ":" + code);

                                            // "*A001*" becomes "A001"; the stripped form is the
                                            // one compared, stored and reported.
                                            code = code.Replace("*", "");

                                            //判断检测出来的内容是否已检测过或在_inspectorData中
                                            if (hsKeysUse.Contains(code) || inspectorDatas.Contains(code))
                                            {
                                                _result = InspectorResult.SequenceAlert;
                                                Log.Error("检测到序列号重复，序列号：" + code);
                                            }
                                            else
                                            {
                                                hsKeysUse.Add(code);
                                            }

                                            // Reported even when duplicate. Of two operations with
                                            // the same key in one message, the last is reported.
                                            ht2[keyUse] = code;
                                        }
                                        else if (key.ToLower().StartsWith("ocr_"))
                                        {
                                            string code;
                                            if (((Hashtable)jobj_info).ContainsKey("Result string"))
                                            {
                                                code = ((Hashtable)jobj_info)["Result string"].ToString();
                                            }
                                            else
                                            {
                                                code = ((Hashtable)jobj_info)["Code string"].ToString();
                                            }
                                            lstAll.Add(code);
                                        }
                                    }
                                }
                            }

                            // If codes were read but every one is null or whitespace, the message
                            // is dropped: no dialog and no event. If no code was read at all, the
                            // message still goes on as OK.
                            if (lstAll.Count > 0)
                            {
                                bool isAllEmpty = true;
                                for (int j = 0; j < lstAll.Count; j++)
                                {
                                    if (lstAll[j] != null && lstAll[j].Trim().Length > 0)
                                    {
                                        isAllEmpty = false;
                                        break;
                                    }
                                }

                                if (isAllEmpty)
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Only the exact path Cameras, "#00", Operations, "#00", "$Dev",
                            // "Error message" is examined. A missing level or any other message
                            // falls through to NormalAlert.
                            if (((Hashtable)ht).ContainsKey("Cameras"))
                            {
                                HashMap jobj_cameras = UtilJson.DeserializeToHashMap(((Hashtable)ht)["Cameras"].ToString());
                                if (((Hashtable)jobj_cameras).ContainsKey("#00"))
                                {
                                    HashMap jobj_camera = UtilJson.DeserializeToHashMap(((Hashtable)jobj_cameras)["#00"].ToString());
                                    if (((Hashtable)jobj_camera).ContainsKey("Operations"))
                                    {
                                        HashMap jobj_operations = UtilJson.DeserializeToHashMap(((Hashtable)jobj_camera)["Operations"].ToString());
                                        if (((Hashtable)jobj_operations).ContainsKey("#00"))
                                        {
                                            HashMap jobj_info = UtilJson.DeserializeToHashMap(((Hashtable)jobj_operations)["#00"].ToString());
                                            if (((Hashtable)jobj_info).ContainsKey("$Dev"))
                                            {
                                                HashMap jobj_info2 = UtilJson.DeserializeToHashMap(((Hashtable)jobj_info)["$Dev"].ToString());
                                                if (((Hashtable)jobj_info2).ContainsKey("Error message"))
                                                {
                                                    string msg = jobj_info2.GetString("Error message", "");
                                                    if (msg != null && msg.StartsWith("分割失败"))
                                                    {
                                                        //空白标签走纸，纸不切
                                                        Log.Info("分割失败，判断为空白标签走纸，不处理，直接接收下一张的信息");
                                                        // Lights 1 and 3 go on and 2 goes off. The message
                                                        // is then skipped without an event; the flag makes
                                                        // the next reported result restore the lights.
                                                        OpenLight(1);
                                                        OpenLight(3);
                                                        CloseLight(2);

                                                        mWarningOpened = true;
                                                        continue;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            _result = InspectorResult.NormalAlert;
                        }


                        // With no print job, any non-OK result shows a modal dialog on the receive
                        // thread. No further data is read until the dialog is closed; the normal
                        // light then comes back on.
                        if (!_printing && _result != InspectorResult.OK)
                        {
                            OpenLight(1);
                            OpenLight(3);
                            CloseLight(2);
                            string msg = "检测到标签质量问题（当前无打印任务）。";
                            Log.Error(msg);
                            DialogResult dr = MessageBox.Show(msg, "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            CloseLight(1);
                            CloseLight(3);
                            OpenLight(2);
                        }


                        // Alerts are reported as well as OK. For NormalAlert the table is empty,
                        // and for SequenceAlert it still holds the duplicate code.
                        if (_printing && onReceivedInspectorData != null)
                        {
                            if (mWarningOpened)
                            {
                                CloseLight(1);
                                CloseLight(3);
                                OpenLight(2);
                                mWarningOpened = false;
                            }

                            Log.Info("处理接收到的数据和结果");
                            onReceivedInspectorData(_result, ht2);
                        }
                        }
                    }
                    else
                    {
                        Log.Info("接收到数据，长度为0，程序中止");
                        break;
                    }
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine(ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Appends the newly received bytes to pending and returns every complete top-level JSON
        /// object found. Bytes of an unfinished object stay in pending for the next call.
        /// </summary>
        private static List<string> TakeMessages(List<byte> pending, int count)
        {
            // Example: pending holds `{"a":1}{"b"`. The first object is returned, and the bytes of
            // `{"b"` stay in pending. Braces inside strings, including after an escaped quote, do
            // not change the depth, and a stray "}" at depth 0 is ignored.
            for (int k = 0; k < count; k++)
            {
                pending.Add(mBuffer[k]);
            }
            byte[] data = pending.ToArray();
            List<string> messages = new List<string>();
            // Multi-byte UTF-8 characters never contain the bytes for a quote, backslash or brace,
            // so scanning bytes splits the data the same way as scanning characters.
            int depth = 0;
            int start = 0;
            bool inString = false;
            bool escaped = false;
            for (int k = 0; k < data.Length; k++)
            {
                byte b = data[k];
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (b == '\\') escaped = true;
                    else if (b == '"') inString = false;
                }
                else if (b == '"') inString = true;
                else if (b == '{') depth++;
                else if (b == '}' && depth > 0 && --depth == 0)
                {
                    // Any bytes before an object, such as whitespace between messages, are
                    // included at the front of the returned text.
                    messages.Add(Encoding.UTF8.GetString(data, start, k + 1 - start));
                    start = k + 1;
                }
            }
            // Only the bytes of complete objects are removed. Until an object closes, pending
            // keeps growing with every read.
            pending.RemoveRange(0, start);
            return messages;
        }

        /// <summary>
        /// Set by the printing side before printing and cleared by Restart. A null value means only
        /// dicKeys is checked.
        /// </summary>
        static Dictionary<string, HashSet<string>> _inspectorData = null;
        public static Dictionary<string, HashSet<string>> InspectorData
        {
            get { return _inspectorData; }
            set
            {
                _inspectorData = value;
            }
        }

        /// <summary>
        /// Controls whether results are raised as events and whether a timeout opens the
        /// Abort/Retry/Ignore dialog.
        /// </summary>
        static bool _printing = false;
        public static bool Printing
        {
            get { return _printing; }
            set
            {
                _printing = value;
            }
        }

        /// <summary>
        /// Shown in the timeout dialog and in the skip log.
        /// </summary>
        static string _lastKeyValue = "";
        public static string LastKeyValue
        {
            get { return _lastKeyValue; }
            set
            {
                _lastKeyValue = value;
            }
        }

        /// <summary>
        /// Only PortName is set, so the other port settings keep SerialPort's defaults. Each light
        /// method opens the port, writes one 4-byte command and closes it again. When no port is
        /// configured, the method does nothing.
        /// </summary>
        static SerialPort serialPort1 = new SerialPort();
        public static void OpenLight(int index)
        {
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }
            if (ProjectConfig.INSPECTOR_COMM_PORT.Length == 0)
            {
                return;
            }
            serialPort1.PortName = ProjectConfig.INSPECTOR_COMM_PORT;
            serialPort1.Open();


            string code;


            // Indexes 1, 0 and 2 each pick their own command. Any other value, such as the 3 used
            // in this file, takes the last branch.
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

            byte[] OpenLight = new byte[4];

            string[] command = code.Split(' ');

            for (int i = 0; i < command.Length; i++)
            {
                // ByteConverter reads the "0x" prefix as hexadecimal.
                OpenLight[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(command[i]);
            }
            

            sendData(OpenLight);

            // The port is closed after every command, so the next light call reopens it.
            serialPort1.Close();
        }
        public static void CloseLight(int index)
        {
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }
            if (ProjectConfig.INSPECTOR_COMM_PORT.Length == 0)
            {
                return;
            }
            serialPort1.PortName = ProjectConfig.INSPECTOR_COMM_PORT;
            serialPort1.Open();

            string code;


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

            byte[] CloseLight = new byte[4];

            string[] command = code.Split(' ');

            for (int i = 0; i < command.Length; i++)
            {
                CloseLight[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(command[i]);
            }
            sendData(CloseLight);

            serialPort1.Close();
        }

        /// <summary>
        /// Sends a single command, with no index, that covers all the lights.
        /// </summary>
        public static void CloseAllLight()
        {
            if (serialPort1.IsOpen)
            {
                serialPort1.Close();
            }

            if (ProjectConfig.INSPECTOR_COMM_PORT.Length == 0)
            {
                return;
            }
            serialPort1.PortName = ProjectConfig.INSPECTOR_COMM_PORT;
            serialPort1.Open();


            string code = "0xA0 0x00 0x00 0xA0";

            byte[] CloseLight = new byte[4];

            string[] command = code.Split(' ');

            for (int i = 0; i < command.Length; i++)
            {
                CloseLight[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(command[i]);
            }
            sendData(CloseLight);

            serialPort1.Close();
        }

        static int inspectorDataIndex = -1;

        /// <summary>
        /// Each space-separated token becomes one byte. The 100-byte buffer limits the string to
        /// 100 tokens.
        /// </summary>
        private static void sendData(string code)
        {
            if (!serialPort1.IsOpen)
            {
                MessageBox.Show("串口未打开");
                return;
            }

            byte[] command = new byte[100];
            string[] str2 = code.Split(' ');
            for (int i = 0; i < str2.Length; i++)
            {
                command[i] = (byte)new System.ComponentModel.ByteConverter().ConvertFrom(str2[i]);
            }
            serialPort1.Write(command, 0, str2.Length);
        }

        /// <summary>
        /// The light methods open the port just before calling this, so the message box appears
        /// only if that open has not taken effect.
        /// </summary>
        private static void sendData(byte[] command)
        {
            if (!serialPort1.IsOpen)
            {
                MessageBox.Show("串口未打开");
                return;
            }

            serialPort1.Write(command, 0, command.Length);
        }
    }
}
