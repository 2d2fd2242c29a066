/*
 * Holds one text element's settings, parsed from JSON into a HashMap, and exposes font, color,
 * style flags, alignment and layout options as lazily cached properties, several scaled by the
 * magnification factor MF. Derived objects (Font, FontStyle, Brush, StringFormat) are built from
 * those properties on first use and cached, so they reflect the settings at that moment. The two
 * CalMeetFontSize methods measure text with a caller-supplied Graphics and step the font size
 * until the text fits the target rectangle. Each then writes the result into the size cache and
 * clears the cached Font, so the next Font read rebuilds it at the fitted size.
 */
using BradeNex.Framework.Util;
using System;
using System.Text;
using BradeNex.Framework.Misc;
using System.Drawing;
using System.Text.RegularExpressions;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 文字标签元素类
    /// 处理标签上文字的样式、对齐方式、颜色、大小等属性的配置
    /// 支持文字字号自动缩放以适应元素范围
    /// </summary>
    public class ElementText
    {
        private const float MIN_FONT_SIZE = 2;           // 字号最小值pt

        /// <summary>
        /// Upper bound, multiplied by MF, for growing the size in CalMeetFontSizeForSingleText.
        /// </summary>
        private const float MAX_FONT_SIZE = 72;          // 字号最大值pt

        private readonly int MF;                    // 放大系数（mf mean magnification factor）

        /// <summary>
        /// Shared static format for single-line measuring: measured with width 0 and NoWrap, text
        /// stays on one line, so only its height is compared. Being static, it is shared by all
        /// instances and must not be modified.
        /// </summary>
        private static readonly StringFormat FORMAT_SINGLE_MEET = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Near,    // 左对齐（避免起始位置受非打印字符的影响）
            LineAlignment = StringAlignment.Near,
            FormatFlags = StringFormatFlags.NoWrap           // 不换行
        };

        /// <summary>
        /// Without NoWrap, text wraps at the width passed to MeasureString; this is used by
        /// multiline fitting.
        /// </summary>
        private static readonly StringFormat FORMAT_MULTI_MEET = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Near,    // 左对齐（避免起始位置受非打印字符的影响）
            LineAlignment = StringAlignment.Near
        };

        private HashMap mapText;   // 文本属性映射表

        private string _name;      // 字体名称（如：宋体、黑体、微软雅黑等）

        /// <summary>
        /// 0 means unread; both fitting methods overwrite it with the fitted size.
        /// </summary>
        private float _size;       // 字体大小

        private float _scaleX;     // 字体水平缩放比例

        private float _scaleY;     // 字体垂直缩放比例

        private string _colorHex;     // 文本颜色十六进制值（格式：#RRGGBB）

        private string _barcodeColorHex;     // 文字中条码颜色十六进制值（格式：#RRGGBB）

        private Color _color;      // 文本颜色的Color对象

        private Color _barcodeColor;      // 文字中条码颜色的Color对象

        /// <summary>
        /// Tri-state caches like this one: -1 unread, 1 true, 0 false.
        /// </summary>
        private int _bold = -1;       // 是否粗体（0/1，用于动态控制）

        private int _italic = -1;     // 是否斜体（0/1）

        private int _through = -1;    // 是否删除线（0/1）

        private int _underline = -1;  // 是否下划线（0/1）

        private int _wrodWrap = -1;      // 是否允许自动换行（0/1）

        private Font _font;        // 字体对象

        private int _meet = -1;       // 字号是否需要缩放以适应显示范围（0/1）

        private int _autoWidthHeight = -1;  // 是否启用自动宽高调整（0/1）

        /// <summary>
        /// -1 marks unread; a configured lineHeight of 0 is cached as 0.
        /// </summary>
        private float _lineHeight = -1;  // 行高（-1表示尚未读取）

        /// <summary>
        /// A separate flag is needed because the spacing float has no value that can safely mean
        /// "unread".
        /// </summary>
        private bool _spacingGetted = false;
        private float _spacing = -1f;  // 字符间距（未配置时为无效值）

        private int _isChineseFont = -1;  // 该字体是否是中文字体，中文字体和英文字体的排列方式不一样（0/1）

        private FontStyle _style;     // 字体样式（Regular/Bold/Italic等组合）

        private bool _fontStyleInitialized = false;  // FontStyle 完全派生自布尔属性，应对它们进行缓存

        private Brush _brush;      // 绘制文字的画刷对象

        private string _textAlign;  // 文本水平对齐方式（left/center/right）

        private string _verticalAlign;  // 文本垂直对齐方式（top/middle/bottom）

        /// <summary>
        /// Lets CalMeetFontSizeForMutilText skip work when called again with the same text.
        /// </summary>
        private string _value;  // 上次计算字号时的文本值

        private StringFormat _format;  // 文本格式对象

        /// <summary>
        /// Public tri-state caches; writing -1 to one forces its property to read the map again.
        /// </summary>
        public int _mirror = -1;         // 是否镜像显示（0/1，用于特殊效果）

        public int _truncate = -1;       // 文本超过框的区域时，是否被截断（0/1）

        public float _radius = -1;       // 制作凸圆文字

        public int _rtl = -1;            // 是否阿拉伯语从右向左的阅读方式（0/1）

        /// <summary>
        /// 0 means not yet computed. Once set, CalMeetFontSizeForSingleText returns it for any
        /// later text or rectangle.
        /// </summary>
        private float _meetFontSize = 0; // 字号缩放到满足显示范围的最优字号

        /// <summary>
        /// 初始化文字元素对象
        /// 解析JSON格式的文本配置字符串并初始化相关属性
        /// </summary>
        /// <param name="elementFontString">文本的JSON配置字符串</param>
        /// <param name="mf">放大系数，测试或调试时传1</param>
        public ElementText(String elementFontString, int mf = 1)
        {
            this.MF = mf;

            this.Init(elementFontString);
        }


        /// <summary>
        /// 初始化文本属性
        /// 将JSON字符串反序列化为HashMap，便于动态访问属性
        /// </summary>
        /// <param name="elementFontString">文本配置的JSON字符串</param>
        private void Init(String elementFontString)
        {
            try
            {
                // Failure is shown and swallowed; mapText stays null and later property reads
                // throw NullReferenceException.
                this.mapText = UtilJson.DeserializeToHashMap(elementFontString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 获取字体名称
        /// 获取文本显示使用的字体名称
        /// </summary>
        public String Name
        {
            get
            {
                if (_name == null)
                {
                    _name = this.mapText.GetString("name", "");
                }

                return _name;
            }
        }

        /// <summary>
        /// 获取字体大小
        /// 根据放大系数(MF)自动缩放以获得正确的显示大小
        /// </summary>
        public float Size
        {
            get
            {
                if (this._size == 0)
                {
                    // The default of 10 is scaled by MF, so MF 3 gives 30. A value set through the
                    // setter is stored unscaled, and setting 0 makes the next get re-read the
                    // configuration.
                    this._size = this.mapText.GetFloat("size", 10) * this.MF;
                }

                return this._size;
            }
            set { this._size = value; }
        }

        /// <summary>
        /// 获取字体水平缩放比例
        /// 未配置时为1，字号自动铺满时固定为1
        /// </summary>
        public float ScaleX
        {
            get
            {
                if (this._scaleX == 0)
                {
                    this._scaleX = this.mapText.GetFloat("scaleX", 1);
                }

                // Meet overrides any configured scale on every get, so fitted text is never
                // stretched.
                if (this.Meet)
                {
                    this._scaleX = 1;
                }

                return this._scaleX;
            }
        }

        /// <summary>
        /// 获取字体垂直缩放比例
        /// 未配置时为1，字号自动铺满时固定为1
        /// </summary>
        public float ScaleY
        {
            get
            {
                if (this._scaleY == 0)
                {
                    this._scaleY = this.mapText.GetFloat("scaleY", 1);
                }

                if (this.Meet)
                {
                    this._scaleY = 1;
                }

                return this._scaleY;
            }
        }

        /// <summary>
        /// 获取是否粗体显示
        /// 控制文本是否以粗体样式显示
        /// </summary>
        public Boolean Bold
        {
            get
            {
                if (_bold == -1)
                {
                    _bold = this.mapText.GetBool("bold", false) ? 1 : 0;
                }

                return _bold == 1;
            }
        }

        /// <summary>
        /// 获取是否斜体显示
        /// 控制文本是否以斜体样式显示
        /// </summary>
        public Boolean Italic
        {
            get
            {
                if (_italic == -1)
                {
                    _italic = this.mapText.GetBool("italic", false) ? 1 : 0;
                }

                return _italic == 1;
            }
        }

        /// <summary>
        /// 获取是否带删除线
        /// 控制文本是否显示删除线效果
        /// </summary>
        public Boolean Through
        {
            get
            {
                if (_through == -1)
                {
                    _through = this.mapText.GetBool("through", false) ? 1 : 0;
                }

                return _through == 1;
            }
        }

        /// <summary>
        /// 获取是否带下划线
        /// 控制文本是否显示下划线效果
        /// </summary>
        public Boolean Underline
        {
            get
            {
                if (_underline == -1)
                {
                    _underline = this.mapText.GetBool("underline", false) ? 1 : 0;
                }

                return _underline == 1;
            }
        }

        /// <summary>
        /// 获取文字颜色
        /// 将十六进制字符串转换为.NET Color对象，未配置时为黑色
        /// </summary>
        public Color Color
        {
            get
            {
                if (_colorHex == null)
                {
                    _colorHex = this.mapText.GetString("color", "");
                    // An empty or missing value maps to black instead of being passed to FromHtml.
                    if (_colorHex.Equals(""))
                    {
                        _color = Color.Black;
                    }
                    else
                    {
                        _color = ColorTranslator.FromHtml(_colorHex);
                    }
                }

                return _color;
            }
            set
            {
                // Updates both fields; a Brush that was already created keeps its old color.
                _colorHex = ColorTranslator.ToHtml(value);
                _color = value;
            }
        }

        /// <summary>
        /// 获取文字中条码的颜色
        /// 将十六进制字符串转换为.NET Color对象，未配置时为黑色
        /// </summary>
        public Color BarcodeColor
        {
            get
            {
                if (_barcodeColorHex == null)
                {
                    _barcodeColorHex = this.mapText.GetString("barcodeColor", "");
                    // Reads the separate key barcodeColor and uses the same black fallback as
                    // Color.
                    if (_barcodeColorHex.Equals(""))
                    {
                        _barcodeColor = Color.Black;
                    }
                    else
                    {
                        _barcodeColor = ColorTranslator.FromHtml(_barcodeColorHex);
                    }
                }

                return _barcodeColor;
            }
        }

        /// <summary>
        /// 获取是否允许自动换行
        /// 控制文本超过元素宽度时是否自动换行
        /// </summary>
        public Boolean WordWrap
        {
            get
            {
                if (_wrodWrap == -1)
                {
                    _wrodWrap = this.mapText.GetBool("wordWrap", false) ? 1 : 0;
                }

                return _wrodWrap == 1;
            }
        }

        /// <summary>
        /// 获取字号是否缩放以自动铺满
        /// 控制文本是否自动缩放字号使其显示满当前元素范围
        /// </summary>
        public Boolean Meet
        {
            get
            {
                if (_meet == -1)
                {
                    _meet = this.mapText.GetBool("meet", false) ? 1 : 0;
                }

                return _meet == 1;
            }
        }

        /// <summary>
        /// 获取是否启用自动宽高调整
        /// 控制元素是否根据内容自动调整宽高
        /// </summary>
        public Boolean AutoWidthHeight
        { 
            get
            {
                if (_autoWidthHeight == -1)
                {
                    _autoWidthHeight = this.mapText.GetBool("autoWidthHeight", false) ? 1 : 0;
                }

                return _autoWidthHeight == 1;
            }
        }

        /// <summary>
        /// 获取/设置字体对象
        /// 可直接设置字体对象而不是通过属性逐个配置
        /// 设置后会同步更新Name属性
        /// </summary>
        public Font Font
        {
            get
            {
                // Built once. It is rebuilt from the current Name and Size only after the setter
                // or a fitting method clears it.
                if (this._font == null)
                {
                    FontStyle fontStyle = FontStyle.Regular;
                    if (this.Bold)
                    {
                        fontStyle |= FontStyle.Bold;
                    }
                    if (this.Italic)
                    {
                        fontStyle |= FontStyle.Italic;
                    }
                    if (this.Through)
                    {
                        fontStyle |= FontStyle.Strikeout;
                    }
                    if (this.Underline)
                    {
                        fontStyle |= FontStyle.Underline;
                    }

                    this._font = new Font(this.Name, this.Size, fontStyle);
                }

                return this._font;
            }

            set
            {
                // Copies the font's Name but not its size or style, so Size and the style flags
                // keep their own values. Setting null leaves _name as it was.
                this._font = value;
                if (this._font != null)
                {
                    this._name = this._font.Name;
                }
            }
        }

        /// <summary>
        /// 获取字体样式组合
        /// 将Bold、Italic、Through、Underline等多个布尔属性组合为单一的FontStyle
        /// </summary>
        public FontStyle FontStyle
        {
            get
            {
                // Computed from the same four flags as the Font getter but cached on its own;
                // multiline fitting uses it.
                if (!this._fontStyleInitialized)
                {
                    this._style = FontStyle.Regular;
                    if (this.Bold)
                    {
                        this._style |= FontStyle.Bold;
                    }
                    if (this.Italic)
                    {
                        this._style |= FontStyle.Italic;
                    }
                    if (this.Through)
                    {
                        this._style |= FontStyle.Strikeout;
                    }
                    if (this.Underline)
                    {
                        this._style |= FontStyle.Underline;
                    }

                    this._fontStyleInitialized = true;
                }

                return this._style;
            }
        }

        /// <summary>
        /// 获取绘制文本用的画刷
        /// 基于Color属性创建GDI+画刷对象
        /// </summary>
        public Brush Brush
        {
            get
            {
                if (this._brush == null)
                {
                    // Created from Color at first read; later Color changes are not reflected in
                    // the cached brush.
                    this._brush = new SolidBrush(this.Color);
                }

                return this._brush;
            }
        }

        /// <summary>
        /// 获取行高
        /// 行高暂时仅文本有效，理解为在两行文本间额外添加的间距，按放大系数缩放
        /// </summary>
        public float LineHeight
        {
            get
            {
                if (this._lineHeight == -1)
                {
                    // Example: lineHeight 2 with MF 2 gives 4; an absent key gives 0.
                    this._lineHeight = this.mapText.GetFloat("lineHeight", 0) * this.MF;
                }

                return this._lineHeight;
            }
        }
        
        /// <summary>
        /// 获取字符间距
        /// 已配置时按放大系数缩放；未配置时返回无效值
        /// </summary>
        public float Spacing
        {
            get
            {
                if (!this._spacingGetted)
                {
                    // The unusual default marks "not configured". Only when UtilNumber.NotNULL
                    // accepts the value is it scaled by MF.
                    _spacing = this.mapText.GetFloat("spacing", -1314.159e3f);

                    if (UtilNumber.NotNULL(_spacing))
                    {
                        _spacing *= MF;
                    }

                    this._spacingGetted = true;
                }

                return _spacing;
            }
        }

        /// <summary>
        /// 判断该字体是否是中文字体
        /// 字体名称中含有汉字即视为中文字体
        /// </summary>
        public Boolean IsChineseFont
        {
            get
            {
                if (this._isChineseFont == -1)
                {
                    // Any character in the range U+4E00–U+9FA5 in Name counts. For example, "宋体"
                    // is Chinese and "Arial" is not; an empty Name yields false.
                    this._isChineseFont = Regex.IsMatch(this.Name, @"[\u4e00-\u9fa5]") ? 1 : 0;
                }

                return this._isChineseFont == 1;
            }
        }

        /// <summary>
        /// 判断该字体是否是英文字体
        /// </summary>
        public Boolean IsEnglishFont
        {
            get
            {               
                return !IsChineseFont;
            }
        }

        /// <summary>
        /// 获取文本水平对齐方式
        /// 控制文本在其容器内的水平排列方式
        /// </summary>
        public String TextAlign
        {
            get
            {
                if (_textAlign == null)
                {
                    // A missing key gives "", which Format treats the same as left.
                    _textAlign = this.mapText.GetString("textAlign", "");
                }

                return _textAlign;
            }
        }

        /// <summary>
        /// 获取文本垂直对齐方式
        /// 控制文本在其容器内的垂直排列方式
        /// </summary>
        public String VerticalAlign
        {
            get
            {
                if (_verticalAlign == null)
                {
                    _verticalAlign = this.mapText.GetString("verticalAlign", "bottom");
                }

                return _verticalAlign;
            }
        }

        /// <summary>
        /// 获取是否启用文本镜像显示
        /// 控制文本是否以镜像方式显示（用于特殊设计需求）
        /// </summary>
        public Boolean Mirror
        {
            get
            {
                if (this._mirror == -1)
                {
                    this._mirror = this.mapText.GetBool("mirror", false) ? 1 : 0;
                }

                return this._mirror == 1;
            }
        }

        /// <summary>
        /// 获取是否截断超出区域的文本
        /// 控制当文本超过元素区域时是否被截断
        /// </summary>
        public Boolean Truncate
        {
            get
            {
                if (this._truncate == -1)
                {
                    this._truncate = this.mapText.GetBool("truncate", false) ? 1 : 0;
                }

                return this._truncate == 1;
            }
        }

        /// <summary>
        /// 获取文本的弧形半径
        /// 用于制作凸圆形或弧形文本效果
        /// </summary>
        public float Radius
        {
            get
            {
                if (this._radius == -1)
                {
                    // Unlike the other lengths, this is not multiplied by MF; an absent key gives
                    // 0.
                    this._radius = this.mapText.GetFloat("radius", 0);
                }

                return this._radius;
            }
        }

        /// <summary>
        /// 获取是否启用阿拉伯语从右向左阅读
        /// 控制文本渲染时的书写方向（适用于阿拉伯语等RTL语言）
        /// </summary>
        public Boolean Rtl
        {
            get
            {
                if (this._rtl == -1)
                {
                    this._rtl = this.mapText.GetBool("rtl", false) ? 1 : 0;
                }

                return this._rtl == 1;
            }
        }

        /// <summary>
        /// 获取/创建文本格式对象
        /// StringFormat控制文本的对齐方式等
        /// 根据TextAlign和VerticalAlign自动设置相应的对齐属性
        /// </summary>
        public StringFormat Format
        {
            get
            {
                if (_format == null)
                {
                    // A fresh format for this element, always with NoWrap; its settings are fixed
                    // once built.
                    _format = new StringFormat()
                    {
                        FormatFlags = StringFormatFlags.NoWrap  // 不换行
                    };

                    // "center" maps to Center and "right" to Far; anything else, including "" and
                    // "left", maps to Near.
                    if (UtilString.Equals(this.TextAlign, "center"))
                    {
                        _format.Alignment = StringAlignment.Center;
                    }
                    else if (UtilString.Equals(this.TextAlign, "right"))
                    {
                        _format.Alignment = StringAlignment.Far;
                    }
                    else
                    {
                        _format.Alignment = StringAlignment.Near;
                    }

                    // "middle" maps to Center and "bottom" (the default) to Far; anything else,
                    // such as "top", maps to Near.
                    if (UtilString.Equals(this.VerticalAlign, "middle"))
                    {
                        _format.LineAlignment = StringAlignment.Center;
                    }
                    else if (UtilString.Equals(this.VerticalAlign, "bottom"))
                    {
                        _format.LineAlignment = StringAlignment.Far;
                    }
                    else
                    {
                        _format.LineAlignment = StringAlignment.Near;
                    }

                    // Right-to-left is added on top of whichever alignment was chosen above.
                    if (this.Rtl)
                    {
                        _format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
                    }
                }

                return this._format;
            }
        }

        /// <summary>
        /// 自动缩放单行文本以适应元素高度
        /// 以 0.5pt（乘以放大系数）为步长逐步缩小或放大字号，直到文本高度刚好不超过元素高度
        /// 结果仅计算一次并缓存，同时更新 Size 并重置 Font
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public float CalMeetFontSizeForSingleText(Graphics g, Rectangle rect, String value)
        {
            // Computed only once; later calls with a different value or rectangle return the same
            // cached size.
            if (this._meetFontSize == 0)
            {
                // Starts from the current Size, which is the configured size times MF unless it
                // was changed earlier.
                float fontSize = this.Size;

                FontStyle fontStyle = FontStyle.Regular;
                if (this.Bold)
                {
                    fontStyle |= FontStyle.Bold;
                }
                if (this.Italic)
                {
                    fontStyle |= FontStyle.Italic;
                }
                if (this.Through)
                {
                    fontStyle |= FontStyle.Strikeout;
                }
                if (this.Underline)
                {
                    fontStyle |= FontStyle.Underline;
                }

                Font font = new Font(this.Name, fontSize, fontStyle);

                // Width 0 plus NoWrap measures one line, so the measured height depends only on
                // the font size.
                SizeF sizeF = g.MeasureString(value, font, 0, FORMAT_SINGLE_MEET);

                // Trace with MF 1, Size 10 and a rect height of 12: a measured height of 15
                // shrinks the size to 9.5, then 9, and so on, stopping at the first size whose
                // height is at most 12.
                if (sizeF.Height > rect.Height)
                {// 字号过大时，逐步缩小
                    // The lower bound is 2×MF; if even that is too tall, the loop exits with that
                    // size.
                    while (fontSize > 2 * this.MF)
                    {
                        fontSize -= 0.5f * this.MF;
                        font = new Font(this.Name, fontSize, fontStyle);

                        sizeF = g.MeasureString(value, font, 0, FORMAT_SINGLE_MEET);
                        if (sizeF.Height <= rect.Height)
                        {
                            break;
                        }
                    }
                }
                else if (sizeF.Height < rect.Height)
                {// 字号过小时，逐步放大
                    // Grows by 0.5×MF up to 72×MF. When a size first overflows, it steps back one
                    // step, leaving the largest size that fits; if nothing overflows, it ends at
                    // 72×MF.
                    while (fontSize < MAX_FONT_SIZE * this.MF)
                    {
                        fontSize += 0.5f * this.MF;
                        font = new Font(this.Name, fontSize, fontStyle);

                        sizeF = g.MeasureString(value, font, 0, FORMAT_SINGLE_MEET);
                        if (sizeF.Height > rect.Height)
                        {
                            fontSize -= 0.5f * this.MF;
                            break;
                        }
                    }
                }

                // A height exactly equal to the rect height takes neither branch and keeps the
                // starting size.
                this._meetFontSize = fontSize;
                this.Size = fontSize;
                // Clearing the cached Font makes the Font getter rebuild at the fitted size; a
                // null set leaves Name unchanged.
                this.Font = null;
            }
            return this._meetFontSize;
        }

        /// <summary>
        /// 自动缩小多行文本的字号以适应元素区域
        /// 在元素宽度内排版，以 0.25pt（乘以放大系数）为步长缩小字号，直到文本高度小于元素高度
        /// 文本与上次计算相同时不再重复计算
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <param name="value"></param>
        public void CalMeetFontSizeForMutilText(Graphics g, Rectangle rect, String value)
        {
            // For identical text this returns early, even if the rectangle has changed.
            if (this._value != null && this._value.Equals(value))
            {
                return;
            }

            // Clearing _size makes Size re-read the configured size times MF, so each new text
            // starts from the configured size, not the previous fit.
            this._size = 0;

            float fontSize = this.Size;
            Font font = new Font(this.Name, fontSize, this.FontStyle);
            // Wrapping at rect.Width means the height grows with the number of lines the text
            // breaks into.
            SizeF sizeF = g.MeasureString(value, font, rect.Width, FORMAT_MULTI_MEET);

            if (sizeF.Height > rect.Height)
            {
                // This method only shrinks, so text that already fits keeps the configured size.
                // The lower bound is 2×MF.
                while (fontSize > 2 * this.MF)
                {
                    fontSize -= 0.25f * this.MF;  // 确保能找到一个最优值
                    font = new Font(this.Name, fontSize, this.FontStyle);
                    sizeF = g.MeasureString(value, font, rect.Width, FORMAT_MULTI_MEET);
                    // Strictly less than here, while single-line fitting accepts equal. With a
                    // rect height of 40, a height of exactly 40 keeps shrinking.
                    if (sizeF.Height < rect.Height)
                    {
                        break;
                    }
                } // while
            } // if

            // Stores the fit directly in the size cache and clears the Font so it rebuilds;
            // _meetFontSize is not touched.
            this._size = fontSize;
            this._font = null;
            this._value = value;
        }
  
    }
}
