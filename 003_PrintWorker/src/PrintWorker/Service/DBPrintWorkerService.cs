/*
 * Stores, looks up, lists and deletes label templates in the label table of the PrintWorker SQLite
 * database. Rows are keyed by a pk that TempletBase.GetLabelKey builds from code and mdate. Reads
 * use a code-only lookup when mdate is empty and an exact-key lookup otherwise. Writes and deletes
 * also evict the matching keys from TempletPool, so a pooled template is read again from the
 * database after its row changes.
 */
using System;
using System.Collections.Generic;
using BradeNex.Framework.Data;
using BradeNex.Framework.Ex;
using BradeNex.Framework.Util;
using PrintWorker.Config;

namespace PrintWorker.Service {
    public static class DBPrintWorkerService {
        /// <summary>
        /// Returns the stored content. With an empty mdate, the code alone must match exactly one
        /// row, and zero or several matches throw. With an mdate, the row is found by the composed
        /// key, and a missing row throws.
        /// </summary>
        public static string GetTemplet(string code, string mdate) {
            int count;
            string sql;
            string content;
            // This key is used only by the mdate branch; the empty-mdate branch replaces it with
            // the pk actually stored for the code.
            var key = Templet.TempletBase.GetLabelKey(code, mdate);
            SqlParameters sqlParameters;
            if (UtilString.IsEmpty(mdate)) {
                sql = "SELECT COUNT(1) FROM label WHERE code = @code";
                sqlParameters = new SqlParameters() {
                    {"code", code}
                };
                count = UtilSqlite.getInt(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
                if (count == 1) {
                    // Reuses the code parameters from the count query. The stored pk then drives
                    // the content lookup, so the result does not depend on how GetLabelKey handles
                    // an empty mdate.
                    key = UtilSqlite.getString(ProjectConfig.DB_PrintWorker, "SELECT pk FROM label WHERE code = @code", sqlParameters);
                    sql = "SELECT content FROM label WHERE pk = @key";
                    sqlParameters = new SqlParameters() {
                        {"key", key}
                    };
                    content = UtilSqlite.getString(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
                } else if (count > 1) {
                    throw new Exception("Template is not unique");
                } else {
                    throw new Exception("Template does not exist");
                }
            } else {
                sql = "SELECT COUNT(1) FROM label WHERE pk = @key";
                sqlParameters = new SqlParameters() {
                    {"key", key}
                };
                count = UtilSqlite.getInt(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
                if (count == 1) {
                    sql = "SELECT content FROM label WHERE pk = @key";
                    sqlParameters = new SqlParameters() {
                        {"key", key}
                    };
                    content = UtilSqlite.getString(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
                } else {
                    throw new Exception("Template does not exist");
                }
            }
            return content;
        }

        /// <summary>
        /// Returns code and mdate of stored templates, one dictionary per row via
        /// UtilDataTable.ToJson. A non-empty code filters to that code, with its versions ordered
        /// by mdate; an empty code returns every row ordered by mdate only.
        /// </summary>
        public static List<Dictionary<string, string>> GetTempletList(string code) {
            string sql;
            SqlParameters sqlParameters;
            System.Data.DataTable data;
            if (UtilString.NotEmpty(code)) {
                sql = "SELECT code, mdate FROM label WHERE code = @code ORDER BY code, mdate";
                sqlParameters = new SqlParameters() {
                    {"code", code}
                };
                data = UtilSqlite.GetDataTable(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
            }
            else {
                sql = "SELECT code, mdate FROM label ORDER BY mdate";
                data = UtilSqlite.GetDataTable(ProjectConfig.DB_PrintWorker, sql, null);
            }
            return UtilDataTable.ToJson(data);
        }

        /// <summary>
        /// Inserts when no row has the key; otherwise updates content and both extra templates in
        /// place, leaving code and mdate unchanged because they make up the key. The optional
        /// templates default to empty strings. Either statement must affect exactly one row or a
        /// CommonException is thrown, so the pool entry is evicted only after a successful write.
        /// </summary>
        public static void CacheTemplet(string code, string mdate, string content, string outputTemplet = "", string detectTemplet = "") {
            int count;
            string sql;
            var key = Templet.TempletBase.GetLabelKey(code, mdate);
            {
                sql = "SELECT COUNT(1) FROM label WHERE pk = @key";
                var countParameters = new SqlParameters() {
                    {"key", key}
                };
                count = UtilSqlite.getInt(ProjectConfig.DB_PrintWorker, sql, countParameters);
            }
            if (count == 0) {
                sql = "INSERT INTO label (pk, code, mdate, content, output_templet, detect_templet) VALUES (@key, @code, @mdate, @content, @outputTemplet, @detectTemplet)";
                var sqlParameters = new SqlParameters() {
                    {"key", key},
                    {"code", code},
                    {"mdate", mdate},
                    {"content", content},
                    {"outputTemplet", outputTemplet},
                    {"detectTemplet", detectTemplet}
                };
                count = UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
                if (count != 1) {
                    throw new CommonException("保存标签模板失败。");
                }
            }
            else {
                sql = "UPDATE label SET content = @content, output_templet = @outputTemplet, detect_templet = @detectTemplet WHERE pk = @key";
                var sqlParameters = new SqlParameters() {
                    {"content", content},
                    {"outputTemplet", outputTemplet},
                    {"detectTemplet", detectTemplet},
                    {"key", key},
                };
                count = UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
                if (count != 1) {
                    throw new CommonException("更新标签模板失败。");
                }
            }
            //数据有变化，需要清理缓存
            Templet.TempletPool.RemoveTemplet(key);
        }

        /// <summary>
        /// Returns the number of rows removed, which is 0 when nothing matched. An empty mdate
        /// removes every version of the code; otherwise only the row with the composed key is
        /// removed.
        /// </summary>
        public static int DeleteTemplet(string code, string mdate) {
            int count;
            string sql;
            var key = Templet.TempletBase.GetLabelKey(code, mdate);
            Templet.TempletPool.RemoveTemplet(key);
            SqlParameters sqlParameters;
            if (UtilString.IsEmpty(mdate)) {
                // Evicts each version's pool key before the DELETE, because afterwards the mdates
                // for this code can no longer be listed. For example, a code with three dated
                // versions evicts three rebuilt keys in addition to the one evicted above.
                foreach (var t in GetTempletList(code)) Templet.TempletPool.RemoveTemplet(Templet.TempletBase.GetLabelKey(code, t["mdate"]));
                sql = "DELETE FROM label WHERE code = @code";
                sqlParameters = new SqlParameters() {
                        {"code", code}
                    };
                count = UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
            } else {
                sql = "DELETE FROM label WHERE pk = @key";
                sqlParameters = new SqlParameters() {
                        {"key", key}
                    };
                count = UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, sql, sqlParameters);
            }
            return count;
        }
    }
}
