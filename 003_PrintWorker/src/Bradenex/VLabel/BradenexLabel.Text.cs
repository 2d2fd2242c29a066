/*
 * Draws a label element's text, either onto a GDI+ Graphics or into a PdfSharp page, inside a box
 * given in millimetres. Single-line drawing picks one layout mode from the element settings:
 * squeeze to fit the box, justify, bend along a circular arc, letter spacing (right, centre or
 * left), or a plain DrawString. The PDF path repeats most of these modes with XFont, XSolidBrush
 * and point units. It still creates a GDI+ Graphics on a scratch bitmap, because the shared size
 * helpers take a Graphics. Multi-line drawing wraps text greedily against the box width, with
 * either one font or a font per computed variable section, and can rewrite the position's Top and
 * Height afterwards. Any transform a method adds is undone before it returns, by restoring a saved
 * matrix, an inverse scale or a saved state.
 */
using System.Collections.Generic;
using System.Drawing;
using System;
using System.Drawing.Text;

using Microsoft.ClearScript.V8;
using Microsoft.ClearScript.JavaScript;
using BradeNex.Framework.Util;
using PrintWorker.VLabel;
using Image = System.Drawing.Image;
using System.Drawing.Drawing2D;

namespace Bradenex.VLabel
{
    public partial class BradenexLabel : BaseLabel
    {
        // 绘制单行文本
        public static void DrawSingleText(Graphics gOri, String value, ElementPosition position, ElementFrame frame, ElementText elText)
        {
            // Null or whitespace-only text returns before any bitmap or transform is created, so
            // the caller's Graphics is left untouched.
            if (value == null || value.Trim().Length == 0) return;
            //镜像
            Bitmap bitMirror = null;
            // All drawing below goes through gMirror, which is the caller's Graphics unless
            // mirroring swaps it for an offscreen bitmap.
            Graphics gMirror = gOri;
            // The mirror bitmap's size converts the box from mm to pixels using DpiX for both
            // axes, e.g. a 50 mm width at 300 dpi gives (int)(50 / 25.4 * 300) = 590 px.
            if (elText.Mirror)
            {
                //创建空白bitmap
                bitMirror = new Bitmap((int)(position.Width / 25.4f * gOri.DpiX), (int)(position.Height / 25.4f * gOri.DpiX));
                // Matching the target's resolution makes point-sized fonts come out at the same
                // pixel size on the bitmap as on gOri.
                bitMirror.SetResolution(gOri.DpiX, gOri.DpiY);//设置dpi
                gMirror = Graphics.FromImage(bitMirror);
                //空白
                if (frame.FillColor == Color.Empty)
                {
                    // The bitmap is later drawn over gOri, so this fill (white when FillColor is
                    // Empty) covers whatever lies under the box there.
                    gMirror.Clear(Color.White);
                }
                else
                {
                    gMirror.Clear(frame.FillColor);
                }
            }

            Boolean isScale = (elText.ScaleX != 1) || (elText.ScaleY != 1);//是否进行缩放处理,如果含义缩放则采用下面的gMirror进行缩放，然后再用缩放后的rect进行计算
            // FontSize and the rectangle are computed before any ScaleTransform, so rect is in
            // unscaled pixels and gets scaled together with the text when it is drawn.
            FontSize fontSize = new FontSize(gMirror, elText);
            Rectangle rect = position.GetRectangleSingle(gMirror, frame, fontSize);
            // GenericTypographic drops GDI+'s default padding. NoWrap and NoClip are always added
            // to the element's own flags, so a single line never wraps and may spill past rect.
            StringFormat format = new StringFormat(StringFormat.GenericTypographic)
            {
                Alignment = elText.Format.Alignment,
                LineAlignment = elText.Format.LineAlignment,
                FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip | elText.Format.FormatFlags
            };
            // m keeps the transform from before this method changed it; the matrix is put back at
            // the end only when m was set.
            Matrix m = null;
            if (isScale)
            {
                m = gMirror.Transform;
                Single num = elText.ScaleX;
                gMirror.ScaleTransform(num, elText.ScaleY);
            }

            // This path draws one line, so embedded newlines become spaces.
            value = value.Replace("\n", " ");
            if (elText.Meet)
            {
                // Meet adds its own ScaleTransform, so the original transform is saved here when
                // scaling has not saved it already.
                m = m ?? gMirror.Transform;
                // The font that is measured and drawn below is read from elText after this call,
                // which receives the box and the text.
                elText.CalMeetFontSizeForSingleText(gMirror, rect, value);
                Single fWidth = gMirror.MeasureString(value, elText.Font, 0, format).Width;
                // geShi is box width over text width, e.g. a 400 px box and 500 px of text give
                // 0.8.
                Single geShi = rect.Width / fWidth;
                // rectMeet is widened by 1/geShi (400 / 0.8 = 500 px), so after
                // ScaleTransform(geShi, 1) it maps back onto the 400 px box and the text is
                // squeezed horizontally to fit. X is not divided, so it is scaled along with the
                // text.
                Rectangle rectMeet = new Rectangle
                {
                    X = rect.X,
                    Y = rect.Y,
                    Width = Convert.ToInt32(rect.Width / geShi),
                    Height = rect.Height
                };
                gMirror.ScaleTransform(geShi, 1);
                gMirror.DrawString(value, elText.Font, elText.Brush, rectMeet, format);
                DrawTwiceIfNeed(gMirror, elText, rectMeet, value, format);
            }
            else if (UtilString.Equals(elText.TextAlign, "justify"))
            { // 强制对齐（两端对齐）
                format.FormatFlags |= StringFormatFlags.FitBlackBox;//更改 解决纵向显示问题 2019.1.17
                // Justify spreads the spare width evenly over the gaps between pieces, e.g. a 300
                // px box, 240 px of text and 7 pieces give (300 - 240) / 6 = 10 px extra per gap.
                List<string> list = TextToArray(value, true);
                float fWidth = gMirror.MeasureString(value, elText.Font, 0, format).Width;
                Single spaceSize = (rect.Width - fWidth) / (list.Count - 1);
                for (int i = 0; i < list.Count; i++)
                {
                    string txt = list[i].ToString();
                    gMirror.DrawString(txt, elText.Font, elText.Brush, rect, format);
                    DrawTwiceIfNeed(gMirror, elText, rect, txt, format);
                    // GDI+ measures a lone space close to zero wide unless MeasureTrailingSpaces
                    // is set, so space pieces advance by fontSize.SpaceWidth. The (int) cast drops
                    // the fraction at each step.
                    if (txt.Equals(" "))
                    {
                        rect.X = (int)(rect.X + fontSize.SpaceWidth + spaceSize);
                    }
                    else
                    {
                        rect.X = (int)(rect.X + gMirror.MeasureString(txt, elText.Font, 0, format).Width + spaceSize);
                    }
                }

            }
            else if (elText.Radius > 0)
            {     // 弧形环绕
                // Arc radius goes from mm to pixels with gOri's DPI, e.g. 20 mm at 300 dpi gives
                // 236 px.
                int radius = (int)(elText.Radius / 25.4f * gOri.DpiX);   //数值越大，弧度越小，越接近直线，越小，弧度越大，字体离圆心越近
                Font font = elText.Font;
                Brush brush = elText.Brush;
                format.FormatFlags |= StringFormatFlags.FitBlackBox;
                Graphics g = gMirror;
                Pen p = new Pen(Color.Black);
                m = m ?? gMirror.Transform;
                int strLength = value.Length;
                // With a point origin, Far places each glyph's right edge at the point and Near
                // places its top there; the DrawString at the glyph step relies on this.
                format.Alignment = StringAlignment.Far;
                format.LineAlignment = StringAlignment.Near;
                SizeF textSize = g.MeasureString(value, elText.Font, 0, format);
                int fontHight = (int)Math.Ceiling(textSize.Height);

                //设置文本间隔
                int textSpace = 0;
                // Unless the spacing, cut to an int, equals the value compared here, it is
                // converted from mm to pixels; otherwise the characters sit with no extra gap.
                if (!object.Equals((int)elText.Spacing, -1314159))
                {
                    textSpace = (int)(elText.Spacing / 25.4f * gMirror.DpiX);
                }
                // The text's arc length includes the gaps, e.g. 5 characters with a 12 px gap add
                // 4 * 12 = 48 px.
                textSize.Width += (strLength - 1) * textSpace;
                //每一段的弧度
                float circumference = (float)(Math.PI * radius * 2);
                //弧度
                float radian = 360 * (textSize.Width / circumference);
                // radian is the arc's sweep in degrees (arc length over circumference times 360).
                // tran is half the chord at the inner radius. E.g. width 400 and radius 236 give
                // 97.1°, and sin(48.55°) * (236 - 40) ≈ 146.8 for a 40 px font.
                float tran = (float)Math.Sin((Math.PI / 180) * radian / 2) * (radius - fontHight);

                // Extra padding grows with the sweep; in the 97.1° example one font height is
                // added, giving about 186.8.
                if (radian >= 150)
                    tran = tran + (fontHight * 2);
                else if (radian >= 90)
                    tran = tran + fontHight;
                else
                    tran = tran + fontHight / 2;

                // tran is capped at the radius, and at 180° or more the circle centre always sits
                // one radius from the left.
                if (tran > radius || radian >= 180)
                {
                    tran = radius;
                }

                // This moves the origin to the circle centre and keeps it there for the whole
                // loop. It is undone only when m, saved just above, is restored at the end.
                g.TranslateTransform(tran, radius);
                // Characters are placed on a circle half a font height larger than the one used to
                // position the centre.
                radius += fontHight / 2;
                int YYY = radius;
                float left = 0;
                for (int i = 0; i < strLength; i++)
                {

                    //定位到中心
                    float strWidth = g.MeasureString(value.Substring(i, 1), elText.Font, 0, format).Width;
                    // angle, in radians, is the arc distance from the character's centre to the
                    // text's centre. E.g. for a 30 px first character in 400 px of text at radius
                    // 256: (0 + 15 - 200) / 256 ≈ -0.723 rad.
                    float angle = (left + strWidth / 2 - textSize.Width / 2) / radius;
                    // The factor converts radians to degrees, and 270 puts the text's middle at
                    // the top of the circle because y grows downward. The example above gives 270
                    // - 41.4 = 228.6°.
                    float dg = 270 + (float)(angle * 57.2957795130823);
                    float hid = (float)((Math.PI / 180) * dg);
                    // The origin moves to the point on the circle, then rotates by dg + 90 so the
                    // baseline is tangent; the middle character (dg = 270) is rotated a full 360°
                    // and stays upright.
                    g.TranslateTransform(radius * (float)Math.Cos(hid), radius * (float)Math.Sin(hid));
                    g.RotateTransform(dg + 90);
                    // With Far/Near alignment this point centres the glyph horizontally on the
                    // circle point and starts it half a font height from it.
                    g.DrawString(value.Substring(i, 1), font, brush, new PointF(strWidth / 2, fontHight / 2), format);
                    // Rotation and translation are undone in reverse order so the next character
                    // again starts from the circle centre.
                    g.RotateTransform(-(dg + 90));
                    g.TranslateTransform(-radius * (float)Math.Cos(hid), -radius * (float)Math.Sin(hid));
                    // The advance adds the same gap that was added to the total width above, which
                    // keeps the text centred on 270°.
                    left = left + strWidth + textSpace;
                }

            }
            else if (UtilNumber.NotNULL(elText.Spacing) && elText.Spacing != 0)
            {// 这里判断增加不为0的条件。如果间距为0，直接走else的DrawString方法
                format.FormatFlags |= StringFormatFlags.FitBlackBox;
                // Letter-spacing mode draws pieces one by one and moves rect.X by each piece's
                // measured width plus the spacing in pixels.
                float fSpacing = UtilPrinter.GetPrintPixelByMM(elText.Spacing, gMirror.DpiX);
                string txt;
                List<string> arr = TextToArray(value, false);
                if (UtilString.Equals(elText.TextAlign, "right"))
                {
                    // Right-aligned text is laid out from the last piece backwards, moving rect.X
                    // left after each piece.
                    arr.Reverse();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        txt = arr[i].ToString();
                        gMirror.DrawString(txt, elText.Font, elText.Brush, rect, format);
                        DrawTwiceIfNeed(gMirror, elText, rect, txt, format);
                        rect.X = Convert.ToInt32(rect.X - gMirror.MeasureString(txt, elText.Font, 0, format).Width - fSpacing);
                    }
                }
                else if (UtilString.Equals(elText.TextAlign, "center"))
                {
                    // 距离为0的情况下，传默认参数
                    if (fSpacing == 0)
                    {
                        // 直接写值所以用统一DPI
                        gMirror.DrawString(value, elText.Font, elText.Brush, rect, format);
                        DrawTwiceIfNeed(gMirror, elText, rect, value, format);
                    }
                    else
                    {
                        // Pieces are laid out left to right from a start computed by hand, so
                        // alignment is set to Near while they are drawn. E.g. a 300 px box, 200 px
                        // of text and 5 pieces at 10 px spacing give 240 px and a 30 px offset.
                        format.Alignment = StringAlignment.Near;
                        // This total is measured with the default string format, not the
                        // typographic one used for each piece.
                        SizeF size = gMirror.MeasureString(value, elText.Font);
                        float size2 = size.Width + (arr.Count - 1) * fSpacing;
                        float offset = (rect.Width - size2) / 2;
                        rect.X += (int)offset;
                        for (int i = 0; i < arr.Count; i++)
                        {
                            txt = arr[i].ToString();
                            gMirror.DrawString(txt, elText.Font, elText.Brush, rect, format);
                            DrawTwiceIfNeed(gMirror, elText, rect, txt, format);
                            rect.X = Convert.ToInt32(rect.X + gMirror.MeasureString(txt, elText.Font, 0, format).Width + fSpacing);
                        }
                        // Center is put back because format is shared with the DrawTwiceIfNeed
                        // calls in this branch.
                        format.Alignment = StringAlignment.Center;
                    }
                }
                else
                {
                    // Any other alignment lays the pieces out left to right from rect.X.
                    for (int i = 0; i < arr.Count; i++)
                    {
                        txt = arr[i].ToString();
                        gMirror.DrawString(txt, elText.Font, elText.Brush, rect, format);
                        DrawTwiceIfNeed(gMirror, elText, rect, txt, format);
                        rect.X = Convert.ToInt32(rect.X + gMirror.MeasureString(txt, elText.Font, 0, format).Width + fSpacing);
                    }
                }
            }
            else
            {
                gMirror.DrawString(value, elText.Font, elText.Brush, rect, format);
                DrawTwiceIfNeed(gMirror, elText, rect, value, format);
            }

            // Restoring m undoes the user scale, Meet's squeeze and the arc's translations in one
            // step.
            if (m != null)
            {
                gMirror.Transform = m;
            }

            // The finished bitmap is flipped left to right and drawn at pixel size at gOri's
            // origin, so the caller's current transform decides where it lands.
            if (elText.Mirror && bitMirror != null)
            {
                //旋转图片
                bitMirror.RotateFlip(RotateFlipType.RotateNoneFlipX);
                gOri.DrawImageUnscaled(bitMirror, new Point(0, 0));
               
            }

        }

        /// <summary>
        /// 获取PDF下的特殊字体
        /// 因为有些字体在PDF下会变大
        /// </summary>
        /// <param name="font"></param>
        /// <returns></returns>
        public static System.Drawing.Font GetPDFFont(System.Drawing.Font font)
        {
            // The font passed in is returned unchanged, so the reassignment in DrawPDFSingleText
            // leaves elText.Font as it was.
            System.Drawing.Font font2 = font;
            return font2;
        }

        public static void DrawPDFSingleText(PdfSharp.Drawing.XGraphics gOri, float dpi, String value, ElementPosition position, ElementFrame frame, ElementText elText)
        {
            // Scale factors are copied to locals because Meet folds its fit ratio into scaleX, and
            // the inverse scale at the end must undo both.
            var scaleX = elText.ScaleX;
            var scaleY = elText.ScaleY;

            if (value == null || value.Trim().Length == 0) return;
            PdfSharp.Drawing.XGraphics gMirror = gOri;
            //镜像
            Bitmap bitMirror = null;
            elText.Font = GetPDFFont(elText.Font);
            //创建空白bitmap
            bitMirror = new Bitmap((int)(position.Width / 25.4f * dpi), (int)(position.Height / 25.4f * dpi));
            bitMirror.SetResolution(dpi, dpi);//设置dpi
            // A scratch GDI+ Graphics sized to the box at dpi is always created, because FontSize,
            // GetRectangleSingle and the Meet sizing take a Graphics. Nothing drawn on it reaches
            // the PDF, and it is disposed at the end.
            Graphics g = Graphics.FromImage(bitMirror);
            //空白
            if (elText.Mirror)
            {
                if (frame.FillColor == Color.Empty)
                {
                    g.Clear(Color.White);
                }
                else
                {
                    g.Clear(frame.FillColor);
                }
            }
            bool isScale = (scaleX != 1) || (scaleY != 1);//是否进行缩放处理,如果含义缩放则采用下面的gMirror进行缩放，然后再用缩放后的rect进行计算
            PrintWorker.VLabel.FontSize fontSize = new PrintWorker.VLabel.FontSize(g, elText);
            // PDF text colour is taken from elText.Color's RGBA parts rather than from
            // elText.Brush.
            PdfSharp.Drawing.XSolidBrush brush = new PdfSharp.Drawing.XSolidBrush(new PdfSharp.Drawing.XColor()
            {
                ColorSpace = PdfSharp.Drawing.XColorSpace.Rgb,
                R = elText.Color.R,
                G = elText.Color.G,
                B = elText.Color.B,
                A = elText.Color.A,
            });
            // The PDF box starts at (0, 0) in points, so placement on the page depends on gOri's
            // current transform.
            PdfSharp.Drawing.XRect rect = new PdfSharp.Drawing.XRect(0, 0, GetPDFPoint(position.Width), GetPDFPoint(position.Height));
            PdfSharp.Drawing.XGraphicsState mirrorState = null;
            if (elText.Mirror)
            {
                // The text is drawn flipped about the box's vertical centre line.
                mirrorState = gOri.Save();
                gOri.ScaleAtTransform(-1, 1, new PdfSharp.Drawing.XPoint(rect.Width / 2, 0));
            }
            PdfSharp.Drawing.XStringFormat format = new PdfSharp.Drawing.XStringFormat();
            // The GDI+ alignments are cast by number; Near, Center and Far are 0, 1 and 2 in both
            // enums.
            format.Alignment = (PdfSharp.Drawing.XStringAlignment)elText.Format.Alignment;
            format.LineAlignment = (PdfSharp.Drawing.XLineAlignment)elText.Format.LineAlignment;
            PdfSharp.Drawing.XMatrix m;
            if (isScale)//用于缩放
            {
                // Here the scale is later undone by ScaleTransform with the reciprocals, not by
                // putting a matrix back.
                m = gOri.Transform;
                gOri.ScaleTransform(scaleX, scaleY);
            }

            value = value.Replace("\n", " ");

            // Each GDI+ style flag is mapped onto the matching XFontStyleEx flag; any style not
            // listed here is dropped.
            PdfSharp.Drawing.XFontStyleEx fontstyle = PdfSharp.Drawing.XFontStyleEx.Regular;
            if (elText.Font.Bold)
                fontstyle = fontstyle | PdfSharp.Drawing.XFontStyleEx.Bold;
            if (elText.Font.Italic)
                fontstyle = fontstyle | PdfSharp.Drawing.XFontStyleEx.Italic;
            if (elText.Font.Underline)
                fontstyle = fontstyle | PdfSharp.Drawing.XFontStyleEx.Underline;
            if (elText.Font.Strikeout)
                fontstyle = fontstyle | PdfSharp.Drawing.XFontStyleEx.Strikeout;
            string fontname = elText.Font.Name;

            // The XFont takes the GDI+ font's family name and Size value unchanged.
            PdfSharp.Drawing.XFont fnt = new PdfSharp.Drawing.XFont(fontname, elText.Font.Size, fontstyle);

            if (elText.Meet)
            {
                m = gOri.Transform;
                // The fitted size is worked out on the scratch Graphics in pixels, and the XFont
                // is then rebuilt at that size for PDF measurement.
                Rectangle rect2 = position.GetRectangleSingle(g, frame, fontSize);
                elText.CalMeetFontSizeForSingleText(g, rect2, value);
                fnt = new PdfSharp.Drawing.XFont(fontname, elText.Font.Size, fontstyle);
                double fWidth = gOri.MeasureString(value, fnt, format).Width;
                // This is the same fit ratio as the screen path, box width over text width. It is
                // folded into scaleX so that the closing inverse scale undoes it.
                double geShi = rect.Width / fWidth;
                // As on screen, the box is widened by 1/geShi. E.g. 100 pt of box and 125 pt of
                // text give geShi 0.8 and a 125 pt wide rectMeet, squeezed back to 100 pt.
                PdfSharp.Drawing.XRect rectMeet = new PdfSharp.Drawing.XRect
                {
                    X = rect.X,
                    Y = rect.Y,
                    Width = Convert.ToInt32(rect.Width / geShi),
                    Height = rect.Height
                };

                isScale = true;
                // With scaleX 1, geShi 0.8 gives 0.8, and the closing 1/0.8 = 1.25 undoes the
                // squeeze. With scaleX 1.5 the product 1.2 undoes both scalings at once.
                scaleX = (float)(scaleX * geShi);

                gOri.ScaleTransform(geShi, 1);
                gOri.DrawString(value, fnt, brush, rectMeet, format);
            }
            else if (UtilString.Equals(elText.TextAlign, "justify"))
            { // 强制对齐（两端对齐）
                List<string> list = TextToArray(value, true);

                double fWidth1 = gOri.MeasureString(value, fnt, format).Width;
                double spaceSize = (rect.Width - fWidth1) / (list.Count - 1);
                for (int i = 0; i < list.Count; i++)
                {
                    string txt = list[i].ToString();
                    gOri.DrawString(txt, fnt, brush, rect, format);
                    if (txt.Equals(" "))
                    {
                        // SpaceWidth is in GDI+ pixels and is turned into points with 72/dpi, e.g.
                        // 25 px at 300 dpi gives 6 pt.
                        rect.X = (int)(rect.X + fontSize.SpaceWidth * 72 / dpi + spaceSize);
                    }
                    else
                    {
                        rect.X = (int)(rect.X + gOri.MeasureString(txt, fnt, format).Width + spaceSize);
                    }
                }

            }
            else if (UtilNumber.NotNULL(elText.Spacing) && elText.Spacing != 0)
            {
                // Spacing goes from mm to PDF points here, matching the rect built from
                // GetPDFPoint.
                float fSpacing = GetPDFPoint(elText.Spacing);
                string txt;
                List<string> arr = TextToArray(value, false);
                if (UtilString.Equals(elText.TextAlign, "right"))
                {
                    arr.Reverse();
                    for (int i = 0; i < arr.Count; i++)
                    {
                        txt = arr[i].ToString();
                        gOri.DrawString(txt, fnt, brush, rect, format);
                        rect.X = Convert.ToInt32(rect.X - gOri.MeasureString(txt, fnt, format).Width - fSpacing);
                    }
                }
                else if (UtilString.Equals(elText.TextAlign, "center"))
                {
                    // 距离为0的情况下，传默认参数
                    if (fSpacing == 0)
                    {
                        // 直接写值所以用统一DPI
                        gOri.DrawString(value, fnt, brush, rect, format);
                    }
                    else
                    {
                        // As in the GDI+ path, Near is used while the pieces are placed from the
                        // computed offset, and Center is put back afterwards.
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Near;
                        PdfSharp.Drawing.XSize size = gOri.MeasureString(value, fnt);
                        double size2 = size.Width + (arr.Count - 1) * fSpacing;
                        double offset = (rect.Width - size2) / 2;
                        rect.X += (int)offset;
                        for (int i = 0; i < arr.Count; i++)
                        {
                            txt = arr[i].ToString();
                            gOri.DrawString(txt, fnt, brush, rect, format);
                            rect.X = Convert.ToInt32(rect.X + gOri.MeasureString(txt, fnt, format).Width + fSpacing);
                        }
                        format.Alignment = PdfSharp.Drawing.XStringAlignment.Center;
                    }
                }
                else
                {
                    for (int i = 0; i < arr.Count; i++)
                    {
                        txt = arr[i].ToString();
                        gOri.DrawString(txt, fnt, brush, rect, format);
                        rect.X = Convert.ToInt32(rect.X + gOri.MeasureString(txt, fnt, format).Width + fSpacing);
                    }
                }
            }
            else
            {
                // Without any special mode, PdfSharp places the whole string within rect using the
                // alignment copied above.
                gOri.DrawString(value, fnt, brush, rect, format);
            }

            // isScale may have been forced on by Meet, so this inverse covers the user scale and
            // the fit ratio.
            if (isScale)
            {
                gOri.ScaleTransform(1 / scaleX, 1 / scaleY);
            }

            if (mirrorState != null)
            {
                gOri.Restore(mirrorState);
            }
            // The scratch Graphics and bitmap were used only for measuring and are freed here.
            g.Dispose();
            bitMirror.Dispose();
        }

        /// <summary>
        /// 根据配置决定绘制是否绘制两次 只对宋体加粗有效
        /// </summary>
        /// <param name="g"></param>
        /// <param name="elText"></param>
        /// <param name="rect"></param>
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// <param name="realFont">如果直接实例字体过大没效果的，需将字体缩小,如需缩小，请传缩小后的原字体,define value has been modified</param>
        static void DrawTwiceIfNeed(Graphics g, ElementText elText, Rectangle rect, string value, StringFormat format, Font realFont = null)
        {
            // A section's own font, when given, is checked and drawn instead of the element font.
            var font = realFont ?? elText.Font;
            // Only bold text in the font named here is overdrawn. rect is a copy, so the offsets
            // below do not move the caller's rectangle.
            if (font.Bold && font.Name.Equals("宋体"))
            {
                // At up to 300 dpi the text is drawn once more, 1 px to the right.
                if (g.DpiX <= 300)
                {
                    for (int i = 0; i < 1; i++)
                    {
                        rect.Offset(1, 0);
                        g.DrawString(value, font, elText.Brush, rect, format);
                    }
                }
                else if (g.DpiX <= 400)
                {
                    for (int i = 0; i < 1; i++)
                    {
                        rect.Offset(1, 1);
                        g.DrawString(value, font, elText.Brush, rect, format);
                    }
                }
                else
                {
                    // Above 400 dpi two extra copies are drawn; the offsets add up, giving +1 and
                    // +2 px to the right.
                    for (int i = 0; i < 2; i++)
                    {
                        rect.Offset(1, 0);
                        g.DrawString(value, font, elText.Brush, rect, format);
                    }
                }

            }
        }

        /// <summary>
        /// 绘制多行文本
        /// </summary>
        /// <param name="g"></param>
        /// <param name="value"></param>
        /// <param name="position"></param>
        /// <param name="frame"></param>
        /// <param name="elText"></param>
        /// <param name="elHead"></param>
        /// <param name="var"></param>
        /// <param name="fields"></param>
        public static void DrawMultiText(Graphics g, String value, ElementPosition position, ElementFrame frame, ElementText elText, ElementHead elHead, BradenexLabelVariable @var, Dictionary<String, BradenexLabelField> fields, int MF)
        {
            // Empty text draws nothing and leaves the position unchanged.
            if (UtilString.IsEmpty(value))
                return;
            Boolean isScale = (elText.ScaleX != 1) || (elText.ScaleY != 1);//是否进行缩放处理,如果含义缩放则采用下面的gMirror进行缩放，然后再用缩放后的rect进行计算
            int nLeft;
            FontSize fontSize = new FontSize(g, elText);
            // This single-line rectangle supplies only the wrap width; it is replaced once the
            // number of lines is known.
            Rectangle rect = position.GetRectangleSingle(g, frame, fontSize);
            // 两种情况：1/强制转换；2/不做处理
            StringFormat format;
            Matrix m = null;
            if (elText.Meet)
            {
                // Meet sizes the font for the whole text, then draws it in one call with wrapping
                // left to GDI+. ScaleX/ScaleY are not applied on this branch.
                elText.CalMeetFontSizeForMutilText(g, rect, value);
                format = new StringFormat(StringFormat.GenericTypographic)
                {
                    Alignment = elText.Format.Alignment,
                    LineAlignment = elText.Format.LineAlignment
                };
                g.DrawString(value, elText.Font, elText.Brush, rect, format);
                DrawTwiceIfNeed(g, elText, rect, value, format);
            }
            else
            {
                if (isScale)
                {
                    m = g.Transform;
                    g.ScaleTransform(elText.ScaleX, elText.ScaleY);
                }
                // NoWrap is set because lines are broken by hand below, by measuring each
                // candidate against rect.Width.
                format = new StringFormat(StringFormat.GenericTypographic)
                {
                    Alignment = elText.Format.Alignment,
                    LineAlignment = elText.Format.LineAlignment,
                    FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip | elText.Format.FormatFlags
                };

                // Per-section fonts are used only when the variable reports a font and has more
                // than one section; otherwise the whole value is wrapped in one font.
                if (@var != null && fields != null && @var.HasFont() && @var.ListSection.Count > 1)
                {
                    // 含有字体的情况
                    format.LineAlignment = StringAlignment.Center;


                    // 分割字体信息
                    string txt;
                    var listLine = new List<List<System.ValueTuple<string, Font>>>();
                    List<System.ValueTuple<string, Font>> line = new List<System.ValueTuple<string, Font>>();
                    // 分割文本信息
                    List<System.ValueTuple<string, Font>> array;
                    bool execCode = false;
                    V8ScriptEngine engine = PrintWorker.ClearScript.JsEnginePool.GetEngine();

                    List<System.ValueTuple<string, Font>> aa = new List<System.ValueTuple<string, Font>>();
                    // 计算每个元素的结果
                    for (int i = 0; i < @var.ListSection.Count; i++)
                    {
                        BradenexLabelSection sec = @var.ListSection[i];
                        // Sections with an empty Type are skipped. Each other section yields its
                        // text and font, computed with the engine, the field values, the element
                        // font and MF.
                        if (sec.Type.Length > 0)
                        {
                            (string value2, Font font) res = sec.Compute(engine, fields, elText.Font, MF);
                            string value2 = res.value2;
                            Font font = res.font;
                            aa.Add(new System.ValueTuple<string, Font>(value2, font));
                        }
                    }
                    array = TextToArray(aa, true);
                    // execCode makes every line be drawn piece by piece below, so each piece keeps
                    // its own font even without justify.
                    execCode = true;

                    // 要计算当前行的宽度
                    for (int i = 0; i < array.Count; i++)
                    {
                        txt = array[i].Item1.ToString();
                        Font fnt = array[i].Item2;
                        // A newline piece closes the current line. Two newlines in a row give an
                        // empty line, which measures 0 high and takes no vertical space.
                        if (txt.Equals("\n"))
                        {
                            if (line != null)
                            {
                                listLine.Add(line);
                                line = new List<System.ValueTuple<string, Font>>();
                            }
                        }
                        else
                        {
                            // Greedy wrap: e.g. with a 200 px box, a 180 px line and a 30 px
                            // piece, 210 > 200 starts a new line with that piece. A piece too wide
                            // on its own gets a line to itself, and line stays empty.
                            if (MeasureWidth(g, line, array[i], format) > rect.Width)
                            {
                                if (line.Count == 0)
                                {
                                    List<System.ValueTuple<string, Font>> temp = new List<System.ValueTuple<string, Font>>();
                                    temp.Add(new System.ValueTuple<string, Font>(txt, fnt));
                                    listLine.Add(temp);
                                }
                                else
                                {
                                    listLine.Add(line);
                                    line = new List<System.ValueTuple<string, Font>>();
                                    line.Add(new System.ValueTuple<string, Font>(txt, fnt));
                                }
                            }
                            else
                            {
                                line.Add(new System.ValueTuple<string, Font>(txt, fnt));
                            }
                        }
                    }
                    if (line.Count != 0) listLine.Add(line);
                    // 获取X起点
                    rect = position.GetRectangleMulti(g, frame, fontSize, listLine.Count, elText.VerticalAlign);
                    nLeft = rect.X;
                    int al = 0;
                    float hei = 0;
                    for (int i = 0; i < listLine.Count; i++)
                    {
                        hei = MeasureHeight(g, listLine[i], format);
                        rect.Height = (int)(hei);
                        if (elText.Truncate && hei * i > position.Height / 25.4 * g.DpiY)
                        {
                            break;
                        }

                        line = listLine[i];
                        if (UtilString.Equals(elText.TextAlign, "justify") | execCode)
                        { // 强制对齐（两端对齐）
                            array = TextToArray(line, true);
                            float spaceSize = 0F;
                            // Extra gap space is added only for justify; otherwise pieces are
                            // simply drawn side by side.
                            if (UtilString.Equals(elText.TextAlign, "justify"))
                            {
                                float total = MeasureWidth(g, line, format);
                                spaceSize = (rect.Width - total) / (array.Count - 1);
                            }
                            for (int ii = 0; ii < array.Count; ii++)
                            {
                                txt = array[ii].Item1.ToString();

                                g.DrawString(txt, array[ii].Item2, elText.Brush, rect, format);
                                DrawTwiceIfNeed(g, elText, rect, txt, format, array[ii].Item2);
                                if (txt.Equals(" "))
                                {
                                    rect.X = (int)(rect.X + fontSize.SpaceWidth + spaceSize);
                                }
                                else
                                {
                                    rect.X = (int)(rect.X + MeasureWidth(g, array[ii], format) + spaceSize);
                                }
                            }
                            rect.X = nLeft;
                        }
                        else
                        {
                            string txts = "";
                            for (int ii = 0; ii < line.Count; ii++)
                            {
                                txts = txts + line[ii].Item1;
                            }

                            g.DrawString(txts, elText.Font, elText.Brush, rect, format);
                            DrawTwiceIfNeed(g, elText, rect, txts, format);

                        }
                        // Rows advance by their own measured height, rounded up, so lines in
                        // larger fonts take more room.
                        rect.Y += (int)Math.Ceiling(hei);
                    }
                    if (position.OffsetYReferenced)
                    {
                        // size converts the last rectangle height to mm, using DpiX, times the
                        // line count. E.g. Top 10, Height 30, margins 1 and 1 and size 12 give Top
                        // 26 for bottom, 18 for middle (top unchanged), and Height 14 in every
                        // case.
                        float size = rect.Height / g.DpiX * 25.4F * listLine.Count;
                        if (elText.VerticalAlign.Equals("bottom"))
                        {
                            position.Top = position.Top + position.Height - (position.MarginTop + size + position.MarginBottom);
                        }
                        else if (elText.VerticalAlign.Equals("middle"))
                        {
                            position.Top = position.Top + position.Height / 2 - (position.MarginTop + size + position.MarginBottom) / 2;
                        }
                        else { }
                        position.Height = position.MarginTop + size + position.MarginBottom;
                    }
                }
                else
                {
                    // 不含字体的情况->原始
                    string txt;
                    string temp = "";
                    List<string> arr2 = new List<string>();
                    List<string> arr = TextToArray(value, true);
                    // 计算每一行切割的结果并写入到arr1
                    for (int i = 0; i < arr.Count; i++)
                    {
                        txt = arr[i].ToString();
                        if (txt.Equals("\n"))
                        {
                            // temp is never null, so every newline closes a line, even an empty
                            // one.
                            if (temp != null)
                            {
                                arr2.Add(temp);
                                temp = "";
                            }
                        }
                        else
                        {
                            // Same greedy wrap as above with one font: a piece that overflows an
                            // empty line becomes a line of its own and temp stays empty.
                            if (g.MeasureString(temp + txt, elText.Font, 0, format).Width > rect.Width)
                            {
                                if (temp.Equals(""))
                                {
                                    arr2.Add(txt);
                                }
                                else
                                {
                                    arr2.Add(temp);
                                    temp = txt;
                                }
                            }
                            else
                            {
                                temp += txt;
                            }
                        }
                    }
                    if (!temp.Equals("")) arr2.Add(temp);
                    rect = position.GetRectangleMulti(g, frame, fontSize, arr2.Count, elText.VerticalAlign);
                    nLeft = rect.X;
                    int al = 0;
                    float hei = 0;
                    if (arr2.Count > 0)
                    {
                        // hei is taken from the first line with the default format and is used
                        // only by the truncation test; rows advance by fontSize.LineHeight.
                        hei = g.MeasureString(arr2[0], elText.Font).Height;
                    }
                    for (int i = 0; i < arr2.Count; i++)
                    {
                        if (elText.Truncate && hei * i > position.Height / 25.4 * g.DpiY)
                        {
                            break;
                        }
                        temp = arr2[i].ToString();
                        if (UtilString.Equals(elText.TextAlign, "justify"))
                        { // 强制对齐（两端对齐）
                            // Each wrapped line is split again and its spare width is spread over
                            // its gaps, as in single-line justify.
                            arr = TextToArray(temp, true);
                            float fWidth = g.MeasureString(temp, elText.Font, 0, format).Width;
                            float spaceSize = (rect.Width - fWidth) / (arr.Count - 1);
                            for (int ii = 0; ii < arr.Count; ii++)
                            {
                                txt = arr[ii].ToString();
                                g.DrawString(txt, elText.Font, elText.Brush, rect, format);
                                DrawTwiceIfNeed(g, elText, rect, txt, format);
                                if (txt.Equals(" "))
                                {
                                    rect.X = (int)(rect.X + fontSize.SpaceWidth + spaceSize);
                                }
                                else
                                {
                                    rect.X = (int)(rect.X + g.MeasureString(txt, elText.Font, 0, format).Width + spaceSize);
                                }
                            }
                            rect.X = nLeft;
                        }
                        else
                        {
                            g.DrawString(temp, elText.Font, elText.Brush, rect, format);
                            DrawTwiceIfNeed(g, elText, rect, temp, format);

                        }
                        rect.Y += (int)fontSize.LineHeight;
                    }
                    if (position.OffsetYReferenced)
                    {
                        // Unlike the section branch, rect.Height here is still the one from
                        // GetRectangleMulti, since this loop does not change it.
                        float size = rect.Height / g.DpiX * 25.4F * arr2.Count;
                        if (elText.VerticalAlign.Equals("bottom"))
                        {
                            position.Top = position.Top + position.Height - (position.MarginTop + size + position.MarginBottom);
                        }
                        else if (elText.VerticalAlign.Equals("middle"))
                        {
                            position.Top = position.Top + position.Height / 2 - (position.MarginTop + size + position.MarginBottom) / 2;
                        }
                        else { }
                        position.Height = position.MarginTop + size + position.MarginBottom;
                    }
                }
            }
            // m is set only when scaling was applied on the non-Meet branch, and restoring it
            // removes that scale.
            if (m != null)
            {
                g.Transform = m;
            }

        }

        /// <summary>
        /// Returns the width of a line plus one candidate piece, for the wrap test. Whitespace-only
        /// pieces are measured as the same number of 'A's (e.g. two spaces as "AA"), because spaces
        /// alone measure close to zero without MeasureTrailingSpaces.
        /// </summary>
        public static float MeasureWidth(Graphics g, List<System.ValueTuple<string, Font>> line, System.ValueTuple<string, Font> word, StringFormat format)
        {
            float width = 0;

            for (int i = 0; i < line.Count; i++)
            {
                String txt = line[i].Item1;
                if (txt.Trim().Length == 0)
                {//空格
                    width += g.MeasureString("".PadLeft(txt.Length, 'A'), line[i].Item2, 0, format).Width;
                }
                else
                {
                    width += g.MeasureString(line[i].Item1, line[i].Item2, 0, format).Width;
                }
            }
            // 最初始的文字宽度为0，进来之后，首先进行一次运算
            width += g.MeasureString(word.Item1, word.Item2, 0, format).Width;
            return width;
        }

        public static float MeasureWidth(Graphics g, List<System.ValueTuple<string, Font>> line, StringFormat format)
        {
            float width = 0;

            for (int i = 0; i < line.Count; i++)
            {
                width += g.MeasureString(line[i].Item1, line[i].Item2, 0, format).Width;
            }

            return width;
        }

        /// <summary>
        /// Width of one piece in its own font, used to advance the x position between pieces.
        /// </summary>
        public static float MeasureWidth(Graphics g, System.ValueTuple<string, Font> word, StringFormat format)
        {
            float width = 0;
            width = g.MeasureString(word.Item1, word.Item2, 0, format).Width;

            return width;
        }

        /// <summary>
        /// A line's height is its tallest piece; an empty line gives 0.
        /// </summary>
        public static float MeasureHeight(Graphics g, List<System.ValueTuple<string, Font>> line, StringFormat format)
        {
            float height = 0;

            for (int i = 0; i < line.Count; i++)
            {
                height = Math.Max(height, g.MeasureString(line[i].Item1, line[i].Item2, 0, format).Height);
            }

            return height;
        }
    }
}
