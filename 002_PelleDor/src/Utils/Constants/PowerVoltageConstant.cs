namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// Key names in the status tree for voltage readings by power source.
    /// </summary>
    public class PowerVoltageConstant
    {
        public const string DC_VOLTAGE = "DC_VOLTAGE";
        public const string AA_VOLTAGE = "AA_VOLTAGE";
        public const string LI_VOLTAGE = "LI_VOLTAGE";
    }
}
