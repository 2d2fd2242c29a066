/*
 * Holds the one-byte command codes carried in the command field of firmware frames. These cover
 * both the requests FWClient sends (handshake, boot switch, erase, data, completion, app switch)
 * and the reply codes it compares against. It also holds a timeout value and the chunk size used
 * to split the firmware image.
 */
namespace PelleDor.Firmware
{
    public class FWCommandConstant
    {
        public const byte WO_CMD = 0x00;
        public const byte ZZ_CMD = 0x01;
        public const byte XT_CMD = 0x02;
        public const byte DS_CMD = 0x03;
        public const byte DH_CMD = 0x04;
        public const byte SG_CMD = 0x05;
        /// <summary>
        /// FWClient answers this reply by resending the same data frame, up to five transmissions
        /// in total.
        /// </summary>
        public const byte Repeat_CMD = 0x06;
        public const byte BootApplyFail_CMD = 0x07;
        public const byte BootApplyOK_CMD = 0x08;
        public const byte BootApply_CMD = 0x09;
        public const byte BootUpdate_CMD = 0x0A;
        public const byte BootUpdateComp_CMD = 0x0B;
        public const byte BootUpdateOK_CMD = 0x0C;
        public const byte BootUpdateFail_CMD = 0x0D;
        public const byte BootModeAPP_CMD = 0x0E;
        public const byte BootModeBoot_CMD = 0x0F;
        public const byte BootApplyBootOK_CMD = 0x10;
        public const byte BootApplyBootFail_CMD = 0x11;
        public const byte BootApplyAPPOK_CMD = 0x12;
        public const byte BootApplyAPPFail_CMD = 0x13;
        public const int BLE_COMMAND_TIMEOUT = 15000;
        /// <summary>
        /// ConstructUpdateQueue uses this as the payload size per data frame; in the frame's length
        /// field 2048 is encoded as 0x08, 0x00.
        /// </summary>
        public const int BLE_UPDATE_PACKAGE_SIZE = 2048;

        public FWCommandConstant()
        {
        }
 
        }
}
