using BradeNex.Framework.Util;
using System;
using System.Management;

namespace PrintWorker.Printer
{
    /// <summary>
    /// 打印机驱动信息（WMI Win32_Printer）
    /// </summary>
    public static class UtilPrinterDriver
    {
        /// <summary>
        /// 打印机的驱动名称，取不到时为null
        /// </summary>
        public static string GetDriverName(string printerName)
        {
            try
            {
                string escapedName = (printerName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DriverName FROM Win32_Printer WHERE Name='" + escapedName + "'"))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        return Convert.ToString(mo["DriverName"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("取打印机驱动名称失败：" + ex.Message);
            }
            return null;
        }
    }
}
