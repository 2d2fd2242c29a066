namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// Key names in the status tree for battery charge levels.
    /// </summary>
    public class PowerPercentConstant
    {
        public const string AA_PERCENT = "AA_PERCENT";
        public const string LI_PERCENT = "LI_PERCENT";
    }
}
