/*
 * Resolves the picture of a label image element into either a GDI+ Image or an SvgDocument. An SVG
 * can optionally be pre-rendered to a metafile at the printer resolution. The constructor picks a
 * source (header value, then url, base64, base64png) and passes it to ParseUrl. ParseUrl decodes
 * inline SVG and inline base64 images itself and hands anything else to the Url setter. The setter
 * loads local paths and data URIs directly, otherwise fetches the address through a file cache
 * named by its MD5. Parsed SVGs and renderings are kept in static dictionaries shared by all
 * instances.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Concurrent;
using System.Xml;
using System.Text;

using Svg;

using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using BradeNex.Framework.Entity;

using PrintWorker.Config;
using PrintWorker.Properties;

namespace Bradenex.VLabel
{
    public class ElementImage
    {
        /// <summary>
        /// Passed to UtilUrl.CacheUrlFile as the lifetime of a cached download.
        /// </summary>
        public const int CACHED_URL_LIFE = 60;
        private static readonly Image IMG_404 = Resources._404;
        /// <summary>
        /// IMG_404 is used when a download fails or is invalid. IMG_ERR is used when ParseUrl
        /// throws. Both load the same resource.
        /// </summary>
        private static readonly Image IMG_ERR = Resources._404;

        #region 读取表达式的结果

        private readonly String imageBaseUrl;
        #endregion

        #region 当前数据

        private ElementPosition imagePosition;
        private float paperPoint;

        #endregion

        #region 缓存区域
        private static object locker = new object();
        /// <summary>
        /// Parsed SVG documents. The key is the cache file name (MD5 of the address plus
        /// extension), or for inline SVG "K_" plus the markup's hash code.
        /// </summary>
        private static readonly ConcurrentDictionary<String, SvgDocument> DicSvg = new ConcurrentDictionary<String, SvgDocument>();
        /// <summary>
        /// Metafile renderings stored under the same keys as DicSvg, reused instead of drawing
        /// again.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Image> DicSvgEmf = new ConcurrentDictionary<string, Image>();

        // 标记一种 SvgDocument 的特征
        private const string featureSVG  = "data:image/svg+xml;";
        /// <summary>
        /// featureIMG is also a prefix of featureSVG, so ParseUrl has to test the SVG prefix first.
        /// </summary>
        private const string featureIMG  = "data:image";
        private const string featureBASE64 = "base64,";

        #endregion

        private HashMap mapImage;

        private string _textAlign;
        private string _verticalAlign;
        private string _deformation;
        private string _url;
        private Image _image;

        private bool _isSvg = false;
        private SvgDocument _svgDoc = null;

        /// <summary>
        /// Per-instance 1×1 bitmap used when there is no source, or when an SVG is kept only as a
        /// document.
        /// </summary>
        private readonly Bitmap IMG_BLANK = new Bitmap(1, 1);

        public ElementImage(ElementHead head, ElementPosition position, String elementImageString, String imageBaseUrl, float point)
        {
            // The test looks for "data:image" anywhere in the raw JSON. Without it and without a
            // base URL, relative paths cannot be resolved, so both are logged, but construction
            // still continues.
            if(elementImageString.IndexOf(featureIMG) < 0 && UtilString.IsEmpty(imageBaseUrl))
            {
                Log.Error("缺少参数 imageBaseUrl");
                Log.Error(elementImageString);
            }
            this.imageBaseUrl = imageBaseUrl;
            Init(head, position, elementImageString, point);
        }

        private void Init(ElementHead head, ElementPosition position, string elementImageString, float point)
        {
            try
            {
                mapImage = UtilJson.DeserializeToHashMap(elementImageString);

                String url = mapImage.GetString("url", "");

                // 兼容标准版标签
                String base64 = mapImage.GetString("base64", "");
                String base64png = mapImage.GetString("base64png", "");

                // Reading head.Value here triggers its own fallback to the header's scan value and
                // any ITF-14 padding. The empty branch just keeps the JSON url.
                if (UtilString.NotEmpty(head.Value))
                {
                    url = head.Value;
                }
                else if (UtilString.NotEmpty(url))
                {
                }
                else if (UtilString.NotEmpty(base64))
                {
                    url = base64;
                }
                else if (UtilString.NotEmpty(base64png))
                {
                    url = base64png;
                }
                else
                {
                    url = "";
                }

                // Both must be set before ParseUrl, because the SVG rendering paths read
                // imagePosition and paperPoint rather than their own arguments.
                imagePosition = position;
                paperPoint = point;

                ParseUrl(url, position, point);
            }
            catch (Exception ex)
            {
                // This covers JSON parsing and head.Value. ParseUrl catches and logs its own
                // exceptions.
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 图片水平对齐(left, center, right)
        /// </summary>
        public string TextAlign
        {
            get
            {
                if (_textAlign == null)
                {
                    _textAlign = mapImage.GetString("textAlign", "");
                }
                return _textAlign;
            }
        }

        /// <summary>
        /// 图片垂直对齐(top, middle, bottom)
        /// </summary>
        public string VerticalAlign
        {
            get
            {
                if (_verticalAlign == null)
                {
                    _verticalAlign = mapImage.GetString("verticalAlign", "");
                }
                return _verticalAlign;
            }
        }

        /// <summary>
        /// 图片变形（dotted, solid, single, dashed）
        /// </summary>
        public string Deformation
        {
            get
            {
                if (_deformation == null)
                {
                    _deformation = mapImage.GetString("deformation", "");
                }
                return _deformation;
            }
        }

        /// <summary>
        /// 图片文件路径
        /// </summary>
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                // Each assignment resets the type flag and image, then reloads from scratch. The
                // Image getter calls this setter again on every access.
                _url = value;
                _isSvg = false;
                _image = IMG_BLANK;
                if (UtilString.IsEmpty(value))
                {
                    _image = IMG_BLANK;
                    return;
                }
                try
                {
                    // u is the address actually fetched: the value itself for http(s), otherwise
                    // the value joined to imageBaseUrl. A value counts as a local file when its
                    // second and third characters are ":\", as in "D:\labels\logo.png".
                    String u = value;
                    // 如果有域名，就不再拼接
                    if (value.Length > 5 && value.Substring(1, 2).Equals(":\\"))
                    {
                        // 如果是本地文件，直接加载图片文件
                        _image = Image.FromStream(new MemoryStream(File.ReadAllBytes(value)));
                        // PNG files read from disk are re-encoded through a BMP stream into a new
                        // Bitmap, and the first decoded image is disposed. Other formats are kept
                        // as decoded.
                        if (_image.RawFormat.Equals(ImageFormat.Png))
                        {
                            var ms = new MemoryStream();
                            _image.Save(ms, ImageFormat.Bmp);
                            Image src = _image;
                            _image = new Bitmap(ms);
                            src.Dispose();
                        }
                        return;
                    }
                    if (UtilString.StartsWith(value, featureIMG))
                    {
                        // data:image/bmp;base64,
                        int pos = value.IndexOf(",");
                        // Everything after the first comma is treated as the base64 payload.
                        // Unlike the matching branch in ParseUrl, no screen DPI check follows.
                        string blob = value.Substring(pos + 1);
                        byte[] bt = Convert.FromBase64String(blob);
                        var ms = new MemoryStream(bt);
                        _image = Image.FromStream(ms);
                        return;
                    }

                    if (!UtilString.StartsWith(value, "http://") && !UtilString.StartsWith(value, "https://"))
                    {
                        // Relative paths and names are joined to imageBaseUrl. http and https
                        // addresses are used unchanged.
                        u = UtilFile.Combine(imageBaseUrl, value);
                    }
                    // 后缀名
                    String ext = UtilFile.GetExtName(u);

                    // 保存位置
                    String md5 = UtilSecurity.MD5(u) + ext;
                    // The cached copy lives in ProjectConfig.LabelImagePath under the MD5 of the
                    // full address plus its extension. The same address therefore always maps to
                    // the same file and dictionary key.
                    String file = UtilFile.Combine(ProjectConfig.LabelImagePath, md5);

                    // 原文件大小
                    long sizeSvgOld = 0;
                    if (File.Exists(file))
                    {
                        // The size before the refresh is compared with the size after it. A
                        // difference means the SVG changed, so its cached document and rendering
                        // are rebuilt.
                        sizeSvgOld = new FileInfo(file).Length;
                    }

                    // 立即刷新，后期定时刷新
                    UrlFile urlFile = null;
                    try
                    {
                        // A failed download is only logged. A null or invalid result then selects
                        // IMG_404 below.
                        urlFile = UtilUrl.CacheUrlFile(u, file, CACHED_URL_LIFE);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                    if (urlFile == null || (!urlFile.Valid))
                    {
                        _image = IMG_404;
                        return;
                    }
                    else
                    {
                        if (UtilString.Equals(ext, ".svg"))
                        {
                            if (!DicSvg.ContainsKey(md5) || sizeSvgOld != urlFile.Size)
                            {
                                DicSvg[md5] = SvgDocument.Open(file);
                            }
                            _svgDoc = DicSvg[md5];

                            // 根据打印分辨率，生成SVG图形
                            if (ProjectConfig.SVG_TO_PNG)
                            {
                                if (!DicSvgEmf.ContainsKey(md5) || sizeSvgOld != urlFile.Size)
                                {
                                    // 根据标签类型，动态获取打印分辨率
                                    SvgDocument.PointsPerInch = (int)paperPoint;
                                    // PointsPerInch is a static member of SvgDocument, so this
                                    // also changes the value seen by every other document.
                                    _svgDoc.Ppi = (int)paperPoint;
                                    _svgDoc.Width = new SvgUnit(SvgUnitType.Millimeter, imagePosition.Width);
                                    _svgDoc.Height = new SvgUnit(SvgUnitType.Millimeter, imagePosition.Height);
                                    // Pixel sizes come from the element's millimetre size at the
                                    // paper resolution, via UtilPrinter.GetPrintPixelByMM.
                                    _image = drawSvgImage(_svgDoc, UtilPrinter.GetPrintPixelByMM(imagePosition.Width, paperPoint), UtilPrinter.GetPrintPixelByMM(imagePosition.Height, paperPoint));
                                    DicSvgEmf[md5] = _image;
                                }
                                else
                                {
                                    _image = DicSvgEmf[md5];
                                }
                            }
                            // With SVG_TO_PNG off, _image stays IMG_BLANK and SvgDoc holds the
                            // document to draw.
                            _isSvg = true;
                            return;
                        }
                        else
                        {
                            // 读取文件
                            _image = Image.FromStream(new MemoryStream(File.ReadAllBytes(file)));
                            if (_image.RawFormat.Equals(ImageFormat.Png))
                            {
                                try
                                {
                                    // Only PNGs whose sampled area is fully opaque are re-encoded
                                    // through BMP; transparent ones keep their decoded form. A
                                    // failure here is only logged, and the decoded image is kept.
                                    if (!ContainsTransparent((Bitmap)_image))
                                    {
                                        var ms = new MemoryStream();
                                        _image.Save(ms, ImageFormat.Bmp);
                                        Image src = _image;
                                        _image = new Bitmap(ms);
                                        src.Dispose();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Error(e);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A load failure is logged, and _image keeps IMG_BLANK or whatever the failing
                    // step had already set.
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// 绘制SVG图形
        /// </summary>
        private static Image drawSvgImage(SvgDocument svgDoc, int width, int height)
        {
            // One static lock serializes every rendering across all instances.
            lock (locker)
            {
                // 像素图
                Bitmap bmp = new Bitmap(1, 1);
                // The 1×1 bitmap exists only to supply the device context the metafile is created
                // against.
                Graphics gh = Graphics.FromImage(bmp);

                Graphics g;
                MemoryStream ms = new MemoryStream();
                IntPtr hdc = gh.GetHdc();
                // The metafile records into ms with a frame of width×height pixels. Drawing
                // through g is recorded as commands rather than rasterized.
                Metafile metafile = new Metafile(ms, hdc, new Rectangle(0, 0, width, height), MetafileFrameUnit.Pixel);
                g = Graphics.FromImage(metafile);
                g.PageUnit = GraphicsUnit.Pixel;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.TextContrast = ProjectConfig.GetTextContrast();
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                g.Clear(Color.Transparent);
                svgDoc.Draw(g);
                // Disposing the metafile and its Graphics ends the recording. Only then is the
                // device context released and the helper bitmap freed.
                metafile.Dispose();
                g.Dispose();
                gh.ReleaseHdc();
                gh.Dispose();
                bmp.Dispose();

                ms.Position = 0;
                // The stream is rewound and reopened as a new Metafile holding the finished
                // recording.
                Metafile img = new Metafile(ms);
                return img;
            }
        }

        private bool ContainsTransparent(Bitmap image)
        {
            // Samples at most the top-left 50×50 pixels. Example: a 200×200 PNG that is
            // transparent only in its lower right corner counts as opaque.
            for (int i = 0; i < image.Height && i < 50; i++)
            {
                for (int j = 0; j < image.Width && j < 50; j++)
                {
                    if (image.GetPixel(j, i).A != 255) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 图片附件
        /// </summary>
        public Image Image
        {
            get
            {
                // Every access with a non-empty url re-runs the setter, reloading the file and
                // refreshing the download cache. Data URIs decoded in ParseUrl never set _url, so
                // their image is returned as decoded.
                if (UtilString.NotEmpty(_url))
                {
                    Url = _url;
                }
                return _image;
            }
        }

        /// <summary>
        /// 打印时的图片附件
        /// </summary>
        public Image PrintImage
        {
            get
            {
                // Loads only when no image is held yet. Otherwise the current image is returned
                // without a refresh.
                if (_image == null)
                {
                    if (UtilString.NotEmpty(_url))
                    {
                        Url = _url;
                    }
                }
                return _image;
            }
        }

        /// <summary>
        /// 是否是SVG图形
        /// </summary>
        public bool IsSvg
        {
            get
            {
                // True only after an SVG was kept as a document. That happens in the setter's .svg
                // branch or for inline SVG with ICON_TO_PNG off.
                return _isSvg;
            }
        }

        /// <summary>
        /// SVG文档
        /// </summary>
        public SvgDocument SvgDoc
        {
            get
            {
                return _svgDoc;
            }
        }

        private void ParseUrl(string url, ElementPosition position, float point)
        {
            try
            {
                if (UtilString.StartsWith(url, featureSVG))
                {
                    // SVG图形
                    string svgId = url.Substring(featureSVG.Length);

                    if (UtilString.StartsWith(svgId, featureBASE64))
                    {
                        svgId = svgId.Substring(featureBASE64.Length);
                        // Payloads starting with "//" are decoded as UTF-16 text. When "<svg"
                        // appears after position 0, the text is trimmed to run from there through
                        // the last "/svg>"; the +5 keeps those five characters. Other payloads go
                        // through UtilString.ConvertoFromBase64.
                        if (svgId.StartsWith("//"))
                        {
                            byte[] bt = Convert.FromBase64String(svgId);
                            svgId = Encoding.Unicode.GetString(bt);
                            int svgPos = svgId.IndexOf("<svg");
                            if (svgPos > 0)
                            {
                                svgId = svgId.Substring(svgPos);
                                int svgEnd = svgId.LastIndexOf("/svg>");
                                if (svgEnd > 0)
                                {
                                    svgId = svgId.Substring(0, svgEnd + 5);
                                }
                            }
                        }
                        else
                        {
                            svgId = UtilString.ConvertoFromBase64(svgId);
                        }
                    }
                    // The key depends only on the markup, so identical inline SVGs share one
                    // parsed document and one rendering.
                    string key = "K_" + svgId.GetHashCode();
                    // SVG代码
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(svgId);
                    SvgDocument svgDoc = SvgDocument.Open(doc);
                    // With ICON_TO_PNG on, the icon is rendered straight to a metafile on every
                    // construction. Nothing is cached, and IsSvg stays false.
                    if (ProjectConfig.ICON_TO_PNG)
                    {
                        SvgDocument.PointsPerInch = (int)point;
                        svgDoc.Ppi = (int)point;
                        svgDoc.Width = new SvgUnit(SvgUnitType.Millimeter, position.Width);
                        svgDoc.Height = new SvgUnit(SvgUnitType.Millimeter, position.Height);
                        // The size comes from imagePosition and paperPoint, which Init set to this
                        // same position and point just before the call.
                        _image = drawSvgImage(svgDoc, UtilPrinter.GetPrintPixelByMM(imagePosition.Width, paperPoint), UtilPrinter.GetPrintPixelByMM(imagePosition.Height, paperPoint));
                        _isSvg = false;
                    }
                    else
                    {
                        if (!DicSvg.ContainsKey(key))
                        {
                            DicSvg[key] = svgDoc;
                        }
                        _svgDoc = DicSvg[key];
                        // 根据打印分辨率，生成SVG图形
                        if (ProjectConfig.SVG_TO_PNG)
                        {
                            if (!DicSvgEmf.ContainsKey(key))
                            {
                                // 根据标签类型，动态获取打印分辨率
                                SvgDocument.PointsPerInch = (int)paperPoint;
                                _svgDoc.Ppi = (int)paperPoint;
                                _svgDoc.Width = new SvgUnit(SvgUnitType.Millimeter, imagePosition.Width);
                                _svgDoc.Height = new SvgUnit(SvgUnitType.Millimeter, imagePosition.Height);
                                _image = drawSvgImage(_svgDoc, UtilPrinter.GetPrintPixelByMM(imagePosition.Width, paperPoint), UtilPrinter.GetPrintPixelByMM(imagePosition.Height, paperPoint));
                                DicSvgEmf[key] = _image;
                            }
                            else
                            {
                                _image = DicSvgEmf[key];
                            }
                        }
                        _isSvg = true;
                    }
                    return;
                }
                else if (UtilString.StartsWith(url, featureIMG))
                {
                    // base64的图片
                    int pos = url.IndexOf(",");
                    // The payload after the first comma is decoded into an Image.
                    string blob = url.Substring(pos + 1);
                    byte[] bt = Convert.FromBase64String(blob);
                    var ms = new MemoryStream(bt);
                    _image = Image.FromStream(ms);

                    System.Windows.Forms.Form f = new System.Windows.Forms.Form();
                    Graphics graphics = Graphics.FromHwnd(f.Handle);
                    // A temporary form supplies a Graphics for reading the screen's horizontal
                    // DPI. At any value other than 96, the image is copied into a new Bitmap and
                    // the decoded one is disposed.
                    int dpi = (int)graphics.DpiX;
                    graphics.Dispose();
                    f.Dispose();
                    if (dpi != 96)
                    {
                        Image image = new Bitmap(_image);
                        _image.Dispose();
                        _image = image;
                    }
                }
                else if (UtilString.NotEmpty(url))
                {
                    // Other non-empty strings, such as file paths and web addresses, go through
                    // the Url setter, which also records them in _url for later reloads.
                    Url = url;
                }
                else
                {
                    // An empty source leaves _url null, so the Image getter returns this blank
                    // bitmap unchanged.
                    _image = IMG_BLANK;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // A decoding or XML parsing failure is logged and the IMG_ERR placeholder is used.
                _image = IMG_ERR;
            }
        }
    }
}
