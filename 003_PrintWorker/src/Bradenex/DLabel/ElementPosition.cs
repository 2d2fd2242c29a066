/*
 * Parses an element's placement and alignment from JSON and turns it into printer-pixel rectangles
 * and coordinates for frames, images, text and barcodes. Lengths from the map are multiplied by MF
 * and converted through UtilPrinter.GetPrintPixelByMM with the dpi passed in or taken from the
 * Graphics. Each geometric result except the zoomed image box is computed once and cached, so the
 * dpi, frame, FontSize and line count given on the first call decide what later calls return.
 * Inner areas are the element size minus the frame width on both sides and the margins.
 */
using System;
using System.Drawing;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker;
using PrintWorker.DLabel;

namespace Bradenex.DLabel
{
    public class ElementPosition
    {
        private readonly int MF;
        private HashMap mapPosition;
        /// <summary>
        /// -1 is the unread marker for each numeric cache, so a stored value of exactly -1 is read
        /// again on each access.
        /// </summary>
        private int _layer = -1;
        private int _hidden = -1;
        private float _angle = -1f;
        private float _marginTop = -1f;
        private float _marginBottom = -1f;
        private float _marginLeft = -1f;
        private float _marginRight = -1f;
        private float _x0 = -1f;
        private float _y0 = -1f;
        private float _top = -1f;
        private float _left = -1f;
        private float _width = -1f;
        private float height = -1f;
        private string _barcodeAlign;
        private string _textAlign;
        private string _verticalAlign;
        private Rectangle _rectangleFrame;
        private Rectangle _rectangleImageZoom;
        private Rectangle _rectangleImage;
        private Rectangle _rectangleSingle;      
        private Rectangle _rectangleMulti;
        private StringFormat _format;

        /// <summary>
        /// Barcode and EAN-13 text positions in pixels, -1 until first computed.
        /// </summary>
        private int _ean13TextY = -1;
        private int _barcodeX = -1;
        private int _barcodeY = -1;
        private int _barcodeW = -1;
        private int _barcodeH = -1;

        public ElementPosition(string elementPositionString, int mf = 1)
        {
            MF = mf;
            Init(elementPositionString);
        }

        private void Init(string elementPositionString)
        {
            try
            {
                mapPosition = UtilJson.DeserializeToHashMap(elementPositionString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        public int Layer
        {
            get
            {
                if (_layer == -1)
                    _layer = mapPosition.GetInt("layer");
                return _layer;
            }
        }

        public bool Hidden
        {
            get
            {
                if (_hidden == -1)
                    _hidden = mapPosition.GetBool("hidden") ? 1 : 0;
                return _hidden == 1;
            }
        }

        public float Angle
        {
            get
            {
                // Angle is kept as given, not scaled by MF.
                if (_angle == -1f)
                    _angle = mapPosition.GetFloat("angle");
                return _angle;
            }
        }

        public float MarginTop
        {
            get
            {
                if (_marginTop == -1f)
                    _marginTop = mapPosition.GetFloat("marginTop") * MF;
                return _marginTop;
            }
        }

        public float MarginBottom
        {
            get
            {
                if (_marginBottom == -1f)
                    _marginBottom = mapPosition.GetFloat("marginBottom") * MF;
                return _marginBottom;
            }
        }

        public float MarginY
        {
            // Total vertical margin; for example, MarginTop 2 and MarginBottom 1 give 3.
            get { return MarginTop + MarginBottom; }
        }

        public float MarginLeft
        {
            get
            {
                if (_marginLeft == -1f)
                    _marginLeft = mapPosition.GetFloat("marginLeft") * MF;
                return _marginLeft;
            }
        }

        public float MarginRight
        {
            get
            {
                if (_marginRight == -1f)
                    _marginRight = mapPosition.GetFloat("marginRight") * MF;
                return _marginRight;
            }
        }

        public float MarginX
        {
            get { return MarginLeft + MarginRight; }
        }

        public float X0
        {
            get
            {
                // Left is the starting point, and for a rotated element the x of P1, itself a JSON
                // string in the map, is added; Y0 does the same with Top and P1's y. Left and Top
                // are not scaled by MF.
                if (_x0 == -1f)
                {
                    _x0 = Left;
                    if (Angle != 0f)
                    {
                        HashMap map = UtilJson.DeserializeToHashMap(mapPosition.GetString("P1"));
                        _x0 += map.GetFloat("x");
                    }
                }

                return _x0;
            }
        }

        public float Y0
        {
            get
            {
                if (_y0 == -1f)
                {
                    _y0 = Top;

                    if (Angle != 0f)
                    {
                        HashMap map = UtilJson.DeserializeToHashMap(mapPosition.GetString("P1"));
                        _y0 += map.GetFloat("y");
                    }
                }

                return _y0;
            }
        }

        public float Top
        {
            get
            {
                if (_top == -1f)
                    _top = mapPosition.GetFloat("top");
                return _top;
            }
        }

        public float Left
        {
            get
            {
                if (_left == -1f)
                    _left = mapPosition.GetFloat("left");
                return _left;
            }
        }

        public float Width
        {
            get
            {
                //计算出像素
                if (_width == -1f)
                    _width = mapPosition.GetFloat("width") * MF;
                return _width;
            }
        }

        public float Height
        {
            get
            {
                if (height == -1f)
                    height = mapPosition.GetFloat("height") * MF;
                return height;
            }
        }

        public string BarcodeAlign
        {
            get
            {
                if (_barcodeAlign == null)
                    _barcodeAlign = mapPosition.GetString("barcodeAlign");
                return _barcodeAlign;
            }
        }

        public string TextAlign
        {
            get
            {
                if (_textAlign == null)
                    _textAlign = mapPosition.GetString("textAlign");
                return _textAlign;
            }
        }

        public string VerticalAlign
        {
            get
            {
                if (_verticalAlign == null)
                    _verticalAlign = mapPosition.GetString("verticalAlign");
                return _verticalAlign;
            }
        }

        public Rectangle GetRectangleFrameFill(float dpiX, float dpiY)
        {
            // Rectangle.IsEmpty is the cache test, so the dpi of the first call decides the
            // result, while a zero-sized result is recomputed each time. The rectangle starts at
            // the origin and spans the element's Width and Height.
            if(_rectangleFrame.IsEmpty)
            {
                _rectangleFrame = new Rectangle
                {
                    X = UtilPrinter.GetPrintPixelByMM(0,dpiX),
                    Y = UtilPrinter.GetPrintPixelByMM(0,dpiY),
                    Width=UtilPrinter.GetPrintPixelByMM(Width,dpiX),
                    Height= UtilPrinter.GetPrintPixelByMM(Height, dpiY)
                };
            }
           
            return _rectangleFrame;
        }

        public Rectangle GetRectangleImageZoom(float dpiX, float dpiY, float frameWidth, int imgWidth, int imgHeight)
        {
            // Starts from a copy of the cached image box; because Rectangle is a struct, the
            // adjustments below never alter _rectangleImage, and repeated calls do not compound.
            _rectangleImageZoom = GetRectangleImage(dpiX, dpiY, frameWidth);
            // Compares the image aspect ratio with the box's ratio. A relatively wider image is
            // fitted to the box width and its height shrinks. Example: a 200×100 box (2.0) and a
            // 400×100 image (4.0) give height 50, moved down 25 when VerticalAlign is middle or 50
            // when it is bottom.
            float raito = imgWidth * 1.0f / (imgHeight * 1.0f);
            float reference = _rectangleImageZoom.Width * 1.0f / (_rectangleImageZoom.Height * 1.0f);

            if (raito > reference)
            {
                int newH = Convert.ToInt32(_rectangleImageZoom.Width / raito);
                if (VerticalAlign.Equals("middle"))
                {
                    _rectangleImageZoom.Y += (_rectangleImageZoom.Height - newH) / 2;
                    _rectangleImageZoom.Height = newH;
                }
                else if (VerticalAlign.Equals("bottom"))
                {
                    _rectangleImageZoom.Y += _rectangleImageZoom.Height - newH;
                    _rectangleImageZoom.Height = newH;
                }
                else
                {
                    _rectangleImageZoom.Height = newH;
                }
            }
            else
            {
                // In the width-limited case, placement follows TextAlign. Example: a 200×100 box
                // and a square image give width 100, shifted right 50 when centered or 100 when
                // right-aligned; other values keep the left edge.
                int newW = Convert.ToInt32(_rectangleImageZoom.Height * raito);
                if (TextAlign.Equals("center"))
                {
                    _rectangleImageZoom.X += (_rectangleImageZoom.Width - newW) / 2;
                    _rectangleImageZoom.Width = newW;
                }
                else if (TextAlign.Equals("right"))
                {
                    _rectangleImageZoom.X += _rectangleImageZoom.Width - newW;
                    _rectangleImageZoom.Width = newW;
                }
                else
                {
                    _rectangleImageZoom.Width = newW;
                }
            }

            return _rectangleImageZoom;
        }

        public Rectangle GetRectangleImage(float dpiX, float dpiY, float framewWidth)
        {
            
            if(_rectangleImage.IsEmpty)
            {
                // Inset by the frame width plus the margin on each side, in mm before conversion.
                // Example: Width 40, frame 1 and margins 2 and 2 leave 40 - 2 - 2 - 2 = 34 mm.
                float x = framewWidth + MarginLeft;
                float y = framewWidth + MarginTop;
                float width = Width - 2 * framewWidth - MarginLeft - MarginRight;
                float height = Height - 2 * framewWidth - MarginTop - MarginBottom;

                _rectangleImage = new Rectangle() {
                    X = UtilPrinter.GetPrintPixelByMM(x, dpiX), 
                    Y = UtilPrinter.GetPrintPixelByMM(y, dpiY),
                    Width = UtilPrinter.GetPrintPixelByMM(width, dpiX),
                    Height=UtilPrinter.GetPrintPixelByMM(height, dpiY)
                };
            }
            return _rectangleImage;
        }

        public Rectangle GetRectangleSingle(Graphics g, ElementFrame frame,FontSize fs)
        {
            //(整个背景)X==>(框架的1+mm)-(paddingLeft,放大缩小时加入的像素) X坐标便宜量
            if (_rectangleSingle.IsEmpty)
            {
                // X is the inner left edge in pixels minus fs.PaddingLeft. The inner width and
                // height are divided by fs.ScaleX and fs.ScaleY, and then the padding totals are
                // added. Example: a 300 px inner width with ScaleX 2 and PaddingX 4 gives 154.
                float x = UtilPrinter.GetPrintPixelByMM(frame.Width + MarginLeft, g.DpiX) - fs.PaddingLeft;
                //(整个背景的mm)-（width+）
                float y = UtilPrinter.GetPrintPixelByMM(frame.Width + MarginTop, g.DpiY);
                //width
                float width = UtilPrinter.GetPrintPixelByMM(Width - 2 * frame.Width - MarginX, g.DpiX) / fs.ScaleX + fs.PaddingX;
                float height = UtilPrinter.GetPrintPixelByMM(Height - 2 * frame.Width - MarginY, g.DpiY) / fs.ScaleY + fs.PaddingY;

                // Convert.ToInt32 rounds to nearest with ties to even, so 2.5 becomes 2 and 3.5
                // becomes 4.
                _rectangleSingle = new Rectangle()
                {
                    X = Convert.ToInt32(x),
                    Y = Convert.ToInt32(y),
                    Width = Convert.ToInt32(width),
                    Height = Convert.ToInt32(height)
                };
            }

            return _rectangleSingle;
        }

        public Rectangle GetRectangleMulti(Graphics g, ElementFrame frame,FontSize fs,int lineCount)
        {
            if (_rectangleMulti.IsEmpty)
            {
                // X and Width come from the single-line box and the height is one line,
                // fs.LineHeight / fs.ScaleY; only Y depends on alignment and lineCount. Because
                // the result is cached, the lineCount of the first call is kept.
                Rectangle rect = GetRectangleSingle(g, frame, fs);

                // Top and any other alignment keep the single-line Y.
                float y = rect.Y;
                float height = (fs.LineHeight / fs.ScaleY);
                if (VerticalAlign.Equals("bottom"))
                {
                    // For bottom alignment, Y starts fs.LineHeight above the inner bottom edge
                    // plus fs.PaddingBottom, then moves up (lineCount - 1) scaled line heights.
                    y = UtilPrinter.GetPrintPixelByMM(Height - frame.Width - MarginBottom, g.DpiY) - fs.LineHeight + fs.PaddingBottom;
                    y -= (fs.LineHeight / fs.ScaleY) * (lineCount - 1);
                }
                else if (VerticalAlign.Equals("middle"))
                {
                    // Middle alignment centers lineCount lines in the inner height. Example: inner
                    // top 10 px, inner height 100 px, LineHeight 20 and 3 lines give 10 + (100 -
                    // 60) / 2 = 30.
                    y = UtilPrinter.GetPrintPixelByMM(frame.Width + MarginTop, g.DpiY) + (UtilPrinter.GetPrintPixelByMM(Height - 2 * frame.Width - MarginY, g.DpiY) - fs.LineHeight * lineCount) / 2;
                }
                // The casts truncate toward zero, unlike the rounding in GetRectangleSingle.
                _rectangleMulti = new Rectangle()
                {
                    X = rect.X,//计算时候的
                    Y = (int)y,
                    Width = rect.Width,
                    Height = (int)height
                };
            }

            return _rectangleMulti;
        }

        public int GetEan13TextY(ElementFrame frame, ElementFont font, float dpiY)
        {
            if (_ean13TextY == -1)
            {
                // Places one font.LineHeight above the inner bottom edge. Example: Height 30,
                // frame 1, MarginBottom 2 and LineHeight 4 give 23 mm before conversion.
                float top = Height - frame.Width - MarginBottom - font.LineHeight;
                _ean13TextY = UtilPrinter.GetPrintPixelByMM(top, dpiY);
            }

            return _ean13TextY;
        }

        public int GetBarcodeX(Graphics g, ElementFrame frame)
        {
            if (_barcodeX == -1)
            {
                // Inner left edge in pixels, cached with the DpiX of the first Graphics passed in.
                _barcodeX = UtilPrinter.GetPrintPixelByMM(frame.Width + MarginLeft, g.DpiX);
            }

            return _barcodeX;
        }

        public int GetBarcodeY(Graphics g, ElementFrame frame, FontSize fs, bool isPureBarcode)
        {
            if (_barcodeY == -1)
            {
                _barcodeY = UtilPrinter.GetPrintPixelByMM(frame.Width + MarginTop, g.DpiY);
                // For a barcode that is not pure and is top-aligned, the bars start one
                // fs.LineHeight lower.
                if (isPureBarcode==false && UtilString.Equals(VerticalAlign, "top"))
                {
                    _barcodeY += Convert.ToInt32(fs.LineHeight);
                }
            }

            return _barcodeY;
        }

        public int GetBarcodeW(Graphics g, ElementFrame frame)
        {
            if (_barcodeW == -1)
            {
                // Inner width: element width less the frame on both sides and the left and right
                // margins.
                _barcodeW = UtilPrinter.GetPrintPixelByMM(Width - 2 * frame.Width - MarginLeft - MarginRight, g.DpiX);
            }

            return _barcodeW;
        }

        public int GetBarcodeH(Graphics g, ElementFrame frame, FontSize fs,bool isPureBarcode)
        {
            if (_barcodeH == -1)
            {
                _barcodeH = UtilPrinter.GetPrintPixelByMM(Height - 2 * frame.Width - MarginY, g.DpiY);
                // For non-pure barcodes, one fs.LineHeight is taken off the height unless
                // VerticalAlign is middle; for top this matches the shift GetBarcodeY applies.
                if (isPureBarcode==false  && UtilString.Equals(VerticalAlign, "middle") == false)
                {
                    _barcodeH -= Convert.ToInt32(fs.LineHeight);
                }
            }

            return _barcodeH;
        }

        public StringFormat Format
        {
            get
            {
                if (_format == null)
                {
                    // NoWrap keeps each string on one line. Horizontal alignment follows TextAlign
                    // and vertical alignment follows VerticalAlign, and other or empty values fall
                    // back to Near.
                    _format = new StringFormat()
                    {
                        FormatFlags = StringFormatFlags.NoWrap
                    };

                    if (UtilString.Equals(TextAlign, "center"))
                    {
                        _format.Alignment = StringAlignment.Center;
                    }
                    else if (UtilString.Equals(TextAlign, "right"))
                    {
                        _format.Alignment = StringAlignment.Far;
                    }
                    else
                    {
                        _format.Alignment = StringAlignment.Near;
                    }

                    if (UtilString.Equals(VerticalAlign ,"middle"))
                    {
                        _format.LineAlignment = StringAlignment.Center;
                    }
                    else if (UtilString.Equals(VerticalAlign, "bottom"))
                    {
                        _format.LineAlignment = StringAlignment.Far;
                    }
                    else
                    {
                        _format.LineAlignment = StringAlignment.Near;
                    }
                }

                return _format;
            }
        }
    }
}
