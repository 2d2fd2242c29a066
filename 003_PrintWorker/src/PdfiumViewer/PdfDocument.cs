/*
 * Wraps a PDF kept as a byte array in _content, with a long-lived Docnet reader at scale 1.0 that
 * supplies page count, page sizes and text. Rendering and printing reopen the same bytes with a
 * short-lived reader sized for the target resolution, then copy the raw page pixels into a 32-bit
 * ARGB bitmap that is returned or drawn. Page edits go through PDFsharp: the bytes are rewritten,
 * the old reader is disposed and init runs on the new bytes, so later calls see the edited
 * document. Printing keeps one page cursor on the instance, which CreatePrintDocument resets to
 * zero and each PrintPage event advances.
 */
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
    /// PDF旋转
    /// </summary>
    public enum PdfRotation
    {
        /// <summary>
        /// The ordinal matters: RotatePage multiplies it by 90, and one Render overload casts it to
        /// RotateFlipType, whose values 0 to 3 are the unflipped rotations by the same angles.
        /// </summary>
        Rotate0,
        Rotate90,
        Rotate180,
        Rotate270,
    }

    /// <summary>
    /// 渲染选项（Transparent：保留透明背景，渲染结果本就如此）
    /// </summary>
    public enum PdfRenderFlags
    {
        None = 0,
        Annotations = 1,
        Grayscale = 8,
        /// <summary>
        /// This flag lies above the low 16 bits, so the Render overloads that mask with 0xFFFF drop
        /// it before casting to RenderFlags.
        /// </summary>
        Transparent = 0x10000,
    }

    /// <summary>
    /// 打印方式：CutMargin 按原大小从可打印区域左上角绘制；ShrinkToMargin 缩小到可打印区域内
    /// </summary>
    public enum PdfPrintMode
    {
        /// <summary>
        /// The page is drawn with DrawImageUnscaled at the graphics origin, so anything beyond the
        /// printable area is cut off.
        /// </summary>
        CutMargin,
        /// <summary>
        /// The page is scaled only when it is larger than the printable area and is never enlarged.
        /// </summary>
        ShrinkToMargin,
    }

    /// <summary>
    /// PDF文档
    /// </summary>
    public class PdfDocument
    {
        /// <summary>
        /// An empty array means the sizes are not computed yet; Modify resets it to empty after
        /// every edit.
        /// </summary>
        private SizeF[] _pageSizes = new SizeF[0];
        /// <summary>
        /// Set by init from the first page.
        /// </summary>
        private int _pageWidth;
        private int _pageHeight;
        /// <summary>
        /// The scale-1.0 reader, replaced whenever init runs.
        /// </summary>
        private IDocReader _docReader;
        /// <summary>
        /// Stays -1 until CreatePrintDocument sets it to 0.
        /// </summary>
        private int _printPageIndex = -1;
        /// <summary>
        /// Every reader is built from these bytes, and Save writes them out.
        /// </summary>
        private byte[] _content;
        /// <summary>
        /// Kept on the instance, so the parameterless CreatePrintDocument uses whichever mode was
        /// set last.
        /// </summary>
        private PdfPrintMode _printMode = PdfPrintMode.CutMargin;

        private PdfDocument(string filename)
        {
            //读取文件
            var bts = File.ReadAllBytes(filename);
            init(bts);
        }

        /// <summary>
        /// init stores this same array, so later changes the caller makes to it also reach
        /// _content.
        /// </summary>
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
                // Not cached, so it reflects the document as it stands after any Modify.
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
                // Computed once and cached, but a document with no pages leaves the array empty,
                // so the loop runs again on every call.
                if (_pageSizes.Length == 0)
                {
                    //初始化对象
                    List<SizeF> sizeFs = new List<SizeF>();
                    for (int pageIndex = PageCount, i = 0; i < pageIndex; i++)
                    {
                        //获取页码阅读器
                        var pageReader = _docReader.GetPageReader(i);
                        SizeF sizeF = new SizeF();
                        // Sizes come from the scale-1.0 reader; the render code treats these units
                        // as 1/72 inch.
                        sizeF.Width = (float)pageReader.GetPageWidth();
                        sizeF.Height = (float)pageReader.GetPageHeight();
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
            // The cursor lives on this object, not on the PrintDocument, so printing always starts
            // at page 0, and creating another PrintDocument from the same instance resets it.
            _printPageIndex = 0;
            return printDocument;

        }

        public PrintDocument CreatePrintDocument(PdfPrintMode mode)
        {
            _printMode = mode;
            return CreatePrintDocument();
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
            int width = pageReader.GetPageWidth();
            //获取页高度
            int height = pageReader.GetPageHeight();
            //更新每像素的dpi
            width = (int)(width * e.Graphics.DpiX / 72);
            // Points are converted to printer pixels; for example, a 612 x 792 page at 600 dpi
            // becomes 5100 x 6600.
            height = (int)(height * e.Graphics.DpiY / 72);
            // A second reader is opened on the same bytes at that pixel size and is disposed after
            // each page.
            using (var docReader = DocLib.Instance.GetDocReader(_content, new PageDimensions(height, width)))
            {
                //当前页码阅读器
                pageReader = docReader.GetPageReader(_printPageIndex);
                //页图片
                var rawBytes = pageReader.GetImage();
                // The size is read back from the new reader, because the bitmap must match the
                // buffer it actually produced.
                width = pageReader.GetPageWidth();
                height = pageReader.GetPageHeight();
                Bitmap bmp =new Bitmap(width, height,
                          PixelFormat.Format32bppArgb);
                AddBytes(bmp, rawBytes);                
                // Setting the resolution to the printer DPI means the unscaled draw reproduces the
                // page at its physical size.
                bmp.SetResolution(e.Graphics.DpiX, e.Graphics.DpiY);
                RectangleF area = e.PageSettings.PrintableArea;
                // PrintableArea is in hundredths of an inch, so area*dpi/100 gives device pixels.
                // For example, 800 at 600 dpi gives 4800, and 4800/5100 gives a width ratio of
                // about 0.94; the smaller of the two ratios wins.
                float zoom = System.Math.Min(area.Width * e.Graphics.DpiX / 100 / width, area.Height * e.Graphics.DpiY / 100 / height);
                if (_printMode == PdfPrintMode.ShrinkToMargin && zoom < 1)
                {
                    // Pixel units make width*zoom mean device pixels, matching how zoom was
                    // computed.
                    e.Graphics.PageUnit = GraphicsUnit.Pixel;
                    e.Graphics.DrawImage(bmp, 0, 0, width * zoom, height * zoom);
                }
                else
                {
                    e.Graphics.DrawImageUnscaled(bmp, 0, 0);
                }
                bmp.Dispose();
                // More pages are reported while the cursor is before the last page; after the last
                // page the cursor stays on that index.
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
        /// <param name="forPrinting"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, Graphics g, float dpiX, float dpiY, Rectangle rect, bool forPrinting)
        {
            // 页面铺满 rect
            SizeF size = PageSizes[pageIndex];
            // The DPI is chosen so the page width maps to rect.Width. For example, a rect 300 wide
            // on a 612-point page gives about 35.3 dpi, and 612*35.3/72 is about 300. The bitmap
            // is then stretched into rect, and the caller owns the returned bitmap.
            Bitmap bmp = Render(pageIndex, rect.Width * 72f / size.Width, rect.Height * 72f / size.Height, rect, forPrinting ? RenderFlags.RenderForPrinting : RenderFlags.RenderAnnotations);
            g.DrawImage(bmp, rect);
            return bmp;
        }

        /// <summary>
        /// 渲染图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="rotate"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, float width, float height, float dpiX, float dpiY, PdfRotation rotate, PdfRenderFlags flags)
        {
            // The 0xFFFF mask removes Transparent and any other high bits. Rotation is applied
            // after rendering, so a 90 or 270 turn swaps the bitmap's width and height.
            Bitmap bmp = Render(pageIndex, dpiX, dpiY, new Rectangle(0, 0, (int)width, (int)height), (RenderFlags)((int)flags & 0xFFFF));
            bmp.RotateFlip((RotateFlipType)rotate);
            return bmp;
        }

        /// <summary>
        /// 渲染图片
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        public Bitmap Render(int pageIndex, float dpiX, float dpiY, PdfRenderFlags flags)
        {
            // Passes an empty rectangle, so the output size depends only on the DPI and the page
            // size.
            return Render(pageIndex, dpiX, dpiY, new Rectangle(0, 0, 0, 0), (RenderFlags)((int)flags & 0xFFFF));
        }

        /// <summary>
        /// 存储为流
        /// </summary>
        /// <returns></returns>
        public MemoryStream Save()
        {
            // Wraps the same array without copying; the stream cannot grow, and any writes to it
            // change _content.
            MemoryStream ms = new MemoryStream(this._content);
            return ms;
        }

        /// <summary>
        /// 存储为文件
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            // Writes the current bytes, including any edits made through Modify.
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
            // Delegates with an empty rectangle and passes the flags through unmasked.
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
            int width = pageReader.GetPageWidth();
            //获取页面高度
            int height = pageReader.GetPageHeight();
            //更新每像素的dpi
            width = (int)(width * dpiX / 72);
            // Points are converted to pixels at the requested DPI; a 612 x 792 page at 144 dpi
            // gives 1224 x 1584.
            height = (int)(height * dpiY / 72);
            //文档变方
            if (width > height)
            {
                // Both sides are set to the larger one, so 1224 x 1584 becomes 1584 x 1584 before
                // the reader is created.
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
                // The bitmap takes the dimensions the reader reports, not the squared request.
                width = pageReader.GetPageWidth();
                height = pageReader.GetPageHeight();
                Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                AddBytes(bmp, rawBytes);
                // The using block disposes the temporary reader, but the pixels have already been
                // copied into bmp, which the caller owns.
                return bmp;
            }
        }

        /// <summary>
        /// 旋转页面（设置页面的旋转角度）
        /// </summary>
        public void RotatePage(int pageIndex, PdfRotation rotation)
        {
            // For example, Rotate270 stores 270. Any rotation already on the page is overwritten,
            // not added to.
            Modify(doc => doc.Pages[pageIndex].Rotate = 90 * (int)rotation);
        }

        /// <summary>
        /// 删除页面
        /// </summary>
        public void DeletePage(int pageIndex)
        {
            // Later pages shift down one index; PageCount and PageSizes refresh when Modify
            // reloads the document.
            Modify(doc => doc.Pages.RemoveAt(pageIndex));
        }

        /// <summary>
        /// 用 PDFsharp 修改文档内容，再重新打开
        /// </summary>
        private void Modify(System.Action<PdfSharp.Pdf.PdfDocument> edit)
        {
            MemoryStream ms = new MemoryStream();
            // If opening or editing throws, the exception comes before Dispose, so the old reader
            // and content stay in use.
            using (var doc = PdfSharp.Pdf.IO.PdfReader.Open(new MemoryStream(_content), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Modify))
            {
                edit(doc);
                doc.Save(ms);
            }
            // The old reader is released before init replaces it, and the size cache is cleared so
            // PageSizes is rebuilt from the edited document.
            Dispose();
            _pageSizes = new SizeF[0];
            init(ms.ToArray());
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // The class declares no IDisposable, so callers must call this directly; the field is
            // not cleared afterwards.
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
            // The copy is one block, so the raw buffer must have width*4 bytes per row with no
            // padding, matching the 32bpp stride, and must be no longer than the locked buffer.
            Marshal.Copy(rawBytes, 0, pNative, rawBytes.Length);

            // Must follow the copy; the bitmap cannot be drawn while its bits are locked.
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
            // ToArray copies the whole stream regardless of its current position.
            byte[] fileContent = stream.ToArray();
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
            this._docReader = DocLib.Instance.GetDocReader(fileContent, new PageDimensions(1.0));
            //获取特定页码信息和阅读器对象。
            var pageReader = this._docReader.GetPageReader(0);
            // Requires at least one page, because page 0 is read unconditionally.
            this._pageWidth = pageReader.GetPageWidth();
            this._pageHeight = pageReader.GetPageHeight();
        }
    }
}
