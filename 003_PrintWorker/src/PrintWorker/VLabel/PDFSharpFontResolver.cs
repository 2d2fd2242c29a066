/*
 * Implements PdfSharp's IFontResolver. ResolveTypeface maps a family name to a face name, and
 * GetFont turns that face name back into font file bytes using the same table. On Windows the
 * table starts with two files bundled under the application's data\font folder. The first resolve
 * appends every .ttf in the Windows fonts folder, keyed by its GDI+ family name. On other
 * platforms a fixed table under /usr/share/fonts is used. A family found in neither table goes to
 * PlatformFontResolver, and then to "Arial".
 */
using PdfSharp.Fonts;
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PrintWorker.VLabel
{
    class PDFSharpFontResolver : IFontResolver
    {
        //windows环境
        private string[,] fontMapWindows = new string[,]
        {
            { "宋体", "simsun", "data\\font\\SimSun.ttf" },  //备份文件中非正式字体，用于兼容不存在系统字体的情况
            { "微软雅黑", "msyh", "data\\font\\msyh.ttf" }
        };

        //Linux环境
        private string[,] fontMapLinux = new string[,]
        {
            { "Arial", "arial", "truetype/dejavu/DejaVuSans.ttf" },      //Debian: fonts-dejavu-core
            { "宋体", "simsun", "truetype/droid/DroidSansFallbackFull.ttf" },      //Debian: fonts-droid-fallback（PDFsharp 不支持 .ttc）
            { "黑体", "simhei", "truetype/droid/DroidSansFallbackFull.ttf" },
            { "楷体", "simkai", "truetype/droid/DroidSansFallbackFull.ttf" }
        };



        /// <summary>
        /// Set after the first scan. Later calls skip it, but only for calls on this same resolver
        /// instance.
        /// </summary>
        private bool fontMapWindowsLoaded = false;

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {

            //往fontMapWindows数组中加入用户所有字体对应关系。
            //如果windows系统，则使用fontMapWindows，否则使用fontMapLinux
            string[,] fontMapUser;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {

                // After the first call the dictionary is empty, so the table is copied onto itself
                // unchanged.
                Dictionary<string, string> fonts = fontMapWindowsLoaded ? new Dictionary<string, string>() : getFontFileList();


                // Length counts every cell of the 2-D array: 2 rows × 3 columns gives 6, so len is
                // 2.
                int len = fontMapWindows.Length / 3;
                fontMapUser = new string[len + fonts.Count, 3];

                for (int i = 0; i < fontMapWindows.Length / 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        fontMapUser[i, j] = fontMapWindows[i, j];
                    }
                }

                // Scanned fonts are appended after the built-in rows. Because lookup takes the
                // first match, a built-in family name wins over a scanned one with the same name.
                foreach (string key in fonts.Keys)
                {
                    fontMapUser[len, 0] = key;
                    // The face name is the file name minus its four-character extension, so
                    // "arial.ttf" becomes "arial".
                    fontMapUser[len, 1] = fonts[key].Substring(0, (fonts[key]).Length - 4);
                    fontMapUser[len, 2] = fonts[key];
                    len++;
                }
                fontMapWindows = fontMapUser;
                fontMapWindowsLoaded = true;
            }
            else
            {
                fontMapUser = fontMapLinux;
            }

            //遍历所有解析器中注册的字体集合，如果包含这个字体，则调用
            for (int i = 0; i < fontMapUser.GetLength(0); i++)
            {
                // The family comparison ignores case, and the first matching row wins.
                if (familyName.Equals(fontMapUser[i, 0], StringComparison.OrdinalIgnoreCase))
                {
                    return new FontResolverInfo(fontMapUser[i, 1]);
                }
            }

            //能走到这步，应该是没有解析器中找到字体
            //使用PlatformFontResolver尝试解析
            var fontRes = PlatformFontResolver.ResolveTypeface(familyName, isBold, isItalic);
            if (fontRes != null)
                return fontRes;
            // On Linux, "Arial" matches the "arial" row, which points to DejaVuSans. On Windows it
            // matches a scanned arial.ttf if one was found; otherwise GetFont's fallback reads
            // arial.ttf directly.
            return new FontResolverInfo("Arial");
        }

        public byte[] GetFont(string faceName)
        {
            string[,] fontMap;
            string fontpath = "";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                fontMap = fontMapWindows;
                fontpath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Fonts\\";
            }
            else
            {
                fontMap = fontMapLinux;
                fontpath = "/usr/share/fonts/";
            }

            //遍历字体文件，如果包含这个字体，则返回字体流
            for (int i = 0; i < fontMap.GetLength(0); i++)
            {
                if (faceName.Equals(fontMap[i, 1], StringComparison.OrdinalIgnoreCase))
                {
                    // Bundled files are read relative to the application path; every other entry
                    // is read relative to the platform fonts folder.
                    if ((fontMap[i, 2]).StartsWith("data\\"))
                    {
                        return File.ReadAllBytes(BradeNex.Framework.Util.UtilEnv.ApplicationPath + fontMap[i, 2]);
                    }
                    return File.ReadAllBytes(fontpath + fontMap[i, 2]);
                }
            }

            //如果本地字体文件没有这个字体，则全部使用arial.ttf
            return File.ReadAllBytes(fontpath + "arial.ttf");
        }

        /// <summary>
        /// Returns a map from family name to file name. Each file is loaded into its own
        /// PrivateFontCollection only to read its family name, and the first file found for a
        /// family is kept.
        /// </summary>
        public static Dictionary<string, string> getFontFileList()
        {
            Dictionary<string, string> fonts = new Dictionary<string, string>();

            string sFONTS_VAR = Environment.GetEnvironmentVariable("windir") + "\\fonts";
            DirectoryInfo dVarFONTS = new DirectoryInfo(sFONTS_VAR);
            foreach (FileInfo file in dVarFONTS.GetFiles("*.ttf"))
            {
                if (file.Exists)
                {

                    PrivateFontCollection myFonts = new PrivateFontCollection(); //创建字体集合对象
                    // The suffix test keeps only names ending exactly in ".ttf" or ".TTF". A file
                    // named, for example, "x.Ttf" is not loaded, has no family, and is skipped.
                    if (file.FullName.EndsWith(".ttf") || file.FullName.EndsWith(".TTF"))
                    {
                        myFonts.AddFontFile(file.FullName);
                    }

                    if (myFonts.Families.Length > 0 && !fonts.ContainsKey(myFonts.Families[0].Name))
                    {
                        fonts.Add(myFonts.Families[0].Name, file.Name);
                    }
                    myFonts.Dispose();
                }
            }

            return fonts;
        }
    }


}
