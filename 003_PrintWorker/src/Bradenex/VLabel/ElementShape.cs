/*
 * Holds one shape element's settings, parsed from JSON into a HashMap, and exposes type, width,
 * corner radius, and border and fill colors as lazily cached properties. Width and Radius are
 * multiplied by the magnification factor MF. Width is forced to 0 when Type is empty, so it
 * depends on Type, which is the only property with a setter.
 */
using BradeNex.Framework.Util;
using System;
using System.Text;
using System.Drawing;
using BradeNex.Framework.Misc;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 形状标签元素类
    /// 处理标签上的各种几何形状的配置
    /// 支持前景色、填充色、宽度、半径等属性的自定义
    /// </summary>
    public class ElementShape
    {
        private readonly int MF; // 放大系数（mf mean magnification factor）

        private HashMap mapShape; // 存储形状属性的映射表

        private string _type;  // 形状类型

        /// <summary>
        /// Using this marker instead of 0 lets a configured width of 0 be cached like any other
        /// value.
        /// </summary>
        private float _width = -1314159f; // 形状宽度（-1314159f表示未初始化标记）

        private float _radius; // 形状半径（用于圆角，单位与mf系数配合使用）

        private String _foreColorHex;   // 前景色十六进制字符串（如#FF0000表示红色）

        private Color _foreColor;   // 前景色对应的C#颜色对象

        private String _fillColorHex;  // 填充色十六进制字符串（用于形状内部填充）

        private Color _fillColor;        // 填充色对应的C#颜色对象（用于形状内部填充）

        /// <summary>
        /// 初始化形状元素对象
        /// 根据指定的元素数据来构建形状的对象
        /// </summary>
        /// <param name="elementFrameString">来自服务器的属性（JSON格式字符串），包含形状的所有配置</param>
        /// <param name="mf">放大系数，测试或调试时传1</param>
        public ElementShape(String elementFrameString, int mf = 1)
        {
            this.MF = mf;

            this.Init(elementFrameString);
        }


        /// <summary>
        /// 初始化形状属性
        /// 将JSON字符串反序列化为HashMap，便于动态访问属性
        /// </summary>
        /// <param name="elementFrameString">形状配置的JSON字符串</param>
        private void Init(String elementFrameString)
        {
            try
            {
                // The error is shown and swallowed; mapShape stays null and later property reads
                // throw NullReferenceException.
                this.mapShape = UtilJson.DeserializeToHashMap(elementFrameString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 获取/设置形状类型
        /// </summary>
        public String Type
        {
            get
            {
                if (_type == null)
                {
                    _type = this.mapShape.GetString("type", "");
                }

                return _type;
            }
            set
            {
                // A value set here replaces whatever the map holds; it also affects Width if Width
                // has not been read yet.
                _type = value;
            }
        }

        /// <summary>
        /// 获取形状宽度
        /// 根据放大系数(MF)自动缩放；未设置形状类型时为0
        /// </summary>
        public float Width
        {
            get
            {
                if (_width == -1314159)
                {
                    // Example: width 1.5 with MF 2 gives 3.
                    _width = this.mapShape.GetFloat("width", 0) * this.MF;
                    // An empty Type overrides the configured width with 0. The result is cached,
                    // so changing Type afterwards does not change Width.
                    if(this.Type.Equals(""))
                    {
                        _width = 0;
                    }
                }

                return _width;
            }
        }

        /// <summary>
        /// 获取形状圆角半径
        /// 用于圆角矩形等形状的角落圆滑程度控制，值越大角越圆
        /// </summary>
        public float Radius
        {
            get
            {
                if (_radius == 0)
                {
                    // 0 is the unread marker, so a configured radius of 0 is re-read on each get.
                    // Example: radius 4 with MF 2 gives 8.
                    _radius = this.mapShape.GetFloat("radius", 0) * this.MF;
                }

                return _radius;
            }
        }

        /// <summary>
        /// 获取形状前景色（边框色）
        /// 将十六进制字符串通过ColorTranslator.FromHtml转换为System.Drawing.Color
        /// </summary>
        public Color ForeColor
        {
            get
            {
                if (_foreColorHex == null)
                {
                    // Black is used only when the key is absent.
                    _foreColorHex = this.mapShape.GetString("color", "#000000");
                    _foreColor = ColorTranslator.FromHtml(_foreColorHex);
                }

                return _foreColor;
            }
        }

        /// <summary>
        /// 获取形状填充色
        /// 用于绘制形状内部填充，与前景色同时配置时可获得边框+填充的完整效果
        /// </summary>
        public Color FillColor
        {
            get
            {
                if (_fillColorHex == null)
                {
                    // There is no fallback here: a missing key gives "", which FromHtml turns into
                    // Color.Empty, unlike ForeColor's black default.
                    _fillColorHex = this.mapShape.GetString("fillColor", "");
                    _fillColor = ColorTranslator.FromHtml(_fillColorHex);
                }

                return _fillColor;
            }
        }
    }
}
