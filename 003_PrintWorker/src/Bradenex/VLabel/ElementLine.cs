/*
 * Holds one line element's settings, parsed from JSON into a HashMap, and exposes direction,
 * style, cap, width and color as lazily cached properties. Only Width is multiplied by the
 * magnification factor MF given to the constructor. The string properties default to empty when
 * absent. ForeColor defaults to black and can be replaced through its setter.
 */
using System;
using BradeNex.Framework.Util;
using BradeNex.Framework.Misc;
using System.Drawing;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 线条标签元素类
    /// 处理标签上的线条元素的属性配置
    /// 用于表示分隔线、边框、下划线等视觉元素
    /// </summary>
    public class ElementLine
    {
        /// <summary>
        /// Multiplier used only by Width; it defaults to 1.
        /// </summary>
        private readonly int MF;  // 放大系数（mf mean magnification factor）

        private HashMap mapLine;  // 线条属性映射表

        private string _direction;  // 线条方向类型（如水平、垂直等）

        private string _style;  // 线条样式（如实线、虚线、点线、点划线等）

        private string _cap; // 线条末端样式（如平头、圆头等）

        private float _width;    // 线条宽度

        private String _foreColorHex;   // 线条前景色十六进制字符串

        private Color _foreColor;   // 线条前景色对应的.NET颜色对象
        
        /// <summary>
        /// 初始化线条元素对象
        /// 解析JSON格式的线条配置字符串并初始化相关属性
        /// </summary>
        /// <param name="elementLineString">线条的JSON配置字符串</param>
        /// <param name="mf">放大系数，测试或调试时传1</param>
        public ElementLine(String elementLineString, int mf = 1)
        {   
            this.MF = mf;

            this.Init(elementLineString);
        }

        /// <summary>
        /// 初始化线条属性
        /// 将JSON字符串反序列化为HashMap，便于动态访问属性
        /// </summary>
        /// <param name="elementLineString">线条配置的JSON字符串</param>
        private void Init(String elementLineString)
        {
            try
            {
                // Failure is reported through UtilMessage.ShowError and swallowed; mapLine then
                // stays null and any later property read throws NullReferenceException.
                this.mapLine = UtilJson.DeserializeToHashMap(elementLineString);
            }
            catch (Exception ex)
            {   
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 获取线条方向
        /// </summary>
        public String Direction
        {
            get
            {
                if (_direction == null)
                {
                    // A missing key caches "", which is non-null, so each string key is read from
                    // the map at most once.
                    _direction = this.mapLine.GetString("direction", "");
                }

                return _direction;
            }
        }

        /// <summary>
        /// 获取线条样式
        /// </summary>
        public String Style
        {
            get
            {
                if (_style == null)
                {
                    _style = this.mapLine.GetString("style", "");
                }

                return _style;
            }
        }

        /// <summary>
        /// 获取线条末端样式
        /// 用于控制线条端点的形状
        /// </summary>
        public String Cap
        {
            get
            {
                if (_cap == null)
                {
                    _cap = this.mapLine.GetString("cap", "");
                }

                return _cap;
            }
        }

        /// <summary>
        /// 获取线条宽度
        /// 根据放大系数(MF)自动缩放以获得正确的显示宽度
        /// </summary>
        public float Width
        {
            get
            {
                // 0 is the unread marker, so a configured width of 0 is re-read each time.
                // Example: width 1 with MF 3 gives 3.
                if (this._width == 0)
                {
                    this._width = this.mapLine.GetFloat("width", 0) * this.MF;
                }

                return this._width;
            }
        }
        
        /// <summary>
        /// 获取线条前景色
        /// 若为空则使用默认纯黑色(#000000)
        /// 将十六进制字符串通过ColorTranslator.FromHtml转换为System.Drawing.Color
        /// </summary>
        public Color ForeColor
        {
            get
            {
                if (this._foreColorHex == null)
                {
                    this._foreColorHex = this.mapLine.GetString("color", "");
                    // An empty or missing color becomes #000000 before conversion.
                    if (UtilString.IsEmpty(this._foreColorHex))
                    {
                        this._foreColorHex = "#000000";
                    }
                    _foreColor = ColorTranslator.FromHtml(this._foreColorHex);
                }

                return this._foreColor;
            }
            set
            {
                // Writing both fields keeps the hex marker non-null, so the map is no longer
                // consulted.
                this._foreColorHex = ColorTranslator.ToHtml(value);
                _foreColor = value;
            }
        }
    }
}
