// Stand-in helper shared by the BarTender, NiceLabel and CodeSoft stand-ins: their label file, a JSON text
// with sizes in mm, e.g. {"width":60,"height":40,"orientation":"Landscape","database":"rows.csv",
// "variables":[{"name":"code","type":"Text","value":"A1"}]}. "database" (optional, beside the label file)
// is a CSV whose header names variables: one label per row. A label is drawn as its values, one a line.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace LabelSoftwareCommon
{
    public class LabelVar
    {
        public string Name { get; set; }
        public string Type { get; set; } = "Text";
        public string Value { get; set; }
    }

    public class VarList<T> : List<T> where T : LabelVar
    {
        public T this[string name] => Find(v => v.Name == name) ?? throw new KeyNotFoundException(name);
    }

    internal class LabelFile<T> where T : LabelVar
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
        public string FileName;
        public float Width { get; set; }
        public float Height { get; set; }
        public string Orientation { get; set; } = "Portrait";
        public string Database { get; set; }
        public VarList<T> Variables { get; set; } = new VarList<T>();

        public static LabelFile<T> Load(string fileName)
        {
            LabelFile<T> label = JsonSerializer.Deserialize<LabelFile<T>>(File.ReadAllText(fileName), options);
            label.FileName = fileName;
            return label;
        }

        public void Save() => File.WriteAllText(FileName, JsonSerializer.Serialize(this, options));

        public bool IsLandscape() => "Landscape".Equals(Orientation, StringComparison.OrdinalIgnoreCase);

        /// <summary>The values of the labels to print: the current ones, or one set per row of the database.</summary>
        public List<string[]> Pages()
        {
            string[] values = Variables.Select(v => v.Value).ToArray();
            if (string.IsNullOrEmpty(Database)) return new List<string[]> { values };
            string[] lines = File.ReadAllLines(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FileName)), Database));
            string[] head = Cells(lines[0]);
            return lines.Skip(1).Where(l => l.Length > 0).Select(Cells).Select(row => Variables.Select((v, i) =>
            {
                int c = Array.FindIndex(head, h => h.Equals(v.Name, StringComparison.OrdinalIgnoreCase));
                return c >= 0 && c < row.Length ? row[c] : values[i];
            }).ToArray()).ToList();
        }

        static string[] Cells(string line) => Regex.Matches(line, "(?<=^|,)(\"[^\"]*\"|[^,]*)").Cast<Match>().Select(m => m.Value.Trim('"')).ToArray();

        Bitmap Draw(string[] values, float dpi, bool border)
        {
            float s = dpi / 25.4f, line = Height * s / Math.Max(values.Length, 1);
            Bitmap bitmap = new Bitmap(Math.Max(1, (int)(Width * s)), Math.Max(1, (int)(Height * s)));
            bitmap.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, line * 0.6f, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                for (int i = 0; i < values.Length; i++)
                    g.DrawString(values[i] ?? "", font, Brushes.Black, new RectangleF(0, i * line, bitmap.Width, line));
                if (border) g.DrawRectangle(Pens.Black, 0, 0, bitmap.Width - 1, bitmap.Height - 1);
            }
            return bitmap;
        }

        public byte[] Png(string[] values, float dpi, bool border)
        {
            using (Bitmap bitmap = Draw(values, dpi, border))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>Prints each page copies times, in one job, on paper of the label's size, to the printer named (or the default one).</summary>
        public void Print(List<string[]> pages, string printerName, int copies, string jobName)
        {
            copies = Math.Max(copies, 1);
            using (PrintDocument doc = new PrintDocument { DocumentName = jobName })
            {
                if (!string.IsNullOrEmpty(printerName)) doc.PrinterSettings.PrinterName = printerName;
                if (!doc.PrinterSettings.IsValid) throw new InvalidPrinterException(doc.PrinterSettings);
                doc.DefaultPageSettings.PaperSize = new PaperSize("Label", (int)(Width / 0.254f), (int)(Height / 0.254f));
                int page = 0;
                doc.PrintPage += (sender, e) =>
                {
                    using (Bitmap bitmap = Draw(pages[page / copies], 300, false))
                        e.Graphics.DrawImage(bitmap, 0, 0, Width / 0.254f, Height / 0.254f);
                    e.HasMorePages = ++page < pages.Count * copies;
                };
                if (pages.Count > 0) doc.Print();
            }
        }
    }
}
