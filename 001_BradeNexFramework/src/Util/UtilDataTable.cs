/*
 * Converts between DataTable and CSV, Excel and XML files, and turns a table into a list of
 * column-to-text dictionaries. CSV reading takes the first line as column names and splits every
 * line on plain commas; CSV writing does the reverse and can repeat each row. Excel is read either
 * through an OLE DB provider chosen by extension or through NPOI, which takes the first sheet,
 * names columns from its first row and drops rows without values. XML export writes a schema file
 * and a data file, and import reads them back in that order.
 */
using System; 
using System.Data;
using System.Text;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Windows.Forms;
using BradeNex.Framework.Config;
using BradeNex.Framework.Util;

namespace BradeNex.Framework.Util
{
    public class UtilDataTable
    {
        /// <summary>
        /// 从CSV文件导入数据
        /// </summary>
        /// <param name="csvFile">路径</param>
        /// <returns>O:表格,null:空</returns>
        public static DataTable CsvToDataTable(string csvFile)
        {
            try
            {
                // Every line of the file is loaded at once; an empty file yields null instead of a
                // table.
                List<string>alist = UtilFile.FileToArray(csvFile);
                if (alist.Count == 0) {
                    return null;
                }

                string[] tmp = alist[0].Split(',');
                if (tmp == null || tmp.Length == 0) {
                    return null;
                }

                DataTable tbl = new DataTable();
                for (int i = 0; i < tmp.Length; i++)
                {
                    // Header fields become column names exactly as written; a repeated name throws
                    // when the column is added.
                    tbl.Columns.Add(new DataColumn() { ColumnName = tmp[i] });
                }


                int total = alist.Count - 1;
                for (int j = 0; j < total; j++)
                {
                    string[] tmp0 = alist[j+1].Split(',');

                    DataRow dr = tbl.NewRow();
                    for (int i = 0; i < tmp0.Length; i++)
                    {
                        dr[i] = tmp0[i];
                    }
                    tbl.Rows.Add(dr);
                }

                return tbl;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
        }

        /// <summary>
        /// 从DataTable写到csv
        /// </summary>
        /// <param name="dtb"></param>
        /// <param name="csvFile"></param>
        public static void DataTableToCsv(DataTable dtb, string csvFile, int copies = 1)
        {
            FileStream FileStream = null;
            StreamWriter StreamWriter = null;
            try {
                // The true argument makes the writer emit a UTF-8 byte order mark, and
                // FileMode.Create replaces any existing file.
                UTF8Encoding uTF8Encoding = new UTF8Encoding(true);
                FileStream = new FileStream(csvFile, FileMode.Create);
                StreamWriter = new StreamWriter(FileStream, uTF8Encoding);
                StringBuilder stringBuilder;
                //写出列名称
                stringBuilder = new StringBuilder();
                for (int i = 0; i < dtb.Columns.Count; i++)
                {
                    if (i == 0)
                    {
                        stringBuilder.Append(dtb.Columns[i].ColumnName);
                    }
                    else 
                    { 
                        stringBuilder.Append("," + dtb.Columns[i].ColumnName);
                    }
                }
                StreamWriter.WriteLine(stringBuilder.ToString());
                //写出各行数据
                for (int i = 0; i < dtb.Rows.Count; i++)
                {
                    // Each row is written copies times in a row; with copies at 0 or below only
                    // the header line is written.
                    for (int j = 0; j < copies; j++)
                    {
                        stringBuilder = new StringBuilder();
                        for (int k = 0; k < dtb.Columns.Count; k++)
                        {
                            if (k == 0)
                            {
                                // Values are written with ToString and joined by commas as they
                                // are, so DBNull cells become empty fields.
                                stringBuilder.Append(dtb.Rows[i][k].ToString());
                            }
                            else
                            {
                                stringBuilder.Append("," + dtb.Rows[i][k].ToString());
                            }
                        }
                        StreamWriter.WriteLine(stringBuilder.ToString());
                    }
                }
                StreamWriter.Flush();
                StreamWriter.Close();
                FileStream.Close();
            }
            catch (Exception e)
            {
                // A failure is shown to the user and then rethrown to the caller.
                UtilMessage.ShowError(e);
                throw e;
            }
            finally { 
                // Closing here also covers the failure path; calling Close on an already closed
                // writer or stream has no effect.
                if(StreamWriter!=null) StreamWriter.Close();
                if (FileStream != null) FileStream.Close();
            }
        }

        /// <summary>  
        /// 读取Excel返回DataTable  
        /// </summary>  
        /// <param name="excelFile">Excel文件路径</param>  
        /// <param name="sheetName">表名</param>  
        /// <returns></returns> 
        public static DataTable ExcelToDataTableByOledb(string excelFile, string sheetName)
        {
            OleDbConnection conn = null;
            try
            { 
            string fileext = UtilFile.GetExtName(excelFile);
            string strConn;
                //Excel 07(包括07)以下版本的excel格式  扩展名 .xls 
                
                //微软新版本Connection String
                if (UtilString.Equals(fileext,".xls")) { 
                    // HDR=NO makes the provider treat the first sheet row as data and generate
                    // column names itself. IMEX=1 asks it to read mixed-type columns as text.
                    strConn = "Provider=Microsoft.Jet.OleDb.4.0;data source=" + excelFile + ";Extended Properties='Excel 8.0;HDR=NO;IMEX=1'";
                } 
                else if(UtilString.Equals(fileext,".xlsx")) 
                {
                    //excel 07以上版本的格式 扩展名 .xlsx 
                    strConn = "Provider=Microsoft.Ace.OleDb.12.0;data source=" + excelFile + ";Extended Properties='Excel 12.0;HDR=NO;IMEX=1'";
                }
                else
                {
                    // Any extension other than .xls or .xlsx, as judged by UtilString.Equals,
                    // stops here before a connection is opened.
                    throw new Exception("暂不支持的Excel格式。");
                }
            conn = new OleDbConnection(strConn);
            conn.Open();
            string strSql;
            DataTable dt;

            //取得第一个sheet名称 
            if (UtilString.Equals(sheetName,"")) { 
                // With no sheet name given, the first entry of the provider's table list is used,
                // falling back to Sheet1 when no schema table comes back.
                DataTable sheetsName = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);        //数据表名 
                if (sheetsName == null)
                {
                    sheetName = "Sheet1";
                }
                else 
                {
                    sheetName = sheetsName.Rows[0]["TABLE_NAME"].ToString();
                }


            }
            //sheet名称不为空，则按照表名查询
            strSql = "SELECT * FROM [" + (sheetName ?? "").Replace("]", "") + "]";

            // The query is built from the sheet name with closing brackets removed, so the name
            // cannot end the bracketed identifier early; a null name counts as empty.
            OleDbDataAdapter adapter = new OleDbDataAdapter(strSql, conn);
            DataSet set = new DataSet();
            adapter.Fill(set, sheetName);
            // The single query fills one table, so the DataSet's first table is the sheet; the
            // connection is closed in finally either way.
            dt = set.Tables[0];
            return dt;
            }
            catch (Exception e) 
            {
                throw e;
            }
            finally {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        public static DataTable ExcelToDataTable(string file)
        {
            DataTable dt = new DataTable();
            IWorkbook workbook;
            // The extension is lower-cased, so .XLSX and .xlsx both select the XSSF reader. The
            // stream is opened before the check and disposed in finally, even when null is
            // returned for other extensions.
            string fileExt = Path.GetExtension(file).ToLower();
            FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read);
            try
            {
                // 根据Excel版本创建IWorkbook对象
                if (fileExt == ".xlsx") workbook = new XSSFWorkbook(stream);
                else if (fileExt == ".xls") workbook = new HSSFWorkbook(stream);
                else { workbook = null; }
                if (workbook == null) return null;
                // 获取第一个sheet
                ISheet sheet = workbook.GetSheetAt(0);

                // 读取表头
                IRow headerRow = sheet.GetRow(sheet.FirstRowNum);
                List<int> columns = new List<int>();

                // LastCellNum is one past the last cell, so indexes run from 0 to the last header
                // cell. An empty header cell gets a generated name, such as Columns3 for index 3.
                for (int i = 0; i < headerRow.LastCellNum; i++)
                {
                    object obj = GetValueType(headerRow.GetCell(i));
                    if (obj == null || obj.ToString() == string.Empty)
                    {
                        dt.Columns.Add(new DataColumn("Columns" + i.ToString()));
                    }
                    else
                    {
                        // A DataColumn created from a name alone has type string, so numeric and
                        // boolean cell values are stored as text.
                        dt.Columns.Add(new DataColumn(obj.ToString()));
                    }
                    columns.Add(i);
                }

                // 读取数据行
                for (int i = sheet.FirstRowNum + 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    // Missing sheet rows are skipped, and a row is added only if at least one of
                    // its cells gives non-empty text, so fully blank rows are dropped.
                    if (row == null) continue;
                    DataRow dr = dt.NewRow();
                    bool hasValue = false;
                    foreach (int j in columns)
                    {
                        dr[j] = GetValueType(row.GetCell(j));
                        if (dr[j] != null && dr[j].ToString() != string.Empty)
                        {
                            hasValue = true;
                        }
                    }
                    if (hasValue)
                    {
                        dt.Rows.Add(dr);
                    }
                }
            }
            finally
            {
                if (stream != null) stream.Dispose();
            }
            return dt;
        }

        /// <summary>
        /// Maps an NPOI cell to a plain value by its type. Null and blank cells give null and error
        /// cells give the error code. Every other type, formulas included, gives "=" followed by
        /// the formula text rather than a computed result.
        /// </summary>
        private static object GetValueType(ICell cell)
        {
            if (cell == null) return null; // 添加空单元格防护
            switch (cell.CellType)
            {
                case CellType.Blank: //BLANK:
                    return null;

                case CellType.Boolean: //BOOLEAN:
                    return cell.BooleanCellValue;

                case CellType.Numeric: //NUMERIC:
                    return cell.NumericCellValue;

                case CellType.String: //STRING:
                    return cell.StringCellValue;

                case CellType.Error: //ERROR:
                    return cell.ErrorCellValue;

                default:
                    return "=" + cell.CellFormula;
            }
        }


        /// <summary>
        /// 从DataTable导出到XML格式文件
        /// </summary>
        /// <param name="dtb"></param>
        /// <param name="path"></param>
        /// <param name="name"></param>
        public static void DataTableToXml(DataTable dtb, string path, string name)
        {
            // Renames the passed table itself, then writes name_schema.xml and name_data.xml into
            // path, the pair that DataTableFromXml reads back.
            dtb.TableName = name;
            dtb.WriteXmlSchema(UtilFile.Combine(path,name + "_schema.xml"));
            dtb.WriteXml(UtilFile.Combine(path,name + "_data.xml"));
        }

        /// <summary>
        /// 从XML格式文件导入到DataTable
        /// </summary>
        /// <param name="path"></param>
        /// <param name="name"></param>
        public static DataTable DataTableFromXml(string path, string name)
        {
            DataTable dtb = new DataTable();
            dtb.TableName = name;
            // The schema is read before the data so the columns exist with their stored types
            // before rows are loaded.
            dtb.ReadXmlSchema(UtilFile.Combine(path, name + "_schema.xml"));
            dtb.ReadXml(UtilFile.Combine(path, name + "_data.xml"));
            return dtb;
        }

        public static List<Dictionary<string, string>> ToJson(DataTable dtb) 
        {
            int rows = dtb.Rows.Count;
            int cols = dtb.Columns.Count;
            List<Dictionary<string, string>> dictList = new List<Dictionary<string, string>>();
            for (int row = 0; row < rows; row++)
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                for (int col = 0; col < cols; col++)
                {
                    // Each row becomes a dictionary from column name to value text; DBNull values
                    // give an empty string.
                    dict.Add(dtb.Columns[col].ColumnName, dtb.Rows[row][col].ToString());
                }
                dictList.Add(dict);
            }

            return dictList;
        }
    }
}
