/*
 * Enums naming a printer's connection kind, a log entry's kind and a printer command language.
 */
namespace PrintWorker.ALabel
{
    /// <summary>
    /// The values do not follow the listed order (LPT is 1, DRV is 2), so stored or compared
    /// numbers must use these exact values.
    /// </summary>
    public enum DeviceType
    {
        COM = 0,
        DRV = 2,
        LPT = 1,
        TCP = 3
    }

    public enum LogType
    {
        Error = 1,
        Print = 0
    }

    public enum ProgrammingLanguage
    {
        CPCL = 2,
        EPL = 1,
        ZPL = 0
    }
}
