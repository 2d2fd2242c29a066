// Stand-in for BarTender's .NET print SDK (Seagull.BarTender.Print), which needs the BarTender program:
// only the members PrintWorker calls. A label file is the stand-in's JSON form (LabelSoftwareCommon/LabelFile.cs).
using LabelSoftwareCommon;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Seagull.BarTender.Print
{
    public enum SaveOptions { DoNotSaveChanges, SaveChanges }
    public enum ImageType { PNG }
    public enum ColorDepth { ColorDepth24bit }
    public enum ImageResolution { Resolution300 = 300 }
    public enum OverwriteOptions { Overwrite }
    public enum Orientation { Portrait, Landscape }

    public class Resolution
    {
        public readonly int Dpi;
        public Resolution(int dpi) { Dpi = dpi; }
        public Resolution(ImageResolution resolution) : this((int)resolution) { }
    }

    public class SubString : LabelVar { }
    public class Message { public int ID; public string Text; }
    public class Messages : List<Message> { }
    public class PrintSetup { public string PrinterName; public int IdenticalCopiesOfLabel; }
    /// <summary>Sizes in mm; the paper is the label.</summary>
    public class PageSetup { public double LabelWidth, LabelHeight, PaperWidth, PaperHeight; public Orientation Orientation; }

    public class Engine : IDisposable
    {
        /// <summary>
        /// The start argument is ignored and no program is launched, unlike the real Engine, which
        /// with true starts a BarTender process that Stop later ends.
        /// </summary>
        public Engine(bool start) { }
        public Documents Documents { get; } = new Documents();
        public void Stop(SaveOptions saveOptions) { }
        public void Dispose() { }
    }

    public class Documents
    {
        public LabelFormatDocument Open(string fileName) => new LabelFormatDocument(fileName);
    }

    public class LabelFormatDocument
    {
        readonly LabelFile<SubString> label;
        public readonly PrintSetup PrintSetup = new PrintSetup();
        public readonly PageSetup PageSetup;

        internal LabelFormatDocument(string fileName)
        {
            label = LabelFile<SubString>.Load(fileName);
            PageSetup = new PageSetup
            {
                LabelWidth = label.Width, LabelHeight = label.Height, PaperWidth = label.Width, PaperHeight = label.Height,
                Orientation = label.IsLandscape() ? Orientation.Landscape : Orientation.Portrait
            };
        }

        public string FileName => label.FileName;
        public VarList<SubString> SubStrings => label.Variables;

        /// <summary>
        /// Print returns nothing here, where the real LabelFormatDocument.Print returns a Result
        /// telling whether the job went through.
        /// </summary>
        public void Print() => label.Print(label.Pages(), PrintSetup.PrinterName, PrintSetup.IdenticalCopiesOfLabel, Path.GetFileName(FileName));

        public void Close(SaveOptions saveOptions)
        {
            if (saveOptions == SaveOptions.SaveChanges) label.Save();
        }

        public void ExportImageToFile(string fileName, ImageType type, ColorDepth colorDepth, Resolution resolution, OverwriteOptions overwrite)
            => File.WriteAllBytes(fileName, label.Png(label.Pages()[0], resolution.Dpi, false));

        /// <summary>range: a page number or "first-last"; %PageNumber% in fileName takes each page's number.</summary>
        public void ExportPrintPreviewRangeToFile(string range, string directory, string fileName, ImageType type, ColorDepth colorDepth,
            Resolution resolution, Color backColor, OverwriteOptions overwrite, bool option1, bool option2, out Messages messages)
        {
            // backColor is ignored: every exported page is drawn on white, where the real export
            // fills the background with the colour given.
            messages = new Messages();
            List<string[]> pages = label.Pages();
            string[] ends = range.Split('-');
            for (int p = int.Parse(ends[0]); p <= int.Parse(ends[ends.Length - 1]); p++)
            {
                if (p < 1 || p > pages.Count) messages.Add(new Message { ID = 1, Text = "No page " + p });
                else File.WriteAllBytes(Path.Combine(directory, fileName.Replace("%PageNumber%", p.ToString())), label.Png(pages[p - 1], resolution.Dpi, false));
            }
        }
    }
}
