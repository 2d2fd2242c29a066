/*
 * Draws a Code 128 barcode on either a GDI+ Graphics surface or a PdfSharp page. Both Draw
 * overloads follow the same path. They build ZXing encoder hints, and a value carrying ERR_FLAG is
 * shown as error text. Otherwise the value is checked with VerifyValue against the chosen code
 * set, encoded by ZXing's Code128Writer into a module array, and handed to Barcode1D.DrawLine. Any
 * exception raised along the way, from encoding or from the width check, is caught and shown
 * through DrawErr at (x, y).
 */
using System;
using System.Collections.Generic;
using ZXing;
using System.Drawing;
using BradeNex.Framework.Util;
using PdfSharp.Drawing;
using Console = System.Console;
using ZXing.OneD;

namespace Dalreza.BradenexBarcode
{
    /// <summary>
    /// Implements Bar code of Code 128
    /// </summary>
	public class Code128 : Barcode1D
    {

        /// <summary>
        /// 绘制条码码图形
        /// </summary>
        /// <param name="g">当前绘图面板</param>
        /// <param name="value">待绘制内容</param>
        /// <param name="type">A:ASCII码，不支持小写字母；B:ASCII码，包括数字，字母，标点符号等；C:纯数字，HRI文字个数必须为偶数。 默认为AUTO，即根据待绘制内容自动分配码的类型为A,B,C</param>
        /// <param name="x">从(x,y)点开始绘制，坐标原点(0,0)为当前绘图面板左上角</param>
        /// <param name="y">从(x,y)点开始绘制，坐标原点(0,0)为当前绘图面板左上角</param>
        /// <param name="w">条码图形大小：槽m宽度</param>
        /// <param name="h">条码图形大小：槽m高度</param>
        /// <param name="colorLine">条码的线的颜色</param>
        /// <param name="colorSpace">条码的空白颜色</param>
        /// <param name="textAlign">HRI文字的对齐方式：right,left与center三种方式，默认为center</param>
        /// <param name="minLineWidthPixel">固定宽度的极细线条的条宽（单位mil）</param>
        /// <param name="MF">为了保证图形绘制时足够清晰，图形绘制采用放大N（大于等于1）倍绘制，然后相对于放大前再缩小到1/N，从而获得清晰图形</param>
        /// <param name="meet">信息是否饱满编码</param>
        public static void Draw(Graphics g, String value, String type, bool isGS1, int x, int y, int w, int h, Color colorLine, Color colorSpace, String textAlign, int minLineWidthPixel, int MF, bool meet)
        {
            // GS1_FORMAT is always set from isGS1. FORCE_CODE_SET is added only when a specific
            // code set is named, so "AUTO" or an empty type leaves the choice to the encoder.
            IDictionary<EncodeHintType, Object> barCodeHint = new Dictionary<EncodeHintType, Object>()
            {
                { EncodeHintType.GS1_FORMAT, isGS1 },
            };
            if (!UtilString.Equals(type, "AUTO") && !UtilString.Equals(type, ""))
            {
                barCodeHint.Add(EncodeHintType.FORCE_CODE_SET, type);
            }

            try
            {
                // A value starting with ERR_FLAG is treated as a message: the text after the
                // prefix is drawn in place of a barcode.
                if (value.StartsWith(Barcode0D.ERR_FLAG))
                {
                    DrawErr(g, x, y, value.Substring(ERR_FLAG.Length));
                    return;
                }
                //参数验证
                string errMsg = VerifyValue(value, type);
                // VerifyValue returns an empty string when the value suits the code set, otherwise
                // the message to draw.
                if (UtilString.NotEmpty(errMsg))
                {
                    //Code128绘制前判断，待绘制内容合法性
                    DrawErr(g, x, y, errMsg);
                    return;
                }
                //使用ZXing中绘制一维码Writer来绘制编码后结果
                Code128Writer bcWriter = new Code128Writer();
                // encode returns one bool per module. DrawLine lays them out, and its GetLineWidth
                // throws when w is too narrow; that exception lands in the catch below.
                bool[] blackWhite = bcWriter.encode(value, barCodeHint);
                //画线部分
                DrawLine(g, blackWhite, x, y, w, h, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
            }
            catch (Exception e)
            {
                //绘制中异常处理
                DrawErr(g, x, y, e.Message);
            }
        }

        /// <summary>
        /// PdfSharp overload with the same steps; the extra dpi is only passed on to DrawLine.
        /// </summary>
        public static void Draw(XGraphics g, float dpi, String value, String type, bool isGS1, int x, int y, int w, int h, Color colorLine, Color colorSpace, String textAlign, int minLineWidthPixel, int MF, bool meet)
        {

            IDictionary<EncodeHintType, Object> barCodeHint = new Dictionary<EncodeHintType, Object>()
            {
                { EncodeHintType.GS1_FORMAT, isGS1 },
            };
            if (!UtilString.Equals(type, "AUTO") && !UtilString.Equals(type, ""))
            {
                barCodeHint.Add(EncodeHintType.FORCE_CODE_SET, type);
            }

            try
            {
                if (value.StartsWith(Barcode0D.ERR_FLAG))
                {
                    DrawErr(g, x, y, value.Substring(ERR_FLAG.Length));
                    return;
                }
                //参数验证
                string errMsg = VerifyValue(value, type);
                if (UtilString.NotEmpty(errMsg))
                {
                    //Code128绘制前判断，待绘制内容合法性
                    DrawErr(g, x, y, errMsg);
                    return;
                }
                //使用ZXing中绘制一维码Writer来绘制编码后结果
                Code128Writer bcWriter = new Code128Writer();
                // On this path a too-narrow box does not throw: DrawLine's XGraphics sizing writes
                // its own notice and returns.
                bool[] blackWhite = bcWriter.encode(value, barCodeHint);
                //画线部分
                DrawLine(g, dpi, blackWhite, x, y, w, h, colorLine, colorSpace, textAlign, minLineWidthPixel, MF, meet);
            }
            catch (Exception e)
            {
                //绘制中异常处理
                DrawErr(g, x, y, e.Message);
            }
        }

        #region private

        /// <summary>
        /// 按代码集验证待绘制内容，合法时返回空字符串
        /// </summary>
        private static string VerifyValue(string value, string type)
        {
            // Code set A rejects lowercase letters, so "abc" fails here.
            if (UtilString.Equals(type, "A"))
            {
                if (UtilString.HasLowerLetter(value))
                {
                    return "代码集为A时，条码内容不支持小写字母，请检查。";
                }
            }
            else if (UtilString.Equals(type, "C"))
            {
                // Code set C packs two digits per symbol, hence digits only and an even count:
                // "12345" fails the length check and "123456" passes.
                if (!UtilString.IsNumber(value))
                {
                    return "代码集为C时，条码内容只支持数字，请检查。";
                }
                if (value.Length % 2 != 0)
                {
                    return "代码集为C时，数字字符数必须是偶数，请检查。";
                }
            }
            // Every code set, including B and A or C after their own checks, also faces the ASCII
            // test below. ñ is swapped for a space first, so values containing ñ get through it.
            value = value.Replace('ñ', ' ');
            if (!UtilString.IsAscii(value))
            {
                return "Code128码只支持ASCII字符，请检查。";
            }
            // The empty string tells the Draw methods the value is acceptable.
            return "";
        }

        #endregion private

    }

}
