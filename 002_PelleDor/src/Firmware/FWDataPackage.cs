/*
 * Builds and parses the framed byte messages exchanged with the printer during a firmware update.
 * The constructor lays the header, length, addresses, command, resource ID, optional payload,
 * check byte and end bytes into Data. Execute sends that frame through the connection module and
 * turns the reply bytes back into a FWDataPackage with ConstructFWDataPackage. FWClient then
 * compares the reply's ucCMD against FWCommandConstant codes.
 */
using System.Linq;
using PelleDor.Commands;
using PelleDor.Printers;
using PelleDor.Utils;

namespace PelleDor.Firmware
{
    public class FWDataPackage : AbstractCommand
    {
        private byte[] ucPortType = new byte[] { 0x7b,0x46 };          //{ 0x7b, 0x46 }
        /// <summary>
        /// InitUcFrameLength writes the payload length big-endian, so 2048 bytes become 0x08, 0x00;
        /// without a payload the length stays 0x00, 0x00.
        /// </summary>
        private byte[] ucFrameLength = new byte[] { 0x00, 0x00 };      // length from "ObjAddr" to "SourceData"
        public byte ucCMD { get; private set; }                        // cmd
        public byte[] ucSourceData { get; private set; }               // source data, this byte array's length could be dynamic. It has to be even number.
        private byte ucObjectAddr = 0x00;                              //target address
        private byte ucSourceAddr = 0x00;                              //source address
        private byte ucResourceID = 0x00;                              // resource ID  default 0
        /// <summary>
        /// Taken from the byte sum computed in InitUcCheckBit.
        /// </summary>
        private byte ucCheckBit;                                       // checksum
        private byte[] ucEndBit = new byte[] { 0x7c, 0x7d };           //{ 0x7c, 0x7d }

        /// <summary>
        /// The frame length must be set before the check byte, because the check sum includes both
        /// length bytes.
        /// </summary>
        public FWDataPackage(byte ucCMD, byte[] ucSourceData)
        {
            this.Name = "FirmWare Update";
            this.ucCMD = ucCMD;
            this.ucSourceData = ucSourceData;
            this.InitUcFrameLength();
            this.InitUcCheckBit();
            // The two branches differ only in whether the payload is spliced in; a frame without
            // payload is 11 bytes long.
            if (ucSourceData != null)
            {
                this.Data = DataTransferHelper.MergeByteArray(new byte[][]
                {
                    ucPortType,
                    ucFrameLength,
                    new byte[]
                    {
                        ucObjectAddr
                    },
                    new byte[]
                    {
                        ucSourceAddr
                    },
                    new byte[]
                    {
                        ucCMD
                    },
                    new byte[]
                    {
                        ucResourceID
                    },
                    ucSourceData,
                    new byte[]
                    {
                        ucCheckBit
                    },
                    ucEndBit
                });
                return;
            }
            this.Data = DataTransferHelper.MergeByteArray(new byte[][]
                {
                    ucPortType,
                    ucFrameLength,
                    new byte[]
                    {
                        ucObjectAddr
                    },
                    new byte[]
                    {
                        ucSourceAddr
                    },
                    new byte[]
                    {
                        ucCMD
                    },
                    new byte[]
                    {
                        ucResourceID
                    },
                    new byte[]
                    {
                        ucCheckBit
                    },
                    ucEndBit
                });
        }

        /// <summary>
        /// Returns null when the module gives no response or the reply is shorter than 11 bytes;
        /// FWClient treats both as a timeout.
        /// </summary>
        public FWDataPackage Execute(LanrotorAbstractConnectionModule connectionModule)
        {
            FWDataPackage fincByteParser = null;
            LanroTorResponse response = connectionModule.SendFWPackage(this);
            if (response != null)
            {
                fincByteParser = FWDataPackage.ConstructFWDataPackage(response.ResponseByte);
                LoggerUtils.Logger.Info("FW: Data Package size returned is:" + response.ResponseByte.Length);
            }
            return fincByteParser;
        }

        /// <summary>
        /// Used by ConstructFWDataPackage, which fills the fields straight from reply bytes.
        /// </summary>
        public FWDataPackage()
        {
        }

        protected void InitUcFrameLength()
        {
            LoggerUtils.Logger.Info("FW: Construct DataPackage ucSourceData is null?" + (ucSourceData == null));
            if (this.ucSourceData != null)
            {
                this.ucFrameLength = new byte[]
                {
                    (byte)((this.ucSourceData.Length & 0xFF00) >> 8),
                    (byte)(this.ucSourceData.Length & 0X00FF)
                };
            }
        }

        /// <summary>
        /// Sums, as an int, every byte that comes before the check byte: header, length, addresses,
        /// command, resource ID and payload. The end bytes are excluded. The check byte is element
        /// [1] of DataTransferHelper.GetLowTwoBytes applied to that sum.
        /// </summary>
        protected void InitUcCheckBit()
        {
            int low = 0;
            low += (int)ucPortType[0];
            low += (int)ucPortType[1];
            low += (int)ucFrameLength[0];
            low += (int)ucFrameLength[1];
            low += (int)ucObjectAddr;
            low += (int)ucSourceAddr;
            low += (int)ucCMD;
            low += (int)ucResourceID;
            if (ucSourceData != null)
            {
                for (int i = 0; i < ucSourceData.Length; i++)
                {
                    low += (int)ucSourceData[i];
                }
            }
            ucCheckBit = DataTransferHelper.GetLowTwoBytes(low)[1];
            LoggerUtils.Logger.Info("FW: Construct DataPackage ucCheckBit is :" + ucCheckBit.ToString());
        }

        /// <summary>
        /// Reads a reply with a fixed 8-byte header, a payload, one check byte and two end bytes.
        /// For a 13-byte reply, the payload is bytes 8–9, the check byte is byte 10 and the end
        /// bytes are 11–12.
        /// </summary>
        public static FWDataPackage ConstructFWDataPackage(byte[] response)
        {
            FWDataPackage res = null;
            if (response.Length >= 11)
            {
                int sourceDataIndex = 8;
                // The payload length is derived from the total reply length rather than from the
                // length field; 11 is the size of a frame with an empty payload.
                int sourceDataLength = response.Length - 8 - 3;
                res = new FWDataPackage();
                res.ucPortType = DataTransferHelper.SubArray(response, 0, 2);
                res.ucFrameLength = DataTransferHelper.SubArray(response, 2, 4);
                res.ucObjectAddr = response[4];
                res.ucSourceAddr = response[5];
                res.ucCMD = response[6];
                res.ucResourceID = response[7];
                res.ucSourceData = DataTransferHelper.SubArray(response, sourceDataIndex, sourceDataIndex + sourceDataLength);
                res.ucCheckBit = response[response.Length - 3];
                res.ucEndBit = DataTransferHelper.SubArray(response, response.Length - 2, response.Length);
                // Data keeps the raw reply, so ToString and the logs show the bytes exactly as
                // received.
                res.Data = response;
            }
            else
            {
                LoggerUtils.Logger.Info("FW: response length from printer is " + response.Length + " less than 11, which is invalid.");
            }
            return res;
        }

        /// <summary>
        /// Lists Data as decimal byte values separated by spaces, for logging.
        /// </summary>
        public override string ToString()
        {
            string str = "";
            for (int i = 0; i < this.Data.Length; i++)
            {
                str += this.Data[i] + " ";
            }
            return str;
        }
    }
}
