/*
 * Declares IDispatch-only COM interfaces through which managed code calls an automation server's
 * document collection, documents, free variables, label format and printers. Every member is
 * late-bound: each call goes through IDispatch::Invoke using its DispId, not its name or
 * declaration order, and the runtime supplies every body. The Guid on each interface is the
 * interface ID used when a COM object is cast to that type, so it and every DispId must match the
 * server exactly. IDocument reaches Variables, Printer and Format and prints with PrintLabel,
 * while PrinterSystem.Printers returns a Strings collection read through Count and Item.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace LabelManager2
{
    /// <summary>
    /// DefaultMember names _Item, the DispId 0 member, which COM treats as the default value of the
    /// object.
    /// </summary>
    [ComImport]
    [DefaultMember("_Item")]
    [Guid("3624B9CB-9E5D-11D3-A896-00C04F324E22")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Documents
    {
        /// <summary>
        /// UnmanagedType.Struct on an object parameter sends it as a VARIANT, so the key may be a
        /// number or a string; which kinds the server accepts is its own rule.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Document _Item([In][MarshalAs(UnmanagedType.Struct)] object Key);

        /// <summary>
        /// Default arguments are compiled into each call site, so Open(name) still sends ReadOnly =
        /// false explicitly; the name crosses as a BSTR.
        /// </summary>
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Document Open([In][MarshalAs(UnmanagedType.BStr)] string strDocName, [In] bool ReadOnly = false);

        /// <summary>
        /// CloseAll() with no argument passes Save = true.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CloseAll([In] bool Save = true);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("3624B9CE-9E5D-11D3-A896-00C04F324E22")]
    public interface Format
    {
        /// <summary>
        /// A property getter and setter share one DispId, and IDispatch tells them apart by invoke
        /// kind (get or put), so both accessors must keep the same number.
        /// </summary>
        [DispId(5)]
        int LabelHeight
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(5)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(5)]
            set;
        }

        [DispId(6)]
        int LabelWidth
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(6)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(6)]
            set;
        }

        [DispId(14)]
        bool Portrait
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(14)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(14)]
            set;
        }
    }

    /// <summary>
    /// _Value holds DispId 0 and is the default member; Value at DispId 2 is a separate dispatch
    /// member.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("_Value")]
    [Guid("3624B9E8-9E5D-11D3-A896-00C04F324E22")]
    public interface Free
    {
        /// <summary>
        /// The enum value crosses the boundary as its underlying integer.
        /// </summary>
        [DispId(259)]
        enumCounterBase BaseType
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(259)]
            get;

            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [DispId(259)]
            set;
        }

        /// <summary>
        /// Strings cross as BSTRs both ways: the return attribute covers the getter and the param
        /// attribute covers the setter's value.
        /// </summary>
        [DispId(1)]
        string Name
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string Value
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0)]
        string _Value
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [ComImport]
    [DefaultMember("_Item")]
    [Guid("3624B9D3-9E5D-11D3-A896-00C04F324E22")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface FreeVariables
    {
        /// <summary>
        /// The count comes back as a 16-bit short.
        /// </summary>
        [DispId(1)]
        short Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Item (DispId 4) and _Item (DispId 0) are distinct members with the same VARIANT key;
        /// only _Item is the default.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Free Item([In][MarshalAs(UnmanagedType.Struct)] object Key);

        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Free _Item([In][MarshalAs(UnmanagedType.Struct)] object Key);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("_Name")]
    [Guid("3624B9C6-9E5D-11D3-A896-00C04F324E22")]
    public interface IDocument
    {
        /// <summary>
        /// Interface-typed properties come back as COM interface pointers wrapped in runtime
        /// callable wrappers, and every read invokes the server again.
        /// </summary>
        [DispId(1)]
        Variables Variables
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(0)]
        string _Name
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(4)]
        Printer Printer
        {
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(5)]
        Format Format
        {
            [DispId(5)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(61)]
        string PrintName
        {
            [DispId(61)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(61)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Only Quantity is required; PrintLabel(5) sends 5, 1, 1, 1, 0 and the empty FileName
        /// default. The short result is passed through as the server returns it.
        /// </summary>
        [DispId(20)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        short PrintLabel([In] int Quantity, [In] int LabelCopy = 1, [In] int InterCut = 1, [In] int PageCopy = 1, [In] int NoFrom = 0, [In][MarshalAs(UnmanagedType.BStr)] string FileName = "");

        [DispId(25)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        short FormFeed();

        /// <summary>
        /// Close() with no argument passes Save = true, like CloseAll.
        /// </summary>
        [DispId(26)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Close([In] bool Save = true);

        /// <summary>
        /// The VARIANT result is unwrapped into whatever managed object it carries, and its type is
        /// set by the server.
        /// </summary>
        [DispId(41)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetPreview(bool DrawBorder, bool Color, int nPercent);
    }

    /// <summary>
    /// DefaultMember names _FullName at DispId 0, which is a different member from Name at DispId
    /// 1.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [DefaultMember("_FullName")]
    [Guid("3624B9CC-9E5D-11D3-A896-00C04F324E22")]
    public interface Printer
    {
        [DispId(1)]
        string Name
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(0)]
        string _FullName
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// SwitchTo(name) fills in the empty port default and DirectAccess = false at the call
        /// site; the bool is the server's reply.
        /// </summary>
        [DispId(13)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool SwitchTo([In][MarshalAs(UnmanagedType.BStr)] string strPrinterName, [In][MarshalAs(UnmanagedType.BStr)] string strPortName = "", [In] bool DirectAccess = false);
    }

    [ComImport]
    [Guid("3624B9EF-9E5D-11D3-A896-00C04F324E22")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface PrinterSystem
    {
        /// <summary>
        /// Omitting the argument sends lppxInternalPrinters as the kind.
        /// </summary>
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        Strings Printers([In] enumKindOfPrinters KindOfPrinter = enumKindOfPrinters.lppxInternalPrinters);
    }

    [ComImport]
    [DefaultMember("_Item")]
    [Guid("3624B9CA-9E5D-11D3-A896-00C04F324E22")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Strings
    {
        [DispId(1)]
        short Count
        {
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;

            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        /// <summary>
        /// Unlike the VARIANT keys in Documents and FreeVariables, this key is a plain int, so only
        /// numeric indexes can be passed; Item at DispId 4 below takes the same key.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        string _Item([In] int Key);

        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        string Item([In] int Key);
    }
}
