/*
 * Sends the first data row to a laser marker as one "SetVars" line over TCP and reads the reply on
 * a separate thread. LaserPrint builds and sends the line, then hands the open connection to
 * ReceiveThread. That thread reads once with a 5000 ms timeout, logs what arrived and closes the
 * stream and client. Print returns without waiting for the reply.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Util;
using System;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace PrintWorker.Printer
{
    // 杰特/快捷激光
    public static class VideoJet
    {
        private const int READ_TIMEOUT = 5000;
        private const int WRITE_TIMEOUT = 5000;

        private const string RECEIVE_OK = "\u0006;0000;\r\n";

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
            else
            {
                Log.Error("打印设备（" + dPrinter.Model + "）的设备类型（" + dPrinter.Model + "）暂不支持，请与软件提供商联系。");
            }
        }

        // 杰特激光打标机mbedix.exe
        private static void LaserPrint(BradenexPrinter dPrinter, JsonElement data)
        {
            // Only data[0] and data[1] are read. Their cells must be JSON strings, since GetString
            // throws for other kinds and a null value fails at Replace.
            int colCount;
            String strDataSend;
            String dataHeader, dataValue;
            JsonElement row0 = data[0];
            JsonElement row1 = data[1];

            StringBuilder sbLoadVar = new StringBuilder();
            colCount = row0.GetArrayLength();
            // Appends ";name;value" for each column whose header does not start with "$", escaping
            // ";" in values as "\;". Example: headers ["Name","$x","Code"] and values
            // ["A;B","?","7"] give "SetVars;Name;A\;B;Code;7\r\n".
            sbLoadVar.Append("SetVars"); //SetVars
            for (int i = 0; i < colCount; i++)
            {
                dataHeader = row0[i].GetString();
                dataValue = row1[i].GetString().Replace(";", "\\;");

                if (dataHeader.StartsWith("$")) //原义数据
                {

                }
                else
                {
                    sbLoadVar.Append(";" + dataHeader + ";" + dataValue);
                }

            }
            sbLoadVar.Append("\r\n");
            strDataSend = sbLoadVar.ToString();
            Log.Info("生成打印指令：" + strDataSend);

            TcpClient tcpClient = UtilTcpClient.GetTcpClient(dPrinter.Ip, dPrinter.Port, -1, -1);
            if (tcpClient != null)
            {
                UtilTcpClient.SendData(tcpClient, strDataSend);
                Log.Info("成功发送打印数据");
                // The receive thread now owns tcpClient and closes it.
                Thread threadReceive = new Thread(new ParameterizedThreadStart(ReceiveThread));
                threadReceive.Start(tcpClient);
            } 
        }
        
        private static void ReceiveThread(Object objClient)
        {
            TcpClient tcpClient = null;
            NetworkStream networkStream = null;
            

            
            byte[] recvDataByte = new byte[128];

            try
            {
                tcpClient= (TcpClient)objClient;
                networkStream = tcpClient.GetStream();
                networkStream.ReadTimeout = READ_TIMEOUT;

                // One read of at most 128 bytes, so only what has arrived by then is logged; a
                // timeout throws into the catch below.
                int recvLen = networkStream.Read(recvDataByte, 0, recvDataByte.Length);
                String recvData = Encoding.UTF8.GetString(recvDataByte, 0, recvLen);
                Log.Info("收到打印机反馈信息：" + recvData);
            }
            catch (Exception ex)
            {
                Log.Error("接收打印机反馈数据失败：" + ex.Message);
            }

            // Closing has its own try, so it still runs after a failed read.
            try
            {
                if (networkStream != null)
                {
                    networkStream.Close();
                }
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
                Log.Info("关闭TcpClient连接。");
            }
            catch (Exception ex)
            {
                Log.Error("关闭Tcp发生错误：" + ex.Message);
            }
        }
    }
}
