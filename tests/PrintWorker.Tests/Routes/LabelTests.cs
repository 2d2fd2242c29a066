/*
 * Checks the /Label routes that cache label templates in the program's SQLite database under
 * code@mdate, read them back with or without mdate, list their versions and delete one or all of
 * them. It also checks the error texts for a missing code and for content that is not a template.
 * Calls go through CommonTests.Call inside an App.
 */
using System.Linq;
using System.Text.Json;
using BradeNex.Framework.Data;
using BradeNex.Framework.Misc;
using PrintWorker.Config;
using Xunit;
using static PrintWorker.Tests.Routes.CommonTests;

namespace PrintWorker.Tests.Routes
{
    /// <summary>The label templates kept in the program's SQLite database (/Label/*).</summary>
    public class LabelTests
    {
        /// <summary>
        /// A minimal template with one field named by the caller. The remark of 1000 dashes makes
        /// the content long, unlike the {} that CacheTemplet refuses.
        /// </summary>
        internal static string Content(string field) => JsonSerializer.Serialize(new
        {
            paper = new { width = 60, height = 40, pageWidth = 60, pageHeight = 40 },
            fields = new System.Collections.Generic.Dictionary<string, object> { { field, new { name = field, type = "string" } } },
            elements = new object[0],
            remark = new string('-', 1000)
        });

        [Fact]
        public void TempletsAreCachedReadListedAndDeleted() => InProgram.Run(this, () =>
        {
            using (new App())
            {
                string L1 = "L" + System.Guid.NewGuid().ToString("N");
                Assert.True(Call("/Label/CacheTemplet", new { code = L1, mdate = "2024", content = Content("sn"), outputTemplet = "o", detectTemplet = "d" }).GetBool("ok"));
                // The row's pk joins code and mdate with @, and output_templet holds the value
                // given, read straight from the database.
                Assert.Equal("o", UtilSqlite.getString(ProjectConfig.DB_PrintWorker, "SELECT output_templet FROM label WHERE pk = @pk", new SqlParameters { { "pk", L1 + "@2024" } }));
                Assert.Equal(Content("sn"), Call("/Label/GetTemplet", new { code = L1, mdate = "2024" }).GetString("content"));
                Assert.Equal(Content("sn"), Call("/Label/GetTemplet", new { code = L1 }).GetString("content")); // the only version
                Assert.True(Call("/Label/GetFieldList", new { code = L1, mdate = "2024" }).GetHashMap("fields").ContainsKey("sn"));

                // A new content replaces the cached one and the template the pool holds.
                Call("/Label/CacheTemplet", new { code = L1, mdate = "2024", content = Content("batch") });
                // The field list now shows batch, so it is built from the new content.
                Assert.True(Call("/Label/GetFieldList", new { code = L1, mdate = "2024" }).GetHashMap("fields").ContainsKey("batch"));
                Call("/Label/CacheTemplet", new { code = L1, mdate = "2025", content = Content("batch") });
                // With two versions, a lookup without mdate is an error saying not unique rather
                // than a pick of either.
                Assert.Contains("not unique", Call("/Label/GetTemplet", new { code = L1 }).GetString("error"));

                // Versions are listed in ascending mdate order.
                Assert.Equal("2024,2025", string.Join(",", Call("/Label/GetTempletList", new { code = L1 }).GetArrayList("list").Cast<JsonElement>().Select(t => t.GetProperty("mdate").GetString())));
                Assert.Equal(1, Call("/Label/DeleteTemplet", new { code = L1, mdate = "2024" }).GetInt("result"));
                Assert.True(Call("/Label/GetFieldList", new { code = L1, mdate = "2025" }).GetBool("ok"));
                // The result is 1 because one version was left.
                Assert.Equal(1, Call("/Label/DeleteTemplet", new { code = L1 }).GetInt("result")); // every version
                Assert.Empty(Call("/Label/GetTempletList", new { code = L1 }).GetArrayList("list"));
                // The default of true means the reply must carry ok as false, not leave it out.
                Assert.False(Call("/Label/GetFieldList", new { code = L1, mdate = "2025" }).GetBool("ok", true));
            }
        });

        [Fact]
        public void MissingCodeOrShortContentIsRefused() => InProgram.Run(this, () =>
        {
            using (new App())
            {
                HashMap noCode = Call("/Label/GetTemplet", new { mdate = "2024" });
                Assert.False(noCode.GetBool("ok", true));
                Assert.Equal("参数 code 不能为空。", noCode.GetString("error"));
                Assert.Equal("参数 content 的值不是模板文件的内容，请检查。", Call("/Label/CacheTemplet", new { code = "L2", content = "{}" }).GetString("error"));
                // The refused content stored nothing under L2.
                Assert.Empty(Call("/Label/GetTempletList", new { code = "L2" }).GetArrayList("list"));
            }
        });
    }
}
