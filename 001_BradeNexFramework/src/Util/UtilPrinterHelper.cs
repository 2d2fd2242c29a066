using System;
using System.Runtime.InteropServices;

namespace BradeNex.Framework.Util
{
    /// <summary>
    /// Windows打印后台（winspool）操作。没有winspool的系统上只记录错误。
    /// </summary>
    public static class UtilPrinterHelper
    {
        /// <summary>从打印机删除自定义纸张（表单）</summary>
        public static void DeleteCustomPaperSize(string printerName, string paperName)
        {
            try
            {
                if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
                {
                    Log.Error("打开打印机失败：" + printerName);
                    return;
                }
                if (!DeleteForm(hPrinter, paperName))
                {
                    Log.Error("删除纸张失败(" + Marshal.GetLastWin32Error() + ")：" + paperName);
                }
                ClosePrinter(hPrinter);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                Log.Error("无法删除纸张：" + e.Message);
            }
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr defaults);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteForm(IntPtr hPrinter, string formName);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
