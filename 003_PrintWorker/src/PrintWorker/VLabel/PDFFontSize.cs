/*
 * Works out the same text metrics as FontSize, but measures with a PdfSharp XGraphics and an XFont
 * built from the element's font name, size and style flags. Measured sizes are in XGraphics units.
 * LineHeight treats them as points and scales them by dpi / 72 into pixels, while the paddings and
 * SpaceWidth stay in measured units. emSize and the millimetre line height use the dpi passed in,
 * not the graphics' own resolution. Each value is computed on first read and cached, with -1 or a
 * zero size meaning "not yet computed".
 */
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using PdfSharp.Pdf.IO;
using PdfiumViewer;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content.Objects;

namespace PrintWorker.VLabel
{
    public class PDFFontSize
    {
        const float FLAG = 1;
        readonly XGraphics g;
        readonly XStringFormat format = new XStringFormat
        {
            Alignment = XStringAlignment.Near,
            LineAlignment = XLineAlignment.Near
        };
        readonly float dpi;
        readonly ElementText elFont;
        readonly XFont font;

        XSize _sizeF1;
        XSize _sizeF2;
        XSize _sizeF3;

        float _lineHeight = -1;
        float _paddingLeft = -1;
        float _paddingRight = -1;
        float _paddingTop = -1;
        float _paddingBottom = -1;
        float _emSize = -1;
		float _spaceWidth = -1;

        public PDFFontSize(XGraphics g, float dpi, ElementText elFont)
        {
            this.g = g;
            this.elFont = elFont;
            this.dpi = dpi;
            // The Bold, Italic, Underline and Through flags are combined into one style. The XFont
            // size comes from elFont.Size, while emSize reads elFont.Font.Size.
            XFontStyleEx style = XFontStyleEx.Regular;
            if (elFont.Bold)
            {
                style |= XFontStyleEx.Bold;
            }
            if (elFont.Italic)
            {
                style |= XFontStyleEx.Italic;
            }
            if (elFont.Underline)
            {
                style |= XFontStyleEx.Underline;
            }
            if (elFont.Through)
            {
                style |= XFontStyleEx.Strikeout;
            }
            this.font = new XFont(elFont.Font.Name, elFont.Size, style);
        }

        public float LineHeight
        {
            get
            {
                if (_lineHeight == -1)
                {
					if (elFont.LineHeight > 0)
					{
						// A positive element LineHeight in millimetres wins over the measured
						// value.
						_lineHeight = UtilPrinter.GetPrintPixelByMM(elFont.LineHeight, dpi);
					}
					else
					{
                        // Uses one line's measured height, converted from points to pixels. For
                        // example, 14 / 72 × 300 dpi ≈ 58.3.
                        _lineHeight = (float)((SizeF1.Height / 72) * dpi);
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
                    // Twice the single width minus the doubled width, halved, gives one side's
                    // padding, as in FontSize.
                    _paddingLeft = (float)(2 * SizeF1.Width - SizeF2.Width) / 2;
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
                    _paddingTop = (float)(2 * SizeF1.Height - SizeF3.Height) / 2;
                    // The cached value ends as 0, so PaddingTop returns 0.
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
                    // The whole two-line difference is kept as the bottom padding.
                    _paddingBottom = (float)(2 * SizeF1.Height - SizeF3.Height) / 1;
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
                    float dpiFont = UtilPrinter.GetPrintPixelByFont(Font.Size, dpi);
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
                    // Width added by one space between two samples.
                    _spaceWidth = (float)(g.MeasureString(Text1 + " " + (Text1), font, format).Width - g.MeasureString(Text1 + (Text1), font, format).Width);
                }
                return _spaceWidth;
            }
        }
		string Text1
        {
            get { return elFont.IsChineseFont ? "中文汉字" : "English"; }
        }

        XSize SizeF1
        {
            get
            {
                // Zero width and height mean "not yet measured", so a sample that measures 0×0 is
                // measured again on every read.
                if (_sizeF1.Width == 0 && _sizeF1.Height == 0)
                {
                    _sizeF1 = g.MeasureString(Text1, font, format);
                }
                return _sizeF1;
            }
        }
        XSize SizeF2
        {
            get
            {
                if (_sizeF2.Width == 0 && _sizeF2.Height == 0)
                {
                    _sizeF2 = g.MeasureString(Text1 + (Text1), font, format);
                }
                return _sizeF2;
            }
        }
        XSize SizeF3
        {
            get
            {
                if (_sizeF3.Width == 0 && _sizeF3.Height == 0)
                {
                    _sizeF3 = g.MeasureString(Text1 + "\n" + (Text1), font, format);
                }
                return _sizeF3;
            }
        }
    }
}
