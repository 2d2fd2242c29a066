/*
 * Reads a font description from a JSON string into a map once, then resolves each property on
 * first access and caches it. Size, line height and spacing are multiplied by the MF factor given
 * at construction; scales, flags and colors are not. The derived Font and Brush are built from the
 * cached name, size, style and color.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker;

namespace Bradenex.DLabel
{
    public class ElementFont
    {
        private readonly int MF;
        private HashMap mapFont;
        private string _name;
        private float _size;
        private float _scaleX;
        private float _scaleY;
        /// <summary>
        /// Boolean caches are tri-state: -1 means not yet read, 0 false and 1 true.
        /// </summary>
        private int _bold = -1;
        private int _italic = -1;
        private string _colorHex;
        private string _barcodeColorHex;
        private Color _color;
        private Color _barcodeColor;
        private int _wrodWrap = -1;
        private Font _font;
        private Brush _brush;
        private float _lineHeight = -1f;
        private bool _spacingGetted = false;
        private float _spacing = -1f;
        private int _isChineseFont = -1;
       

        public ElementFont(string elementFontString, int mf = 1)
        {
            MF = mf;
            Init(elementFontString);
        }

        private void Init(string elementFontString)
        {
            try
            {
                // If parsing fails, the error is shown and mapFont stays null, and every later
                // property read dereferences that null map.
                mapFont = UtilJson.DeserializeToHashMap(elementFontString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }
        
        public string Name
        {
            get
            {
                if (_name == null)
                    _name = mapFont.GetString("name");
                return _name;
            }
        }

        public float Size
        {
            get
            {
                // Zero doubles as the unread marker, so a size that resolves to 0 is looked up
                // again on each access. Example: size 12 with MF 2 gives 24; a missing size uses
                // the default 10, giving 20.
                if (_size == 0)
                    _size = mapFont.GetFloat("size", 10f) * MF;
                return _size;
            }
        }

        public float ScaleX
        {
            get
            {
                // Missing scales default to 1, and zero is again the unread marker.
                if (_scaleX == 0)
                    _scaleX = mapFont.GetFloat("scaleX", 1f);
                return _scaleX;
            }
        }

        public float ScaleY
        {
            get
            {
                if (_scaleY == 0)
                    _scaleY = mapFont.GetFloat("scaleY", 1f);
                return _scaleY;
            }
        }

        public bool Bold
        {
            get
            {
                if (_bold == -1)
                    _bold = mapFont.GetBool("bold") ? 1 : 0;
                return _bold == 1;
            }
        }

        public bool Italic
        {
            get
            {
                if (_italic == -1)
                    _italic = mapFont.GetBool("italic") ? 1 : 0;
                return _italic == 1;
            }
        }

        public Color Color
        {
            get
            {
                // The hex string itself is the cache flag, so the color is parsed once. An empty
                // string falls back to black; otherwise ColorTranslator.FromHtml takes forms such
                // as #FF0000 or a named color.
                if (_colorHex == null)
                {
                    _colorHex = mapFont.GetString("color");
                    if (_colorHex.Equals(""))
                        _color = Color.Black;
                    else
                        _color = ColorTranslator.FromHtml(_colorHex);
                }

                return _color;
            }
        }

        public Color BarcodeColor
        {
            get
            {
                if (_barcodeColorHex == null)
                {
                    // Same scheme as Color, read from the barcodeColor key.
                    _barcodeColorHex = mapFont.GetString("barcodeColor");
                    if (_barcodeColorHex.Equals(""))
                        _barcodeColor = Color.Black;
                    else
                        _barcodeColor = ColorTranslator.FromHtml(_barcodeColorHex);
                }
                return _barcodeColor;

            }
        }

        public bool WordWrap
        {
            get
            {
                if (_wrodWrap == -1)
                    _wrodWrap = mapFont.GetBool("wordWrap") ? 1 : 0;
                return _wrodWrap == 1;
            }
        }

        public Font Font
        {
            get
            {
                if (_font == null)
                {
                    //字体样式
                    FontStyle style = FontStyle.Regular;
                    if (Bold) style |= FontStyle.Bold;
                    if (Italic) style |= FontStyle.Italic;

                    // The (name, size, style) constructor takes Size in points; Bold and Italic
                    // combine as flags, so both true gives Bold | Italic.
                    _font = new Font(Name, Size, style);
                }

                return _font;
            }
            // Setting replaces only the cached Font; Name, Size and the style flags keep their
            // values.
            set { _font = value; }
        }


        public Brush Brush
        {
            get
            {
                if (_brush == null)
                {
                    // Created once from Color, which is itself cached, so brush and font color
                    // stay in step.
                    _brush = new SolidBrush(Color);
                }
                return _brush;
            }
        }

        public float LineHeight
        {
            get
            {
                if (_lineHeight == -1f)
                    _lineHeight = mapFont.GetFloat("lineHeight") * MF;
                return _lineHeight;
            }
        }

        public float Spacing
        {
            get
            {
                if (_spacingGetted == false)
                {
                    // A separate flag tracks whether spacing was read, because no float is
                    // reserved as an unread marker here. MF is applied only when
                    // UtilNumber.NotNULL accepts the value, so the default passed to GetFloat is
                    // returned unscaled.
                    _spacing = mapFont.GetFloat("spacing", -1314159f);
                    if (UtilNumber.NotNULL(_spacing))
                    {
                        _spacing *= MF;
                    }
                    _spacingGetted = true;
                }
                return _spacing;
            }
        }

        public bool IsChineseFont
        {
            get
            {
                if (_isChineseFont == -1)
                    _isChineseFont = Regex.IsMatch(Name, "[\u4e00-\u9fa5]") ? 1 : 0;
                return _isChineseFont == 1;
            }
        }

        public bool IsEnglishFont
        {
            get { return !IsChineseFont; }
        }
    }
}
