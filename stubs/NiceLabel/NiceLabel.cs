// Stand-in for the NiceLabel .NET SDK (NiceLabel.SDK), which needs the NiceLabel program: only the members
// PrintWorker calls. A label file is the stand-in's JSON form (LabelSoftwareCommon/LabelFile.cs).
using LabelSoftwareCommon;
using System;
using System.Collections.Generic;
using System.IO;

namespace NiceLabel.SDK
{
    public class SDKException : Exception { public SDKException(string message) : base(message) { } }
    public enum FormatPreviewSide { FrontSide }

    public static class PrintEngineFactory
    {
        /// <summary>
        /// Nothing here reads this path, which the real SDK uses to find its files.
        /// </summary>
        public static string SDKFilesPath { get; set; }
        public static PrintEngine PrintEngine { get; } = new PrintEngine();
    }

    public class PrintEngine
    {
        public bool Initialized { get; private set; }
        /// <summary>
        /// Initialize only sets the flag here, where the real engine loads the NiceLabel print
        /// engine.
        /// </summary>
        public void Initialize() => Initialized = true;
        public ILabel OpenLabel(string fileName) => Initialized ? new Label(fileName) : throw new SDKException("The print engine is not initialized.");
    }

    public interface IVariable
    {
        string Name { get; }
        string CurrentValue { get; }
        string VariableType { get; }
        void SetValue(string value);
    }

    public class Variable : LabelVar, IVariable
    {
        public string CurrentValue => Value;
        public string VariableType => Type;
        public void SetValue(string value) => Value = value;
    }

    public interface ILabelPreviewSettings
    {
        bool PreviewToFile { get; set; }
        string ImageFormat { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        string Destination { get; set; }
        FormatPreviewSide FormatPreviewSide { get; set; }
    }

    /// <summary>The image is PNG, Width pixels wide.</summary>
    public class LabelPreviewSettings : ILabelPreviewSettings
    {
        public bool PreviewToFile { get; set; }
        public string ImageFormat { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Destination { get; set; }
        public FormatPreviewSide FormatPreviewSide { get; set; }
    }

    public interface ISessionPrintRequest { }
    class SessionPrintRequest : List<string[]>, ISessionPrintRequest { }

    public class PrintSettings { public string JobName, PrinterName; public int IdenticalCopies; }
    /// <summary>Sizes in 1/1000 mm.</summary>
    public class LabelSettings { public double Width, Height; public string Orientation; }

    public interface ILabel
    {
        VarList<Variable> Variables { get; }
        PrintSettings PrintSettings { get; }
        LabelSettings LabelSettings { get; }
        ISessionPrintRequest StartSessionPrint();
        void SessionPrint(int quantity, ISessionPrintRequest request);
        void EndSessionPrint(ISessionPrintRequest request);
        object GetLabelPreview(ILabelPreviewSettings settings);
    }

    class Label : ILabel
    {
        readonly LabelFile<Variable> label;

        public Label(string fileName)
        {
            label = LabelFile<Variable>.Load(fileName);
            LabelSettings = new LabelSettings { Width = label.Width * 1000, Height = label.Height * 1000, Orientation = label.Orientation };
        }

        public VarList<Variable> Variables => label.Variables;
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        public LabelSettings LabelSettings { get; }

        public ISessionPrintRequest StartSessionPrint() => new SessionPrintRequest();

        /// <summary>Adds quantity labels of the current values to the session.</summary>
        public void SessionPrint(int quantity, ISessionPrintRequest request)
        {
            for (int i = 0; i < quantity; i++) ((SessionPrintRequest)request).AddRange(label.Pages());
        }

        public void EndSessionPrint(ISessionPrintRequest request)
            => label.Print((SessionPrintRequest)request, PrintSettings.PrinterName, PrintSettings.IdenticalCopies, PrintSettings.JobName);

        /// <summary>PNG bytes, or the Destination file's name when PreviewToFile.</summary>
        public object GetLabelPreview(ILabelPreviewSettings settings)
        {
            // ImageFormat, Height and FormatPreviewSide are ignored. The preview is always a PNG
            // whose width follows Width, unlike the SDK, which writes the format named in
            // ImageFormat.
            byte[] png = label.Png(label.Pages()[0], settings.Width * 25.4f / label.Width, false);
            if (!settings.PreviewToFile) return png;
            File.WriteAllBytes(settings.Destination, png);
            return settings.Destination;
        }
    }
}
