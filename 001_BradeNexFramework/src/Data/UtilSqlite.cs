/*
 * Static helpers around Microsoft.Data.Sqlite. They cover a per-name connection cache, table
 * maintenance (exists, drop, drop indexes, rename, copy by shared columns) and query and execute
 * wrappers. Every public overload leads into one private routine per kind of call (_getDataTable,
 * _getObject, _execute, _getIdByInsert). Each of these creates a command on the given connection
 * and binds each SqlParameters entry. Overloads that take a database name resolve it through
 * GetConnection first, so those connections stay open and are reused by later calls.
 */
using BradeNex.Framework.Util;
using Microsoft.Data.Sqlite;
using System;
using System.Collections;
using System.Data;
using System.Text;


namespace BradeNex.Framework.Data
{
    public static class UtilSqlite
    {


        #region Connection



        /// <summary>
        /// Opened connections keyed by the lower-cased database name. This class adds entries but
        /// never removes or closes them.
        /// </summary>
        private static readonly Hashtable htbConn = new Hashtable();
        public static SqliteConnection GetConnection(string dbName)
        {
            // Lower-casing the key makes "Data.db" and "data.db" share one connection, while the
            // connection string keeps the name as given.
            string key = dbName.ToLower();
            SqliteConnection conn;
            if (htbConn.ContainsKey(key))
            {
                conn = (SqliteConnection)htbConn[key];
            }
            else
            {
                // The name is used directly as the data source, so a relative path resolves
                // against the working directory. With the default open mode, SQLite creates the
                // file when it does not exist.
                conn = new SqliteConnection("Data Source=" + dbName);
                conn.Open();
                htbConn.Add(key, conn);
            }
            return conn;
        }

        #endregion


        #region Table

        /// <summary>
        /// 判断是否存在某表 
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool ExistTable(SqliteConnection conn, string tableName)
        {

            string sql;
            // COUNT(1) always yields exactly one row, so getInt returns 0 or 1 here, and only a
            // match gives true.
            sql = "SELECT COUNT(1) FROM sqlite_master WHERE tbl_name = @tableName AND type = 'table'";
            SqlParameters parameters = new SqlParameters { { "@tableName", tableName ?? "" } };
            if (getInt(conn, sql, parameters) == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断表是否存在，存在则删除
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static bool DropTable(SqliteConnection conn, string tableName)
        {
            string sql;
            sql = "SELECT COUNT(1) FROM sqlite_master WHERE tbl_name = @tableName AND type = 'table'";
            SqlParameters parameters = new SqlParameters { { "@tableName", tableName ?? "" } };
            if (getInt(conn, sql, parameters) == 1)
            {
                // The table name is spliced into the statement as text, because identifiers cannot
                // be bound as parameters.
                sql = $"DROP TABLE {tableName}";
                Execute(conn, sql);
            }
            // Returns whether the table is gone after the attempt, so a table that never existed
            // also gives true.
            return !ExistTable(conn, tableName);
        }


        public static void DropTableIndex(SqliteConnection conn, string tableName)
        {
            string sql;
            // Lists every index recorded for the table by name, including any that SQLite created
            // automatically for UNIQUE or PRIMARY KEY constraints.
            sql = "SELECT name FROM sqlite_master WHERE tbl_name = @tableName AND type = 'index'";
            SqlParameters parameters = new SqlParameters { { "@tableName", tableName ?? "" } };
            DataTable dataTable = GetDataTable(conn, sql, parameters);

            for (int i = 0; i < dataTable.Rows.Count; ++i)
            {
                sql = $"DROP INDEX " + dataTable.Rows[i]["name"].ToString();
                // Each drop is tried on its own, and a failure is logged rather than thrown. That
                // way an index SQLite refuses to drop, such as an automatic one, does not stop the
                // remaining drops.
                try
                {
                    Execute(conn, sql);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// 表重命名
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <param name="tableNew"></param>
        /// <returns></returns>
        public static bool RenameTable(SqliteConnection conn, string tableName, string tableNew)
        {
            string sql;

            // A failing ALTER throws from Execute before the existence check. Otherwise the result
            // is whether the new name now exists.
            sql = $"ALTER TABLE {tableName} RENAME TO {tableNew}";
            Execute(conn, sql);


            return ExistTable(conn, tableNew);
        }

        /// <summary>
        /// 通过列名将表tableFrom的所有数据复制到tableTo
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableFrom"></param>
        /// <param name="tableTo"></param>
        public static bool CopyDataBetweenTable(SqliteConnection conn, string tableFrom, string tableTo)
        {
            /*
             INSERT INTO A (ColA,ColB,ColC,Date) SELECT ColA,ColB,ColC,Date FROM B
             */

            int i;
            string sql;
            string columns;
            DataTable dataTableFrom;
            DataTable dataTableTo;
            StringBuilder sbColumns = new StringBuilder();

            // WHERE 1 = 0 returns no rows but still yields the column list, and the column list is
            // all that is needed from each table.
            sql = $"SELECT * FROM {tableFrom} WHERE 1 = 0";
            dataTableFrom = GetDataTable(conn, sql);
            sql = $"SELECT * FROM {tableTo} WHERE 1 = 0";
            dataTableTo = GetDataTable(conn, sql);

            for (int c = 0; c < dataTableFrom.Columns.Count; ++c)
            {
                // Keeps only the columns present in both tables, in tableFrom's order. For
                // example, From(a,b,c) and To(b,c,d) build ",b,c".
                if (dataTableTo.Columns.Contains(dataTableFrom.Columns[c].ColumnName))
                {
                    sbColumns.Append("," + dataTableFrom.Columns[c].ColumnName);
                }
            }


            if (sbColumns.Length > 0)
            {
                // Substring(1) drops the leading comma, turning ",b,c" into "b,c".
                columns = sbColumns.ToString().Substring(1);
            }
            else
            {
                // 没有相同列
                return true;
            }

            // Copies every row in one INSERT … SELECT, for example "INSERT INTO To(b,c) SELECT b,c
            // FROM From".
            sql = $"INSERT INTO {tableTo}({columns}) SELECT {columns} FROM {tableFrom}";
            i = Execute(conn, sql);

            // The count is 0 when the source is empty, so a completed copy returns true either
            // way. Errors surface as exceptions from Execute.
            return i >= 0;
        }


        #endregion

        


        #region CRUD

        public static DataTable GetDataTable(string dbName, string sql)
        {
            return _getDataTable(GetConnection(dbName), sql, null);
        }

        public static DataTable GetDataTable(string dbName, string sql, SqlParameters parameters)
        {
            return _getDataTable(GetConnection(dbName), sql, parameters);
        }

        public static DataTable GetDataTable(SqliteConnection conn, string sql)
        {
            return _getDataTable(conn, sql, null);
        }

        public static DataTable GetDataTable(SqliteConnection conn, string sql, SqlParameters parameters)
        {
            return _getDataTable(conn, sql, parameters);
        }

        /// <summary>
        /// Reads the whole result into memory. Columns take the reader's names and field types,
        /// then each row is copied value by value.
        /// </summary>
        private static DataTable _getDataTable(SqliteConnection conn, string sql, SqlParameters parameters)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;

            if (parameters != null)
            {
                foreach (string key in parameters.Keys)
                {
                    cmd.Parameters.AddWithValue(key, parameters[key]);
                }
            }
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                DataTable result = new DataTable();
                int count = reader.FieldCount;
                for (int i = 0; i < count; i++)
                {
                    // DataColumnCollection.Add throws on a repeated name, so a query must give
                    // every result column a distinct name.
                    result.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }
                while (reader.Read())
                {
                    DataRow dr = result.Rows.Add();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // A database NULL arrives from GetValue as DBNull and is stored as DBNull.
                        dr[i] = reader.GetValue(i);
                    }
                }
                
                return result;
            }
        }

        /// <summary>
        /// The default is returned only when the query yields no row. A NULL cell is DBNull, not
        /// null, and becomes an empty string through ToString.
        /// </summary>
        public static string getString(string dbName, string sql, SqlParameters parameters, string defaultValue = "")
        {
            object o = _getObject(GetConnection(dbName), sql, parameters);
            if (o == null)
            {
                return defaultValue;
            }
            return o.ToString();
        }

        /// <summary>
        /// Returns null when no row comes back. A call with exactly three arguments resolves to
        /// this overload rather than to the one with the optional default.
        /// </summary>
        public static string getString(string dbName, string sql, SqlParameters parameters)
        {
            object o = _getObject(GetConnection(dbName), sql, parameters);
            if (o == null)
            {
                return null;
            }
            return o.ToString();
        }

        public static int getInt(string dbName, string sql, SqlParameters parameters)
        {
            return _getInt(GetConnection(dbName), sql, parameters);
        }

        public static int getInt(SqliteConnection conn, string sql)
        {
            return _getInt(conn, sql, null);
        }

        public static int getInt(SqliteConnection conn, string sql, SqlParameters parameters)
        {
            return _getInt(conn, sql, parameters);
        }

        /// <summary>
        /// No row gives 0. Otherwise Convert.ToInt32 narrows SQLite's Int64, throwing
        /// OverflowException outside the int range, and a NULL cell (DBNull) throws
        /// InvalidCastException.
        /// </summary>
        private static int _getInt(SqliteConnection conn, string sql, SqlParameters parameters)
        {
            object o = _getObject(conn, sql, parameters);
            if (o == null)
            {
                return 0;
            }
            return Convert.ToInt32(o);
        }

        /// <summary>
        /// 执行Sql，获取查询得到的第一行第一列值
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static object _getObject(SqliteConnection conn, string sql, SqlParameters parameters)
        {
            // Stays null only when the query returns no rows. A row whose first column is NULL
            // yields DBNull instead.
            object result = null;
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            if (parameters != null)
            {
                foreach (string key in parameters.Keys)
                {
                    cmd.Parameters.AddWithValue(key, parameters[key]);
                }
            }
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                // Only the first column of the first row is read, and any further rows are
                // ignored.
                if (reader.Read())
                {
                    result = reader.GetValue(0);
                }
            }
            return result;
        }


        /// <summary>
        /// 执行SqlCommand，返回受影响的行数
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int Execute(string dbName, string sql)
        {
            return _execute(GetConnection(dbName), sql, null);
        }

        public static int Execute(string dbName, string sql, SqlParameters parameters)
        {
            return _execute(GetConnection(dbName), sql, parameters);
        }

        public static int Execute(SqliteConnection conn, string sql)
        {
            return _execute(conn, sql, null);
        }

        public static int Execute(SqliteConnection conn, string sql, SqlParameters parameters)
        {
            return _execute(conn, sql, parameters);
        }

        private static int _execute(SqliteConnection conn, string sql, SqlParameters parameters)
        {
            int result = -1;
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;


            if (parameters != null)
            {
                foreach (string key in parameters.Keys)
                {
                    cmd.Parameters.AddWithValue(key, parameters[key]);
                }
            }
            // Returns ExecuteNonQuery's affected-row count. SQL errors propagate as
            // SqliteException.
            result = cmd.ExecuteNonQuery();
            return result;
        }


        public static long GetIdByInsert(string dbName, string tableName, string sql)
        {
            return _getIdByInsert(GetConnection(dbName), tableName, sql, null);
        }

        public static long GetIdByInsert(string dbName, string tableName, string sql, SqlParameters parameters)
        {
            return _getIdByInsert(GetConnection(dbName), tableName, sql, parameters);
        }

        public static long GetIdByInsert(SqliteConnection conn, string tableName, string sql)
        {
            return _getIdByInsert(conn, tableName, sql, null);
        }

        public static long GetIdByInsert(SqliteConnection conn, string tableName, string sql, SqlParameters parameters)
        {
            return _getIdByInsert(conn, tableName, sql, parameters);
        }

        /// <summary>
        /// Runs the insert, then takes MAX(id) of the table as the new row's id. The table must
        /// have an integer id column whose newest value is the largest.
        /// </summary>
        private static long _getIdByInsert(SqliteConnection conn, string tableName, string sql, SqlParameters parameters)
        {
            long result;

            result = _execute(conn, sql, parameters);
            // Zero affected rows means nothing was inserted, so it throws before looking up the
            // id.
            if (result <= 0)
            {
                throw new Exception("Failed to insert new data, please check.");
            }

            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT MAX(id) FROM " + tableName;
            // ExecuteScalar returns SQLite integers as a boxed Int64, which the cast unboxes.
            result = (long)cmd.ExecuteScalar();

            // A non-positive id is treated as failure, so ids are expected to start at 1.
            if (result <= 0)
            {
                throw new Exception("Failed to insert new data, please check.");
            }
            return result;
        }

        #endregion
    }
}
