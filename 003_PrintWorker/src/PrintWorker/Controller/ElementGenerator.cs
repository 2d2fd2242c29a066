/*
 * Renders a single label element into a PNG and returns it as a base64 data URL. The request
 * strings describing the head, position, frame and font are each parsed with one integer scale
 * factor, which is taken from MIN_DPI and dpiX. 2D barcodes are the exception and keep a factor of
 * 1. A bitmap sized from the element's millimetre dimensions is drawn on by the BradenexLabel
 * routines. White is then made transparent, and a copy is also written to PATH_ELEMENT_IMG when
 * that folder exists.
 */
using System;
using System.Drawing;
using System.IO;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Http;
using Bradenex.DLabel;
using System.Windows.Forms;

namespace PrintWorker.Controller
{
    [RestController("/ElementGenerator")]
    public class ElementGenerator : HttpServletBase
    {
        /// <summary>
        /// Target resolution used to choose the integer scale factor for preview rendering.
        /// </summary>
        private const float MIN_DPI = 600;
        /// <summary>
        /// 生成元素的图片
        /// </summary>
        [RequestMapping("/Base64")]
        public void Base64()
        {
            bool isScale = true;
            int dpiX = base.ParaInt("dpiX", 0);
            int dpiY = base.ParaInt("dpiY", 0);
            int scale = 1; // 缩放比例1
            string text = base.Para("text", "");
            string headString = base.Para("headString", "");
            string positionString = base.Para("positionString", "");
            string frameString = base.Para("frameString", "");
            string fontString = base.Para("fontString", "");
            ElementHead head = new ElementHead(headString, 1); // 创建元素头
            if (UtilString.Equals(head.ElementType, "barcode"))
            {
                // 2D barcodes are drawn without scaling.
                if (head.IsBarcode2D)
                {
                    isScale = false;
                }
            }
            if (isScale)
            {
                // 计算缩放比例，预览图的分辨率与实际打印分辨率无必然联系
                scale = (int)Math.Ceiling((double)MIN_DPI / dpiX);
                // For example, dpiX 96 gives ceil(600/96)=7, dpiX 300 gives 2, and dpiX 600 or
                // more gives 1. The head is parsed again only when the factor is not the initial
                // 1.
                if (scale != 1)
                {
                    head = new ElementHead(headString, scale);// 重新以需要的比例创建
                }
            }
            // Position, frame and font use the same factor as the head, so all their measurements
            // agree.
            ElementPosition position = new ElementPosition(positionString, scale);
            ElementFrame frame = new ElementFrame(frameString, scale);
            ElementFont font = new ElementFont(fontString, scale);
            try
            {
                // 根据位置创建图片大小
                Bitmap bmp = CreateBitmap(position, dpiX, dpiY);
                // 根据元素的类型创建图形对象
                Graphics graphics = CreateGraphics(bmp, head);
                // Clears to white over the background colour set in CreateGraphics. White is later
                // turned transparent in BitmapToBase64.
                graphics.Clear(Color.White);

                // 所有元素类型都有边框的可能
                BradenexLabel.DrawFrame(graphics, position, frame);
                // Only text and barcode elements draw content. Any other type produces just the
                // frame.
                if (head.ElementType.Equals("text"))
                {
                    if (font.WordWrap)
                    {
                        BradenexLabel.DrawMultiText(graphics, text, position, frame, font);
                    }
                    else
                    {
                        BradenexLabel.DrawSingleText(graphics, text, position, frame, font);
                    }
                }
                else if (head.ElementType.Equals("barcode"))
                {
                    // Barcodes take the encoded data from a separate value parameter, and the text
                    // parameter is passed to the drawing routine as well.
                    string value = base.Para("value", "");
                    BradenexLabel.DrawBarcode(graphics, value, text, head, position, frame, font, scale);
                }
                base.Ok("base64", BitmapToBase64(bmp, head.Name));
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }

        /// <summary>
        /// Converts the element's millimetre width and height to pixels at the given DPI, then tags
        /// the bitmap with that resolution.
        /// </summary>
        private static Bitmap CreateBitmap(ElementPosition position, float dpiX, float dpiY)
        {
            int labelPixel = UtilPrinter.GetPrintPixelByMM(position.Width, dpiX);
            int typePixel = UtilPrinter.GetPrintPixelByMM(position.Height, dpiY);
            Bitmap bmp = new Bitmap(labelPixel, typePixel);
            bmp.SetResolution(dpiX, dpiY);
            return bmp;
        }

        private static Graphics CreateGraphics(Bitmap bmp, ElementHead head)
        {
            Graphics graphics = Graphics.FromImage(bmp);
            graphics.PageUnit = GraphicsUnit.Pixel;
            graphics.Clear(ProjectConfig.ELEMENT_BG_COLOR);
            return graphics;
        }

        /// <summary>
        /// Builds the data URL from the PNG bytes. The disk copy is a side effect whose failure is
        /// only logged, so the response is still returned. With the default empty name the file is
        /// saved as .png.
        /// </summary>
        private static string BitmapToBase64(Bitmap bmp, string name = "")
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // MakeTransparent changes the bitmap itself, so the file saved below is transparent
            // too.
            bmp.MakeTransparent(Color.White); // 透明背景
            bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            byte[] arr = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(arr, 0, (int)ms.Length);
            ms.Close();
            string base64String = Convert.ToBase64String(arr);
            if (Directory.Exists(ProjectConfig.PATH_ELEMENT_IMG))
            {
                try
                {
                    string path = UtilFile.Combine(ProjectConfig.PATH_ELEMENT_IMG, name + ".png");
                    bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                }
                catch (Exception ex)
                {
                    Log.Error("写入本地文件失败：" + ex.Message);
                }
            }
            return "data:image/png;base64," + base64String;
        }
    }
}
