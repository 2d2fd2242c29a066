namespace LabelManager2
{
    /// <summary>
    /// Enum of the type library, so values must stay as declared.
    /// </summary>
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
