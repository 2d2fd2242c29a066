/*
 * Brings a SQLite schema in line with annotated classes. It reads the names in sqlite_master.
 * Then, for each type in the assembly that carries TableAnnotation, it either creates the missing
 * table or rebuilds it when a public field has no matching column. CreateTable maps public fields
 * to columns and adds indexes from UX and IX. UpgradeTable moves the old table aside under a new
 * name, recreates it, copies the rows and drops the old copy. The annotation objects change along
 * the way: an empty Name becomes the class name, and an auto-increment field clears PrimaryKey.
 */
using System;
using Microsoft.Data.Sqlite;
using System.Data;
using BradeNex.Framework.Data;
using BradeNex.Framework.Annotation;
using System.Reflection;
using System.Text;

namespace BradeNex.Framework.Util
{
	public static class UtilDbScheme
	{
		/// <summary>
		/// Appended to a table name to hold its old data during a rebuild, e.g. User becomes
		/// User_$BAK.
		/// </summary>
		private const string SUFFIX = "_$BAK";

		/// <summary>
		/// 升级数据库(根据注解)
		/// </summary>
		public static void UpgradeDatabase(Assembly assembly, SqliteConnection conn)
		{
			int findIndex;
			string sql = "SELECT name FROM sqlite_master";
			DataTable dt = UtilSqlite.GetDataTable(conn, sql);
			DataView dv = dt.DefaultView;
			// DataView.Find needs this sort before it can look up a name; it returns -1 when the
			// name is absent.
			dv.Sort = "name";

			Type[] assemblys = assembly.GetTypes();
			foreach (Type tClass in assemblys)
			{
				if (!UtilAnno.HasAnnotation(tClass, typeof(TableAnnotation))) continue;
				TableAnnotation tableAnno = (TableAnnotation)UtilAnno.GetAnnotation(tClass, typeof(TableAnnotation));
				// The default is written back into the annotation, so CreateTable and
				// CheckTableNeedUpgrade also see the class name.
				if (tableAnno.Name == null || tableAnno.Name.Equals(""))
					tableAnno.Name = tClass.Name;

				findIndex = dv.Find(tableAnno.Name);
				if (findIndex < 0)
				{
					CreateTable(tClass, tableAnno, conn);
					Log.Info("成功新建表：" + tableAnno.Name);
					continue;
				}

				if (CheckTableNeedUpgrade(tClass, tableAnno, conn))
				{
					UpgradeTable(tClass, tableAnno, conn);
					Log.Info("成功升级表：" + tableAnno.Name);
				}
			}
		}

		private static void CreateTable(Type tClass, TableAnnotation tableAnno, SqliteConnection conn)
		{
			// create table
			bool isFirst = true;
			string field;
			FieldInfo[] fieldInfos = tClass.GetFields();
			StringBuilder buf = new StringBuilder();
			buf.Append("CREATE TABLE " + tableAnno.Name + " (\n\t");
			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				FieldAnnotation fieldAnno = (FieldAnnotation)UtilAnno.GetFieldAnnotation(fieldInfo);
				if (isFirst) isFirst = false;
				else buf.Append(",\n\t");

				if (fieldInfo.FieldType.Name == "Int32")
				{
					buf.Append(fieldInfo.Name + " integer ");
					if (fieldAnno != null && fieldAnno.AutoIncrement)
					{
						// SQLite allows only one primary key per table, so clearing PrimaryKey
						// keeps the table-level PRIMARY KEY clause below from being added as well.
						buf.Append(" NOT NULL PRIMARY KEY AUTOINCREMENT");
						tableAnno.PrimaryKey = null;
					}
					else
					{
						buf.Append("DEFAULT 0");
					}
				}
				else if (fieldInfo.FieldType.Name == "String")
				{
					buf.Append(fieldInfo.Name + " text DEFAULT ''");
				}
				else if (fieldInfo.FieldType.Name == "Single" || fieldInfo.FieldType.Name == "Double")
				{
					buf.Append(fieldInfo.Name + " real DEFAULT 0");
				}
				else
				{
					// Any other field type, such as bool or long, aborts before any SQL runs for
					// this table.
					throw new Exception("unknown field type: " + fieldInfo.FieldType.FullName);
				}
			}
			if (tableAnno.PrimaryKey != null && !tableAnno.PrimaryKey.Equals(""))
			{
				buf.Append(",\n\tPRIMARY KEY (" + tableAnno.PrimaryKey + ")");
			}
			buf.Append("\n)");
			field = buf.ToString();
			UtilSqlite.Execute(conn, field);

			if (tableAnno.UX != null)
			{
				for (int i = 0; i < tableAnno.UX.Length; i++)
				{
					// Each entry is a column list, and the index names are numbered from 1. For
					// table User with UX = {"Code"} this runs CREATE UNIQUE INDEX ux1_User ON
					// User(Code).
					field = "CREATE UNIQUE INDEX ux" + (i + 1) + "_" + tableAnno.Name
						+ " ON " + tableAnno.Name + "(" + tableAnno.UX[i] + ")";
					UtilSqlite.Execute(conn, field);
				}
			}

			if (tableAnno.IX != null)
			{
				for (int i = 0; i < tableAnno.IX.Length; i++)
				{
					field = "CREATE INDEX ix" + (i + 1) + "_" + tableAnno.Name
						+ " ON " + tableAnno.Name + "(" + tableAnno.IX[i] + ")";
					UtilSqlite.Execute(conn, field);
				}
			}
		}

		/// <summary>
		/// 升级数据表
		/// (1)	改表名
		/// (2)	新建表
		/// (3)	转数据
		/// </summary>
		private static void UpgradeTable(Type tClass, TableAnnotation tableAnno, SqliteConnection conn)
		{
			// rename table
			string tableNameOld = tableAnno.Name + SUFFIX;
			UtilSqlite.DropTable(conn, tableNameOld);
			// SQLite indexes keep their names when their table is renamed. The old ux/ix indexes
			// must therefore go before CreateTable recreates them under the same names.
			UtilSqlite.DropTableIndex(conn, tableAnno.Name);
			UtilSqlite.RenameTable(conn, tableAnno.Name, tableNameOld);

			// create table
			CreateTable(tClass, tableAnno, conn);

			// copy data
			UtilSqlite.CopyDataBetweenTable(conn, tableNameOld, tableAnno.Name);

			// drop table
			UtilSqlite.DropTable(conn, tableNameOld);
		}

		/// <summary>
		/// 检查表结构是否需要更新
		/// </summary>
		private static bool CheckTableNeedUpgrade(Type tClass, TableAnnotation tableAnno, SqliteConnection conn)
		{
			string tableName = tableAnno.Name.Equals("") ? tClass.Name : tableAnno.Name;
			string sql = "";

			FieldInfo[] fieldInfos = tClass.GetFields();
			DataTable dt;
			// WHERE 1 = 0 returns no rows but still fills dt with the table's columns.
			sql = "SELECT * FROM " + tableName + " WHERE 1 = 0";
			dt = UtilSqlite.GetDataTable(conn, sql);
			foreach (FieldInfo fieldInfo in fieldInfos)
			{
				// Only a field without a column triggers a rebuild; extra columns or changed types
				// leave the table as it is.
				if (!dt.Columns.Contains(fieldInfo.Name)) return true;
			}

			return false;
		}
	}
}
