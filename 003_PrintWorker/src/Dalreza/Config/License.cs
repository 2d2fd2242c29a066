using System;
using BradeNex.Framework.Util;

namespace Dalreza.Config
{
    /// <summary>
    /// 授权状态。启动时无效（IS_VALID false，EXP_DAYS 0），本程序没有使其有效的途径：未授权的打印带水印。
    /// </summary>
    public static class License
    {
        public static bool IS_VALID = false;

        /// <summary>授权剩余天数</summary>
        public static int EXP_DAYS = 0;

        /// <summary>最近一次收到打印请求的时间</summary>
        public static DateTime dtLastValid = DateTime.MinValue;

        private static string deviceDigest;

        /// <summary>本机设备摘要（小写）</summary>
        public static string DEVICE_DIGEST
        {
            get
            {
                if (deviceDigest == null)
                {
                    // Computed on first read and cached. Later reads return the same lowercase
                    // string.
                    deviceDigest = UtilSecurity.GetDeviceDigest("<device-digest-key>").ToLower();
                }
                return deviceDigest;
            }
        }
    }
}
