/*
 * Static helpers that FWClient uses to split the image payload into frames, format bytes for logs,
 * and read the printer's mode and serial from a handshake reply. The handshake helpers decode the
 * reply payload as UTF-8 and search for fixed markers. "GT3000" or "GT100" means app mode, and
 * "BOOT1V" or "BOOT2V" means boot mode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PelleDor.Utils;

namespace PelleDor.Firmware
{
    public class FWUtils
    {
        /// <summary>
        /// The chunk count is rounded up: 5000 bytes at 2048 per chunk gives 5000 / 2048 = 2, plus
        /// 1 for the remainder, for 3 chunks. dataOneTime must be positive. Each chunk is copied
        /// into its own array.
        /// </summary>
        public static byte[][] ChunkArray(byte[] data, int dataOneTime)
        {
            int i = 0;
            int length = data.Length;
            byte[][] chunkArray = new byte[length / dataOneTime + ((length % dataOneTime != 0) ? 1 : 0)][];
            for (i = 0; i < length; i += dataOneTime)
            {
                byte[] sub = DataTransferHelper.SubArray(data, i, i + dataOneTime);
                chunkArray[i / dataOneTime] = new byte[sub.Length];
                sub.CopyTo(chunkArray[i / dataOneTime], 0);
            }
            return chunkArray;
        }

        public static string GetStringFromBytes(byte[] bytes)
        {
            string str = "";
            for (int i = 0; i < bytes.Length; i++)
            {
                str += bytes[i] + " ";
            }
            return str;
        }

        /// <summary>
        /// App markers are checked before boot markers, so a reply containing both counts as App; a
        /// reply without any marker returns Invalid, and StartUpdate stops on that.
        /// </summary>
        public static PrinterMode CurrentMode(FWDataPackage resHandShake)
        {
            string str = Encoding.UTF8.GetString(resHandShake.ucSourceData);
            int index = str.IndexOf("GT3000");
            if (index > -1 || (index = str.IndexOf("GT100")) > -1)
            {
                LoggerUtils.Logger.Info("Current mode is App.");
                return PrinterMode.App;
            }
            index = str.IndexOf("BOOT1V");
            if (index > -1 || (index = str.IndexOf("BOOT2V")) > -1)
            {
                LoggerUtils.Logger.Info("Current mode is Boot.");
                return PrinterMode.Boot;
            }
            LoggerUtils.Logger.Info("Method invoke error, must pass Handshake reponse to it.");
            return PrinterMode.Invalid;
        }

        /// <summary>
        /// Returns the 12 bytes that follow the first marker found, checking GT3000, GT100, BOOT1V
        /// and BOOT2V in turn. The offset of 6 or 5 is the marker's length, so GT3000 at index 2
        /// yields bytes 8 to 19. With no marker it returns null, which StartUpdate checks before
        /// the update-parameter step.
        /// </summary>
        internal static byte[] GetSerial(FWDataPackage resHandShake)
        {
            string serial = Encoding.UTF8.GetString(resHandShake.ucSourceData);
            int index = serial.IndexOf("GT3000"); //The leading characters always the same.
            if (index > -1)
            {
                return DataTransferHelper.SubArray(resHandShake.ucSourceData, index + 6, index + 6 + 12);
            }
            else
            {
                index = serial.IndexOf("GT100");
                if (index > -1)
                {
                    return DataTransferHelper.SubArray(resHandShake.ucSourceData, index + 5, index + 5 + 12);
                }
            }
            index = serial.IndexOf("BOOT1V");
            if (index > -1)
            {
                return DataTransferHelper.SubArray(resHandShake.ucSourceData, index + 6, index + 6 + 12);
            }
            index = serial.IndexOf("BOOT2V");
            if (index > -1)
            {
                return DataTransferHelper.SubArray(resHandShake.ucSourceData, index + 6, index + 6 + 12);
            }
            return null;
        }
        
    }
}
