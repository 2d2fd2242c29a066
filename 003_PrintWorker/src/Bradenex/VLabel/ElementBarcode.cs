/*
 * Holds one barcode element's settings, parsed from JSON into a HashMap by the constructor, and
 * exposes each setting as a lazily cached read-only property that falls back to a default when the
 * key is absent. Most backing fields start at a marker (null or -1) that means "not yet read". The
 * first get reads the map, converts the value (hex to Color, letters to the QR error-correction
 * enum, numeric strings to PDF417 enums, "nX" strings to ints) and stores it. IsPureBarcode
 * depends on IsBarcode2D, which depends on Type, so the default pure flag follows the barcode
 * type. Color, Color1 and Qrversion also have setters that overwrite the cache, so later gets skip
 * the map.
 */
using BradeNex.Framework.Util;
using System;
using System.Text;
using BradeNex.Framework.Misc;
using System.Drawing;
using ZXing.QrCode.Internal;
using ZXing.PDF417.Internal;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 条形码标签元素类
    /// 处理一维码和二维码（QR码、数据矩阵、PDF417等）标签元素的属性
    /// 支持颜色、纠错级别、纵横比等丰富的配置选项
    /// </summary>
    public class ElementBarcode
    {
        /// <summary>
        /// Parsed settings. This stays null if deserialization in Init fails, and every getter
        /// dereferences it, so reading any property afterwards throws NullReferenceException.
        /// </summary>
        private HashMap mapBarcode; 

        /// <summary>
        /// -1 is the unread marker, so a configured value of exactly -1 is read from the map again
        /// on every get.
        /// </summary>
        private float _minUnitWidth = -1;                   // 每条棒之间应该出现的最小宽度（像素）

        private string _type;                               // 条码类型（如：CODE128、QR_CODE、DATA_MATRIX等）

        /// <summary>
        /// Tri-state cache shared in style by the boolean getters: -1 unread, 1 true, 0 false.
        /// </summary>
        private int _pureBarcode = -1;                      // 是否纯条码（0/1，标识是否只显示条码不显示文字）

        private int _gs1 = -1;                              // 是否使用GS1编码标准（0/1）
       
        /// <summary>
        /// Only IsBarcode2D assigns this, and it only ever assigns 1; while it stays -1, the type
        /// comparison runs again on each get.
        /// </summary>
        private int _barcode2D = -1;                        // 是否二维码类型（0/1，QR码、数据矩阵、PDF417等）    
        
        private int _meet = -1;                             // 是否满足自动宽度要求（0/1，控制条码是否自动适应尺寸）

        private string _codeSet;                            // 字符集类型（如：B 字符集、C 字符集等）

        private string _characterSet;                       // 编码格式（如：UTF-8、GBK等文本编码）

        private string _textAlign;                          // 文本水平对齐方式（left/center/right）

        private string _verticalAlign;                      // 文本垂直对齐方式（top/middle/bottom）

        private string _colorMode = null;                   // 颜色渐变模式（topToBottom/leftToRight等）

        private string _colorType = null;                   // 颜色类型（single单色/gradient渐变色）

        private string _colorHex;                           // 主颜色的十六进制值（如：#FF0000）

        private Color _color;                               // 主颜色（System.Drawing.Color类型）

        private string _colorHex1;                          // 第二颜色的十六进制值（渐变色时使用）

        private Color _color1;                              // 第二颜色（渐变色时使用）

        private string _colorImage = null;                  // 颜色映射图片URL（图片填充模式）

        private string _eclevel;                            // 二维码错误纠错级别（L/M/Q/H）

        private ErrorCorrectionLevel _errorCorrectionLevel; // 二维码错误纠错级别枚举（L 7%、M 15%、Q 25%、H 30%）

        private int _qrversion = -1;                        // QR码版本号（1-40，控制二维码内容容量）

        private int _russion = -1;                          // 是否俄文QR码（0/1，特殊编码支持）

        private string _aspectRatio;                        // PDF417条码纵横比

        private PDF417AspectRatio _pdf417Ratio;             // PDF417纵横比枚举类型      

        private int _pdf417Col = -1;                        // PDF417列数（0表示自动计算）

        private string _pdf417eclevel;                      // PDF417错误纠错级别（0-8，8最高）

        private PDF417ErrorCorrectionLevel _pdf417ErrorCorrectionLevel;  // PDF417纠错级别枚举

        private string _size;                               // 条码尺寸配置（如：10X、12X等）

        private string _borderType;                         // 边框类型（如：solid实线、dash虚线等）

        private string _border;                             // 边框大小

        private string _blankLeft;                          // 左侧空白区域（留白空间）

        private string _blankRight;                         // 右侧空白区域（留白空间）

        /// <summary>
        /// 初始化条形码元素对象
        /// 从元素属性字符串中解析所有条码相关配置
        /// </summary>
        /// <param name="barcodeString">来自服务器的JSON格式属性字符串，包含条码的所有配置信息</param>
        /// <param name="mf">放大系数，测试或调试时传1</param>
        public ElementBarcode(String barcodeString, int mf = 1)
        {
            this.Init(barcodeString);
        }

        /// <summary>
        /// 初始化条码属性
        /// 将JSON字符串反序列化为HashMap，便于动态访问属性
        /// </summary>
        /// <param name="barcodeString">条码配置的JSON字符串</param>
        private void Init(String barcodeString)
        {
            try
            {
                // A deserialization exception is reported through UtilMessage.ShowError and
                // swallowed, so the constructor does not throw and mapBarcode keeps its null
                // default.
                this.mapBarcode = UtilJson.DeserializeToHashMap(barcodeString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 获取条码类型
        /// 表示当前使用的条形码或二维码的编码标准
        /// </summary>
        public String Type
        {
            get
            {
                // A missing key caches "", which is non-null, so the map is consulted at most
                // once.
                if (_type == null)
                {
                    _type = this.mapBarcode.GetString("type", "");
                }

                return _type;
            }
        }

        /// <summary>
        /// 获取字符集类型
        /// 如：B 字符集、C 字符集等，影响条码编码效率
        /// </summary>
        public String CodeSet
        {
            get
            {
                if (_codeSet == null)
                {
                    _codeSet = this.mapBarcode.GetString("codeSet", "");
                }

                return _codeSet;
            }
        }

        /// <summary>
        /// 获取编码格式
        /// 表示文本编码方式（如 UTF-8、GBK 等）
        /// </summary>
        public String CharacterSet
        {
            get
            {
                if (_characterSet == null)
                {
                    _characterSet = this.mapBarcode.GetString("characterSet", "");
                }

                return _characterSet;
            }
        }

        /// <summary>
        /// 获取最小单位宽度（像素）
        /// 每条棒之间应该出现的最小宽度，用于控制条码的细节质量
        /// </summary>
        public float MinUnitWidth
        {
            get
            {
                // An absent key yields 0, which is then cached because it differs from the -1
                // marker.
                if (_minUnitWidth == -1)
                {
                    _minUnitWidth = this.mapBarcode.GetFloat("minUnitWidth", 0);
                }

                return _minUnitWidth;
            }
        }

        /// <summary>
        /// 获取是否为纯条码
        /// 纯条码模式下只显示条码图形，不显示任何文字
        /// 未配置时，一维码默认非纯条码，二维码默认纯条码
        /// </summary>
        public Boolean IsPureBarcode
        {
            get
            {
                if (_pureBarcode == -1)
                {
                    // The default for a missing key depends on the type. For example, QR_CODE with
                    // no pureBarcode key reports pure, while CODE128 reports not pure.
                    bool pureBarcode = !this.IsBarcode1D;
                    _pureBarcode = this.mapBarcode.GetBool("pureBarcode", pureBarcode) ? 1 : 0;
                }

                return _pureBarcode == 1;
            }
        }

        /// <summary>
        /// 获取是否使用 GS1-128 编码
        /// GS1-128 使用 Code128 存储 GS1 元素字符串
        /// </summary>
        public Boolean IsGS1
        {
            get
            {
                if (_gs1 == -1)
                {
                    _gs1 = this.mapBarcode.GetBool("gs1", false) ? 1 : 0;
                }

                return _gs1 == 1;
            }
        }

        /// <summary>
        /// 获取是否为一维条码
        /// 一维条码类型（横向条码，通常是垂直条纹图案）
        /// </summary>
        public Boolean IsBarcode1D
        {
            get
            {
                // Anything not recognised as 2D, including an empty or unknown Type, counts as 1D.
                return !this.IsBarcode2D;
            }
        }

        /// <summary>
        /// 获取是否为二维条码
        /// 二维条码类型（QR 码、数据矩阵、PDF417 等二维图案）
        /// </summary>
        public Boolean IsBarcode2D
        {
            get
            {
                if (_barcode2D == -1)
                {
                    // Exactly these five type strings count as 2D; each is compared through
                    // UtilString.Equals.
                    if (UtilString.Equals(this.Type, "QR_CODE") || UtilString.Equals(this.Type, "QR_CODE_EX") || UtilString.Equals(this.Type, "DATA_MATRIX")
                        || UtilString.Equals(this.Type, "PDF_417") || UtilString.Equals(this.Type, "MICRO_PDF_417"))
                    {
                        _barcode2D = 1;
                    }
                }

                return _barcode2D == 1;
            }
        }

        /// <summary>
        /// 获取文本水平对齐方式
        /// （left/center/right）
        /// </summary>
        public String TextAlign
        {
            get
            {
                if (_textAlign == null)
                {
                    // Horizontal default is left, while VerticalAlign below defaults to bottom.
                    _textAlign = this.mapBarcode.GetString("textAlign", "left");
                }

                return _textAlign;
            }
        }

        /// <summary>
        /// 获取文本垂直对齐方式
        /// （top/middle/bottom）
        /// </summary>
        public String VerticalAlign
        {
            get
            {
                if (_verticalAlign == null)
                {
                    _verticalAlign = this.mapBarcode.GetString("verticalAlign", "bottom");
                }

                return _verticalAlign;
            }
        }

        /// <summary>
        /// 获取是否启用条码满铺模式
        /// 条码满铺时将条码拉满元素宽度，若元素高度也确定则同样拉满高度
        /// </summary>
        public Boolean Meet
        {
            get
            {
                if (_meet == -1)
                {
                    // Backed by the key autoWidth, not meet.
                    _meet = this.mapBarcode.GetBool("autoWidth", false) ? 1 : 0;
                }

                return _meet == 1;
            }
        }

        /// <summary>
        /// 获取条形码的主颜色
        /// 返回 System.Drawing.Color 类型的颜色值，未配置时为黑色
        /// 条形码、二维码都会用到这个颜色，如果有的话
        /// </summary>
        public Color Color
        {
            get
            {
                // _colorHex doubles as the read marker: once it is non-null, the cached _color is
                // returned without touching the map.
                if (_colorHex == null)
                {
                    _colorHex = this.mapBarcode.GetString("color", "");
                    // An empty or missing value maps to black instead of being passed to FromHtml.
                    if (_colorHex.Equals(""))
                    {
                        _color = Color.Black;
                    }
                    else
                    {
                        // FromHtml accepts #RRGGBB and named colors; a malformed string throws
                        // here on first read, not at construction.
                        _color = ColorTranslator.FromHtml(_colorHex);
                    }
                }

                return _color;
            }
            set
            {
                // Storing both the hex and the Color keeps the marker non-null, so the getter
                // never reads the map after a set.
                _colorHex = ColorTranslator.ToHtml(value);
                _color = value;

            }
        }

        /// <summary>
        /// 获取条形码的次要颜色
        /// 返回 System.Drawing.Color 类型的颜色值，未配置时为黑色
        /// 当颜色类型为渐变色时，Color 和 Color1 同时存在（渐变起始色和目标色）
        /// </summary>
        public Color Color1
        {
            get
            {
                // Same scheme as Color, with its own cache and the key color1; the two colors are
                // read independently.
                if (_colorHex1 == null)
                {
                    _colorHex1 = this.mapBarcode.GetString("color1", "");
                    if (_colorHex1.Equals(""))
                    {
                        _color1 = Color.Black;
                    }
                    else
                    {
                        _color1 = ColorTranslator.FromHtml(_colorHex1);
                    }
                }

                return _color1;
            }
            set
            {
                _colorHex1 = ColorTranslator.ToHtml(value);
                _color1 = value;

            }
        }

        /// <summary>
        /// 获取颜色模式
        /// 渐变颜色的模式（如：topToBottom 从上往下、leftToRight 从左往右等）
        /// 当 colorType = gradient 时生效
        /// </summary>
        public string ColorMode
        {
            get
            {
                if (_colorMode == null)
                {
                    // Missing key defaults to topToBottom and is cached on first read.
                    _colorMode = this.mapBarcode.GetString("colorMode", "topToBottom");
                }

                return _colorMode;
            }
        }

        /// <summary>
        /// 获取颜色类型
        /// single:单色,gradient渐变色                 
        /// </summary>
        public string ColorType
        {
            get
            {
                if (_colorType == null)
                {
                    _colorType = this.mapBarcode.GetString("colorType", "single");
                }

                return _colorType;
            }
        }

        /// <summary>
        /// 获取颜色映射图片
        /// 图片URL地址，当颜色类型为颜色映射时使用
        /// </summary>
        public string ColorImage
        {
            get
            {
                if (_colorImage == null)
                {
                    _colorImage = this.mapBarcode.GetString("colorImage", "");
                }

                return _colorImage;
            }
        }

        /// <summary>
        /// 获取二维码错误纠错级别
        /// 字母型属性（L/M/Q/H），未配置或无法识别时为 L
        /// L级：7%损坏容错、M级：15%损坏容错、Q级：25%损坏容错、H级：30%损坏容错
        /// </summary>
        public ErrorCorrectionLevel ErrorCorrectionLevel
        {
            get
            {
                if (_eclevel == null)
                {
                    _eclevel = this.mapBarcode.GetString("eclevel", "");

                    // "H", "Q" and "M" map to their levels; any other value, including "" for a
                    // missing key, falls through to L.
                    if (UtilString.Equals(_eclevel, "H"))
                    {
                        _errorCorrectionLevel = ErrorCorrectionLevel.H;
                    }
                    else if (UtilString.Equals(_eclevel, "Q"))
                    {
                        _errorCorrectionLevel = ErrorCorrectionLevel.Q;
                    }
                    else if (UtilString.Equals(_eclevel, "M"))
                    {
                        _errorCorrectionLevel = ErrorCorrectionLevel.M;
                    }
                    else
                    {
                        _errorCorrectionLevel = ErrorCorrectionLevel.L;
                    }

                }
                return _errorCorrectionLevel;
            }
        }

        /// <summary>
        /// 获取QR码版本号
        /// 数值型属性（1-40），0 表示未指定
        /// 版本越高容量越大，但条码尺寸也会更大
        /// </summary>
        public int Qrversion
        {
            get
            {
                if (_qrversion == -1)
                {
                    // An absent key gives 0. The setter stores directly, and assigning -1 makes
                    // the next get read the map again.
                    _qrversion = this.mapBarcode.GetInt("qrversion", 0);
                }

                return _qrversion;
            }
            set
            {
                _qrversion = value;
            }
        }

        /// <summary>
        /// 获取是否启用俄文QR码模式
        /// 对 qrcode 模式生效
        /// </summary>
        public Boolean Russion
        {
            get
            {
                if (_russion == -1)
                {
                    _russion = this.mapBarcode.GetBool("russion", false) ? 1 : 0;
                }

                return _russion == 1;
            }
        }

        /// <summary>
        /// 获取PDF417条码纵横比
        /// 字符型属性，未配置时为 5（自动）
        /// </summary>
        public PDF417AspectRatio PDF417Ratio
        {
            get
            {
                if (_aspectRatio == null)
                {
                    _aspectRatio = this.mapBarcode.GetString("aspectRatio", "");

                    // A missing or empty aspectRatio is normalised to "5", which the next branch
                    // maps to AUTO.
                    if (_aspectRatio.Length == 0)
                    {
                        _aspectRatio = "5";
                    }

                    if (UtilString.Equals(_aspectRatio, "5"))
                    {
                        _pdf417Ratio = PDF417AspectRatio.AUTO;
                    }
                    else
                    {
                        // Other values are parsed with int.Parse and cast to the enum. Non-numeric
                        // text throws FormatException, and an integer outside the enum's defined
                        // values is still cast without error.
                        _pdf417Ratio = (PDF417AspectRatio)int.Parse(_aspectRatio);
                    }
                }

                return _pdf417Ratio;
            }
        }

        /// <summary>
        /// 获取PDF417纠错级别
        /// 数值越大，纠错能力越强，但数据容量会减少；未配置时为 9（自动）
        /// </summary>
        public PDF417ErrorCorrectionLevel Pdf417ECLevel
        {
            get
            {
                if (_pdf417eclevel == null)
                {
                    _pdf417eclevel = this.mapBarcode.GetString("pdf417eclevel", "");

                    // A missing or empty value is normalised to "9" before conversion.
                    if (_pdf417eclevel.Length == 0)
                    {
                        _pdf417eclevel = "9";
                    }

                    if (UtilString.Equals(_eclevel, "9"))
                    {
                        _pdf417ErrorCorrectionLevel = PDF417ErrorCorrectionLevel.AUTO;
                    }
                    else
                    {
                        // int.Parse throws FormatException on non-numeric text; the result is cast
                        // to the enum unchecked.
                        _pdf417ErrorCorrectionLevel = (PDF417ErrorCorrectionLevel)int.Parse(_pdf417eclevel);
                    }
                }

                return _pdf417ErrorCorrectionLevel;
            }
        }

        /// <summary>
        /// 获取PDF417条码列数
        /// 指定将PDF417条码编码为多少列，0表示让系统自动计算列数
        /// 调整列数可优化条码的宽高比
        /// </summary>
        public int PDF417Col
        {
            get
            {
                if (_pdf417Col == -1)
                {
                    // An absent key gives 0, which is cached.
                    _pdf417Col = this.mapBarcode.GetInt("pdf417Col", 0);
                }
                return _pdf417Col;
            }
        }

        /// <summary>
        /// 获取条码尺寸配置
        /// </summary>
        public String Size
        {
            get
            {
                if (_size == null)
                {
                    _size = this.mapBarcode.GetString("size", "");
                }

                return _size;
            }
        }

        /// <summary>
        /// 获取边框线类型
        /// 边框线类型（如：solid 实线、dash 虚线等）
        /// </summary>
        public String BorderType
        {
            get
            {
                if (_borderType == null)
                {
                    _borderType = this.mapBarcode.GetString("borderType", "");
                }

                return _borderType;
            }
        }

        /// <summary>
        /// 获取边框大小
        /// 配置值去掉 X 后的数值，0表示无边框
        /// </summary>
        public int Border
        {
            get
            {
                if (_border == null)
                {
                    // The default is "0X", and every "X" is stripped, so for example "2X" becomes
                    // "2" and the default becomes "0".
                    _border = this.mapBarcode.GetString("border", "0X");
                    _border = _border.Replace("X", "");
                }

                // The conversion runs on every get. A value that is not a whole number after
                // stripping, such as "1.5X", throws FormatException here.
                return Convert.ToInt32(_border);
            }
        }

        /// <summary>
        /// 获取左侧空白区域
        /// 可用于调节对齐方式，调整条码距离左边距离
        /// 配置值去掉 X 后的数值
        /// </summary>
        public int BlankLeft
        {
            get
            {
                if (_blankLeft == null)
                {
                    // Same scheme as Border: "3X" is cached as "3".
                    _blankLeft = this.mapBarcode.GetString("blankLeft", "0X");
                    _blankLeft = _blankLeft.Replace("X", "");
                }

                return Convert.ToInt32(_blankLeft);
            }
        }

        /// <summary>
        /// 获取右侧空白区域
        /// 可用于调节对齐方式，调整条码右侧空白区域大小
        /// 未配置时使用左侧空白区域的值
        /// </summary>
        public int BlankRight
        {
            get
            {
                if (_blankRight == null)
                {
                    // Passing null as the default lets the fallback below detect a missing key.
                    _blankRight = this.mapBarcode.GetString("blankRight", null);
                }

                // Trace: blankRight absent and blankLeft "3X" gives "3", so the result is 3;
                // blankRight "5X" gives 5. The fallback reads the map directly rather than through
                // BlankLeft's cache.
                if (_blankRight == null)
                {
                    _blankRight = this.mapBarcode.GetString("blankLeft", "0X");
                    _blankRight = _blankRight.Replace("X", "");
                }
                else
                {
                    // Replace runs on each get; after the first pass the cached string has no X
                    // left, so the result is unchanged.
                    _blankRight = _blankRight.Replace("X", "");
                }

                return Convert.ToInt32(_blankRight);
            }
        }
    }
}
