/*
 * Clears cached data when the print worker starts: WebView2 cache folders after a version change,
 * underscore-prefixed tables and task rows in the print worker's SQLite database, and temporary
 * job files. ClearCacheOnStart runs these steps in order inside one try block, so an exception in
 * an earlier step skips the later ones and is only logged. The public helpers for label images and
 * cached URL files run separately.
 */
using BradeNex.Framework.Data;
using BradeNex.Framework.Util;
using Microsoft.Data.Sqlite;
using PrintWorker.Config;
using PrintWorker.Job;
using System;
using System.Data;
using System.IO;

namespace PrintWorker.Service
{
    /// <summary>
    /// 缓存数据服务
    /// </summary>
    static class CacheService
    {
        /// <summary>
        /// 打印器启动时清除缓存数据
        /// </summary>
        public static void ClearCacheOnStart()
        {
            try
            {
                ClearWebView2();
                ClearDB();
                ClearTempFile();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// 清理WebView2缓存数据
        /// </summary>
        static void ClearWebView2()
        {
            string version = ProjectConfig.GetIniValue("version", "", false);
            // The folders are deleted only when the stored ini version differs from the current
            // VERSION, so this work happens once per version change.
            if (UtilString.Equals(version, ProjectConfig.VERSION))
                return;

            // Subfolders come before their parent EBWebView, and the existence check skips any
            // folder that is already gone.
            string[] arrFolder = new string[]{
                "Dalreza.exe.WebView2\\EBWebView\\Default\\Cache",
                "Dalreza.exe.WebView2\\EBWebView\\Default\\Code Cache",
                "Dalreza.exe.WebView2\\EBWebView"
            };

            for (int i = 0; i < arrFolder.Length; i++)
            {
                string path = UtilFile.Combine(ProjectConfig.AppPath, arrFolder[i]);
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            // The version is saved only after every delete succeeds, so a delete that throws
            // leaves the old value and the next start tries again.
            ProjectConfig.SetIniValue("version", ProjectConfig.VERSION);
        }

        /// <summary>
        /// 清理DB
        /// </summary>
        static void ClearDB()
        {
            SqliteConnection conn = UtilSqlite.GetConnection(ProjectConfig.DB_PrintWorker);
            ClearTempTable(conn);
            ClearTaskData(conn);
        }

        /// <summary>
        /// 清理临时表
        /// </summary>
        /// <param name="conn"></param>
        static void ClearTempTable(SqliteConnection conn)
        {
            string sql = "SELECT name FROM sqlite_master WHERE type = 'table'";
            DataTable dt = UtilSqlite.GetDataTable(conn, sql);
            string tableName;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                tableName = (string)dt.Rows[i]["name"];
                // Tables whose names begin with an underscore are treated as temporary and
                // dropped.
                if (tableName.StartsWith("_"))
                {
                    // Embedded double quotes are doubled for SQL quoting, so a table named _a"b
                    // becomes "_a""b".
                    sql = "DROP TABLE \"" + tableName.Replace("\"", "\"\"") + "\"";
                    UtilSqlite.Execute(conn, sql);
                }
            }
        }

        /// <summary>
        /// 清理打印任务数据
        /// </summary>
        static void ClearTaskData(SqliteConnection conn)
        {
            int rt;
            string sql = "SELECT COUNT(1) FROM task";
            rt = UtilSqlite.getInt(conn, sql);
            // An empty task table skips both the delete and the VACUUM.
            if (rt == 0) return;

            sql = "DELETE FROM task";
            // Execute returns the number of deleted rows, which is then logged.
            rt = UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, sql);
            Log.Info("清理 " + rt.ToString() + "条 打印历史记录。");

            // VACUUM rebuilds the database file to reclaim the space freed by the delete.
            sql = "VACUUM";
            UtilSqlite.Execute(ProjectConfig.DB_PrintWorker, sql);
        }

        /// <summary>
        /// 清理临时文件
        /// </summary>
        static void ClearTempFile()
        {
            //清理job中bt的临时文件
            ClearJobBTData();
        }

        /// <summary>
        /// 清理job中bt的临时文件
        /// </summary>
        static void ClearJobBTData()
        {
            UtilFile.DeleteFiles(JobPoolBT.JobRootPath, "", true);
        }

        /// <summary>
        /// 清理DLabelTemplet服务方式的相关缓存
        /// </summary>
        public static void ClearDLabelTempletImageCache()
        {
            string path = ProjectConfig.LabelImagePath;
            string pattern = "";
            // Errors here are caught and logged locally, unlike the start-up cleanup.
            try
            {
                UtilFile.DeleteFiles(path, pattern, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public static void ClearCachedUrlFile()
        {
            UtilUrl.ClearCachedUrlFile();
        }
    }
}
