/*
 * Measures a label font on a given Graphics and derives the layout metrics the label drawing code
 * needs: line height, the padding that MeasureString adds around text, space width and em size.
 * Each metric comes from comparing measurements of a sample text drawn once, twice side by side,
 * and twice on two lines. Every value is computed on first read and then cached, using -1 or an
 * empty SizeF as the "not yet computed" marker. This means later changes to the font object or the
 * Graphics are not reflected.
 */
using System.Drawing;
using Bradenex.DLabel;
using BradeNex.Framework.Util;

namespace PrintWorker.DLabel
{
    public class FontSize
    {
        private const float FLAG = 1.0f;

        private readonly Graphics g;
        private readonly ElementFont elFont;

        public FontSize(Graphics g, ElementFont elFont)
        {
            this.g = g;
            this.elFont = elFont;
        }

        private SizeF _sizeF1;
        private SizeF _sizeF2;
        private SizeF _sizeF3;

        /// <summary>
        /// -1 marks "not computed". A result that happens to equal -1 would be recomputed on every
        /// read.
        /// </summary>
        private float _lineHeight = -1f;

        public float LineHeight
        {
            get
            {
                if (_lineHeight == -1f)
                {
                    if (elFont.LineHeight > 0)
                    {
                        // A positive line height set on the font is given in millimetres and is
                        // converted to print pixels with the vertical DPI.
                        _lineHeight = UtilPrinter.GetPrintPixelByMM(elFont.LineHeight, g.DpiY);
                    }
                    else
                    {
                        // Without a configured value, the line height is the extra height a second
                        // line adds. For example, one line measuring 20 and two lines measuring 38
                        // give 18.
                        _lineHeight = SizeF3.Height - SizeF1.Height;
                    }
                }
                return _lineHeight;
            }
        }

        private float _paddingLeft = -1f;

        public float PaddingLeft
        {
            get
            {
                if (_paddingLeft == -1f)
                {
                    // MeasureString adds padding once per call, so two single measurements count
                    // the side padding twice and a doubled string counts it once. For example,
                    // widths of 100 for one sample and 180 for two give (200 - 180) / 2 = 10 per
                    // side.
                    _paddingLeft = (2 * SizeF1.Width - SizeF2.Width) / 2;
                }
                return _paddingLeft * FLAG;
            }
        }

        private float _paddingRight = -1f;

        public float PaddingRight
        {
            get
            {
                if (_paddingRight == -1f)
                {
                    // The right padding is assumed to equal the left padding.
                    _paddingRight = PaddingLeft;
                }
                return _paddingRight * FLAG;
            }
        }

        public float PaddingX
        {
            get
            {
                return PaddingLeft + PaddingRight;
            }
        }

        private float _paddingTop = -1f;

        public float PaddingTop
        {
            get
            {
                if (_paddingTop == -1f)
                {
                    _paddingTop = (2 * SizeF1.Height - SizeF3.Height) / 2;
                    _paddingTop = 0f;
                }
                return _paddingTop * FLAG;
            }
        }

        private float _paddingBottom = -1f;

        public float PaddingBottom
        {
            get
            {
                if (_paddingBottom == -1f)
                {
                    // For example, heights of 20 for one line and 38 for two lines give 2 * 20 -
                    // 38 = 2.
                    _paddingBottom = (2 * SizeF1.Height - SizeF3.Height) / 1;
                }
                return _paddingBottom * FLAG;
            }
        }

        public float PaddingY
        {
            get
            {
                return PaddingTop + PaddingBottom;
            }
        }

        public Font Font
        {
            get
            {
                return elFont.Font;
            }
        }

        public float ScaleX
        {
            get
            {
                return elFont.ScaleX;
            }
        }

        public float ScaleY
        {
            get
            {
                return elFont.ScaleY;
            }
        }

        private float _emSize = -1f;

        public float emSize
        {
            get
            {
                if (_emSize == -1f)
                {
                    // The font's point size is converted to print pixels with the horizontal DPI.
                    _emSize = UtilPrinter.GetPrintPixelByFont(Font.Size, g.DpiX);
                }
                return _emSize;
            }
        }

        private float _spaceWidth = -1f;

        public float SpaceWidth
        {
            get
            {
                if (_spaceWidth == -1f)
                {
                    // The space width is the width gained by putting a space between two samples,
                    // which cancels the fixed padding. For example, 210 with the space minus 200
                    // without it gives 10.
                    _spaceWidth = g.MeasureString(Text1 + " " + Text1, elFont.Font).Width
                        - g.MeasureString(Text1 + Text1, elFont.Font).Width;
                }
                return _spaceWidth;
            }
        }

        private string Text1
        {
            get
            {
                // Chinese fonts are measured with Chinese characters and all others with Latin
                // letters, so the metrics reflect the glyphs actually being drawn.
                return elFont.IsChineseFont ? "中文汉字" : "English";
            }
        }

        private SizeF SizeF1
        {
            get
            {
                // An empty SizeF marks "not measured". A measurement that comes back empty is
                // taken again on the next read.
                if (_sizeF1.IsEmpty)
                {
                    _sizeF1 = g.MeasureString(Text1, elFont.Font);
                }
                return _sizeF1;
            }
        }

        private SizeF SizeF2
        {
            get
            {
                if (_sizeF2.IsEmpty)
                {
                    _sizeF2 = g.MeasureString(Text1 + Text1, elFont.Font);
                }
                return _sizeF2;
            }
        }

        private SizeF SizeF3
        {
            get
            {
                if (_sizeF3.IsEmpty)
                {
                    _sizeF3 = g.MeasureString(Text1 + "\n" + Text1, elFont.Font);
                }
                return _sizeF3;
            }
        }



    }
}
