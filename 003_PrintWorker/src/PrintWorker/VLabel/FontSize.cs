/*
 * Works out text layout metrics for one text element on a GDI+ Graphics by measuring a sample
 * string three ways: alone, written twice with nothing between, and written twice on two lines.
 * The differences between these sizes give the padding, line advance and space width. Each metric
 * is computed on its first read and then cached in a field, where -1 (or an empty size) means "not
 * yet computed". The Graphics must therefore stay usable until every metric a caller needs has
 * been read. LineHeight uses the vertical DPI to turn millimetres into pixels, and emSize uses the
 * horizontal DPI to turn font points into pixels.
 */
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;

namespace PrintWorker.VLabel
{
    public class FontSize
    {
        /// <summary>
        /// Every padding value and emSize is multiplied by this factor, so with 1 they pass through
        /// unchanged.
        /// </summary>
        const float FLAG = 1;

        readonly Graphics g;
        /// <summary>
        /// GenericTypographic leaves out the extra padding GDI+ adds by default. NoWrap keeps each
        /// sample on one line, so only the "\n" in SizeF3 makes a second line.
        /// </summary>
        readonly StringFormat format = new StringFormat(StringFormat.GenericTypographic)
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Near,
            FormatFlags = StringFormatFlags.NoWrap
        };
        readonly ElementText elFont;

        /// <summary>
        /// Sizes of the sample alone, doubled, and on two lines. A (0,0) size means "not yet
        /// measured".
        /// </summary>
        SizeF _sizeF1;
        SizeF _sizeF2;
        SizeF _sizeF3;

        /// <summary>
        /// -1 is the "not computed" marker, so a metric whose real value is exactly -1 is computed
        /// again on every read.
        /// </summary>
        float _lineHeight = -1;
        float _paddingLeft = -1;
        float _paddingRight = -1;
        float _paddingTop = -1;
        float _paddingBottom = -1;
        float _emSize = -1;
		float _spaceWidth = -1;

        public FontSize(Graphics g, ElementText elFont)
        {
            this.g = g;
            this.elFont = elFont;
        }

        public float LineHeight
        {
            get
            {
                if (_lineHeight == -1)
                {
					// A positive element LineHeight is in millimetres and wins over the measured
					// value.
					if (elFont.LineHeight > 0)
					{
						_lineHeight = UtilPrinter.GetPrintPixelByMM(elFont.LineHeight, g.DpiY);
					}
					else
					{
						// The two-line height minus the one-line height leaves the advance of one
						// line. For example, 42 px for two lines minus 20 px for one line gives 22
						// px.
						_lineHeight = SizeF3.Height - SizeF1.Height;
					}
				}
                return (float)_lineHeight;
            }
        }

        public float PaddingLeft
        {
            get
            {
                if (_paddingLeft == -1)
                {
                    // Measuring the doubled sample adds a second run of glyphs but not a second
                    // set of side padding. So twice the single width minus the doubled width is
                    // the padding of one measurement, and halving it splits it between the two
                    // sides. For example, (2×100 − 190) / 2 = 5.
                    _paddingLeft = (2 * SizeF1.Width - SizeF2.Width) / 2;
                }
                return (float)_paddingLeft * FLAG;
            }
        }

        public float PaddingRight
        {
            get
            {
                if (_paddingRight == -1)
                {
                    // Right padding is taken equal to the left.
                    _paddingRight = PaddingLeft;
                }
                return (float)_paddingRight * FLAG;
            }
        }

        public float PaddingX
        {
            get { return PaddingLeft + PaddingRight; }
        }

        public float PaddingTop
        {
            get
            {
                if (_paddingTop == -1)
                {
                    // The next line replaces the computed value with 0, so PaddingTop returns 0
                    // and PaddingY equals PaddingBottom.
                    _paddingTop = (2 * SizeF1.Height - SizeF3.Height) / 2;
                    _paddingTop = 0;
                }
                return (float)_paddingTop * FLAG;
            }
        }

        public float PaddingBottom
        {
            get
            {
                if (_paddingBottom == -1)
                {
                    // The whole difference is kept, not halved. For example, 2×20 − 38 = 2.
                    _paddingBottom = (2 * SizeF1.Height - SizeF3.Height) / 1;
                }
                return (float)_paddingBottom * FLAG;
            }
        }

        public float PaddingY
        {
            get { return PaddingTop + PaddingBottom; }
        }

        public System.Drawing.Font Font
        {
            get
            {
                return elFont.Font;
            }
        }
		public float ScaleX
		{
			get { return elFont.ScaleX; }
		}
		public float ScaleY
		{
			get { return elFont.ScaleY; }
		}
		public float emSize
        {
            get
            {
                if (_emSize == -1)
                {
                    float dpiFont = UtilPrinter.GetPrintPixelByFont(Font.Size, g.DpiX);
                    _emSize = (float)dpiFont * FLAG;
                }
                return _emSize;
            }
        }
		public float SpaceWidth
		{
            get
            {
                if (_spaceWidth == -1)
                {
                    // Measures two samples with and without one space between them. The difference
                    // is the width that single space adds.
                    _spaceWidth = (float)(g.MeasureString(Text1 + " " + (Text1), elFont.Font, 0, format).Width - g.MeasureString(Text1 + (Text1), elFont.Font, 0, format).Width);
                }
                return _spaceWidth;
            }
        }
		string Text1
        {
            // The sample matches the element's script, so the measurements reflect the glyphs it
            // will actually draw.
            get { return elFont.IsChineseFont ? "中文汉字" : "English"; }
        }

        SizeF SizeF1
        {
            get
            {
                if (_sizeF1.IsEmpty)
                {
                    _sizeF1 = g.MeasureString(Text1, elFont.Font, 0, format);
                }
                return _sizeF1;
            }
        }
        SizeF SizeF2
        {
            get
            {
                if (_sizeF2.IsEmpty)
                {
                    _sizeF2 = g.MeasureString(Text1 + (Text1), elFont.Font, 0, format);
                }
                return _sizeF2;
            }
        }
        SizeF SizeF3
        {
            get
            {
                if (_sizeF3.IsEmpty)
                {
                    _sizeF3 = g.MeasureString(Text1 + "\n" + (Text1), elFont.Font, 0, format);
                }
                return _sizeF3;
            }
        }
    }
}
