/*
 * Checks IniFile against a file in a fresh temp folder: a cached instance is read, changed and
 * saved, then a second instance reads the saved file back. A second test checks how UtilFile joins
 * paths and URLs.
 */
using System.IO;
using BradeNex.Framework.Util;
using Xunit;

namespace PrintWorker.Tests.Framework
{
    public class IniFileTests
    {
        [Fact]
        public void WritesAndReadsBackKeepingOtherLines()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fw_ini_" + Path.GetRandomFileName());
            string file = Path.Combine(dir, "config.ini");
            Directory.CreateDirectory(dir);
            File.WriteAllText(file, "; comment\nlang = en\n");
            try
            {
                IniFile ini = IniFile.GetIniFile(file);
                // GetIniFile hands out one instance per path.
                Assert.Same(ini, IniFile.GetIniFile(file));
                // Keys match without regard to case, and a missing key reads as an empty string.
                Assert.Equal("en", ini.getValue("LANG"));
                Assert.Equal("", ini.getValue("missing"));
                Assert.False(ini.ExistKey("missing"));

                ini.setValue("lang", "zh-CN");
                ini.addInIResItem(new IniResItem() { key = "url", value = "http://a/b?c=1" });
                ini.Save();

                // This is a new instance rather than one from GetIniFile, so the values come from
                // disk and not from the cached object.
                IniFile read = new IniFile(file, 1);
                Assert.Equal("zh-CN", read.getValue("lang"));
                Assert.Equal("http://a/b?c=1", read.getValue("url", "x"));
                Assert.StartsWith("; comment", File.ReadAllText(file));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CombineTreatsLeadingBackslashAsRelativeAndJoinsUrls()
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            // A leading backslash does not make the second part rooted, and backslashes become the
            // platform's separator.
            Assert.Equal("app" + sep + "config" + sep + "printer.ini", UtilFile.Combine("app", "\\config\\printer.ini"));
            Assert.Equal("http://host/img/a.png", UtilFile.Combine("http://host/img/", "a.png"));
            Assert.Equal(".svg", UtilFile.GetExtName("http://host/a.svg?v=1"));
        }
    }
}
