/*
 * Decodes power-source flags from byte 1 and the battery capacity from byte 2 of the custom data,
 * which needs at least three bytes.
 */
using PelleDor.Utils;

namespace PelleDor.Printers.BleAd.model
{
    public class PowerStatus : AbstractItemStatus
    {
        public bool AdapterInUse { get; }

        public bool LiBatteryInUse { get; }

        public bool DryBatteryInUse { get; }

        public byte BatteryCapacity { get; }

        public bool IsConnectable { get; }

        public bool IsAdapterInUse()
        {
            return this.AdapterInUse;
        }

        public PowerStatus(byte[] customData)
        {
            if (customData != null && customData.Length > 2)
            {
                this.StatusValid = true;
                this.AdapterInUse = DataTransferHelper.GetBit(customData[1], 0) == 1;
                this.LiBatteryInUse = DataTransferHelper.GetBit(customData[1], 1) == 1;
                this.DryBatteryInUse = DataTransferHelper.GetBit(customData[1], 2) == 1;
                // The test is inverted: the device counts as connectable when bit 6 is clear. When
                // StatusValid is false, this stays false, as do all other fields.
                this.IsConnectable = DataTransferHelper.GetBit(customData[1], 6) != 1;
                this.BatteryCapacity = customData[2];
            }
            else
            {
                this.StatusValid = false;
            }
        }
    }
}
