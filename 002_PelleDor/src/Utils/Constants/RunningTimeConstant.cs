namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// Key names in the status tree for running hours by power source.
    /// </summary>
    public class RunningTimeConstant
    {
        public const string TOTAL_HOURS = "TOTAL_HOURS";
        public const string DC_POWER_HOURS = "DC_POWER_HOURS";
        public const string LI_POWER_HOURS = "LI_POWER_HOURS";
        public const string AA_POWER_HOURS = "AA_POWER_HOURS";

    }
}
