using System;
using System.Collections.Generic;
using System.Text;
using PelleDor.Utils;

namespace PelleDor.Printers
{
    /// <summary>
    /// One advertisement structure from a Bluetooth LE scan record: a length byte, a type byte,
    /// then the data.
    /// </summary>
    public class AdRecord
    {
        /// <summary>
        /// 0x01 Flags
        /// </summary>
        public const int TYPE_FLAGS = 0x01;
        /// <summary>
        /// 0x02 16 bit uuid
        /// </summary>
        public const int TYPE_UUID16_INC = 0x02;
        /// <summary>
        /// 0x3 16 bit uuid
        /// </summary>
        public const int TYPE_UUID16 = 0x03;
        /// <summary>
        /// 0x04 32 bit-uuid
        /// </summary>
        public const int TYPE_UUID32_INC = 0x04;
        /// <summary>
        /// 0x05 32 bit uuid
        /// </summary>
        public const int TYPE_UUID32 = 0x05;
        /// <summary>
        /// 0x06 128 bit uuid
        /// </summary>
        public const int TYPE_UUID128_INC = 0x06;
        /// <summary>
        /// 0x07 128 bit uuid
        /// </summary>
        public const int TYPE_UUID128 = 0x07;
        /// <summary>
        /// 0x08 Name – Shortened
        /// </summary>
        public const int TYPE_NAME_SHORT = 0x08;
        /// <summary>
        /// 0x09 Name – Complete
        /// </summary>
        public const int TYPE_NAME = 0x09;
        /// <summary>
        /// 0x0A Transmit Power
        /// </summary>
        public const int TYPE_TRANSMITPOWER = 0x0A;
        /// <summary>
        /// 0x12 Connection Interval
        /// </summary>
        public const int TYPE_CONNINTERVAL = 0x12;
        /// <summary>
        /// 0x16 Service Data
        /// </summary>
        public const int TYPE_SERVICEDATA = 0x16;
        /// <summary>
        /// 0xFF Custom Data
        /// </summary>
        public const int TYPE_CUSTOMDATA = 0xff;

        private int _length;
        private int _type;
        private byte[] _data;

        public AdRecord(int length, int type, byte[] data)
        {
            _length = length;
            _type = type;
            _data = data;
        }

        public int GetLength()
        {
            return _length;
        }
        public int GetAdType()
        {
            return _type;
        }
        public override string ToString()
        {
            switch (_type)
            {
                case TYPE_FLAGS:
                    return "Flags";
                case TYPE_NAME_SHORT:
                case TYPE_NAME:
                    return "Name";
                case TYPE_UUID16_INC:
                case TYPE_UUID16:
                    return "UUIDs";
                case TYPE_TRANSMITPOWER:
                    return "Transmit Power";
                case TYPE_CONNINTERVAL:
                    return "Connect Interval";
                case TYPE_SERVICEDATA:
                    return "Service Data";
                case TYPE_CUSTOMDATA:
                    return "Custom Data";
                default:
                    return "Unknown Structure: " + _type.ToString();
            }
        }

        public static List<AdRecord> ParseScanRecord(byte[] scanRecord)
        {

            List<AdRecord> records = new List<AdRecord>();

            int index = 0;
            while (index < scanRecord.Length)
            {
                // The length counts the type byte plus the data, so the data holds length minus 1
                // bytes.
                var length = scanRecord[index++];
                //Done once we run out of records
                if (length == 0) break;
                //Done if the record runs past the end of the scan record
                if (index + length > scanRecord.Length) break;

                var type = scanRecord[index] & 0xFF;
                //Done if our record isn't a valid type
                if (type == 0) break;

                byte[] data = DataTransferHelper.SubArray(scanRecord, index + 1, index + length);

                records.Add(new AdRecord(length, type, data));
                //Advance
                index += length;
            }
            return records;
        }

        public bool IsCustomDataRecord()
        {
            return _type == TYPE_CUSTOMDATA;
        }

        public bool IsFlagsRecord()
        {
            return _type == TYPE_FLAGS;
        }

        public bool IsNameRecord()
        {
            if (_type != TYPE_NAME && _type != TYPE_NAME_SHORT)
                return false;
            return true;
        }

        public byte[] GetCustomData()
        {
            return _data;
        }

        public string GetName()
        {
            // The name is read as ASCII, so bytes outside ASCII do not decode as their original
            // characters.
            return Encoding.ASCII.GetString(_data);
        }
    }
}
