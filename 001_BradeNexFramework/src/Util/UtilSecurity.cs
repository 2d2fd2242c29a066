using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;

namespace BradeNex.Framework.Util
{
    public static class UtilSecurity
    {
        /// <summary>UTF-8文本的MD5，32位小写十六进制</summary>
        public static string MD5(string text)
        {
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }

        /// <summary>
        /// 第一个可用的非回环网卡的MAC地址（如"00-1A-2B-3C-4D-5E"），没有时为""。
        /// </summary>
        public static string GetMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0)
                .OrderByDescending(n => n.OperationalStatus == OperationalStatus.Up)
                .FirstOrDefault();
            return nic == null ? "" : BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes());
        }

        /// <summary>
        /// 本机设备指纹：key与本机数据（机器名、MAC地址、处理器数）的MD5，大写。
        /// </summary>
        public static string GetDeviceDigest(string key)
        {
            return MD5(key + "|" + Environment.MachineName + "|" + GetMacAddress() + "|" + Environment.ProcessorCount).ToUpper();
        }
    }
}
