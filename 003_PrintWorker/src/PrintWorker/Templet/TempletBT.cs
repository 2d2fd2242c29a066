/*
 * BarTender label template holding the remote and local paths of its .btw and .csv files. Download
 * copies both into the label folder. The first line of the local .csv then sets the column order
 * that GetColumnIndex and GetColumnName check print data against. GetColumns adds the four paths
 * to the row that Save writes.
 */
using BradeNex.Framework.Data;
using BradeNex.Framework.Ex;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PrintWorker.Templet
{
    /// <summary>
    /// BarTender模板：模板文件（.btw）与数据源文件（.csv），打印数据的列按.csv表头排列
    /// </summary>
    public class TempletBT : TempletBase
    {
        /// <summary>
        /// Remote addresses; Download skips an empty one.
        /// </summary>
        public string UrlBtw = "";
        public string UrlCsv = "";
        /// <summary>
        /// Local paths, set by Download or taken from the stored row.
        /// </summary>
        public string DiskBtw = "";
        public string DiskCsv = "";

        public TempletBT(string key) : base(key)
        {
            Type = "BarTender";
        }

        /// <summary>
        /// 下载网址上的模板文件与数据源文件到本地
        /// </summary>
        public void Download()
        {
            if (UtilString.NotEmpty(UrlBtw)) DiskBtw = DownloadFile(UrlBtw);
            if (UtilString.NotEmpty(UrlCsv)) DiskCsv = DownloadFile(UrlCsv);
        }

        private static string DownloadFile(string url)
        {
            // The local name is the MD5 of the URL plus its extension, so the same URL always maps
            // to the same file and a new download replaces it.
            string file = UtilFile.Combine(ProjectConfig.LabelPath, UtilSecurity.MD5(url) + UtilFile.GetExtName(url));
            // A failed download is accepted when an earlier copy of the file exists, and that copy
            // is then used as is.
            if (!UtilUrl.DownloadFile(url, file) && !File.Exists(file))
            {
                throw new CommonException("下载模板文件失败：" + url);
            }
            return file;
        }

        /// <summary>
        /// 数据源文件的表头（列名），没有数据源文件时为null
        /// </summary>
        private List<string> GetCsvHeader()
        {
            if (UtilString.IsEmpty(DiskCsv) || !File.Exists(DiskCsv)) return null;
            // Only the first line is read, as UTF-8; an empty file gives a single empty column
            // name.
            string line = File.ReadLines(DiskCsv, Encoding.UTF8).FirstOrDefault() ?? "";
            // Each name is trimmed of spaces and then of double quotes, so the header line Code,
            // "Name" gives Code and Name.
            return line.Split(',').Select(s => s.Trim().Trim('"')).ToList();
        }

        /// <summary>
        /// 按表头顺序排列的数据列序号（dicColumnName：列名→数据中的序号）
        /// </summary>
        public List<int> GetColumnIndex(Dictionary<string, int> dicColumnName)
        {
            List<string> header = GetCsvHeader();
            // Without a .csv, the indices come in the dictionary's enumeration order.
            if (header == null) return dicColumnName.Values.ToList();
            // Each header column must exist in the data, and the first missing one throws; data
            // columns not in the header are left out. For header A,B and data {B:0, A:1, C:2} the
            // result is [1, 0].
            return header.Select(name => dicColumnName.TryGetValue(name, out int i) ? i : throw new CommonException("打印数据缺少列：" + name)).ToList();
        }

        /// <summary>
        /// 按表头顺序排列的列名
        /// </summary>
        public List<string> GetColumnName(HashSet<string> setColumn)
        {
            List<string> header = GetCsvHeader();
            // Without a .csv, the set's enumeration order is used.
            if (header == null) return setColumn.ToList();
            string missing = header.FirstOrDefault(name => !setColumn.Contains(name));
            if (missing != null) throw new CommonException("打印数据缺少列：" + missing);
            // The header itself is returned, so extra names in setColumn are ignored.
            return header;
        }

        protected override SqlParameters GetColumns()
        {
            SqlParameters columns = base.GetColumns();
            columns.Add("url_btw", UrlBtw ?? "");
            columns.Add("url_csv", UrlCsv ?? "");
            columns.Add("disk_btw", DiskBtw ?? "");
            columns.Add("disk_csv", DiskCsv ?? "");
            return columns;
        }
    }
}
