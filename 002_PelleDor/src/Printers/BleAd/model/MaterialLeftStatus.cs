/*
 * Decodes the label kind and a remaining length from bytes 7 and 8 of the custom data, which needs
 * at least nine bytes.
 */
using PelleDor.Utils;

namespace PelleDor.Printers.BleAd.model
{
    public class MaterialLeftStatus : AbstractItemStatus
    {
        public bool IsDieCuttingLabel { get; }

        public int Length { get; }

        public MaterialLeftStatus(byte[] customData)
        {
            if (customData != null && customData.Length > 8)
            {
                this.StatusValid = true;
                var temp = DataTransferHelper.GetBit(customData[7], 7) + "" + DataTransferHelper.GetBit(customData[7], 6);
                // Bits 7 and 6 reading "10" mean not die-cut and "11" mean die-cut; "00" and "01"
                // leave the default false.
                if (temp == "10")
                {
                    this.IsDieCuttingLabel = false;
                }
                else if (temp == "11")
                {
                    this.IsDieCuttingLabel = true;
                }
                // Bytes 7 and 8 form a big-endian 16-bit value, e.g. 0x81 and 0x00 give 129 × 256
                // = 33024, before BitExtracted picks out the length.
                var len = (customData[7] * 256) + customData[8];
                this.Length = DataTransferHelper.BitExtracted(len, 14, 1);
            }
            else
            {
                this.StatusValid = false;
            }
        }
    }

}
