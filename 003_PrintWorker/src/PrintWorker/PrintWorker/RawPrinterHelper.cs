using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using BradeNex.Framework.Util;

namespace PrintWorker.PrintWorker
{
    /// <summary>
    /// 把原始字节（打印机指令）直接送到打印队列：Windows 经 winspool，其他系统交给 CUPS（lp -o raw）。
    /// </summary>
    public static class RawPrinterHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DocInfo
        {
            public string DocName = "PrintWorker";
            public string OutputFile = null;
            public string DataType = "RAW";
        }

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr defaults);
        [DllImport("winspool.drv")]
        private static extern bool ClosePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv", CharSet = CharSet.Unicode)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, DocInfo docInfo);
        [DllImport("winspool.drv")]
        private static extern bool EndDocPrinter(IntPtr hPrinter);
        [DllImport("winspool.drv")]
        private static extern bool StartPagePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv")]
        private static extern bool EndPagePrinter(IntPtr hPrinter);
        [DllImport("winspool.drv")]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] bytes, int count, out int written);

        public static bool SendBytesToPrinter(string printerName, byte[] bytes)
        {
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    ProcessStartInfo psi = new ProcessStartInfo("lp", "-d \"" + printerName + "\" -o raw") { UseShellExecute = false, RedirectStandardInput = true };
                    using (Process lp = Process.Start(psi))
                    {
                        lp.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                        lp.StandardInput.Close();
                        lp.WaitForExit();
                        return lp.ExitCode == 0;
                    }
                }
                if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
                {
                    return false;
                }
                bool ok = false;
                if (StartDocPrinter(hPrinter, 1, new DocInfo()))
                {
                    if (StartPagePrinter(hPrinter))
                    {
                        ok = WritePrinter(hPrinter, bytes, bytes.Length, out int written) && written == bytes.Length;
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
                return ok;
            }
            catch (Exception ex)
            {
                Log.Error("发送打印指令到 " + printerName + " 失败：" + ex.Message);
                return false;
            }
        }
    }
}
