using BradeNex.Framework.Util;
using Dalreza.Config;
using PrintWorker.Cloud;
using PrintWorker.Config;
using PrintWorker.Controller;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Pipes;

namespace PrintWorker.Land
{
    /// <summary>
    /// LAND 模式的工具方法
    /// </summary>
    internal class UtilLand
    {
        /// <summary>
        /// 用户ID未设置时，以本机MAC地址作为用户ID保存到config.ini
        /// </summary>
        public static void InitUserID()
        {
            if (UtilString.IsEmpty(ProjectConfig.GetIniValue("userId", "", false)))
            {
                ProjectConfig.SetIniValue("userId", UtilSecurity.GetMacAddress());
            }
        }

        /// <summary>
        /// 读取USB直连打印机列表
        /// </summary>
        public static void InitUSBPrinters()
        {
            CloudConfig.usb_print_list = WebPrint.GetUSBPrinters();
        }

        /// <summary>
        /// 把双击打开的模板文件交给已运行的程序（管道 DblClickAlbPipe）
        /// </summary>
        public static void SendDblClickMessage(string fullname)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", "DblClickAlbPipe", PipeDirection.Out))
                {
                    client.Connect(3000);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.WriteLine(fullname);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// 在标签上沿对角线绘制水印文字；未授权时为“未授权”，否则为“样张”。
        /// style2 为空心字，其它为半透明实心字。
        /// </summary>
        public static void DrawWatermark(Graphics g, float widthMM, float heightMM, float dpi, string style)
        {
            string text = License.IS_VALID && License.EXP_DAYS > 0 ? "样张" : "未授权";
            float w = UtilPrinter.GetFloatPrintPixelByMM(widthMM, dpi);
            float h = UtilPrinter.GetFloatPrintPixelByMM(heightMM, dpi);
            float size = (float)Math.Sqrt(w * w + h * h) / (text.Length + 2);
            GraphicsState state = g.Save();
            g.TranslateTransform(w / 2, h / 2);
            g.RotateTransform((float)(-Math.Atan2(h, w) * 180 / Math.PI));
            using (GraphicsPath path = new GraphicsPath())
            {
                StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                path.AddString(text, FontFamily.GenericSansSerif, (int)FontStyle.Bold, size, PointF.Empty, format);
                if (UtilString.Equals(style, "style2"))
                {
                    using (Pen pen = new Pen(Color.DimGray, Math.Max(1, size / 30)))
                    {
                        g.DrawPath(pen, path);
                    }
                }
                else
                {
                    using (Brush brush = new SolidBrush(Color.FromArgb(96, Color.Gray)))
                    {
                        g.FillPath(brush, path);
                    }
                }
            }
            g.Restore(state);
        }
    }
}
