// Stand-in for CODESOFT's COM automation (LabelManager2), which needs the CODESOFT program: Application and
// Document (the interop files of 003_PrintWorker/src/LabelManager2, built here, lack them), the objects behind
// the interop interfaces, and Lppx2Manager, which hands out the application; only the members PrintWorker
// calls. A label file is the stand-in's JSON form (LabelSoftwareCommon/LabelFile.cs).
using LabelSoftwareCommon;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;

namespace LabelManager2
{
    public interface Application
    {
        Documents Documents { get; }
        void PreloadUI();
    }

    public interface Document : IDocument { }

    public class Lppx2Manager
    {
        /// <summary>
        /// Each call makes a new application with its own list of open documents, where the real
        /// manager reaches the CODESOFT application over COM.
        /// </summary>
        public Application GetApplication() => new CsApplication();
    }

    /// <summary>The application keeps the list of its open documents.</summary>
    class CsApplication : Application, Documents
    {
        readonly List<Document> open = new List<Document>();
        public Documents Documents => this;
        public void PreloadUI() { }

        public Document Open(string strDocName, bool ReadOnly)
        {
            Document document = new CsDocument(strDocName, open);
            open.Add(document);
            return document;
        }

        public Document _Item(object Key) => Key is string name ? open.Find(d => d._Name == name) : open[Convert.ToInt32(Key) - 1];

        public void CloseAll(bool Save)
        {
            foreach (Document document in open.ToArray()) document.Close(Save);
        }
    }

    /// <summary>Format sizes in 1/100 mm.</summary>
    class CsDocument : Document
    {
        readonly LabelFile<CsVariable> label;
        readonly List<Document> open;

        public CsDocument(string fileName, List<Document> open)
        {
            label = LabelFile<CsVariable>.Load(fileName);
            this.open = open;
            _Name = PrintName = Path.GetFileName(fileName);
            Variables = new CsVariables(label.Variables);
            Format = new CsFormat { LabelWidth = (int)(label.Width * 100), LabelHeight = (int)(label.Height * 100), Portrait = !label.IsLandscape() };
            Printer = new CsPrinter { Name = new PrinterSettings().PrinterName };
        }

        public Variables Variables { get; set; }
        public string _Name { get; set; }
        public Printer Printer { get; set; }
        public Format Format { get; set; }
        public string PrintName { get; set; }

        /// <summary>
        /// InterCut, PageCopy, NoFrom and FileName are ignored, though CODESOFT uses them. Here one
        /// job prints each page Quantity times LabelCopy times.
        /// </summary>
        public short PrintLabel(int Quantity, int LabelCopy, int InterCut, int PageCopy, int NoFrom, string FileName)
        {
            label.Print(label.Pages(), Printer.Name, Quantity * LabelCopy, PrintName);
            return 0;
        }

        /// <summary>
        /// FormFeed does nothing and returns 0, while CODESOFT feeds a label through the printer.
        /// </summary>
        public short FormFeed() => 0;

        public void Close(bool Save)
        {
            if (Save) label.Save();
            open.Remove(this);
        }

        /// <summary>PNG bytes; 100 percent is 96 dpi.</summary>
        public object GetPreview(bool DrawBorder, bool Color, int nPercent) => label.Png(label.Pages()[0], 0.96f * nPercent, DrawBorder);
    }

    /// <summary>Keys are names or 1-based indexes; every variable of the label is free.</summary>
    class CsVariables : Variables, FreeVariables
    {
        readonly VarList<CsVariable> list;
        public CsVariables(VarList<CsVariable> list) { this.list = list; }
        CsVariable Get(object key) => key is string name ? list[name] : list[Convert.ToInt32(key) - 1];
        public Variable Item(object Key) => Get(Key);
        public Variable _Item(object Key) => Get(Key);
        Free FreeVariables.Item(object Key) => Get(Key);
        Free FreeVariables._Item(object Key) => Get(Key);
        public FreeVariables FreeVariables { get => this; set { } }
        public short Count { get => (short)list.Count; set { } }
    }

    class CsVariable : LabelVar, Free, Variable
    {
        enumCounterBase Free.BaseType { get => Enum.TryParse(Type, out enumCounterBase b) ? b : enumCounterBase.lppxBaseDecimal; set => Type = value.ToString(); }
        string Free._Value { get => Value; set => Value = value; }
        string Variable._Value { get => Value; set => Value = value; }
    }

    class CsFormat : Format
    {
        public int LabelHeight { get; set; }
        public int LabelWidth { get; set; }
        public bool Portrait { get; set; }
    }

    class CsPrinter : Printer
    {
        public string Name { get; set; }
        public string _FullName { get => Name; set => Name = value; }

        public bool SwitchTo(string strPrinterName, string strPortName, bool DirectAccess)
        {
            Name = strPrinterName;
            return new PrinterSettings { PrinterName = Name }.IsValid;
        }
    }
}
