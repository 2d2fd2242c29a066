namespace PelleDor.Utils
{
    /// <summary>
    /// Protocol identifiers for the two printer families, kept as canonical 128-bit UUID strings so
    /// they can be parsed into GUIDs.
    /// </summary>
    public class BluetoothModuleConstant
    {
        public const string GT3000_SERVICE_UUID = "0003cdd0-0000-1000-8000-00805f9b0131";
        public const string GT3000_CHARACTERISTIC_WRITE_UUID = "0003cdd2-0000-1000-8000-00805f9b0131";
        public const string GT3000_CHARACTERISTIC_NOTIFY_UUID = "0003cdd1-0000-1000-8000-00805f9b0131";

        /// <summary>
        /// Standard client characteristic configuration descriptor, written to enable notifications
        /// on the notify characteristic.
        /// </summary>
        public const string CLIENT_CHARACTERISTIC_CONFIG = "00002902-0000-1000-8000-00805f9b34fb";

        public const string PoVX_SERVICE_UUID = "569a1101-b87f-490c-92cb-11ba5ea5167c";
        public const string PoVX_CHARACTERISTIC_WRITE_UUID = "569a2001-b87f-490c-92cb-11ba5ea5167c";
        public const string PoVX_CHARACTERISTIC_NOTIFY_UUID = "569a2000-b87f-490c-92cb-11ba5ea5167c";

        /// <summary>
        /// Payload size per BLE write in bytes; 20 is the size left by the default ATT MTU of 23.
        /// </summary>
        public const int MTU_BLE_DEFAULT = 20;
        public const int MTU_BLE_WINDOWS = 185;

    }
}
