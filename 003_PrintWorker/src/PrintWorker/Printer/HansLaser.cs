/*
 * Sends one label's data to a laser marking device over TCP and picks the protocol by the
 * printer's Model. The data is a JSON array of rows whose first row holds column names. For
 * "Laser" it runs three request/reply steps in fixed order on one connection: initialize the named
 * template, send the values, then start marking. It stops at the first reply that is not the
 * expected acknowledgement. For "Laser_PrisaTor" it sends all data rows in one message and only
 * logs the reply; both paths close the client in a finally block, also after early returns and
 * exceptions.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Templet;
using System;
using System.Text;
using System.Text.Json;

namespace PrintWorker.Printer
{
    public static class HansLaser
    {
        /// <summary>
        /// data must be an array of arrays holding a header row and at least one data row; any
        /// other Model only logs an error.
        /// </summary>
        public static void Print(BradenexPrinter dPrinter, JsonElement data)
        {
            // 检查传入的数据！
            if (data.GetArrayLength() < 2)
            {
                Log.Error("没有有效的打印数据，请检查。");
                return;
            }

            if (UtilString.Equals(dPrinter.Model, "Laser")) //喷码或其他打印机
            {
                LaserPrint(dPrinter, data);
            }
            else if (UtilString.Equals(dPrinter.Model, "Laser_PrisaTor")) //喷码或其他打印机
            {
                LaserPrint_PrisaTor(dPrinter, data);
            }
            else
            {
                Log.Error("打印设备（" + dPrinter.Model + "）的设备类型（" + dPrinter.Model + "）暂不支持，请与软件提供商联系。");
            }
        }

        // 汉思激光打标机HSLaser.exe
        private static void LaserPrint(BradenexPrinter dPrinter, JsonElement data, string labelCode = "ICD正面")
        {
            // Only data[0] (names) and data[1] (values) are read, so later rows are ignored.
            // isHeader stays true until the first value is written, so commas fall only between
            // values.
            bool isHeader = true;
            int colCount = data[0].GetArrayLength();
            String dataSend;
            String dataRecv;
            String dataHeader, dataValue;
            JsonElement row0 = data[0];
            JsonElement row1 = data[1];

            StringBuilder sb = new StringBuilder();
            System.Net.Sockets.TcpClient tcpClient = null;

            try
            {
                // If no connection is made the method returns, and the finally block still runs.
                tcpClient = UtilTcpClient.GetTcpClient(dPrinter.Ip, dPrinter.Port, -1, -1);
                if (tcpClient == null) return;

                dataSend = $"\u0002$Initialize_{labelCode}\u0003"; //0x02或STX，0x03或ETX
                UtilTcpClient.SendData(tcpClient, dataSend);
                Log.Info("发送初始化模板指令：" + dataSend);
                dataRecv = UtilTcpClient.ReceiveData(tcpClient, -1);
                // The reply must match exactly, framing characters included; anything else aborts
                // before data is sent.
                if (dataRecv.Equals("\u0002$Initialize_OK\u0003"))
                {
                    Log.Info("初始化模板成功");
                }
                else
                {
                    Log.Error("初始化模板失败：" + dataRecv);
                    return;
                }

                // Appends the values of columns whose header does not start with "$", joined by
                // commas, with each ";" escaped as "\;". Example: headers ["$T","X","Y"] and
                // values ["t","A;1","B"] give STX + "$Data_A\;1,B" + ETX.
                sb.Append("\u0002$Data_");
                for (int i = 0; i < colCount; i++)
                {
                    dataHeader = row0[i].ToString();
                    dataValue = row1[i].ToString().Replace(";", "\\;");

                    if (dataHeader.StartsWith("$")) //原义数据
                    {

                    }
                    else
                    {
                        if (isHeader)
                        {
                            isHeader = false;
                        }
                        else
                        {
                            sb.Append(",");
                        }
                        sb.Append(dataValue);
                    }

                }
                sb.Append("\u0003");
                dataSend = sb.ToString();
                UtilTcpClient.SendData(tcpClient, dataSend);
                Log.Info("发送打印数据：" + dataSend);
                dataRecv = UtilTcpClient.ReceiveData(tcpClient, -1);
                // Three known replies are told apart only for the log; every reply but the OK one
                // ends the exchange before marking is started.
                if (dataRecv.Equals("\u0002$Receive_OK\u0003"))
                {
                    Log.Info("打印数据发送成功");
                }
                else if (dataRecv.Equals("\u0002$Receive_Error\u0003"))
                {
                    Log.Error("打印数据发送失败：数据非法或格式不正确");
                    return;
                }
                else if (dataRecv.Equals("\u0002$SysNoReady\u0003"))
                {
                    Log.Error("打印数据发送失败：系统已退出打标对话框");
                    return;
                }
                else
                {
                    Log.Error("打印数据发送失败：" + dataRecv);
                    return;
                }

                dataSend = $"\u0002$MarkStart_\u0003";
                UtilTcpClient.SendData(tcpClient, dataSend);
                Log.Info("发送启动打标指令：" + dataSend);
                dataRecv = UtilTcpClient.ReceiveData(tcpClient, -1);
                if (dataRecv.Equals("\u0002$MarkStart_OK\u0003"))
                {
                    Log.Info("打标成功完成");
                }
                else
                {
                    Log.Error("打标失败：" + dataRecv);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from connecting, sending or receiving end up here; the finally block
                // then closes the client.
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
        /// Sends every data row, header excluded, as one text block: each row's cells in square
        /// brackets joined by commas, rows joined by CRLF. Example: [["a","b"],["1","2"],["3","4"]]
        /// gives "[1,2]\r\n[3,4]".
        /// </summary>
        private static void LaserPrint_PrisaTor(BradenexPrinter dPrinter, JsonElement data)
        {
            int iDataCount = data.GetArrayLength();
            String strDataSend;
            String strDataReceive;

            System.Net.Sockets.TcpClient tcpClient = null;

            try
            {
                StringBuilder sb = new StringBuilder();
                JsonElement row;
                for (int i = 1; i < iDataCount; i++)
                {
                    if (i > 1)
                    {
                        sb.Append("\r\n");
                    }
                    row = data[i];
                    sb.Append("[");
                    for (int j = 0; j < row.GetArrayLength(); j++)
                    {
                        if (j > 0)
                        {
                            sb.Append(",");
                        }
                        // Appending the JsonElement writes its ToString text, so a string cell
                        // goes in without quotes and a number as its raw JSON text.
                        sb.Append(row[j]);
                    }
                    sb.Append("]");
                }

                strDataSend = sb.ToString();

                Log.Info("待发送打印数据：\r\n" + strDataSend);
                tcpClient = UtilTcpClient.GetTcpClient(dPrinter.Ip, dPrinter.Port, -1, -1);
                if (tcpClient == null) return;
                UtilTcpClient.SendData(tcpClient, strDataSend);
                Log.Info("打印数据发送成功");
                // The value passed grows with the array length: a header plus three rows gives 4 ×
                // 5000 = 20000. The reply is logged but not checked.
                strDataReceive = UtilTcpClient.ReceiveData(tcpClient, iDataCount * 5000);
                Log.Info("收到打印设备反馈信息：" + strDataReceive);
                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                return;
            }
            finally
            {
                UtilTcpClient.CloseTcpClient(tcpClient);
            }
        }
    }
}
