/*
 * Holds a document name, output file and data type in sequential layout, each marshalled as an
 * ANSI string pointer for native calls.
 */
namespace PrintWorker.ALabel
{
    using BradeNex.Framework.Util;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class DocInfo
    {
        [MarshalAs(UnmanagedType.LPStr)] public string DocName;
        [MarshalAs(UnmanagedType.LPStr)] public string OutputFile;
        [MarshalAs(UnmanagedType.LPStr)] public string DataType;
    }
}
