using System.Collections.Generic;
using System.Linq;
using Docnet.Core.Readers;
using Docnet.Core;
using System.Drawing;
using Docnet.Core.Models;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Printing;

namespace PdfiumViewer
{
    /// <summary>
    /// PDF文档
    /// </summary>
    public class PdfDocument
    {
        /// <summary>
        /// PDF旋转
        /// </summary>
        public enum PdfRotation
        {
            Rotate0,
            Rotate90,
            Rotate180,
            Rotate181,
        }

        private SizeF[] _pageSizes = new SizeF[0];
        private int _pageWidth;
        private int _pageHeight;
        private IDocReader _docReader;
        private int _printPageIndex = -1;
        private byte[] _content;

        private PdfDocument(string filename)
        {
            //读取文件
            var bts = File.ReadAllBytes(filename);
            init(bts);
        }

        private PdfDocument(byte[] fileContent)
        {
            init(fileContent);
        }

        /// <summary>
        /// 总页数
        /// </summary>
        public int PageCount
        {
            get
            {
                return _docReader.GetPageCount();
            }
        }

        /// <summary>
        /// 页面大小
        /// </summary>
        public SizeF[] PageSizes
        {
            get
            {
                if (_pageSizes.Length == 0)
                {
                    //初始化对象
                    List<SizeF> sizeFs = new List<SizeF>();
                    for (int pageIndex = PageCount, i = 0; i < pageIndex; i++)
                    {
                        //获取页码阅读器
                        var pageReader = _docReader.GetPageReader(i);
                        SizeF sizeF = new SizeF();
                        sizeF.Width = (float)pageReader.GetPageWidthOriginal();
                        sizeF.Height = (float)pageReader.GetPageHeightOriginal();
                        sizeFs.Add(sizeF);
                    }
                    _pageSizes = sizeFs.ToArray(); 
                }
                return _pageSizes;
            }
        }

        /// <summary>
        /// 创建要打印的文档对象
        /// </summary>
        /// <returns></returns>
        public PrintDocument CreatePrintDocument()
        {
            PrintDocument printDocument = new PrintDocument();
            printDocument.PrintPage += Pdf_PrintPage;
            _printPageIndex = 0;
            return printDocument;

        }

        /// <summary>
        /// 这里打印
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pdf_PrintPage(object sender, PrintPageEventArgs e)
        {
            //获取页阅读器
            var pageReader = _docReader.GetPageReader(_printPageIndex);
            ////获取页宽度
            int width = pageReader.GetPageWidthOriginal();
            //获取页高度
            int height = pageReader.GetPageHeightOriginal();
            //更新每像素的dpi
            width = (int)(width * e.Graphics.DpiX / 72);
            height = (int)(height * e.Graphics.DpiY / 72);
            using (var docReader = DocLib.Instance.GetDocReader(_content, new PageDimensions(height, width)))
            {
                //当前页码阅读器
                pageReader = docReader.GetPageReader(_printPageIndex);
                //页图片
                var rawBytes = pageReader.GetImage();
                width = pageReader.GetPageWidth();
                height = pageReader.GetPageHeight();
                Bitmap bmp =new Bitmap(width, height,
                          PixelFormat.Format32bppArgb);
                AddBytes(bmp, rawBytes);                
                e.Graphics.DrawImageUnscaled(bmp, 0, 0);
                if (_printPageIndex < PageCount - 1)
                {
                    e.HasMorePages = true;
                    _printPageIndex++;
                }
                else
                {
                    e.HasMorePages = false;
                }
            }

        }

        /// <summary>
        /// 获得PDF文档中的文本
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public string GetPdfText(int pageIndex)
        {
            var pageReader = _docReader.GetPageReader(pageIndex);
            return pageReader.GetText();
        }

        /// <summary>
        /// 渲染图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="g"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="rect"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, Graphics g, float dpiX, float dpiY, Rectangle rect, RenderFlags flags)
        {
            return Render(pageIndex, dpiX, dpiY, rect, flags);
        }

        /// <summary>
        /// 渲染图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="unkwown"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, float width, float height, float dpiX, float dpiY, int unkwown, RenderFlags flags)
        {
            return Render(pageIndex, dpiX, dpiY, new Rectangle(0, 0, (int)width, (int)height), flags);
        }

        /// <summary>
        /// 渲染图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, float dpiX, float dpiY, RenderFlags flags)
        {
            return Render(pageIndex, dpiX, dpiY, new Rectangle(0, 0, 0, 0), flags);
        }

        /// <summary>
        /// 存储为流
        /// </summary>
        /// <returns></returns>
        public MemoryStream Save()
        {
            MemoryStream ms = new MemoryStream(this._content);
            return ms;
        }

        /// <summary>
        /// 存储为文件
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, this._content);
        }


        /// <summary>
        /// 渲染图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="g"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="unknown"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, Graphics g, float dpiX, float dpiY, int unknown, RenderFlags flags)
        {
            return Render(pageIndex, dpiX, dpiY, new Rectangle(0, 0, 0, 0), flags);
        }

        /// <summary>
        /// 渲染图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="rect"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, float dpiX, float dpiY, Rectangle rect, RenderFlags flags)
        {
            //获取页码阅读器
            var pageReader = this._docReader.GetPageReader(pageIndex);
            //获取页面宽度
            int width = pageReader.GetPageWidthOriginal();
            //获取页面高度
            int height = pageReader.GetPageHeightOriginal();
            //更新每像素的dpi
            width = (int)(width * dpiX / 72);
            height = (int)(height * dpiY / 72);
            //文档变方
            if (width > height)
            {
                height = width;
            }
            else
            {
                width = height;
            }
            //创建Doc读取器
            using (var docReader = DocLib.Instance.GetDocReader(this._content, new PageDimensions(height, width)))
            {
                //获取页码阅读器
                pageReader = docReader.GetPageReader(pageIndex);
                //获取页图片
                var rawBytes = pageReader.GetImage(flags);
                var rawText = pageReader.GetCharacters();
                width = pageReader.GetPageWidth();
                height = pageReader.GetPageHeight();
                Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                AddBytes(bmp, rawBytes);
                return bmp;
            }
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            this._docReader?.Dispose();
        }

        /// <summary>
        /// 增加像素数据
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="rawBytes"></param>
        static void AddBytes(Bitmap bmp, byte[] rawBytes)
        {
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);

            var bmpData = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
            var pNative = bmpData.Scan0;
            Marshal.Copy(rawBytes, 0, pNative, rawBytes.Length);

            bmp.UnlockBits(bmpData);

        }

        /// <summary>
        /// 载入文档，根据文件名
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static PdfDocument Load(string filename)
        {
            return new PdfDocument(filename);
        }

        /// <summary>
        /// 载入文档，根据文件字节流
        /// </summary>
        /// <param name="fileContent"></param>
        /// <returns></returns>
        public static PdfDocument Load(byte[] fileContent)
        {
            return new PdfDocument(fileContent);
        }

        /// <summary>
        /// 载入文档，根据文件字节流
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static PdfDocument Load(MemoryStream stream)
        {
            byte[] fileContent = new byte[stream.Length];
            stream.Read(fileContent, 0, fileContent.Length);
            return new PdfDocument(fileContent);
        }

        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="fileContent"></param>
        private void init(byte[] fileContent)
        {
            this._content = fileContent;
            //打开要读取PDF的文档。
            this._docReader = DocLib.Instance.GetDocReader(fileContent, new PageDimensions(288, 288));
            //获取特定页码信息和阅读器对象。
            var pageReader = this._docReader.GetPageReader(0);
            this._pageWidth = pageReader.GetPageWidthOriginal();
            this._pageHeight = pageReader.GetPageHeightOriginal();
        }
    }
}
