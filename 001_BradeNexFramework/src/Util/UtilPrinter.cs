using System;
using System.Collections.Generic;
using System.Drawing.Printing;

namespace BradeNex.Framework.Util
{
    public static class UtilPrinter
    {
        /// <summary>系统默认打印机，没有时为""</summary>
        public static string DefaultPrinterName
        {
            get
            {
                try
                {
                    return new PrinterSettings().PrinterName ?? "";
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                    return "";
                }
            }
        }

        public static List<string> GetPrinters()
        {
            List<string> list = new List<string>();
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                list.Add(name);
            }
            return list;
        }

        /// <summary>preferred已安装时返回它，否则返回默认打印机</summary>
        public static string GetOptimalDefaultPrinterName(string preferred)
        {
            return GetPrinters().Contains(preferred) ? preferred : DefaultPrinterName;
        }

        /// <summary>毫米转打印像素（四舍五入）</summary>
        public static int GetPrintPixelByMM(float mm, float dpi)
        {
            return (int)Math.Round(GetFloatPrintPixelByMM(mm, dpi));
        }

        public static float GetFloatPrintPixelByMM(float mm, float dpi)
        {
            return mm * dpi / 25.4f;
        }

        /// <summary>毫米转纸张尺寸单位（百分之一英寸）</summary>
        public static int GetPaperSizeByMM(float mm)
        {
            return (int)(mm / 25.4 * 100);
        }

        /// <summary>字号（磅）转打印像素</summary>
        public static float GetPrintPixelByFont(float pt, float dpi)
        {
            return pt * dpi / 72f;
        }

        /// <summary>mil（千分之一英寸）转整数打印像素</summary>
        public static int GetPrintPixelByMil(float mil, float dpi)
        {
            return (int)Math.Round(mil * dpi / 1000f);
        }
    }
}
