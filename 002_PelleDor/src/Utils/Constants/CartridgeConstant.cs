namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// The codes are not in size order; 16 mm uses 13 and 0x07 is reserved for errors.
    /// </summary>
    public class CartridgeConstant
    {
        /// <summary>
        /// 6mm
        /// </summary>
        public const int TYPE_MM_6 = 0x00;
        /// <summary>
        /// 10mm
        /// </summary>
        public const int TYPE_MM_10 = 0x01;
        /// <summary>
        /// 12mm
        /// </summary>
        public const int TYPE_MM_12 = 0x02;
        /// <summary>
        /// 14mm
        /// </summary>
        public const int TYPE_MM_14 = 0x03;
        /// <summary>
        /// 16mm
        /// </summary>
        public const int TYPE_MM_16 = 13;
        /// <summary>
        /// 18mm
        /// </summary>
        public const int TYPE_MM_18 = 0x04;
        /// <summary>
        /// 22mm
        /// </summary>
        public const int TYPE_MM_22 = 0x05;
        /// <summary>
        /// 24mm
        /// </summary>
        public const int TYPE_MM_24 = 0x06;
        /// <summary>
        /// 26mm
        /// </summary>
        public const int TYPE_MM_26 = 0x08;
        /// <summary>
        /// 28mm
        /// </summary>
        public const int TYPE_MM_28 = 0x09;
        /// <summary>
        /// 32mm
        /// </summary>
        public const int TYPE_MM_32 = 0x0A;
        /// <summary>
        /// 36mm
        /// </summary>
        public const int TYPE_MM_36 = 0x0B;
        /// <summary>
        /// 40mm
        /// </summary>
        public const int TYPE_MM_40 = 0x0C;
        /// <summary>
        /// error or special type
        /// </summary>
        public const int TYPE_MM_EXCEPTION = 0x07;


        /// <summary>
        /// Values for the status byte of the MCU status response; they share a range with nothing
        /// else.
        /// </summary>
        public const int STATUS_CARTRIDGE_VALID = 0;//カートリッジ装着                      //byte values for EMIT_MCUSTATUS_RES
        public const int STATUS_CARTRIDGE_INVALID = 1;//unsupported cartridge
        public const int STATUS_CARTRIDGE_UNMOUNT = 2;//カートリッジ未装着
        public const int STATUS_CUTTER_ERROR = 3;
        public const int STATUS_CABIN_OPEN = 4;//OPEN_STATUS
        public const int STATUS_CANCEL_PRINT = 5;//印刷中断
        public const int VALIDATION_ERROR = 6;

    }
}
