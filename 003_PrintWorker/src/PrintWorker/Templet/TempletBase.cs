/*
 * Base of all label templates; its fields mirror one row of the local SQLite label table.
 * GetLabelKey builds the row key from code and version. GetColumns maps fields to columns, and
 * subclasses add their own columns. Save replaces the row with that key by deleting it and then
 * inserting the current columns.
 */
using BradeNex.Framework.Data;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System.Linq;

namespace PrintWorker.Templet
{
    /// <summary>
    /// 标签模板：字段对应本地sqlite的label表，Key为表的pk
    /// </summary>
    public abstract class TempletBase
    {
        /// <summary>
        /// Fixed at construction; an empty key marks the template as temporary.
        /// </summary>
        public readonly string Key;
        public string Type;
        public string Code = "";
        public string MDate = "";
        /// <summary>
        /// Virtual so a subclass can derive other fields when content is assigned.
        /// </summary>
        public virtual string Content { get; set; } = "";
        public string OutputTemplet = "";
        public string DetectTemplet = "";
        public string Summary = "";
        public string remark = "";
        public float PaperWidth;
        public float PaperHeight;
        public float LabelWidth;
        public float LabelHeight;
        /// <summary>
        /// 临时模板（没有编码，不缓存）
        /// </summary>
        public bool FLAG_TEMP;

        protected TempletBase(string key)
        {
            Key = key;
            FLAG_TEMP = UtilString.IsEmpty(key);
        }

        /// <summary>
        /// 模板的主键：编码为空时为空（临时模板），版本为空时为编码本身
        /// </summary>
        public static string GetLabelKey(string code, string mdate)
        {
            if (UtilString.IsEmpty(code)) return "";
            // Code "A1" with version "v2" gives "A1@v2"; with no version the key is just "A1".
            return UtilString.IsEmpty(mdate) ? code : code + "@" + mdate;
        }

        /// <summary>
        /// label表的列与值
        /// </summary>
        protected virtual SqlParameters GetColumns()
        {
            // Null strings are stored as empty strings, so no text column is written as null.
            return new SqlParameters()
            {
                {"pk", Key ?? ""},
                {"code", Code ?? ""},
                {"mdate", MDate ?? ""},
                {"type", Type ?? ""},
                {"paper_width", PaperWidth},
                {"paper_height", PaperHeight},
                {"label_width", LabelWidth},
                {"label_height", LabelHeight},
                {"content", Content ?? ""},
                {"output_templet", OutputTemplet ?? ""},
                {"detect_templet", DetectTemplet ?? ""},
                {"summary", Summary ?? ""}
            };
        }

        /// <summary>
        /// 保存到本地sqlite（按pk替换）
        /// </summary>
        public void Save()
        {
            SqlParameters columns = GetColumns();
            // Locking on the TempletBase type serialises every Save in the process, so no other
            // Save can run between the delete and the insert.
            lock (typeof(TempletBase))
            {
                // Deleting first makes the insert act as a replace for the same pk.
                UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, "DELETE FROM label WHERE pk = @pk", new SqlParameters() { { "pk", Key ?? "" } });
                // The column list and parameter names both come from GetColumns, so columns added
                // by a subclass land in the same row.
                UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, "INSERT INTO label (" + string.Join(", ", columns.Keys)
                    + ") VALUES (" + string.Join(", ", columns.Keys.Select(k => "@" + k)) + ")", columns);
            }
        }
    }
}
