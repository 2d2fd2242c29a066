/*
 * Reads a printer queue's driver name. On Windows it runs a WMI query of Win32_Printer; on other
 * platforms it runs lpoptions and takes the queue's printer-make-and-model option. Both paths log
 * failures and return null instead of throwing.
 */
using BradeNex.Framework.Util;
using System;
using System.Diagnostics;
using System.Management;
using System.Text.RegularExpressions;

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
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // CUPS：队列的驱动即其型号（PPD 的 NickName）
                return GetCupsOption(printerName, "printer-make-and-model");
            }
            try
            {
                // Backslashes and single quotes are escaped because the name is placed inside a
                // quoted WQL string literal; a null name becomes an empty one.
                string escapedName = (printerName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DriverName FROM Win32_Printer WHERE Name='" + escapedName + "'"))
                {
                    // Only the first match is read; when nothing matches, the loop ends and null
                    // is returned.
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

        /// <summary>
        /// CUPS 队列的一项属性（lpoptions -p），如 device-uri、printer-state，取不到时为null
        /// </summary>
        public static string GetCupsOption(string printerName, string name)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo("lpoptions", "-p \"" + printerName + "\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
                using (Process p = Process.Start(psi))
                {
                    // Standard output is read to the end before WaitForExit, so the child cannot
                    // stall on a full output pipe while being waited for.
                    string options = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    // The lookbehind requires the name to begin the output or follow a space, so
                    // it cannot match the tail of a longer option name. The value is either the
                    // text between single quotes or runs up to the next space or newline. For
                    // example, "copies=1 printer-info='Office A'" gives "Office A" for
                    // printer-info.
                    Match m = Regex.Match(options, "(?<![^ ])" + name + "=('(?<v>[^']*)'|(?<v>[^ \n]*))");
                    return m.Success ? m.Groups["v"].Value : null;
                }
            }
            catch (Exception ex)
            {
                Log.Error("取打印机 " + printerName + " 的 " + name + " 失败：" + ex.Message);
            }
            return null;
        }
    }
}
