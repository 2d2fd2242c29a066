using System;
using System.Net.Sockets;
using System.Text;

namespace BradeNex.Framework.Util
{
    /// <summary>
    /// TCP设备通讯（UTF-8文本）。超时单位毫秒，0或-1为不限。
    /// </summary>
    public static class UtilTcpClient
    {
        /// <summary>连接失败时返回null</summary>
        public static TcpClient GetTcpClient(string ip, int port, int sendTimeout, int receiveTimeout)
        {
            try
            {
                TcpClient client = new TcpClient();
                client.Connect(ip, port);
                if (sendTimeout > 0) client.SendTimeout = sendTimeout;
                if (receiveTimeout > 0) client.ReceiveTimeout = receiveTimeout;
                return client;
            }
            catch (Exception e)
            {
                Log.Error("连接设备失败(" + ip + ":" + port + ")：" + e.Message);
                return null;
            }
        }

        public static void SendData(TcpClient client, string data, int timeout = -1)
        {
            if (timeout > 0) client.SendTimeout = timeout;
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// 等待并读取设备的应答（读到的全部数据）。
        /// </summary>
        public static string ReceiveData(TcpClient client, int timeout)
        {
            if (timeout > 0) client.ReceiveTimeout = timeout;
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[4096];
            StringBuilder sb = new StringBuilder();
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[buffer.Length];
            do
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                if (n == 0) break;
                sb.Append(chars, 0, decoder.GetChars(buffer, 0, n, chars, 0));
            } while (stream.DataAvailable);
            return sb.ToString();
        }

        public static void CloseTcpClient(TcpClient client)
        {
            client?.Close();
        }
    }
}
