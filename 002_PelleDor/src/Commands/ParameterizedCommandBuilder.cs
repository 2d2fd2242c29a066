/*
 * Static factories that check caller values, encode them as ASCII decimal digits or fixed
 * two-character codes, wrap them in the matching parameter data class and return a framed
 * ParameterizedCommand. Lengths given in human units are multiplied by 8 before being encoded as
 * four ASCII digits. MP, DC, SZ and ST throw LanrotorException on out-of-range input, while SG,
 * PA, PT and PS return null instead, so callers must check for null.
 */
using System.Text;
using PelleDor.Commands.ParameterData;
using PelleDor.Printers;
using PelleDor.Printers.Responses;
using PelleDor.Utils;
namespace PelleDor.Commands
{
    internal sealed class ParameterizedCommandBuilder
    {
        /// <summary>
        /// Accepts 0 to 1249, so length * 8 stays at most 9992 and fits in four digits; 100 becomes
        /// 800.
        /// </summary>
        public static ParameterizedCommand MPCommandBuilder(int length)
        {

            if (length > 1249 || length < 0)
            {
                throw new LanrotorException("Over flow max feed paper length");
            }

            var lengthInDot_1 = DataTransferHelper.ConvertDecimalToFourASCIIBytes(length * 8);
            // lH takes the last two of the four ASCII bytes and lL the first two, and they are
            // passed as (lL, lH), so MPParameterData.LH holds bytes 0 and 1 and Value reads bytes
            // 0, 1, a comma, then 2, 3.
            var lH = new byte[] { lengthInDot_1[2], lengthInDot_1[3] };
            var lL = new byte[] { lengthInDot_1[0], lengthInDot_1[1] };

            return new ParameterizedCommand("MP", new MPParameterData(lL, lH));
        }

        /// <summary>
        /// Returns null when either offset is 9999 or more; width and height are not range-checked
        /// here. Type 6 is passed, so the bitmap is always run-length compressed, with one bit per
        /// pixel and eight pixels per byte; more than w * h / 8 bytes makes the compressor index
        /// past its bit buffer.
        /// </summary>
        public static ParameterizedCommand SGCommandBuilder(int xoffset, int yoffset, int w, int h, byte[] data)
        {

            if (xoffset < 9999 && yoffset < 9999)
            {
                byte[] xBytes = DataTransferHelper.ConvertDecimalToFourASCIIBytes(xoffset);
                byte[] yBytes = DataTransferHelper.ConvertDecimalToFourASCIIBytes(yoffset);
                byte[] wBytes = DataTransferHelper.ConvertDecimalToFourASCIIBytes(w);
                byte[] hBytes = DataTransferHelper.ConvertDecimalToFourASCIIBytes(h);
                var parameterData = new SGParameterData(xBytes, yBytes, wBytes, hBytes, 6, data);
                return new ParameterizedCommand("SG", parameterData);
            }
            return null;

        }

        public static ParameterizedCommand PDCommandBuilder(TestGraphEnum testGraphEnum)
        {
            // Any enum value not listed, and Logo itself, sends "03".
            string s = "03";
            switch (testGraphEnum)
            {
                case TestGraphEnum.ThreeSegment:
                    s = "00";
                    break;
                case TestGraphEnum.Grid:
                    s = "01";
                    break;
                case TestGraphEnum.Ruler:
                    s = "02";
                    break;
                case TestGraphEnum.Logo:
                    s = "03";
                    break;
                default:
                    s = "03";
                    break;
            }

            var parameterData = new PDParameterData(System.Text.Encoding.ASCII.GetBytes(s));
            return new ParameterizedCommand("PD", parameterData);
        }

        public static ParameterizedCommand DECommandBuilder(LanguageEnum languageEnum)
        {
            // Each listed language sends its enum number as two ASCII digits, e.g. Korean (20)
            // sends "20"; Invalid and any unlisted value fall back to English's "00".
            string s = "00";
            switch (languageEnum)
            {
                case LanguageEnum.English:
                    s = "00";
                    break;
                case LanguageEnum.Chinese:
                    s = "01";
                    break;
                case LanguageEnum.German:
                    s = "02";
                    break;
                case LanguageEnum.Finnish:
                    s = "03";
                    break;
                case LanguageEnum.French:
                    s = "04";
                    break;
                case LanguageEnum.Greek:
                    s = "05";
                    break;
                case LanguageEnum.Italian:
                    s = "06";
                    break;
                case LanguageEnum.Dutch:
                    s = "07";
                    break;
                case LanguageEnum.Norwegian:
                    s = "08";
                    break;
                case LanguageEnum.Polish:
                    s = "09";
                    break;
                case LanguageEnum.Portuguese:
                    s = "10";
                    break;
                case LanguageEnum.Slovenian:
                    s = "11";
                    break;
                case LanguageEnum.Spanish:
                    s = "12";
                    break;
                case LanguageEnum.Swedish:
                    s = "13";
                    break;
                case LanguageEnum.Czech:
                    s = "14";
                    break;
                case LanguageEnum.Hungarian:
                    s = "15";
                    break;
                case LanguageEnum.Turkish:
                    s = "16";
                    break;
                case LanguageEnum.Russian:
                    s = "17";
                    break;
                case LanguageEnum.Danish:
                    s = "18";
                    break;
                case LanguageEnum.Japanese:
                    s = "19";
                    break;
                case LanguageEnum.Korean:
                    s = "20";
                    break;
                default:
                    s = "00";
                    break;
            }

            var parameterData = new DEParameterData(System.Text.Encoding.ASCII.GetBytes(s));
            return new ParameterizedCommand("DE", parameterData);
        }

        public static ParameterizedCommand DCCommandBuilder(double length, int time)
        {
            // Length times 8 must not exceed 9999 and is truncated by the int cast, so 12.34
            // becomes 98 (from 98.72); time must be 0 to 9999.
            if (length * 8 > 9999 || length < 0)
            {
                throw new LanrotorException("Over flow max feed paper length");
            }
            if (time > 9999 || time < 0)
            {
                throw new LanrotorException("Over flow max time");
            }
            var lengthInDot_1 = DataTransferHelper.ConvertDecimalToFourASCIIBytes((int)(length * 8));
            var timeBytes = DataTransferHelper.ConvertDecimalToFourASCIIBytes(time);
            var parameterData = new DCParameterData(lengthInDot_1, timeBytes);
            return new ParameterizedCommand("DC", parameterData);
        }

        public static ParameterizedCommand SZCommandBuilder(double length)
        {
            // Same length rule as DC: 0 up to 1249.875, times 8 and truncated toward zero.
            if ((length * 8) > 9999 || length < 0)
            {
                throw new LanrotorException("Over flow max feed paper length");
            }
            var lengthInDot_1 = DataTransferHelper.ConvertDecimalToFourASCIIBytes((int)(length * 8));
            var parameterData = new SZParameterData(lengthInDot_1);
            return new ParameterizedCommand("SZ", parameterData);
        }

        public static ParameterizedCommand STCommandBuilder(int time)
        {
            // Time is limited to four decimal digits, 0 to 9999.
            if (time > 9999 || time < 0)
            {
                throw new LanrotorException("Over flow max time");
            }
            var timeBytes = DataTransferHelper.ConvertDecimalToFourASCIIBytes(time);
            var parameterData = new STParameterData(timeBytes);
            return new ParameterizedCommand("ST", parameterData);
        }

        public static ParameterizedCommand PACommandBuilder(string index)
        {
            // Only the exact strings "00" and "01" are accepted; anything else, null included,
            // returns null.
            if (index == "00" || index == "01")
            {
                var parameterData = new PAParameterData(System.Text.Encoding.ASCII.GetBytes(index));
                return new ParameterizedCommand("PA", parameterData);
            }
            return null;
        }

        public static ParameterizedCommand PTCommandBuilder(string index)
        {
            // Accepts "00" through "03" only and returns null otherwise.
            if (index == "00" || index == "01" || index == "02" || index == "03")
            {
                var parameterData = new PTParameterData(System.Text.Encoding.ASCII.GetBytes(index));
                return new ParameterizedCommand("PT", parameterData);
            }
            return null;
        }

        public static ParameterizedCommand PSCommandBuilder(byte index)
        {
            // Accepts 0 to 11 and, unlike PA and PT, sends the index as one raw byte rather than
            // ASCII digits, so 11 goes out as 0x0B.
            if (index == 0 || index == 1 || index == 2 || index == 3 || index == 4 || index == 5 || index == 6 || index == 7 || index == 8 || index == 9 || index == 10 || index == 11)
            {
                var parameterData = new PSParameterData(new byte[] { index });
                return new ParameterizedCommand("PS", parameterData);
            }
            return null;
        }

        public static ParameterizedCommand PICommandBuilder(MaterialInfoEnum materialInfoEnum, string address)
        {
            // Sends the address text as ASCII bytes; a null address makes Encoding.GetBytes throw
            // ArgumentNullException.
            var parameterData = new PIParameterData(System.Text.Encoding.ASCII.GetBytes(address));
            return new ParameterizedCommand("PI", parameterData);
        }
    }
}
