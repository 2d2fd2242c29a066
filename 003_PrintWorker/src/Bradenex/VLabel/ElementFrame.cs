/*
 * Reads a label element's frame settings from a JSON string. The string is parsed once in the
 * constructor into a HashMap. The settings are the frame type, line style, line width, corner
 * radius, line colour and fill colour, each exposed as a property that reads its key on first
 * access and caches it. Width and Radius are multiplied by the factor passed as mf. Width also
 * reads Type, so a frame whose type is empty reports a width of zero.
 */
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using System;
using System.Drawing;

namespace Bradenex.VLabel
{
    public class ElementFrame
    {
        /// <summary>
        /// Sentinel meaning Width has not been computed yet. Any other value, including 0, counts
        /// as already computed.
        /// </summary>
        private const float MIN_VALUE = -1314159f;

        /// <summary>
        /// Scale factor applied to Width and Radius. It defaults to 1.
        /// </summary>
        private readonly int MF;

        private HashMap mapFrame;

        private string _type;
        private string _lineStyle;
        private float _width = MIN_VALUE;
        private float _radius;

        private string _foreColorHex;
        private Color _foreColor = Color.Empty;

        private string _fillColorHex;
        private Color _fillColor = Color.Empty;

        public ElementFrame(string elementFrameString, int mf = 1)
        {
            MF = mf;
            Init(elementFrameString);
        }

        private void Init(string elementFrameString)
        {
            try
            {
                // {"type":"", "lineStyle":"", "color":"#000000", "fillColor":"", "width":"1", "radius":"0"}
                mapFrame = UtilJson.DeserializeToHashMap(elementFrameString);
            }
            catch (Exception ex)
            {
                // A parse error is shown rather than rethrown, so the constructor still returns.
                UtilMessage.ShowError(ex);
            }
        }

        /// <summary>
        /// 称为类型（icon、文本、数值、条码）
        /// </summary>
        public string Type
        {
            get
            {
                // Cached after the first read, and the setter can override it. Width reads this
                // property, so a type set here changes whether a later first read of Width is
                // forced to zero.
                if (_type == null)
                {
                    _type = mapFrame.GetString("type", "");
                }
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// 线条样式（线形：实线、虚线）
        /// </summary>
        public string LineStyle
        {
            get
            {
                if (_lineStyle == null)
                {
                    _lineStyle = mapFrame.GetString("lineStyle", "");
                }
                return _lineStyle;
            }
        }

        /// <summary>
        /// 线条粗细
        /// </summary>
        public float Width
        {
            get
            {
                if (_width == MIN_VALUE)
                {
                    // Example: "width":"2" with MF 3 gives 6, and a missing key gives 0.
                    _width = mapFrame.GetFloat("width", 0) * MF;
                    // 兼容设计器展示标签时，标签整体边框时会缺一部分的问题修改。兼容1.0.0及以前的版本。
                    if (Type.Equals(""))
                    {
                        // Forced to zero whenever Type is empty, whatever width the JSON gives.
                        _width = 0;
                    }
                }
                return _width;
            }
        }

        /// <summary>
        /// 圆角弧度
        /// </summary>
        public float Radius
        {
            get
            {
                // 0 also serves as the not-yet-read marker, so a radius that resolves to 0 is
                // looked up in the map again on every access.
                if (_radius == 0)
                {
                    _radius = mapFrame.GetFloat("radius", 0) * MF;
                }
                return _radius;
            }
        }

        /// <summary>
        /// 线条颜色
        /// </summary>
        public Color ForeColor
        {
            get
            {
                if (_foreColorHex == null)
                {
                    // The hex string doubles as the loaded flag. The colour defaults to black when
                    // "color" is absent.
                    _foreColorHex = mapFrame.GetString("color", "#000000");
                    _foreColor = ColorTranslator.FromHtml(_foreColorHex);
                }
                return _foreColor;
            }
            set
            {
                // Setting hex and Color together marks the colour as loaded, so the getter will
                // not overwrite it with the JSON colour.
                _foreColorHex = ColorTranslator.ToHtml(value);
                _foreColor = value;
            }
        }

        /// <summary>
        /// 背景颜色
        /// </summary>
        public Color FillColor
        {
            get
            {
                if (_fillColorHex == null)
                {
                    // Unlike ForeColor, there is no non-empty default string here, and the fill
                    // colour has no setter.
                    _fillColorHex = mapFrame.GetString("fillColor", "");
                    _fillColor = ColorTranslator.FromHtml(_fillColorHex);
                }
                return _fillColor;
            }
        }
    }
}
