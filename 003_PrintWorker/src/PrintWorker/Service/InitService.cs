/*
 * Upgrades the SQLite schema at startup. InitDB loads the running executable as an assembly and
 * passes it, with a connection to ProjectConfig.DB_PrintWorker, to UtilDbScheme.UpgradeDatabase.
 * InitOnStart logs any exception instead of letting it escape.
 */
using BradeNex.Framework.Data;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Microsoft.Data.Sqlite;
using PrintWorker.Config;
using System;
using System.Windows.Forms;

namespace PrintWorker.Service
{
    static class InitService
    {

        public static void InitOnStart()
        {
            //初始化数据库
            try
            {
                InitDB();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }


        private static void InitDB()
        {
            System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(System.Windows.Forms.Application.ExecutablePath);

            //连接数据库
            SqliteConnection conn = UtilSqlite.GetConnection(ProjectConfig.DB_PrintWorker);

            UtilDbScheme.UpgradeDatabase(asm, conn);
        }
    }
}
