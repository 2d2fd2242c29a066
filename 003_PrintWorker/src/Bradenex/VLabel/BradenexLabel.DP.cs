/*
 * Builds a label-printer command stream, whose header line is "Seagull:2.1:DP", as a list of byte
 * chunks for one sheet of labels. PrintToDP resumes from the instance's page, copy, row and col
 * counters and emits a setup header for each label. For each element it then emits either a native
 * text command or a rendered bitmap sent through PRBUF. A V8 engine evaluates each element's
 * visibility expression against the page's raw data. The counters are left where the sheet ended,
 * so a later call continues from that label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using BradeNex.Framework.Util;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;

namespace Bradenex.VLabel
{
    public partial class BradenexLabel : BaseLabel
    {
        #region 打印到DP二进制格式绘图
        /// <summary>
        /// Returns false once the last page has been emitted, with the run trailer already
        /// appended. Returns true when a sheet's grid fills up, or after an exception, and then
        /// appends the trailer at the end.
        /// </summary>
        private bool PrintToDP(out List<byte[]> list)
        {
            // Converts paper height from mm to printer pixels, e.g. 50 mm at 203 dpi gives
            // 50/25.4*203 = 399.6, truncated to 399. PRPOS y values below are computed as this
            // height minus the element's top and height.
            int paperHeightPx = (int)(paperHeight / 25.4 * dpiX);
            list = new List<byte[]>();
            V8ScriptEngine engine = null;
            try
            {
                int checkPage;
                float pageMarginTop = this.pageMarginTop;
                float pageMarginLeft = this.pageMarginLeft;
                // Margins set on the job take precedence over the label's own margins when
                // UtilNumber.NotNULL accepts them.
                if (UtilNumber.NotNULL(Job.PageMarginTop))
                {
                    pageMarginTop = Job.PageMarginTop;
                }
                if (UtilNumber.NotNULL(Job.PageMarginLeft))
                {
                    pageMarginLeft = Job.PageMarginLeft;
                }
                engine = new V8ScriptEngine();

                // The engine gets no document loading and no default host access; scripts only
                // receive the JSON string passed to fn.
                engine.DocumentSettings.AccessFlags = DocumentAccessFlags.None;
                engine.DefaultAccess = ScriptAccess.None;

                do
                {
                    // In reverse mode pages are taken from the end, e.g. pages 5 and page 0 gives
                    // checkPage 4.
                    checkPage = Job.FLAG_REVERSE ? (pages - page - 1) : page;  //反向逻辑
                    // This header is inside the do loop, so it is emitted again for every label on
                    // the sheet, not once per sheet.
                    string tmp =
                        "'Seagull:2.1:DP\r\n" +
                                    "INPUT OFF\r\n" +
                                    "VERBOFF\r\n" +
                                    "INPUT ON\r\n" +
                                    "SYSVAR(48) = 0\r\n" +
                                    "ERROR 15,\"FONT NOT FOUND\"\r\n" +
                                    "ERROR 18,\"DISK FULL\"\r\n" +
                                    "ERROR 26,\"PARAMETER TOO LARGE\"\r\n" +
                                    "ERROR 27,\"PARAMETER TOO SMALL\"\r\n" +
                                    "ERROR 37,\"CUTTER DEVICE NOT FOUND\"\r\n" +
                                    "ERROR 1003,\"FIELD OUT OF LABEL\"\r\n" +
                                    "SYSVAR(35)=0\r\n" +
                                    "OPEN \"tmp:setup.sys\" FOR OUTPUT AS #1\r\n" +
                                    "PRINT#1,\"Printing,Media,Print Area,Media Margin (X),0\"\r\n" +
                                    "PRINT#1,\"Printing,Media,Clip Default,On\"\r\n" +
                                    "CLOSE #1\r\n" +
                                    "SETUP \"tmp:setup.sys\"\r\n" +
                                    "KILL \"tmp:setup.sys\"\r\n" +
                                    "CLIP ON\r\n" +
                                    "CLIP BARCODE ON\r\n" +
                                    "LBLCOND 3,2\r\n" +
                                    "CLL\r\n" +
                                    "OPTIMIZE \"BATCH\" ON\r\n";

                    var head = Encoding.Default.GetBytes(tmp);
                    list.Add(head);
                    for (int i = 0; i < elementCount; i++)
                    {
                        try
                        {
                            // Fills the element's value from this page's data and the current copy
                            // index before the element is positioned or tested.
                            SetElementValue(Job.RipeData[checkPage], elements[i], copy);
                            // Offset of this label on the sheet, e.g. margin 2, width 40, spacing
                            // 3 and col 2 gives 2 + 43*2 = 88 mm.
                            labelOffsetX = pageMarginLeft + (labelWidth + horizontalSpace) * col;         //计算该标签在页面里的偏移。
                            labelOffsetY = pageMarginTop + (labelHeight + verticalSpace) * row;         //计算该标签在页面里的偏移。
                            if (this.INVALID && UtilNumber.GetChaos(1, 1000) == 1)
                            {
                                continue;
                            }

                            #region 可见性控制
                            if(Job.RawData != null) {
                                if (elements[i].position.VisibleCondition.Length > 0)
                                {
                                    // VisibleCondition is a JavaScript expression that can read
                                    // the page's record as $.
                                    var script = engine.Compile("function fn(data){var $=JSON.parse(data);" +
                                        "return " + elements[i].position.VisibleCondition + "}");

                                    engine.Execute(script);
                                    /*
                                    向脚本传递全局变量，然后调脚本的函数进行判断
                                     */
                                    var printlog = UtilJson.SerializeOrderedDictionary(Job.RawData[checkPage]);
                                    var ret = engine.Script.fn(printlog);
                                    Type retType = ret?.GetType();
                                    // A null result leaves retType null and falls to the else
                                    // branch.
                                    if (retType == Type.GetType("System.Boolean"))
                                    {
                                        if (!ret)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        // Non-boolean results are re-evaluated as !(expr), so
                                        // JavaScript truthiness decides, e.g. an expression
                                        // yielding 0 or an empty string hides the element.
                                        string expresion = elements[i].position.VisibleCondition;
                                        script = engine.Compile("function fn(data){var $=JSON.parse(data);" +
                                                    "return !(" + expresion + ")}");

                                        engine.Execute(script);
                                        /*
                                        向脚本传递全局变量，然后调脚本的函数进行判断
                                         */
                                        printlog = UtilJson.SerializeOrderedDictionary(Job.RawData[checkPage]);
                                        ret = engine.Script.fn(printlog);
                                        if (ret)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            #endregion
                            //建立bitmap图形对象，该对象是存储在内存而不是显示在屏幕上的图形对象
                            BradenexLabelElement element = elements[i];
                            // dpiX is used for vertical sizes as well as horizontal ones.
                            int bmpWidth = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Width, dpiX);
                            int bmpHeight = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Height, dpiX);
                            int tmpLeft = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Left, dpiX);
                            int tmpTop = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Top, dpiX);
                            string type = element.head.ElementType;
                            // Unwrapped auto-size text gets its measured width plus the left and
                            // right margins, and the measured left. These values are written back
                            // into elements[i].position before the pixel sizes are recomputed.
                            if (UtilString.Equals(type, "text") && !element.text.WordWrap && element.text.AutoWidthHeight)
                            {
                                // 计算字符串实际宽度和高度
                                RectangleF realRect = GetRealRectange(element);
                                elements[i].position.Width = realRect.Width + element.position.MarginLeft + element.position.MarginRight;
                                elements[i].position.Left = realRect.Left;
                                bmpWidth = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Width, dpiX);
                                tmpLeft = (int)UtilPrinter.GetFloatPrintPixelByMM(element.position.Left, dpiX);
                            }
                            Bitmap printElementBitmap = new Bitmap(bmpWidth, bmpHeight);
                            printElementBitmap.SetResolution(dpiX, dpiY);
                            Graphics gs = Graphics.FromImage(printElementBitmap);     // 设置graphics对象
                            gs.Clear(Color.White);
                            gs.PageUnit = GraphicsUnit.Pixel;     // 设置图形对象的计量单位，这里是按像素计算，这样计算尺寸就方便了
                            #region 如果不需要绘制图形，而且具有标签机的字体，就直接打印原始字符
                            bool hasDraw = false;
                            // Plain text with no angle, styling, frame, Meet, Mirror or Rtl is
                            // sent as a native Univers text command at the element's font size,
                            // with no bitmap rendering.
                            if (UtilString.Equals(type, "text") && !element.text.WordWrap)
                            {
                                if (element.position.Angle == 0 && !element.text.Italic && !element.text.Bold && !element.text.Font.Strikeout
                                    && !element.text.Font.Underline && UtilString.IsEmpty(element.frame.Type) && !element.text.Meet
                                    && !element.text.Mirror && !element.text.Rtl)
                                {
                                    tmp = string.Format("FT \"Univers\",{0},0,100\r\n", element.text.Font.Size);
                                    byte[] fontname = Encoding.Default.GetBytes(tmp);
                                    list.Add(fontname);
                                    // Double quotes in the value are split out as CHR$(34), e.g.
                                    // ab"c becomes "ab"+CHR$(34)+"c". With paper 399 px, top 40
                                    // and height 30, the y position is 329.
                                    tmp = string.Format("PRPOS {0}, {1}\r\nPT \"{2}\"\r\n", tmpLeft, paperHeightPx - tmpTop - bmpHeight, ("" + element.Value).Replace("\"", "\"+CHR$(34)+\""));
                                    byte[] txtbytes = Encoding.Default.GetBytes(tmp);
                                    list.Add(txtbytes);
                                    hasDraw = true;
                                }
                            }
                            #endregion
                            // Every other element is drawn into a white bitmap at the printer's
                            // resolution and sent as raster data.
                            if (!hasDraw)
                            {
                                gs.SmoothingMode = SmoothingMode.HighSpeed;
                                gs.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                                gs.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                //方法行参数 输入的图形对象 直接指向内存 不弹对话框 不打
                                DrawElement(elements[i], gs, Job.Layer, true, false);   // 向bmp对象绘制图形

                                // A 90 or 270 degree turn swaps the bitmap's width and height, so
                                // the position is shifted to keep the centre fixed. For example,
                                // left 100, width 200, height 50 gives newx 175, and top 20 gives
                                // newy -55. A 180 degree turn keeps the size, so no shift is
                                // needed.
                                if (element.position.Angle == 90f)
                                {
                                    printElementBitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                    int newx = tmpLeft + bmpWidth / 2 - bmpHeight / 2;
                                    int newy = tmpTop + bmpHeight / 2 - bmpWidth / 2;
                                    tmpLeft = newx;
                                    tmpTop = newy;
                                }
                                else if (element.position.Angle == 180f)
                                {
                                    printElementBitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                }
                                else if (element.position.Angle == 270f)
                                {
                                    printElementBitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                    int newx3 = tmpLeft + bmpWidth / 2 - bmpHeight / 2;
                                    int newy3 = tmpTop + bmpHeight / 2 - bmpWidth / 2;
                                    tmpLeft = newx3;
                                    tmpTop = newy3;
                                }
                                int l, bytesCount;
                                byte[] bmpBytes = BmpToRLL(printElementBitmap, true, out l, out bytesCount);
                                //发送打印位置和数量
                                tmp = "PRPOS " + tmpLeft + "," + (paperHeightPx - tmpTop - printElementBitmap.Height) + "\r\n" + "PRBUF " + bmpBytes.Length + "\n";
                                // The command text is encoded as UTF-8 here, while the header uses
                                // the default code page and the trailer uses GBK.
                                byte[] cmdBytes = Encoding.GetEncoding("UTF-8").GetBytes(tmp);
                                list.Add(cmdBytes);
                                list.Add(bmpBytes);
                                list.Add(Encoding.ASCII.GetBytes("\r\n"));
                                gs.Dispose();
                                printElementBitmap.Dispose();
                                printElementBitmap = null;
                            }
                            else
                            {
                                gs.Dispose();
                                printElementBitmap.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing element is logged and skipped, and the remaining elements
                            // of the label are still emitted.
                            Log.Error("打印元素 (" + elements[i].Name + " 遇到意外错误，请检查。 )");
                            Log.Error(ex);
                        }
                    }

                    #region 循环调试用

                    // Each label consumes one copy, and the page advances after Job.Copies copies,
                    // e.g. with 2 copies: page 0 copy 0, page 0 copy 1, page 1 copy 0.
                    copy++;
                    if (copy >= Job.Copies)
                    {
                        copy = 0;
                        page++;
                    }

                    // After the last page the trailer is added and the method returns from inside
                    // the try. The finally block still disposes the engine, and the trailer at the
                    // end is not added a second time.
                    if (page >= pages)
                    {
                        /* 关闭标签打印 并运行缓冲区中的任务链 */
                        list.Add(Encoding.GetEncoding("GBK").GetBytes("LAYOUT RUN \"\"\r\nPF\r\nPRINT KEY OFF\r\n"));
                        return false;
                    }
                    // Moves to the next grid cell, wrapping col after pageCols and row after
                    // pageRows. The loop condition ends the pass exactly when both return to 0,
                    // e.g. 3 columns and 2 rows give six labels per call.
                    col++;
                    if (col == pageCols)
                    {
                        col = 0;
                        row++;

                    }
                    if (row == pageRows)
                    {
                        row = 0;
                    }
                    #endregion
                } while (row > 0 || col > 0);
            }
            catch (Exception ex)
            {
                // After an error the method still appends the trailer and returns true, with the
                // counters left wherever they stopped.
                UtilMessage.ShowError(ex);
            }
            finally
            {
                engine?.Dispose();
            }
            // The trailer runs the buffered layout, feeds the label and turns the print key off.
            list.Add(Encoding.GetEncoding("GBK").GetBytes("LAYOUT RUN \"\"\r\nPF\r\nPRINT KEY OFF\r\n"));
            return true;
        }
        #endregion
    }
}
