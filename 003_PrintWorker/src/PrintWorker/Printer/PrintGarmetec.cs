/*
 * Sends label rows to a UV printer as JSON commands over TCP, optionally first posting selected
 * columns to a label-checking web service. Print accepts only Model "UV" and passes the template's
 * code, output template and detect-column list on to UVPrint. UVPrint does the POST when
 * configured, builds one content command per data row, then on one connection sends an optional
 * clear, every content command and an optional start, in that order. Each reply is parsed into
 * UV_RS, and any nonzero RS stops the sequence; PostToWebServer reports the POST result as a bool.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Templet;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace PrintWorker.Printer
{
    // UV打印机
    public static class Garmetec
    {
        public static void Print(BradenexPrinter dPrinter, TempletBase templet, JsonElement data)
        {
            // 检查传入的数据！
            if (data.GetArrayLength() < 2)
            {
                Log.Error("没有有效的打印数据，请检查。");
                return;
            }

            if (UtilString.Equals(dPrinter.Model, "UV")) //UV打印机
            {
                UVPrint(dPrinter, data, templet.Code, templet.OutputTemplet, templet.DetectTemplet);
                return;
            }


            Log.Error("打印设备（" + dPrinter.Model + "）的设备类型（" + dPrinter.Model + "）暂不支持，请与软件提供商联系。");
        }





        private static void UVPrint(BradenexPrinter dPrinter, JsonElement data, string labelCode, string outputTemplet, string detectTemplet)
        {
            // The header row is not a data row, so the count is one less than the array length and
            // sizes dataSends.
            int iDataCount = data.GetArrayLength() - 1;
            int iColCount = data[0].GetArrayLength();

            string dataSend;
            string dataRecv;
            string strDataSend;
            string[] dataSends = new string[iDataCount];
            JsonElement row0 = data[0];
            JsonElement row;

            UV_RS uv_rs;
            TcpClient tcpClient = null;
            try
            {
                // The POST runs only when UrlPost and detectTemplet are both non-blank; if it
                // fails, the method returns before connecting to the printer.
                if (dPrinter.UrlPost != null && !dPrinter.UrlPost.Trim().Equals("") && !detectTemplet.Trim().Equals(""))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("{\"ip\": \"" + dPrinter.Ip + "\", ");
                    sb.Append("\"port\": \"" + dPrinter.Port.ToString() + "\", ");
                    sb.Append("\"labelCode\": \"" + labelCode + "\", ");
                    sb.Append("\"data\": [");

                    // detectTemplet is a comma-separated list of header names, and indexes maps
                    // each to its column. Example: headers ["SN","Mark","Lot"] with "Lot,SN" give
                    // [2,0]. A name with no matching header keeps index 0, the first column.
                    String[] details = detectTemplet.Trim().Split(',');
                    int[] indexes = new int[details.Length];
                    for (int i = 0; i < details.Length; i++)
                    {
                        for (int j = 0; j < iColCount; j++)
                        {
                            if (UtilString.Equals(row0[j].ToString(), details[i]))
                            {
                                indexes[i] = j;
                                break;
                            }
                        }
                    }
                    // Emits one object per data row keyed by the listed names, e.g. row
                    // ["001","X","L7"] gives {"Lot": "L7","SN": "001"}.
                    for (int i = 0; i < iDataCount; i++)
                    {
                        row = data[i + 1];
                        if (i > 0)
                        {
                            sb.Append(",");
                        }

                        sb.Append("{");
                        for (int j = 0; j < details.Length; j++)
                        {
                            if (j > 0)
                            {
                                sb.Append(",");
                            }
                            sb.Append("\"" + details[j] + "\": \"" + row[indexes[j]].ToString() + "\"");
                        }
                        sb.Append("}");
                    }
                    sb.Append("]}");
                    if (!PostToWebServer(dPrinter.UrlPost, sb.ToString()))
                    {
                        Log.Error("发送数据到标签检测系统失败，请检查。");
                        return;
                    }

                    Log.Info("POST推送数据成功。");
                }

                // All content commands are built before connecting. Each starts from outputTemplet
                // and replaces every occurrence of each header name with the row's cell, in column
                // order, so text inserted for one column is searched by later replacements.
                // Example: template {"sn":"SN"}, header ["SN"], row ["001"] give {"KEY": 67,
                // "DATA": {"sn":"001"}}.
                for (int i = 0; i < iDataCount; i++)
                {
                    row = data[i + 1];
                    strDataSend = outputTemplet;
                    for (int j = 0; j < iColCount; j++)
                    {
                        strDataSend = strDataSend.Replace(row0[j].ToString(), row[j].ToString());
                    }

                    dataSends[i] = "{\"KEY\": 67, \"DATA\": " + strDataSend + "}";
                }


                tcpClient = UtilTcpClient.GetTcpClient(dPrinter.Ip, dPrinter.Port, global::PrintWorker.Config.ProjectConfig.DEBUG ? 15000 : 0, -1);
                if (tcpClient == null) return;

                // With AutoClear set, KEY 66 goes first and must be answered with RS 0 before any
                // content is sent.
                if (dPrinter.AutoClear)
                {
                    dataSend = "{\"KEY\": 66}";           //清空缓存区命令
                    UtilTcpClient.SendData(tcpClient, dataSend, -1);
                    Log.Info("发送清空缓存区命令：" + dataSend);
                    dataRecv = UtilTcpClient.ReceiveData(tcpClient, -1);
                    uv_rs = JsonSerializer.Deserialize<UV_RS>(dataRecv);
                    if (uv_rs.RS == 0)
                    {
                        Log.Info("发送清空缓存区命令反馈成功");
                    }
                    else
                    {
                        Log.Error(uv_rs.GetMessage());
                        return;
                    }
                }

                // 从第二行开始发送标签数据
                for (int i = 0; i < iDataCount; i++)
                {
                    // Each command waits for its own reply before the next is sent; on a nonzero
                    // RS the earlier rows have already gone out and the later ones are not sent.
                    dataSend = dataSends[i];
                    UtilTcpClient.SendData(tcpClient, dataSend, -1);
                    Log.Info("发送内容缓存命令：" + dataSend);
                    dataRecv = UtilTcpClient.ReceiveData(tcpClient, -1);
                    uv_rs = JsonSerializer.Deserialize<UV_RS>(dataRecv);
                    if (uv_rs.RS == 0)
                    {
                        Log.Info("发送内容缓存命令反馈成功");
                    }
                    else
                    {
                        Log.Error(uv_rs.GetMessage());
                        return;
                    }
                }
                Log.Info("累计发送标签数据记录条数：" + iDataCount.ToString());



                // 发送开始打印命令
                if (dPrinter.AutoPrint)
                {
                    // Without AutoPrint the method ends after the content commands.
                    dataSend = "{\"KEY\": 83}"; //开始打印命令
                    UtilTcpClient.SendData(tcpClient, dataSend, -1);
                    Log.Info("发送开始打印命令：" + dataSend);
                    dataRecv = UtilTcpClient.ReceiveData(tcpClient, -1);
                    uv_rs = JsonSerializer.Deserialize<UV_RS>(dataRecv);
                    if (uv_rs.RS == 0)
                    {
                        Log.Info("发送开始打印命令反馈成功");
                    }
                    else
                    {
                        Log.Error(uv_rs.GetMessage());
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions land here, including a JsonException from a reply that is not valid
                // JSON.
                Log.Error("与打印设备通讯发生错误：");
                Log.Error(ex);
                return;
            }
            finally
            {
                UtilTcpClient.CloseTcpClient(tcpClient);
            }

        }

        /// <summary>
        /// Success requires the response map to hold "ok" as true; a missing "ok" counts as false.
        /// Exceptions are logged and also return false.
        /// </summary>
        private static bool PostToWebServer(string urlPost, string dataSend)
        {
            try
            {
                HashMap map = UtilAjax.Post(urlPost, dataSend, "application/json;charset=utf-8", null);
                if (!map.GetBool("ok", false))
                {
                    Log.Error(map.GetString("error", ""));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// System.Text.Json fills KEY and RS from reply keys of the same names; UVPrint treats RS 0 as
    /// success.
    /// </summary>
    class UV_RS
    {
        public int KEY { get; set; }
        public int RS { get; set; }

        /// <summary>
        /// Formats RS as "code: text", e.g. RS 2 gives "2: 命令执行失败"; codes other than 0, 1 and 2
        /// give "unknown result".
        /// </summary>
        public string GetMessage()
        {
            string sRS;
            if (RS == 0)
            {
                sRS = "命令执行正确";
            }
            else if (RS == 1)
            {
                sRS = "无效命令号";
            }
            else if (RS == 2)
            {
                sRS = "命令执行失败";
            }
            else
            {
                sRS = "unknown result";
            }
            return RS.ToString() + ": " + sRS;
        }
    }
}
