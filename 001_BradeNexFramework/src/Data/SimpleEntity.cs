/*
 * Loads or creates one row of a SQLite table, identified by key columns, and holds its column
 * values in a dictionary until Save writes them. When key values are given, the constructor looks
 * the row up. If the row is found, every column is copied in and the entity is marked existing.
 * Otherwise only the keys are seeded and the entity stays new. SetValue changes the dictionary,
 * and Save inserts when the entity is new and otherwise calls Update.
 */
using BradeNex.Framework.Ex;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace BradeNex.Framework.Data
{
    public class SimpleEntity
    {
        private readonly string TableName;
        private readonly string[] Keys;
        private readonly object[] Values;
        private readonly Dictionary<string, object> KV;
        private readonly SqliteConnection Conn;
        /// <summary>
        /// True until a matching row is read or an insert succeeds. Save uses it to decide between
        /// Insert and Update.
        /// </summary>
        private bool FLAG_NEW = true;
        private readonly HashSet<string> SetKey = new HashSet<string>();
        private readonly object LockObj = new object();

        public SimpleEntity(SqliteConnection conn, string tableName, string[] keys, object[] values = null) 
        { 
            Conn = conn;
            TableName = tableName;
            Keys = keys;
            Values = values;
            // Each key pairs with the value at the same index to form one WHERE condition, so
            // values, when given, must be at least as long as keys.
            for (int i = 0; i < keys.Length; ++i)
            {
                SetKey.Add(keys[i]);
            }
            KV = new Dictionary<string, object>();
            // Without values no lookup runs and the dictionary starts empty, so every column, keys
            // included, has to come from SetValue.
            if (values != null)
            {
                ReadEntity();
                // Only a new entity gets the key values seeded, so a later Insert writes them
                // along with whatever SetValue added. An existing row already holds them from
                // ReadEntity.
                if (FLAG_NEW)
                {
                    for (int i = 0; i < keys.Length; ++i)
                    {
                        KV[keys[i]] = values[i];
                    }
                }
            }
        }


        private void ReadEntity()
        {
            string sql;

            object o;
            StringBuilder sbWhere = new StringBuilder();
            SqlParameters parameters = new SqlParameters();
            for(int i=0; i<Keys.Length; ++i)
            {
                o = Values[i];
                if(i > 0)
                {
                    sbWhere.Append(" AND ");
                }
                // Placeholders are numbered by index. For example, keys {"a","b"} give "a = @k0
                // AND b = @k1", with the values bound to @k0 and @k1. Table and column names go
                // into the text directly, not as parameters.
                sbWhere.Append($"{Keys[i]} = @k{i}");
                parameters.Add($"@k{i}", o);
            }
            sql = $"SELECT * FROM {TableName} WHERE {sbWhere}";


            DataTable dataTable = UtilSqlite.GetDataTable(Conn, sql, parameters);

            // One row marks the entity existing, and zero rows leave it new. Two or more rows
            // throw, because the keys do not identify a single record.
            if(dataTable.Rows.Count == 1)
            {
                FLAG_NEW = false;

                string column;
                for(int c = 0; c < dataTable.Columns.Count; ++c)
                {
                    column = dataTable.Columns[c].ColumnName;

                    o = dataTable.Rows[0][column];
                    // Add works here because the dictionary is still empty when the constructor
                    // calls this method.
                    KV.Add(column, o);
                }
            }
            else if (dataTable.Rows.Count != 0)
            {
                throw new UnexpectedException("记录不唯一。");
            }
        }

        /// <summary>
        /// Adds or overwrites a column value and returns this, so calls can be chained. Nothing
        /// reaches the database until Save.
        /// </summary>
        public SimpleEntity SetValue(string name, object value)
        {
            if (KV.ContainsKey(name))
            {
                KV[name] = value;
            }
            else
            {
                KV.Add(name, value);
            }
            return this;
        }


        public void Save()
        {
            // The lock keeps two threads from both seeing the entity as new and inserting the same
            // row twice.
            lock(LockObj)
            {
                if (FLAG_NEW)
                {
                    Insert();
                    // The flag is cleared only after Insert returns, so a failed insert leaves the
                    // entity new.
                    FLAG_NEW = false;
                }
                else
                {
                    Update();
                }
            }
        }



        private void Insert()
        {
            bool FLAG_FIRST = true;
            string sql;
            StringBuilder sbKeys = new StringBuilder();
            StringBuilder sbValues = new StringBuilder();
            SqlParameters prarms = new SqlParameters();
            foreach (KeyValuePair<string, object> kv in KV)
            {
                sbKeys.Append((FLAG_FIRST ? "" : ", ") + kv.Key);
                // Each column gets a placeholder of its own name. For example, {id, name} gives
                // "(id, name) VALUES (@id, @name)".
                sbValues.Append((FLAG_FIRST ? "" : ", ") + "@" + kv.Key);
                FLAG_FIRST = false;
                // Keys are registered without the @ that the placeholders carry, unlike
                // ReadEntity, which includes it.
                prarms.Add(kv.Key, kv.Value);
            }
            sql = $"INSERT INTO {TableName} ({sbKeys.ToString()}) VALUES ({sbValues.ToString()})";

            int i = UtilSqlite.Execute(Conn, sql, prarms);
            // A single-row insert must report exactly one affected row. Any other count throws.
            if (i != 1)
            {
                throw new UnexpectedException("SimpleEntity.Insert失败。");
            }
        }

        private void Update()
        {
            throw new UnImplementException();
        }

    }
}
