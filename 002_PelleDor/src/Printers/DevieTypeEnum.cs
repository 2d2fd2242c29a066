/*
 * Device type codes, with INVALID as 0 and two named types as 1 and 2.
 */
namespace PelleDor.Printers
{
    public enum DevieTypeEnum
    {
        INVALID = 0,
        TMGOS = 1,
        ZALLEDEX = 2
    }


}
