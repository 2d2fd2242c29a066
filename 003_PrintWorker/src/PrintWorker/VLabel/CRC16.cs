/*
 * Computes the MODBUS CRC-16 of a byte sequence and returns it as two bytes, low byte first. The
 * string overload parses hex byte text separated by spaces or commas, and the range overload
 * copies a slice. Both end in the byte-array routine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace PrintWorker.VLabel
{
    public static class CRC16
    {
        /// <summary>
        /// 计算 MODBUS CRC16 校验码，低字节在前高字节在后
        /// </summary>
        /// <param name="data">待校验数据</param>
        public static byte[] CRCCalc(byte[] data)
        {
            // = {0x01, 0x03, 0x00, 0x00, 0x00, 0x02};
            int len = data.Length;
            // Starts from 0xFFFF with the reflected polynomial 0xA001. Each byte is XORed into the
            // low bits, then eight right shifts follow, and the polynomial is XORed in whenever
            // the bit shifted out was 1.
            int CRC = 0xFFFF;
            for (int n = 0; n < len; n++)
            {
                CRC = (CRC ^ data[n]);
                for (int i = 0; i < 8; i++)
                {
                    int TT;
                    TT = CRC & 1;
                    CRC = CRC >> 1;
                    // These masks keep CRC within 16 bits after every shift.
                    CRC = CRC & 0x7fff;
                    if (TT == 1)
                    {
                        CRC = CRC ^ 0xA001;
                    }
                    CRC = CRC & 0xffff;
                }
            }

            byte[] CRCb = new byte[2];
            CRCb[1] = (byte)((CRC >> 8) & 0xFF);  // 高位置
            CRCb[0] = (byte)(CRC & 0xFF);   // 低位置
            return CRCb;
        }
        public static byte[] CRCCalc(string data)
        {
            //01,03,00,00,00,02
            //移除空格以及""
            //以空格为单位转换为数组
            //创建集合
            //遍历循环转换为字节并存到list
            //将list转换数组
            IEnumerable<string> crc16StringArr;
            // Without a comma, the text is split on single spaces and empty pieces from repeated
            // spaces are dropped. With commas, all spaces are removed and empty pieces are kept,
            // so a trailing comma makes byte.Parse throw. "0x01 0x03" and "01,03" both yield bytes
            // 1 and 3.
            if (!data.Contains(','))
            {
                crc16StringArr = data.Replace("0x", "")
                .Replace("0X", "")
                .Split(' ').ToList()
                .Where(u => u != "");
            }
            else
            {
                crc16StringArr = data.Replace(" ", "")
                .Replace("0x", "")
                .Replace("0X", "")
                .Trim()
                .Split(',');
            }

            List<byte> data_List = new List<byte>();
            foreach (string arr in crc16StringArr)
            {
                // Each piece must be a hex value from 00 to FF; a longer value overflows and
                // throws.
                data_List.Add(byte.Parse(arr, NumberStyles.AllowHexSpecifier));
            }
            byte[] dataArr = data_List.ToArray();
            byte[] c = CRCCalc(dataArr);
            return c;
        }
        /// <summary>
        /// 计算 MODBUS CRC16 校验码，低字节在前高字节在后
        /// </summary>
        /// <param name="data">待校验数据数组</param>
        /// <param name="offset">校验范围起始索引</param>
        /// <param name="length">校验范围长度</param>
        public static byte[] CRCCalc(byte[] data, int offset, int length)
        {
            // Skip and Take clamp to the array, so an offset or length past the end gives a
            // shorter or empty slice instead of throwing. An empty slice returns FF FF.
            byte[] data_subs = data.Skip(offset).Take(length).ToArray();
            return CRCCalc(data_subs);
        }
    }
}
