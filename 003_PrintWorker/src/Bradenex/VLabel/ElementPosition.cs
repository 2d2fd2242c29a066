/*
 * Holds one label element's layout, parsed from a JSON object, and turns it into print-pixel
 * rectangles and barcode coordinates. Each scalar property reads its key from the parsed map on
 * first access and keeps it in a backing field whose sentinel value (-1, -1314159f, null or an
 * empty string) marks "not read yet". Positions and margins are multiplied by MF. The rectangle
 * and barcode methods build on those properties, passing millimetre sums to
 * UtilPrinter.GetPrintPixelByMM. All of them except GetRectangleImageZoom cache their first
 * result, so the arguments of the first call decide what later calls return.
 */
using System;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.VLabel;
using System.Drawing;
using Bradenex.VLabel;

namespace Bradenex.VLabel
{
    public class ElementPosition
    {
        /// <summary>
        /// Multiplier applied to margins, position, width and height when they are read, and to every value
        /// passed to a setter.
        /// </summary>
        private readonly int MF;

        /// <summary>
        /// With the default mf of 1, values come out exactly as stored; the map is parsed here,
        /// before any property can read it.
        /// </summary>
        public ElementPosition(String elementPositionString, int mf=1)
        {
            this.MF = mf;
            this.Init(elementPositionString);
        }

        private HashMap mapPosition;

        /// <summary>
        /// If parsing throws, the error is shown and nothing is rethrown, so the constructor still
        /// returns an object whose mapPosition stays null.
        /// </summary>
        private void Init( String elementPositionString)
        {
            try
            {
                this.mapPosition = UtilJson.DeserializeToHashMap(elementPositionString);
            }
            catch (Exception exception)
            {
                UtilMessage.ShowError(exception);
            }
        }

        /// <summary>
        /// Caches for the rectangle methods. A Rectangle whose four values are all zero reports
        /// IsEmpty, which those methods take to mean "not computed yet", so a result that comes out
        /// all zero is computed again on the next call.
        /// </summary>
        private Rectangle _rectangleFrame = new Rectangle();
        private Rectangle _rectangleImageZoom = new Rectangle();
        private Rectangle _rectangleImage = new Rectangle();

        private Rectangle _rectangleSingle = new Rectangle();
        private Rectangle _rectangleMulti = new Rectangle();

        private String _visibleCondition = "";

        public String VisibleCondition
        {
            get
            {
                // The empty string doubles as the not-read marker, so when the stored condition is
                // empty or absent the map is consulted again on every read, still yielding an
                // empty string.
                if (_visibleCondition == "") {
                    this._visibleCondition = mapPosition.GetString("visibleCondition", "");
                }
                return _visibleCondition;
            }
        }

        /// <summary>
        /// A runtime flag with no JSON key behind it; it starts true and is separate from Hidden,
        /// which comes from the map.
        /// </summary>
        private bool _visible =  true;

        public bool Visible
        {
            get => _visible;
            set => _visible = value;
        }

        private int _layer = -1;
        public int Layer
        {
            get
            {
                if (_layer==-1)
                {
                    _layer = mapPosition.GetInt("layer", 0);
                }
                return _layer;
            }
        }

        /// <summary>
        /// Tri-state cache: -1 means not read, then 1 stands for true and 0 for false, because a
        /// bool field cannot mark "not read".
        /// </summary>
        private int _hidden = -1;

        public bool Hidden
        {
            get
            {
                if (_hidden == -1)
                {
                    _hidden = mapPosition.GetBool("hidden", false) ? 1 : 0;
                }
                return _hidden == 1;
            }
        }

        /// <summary>
        /// -1314159f marks an angle not read yet; the stored angle defaults to 0 when the key is
        /// absent.
        /// </summary>
        private float _angle = -1314159f;
        public float Angle
        {
            get
            {
                if (_angle == -1314159f)
                {
                    _angle = mapPosition.GetFloat("angle", 0f);
                }
                return _angle;
            }
        }


        private float _radian = -1314159f;
        public float Radian
        {
            get
            {
                if (_radian == -1314159f)
                {
                    // Degrees to radians: an Angle of 90 gives π/180 · 90 ≈ 1.5708.
                    _radian = (float)(Math.PI / 180.0 * this.Angle);
                }
                return _radian;
            }
        }

        /// <summary>
        /// Margins are read once and multiplied by MF; with MF 2, a stored marginTop of 1.5 reads
        /// as 3. A stored value that scales to exactly -1 is re-read on each access, with the same
        /// result.
        /// </summary>
        private float _marginTop = -1;
        public float MarginTop
        {
            get
            {
                if (_marginTop == -1)
                {
                    _marginTop = mapPosition.GetFloat("marginTop", 0f)*MF;
                }
                return _marginTop;
            }
        }

        private float _marginBottom = -1f;
        public float MarginBottom
        {
            get
            {
                if (_marginBottom == -1f)
                {
                    _marginBottom = mapPosition.GetFloat("marginBottom", 0f)*MF;
                }
                return _marginBottom;
            }
        }

        /// <summary>
        /// The combined vertical margin, which the inner-area calculations below subtract from
        /// Height.
        /// </summary>
        public float MarginY => MarginTop + MarginBottom;

        private float _marginLeft = -1;
        public float MarginLeft
        {
            get
            {
                if (_marginLeft == -1)
                {
                    _marginLeft=mapPosition.GetFloat("marginLeft", 0f)*MF;
                }
                return _marginLeft;
            }
        }


        private float _marginRight = -1;
        public float MarginRight
        {
            get
            {
                if (_marginRight == -1)
                {
                    _marginRight =mapPosition.GetFloat("marginRight", 0f)*MF;
                }
                return _marginRight;
            }
        }

        public float MarginX => MarginLeft + MarginRight;

        private float _x0 = -1f;
        /// <summary>
        /// Recomputed on every read, because _x0 is overwritten each time rather than used as a
        /// cache. An unrotated element starts at Left. When Angle is non-zero, the "x" of the
        /// nested JSON object stored as a string under "P1" is added after MF scaling; for example,
        /// Left 10 with P1 x 2 and MF 1 gives 12.
        /// </summary>
        public float X0
        {
            get
            {
                this._x0 = this.Left;
                if (this.Angle != 0f)
                {
                    HashMap hashMap = UtilJson.DeserializeToHashMap(this.mapPosition.GetString("P1", ""));
                    this._x0 += hashMap.GetFloat("x", 0f)*MF;
                }
                return this._x0;
            }
        }

        private float _y0 = -1f;

        /// <summary>
        /// Works like X0, but with Top and the "y" of "P1"; the nested string is parsed again on
        /// each read.
        /// </summary>
        public float Y0
        {
            get
            {
                this._y0 = this.Top;
                if (this.Angle != 0f)
                {
                    HashMap hashMap = UtilJson.DeserializeToHashMap(this.mapPosition.GetString("P1", ""));

                    this._y0 += hashMap.GetFloat("y", 0f)*MF;
                }
                return this._y0;
            }
        }

        private float _top = -1;
        public float Top
        {
            get
            {
                if (_top == -1)
                {
                    _top = mapPosition.GetFloat("top", 0f)*MF;
                }
                return _top;
            }
            // The setter multiplies by MF, as the getter does for the stored "top", so a set value
            // and a read value are on the same scale.
            set => _top = value*MF;
        }

        private float _left = -1;
        public float Left
        {
            get
            {
                if (_left == -1)
                {
                    _left=mapPosition.GetFloat("left", 0f)*MF;
                }
                return _left;
            }
            set => _left = value*MF;
        }

        /// <summary>
        /// Width and Height feed every rectangle and barcode method, and a value set after one of
        /// those methods has cached its result does not change that result.
        /// </summary>
        private float _width = -1;
        public float Width
        {
            get
            {
                if (_width == -1)
                {
                    _width=mapPosition.GetFloat("width", 0f)*MF;
                }
                return _width;
            }
            set => _width = value*MF;
        }

        private float _height = -1;
        public float Height
        {
            get
            {
                if (_height == -1)
                {
                    _height=mapPosition.GetFloat("height", 0f)*MF;
                }
                return _height;
            }
            set => _height = value*MF;
        }


        /// <summary>
        /// The same -1/0/1 tri-state as _hidden.
        /// </summary>
        private int _offsetX = -1;

        public bool OffsetX
        {
            get
            {
                if (this._offsetX == -1)
                {
                    this._offsetX = (mapPosition.GetBool("offsetX", false) ? 1 : 0);
                }
                return this._offsetX == 1;
            }
        }


        private string _offsetXElement = null;
        public string OffsetXElement
        {
            get
            {
                if (_offsetXElement== null)
                {
                    _offsetXElement = mapPosition.GetString("offsetXElement", "");
                }
                return _offsetXElement;
            }
        }


        /// <summary>
        /// Defaults to "left" when the key is absent, just as OffsetYBorder defaults to "top". Null
        /// is the not-read marker, so an empty string from the map is kept.
        /// </summary>
        private string _offsetXBorder = null;
        public string OffsetXBorder
        {
            get
            {
                if (_offsetXBorder== null)
                {
                    _offsetXBorder = mapPosition.GetString("offsetXBorder", "left");
                }
                return _offsetXBorder;
            }
        }


        /// <summary>
        /// Unlike positions and margins, the offset values are returned as stored, without the MF
        /// multiplier.
        /// </summary>
        private float _offsetXValue = -1314159f;
        public float OffsetXValue
        {
            get
            {
                if (_offsetXValue == -1314159f)
                {
                    _offsetXValue = mapPosition.GetFloat("offsetXValue", 0f);
                }
                return _offsetXValue;
            }
        }

        private int _offsetY = -1;
        public bool OffsetY
        {
            get
            {
                if (this._offsetY == -1)
                {
                    this._offsetY = (mapPosition.GetBool("offsetY", false) ? 1 : 0);
                }
                return this._offsetY == 1;
            }
        }

        private string _offsetYElement = null;


        public string OffsetYElement
        {
            get
            {
                if (_offsetYElement== null)
                {
                    _offsetYElement = mapPosition.GetString("offsetYElement", "");
                }
                return _offsetYElement;
            }
        }


        private string _offsetYBorder = null;
        public string OffsetYBorder
        {
            get
            {
                if (_offsetYBorder== null)
                {
                    _offsetYBorder = mapPosition.GetString("offsetYBorder", "top");
                }
                return _offsetYBorder;
            }
        }


        private float _offsetYValue = -1314159f;
        public float OffsetYValue
        {
            get
            {
                if (_offsetYValue == -1314159f)
                {
                    _offsetYValue = mapPosition.GetFloat("offsetYValue", 0f);
                }
                return _offsetYValue;
            }
        }

        private int _offsetXReferenced = -1;
        public bool OffsetXReferenced
        {
            get
            {
                if (_offsetXReferenced == -1)
                {
                    _offsetXReferenced = mapPosition.GetBool("offsetXReferenced", false) ? 1 : 0;
                }
                return _offsetXReferenced == 1;
            }
        }

        private int _offsetYReferenced = -1;
        public bool OffsetYReferenced
        {
            get
            {
                if (_offsetYReferenced == -1)
                {
                    _offsetYReferenced = mapPosition.GetBool("offsetYReferenced", false) ? 1 : 0;
                }
                return _offsetYReferenced == 1;
            }
        }

        /// <summary>
        /// The frame rectangle starts at the pixel value of 0 mm on both axes and is sized Width ×
        /// Height, converted at the given DPI. Later calls return this first result whatever DPI
        /// they pass.
        /// </summary>
        public Rectangle GetRectangleFrameFill(float dpiX, float dpiY)
        {
            if (this._rectangleFrame.IsEmpty)
            {
                _rectangleFrame = new Rectangle
                {
                    X = UtilPrinter.GetPrintPixelByMM(0f, dpiX),
                    Y = UtilPrinter.GetPrintPixelByMM(0f, dpiY),
                    Width = UtilPrinter.GetPrintPixelByMM(this.Width, dpiX),
                    Height = UtilPrinter.GetPrintPixelByMM(this.Height, dpiY)
                };
            }
            return this._rectangleFrame;
        }

        public Rectangle GetRectangleImageZoom(float dpiX, float dpiY, float frameWidth,
            int imgWidth, int imgHeight, string textAlign, string verticalAlign)
        {
            // The condition is always true, so the zoom rectangle is rebuilt on every call from
            // the cached image area, and only this call's image size and alignment count.
            if (this._rectangleImageZoom.IsEmpty || true)
            {
                this._rectangleImageZoom = this.GetRectangleImage(dpiX, dpiY, frameWidth);
                int num;
                int num2;
                // num3 is the image's width/height ratio and num4 is the box's; comparing the two
                // tells which side of the box limits the fit.
                float num3 = (float)imgWidth * 1f / ((float)imgHeight * 1f);
                float num4 = (float)this._rectangleImageZoom.Width * 1f / ((float)this._rectangleImageZoom.Height * 1f);
                // When the image is relatively wider than the box, the box width is kept, the
                // height shrinks to width / ratio, and the result is placed by verticalAlign. For
                // example, a 200×100 box (ratio 2) with a 400×100 image (ratio 4) gives height 50,
                // and "middle" moves Y down by 25.
                if ((double) num3 > (double) num4)
                {
                    // Convert.ToInt32 rounds to the nearest integer, sending halves to the even
                    // neighbour.
                    num = Convert.ToInt32((float)this._rectangleImageZoom.Width / num3);
                    if (verticalAlign.Equals("middle"))
                    {
                        this._rectangleImageZoom.Y += (this._rectangleImageZoom.Height - num) / 2;
                        this._rectangleImageZoom.Height = num;
                    }
                    else if (verticalAlign.Equals("bottom"))
                    {
                        this._rectangleImageZoom.Y += this._rectangleImageZoom.Height - num;
                        this._rectangleImageZoom.Height = num;
                    }
                    else
                    {
                        // Any other verticalAlign keeps the top edge.
                        this._rectangleImageZoom.Height = num;
                    }
                }
                else
                {
                    // When the image is relatively taller or has the same ratio, the height is
                    // kept, the width becomes height × ratio, and the result is placed by
                    // textAlign. For example, a 200×100 box with a 100×100 image gives width 100,
                    // and "center" moves X right by 50; any value other than "center" or "right"
                    // keeps the left edge.
                    num2 = Convert.ToInt32((float)this._rectangleImageZoom.Height * num3);
                    if (textAlign.Equals("center"))
                    {
                        this._rectangleImageZoom.X += (this._rectangleImageZoom.Width - num2) / 2;
                        this._rectangleImageZoom.Width = num2;
                    }
                    else if (textAlign.Equals("right"))
                    {
                        this._rectangleImageZoom.X += this._rectangleImageZoom.Width - num2;
                        this._rectangleImageZoom.Width = num2;
                    }
                    else
                    {
                        this._rectangleImageZoom.Width = num2;
                    }
                }
            }
            return this._rectangleImageZoom;
        }


        /// <summary>
        /// Computes the inner area inside the frame line and margins in millimetres, then converts
        /// it. For example, Width 50, framewWidth 1, MarginLeft 2 and MarginRight 3 give an inner
        /// width of 50 − 2 − 2 − 3 = 43 mm starting at 3 mm. Because the result is cached, later
        /// DPI or frame widths are ignored.
        /// </summary>
        public Rectangle GetRectangleImage(float dpiX, float dpiY, float framewWidth)
        {
            if (this._rectangleImage.IsEmpty)
            {
                float num = framewWidth + this.MarginLeft;
                float num2 = framewWidth + this.MarginTop;
                float num3 = this.Width - 2f * framewWidth - this.MarginLeft - this.MarginRight;
                float num4 = this.Height - 2f * framewWidth - this.MarginTop - this.MarginBottom;
                this._rectangleImage = new Rectangle
                {
                    X = UtilPrinter.GetPrintPixelByMM(num, dpiX),
                    Y = UtilPrinter.GetPrintPixelByMM(num2, dpiY),
                    Width = UtilPrinter.GetPrintPixelByMM(num3, dpiX),
                    Height = UtilPrinter.GetPrintPixelByMM(num4, dpiY)
                };
            }
            return this._rectangleImage;
        }



        /// <summary>
        /// Uses the same inner area as GetRectangleImage, taken at the Graphics DPI, but the
        /// converted width and height are divided by the font's ScaleX and ScaleY; a ScaleX of 2
        /// halves the width. Values are rounded with Convert.ToInt32, and the result is cached
        /// after the first call.
        /// </summary>
        public Rectangle GetRectangleSingle(Graphics g, ElementFrame frame, FontSize fs)
        {
            if (this._rectangleSingle.IsEmpty)
            {
                float num = UtilPrinter.GetPrintPixelByMM(frame.Width + this.MarginLeft, g.DpiX);
                float num2 = UtilPrinter.GetPrintPixelByMM(frame.Width + this.MarginTop, g.DpiY);
                float num3 = UtilPrinter.GetPrintPixelByMM(this.Width - 2f * frame.Width - this.MarginX, g.DpiX) / fs.ScaleX;
                float num4 = UtilPrinter.GetPrintPixelByMM(this.Height - 2f * frame.Width - this.MarginY, g.DpiY) / fs.ScaleY;
                this._rectangleSingle = new Rectangle
                {
                    X = Convert.ToInt32(num),
                    Y = Convert.ToInt32(num2),
                    Width = Convert.ToInt32(num3),
                    Height = Convert.ToInt32(num4)
                };
            }
            return this._rectangleSingle;
        }


        /// <summary>
        /// Returns the rectangle of the first of lineCount text lines. X and Width come from
        /// GetRectangleSingle, Height is one line (LineHeight / ScaleY), and Y depends on
        /// verticalAlign, with any value other than "bottom" or "middle" keeping the single
        /// rectangle's top. The int casts truncate Y and Height. Because the result is cached, the
        /// lineCount and verticalAlign of later calls have no effect.
        /// </summary>
        public Rectangle GetRectangleMulti(Graphics g, ElementFrame frame, FontSize fs, int lineCount, string verticalAlign)
        {
            if (this._rectangleMulti.IsEmpty)
            {
                Rectangle rectangleSingle = this.GetRectangleSingle(g, frame, fs);
                float num = (float)rectangleSingle.Y;
                float num2 = fs.LineHeight / fs.ScaleY;
                if (verticalAlign.Equals("bottom"))
                {
                    // For "bottom", Y starts one LineHeight above the bottom frame line and
                    // margin, adjusted by PaddingBottom, then moves up lineCount − 1 further
                    // scaled lines; with lineCount 1 the second step subtracts nothing.
                    num = UtilPrinter.GetPrintPixelByMM(this.Height - frame.Width - this.MarginBottom, g.DpiY) - fs.LineHeight + fs.PaddingBottom;
                    num -= fs.LineHeight / fs.ScaleY * (float)(lineCount - 1);
                }
                else if (verticalAlign.Equals("middle"))
                {
                    // Middle alignment: centre lineCount lines inside the height without frame
                    // and margins, starting below the top margin.
                    num = UtilPrinter.GetPrintPixelByMM(frame.Width + this.MarginTop, g.DpiY) + (UtilPrinter.GetPrintPixelByMM(this.Height - 2f * frame.Width - this.MarginY, g.DpiY) - fs.LineHeight * (float)lineCount) / 2f;
                }
                this._rectangleMulti = new Rectangle
                {
                    X = rectangleSingle.X,
                    Y = (int)num,
                    Width = rectangleSingle.Width,
                    Height = (int)num2
                };
            }
            return this._rectangleMulti;
        }


        private int _ean13TextY = -1;
        /// <summary>
        /// Gives the pixel Y of a text line resting on the bottom inner edge: Height minus frame
        /// width, bottom margin and the text's LineHeight, all passed as millimetres. For example,
        /// Height 30, frame 1, margin 2 and LineHeight 4 give 23 mm before conversion. The result
        /// is cached after the first call.
        /// </summary>
        public int GetEan13TextY(ElementFrame frame, ElementText font, float dpiY)
        {
            if (_ean13TextY == -1)
            {
                float num = this.Height - frame.Width - this.MarginBottom - font.LineHeight;
                    _ean13TextY = UtilPrinter.GetPrintPixelByMM(num, dpiY);
            }
            return _ean13TextY;
        }


        /// <summary>
        /// The four barcode caches are shared by the Graphics-based and the dpi-based overloads
        /// below, so whichever is called first fixes the value for both.
        /// </summary>
        private int _barcodeX = -1;
        public int GetBarcodeX(Graphics g,ElementFrame frame)
        {
            if (_barcodeX == -1)
            {
                _barcodeX = UtilPrinter.GetPrintPixelByMM(frame.Width + this.MarginLeft, g.DpiX);
            }
            return _barcodeX;
        }


        private int _barcodeY = -1;

        /// <summary>
        /// The barcode top sits inside the frame and top margin. When text accompanies the barcode
        /// (isPureBarcode false) and verticalAlign is "top", it moves down by one LineHeight, added
        /// in pixels after the conversion.
        /// </summary>
        public int GetBarcodeY(Graphics g, ElementFrame frame, FontSize fs, bool isPureBarcode, string verticalAlign)
        {
            if (_barcodeY == -1)
            {
                _barcodeY = UtilPrinter.GetPrintPixelByMM(frame.Width + this.MarginTop, g.DpiY);
                if (!isPureBarcode && UtilString.Equals(verticalAlign, "top"))
                {
                    this._barcodeY += Convert.ToInt32(fs.LineHeight);
                }
            }
            return this._barcodeY;
        }

        private int _barcodeW = -1;

        /// <summary>
        /// The inner width after removing the frame on both sides and both margins.
        /// </summary>
        public int GetBarcodeW(Graphics g, ElementFrame frame)
        {
            if (_barcodeW == -1)
            {
                _barcodeW = UtilPrinter.GetPrintPixelByMM(this.Width - 2f * frame.Width - this.MarginLeft - this.MarginRight, g.DpiX);
            }
            return this._barcodeW;
        }

        private int _barcodeH = -1;
        /// <summary>
        /// The inner height in pixels, reduced by one LineHeight whenever text accompanies the
        /// barcode and verticalAlign is anything other than "middle", such as "top" or "bottom".
        /// </summary>
        public int GetBarcodeH(Graphics g, ElementFrame frame, FontSize fs, bool isPureBarcode, string verticalAlign)
        {
            if (_barcodeH == -1)
            {
                this._barcodeH = UtilPrinter.GetPrintPixelByMM(this.Height - 2f * frame.Width - this.MarginY, g.DpiY);
                if (!isPureBarcode && !UtilString.Equals(verticalAlign, "middle"))
                {
                    this._barcodeH -= Convert.ToInt32(fs.LineHeight);
                }
            }
            return _barcodeH;
        }

        /// <summary>
        /// Applies the same rule as GetBarcodeX(Graphics, ElementFrame) with an explicit dpi, and
        /// fills the same _barcodeX cache.
        /// </summary>
        public int GetBarcodeX(float dpi,ElementFrame frame)
        {
            if (_barcodeX == -1)
            {
                _barcodeX = UtilPrinter.GetPrintPixelByMM(frame.Width + this.MarginLeft, dpi);
            }
            return _barcodeX;
        }

        /// <summary>
        /// Matches the Graphics overload, except that lineHeight is passed directly and added in
        /// pixels instead of being read from a FontSize.
        /// </summary>
        public int GetBarcodeY(float dpi, ElementFrame frame, float lineHeight, bool isPureBarcode, string verticalAlign)
        {
            if (_barcodeY == -1)
            {
                this._barcodeY = UtilPrinter.GetPrintPixelByMM(frame.Width + this.MarginTop, dpi);
                if (!isPureBarcode && UtilString.Equals(verticalAlign, "top"))
                {
                    this._barcodeY += Convert.ToInt32(lineHeight);
                }
            }
            return this._barcodeY;
        }


        public int GetBarcodeW(float dpi, ElementFrame frame)
        {
            if (_barcodeW == -1)
            {
                this._barcodeW = UtilPrinter.GetPrintPixelByMM(this.Width - 2f * frame.Width - this.MarginLeft - this.MarginRight, dpi);
            }
            return this._barcodeW;
        }

        /// <summary>
        /// Matches the Graphics overload with lineHeight passed directly, and shares _barcodeH.
        /// </summary>
        public int GetBarcodeH(float dpi, ElementFrame frame, float lineHeight, bool isPureBarcode, string verticalAlign)
        {
            if (_barcodeH == -1)
            {
                this._barcodeH = UtilPrinter.GetPrintPixelByMM(this.Height - 2f * frame.Width - this.MarginY, dpi);
                if (!isPureBarcode && !UtilString.Equals(verticalAlign, "middle"))
                {
                    this._barcodeH -= Convert.ToInt32(lineHeight);
                }
            }
            return _barcodeH;
        }

    }
}
