/*
 * Reads three error flags from GetBit positions 0, 1 and 2 of byte 0 of the custom data.
 */
using PelleDor.Printers.BleAd;
using PelleDor.Utils;

namespace PelleDor.Printers.BleAd.model
{
    public class ErrorStatus : AbstractItemStatus
    {
        public bool ScissorsError { get; }

        public bool CabinOpen { get; }

        public bool InvalidMaterial { get; }

        /// <summary>
        /// Also true when StatusValid is false, because the flags then keep their default false;
        /// only StatusValid tells a clean report from no data.
        /// </summary>
        public bool IsOK()
        {
            return !this.ScissorsError && !this.CabinOpen && !this.InvalidMaterial;
        }

        public ErrorStatus(byte[] customData)
        {
            if (customData != null && customData.Length > 0)
            {
                this.StatusValid = true;
                this.ScissorsError = DataTransferHelper.GetBit(customData[0], 0) == 1;
                this.CabinOpen = DataTransferHelper.GetBit(customData[0], 1) == 1;
                this.InvalidMaterial = DataTransferHelper.GetBit(customData[0], 2) == 1;
            }
            else
            {
                this.StatusValid = false;
            }
        }
    }
}
