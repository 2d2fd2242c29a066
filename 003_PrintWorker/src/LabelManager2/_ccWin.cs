/*
 * Declares two late-bound COM dispatch interfaces: a Variables collection that hands out Variable
 * objects, each holding a string value. A caller looks a Variable up by passing an object key,
 * which is marshaled as a VARIANT, to Item (DispId 11) or to the default member _Item (DispId 0).
 * The collection also exposes a read-write FreeVariables property. Every string crosses the
 * boundary as a BSTR.
 */
namespace LabelManager2
{
    /// <summary>
    /// COM interop type resolved by GUID at run time, so the GUID, dispatch IDs and BStr
    /// marshaling must match the registered type library exactly. Members are late-bound through
    /// IDispatch, so a wrong DispId fails only when called.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("_Value")]
    [System.Runtime.InteropServices.Guid("3624B9DD-9E5D-11D3-A896-00C04F324E22")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface Variable
    {
        // Properties

        [System.Runtime.InteropServices.DispId(0)]
        string _Value { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0)][param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] set; }

        /// <summary>
        /// Value (DispId 2) and _Value (DispId 0) are separate dispatch entries. Only _Value is the
        /// default member, so a late-bound read of the object without a property name reaches
        /// DispId 0.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        string Value { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(2)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(2)][param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] set; }
    }

    /// <summary>
    /// The GUID differs from Variable's and must match the collection's own registered interface.
    /// The key parameters use UnmanagedType.Struct, so any boxed object is passed as a VARIANT;
    /// which key kinds are accepted is decided by the COM server.
    /// </summary>
    [System.Runtime.InteropServices.ComImport]
    [System.Reflection.DefaultMember("_Item")]
    [System.Runtime.InteropServices.Guid("3624B9CF-9E5D-11D3-A896-00C04F324E22")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface Variables
    {
        // Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(11)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Variable Item([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.In] object Key);
        /// <summary>
        /// _Item is the member named by DefaultMember, so indexing the collection late-bound
        /// without a method name dispatches here rather than to Item.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig | System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(0)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
        Variable _Item([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct), System.Runtime.InteropServices.In] object Key);

        // Properties

        [System.Runtime.InteropServices.DispId(1)]
        FreeVariables FreeVariables { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)][return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall), System.Runtime.InteropServices.DispId(1)][param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] set; }
    }
}
