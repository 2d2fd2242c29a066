/*
 * Writes print data to a file in the printer's Path folder, one new file per call. Both Print
 * overloads turn their input into a header list plus rows of strings, then pass them to Write.
 * Write builds either a JSON array of objects keyed by header name, or separator-joined lines. It
 * then names the file after the current local time down to milliseconds and writes it in the
 * configured charset, throwing if the write fails.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Ex;
using BradeNex.Framework.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json;

namespace PrintWorker.Printer
{
    // 文件打印机（Brand = "File"）：把打印数据写成文件，放到Path目录下，
    // 供读取数据文件的设备使用。JsonFormat时为JSON数组，否则每行一条，列以Separator分隔。
    public static class BradenexFile
    {
        public static void Print(BradenexPrinter dPrinter, List<OrderedDictionary> listData)
        {
            // The first row's keys become the header, so an empty list throws here. A key absent
            // from the first row is dropped, and a row lacking a header key gives an empty string
            // for it.
            List<string> header = listData[0].Keys.Cast<string>().ToList();
            Write(dPrinter, header, listData.Select(row => header.Select(col => Convert.ToString(row[col])).ToList()).ToList());
        }

        /// <summary>
        /// data：二维数组，第一行为表头
        /// </summary>
        public static void Print(BradenexPrinter dPrinter, JsonElement data)
        {
            // Row 0 of the JSON array is taken as the header and removed from the data rows.
            List<List<string>> rows = data.EnumerateArray().Select(row => row.EnumerateArray().Select(v => v.ToString()).ToList()).ToList();
            Write(dPrinter, rows[0], rows.Skip(1).ToList());
        }

        private static void Write(BradenexPrinter dPrinter, List<string> header, List<List<string>> rows)
        {
            string content;
            if (dPrinter.JsonFormat)
            {
                // Each header name is paired with the cell at the same position, so a row shorter
                // than the header throws, and a duplicate column name makes ToDictionary throw.
                // UnsafeRelaxedJsonEscaping leaves non-ASCII text such as Chinese unescaped.
                content = JsonSerializer.Serialize(rows.Select(row => header.Select((col, i) => new { col, v = row[i] }).ToDictionary(x => x.col, x => x.v)),
                    new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            }
            else
            {
                string separator = UtilString.ValueOr(dPrinter.Separator, ",");
                // IgnoreHeader drops only the header line, and every line, the last included, ends
                // with CRLF.
                IEnumerable<List<string>> lines = dPrinter.IgnoreHeader ? rows : new[] { header }.Concat(rows);
                content = string.Join("\r\n", lines.Select(row => string.Join(separator, row))) + "\r\n";
            }
            // A FileType of ".csv" becomes "csv"; without one the extension is json or txt to
            // match the format.
            string ext = UtilString.ValueOr(dPrinter.FileType, dPrinter.JsonFormat ? "json" : "txt").TrimStart('.');
            string file = UtilFile.Combine(dPrinter.Path, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "." + ext);
            if (!UtilFile.WriteFile(file, content, UtilString.ValueOr(dPrinter.CharSet, "UTF-8")))
            {
                throw new CommonException("写入打印文件失败：" + file);
            }
            Log.Info("打印数据已写入文件：" + file);
        }
    }
}
