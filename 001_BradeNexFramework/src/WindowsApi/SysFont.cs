/*
 * Lists installed font names in two ways and caches each list in a static field on first access.
 * ApiFonts creates an empty list and calls GetFonts, which takes a device context from a throwaway
 * bitmap and runs GDI's EnumFontFamiliesEx; its callback EnumFontEx adds each new full name.
 * NetFonts reads the family names from InstalledFontCollection. Fonts merges both: every NetFonts
 * name in order, then the ApiFonts names that are not @-prefixed and not yet present. The nested
 * LogFont, EnumLogFontEx and the byte- or int-sized enums mirror the native GDI structures field
 * for field, so their field order and sizes must stay as declared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Serilog;

namespace BradeNex.Framework.WindowsApi
{
    /// <summary>
    /// GDI32包装：枚举系统字体
    /// </summary>
    public static class SysFont
    {
        /// <summary>Windows API 中定义的常量 LF_FACESIZE.</summary>
        private const Int32 LF_FACESIZE = 32;

        /// <summary>此成员未赋值，请直接访问属性 ApiFonts</summary>
        private static List<string> apiFonts = null;

        /// <summary>此成员未赋值，请直接访问属性 NetFonts</summary>
        private static List<string> netFonts = null;

        /// <summary>此成员未赋值，请直接访问属性 Fonts</summary>
        private static List<string> fonts = null;

        /// <summary>
        /// 传递与硬件无关的设备 DC 和字符集的逻辑字体信息。LogFont 用于 EnumFontFamiliesEx 函数。
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        class LogFont
        {
            /// <summary>字符高度。</summary>
            public Int32 lfHeight;

            /// <summary>平均字符宽度;文本元素宽度的标准偏差大于零。</summary>
            public Int32 lfWidth;

            /// <summary>文本的倾角，以十分之一度为单位。<p>
            /// 转义和方向必须指定相同的角度。
            /// </p></summary>
            public Int32 lfEscapement;

            /// <summary>文本元素基线的倾角，以十分之一度为单位。<p>
            /// 转义和方向必须指定相同的角度。
            /// </p></summary>
            public Int32 lfOrientation;

            /// <summary>字符笔划的重量，范围从0到1000.<p>
            /// 如果此值为零，将使用默认权重.
            /// </p></summary>
            public FontWeight lfWeight;

            /// <summary>斜体属性的声明。如果这个成员是真的，字体就是斜体。</summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool lfItalic;

            /// <summary>一个下划线属性的声明。如果该成员是真的，字体显示下划线字母。</summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool lfUnderline;

            /// <summary>这个成员如果为true，它指定一个字体出脱。</summary>
            [MarshalAs(UnmanagedType.U1)]
            public bool lfStrikeOut;

            /// <summary>字体的字符集。以下值已被预定义:<p>
            /// ANSI_CHARSET <br />
            /// DEFAULT_CHARSET<br />
            /// SYMBOL_CHARSET<br />
            /// SHIFTJIS_CHARSET<br />
            /// HANGEUL_CHARSET<br />
            /// HANGUL_CHARSET<br />
            /// GB2312_CHARSET<br />
            /// CHINESEBIG5_CHARSET<br />
            /// OEM_CHARSET<br />
            /// JOHAB_CHARSET<br />
            /// HEBREW_CHARSET<br />
            /// ARABIC_CHARSET<br />
            /// GREEK_CHARSET<br />
            /// TURKISH_CHARSET<br />
            /// VIETNAMESE_CHARSET<br />
            /// THAI_CHARSET<br />
            /// EASTEUROPE_CHARSET<br />
            /// RUSSIAN_CHARSET<br />
            /// MAC_CHARSET<br />
            /// BALTIC_CHARSET<br />
            /// </p></summary>
            public FontCharSet lfCharSet;

            /// <summary>必需的输出精度。输出精度定义了输出必须满足的匹配输出字体的字符高度、宽度、字符方向、转义、间距和字体类型的方式。</summary>
            public FontPrecision lfOutPrecision;

            /// <summary>所需的剪切精度。剪切精度定义了如何剪切部分在剪切区域之外的比特位")。</summary>
            public FontClipPrecision lfClipPrecision;

            /// <summary>输出质量。输出质量定义了GDI试图将逻辑属性与物理字体中找到的属性相匹配时必须执行的精度。</summary>
            public FontQuality lfQuality;

            /// <summary>文本的字符间距和字体族。要解释这些成员，请使用bitwise操作“|')指定字段的前4位指定字距调整方法。第4到8位指定字体族。注意，第4位为零。</summary>
            public FontPitchAndFamily lfPitchAndFamily;

            /// <summary>字体名。输入一个typeface名称，该名称的长度不能超过LF_FACESIZE。</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
            public string lfFaceName;
        }

        /// <summary>
        /// 由EnumFontFamiliesEx函数的回调函数实现，该函数对由该函数检索到的有关每个逻辑字体的数据进行操作。 枚举完成之前，将继续使用逻辑字体信息来调用回调函数。
        /// </summary>
        /// <param name="lpelfe">结构。成员包含关于逻辑字体的数据</param>
        /// <param name="lpntme">
        /// 结构。成员包括关于物理字体的数据。
        /// 如果字体资源的类型为TRUETYPE_FONTTYPE，则指向的结构为NEWTEXTMETRICEX类型。
        /// </param>
        /// <param name="FontType">
        /// <para>一个或多个以下值的位运算组合，表示要登记的字体类型：</para>
        /// <para>DEVICE_FONTTYPE TRUETYPE_FONTTYPE RASTER_FONTTYPE</para>
        /// </param>
        /// <param name="lParam">传递给EnumFontFamiliesEx函数的32位应用程序定义的数据。</param>
        /// <returns>如果佛在列出枚举到所有的字体前，应返回非零(继续枚举)；否则返回零(停止枚举)。</returns>
        private delegate int EnumFontExDelegate(
            ref EnumLogFontEx lpelfe, IntPtr lpntme, int FontType, int lParam);

        /// <summary>定义该字体的类型.</summary>
        private enum FontCharSet : byte
        {
            /// <summary>ANSI字符集.</summary>
            ANSI_CHARSET = 0,

            /// <summary>默认字体.</summary>
            DEFAULT_CHARSET = 1,

            /// <summary>Symbole字体.</summary>
            SYMBOL_CHARSET = 2,

            /// <summary>
            /// Values without summaries are the GDI constants of the same names. The byte base type
            /// matches the one-byte lfCharSet field. GetFonts only ever sets DEFAULT_CHARSET.
            /// </summary>
            SHIFTJIS_CHARSET = 128,

            HANGEUL_CHARSET = 129,

            /// <summary>
            /// Shares 129 with HANGEUL_CHARSET. C# permits the alias, and turning 129 back into a
            /// name may yield either one.
            /// </summary>
            HANGUL_CHARSET = 129,

            /// <summary>简体中文字体.</summary>
            GB2312_CHARSET = 134,

            CHINESEBIG5_CHARSET = 136,

            OEM_CHARSET = 255,

            JOHAB_CHARSET = 130,

            HEBREW_CHARSET = 177,

            ARABIC_CHARSET = 178,

            GREEK_CHARSET = 161,

            TURKISH_CHARSET = 162,

            VIETNAMESE_CHARSET = 163,

            THAI_CHARSET = 222,

            EASTEUROPE_CHARSET = 238,

            RUSSIAN_CHARSET = 204,

            MAC_CHARSET = 77,

            BALTIC_CHARSET = 186,
        }

        /// <summary>定义该字体的剪切精度。.</summary>
        private enum FontClipPrecision : byte
        {
            /// <summary>
            /// Values in the low four bits are alternative clip precisions, of which one is chosen.
            /// </summary>
            CLIP_DEFAULT_PRECIS = 0,

            CLIP_CHARACTER_PRECIS = 1,

            CLIP_STROKE_PRECIS = 2,

            /// <summary>
            /// CLIP_MASK picks out those low four bits: 0x12 &amp; CLIP_MASK gives 2, which is
            /// CLIP_STROKE_PRECIS, and leaves CLIP_LH_ANGLES in the high bits.
            /// </summary>
            CLIP_MASK = 0xf,

            /// <summary>
            /// The flags from here on are single bits in the upper four bits (0x10, 0x20, 0x40,
            /// 0x80) and can be combined with one low-nibble precision.
            /// </summary>
            CLIP_LH_ANGLES = 1 << 4,

            CLIP_TT_ALWAYS = 2 << 4,

            CLIP_DFA_DISABLE = 4 << 4,

            CLIP_EMBEDDED = 8 << 4
        }

        /// <summary>定义字符宽度和字符族.</summary>
        [FlagsAttribute]
        private enum FontPitchAndFamily : byte
        {
            /// <summary>
            /// Pitch takes the low bits and family takes the upper four bits, and the two are
            /// joined with |: VARIABLE_PITCH | FF_SWISS = 2 | 0x20 = 34.
            /// </summary>
            DEFAULT_PITCH = 0,

            FIXED_PITCH = 1,

            VARIABLE_PITCH = 2,

            /// <summary>
            /// Equal to 0, like DEFAULT_PITCH. HasFlag on a zero value is always true, so this
            /// value cannot be tested that way.
            /// </summary>
            FF_DONTCARE = 0 << 4,

            FF_ROMAN = 1 << 4,

            FF_SWISS = 2 << 4,

            /// <summary>
            /// Family values are numbers shifted by 4, not single bits. FF_MODERN (0x30) contains
            /// the bits of both FF_ROMAN and FF_SWISS, so a family must be compared after masking
            /// the high bits rather than with HasFlag.
            /// </summary>
            FF_MODERN = 3 << 4,

            FF_SCRIPT = 4 << 4,

            FF_DECORATIVE = 5 << 4
        }

        /// <summary>定义有关所请求的字体信息的输出精度.</summary>
        private enum FontPrecision : byte
        {
            /// <summary>
            /// Sequential choices from 0 to 10; one value is used at a time, and they are not
            /// flags.
            /// </summary>
            OUT_DEFAULT_PRECIS = 0,

            OUT_STRING_PRECIS = 1,

            OUT_CHARACTER_PRECIS = 2,

            OUT_STROKE_PRECIS = 3,

            OUT_TT_PRECIS = 4,

            OUT_DEVICE_PRECIS = 5,

            OUT_RASTER_PRECIS = 6,

            OUT_TT_ONLY_PRECIS = 7,

            OUT_OUTLINE_PRECIS = 8,

            OUT_SCREEN_OUTLINE_PRECIS = 9,

            OUT_PS_ONLY_PRECIS = 10
        }

        /// <summary>定义实际的字型输出与所需的字型属性有多匹配。.</summary>
        private enum FontQuality : byte
        {
            /// <summary>
            /// Alternatives from 0 to 6; one value is used per font, and they are not flags.
            /// </summary>
            DEFAULT_QUALITY = 0,

            DRAFT_QUALITY = 1,

            PROOF_QUALITY = 2,

            NONANTIALIASED_QUALITY = 3,

            ANTIALIASED_QUALITY = 4,

            CLEARTYPE_QUALITY = 5,

            CLEARTYPE_NATURAL_QUALITY = 6
        }

        /// <summary>定义字体笔划的粗度.</summary>
        private enum FontWeight
        {
            /// <summary>
            /// Unlike the byte enums above, this one is int-sized because lfWeight is a 32-bit
            /// field. The named weights step by 100 from 100 to 900.
            /// </summary>
            FW_DONTCARE = 0,

            FW_THIN = 100,

            FW_EXTRALIGHT = 200,

            FW_LIGHT = 300,

            FW_NORMAL = 400,

            FW_MEDIUM = 500,

            FW_SEMIBOLD = 600,

            FW_BOLD = 700,

            FW_EXTRABOLD = 800,

            FW_HEAVY = 900,
        }

        /// <summary>
        /// 传递与硬件无关的设备 DC 和字符集的逻辑字体信息。EnumLogFontEx用于ENUMFONT家庭ESEX函数。
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct EnumLogFontEx
        {
            /// <summary>字符定义.</summary>
            public LogFont elfLogFont;

            /// <summary>指定字体的唯一名称。对于TrueType字体，此名称与LogFont结构的lfFaceName成员中的名称相同。</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE * 2)]
            public string elfFullName;

            /// <summary>指定字体的样式，例如粗体斜体。对于TrueType字体，此成员的值为NULL。</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
            public string elfStyle;

            /// <summary>脚本表示字体包含的特定代码页。此成员不用于TrueType字体.</summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = LF_FACESIZE)]
            public string elfScript;
        }

        /// <summary>
        /// 枚举设备上与指定逻辑字体信息匹配的所有字体。
        /// </summary>
        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        static extern int EnumFontFamiliesEx(IntPtr hDC, [In, MarshalAs(UnmanagedType.LPStruct)] LogFont logFont,
            EnumFontExDelegate enumFontExCallback, IntPtr lParam, uint dwFlags);

        /// <summary>
        /// 获取系统提供的字体.
        /// </summary>
        public static List<string> ApiFonts
        {
            get
            {
                // The list is assigned before GetFonts because the callback adds to apiFonts
                // directly. A failed enumeration therefore leaves an empty or partial list that is
                // cached and not retried.
                if (apiFonts == null)
                {
                    apiFonts = new List<string>();

                    GetFonts();
                }

                return apiFonts;
            }
        }

        /// <summary>获取字体</summary>
        private static void GetFonts()
        {
            try
            {
                // The bitmap exists only to provide a Graphics from which a device context can be
                // taken.
                Bitmap bt = new Bitmap(10, 10);
                Graphics graphics = Graphics.FromImage(bt);
                // While the HDC is held, the Graphics cannot be used for drawing, so it is
                // released in the finally below before disposal.
                IntPtr nparam = graphics.GetHdc();
                LogFont lf = new LogFont();
                // With DEFAULT_CHARSET and no face name, GDI enumerates every family in every
                // character set. A family can therefore be reported once per charset, and
                // EnumFontEx drops the repeats.
                lf.lfCharSet = FontCharSet.DEFAULT_CHARSET;
                // 枚举字体
                try
                {
                    // The callback is called synchronously for each font before this call returns.
                    // lParam is unused, and dwFlags must be 0.
                    EnumFontFamiliesEx(nparam, lf, EnumFontEx, IntPtr.Zero, 0);
                }
                finally
                {
                    // 没有 gdi32 时（Mono）也归还 HDC，否则 Graphics 终结时出错并结束程序
                    graphics.ReleaseHdc(nparam);
                }

                graphics.Dispose();
                bt.Dispose();
            }
            catch (Exception e)
            {
                // On failure the caller still gets whatever names were added before the error.
                Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// 枚举字体
        /// </summary>
        static int EnumFontEx(ref EnumLogFontEx lpelfe, IntPtr lpntme, int FontType, int lParam)
        {
            // This takes the full name, not elfLogFont.lfFaceName. The marshaller reads it from a
            // fixed buffer of twice LF_FACESIZE characters.
            string name = lpelfe.elfFullName;

            // List.Contains is a linear, case-sensitive scan. The first spelling of a name wins,
            // and the order follows GDI's enumeration.
            if (!apiFonts.Contains(name)) apiFonts.Add(name);

            // A nonzero return asks GDI to continue; returning 0 would stop after the first font.
            return 1;
        }

        /// <summary>
        /// .NET 提供的字体.
        /// </summary>
        public static List<string> NetFonts
        {
            get
            {
                if (netFonts == null)
                {
                    netFonts = new List<string>();

                    // Each family name is added as reported, with no filtering or deduplication
                    // here.
                    InstalledFontCollection col = new InstalledFontCollection();
                    foreach (FontFamily font in col.Families)
                    {
                        netFonts.Add(font.Name);
                    }
                }

                return netFonts;
            }
        }

        /// <summary>
        /// 获取系统所有的字体。.NET和Api提供的字体不能相互替代。
        /// </summary>
        public static List<string> Fonts
        {
            get
            {
                if (fonts == null)
                {
                    // The NetFonts names come first and keep their order; API names are appended
                    // only when new.
                    fonts = new List<string>();

                    string font;
                    for (int i = 0; i < NetFonts.Count; i++)
                    {
                        font = NetFonts[i];
                        fonts.Add(font);
                    }

                    for (int i = 0; i < ApiFonts.Count; i++)
                    {
                        font = ApiFonts[i];
                        // Names starting with @ are the vertical-writing variants that GDI reports
                        // for some fonts.
                        if (font.StartsWith("@"))
                        {
                            continue;
                        }

                        // The comparison is exact, so a GDI full name that differs in any way from
                        // the .NET family name appears as a separate entry.
                        if (fonts.Contains(font))
                        {
                            continue;
                        }

                        fonts.Add(font);
                    }
                }

                return fonts;
            }
        }
    }
}
