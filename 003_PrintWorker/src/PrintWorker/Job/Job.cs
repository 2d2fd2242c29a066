/*
 * Holds print jobs for several label template kinds, each pairing a printer name with a template
 * and that job's data. JobVLabel turns JSON text into row lists. It picks the parser by the
 * characters before the first double quote: a header-first array of arrays, or an array of
 * objects. JobBT writes its JSON data to a CSV file as soon as it is built, ordering columns
 * through its TempletBT. JobPoolBT supplies the directory for those files and keeps the built jobs
 * in a first-in, first-out queue.
 */
using BradeNex.Framework.Ex;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Org.BouncyCastle.Crypto.Tls;
using PrintWorker.Config;
using PrintWorker.Controller;
using PrintWorker.Land;
using PrintWorker.Templet;
using Seagull.BarTender.Print;
using Svg.Transforms;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace PrintWorker.Job
{
    public class JobALabel : JobBase
    {
        public readonly TempletALabel Templet;
        public JsonElement Data;

        public JobALabel(string printerName, TempletALabel templet, JsonElement data)
        {
            TempletType = "ALabel";
            PrinterName = printerName;
            Templet = templet;
            Data = data;
        }

        /// <summary>
        /// GetArrayLength throws InvalidOperationException when Data is not a JSON array, so this
        /// only works for array data.
        /// </summary>
        public int RowCount
        {
            get { return Data.GetArrayLength(); }
        }
    }

    public class JobVLabel : JobBase
    {
        /// <summary>
        /// One-row object array substituted for empty input, so that later steps always see at
        /// least one row.
        /// </summary>
        private const string NULL_DATA = "[{\"PSEUDO_ODUESP\":\"VALUE_VALUE\"}]";
        public TempletVLabel Templet;
        public EntityRequest EntityReq;
        public List<OrderedDictionary> RawData;
        public List<HashMap> RipeData;
        /// <summary>
        /// Maps each header name to the distinct values found in that column, filled only from the
        /// array-of-arrays form of InspectorDataString.
        /// </summary>
        public Dictionary<string, HashSet<string>> InspectorData;
        public Dictionary<string,string> InspectorPosition;
        private string _inspectorDataString;
        private string _inspectorPositionString;
        private string _rawString;
        private string _ripeString;
        public bool FLAG_COMPUTE_BY_ClearScript = false;
        public bool Format1bppIndexed = false;
        /// <summary>
        /// 数据：JSON格式
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="templet"></param>
        /// <param name="data"></param>
        public JobVLabel(string printerName, TempletVLabel templet, string data, bool dataIsRaw)
        {
            TempletType = "VLabel";
            PrinterName = printerName;
            Templet = templet;
            IsRaw = dataIsRaw;
            if (IsRaw)
            {
                // The property setters do the parsing, so a malformed raw string throws out of
                // this constructor.
                RawString = data;
            }
            else
            {
                RipeString = data;
            }
        }
        
        
        /// <summary>
        /// 数据已被C4D加工成Json对象
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="templet"></param>
        /// <param name="data"></param>
        public JobVLabel(string printerName, TempletVLabel templet, List<HashMap> data)
        {
            TempletType = "VLabel";
            PrinterName = printerName;
            Templet = templet;
            IsRaw = false;
            RipeData = data;
        }

        /// <summary>
        /// Parse errors here are logged and swallowed, unlike RawString, so a bad value leaves
        /// InspectorData and RawData as they were while the stored string still changes.
        /// </summary>
        public string InspectorDataString
        {
            get { return _inspectorDataString; }
            set
            {
                int i;
                int cols;
                string x="";
                try
                {
                    _inspectorDataString = value;
                    // Only the text before the first double quote, with whitespace removed,
                    // decides the format; if the string starts with a quote or has none, x stays
                    // empty and the format error is logged.
                    i = value.IndexOf("\"");
                    if (i > 0)
                    {
                        x = value.Substring(0,i).Replace("\r","").Replace("\n","").Replace(" ", "");
                    }

                    if (x.StartsWith("[["))
                    {
                        // Example: [["a","b"],["1","2"],["1","3"]] has prefix "[[" and gives
                        // InspectorData {a:{1}, b:{2,3}}, because duplicate values collapse in the
                        // set.
                        List<List<string>> data=JsonSerializer.Deserialize<List<List<string>>>(value);
                        List<string> title= data[0];//表头
                        cols = title.Count;
                        InspectorData = new Dictionary<string, HashSet<string>>(cols);
                        HashSet<string> set;
                        for (int col = 0; col < cols; col++)
                        {
                            set = new HashSet<string>();
                            for(int ii = 1; ii < data.Count; ii++)
                            {
                                List<string> row = data[ii];
                                // A row shorter than the header throws here, and a repeated header
                                // name throws at Add; both land in the catch below.
                                set.Add(row[col]);
                            }
                            InspectorData.Add(title[col], set);
                        }
                    }
                    else if (x.StartsWith("[{"))
                    {
                        // The object-array form is stored in RawData, not InspectorData.
                        RawData= JsonSerializer.Deserialize<List<OrderedDictionary>>(value);
                    }
                    else
                    {
                        Log.Error("数据格式不符合要求，请检查。");
                    }
                }
                catch(Exception e)
                {
                    Log.Error(e);
                    Log.Info(value);
                }
            }
            
        }
        public string InspectorPositionString
        {
            get { return _inspectorPositionString; }
            set
            {
                try
                {
                    _inspectorPositionString = value;
                    // On failure InspectorPosition keeps its previous value, though the raw string
                    // has already been stored.
                    InspectorPosition = JsonSerializer.Deserialize<Dictionary<string, string>>(value);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    Log.Info(value);
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no catch, so format errors reach the caller as
        /// exceptions.
        /// </summary>
        public string RawString
        {
            get { return _rawString; }
            set
            {
                int i;
                int cols;
                string s;
                string x = "";
                if( UtilString.IsEmpty(value)){
                    value = NULL_DATA;
                }
                i = value.IndexOf("\"");
                // When a quote exists after position 0, only the prefix is normalised and value
                // itself is kept unchanged.
                if (i > 0)
                {
                    x = value.Substring(0, i).Replace("\r", "").Replace("\n", "").Replace(" ", "");
                }
                else
                {
                    // With no usable quote, the whole string is stripped of spaces and line
                    // breaks; e.g. "[ ]" becomes "[]" and is replaced by NULL_DATA with x forced
                    // to "[{" so it parses as one object row.
                    value = value.Replace(" ", "").Replace("\r", "").Replace("\n", "");
                    if (value.Equals("[]") || value.Equals("[{}]"))
                    {
                        value = NULL_DATA;
                        x = "[{";
                    }
                }
                _rawString = value;

                if (x.StartsWith("[["))
                {
                    List<List<string>> data = JsonSerializer.Deserialize<List<List<string>>>(value);
                    List<string> title = data[0];//表头
                    cols = title.Count;
                    // The capacity passed is the column count, not the row count; it only affects
                    // the initial allocation.
                    RawData = new List<OrderedDictionary>(cols);
                    List<string> row;
                    OrderedDictionary map;
                    for (int v = 1; v < data.Count; v++)
                    {
                        row = data[v];
                        map = new OrderedDictionary();
                        for (int col = 0; col < cols; col++)
                        {
                            // Each row becomes an ordered map keyed by header, keeping column
                            // order; a repeated header name makes OrderedDictionary.Add throw.
                            map.Add(title[col], row[col]);
                        }
                        RawData.Add(map);
                    }
                }else if (x.StartsWith("[{"))
                {
                    RawData = JsonSerializer.Deserialize<List<OrderedDictionary>>(value);
                }
                else
                {
                    s = "数据格式错误，无法解析。" ;
                    Log.Error(s);
                    throw new Exception(s);
                }
            }
        }

        public string RipeString
        {
            get { return _ripeString; }
            set
            {
                try
                {
                    // A null value is ignored, leaving RipeData and IsRaw unchanged.
                    if (value == null)
                    {
                        return;
                    }
                    // The string is stored before parsing, so it stays set even when
                    // deserialization fails and the exception is rethrown.
                    _ripeString = value;
                    RipeData = JsonSerializer.Deserialize<List<HashMap>>(value);
                    IsRaw = false;
                }
                catch(Exception e)
                {
                    Log.Error(e);
                    Log.Info(value);
                    throw;
                }
            }
        }
        /// <summary>
        /// Uses the request's taskName when a request is attached and the name is non-empty;
        /// otherwise it falls back to DocName.
        /// </summary>
        public string TaskName
        {
            get
            {
                string _n;
                if (EntityReq == null)
                {
                    _n = DocName;
                }
                else
                {
                    _n = EntityReq.GetString("taskName", "");
                }
                if (UtilString.IsEmpty(_n))
                {
                    _n = DocName;
                }
                return _n;
            }
        }
    }

    public class JobDLabel : JobBase
    {
        public readonly TempletDLabel Templet;
        public JsonElement Data;
        
        public JobDLabel(string printerName, TempletDLabel templet, JsonElement data)
        {
            TempletType = "DLabel";
            PrinterName = printerName;
            Templet = templet;
            Data = data;
        }

        /// <summary>
        /// Same rule as JobALabel.RowCount: Data must be a JSON array.
        /// </summary>
        public int RowCount
        {
            get { return Data.GetArrayLength(); }
        }

    }

    public class JobBT : JobBase
    {
        public readonly TempletBT Templet;

        private Dictionary<string, object> mDictionary;
        public readonly String CsvFile;

        /// <summary>
        /// Set by JsonDataToCsv; it stays 0 for jobs built from a dictionary.
        /// </summary>
        private int rowCount;

        /// <summary>
        /// 数据：JSON格式
        /// </summary>
        /// <param name="printerName"></param>
        /// <param name="templet"></param>
        /// <param name="data"></param>
        public JobBT(string printerName, TempletBT templet, JsonElement data, int copies)
        {
            PrinterName = printerName;
            // Templet and Copies must be assigned before JsonDataToCsv runs, because the CSV
            // writers read the template's column order and the copy count.
            Templet = templet;
            Copies = copies;
            // The file is named after the job Id inside the pool directory, and creating it here
            // makes construction do file I/O.
            CsvFile = UtilFile.Combine(JobPoolBT.JobRootPath , Id.ToString() + ".csv");
            JsonDataToCsv(data);
        }
        

        public Dictionary<string, Object> GetDictionary()
        {
            return mDictionary;
        }
        /// <summary>
        /// Builds a job with no template, CSV file or row count; only GetDictionary carries its
        /// data.
        /// </summary>
        public JobBT(Dictionary<string, Object> dictionary)
        {
            mDictionary = dictionary;
        }

        public int RowCount
        {
            get
            {
                return rowCount;
            }
        }

        private void JsonDataToCsv(JsonElement el)
        {
            System.Text.UTF8Encoding utf8WithBom = new System.Text.UTF8Encoding(true);
            System.IO.FileStream fs = null;
            System.IO.StreamWriter writer = null;
            int cols;
            try
            {
                // FileMode.Create overwrites any existing file, and it is opened before
                // validation, so the file exists even when the data is rejected below.
                fs = new System.IO.FileStream(CsvFile, System.IO.FileMode.Create);
                writer = new System.IO.StreamWriter(fs, utf8WithBom);
                if (!(el.ValueKind == JsonValueKind.Array))
                {
                    throw new CommonException("data格式不正确。");
                }
                // Despite the name, cols is the number of top-level elements, i.e. rows including
                // any header.
                cols = el.GetArrayLength();
                if (cols < 1)
                {
                    throw new CommonException("数据内容不能为空。");
                }
                // Counts the elements after the first; e.g. 4 elements give a RowCount of 3.
                rowCount = cols-1;//不算表头
                if (el[0].ValueKind == JsonValueKind.Array)
                {
                    // For the array form, the first element's length is the column count passed on
                    // to JsonArrayToCsv.
                    int rows = el[0].GetArrayLength();
                    JsonArrayToCsv(el, writer, cols, rows);

                }
                else if (el[0].ValueKind == JsonValueKind.Object)
                {
                    JsonObjectToCsv(el, writer, cols);
                }
                else
                {
                    throw new CommonException("未知的数据类型："+el[0].ValueKind.ToString());
                }
            }
            finally
            {
                // The writer is closed before the stream so its buffered text is flushed into the
                // file.
                if (writer != null)
                {
                    writer.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Treats el[0] as the header row and writes only the columns whose indexes the template
        /// returns, in that order.
        /// </summary>
        private void JsonArrayToCsv(JsonElement el,System.IO.StreamWriter writer,int nRowCount,int nColumnCount)
        {
            
            JsonElement elRowData = el[0];//表头
            Dictionary<string,int> dicColumnName= new Dictionary<string,int>();
            
            StringBuilder sbuilder = new StringBuilder();
            for (int c = 0; c < nColumnCount; c++)
            {
                // A repeated header name makes Dictionary.Add throw, which aborts the whole
                // conversion.
                dicColumnName.Add(elRowData[c].ToString(),c);
            }
            List<int> idxes= ((TempletBT)Templet).GetColumnIndex(dicColumnName);
            elRowData = el[0];
            for (int i = 0; i < idxes.Count; i++)
            {
                if (i > 0)
                {
                    sbuilder.Append(",");
                }
                // Header cells are written as they are, with no comma quoting, unlike the data
                // cells below.
                sbuilder.Append(elRowData[idxes[i]]);
            }
            writer.WriteLine(sbuilder.ToString());

            for (int iRow = 1; iRow < nRowCount; iRow++)
            {
                elRowData = el[iRow];
                // This loop runs exactly once, so each data row is written once whatever Copies
                // is.
                for (int iii = 0; iii < 1; iii++)
                {
                    sbuilder.Clear();
                    for (int iCol = 0; iCol < idxes.Count; iCol++)
                    {
                        if (iCol > 0)
                        {
                            sbuilder.Append(",");
                        }
                        // A cell containing a comma is wrapped in double quotes; e.g. if
                        // GetColumnIndex returns [1,0], header ["name","qty"] with row ["a,b","2"]
                        // gives 2,"a,b".
                        if (elRowData[idxes[iCol]].ToString().IndexOf(",") >= 0)
                        {
                            sbuilder.Append("\"" + elRowData[idxes[iCol]] + "\"");
                        }
                        else
                        {
                            sbuilder.Append(elRowData[idxes[iCol]]);
                        }
                    }
                    writer.WriteLine(sbuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Takes the column set from the first object only and lets the template pick and order the
        /// names; every element, including the first, is a data row.
        /// </summary>
        private void JsonObjectToCsv(JsonElement el, System.IO.StreamWriter writer, int nRowCount)
        {
            int nColumnCount;
            string colName;
            JsonElement elRowData ;//需要顺序对应
            HashSet<string> setColumn;
            List<string> list;
            StringBuilder sbuilder = new StringBuilder();
            elRowData = el[0];
            setColumn = new HashSet<string>();
            foreach (JsonProperty p in elRowData.EnumerateObject())
            {
                setColumn.Add(p.Name);
            }
            list = ((TempletBT)Templet).GetColumnName(setColumn);
            nColumnCount = list.Count;
            for (int iCol = 0; iCol < nColumnCount; iCol++)
            {
                colName = list[iCol];
                sbuilder.Append((iCol > 0 ? "," : "") + colName);
            }
            writer.WriteLine(sbuilder);

            for (int iRow = 0; iRow < nRowCount; iRow++)
            {
                elRowData = el[iRow];
                // Each object is repeated Copies times; e.g. 2 objects with Copies 3 write 6 data
                // lines after the header, and Copies 0 writes none.
                for (int iii = 0; iii < Copies; iii++)
                {
                    sbuilder.Clear();
                    for (int iCol = 0; iCol < nColumnCount; iCol++)
                    {
                        colName = list[iCol];
                        // GetProperty throws KeyNotFoundException when a later object lacks a
                        // column taken from the first object.
                        string cellValue = elRowData.GetProperty(colName).ToString();
                        sbuilder.Append((iCol > 0 ? "," : "") + (cellValue.IndexOf(",") >= 0 ? "\"" + cellValue + "\"" : cellValue));
                    }
                    writer.WriteLine(sbuilder);
                }
            } 
        }
    }

    
    
    /// <summary>
    /// Static pool shared by every caller: jobs are dequeued in the order they were added.
    /// </summary>
    public static class JobPoolBT
    {
        private static readonly Queue<JobBT> queueBT= new Queue<JobBT>();
        private static string jobRootPath;
        
        public static int Count
        {
            get { return queueBT.Count; }
        }
        public static string JobRootPath
        {
            get
            {
                // Built once on first use from the application path; by the time CheckDirectory
                // reads JobRootPath the field is already set, so the getter does not re-enter this
                // block.
                if (jobRootPath == null)
                {
                    jobRootPath = UtilFile.Combine(ProjectConfig.AppPath, "data\\job");
                    UtilFile.CheckDirectory(JobRootPath, true);
                }
                return jobRootPath;
            }
        }


        public static JobBase AddJob(String printerName, TempletBT templet, JsonElement data, bool flagPrint, int copies)
        {
            JobBT job;
            // The constructor writes the CSV first, so a job whose data is rejected throws here
            // and is never queued.
            job = new JobBT(printerName, templet, data, copies);
            job.FLAG_PRINT = flagPrint;
            queueBT.Enqueue(job);
            return job;
        }

        public static JobBase AddJob(Dictionary<string, object> dictionary)
        {
            // Dictionary jobs skip CSV creation entirely and are queued as given.
            JobBT job = new JobBT(dictionary);
            queueBT.Enqueue(job);
            return job;
        }
        
        public static JobBT GetJobBT()
        {
            // Queue.Dequeue throws InvalidOperationException when the pool is empty, so callers
            // need Count > 0 first.
            return queueBT.Dequeue();
        }
    }

}
