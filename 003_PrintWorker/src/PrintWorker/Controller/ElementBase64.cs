/*
 * Renders one label element into a transparent PNG data URI, and measures text in millimetres for
 * layout. Both HTTP endpoints turn the request into an EntityRequest and hand it to static
 * helpers, so GetBase64PNG and GetTextWidthHeight can also be called directly. GetBase64PNG parses
 * the head, position, frame and text descriptors and picks a supersampling factor pnSize from the
 * DPI. It then sizes a bitmap with CreateBitmap, prepares it with CreateGraphics, draws according
 * to the element type, and passes the bitmap to BitmapToBase64. CreateGraphics paints a WhiteSmoke
 * background and BitmapToBase64 makes that colour transparent, so the two must change together.
 */
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Config;
using BradeNex.Framework.Entity;
using BradeNex.Framework.Http;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Text.Json;

namespace PrintWorker.Controller
{
    [RestController("/ElementBase64")]
    public class ElementBase64 : HttpServletBase
    {

        /// <summary>
        /// Target resolution for supersampling: GetBase64PNG divides it by the requested dpiX and
        /// rounds up to get pnSize.
        /// </summary>
        private const float MIN_DPI = 600;


        /// <summary>
        /// Responds with the measured width and height in millimetres as two separate fields, each
        /// rounded to one decimal place.
        /// </summary>
        [RequestMapping("/TextWidthHeight")]
        public void TextWidthHeight()
        {
            Dictionary<string, object> dicRequestData = GetRequest();
            EntityRequest entityReq = new EntityRequest(dicRequestData);
            SizeF sizeF = GetTextWidthHeight(entityReq);
            Ok("width", Math.Round(sizeF.Width, 1));
            Ok("height", Math.Round(sizeF.Height, 1));
        }


        /// <summary>
        /// Measures text with GDI+ and returns its size in millimetres, including letter spacing,
        /// padding and the frame on both sides. Unwrapped text is measured on one line with
        /// typographic formatting and then adjusted. Wrapped text uses the default overload and
        /// only gets the frame added.
        /// </summary>
        public static SizeF GetTextWidthHeight(EntityRequest entityReq)
        {
            // Doyslabel 默认文本的单位都是 mm

            string fontName = entityReq.GetString("fontName", "");
            float fontSize = entityReq.GetFloat("fontSize", 0f);  // 单位: pt
            string measureString = entityReq.GetString("measureString", "");
            bool wordWrap = entityReq.GetBool("wordWrap", false);
            bool bold = entityReq.GetBool("bold", false);
            bool italic = entityReq.GetBool("italic", false);
            float spacing = entityReq.GetFloat("spacing", 0f);  // spacing 的单位是 mm
            // The default of 0 leaves the width unscaled, as does 1; see the scaleX check below.
            float scaleX = entityReq.GetFloat("scaleX", 0f);  // scaleX 取值范围 [0,1]
            float frameWidth = entityReq.GetFloat("frameWidth", 0f); // frameWidth 单位是 mm

            // Format
            StringFormat sf = new StringFormat(StringFormat.GenericTypographic)
            {
                FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip,
            };

            // Create bitmap and then Graphics
            using Bitmap bmp = new Bitmap(10, 10);
            using System.Drawing.Graphics grapAtPos = System.Drawing.Graphics.FromImage(bmp);
            // 按像素量取再换算为毫米（libgdiplus 的 MeasureString 不理会 PageUnit）
            Func<SizeF, SizeF> mm = s => new SizeF(s.Width * 25.4f / grapAtPos.DpiX, s.Height * 25.4f / grapAtPos.DpiY);

            // The 10x10 bitmap above exists only to obtain a Graphics. Its DpiX and DpiY drive the
            // mm conversion, so 96 px at 96 DPI becomes 25.4 mm.
            FontStyle fontStyle = FontStyle.Regular;
            if (bold) { fontStyle = fontStyle | FontStyle.Bold; }
            if (italic) { fontStyle = fontStyle | FontStyle.Italic; }
            using Font currentFont = new Font(fontName, fontSize, fontStyle);

            SizeF sizeF;
            if (wordWrap == false)
            {
                // Newlines become spaces so the NoWrap measurement yields a single line, and the
                // 999999 layout width keeps MeasureString from constraining it.
                measureString = measureString.Replace("\n", " ");
                sizeF = mm(grapAtPos.MeasureString(measureString, currentFont, 999999, sf));
                if (spacing != 0)
                {
                    // Spacing goes between characters, so n characters get n-1 gaps: 5 characters
                    // with 0.5 mm spacing add 2 mm.
                    sizeF.Width += (measureString.Length - 1) * spacing;
                }
                // The padding is one sixth of the font size in mm: 12 pt is 12*25.4/72 ≈ 4.23 mm,
                // so about 0.71 mm is added.
                if (italic == true)
                {
                    // 特别细字体有问题, 导致文本超出 Frame
                    sizeF.Width += fontSize * 25.4f / 72f / 6f;
                }
                // Scaling runs after spacing and italic padding, so it stretches or shrinks those
                // too.
                if (scaleX > 0 && scaleX != 1)
                {
                    sizeF.Width *= scaleX;
                }

                // A fixed 0.2 mm margin is added after scaling, so it is never scaled.
                sizeF.Width += 0.2f;
            }
            else
            {
                // Wrapped text keeps its newlines. It is measured without the typographic format,
                // width limit, spacing, italic padding or scaleX.
                sizeF = mm(grapAtPos.MeasureString(measureString, currentFont));
            }

            // The frame line counts on both sides: a 0.5 mm frame adds 1 mm to each dimension.
            sizeF.Width += frameWidth * 2;
            sizeF.Height += frameWidth * 2;

            return sizeF;
        }


        /// <summary>
        /// Responds with the element's PNG data URI, or with an error message when GetBase64PNG
        /// returns null.
        /// </summary>
        [RequestMapping("/Base64")]
        public void Base64()
        {
            string base64PNG = GetBase64PNG(GetRequest());

            if (base64PNG != null)
            {
                Ok("base64", base64PNG);
            }
            else
            {
                Err("遇到未知错误");
            }
        }

        /// <summary>
        /// Takes the same parameters as a JSON object string and passes the deserialized dictionary
        /// to the overload below.
        /// </summary>
        public static string GetBase64PNG(string message)
        {
            Dictionary<string, object> dicRequestData = JsonSerializer.Deserialize<Dictionary<string, object>>(message);
            return GetBase64PNG(dicRequestData);
        }

        /// <summary>
        /// Draws one label element and returns it as a PNG data URI. Drawing failures are caught
        /// and their message is drawn in red onto the image, which is still returned. The Graphics
        /// and Bitmap are disposed in finally, after the string has been produced.
        /// </summary>
        public static string GetBase64PNG(Dictionary<string, object> dicRequestData)
        {
            EntityRequest entityReq = new EntityRequest(dicRequestData);
            // Because this is fixed to true, the supersampling step below always runs.
            bool CACHED = true; // 写死 true

            // 必须从 store 发来的原始参数中取值
            int dpiX = entityReq.GetInt("dpiX", 0);
            int dpiY = entityReq.GetInt("dpiY", 0);

            // pnSize is the factor passed to each element parser, and 1 means no scaling.
            int pnSize = 1;

            string headString = entityReq.GetString("headString", "");
            string positionString = entityReq.GetString("positionString", "");
            string frameString = entityReq.GetString("frameString", "");
            string textString = entityReq.GetString("textString", "");
            string barcodeString = entityReq.GetString("barcodeString", "");
            string names;



            // The head is parsed with factor 1 first, because its ElementType is needed before
            // pnSize is settled.
            Bradenex.VLabel.ElementHead head = new Bradenex.VLabel.ElementHead(headString, 1);
            string elementType = head.ElementType;
            if (CACHED)
            {
                // For example, dpiX 203 gives 600/203 ≈ 2.96, rounded up to 3; dpiX 300 gives 2;
                // dpiX 600 or more gives 1.
                pnSize = (int)Math.Ceiling(MIN_DPI / dpiX);
                if (pnSize != 1)
                {
                    // Re-parsed only when the factor differs from the first parse.
                    head = new Bradenex.VLabel.ElementHead(headString, pnSize);
                }
            }

            Bradenex.VLabel.ElementPosition position = new Bradenex.VLabel.ElementPosition(positionString, pnSize);
            // Elements whose parsed position exceeds 297 on either side fall back to factor 1, as
            // do all barcodes, and the position is parsed again.
            if (position.Width > 297 || position.Height > 297 || head.ElementType.Equals("barcode"))
            {
                // A4 纸大小
                pnSize = 1;
                position = new Bradenex.VLabel.ElementPosition(positionString, pnSize);
            }

            // Frame and text take the final pnSize, after any fallback to 1.
            Bradenex.VLabel.ElementFrame frame = new Bradenex.VLabel.ElementFrame(frameString, pnSize);
            Bradenex.VLabel.ElementText text = new Bradenex.VLabel.ElementText(textString, pnSize);


            // The bitmap's pixel size comes from the position's millimetre size at the requested
            // DPI.
            Bitmap bmp = CreateBitmap(position, dpiX, dpiY);
            Graphics g = CreateGraphics(bmp);

            try
            {

                // A shape without its own frame type borrows the frame drawing: rectangles and
                // squares map to a rectangle frame, ellipses and circles to an ellipse frame. The
                // shape branch further down is empty, so DrawFrame is what draws these shapes.
                if (UtilString.Equals(elementType, "shape"))
                {
                    if (UtilString.IsEmpty(frame.Type))
                    {
                        Bradenex.VLabel.ElementShape shape = new Bradenex.VLabel.ElementShape(entityReq.GetString("shapeString", ""), 1);
                        if (UtilString.Equals(shape.Type, "rectangle") || UtilString.Equals(shape.Type, "square"))
                        {
                            frame.Type = "rectangle";
                        }
                        else if (UtilString.Equals(shape.Type, "ellipse") || UtilString.Equals(shape.Type, "circle"))
                        {
                            frame.Type = "ellipse";
                        }
                    }
                }

                // Every element type gets its frame drawn first, so the content is painted on top
                // of it.
                Bradenex.VLabel.BradenexLabel.DrawFrame(g, position, frame);

                if (UtilString.Equals(elementType, "text"))
                {
                    string textValue = head.Value;
                    // An empty value gets the localized <空> placeholder only when the element has
                    // no GridId; with a GridId it stays empty.
                    if (UtilString.IsEmpty(textValue))
                    {
                        if (UtilString.IsEmpty(head.GridId))
                        {
                            textValue = LangPack.GetLangPack().L("<空>");
                        }
                    }
                    else
                    {
                        // Form feed characters are removed before drawing.
                        textValue = textValue.Replace("\f", "");
                    }

                    if (text.WordWrap)
                    {
                        string fieldsString = entityReq.GetString("fieldsString", "");
                        string variablesString = entityReq.GetString("variablesString", "");

                        VLabel.BradenexLabelVariable dlv = null;
                        Dictionary<string, VLabel.BradenexLabelField> dictFields = null;
                        // The variable is looked up only when the head references one and
                        // variables were sent. Otherwise DrawMultiText receives null for both the
                        // variable and the field map.
                        if (head.ValueRef.Length > 0 && variablesString.Length > 0)
                        {
                            SortedDictionary<string, List<VLabel.BradenexLabelSection>> variables = JsonSerializer.Deserialize<SortedDictionary<string, List<VLabel.BradenexLabelSection>>>(variablesString, GlobalConfig.DeserializerOptions);
                            dictFields = JsonSerializer.Deserialize<Dictionary<string, VLabel.BradenexLabelField>>(fieldsString, GlobalConfig.DeserializerOptions);
                            // Scans for the entry whose key exactly equals ValueRef; if none
                            // matches, dlv stays null.
                            foreach (KeyValuePair<string, List<VLabel.BradenexLabelSection>> ele in variables)
                            {
                                if (ele.Key.Equals(head.ValueRef))
                                {
                                    dlv = new VLabel.BradenexLabelVariable() { Name = ele.Key, ListSection = ele.Value };
                                    break;
                                }
                            }
                        }

                        Bradenex.VLabel.BradenexLabel.DrawMultiText(g, textValue, position, frame, text, head, dlv, dictFields, pnSize);
                    }
                    else
                    {
                        // Single-line text is drawn without the supersampling factor or any
                        // variable data.
                        Bradenex.VLabel.BradenexLabel.DrawSingleText(g, textValue, position, frame, text);
                    }
                }
                else if (UtilString.Equals(elementType, "barcode"))
                {
                    // The barcode descriptor is parsed at factor 1, which matches the fallback
                    // above that forces pnSize to 1 for barcodes.
                    Bradenex.VLabel.ElementBarcode barcode = new Bradenex.VLabel.ElementBarcode(barcodeString, 1);
                    head.BarcodeType = barcode.Type;
                    string strScan = head.Scan;
                    string strValue = head.Value;
                    try
                    {
                        // GS1 types without Russion set pass the scan and display strings through
                        // the GS1 parser, and identical strings share one parsed object.
                        if (barcode.IsGS1 && !barcode.Russion)
                        {
                            BradenexBarcode.GS1 gs1 = new BradenexBarcode.GS1(barcode.Type, strScan);
                            BradenexBarcode.GS1 gs2;
                            if (strValue == strScan)
                            {
                                gs2 = gs1;
                            }
                            else
                            {
                                gs2 = new BradenexBarcode.GS1(barcode.Type, strValue);
                            }
                            strScan = gs1.Scan;
                            strValue = gs2.Value;
                        }
                        // Empty results become NULL for the scanned data and the localized
                        // placeholder for the displayed text.
                        if (UtilString.IsEmpty(strScan)) strScan = "NULL";
                        if (UtilString.IsEmpty(strValue)) strValue = LangPack.GetLangPack().L("<空>");
                    }
                    catch (Exception e)
                    {
                        // A parse failure is not rethrown. The error text replaces the scan data
                        // and is drawn as the barcode content, while strValue keeps whatever it
                        // held.
                        strScan = "BRADENEX_BARCOE_ERROR: " + e.Message;
                    }

                    // 这两个参数能处理绝大部分的情况,但是也会存在 QRCODE 或者文字模糊的问题
                    g.SmoothingMode = SmoothingMode.HighSpeed;
                    // These two settings override the CreateGraphics defaults for barcodes only.
                    g.TextRenderingHint = TextRenderingHint.SystemDefault;

                    Bradenex.VLabel.BradenexLabel.DrawBarcode(null, g, strScan, strValue, barcode,
                            position, frame, text, pnSize, head);
                }
                else if (UtilString.Equals(elementType, "shape"))
                {

                }
                else if (UtilString.Equals(elementType, "line"))
                {
                    string lineString = entityReq.GetString("lineString", "");
                    Bradenex.VLabel.ElementLine line = new Bradenex.VLabel.ElementLine(lineString, pnSize);
                    Bradenex.VLabel.BradenexLabel.DrawLine(g, position, line);
                }
                else if (UtilString.Equals(elementType, "grid"))
                {
                    string gridString = entityReq.GetString("gridString", "");
                    Bradenex.VLabel.ElementGrid grid = new Bradenex.VLabel.ElementGrid(gridString, pnSize);
                    Bradenex.VLabel.BradenexLabel.DrawGrid(g, position, grid);
                }
                else if (UtilString.Equals(elementType, "image"))
                {
                    string imageString = entityReq.GetString("imageString", "");
                    string imageBaseUrl = entityReq.GetString("imageBaseUrl", "");
                    Bradenex.VLabel.ElementImage image = new Bradenex.VLabel.ElementImage(head, position, imageString, imageBaseUrl, dpiX);
                    Bradenex.VLabel.BradenexLabel.DrawImage(g, frame, position, image, false);
                }
                else
                {
                    // Unknown types are only logged, and the image is still returned with whatever
                    // frame was drawn.
                    Log.Error("debug here, elementType = " + elementType);
                }


                // head.Name also names the optional copy written to disk.
                names = BitmapToBase64(bmp, head.Name);
                return names;
            }
            catch (Exception e)
            {
                Log.Error(e);
                // The message is drawn at the top-left corner, over whatever had been drawn so
                // far.
                g.DrawString(e.Message, Dalreza.BradenexBarcode.Barcode0D.FONT_ERROR, Brushes.Red, 0, 0);  // 错误条码字体大小问题
                names = BitmapToBase64(bmp, head.Name);
                return names;
            }
            finally
            {
                // Runs after the return value has been computed in try or catch, so the bitmap is
                // fully encoded before it is disposed.
                g.Dispose();
                bmp.Dispose();
            }
        }


        /// <summary>
        /// SetResolution stores the DPI in the bitmap, so drawing code and the saved PNG carry the
        /// requested resolution.
        /// </summary>
        private static Bitmap CreateBitmap(Bradenex.VLabel.ElementPosition position, float dpiX, float dpiY)
        {
            int width = UtilPrinter.GetPrintPixelByMM(position.Width, dpiX);
            int height = UtilPrinter.GetPrintPixelByMM(position.Height, dpiY);
            Bitmap bmp = new Bitmap(width, height);
            bmp.SetResolution(dpiX, dpiY);
            return bmp;
        }

        /// <summary>
        /// Pixel page units mean callers must convert millimetres to pixels themselves. The
        /// WhiteSmoke fill is the background that BitmapToBase64 later makes transparent, so drawn
        /// pixels of exactly that colour become transparent as well.
        /// </summary>
        public static Graphics CreateGraphics(Bitmap bmp)
        {
            Graphics g = Graphics.FromImage(bmp);
            g.PageUnit = GraphicsUnit.Pixel;
            g.Clear(Color.WhiteSmoke);
            g.SmoothingMode = SmoothingMode.HighSpeed;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
            g.CompositingQuality = CompositingQuality.Default;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            return g;
        }



        /// <summary>
        /// Makes the WhiteSmoke background transparent, encodes the bitmap as PNG and returns it as
        /// a data URI. When the element image folder exists, a copy is also saved as name.png.
        /// Write failures, and names that resolve outside the folder, are only logged and do not
        /// change the return value.
        /// </summary>
        private static string BitmapToBase64(Bitmap bmp, string name = "")
        {
            MemoryStream ms = new MemoryStream();
            bmp.MakeTransparent(Color.WhiteSmoke);
            bmp.Save(ms, ImageFormat.Png);
            // The stream is rewound and copied into an array sized to its length before encoding.
            byte[] buffer = new byte[ms.Length];
            ms.Position = 0;
            ms.Read(buffer, 0, (int)ms.Length);
            ms.Close();

            string base64str = Convert.ToBase64String(buffer);

            // 写进本地磁盘,临时数据
            if (Directory.Exists(ProjectConfig.PATH_ELEMENT_IMG))
            {
                try
                {
                    string jpgPath = UtilFile.Combine(ProjectConfig.PATH_ELEMENT_IMG, name + ".png");
                    // Rejects names such as ../x that would resolve outside the folder.
                    if (IsInsideFolder(ProjectConfig.PATH_ELEMENT_IMG, jpgPath))
                    {
                        bmp.Save(jpgPath, ImageFormat.Png);
                    }
                    else
                    {
                        Log.Error("写入本地文件失败：文件名无效 " + name);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("写入本地文件失败：" + e.Message);
                }
            }

            return "data:image/png;base64," + base64str;
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator so that a
        /// sibling such as img2 does not match a folder named img. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
