namespace LabelManager2
{
    /// <summary>
    /// Embedded enum identified by type library GUID and full name, so values must stay as
    /// declared.
    /// </summary>
    [System.Runtime.InteropServices.TypeIdentifier("3624B9C2-9E5D-11D3-A896-00C04F324E22", "LabelManager2.enumCounterBase")]
    public enum enumCounterBase
    {
        /// <summary>
        /// Each value equals the radix: 0x1A is 26 letters, 0x24 is 36 digits plus letters. 0xff
        /// marks a custom base, not a radix.
        /// </summary>
        lppxBaseAlphabetic = 0x1A,
        lppxBaseAlphaNumeric = 0x24,
        lppxBaseBinary = 2,
        lppxBaseCustom = 0xff,
        lppxBaseDecimal = 10,
        lppxBaseHexadecimal = 0x10,
        lppxBaseOctal = 8
    }

    [System.Runtime.InteropServices.TypeIdentifier("3624B9C2-9E5D-11D3-A896-00C04F324E22", "LabelManager2.enumKindOfPrinters")]
    public enum enumKindOfPrinters
    {
        /// <summary>
        /// 3 equals 1 OR 2, covering both other kinds.
        /// </summary>
        lppxAllPrinters = 3,
        lppxInternalPrinters = 1,
        lppxWindowsPrinters = 2
    }
}
