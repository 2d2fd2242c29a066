/*
 * Decodes a raw printer reply held in one byte buffer into typed response objects, with one public
 * parse method per reply kind. Each parse method first calls IsResponseBytesLengthValid with its
 * own minimum length. It then slices fixed offsets through DataTransferHelper.SubArray and turns
 * them into text, integers, floats or enum values, some through the private lookup helpers below.
 * The buffer is the only shared state: the constructor sets it and no parser changes it, so parse
 * methods can run in any order and more than once. Most numeric fields are ASCII digits read with
 * int.Parse, so non-digit bytes there raise FormatException; the DS, DB, DH and WO parsers and the
 * PS selector read raw binary bytes instead.
 */
using System;
using System.Linq;
using System.Text;
using PelleDor.LoggerUtils;
using PelleDor.Printers.Responses;
using PelleDor.Utils;

namespace PelleDor.Printers
{
    public class LanroTorResponse
    {
        /// <summary>
        /// Every parser reads this buffer by fixed offset; if it is null, the length check in each
        /// parser throws NullReferenceException when it reads Length.
        /// </summary>
        public byte[] ResponseByte { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Keeps the caller's array by reference, so later changes the caller makes to that array
        /// are seen by every parse method.
        /// </summary>
        public LanroTorResponse(byte[] bytes)
        {
            this.ResponseByte = bytes;
        }
        public override string ToString()
        {
            // Decodes the whole buffer as ASCII, so bytes above 0x7F appear as '?' and binary
            // fields, such as those DSResponseParse reads, do not show as readable values.
            return Encoding.ASCII.GetString(ResponseByte);
        }

        public PCResponse PCResponseParse()
        {
            PCResponse response = new PCResponse();
            if(IsResponseBytesLengthValid(16))
            {
                // Year, month and day stay as raw ASCII text from offsets 4, 9 and 12. They are
                // not parsed, so malformed digits pass through unchanged.
                response.Year = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 4, 8));
                response.Month = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 9, 11));
                response.Day = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 12, 14));
            }
            return response;
        }
        public PBResponse PBResponseParse()
        {
            PBResponse response = new PBResponse();
            if (IsResponseBytesLengthValid(15))
            {
                string modelNo = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 4, 8));
                string serialno = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 9, 13));
                // Drops the first character of the first slice before appending the second slice,
                // e.g. "M0421" and "99" give "042199".
                response.ModelNO = modelNo.Substring(1) + serialno;
            }
            return response;
        }
        public PAResponse PAResponseParse()
        {
            PAResponse response = new PAResponse();
            if (IsResponseBytesLengthValid(19))
            {
                string indexCode = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 4, 6));
                string modelName = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 7, 17));
                // Both values are trimmed, so padding spaces around the index code and the model
                // name are removed.
                response.IndexCode = indexCode.Trim();
                response.ModelNameSection = modelName.Trim();
            }
            return response;
        }

        public PTResponse PTResponseParse()
        {
            PTResponse response = new PTResponse();
            if (IsResponseBytesLengthValid(17))
            {
                // Three ASCII digit groups are packed into one decimal number: "12", "34" and "56"
                // give 12*10000 + 34*100 + 56 = 123456.
                int time1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 7, 9)));
                int time2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 10, 12)));
                int time3 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 13, 15)));
                response.Time = time1 * 10000 + time2 * 100 + time3;
            }
            return response;
        }
        public PSResponse PSResponseParse()
        {
            PSResponse response = new PSResponse();
            if(IsResponseBytesLengthValid(19))
            {
                // DD is the raw byte at offset 4, compared numerically with 0 to 11 rather than as
                // an ASCII digit. Any other value leaves only the three raw slices filled.
                response.DD = ResponseByte[4];
                // XXXX, YYYY and ZZ are stored as raw slices whatever the selector is, and cases 6
                // to 8, 10 and 11 parse these stored slices instead of slicing again.
                response.XXXX = DataTransferHelper.SubArray(ResponseByte, 6, 10);
                response.YYYY = DataTransferHelper.SubArray(ResponseByte, 11, 15);
                response.ZZ = DataTransferHelper.SubArray(ResponseByte, 16, 18);
                switch (response.DD)
                {
                    case 0:
                        // Case 0 takes its high part from offset 6 and its low part from offset
                        // 11, e.g. "0012" and "3456" give 12*10000 + 3456 = 123456.
                        int length1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte,6,10)));
                        int length2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 11, 15)));
                        response.TotalLength = length1 * 10000 + length2;
                        break;
                    case 1:
                        // Cases 1 to 5 share one layout, with the high part starting at offset 8
                        // instead of 6. The result is high*10000 + low, e.g. 7 and 25 give 70025.
                        int pages1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int pages2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 11, 15)));
                        response.PrintPages = pages1 * 10000 + pages2;
                        break;
                    case 2:
                        int starts1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int starts2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 11, 15)));
                        response.ColdStarts = starts1 * 10000 + starts2;
                        break;
                    case 3:
                        int times1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int times2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 11, 15)));
                        response.CutTimes = times1 * 10000 + times2;
                        break;
                    case 4:
                        int door1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int door2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 11, 15)));
                        response.DoorTimes = door1 * 10000 + door2;
                        break;
                    case 5:
                        int opt1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int opt2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 11, 15)));
                        response.OptTimes = opt1 * 10000 + opt2;
                        break;
                    case 6:
                        // Cases 6 to 8 parse the whole XXXX slice as one count, with no high/low
                        // split.
                        int cutErr = int.Parse(Encoding.ASCII.GetString(response.XXXX));
                        response.CutErrorTimes = cutErr;
                        break;
                    case 7:
                        int aatimes = int.Parse(Encoding.ASCII.GetString(response.XXXX));
                        response.AABatTimes = aatimes;
                        break;
                    case 8:
                        int litimes = int.Parse(Encoding.ASCII.GetString(response.XXXX));
                        response.LiBatTimes = litimes;
                        break;
                    case 9:
                        // Cases 9 to 11 combine an integer part with a hundredths part, e.g. 12
                        // and 5 give 12 + 0.01f*5. Because it is a float, the result is only about
                        // 12.05.
                        int v1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int v2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 13, 15)));
                        response.DC = v1 + 0.01f * v2;
                        break;
                    case 10:
                        int sum1 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int sum2 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 13, 15)));
                        // For cases 10 and 11, ZZ is parsed as an ASCII integer and stored next to
                        // the value as its percent field.
                        int aaPercent = int.Parse(Encoding.ASCII.GetString(response.ZZ));
                        response.AA = sum1 + 0.01f * sum2;
                        response.AAPercent = aaPercent;
                        break;
                    case 11:
                        int sum31 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 8, 10)));
                        int sum32 = int.Parse(Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 13, 15)));
                        int LiPercent = int.Parse(Encoding.ASCII.GetString(response.ZZ));
                        response.Li = sum31 + 0.01f * sum32;
                        response.LiPercent = LiPercent;
                        break;
                    default:
                        break;
                }
            }
            return response;
        }
        string ConvertToString(int dD)
        {
            if (dD < 10)
            {
                return "0" + dD.ToString();
            }else
            {
                return dD.ToString();
            }
        }

        public PNResponse PNResponseParse()
        {
            PNResponse response = new PNResponse();
            if (IsResponseBytesLengthValid(20))
            {
                string str1 = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 4, 8));
                string str2 = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 9, 13));
                string str3 = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 14, 16));
                // The serial number is the plain concatenation of three ASCII slices, with no
                // trimming.
                response.SerialNO = str1 + str2 + str3;
            }
            return response;
        }
        public GZResponse GZResponseParse()
        {
            GZResponse response = new GZResponse();
            if (IsResponseBytesLengthValid(8))
            {
                // Parses one ASCII integer from offset 4; non-digit characters make int.Parse
                // throw FormatException instead of giving a default.
                response.Length = int.Parse(Encoding.ASCII.GetString((DataTransferHelper.SubArray(ResponseByte, 4, 8))));
            }
            return response;
        }
        public GTResponse GTResponseParse()
        {
            GTResponse response = new GTResponse();
            if (IsResponseBytesLengthValid(8))
            {
                // Reads the same offset-4 ASCII integer as GZResponseParse, stored as Time.
                response.Time = int.Parse(Encoding.ASCII.GetString((DataTransferHelper.SubArray(ResponseByte, 4, 8))));
            }
            return response;
        }
        public GLResponse GLResponseParse()
        {
            GLResponse response = new GLResponse();
            if (IsResponseBytesLengthValid(6))
            {
                response.Language = GetLanguage((DataTransferHelper.SubArray(ResponseByte, 4, 6)));
            }
            return response;
        }

        /// <summary>
        /// Maps the two-character codes "00" to "20" to languages, e.g. "05" yields Greek. Any
        /// other text, including a single digit or a code with a space, gives Invalid.
        /// </summary>
        LanguageEnum GetLanguage(byte[] bytes)
        {
            LanguageEnum result = LanguageEnum.Invalid;
            switch (Encoding.ASCII.GetString(bytes))
            {
                case "00":
                    result = LanguageEnum.English;
                    break;
                case "01":
                    result = LanguageEnum.Chinese;
                    break;
                case "02":
                    result = LanguageEnum.German;
                    break;
                case "03":
                    result = LanguageEnum.Finnish;
                    break;
                case "04":
                    result = LanguageEnum.French;
                    break;
                case "05":
                    result = LanguageEnum.Greek;
                    break;
                case "06":
                    result = LanguageEnum.Italian;
                    break;
                case "07":
                    result = LanguageEnum.Dutch;
                    break;
                case "08":
                    result = LanguageEnum.Norwegian;
                    break;
                case "09":
                    result = LanguageEnum.Polish;
                    break;
                case "10":
                    result = LanguageEnum.Portuguese;
                    break;
                case "11":
                    result = LanguageEnum.Slovenian;
                    break;
                case "12":
                    result = LanguageEnum.Spanish;
                    break;
                case "13":
                    result = LanguageEnum.Swedish;
                    break;
                case "14":
                    result = LanguageEnum.Czech;
                    break;
                case "15":
                    result = LanguageEnum.Hungarian;
                    break;
                case "16":
                    result = LanguageEnum.Turkish;
                    break;
                case "17":
                    result = LanguageEnum.Russian;
                    break;
                case "18":
                    result = LanguageEnum.Danish;
                    break;
                case "19":
                    result = LanguageEnum.Japanese;
                    break;
                case "20":
                    result = LanguageEnum.Korean;
                    break;
                default:
                    result = LanguageEnum.Invalid;
                    break;
            }
            return result;
        }

        public DCResponse DCResponseParse()
        {
            DCResponse response = new DCResponse();
            if (IsResponseBytesLengthValid(15))
            {
                response.Length = int.Parse(Encoding.ASCII.GetString((DataTransferHelper.SubArray(ResponseByte, 4, 8))));
                // The time is a second ASCII integer, read from offset 9 after the length at
                // offset 4.
                response.Time = int.Parse(Encoding.ASCII.GetString((DataTransferHelper.SubArray(ResponseByte, 9, 13))));
            }
            return response;
        }

        public DSResponse DSResponseParse()
        {
            DSResponse response = new DSResponse();
            if (IsResponseBytesLengthValid(18))
            {
                // These fields are raw binary bytes, not ASCII digits. Byte 4 feeds both Type and
                // the width fallback, and byte 6 is a bit mask of status flags.
                response.Type = GetDSType(ResponseByte[4]);
                response.Status = GetDSStatusV2(ResponseByte[6]);
                response.Length = GetDSLength(ResponseByte);
                response.ColumnLeft = GetColumnLeft(ResponseByte[13],ResponseByte[14]);
                response.Width = GetWidth(ResponseByte[16], ResponseByte[17], ResponseByte[4]);
                response.SGSerial = GetSGSerial(ResponseByte);
            }
            return response;
        }

        private byte GetSGSerial(byte[] responseByte)
        {
           // Returns the raw byte at offset 8 unchanged.
           return responseByte [8];
        }

        /// <summary>
        /// Each of the low seven bits sets one flag on its own, so several flags can be true at
        /// once, and bit 7 is ignored. E.g. 0x05 sets ScissorsError and NoMaterial.
        /// </summary>
        MaterialStatus GetDSStatusV2(byte v)
        {
            MaterialStatus status = new MaterialStatus()
            {
                ScissorsError = (v & 1) == 0x1,
                CabinOpen = (v & 2) == 0x2,
                NoMaterial = (v & 4) == 0x4,
                CancelPrint = (v & 8) == 0x8,
                InvalidMaterial = (v & 16) == 0x10,
                LowBattery = (v & 32) == 0x20,
                ValidationError = (v & 64) == 0x40
            };
            return status;
        }

        /// <summary>
        /// Width is a big-endian 16-bit count divided by 80: high 1 and low 64 give 320 / 80 = 4.0.
        /// A zero count falls back to the GetDSType value of the type byte, which is -1 or -2 for
        /// codes that mapping treats specially or does not know.
        /// </summary>
        private float GetWidth(byte widH, byte widL, byte type)
        {
            float width = 0;
            int w = widH*256 + widL;
            if(w==0)
            {
               width = GetDSType(type);
            }else
            {
                width = w * 1.0f / 80;
            }
            return width;
        }

        private int GetColumnLeft(byte colH, byte colL)
        {
            // Big-endian 16-bit value, e.g. 0x01 and 0x2C give 256 + 44 = 300.
            return colH * 256 +colL;
        }

        public DTResponse DTResponseParse()
        {
            DTResponse response = new DTResponse();
            if(IsResponseBytesLengthValid(18))
            {
                // Total labels come from offset 4, paper color from offset 9, ribbon color from
                // offset 12 and label type from the single byte at offset 15.
                response.LabelType = GetLabelType(ResponseByte);
                response.PaperColor = GetPaperColor(ResponseByte);
                response.RibbColor = GetRibbColor(ResponseByte);
                response.TotalLabel = GetTotalLabel(ResponseByte);
            }
            return response;
        }

        public DPResponse DPResponseParse()
        {
            DPResponse response = new DPResponse();
            if(IsResponseBytesLengthValid(7))
            {
                // Takes the text between the first ';' and the first '|'. For "{DP;ABC|}", start
                // is 3 and end is 7, so Substring(4, 3) gives "ABC". If either mark is missing or
                // sits at index 0, MaterialName stays null.
                string value = System.Text.Encoding.ASCII.GetString(ResponseByte);
                int strat = value.IndexOf(";");
                int end = value.IndexOf("|");
                if (strat > 0 && end > 0)
                {
                    response.MaterialName = value.Substring(strat + 1, end - strat - 1);
                }
               
            }
            return response;
        }

        public WOResponse WOResponseParse()
        {
            WOResponse response = new WOResponse();
            if(IsResponseBytesLengthValid(11))
            {
                // The layout is chosen by exact length. At 16 bytes the model name is at 4–10 and
                // the version bytes are at 11 and 13; at 15 bytes both move one byte left. The
                // version is high*256 + low as decimal text, e.g. 1 and 5 give "261". Lengths 11
                // and 12 only log a warning, and any other length leaves both fields null without
                // a log.
                if (ResponseByte.Length == 16)
                {
                    byte[] modelBytes = DataTransferHelper.SubArray(ResponseByte, 4, 10);
                    response.ModelName = Encoding.ASCII.GetString(modelBytes);
                    response.Version = Convert.ToString(ResponseByte[11] * 256 + ResponseByte[13]);
                }
                else if(ResponseByte.Length == 15)
                {
                    byte[] modelBytes = DataTransferHelper.SubArray(ResponseByte, 4, 9);
                    response.ModelName = Encoding.ASCII.GetString(modelBytes);
                    response.Version = Convert.ToString(ResponseByte[10] * 256 + ResponseByte[12]);
                }
                else if (ResponseByte.Length == 12 || ResponseByte.Length == 11)
                {
                        Logger.Warn("An Old firmware is used.");
                }
            }
            return response;
        }

        public DHResponse DHResponseParse()
        {
            DHResponse response = new DHResponse();
            response.Cache = -1;
            if (IsResponseBytesLengthValid(7))
            {
                
                // Byte 4 is an ASCII digit '1' to '9' (0x31 to 0x39) scaled by 1000, e.g. '3'
                // gives 3000. '0' or any other byte gives -1.
                switch (ResponseByte[4])
                {
                    case 0x31:
                        response.Cache = 1 * 1000;
                        break;
                    case 0x32:
                        response.Cache = 2 * 1000;
                        break;
                    case 0x33:
                        response.Cache = 3 * 1000;
                        break;
                    case 0x34:
                        response.Cache = 4 * 1000;
                        break;
                    case 0x35:
                        response.Cache = 5 * 1000;
                        break;
                    case 0x36:
                        response.Cache = 6 * 1000;
                        break;
                    case 0x37:
                        response.Cache = 7 * 1000;
                        break;
                    case 0x38:
                        response.Cache = 8 * 1000;
                        break;
                    case 0x39:
                        response.Cache = 9 * 1000;
                        break;
                    default:
                        response.Cache = -1;
                        break;
                }
            }
            return response;
        }

        public DBResponse DBResponseParse()
        {
            DBResponse response = new DBResponse();
            if(IsResponseBytesLengthValid(8))
            {
                // Bytes 4 and 6 form one 16-bit number shown as decimal text: 0x01 and 0x02 give
                // (1 << 8) + 2 = 258, so "258".
                response.FirmwareVersion = Convert.ToString((ResponseByte[4] << 8) + ResponseByte[6]);
            }
            return response;
        }

        /// <summary>
        /// Reads bytes 9 to 11 as a big-endian 24-bit number, then divides by 8 with integer
        /// division, which drops any remainder: 0x00 0x03 0x20 is 800, giving 100.
        /// </summary>
        private int GetDSLength(byte[] responseByte)
        {
            int result = 0;
            byte[] lengthAO = new byte[3];
            for (int i = 9; i < 12; i++)
            {
                lengthAO[i - 9] = responseByte[i];
            }
            for (int i = 0; i < 3; i++)
            {
                int offset = (2 - i) * 8;
                result += (lengthAO[i] & 0xFF) << offset;
            }
            return result / 8;
        }

        MaterialStatusEnum GetDSStatus(byte value)
        {
            MaterialStatusEnum result = MaterialStatusEnum.InvalidMaterial;
            switch (value)
            {
                case 0:
                    result = MaterialStatusEnum.NormalMaterial;
                    break;
                case 1:
                    result = MaterialStatusEnum.InvalidMaterial;
                    break;
                case 2:
                    result = MaterialStatusEnum.NoMaterial;
                    break;
                case 3:
                    result = MaterialStatusEnum.ScissorsError;
                    break;
                case 4:
                    result = MaterialStatusEnum.CabinOpen;
                    break;
                case 5:
                    result = MaterialStatusEnum.CancelPrint;
                    break;
                case 6:
                    result = MaterialStatusEnum.ValidationError;
                    break;
                default:
                    result = MaterialStatusEnum.InvalidMaterial;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Maps a type code to an integer. Codes 0–6 and 8–13 give rising values from 6 to 40, with
        /// 13 slotting in as 16 between codes 3 and 4; 7 gives -1 and any other code gives -2. The
        /// result feeds DSResponse.Type and the zero-width fallback in GetWidth.
        /// </summary>
        int GetDSType(byte value)
        {
            int result = -2;
            switch (value)
            {
                case 0:
                    result = 6;
                    break;
                case 1:
                    result = 10;
                    break;
                case 2:
                    result = 12;
                    break;
                case 3:
                    result = 14;
                    break;
                case 13:
                    result = 16;
                    break;
                case 4:
                    result = 18;
                    break;
                case 5:
                    result = 22;
                    break;
                case 6:
                    result = 24;
                    break;

                case 8:
                    result = 26;
                    break;
                case 9:
                    result = 28;
                    break;
                case 10:
                    result = 32;
                    break;
                case 11:
                    result = 36;
                    break;
                case 12:
                    result = 40;
                    break;
                case 7:
                    result = -1;
                    break;
                default:
                    result = -2;
                    break;
            }
            return result;
        }

        int GetTotalLabel(byte[] responseByte)
        {
            return DataTransferHelper.ConvertFourASCIIBytesToDecimal(DataTransferHelper.SubArray(responseByte, 4, 8));
        }

        MaterialColorEnum GetRibbColor(byte[] responseByte)
        {
            byte[] colorBytes = DataTransferHelper.SubArray(responseByte, 12, 14);
            string colorCode = Encoding.ASCII.GetString(colorBytes);
            return GetMaterialColorEnum(colorCode);
        }

        MaterialColorEnum GetPaperColor(byte[] responseByte)
        {
            byte[] colorBytes = DataTransferHelper.SubArray(responseByte,9,11);
            string colorCode = Encoding.ASCII.GetString(colorBytes);
            return GetMaterialColorEnum(colorCode);
        }

        /// <summary>
        /// Maps the two-character codes "00" to "14" to colors and "99" to Undefined, e.g. "03"
        /// yields Red. Any other text gives Invalid, so an undefined color and an unknown code stay
        /// distinct.
        /// </summary>
        MaterialColorEnum GetMaterialColorEnum(string colorCode)
        {
            MaterialColorEnum color = MaterialColorEnum.Invalid;
            switch (colorCode)
            {
                case "00":
                    color = MaterialColorEnum.Black;
                    break;
                case "01":
                    color = MaterialColorEnum.White;
                    break;
                case "02":
                    color = MaterialColorEnum.Yellow;
                    break;
                case "03":
                    color = MaterialColorEnum.Red;
                    break;
                case "04":
                    color = MaterialColorEnum.Blue;
                    break;
                case "05":
                    color = MaterialColorEnum.Green;
                    break;
                case "06":
                    color = MaterialColorEnum.Orange;
                    break;
                case "07":
                    color = MaterialColorEnum.Silvery;
                    break;
                case "08":
                    color = MaterialColorEnum.Transparent;
                    break;
                case "09":
                    color = MaterialColorEnum.Violet;
                    break;
                case "10":
                    color = MaterialColorEnum.Brown;
                    break;
                case "11":
                    color = MaterialColorEnum.Gold;
                    break;
                case "12":
                    color = MaterialColorEnum.Pink;
                    break;
                case "13":
                    color = MaterialColorEnum.LightBlue;
                    break;
                case "14":
                    color = MaterialColorEnum.LightGreen;
                    break;
                case "99":
                    color = MaterialColorEnum.Undefined;
                    break;
                default:
                    color = MaterialColorEnum.Invalid;
                    break;
            }
            return color;
        }

        MaterialTypeEnum GetLabelType(byte[] responseByte)
        {
            MaterialTypeEnum type = MaterialTypeEnum.Invalid;
            // Parses the single ASCII byte at offset 15 as a digit. 0 to 4 map to label types and
            // other digits give Invalid, but a non-digit byte makes int.Parse throw
            // FormatException.
            switch (int.Parse(Encoding.ASCII.GetString(new byte[] { responseByte[15] })))
            {
                case 0:
                    type = MaterialTypeEnum.Consecutive;
                    break;
                case 4:
                    type = MaterialTypeEnum.Wrap;
                    break;
                case 2:
                    type = MaterialTypeEnum.PreCut;
                    break;
                case 3:
                    type = MaterialTypeEnum.FType;
                    break;
                case 1:
                    type = MaterialTypeEnum.GeneralDieCutting;
                    break;
                default:
                    type = MaterialTypeEnum.Invalid;
                    break;
            }
            return type;
        }


        /// <summary>
        /// Never returns false. A reply shorter than minLength is logged and then raises
        /// LanrotorException.
        /// </summary>
        bool IsResponseBytesLengthValid(int minLength)
        {
            bool result = true;
            // Because a short reply throws, a parser never returns a half-filled response, and the
            // if block in each parse method always runs when control returns here. The
            // LanrotorException reaches whoever called the parse method.
            if (ResponseByte.Length<minLength)
            {
                result = false;
                Logger.Info("Response length is:" + ResponseByte.Length);
                throw new LanrotorException("Response byte length returned from printer error");
            }
            return result;
        }

        public PIResponse PIResponseParse()
        {
            PIResponse response = new PIResponse();
            if(IsResponseBytesLengthValid(10))
            {
                string value = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 4, 8));
                // Info is the raw ASCII slice from offset 4, kept untrimmed.
                response.Info = value;
            }
            return response;
        }
        public GAResponse GAResponseParse()
        {
            GAResponse response = new GAResponse();
            if(IsResponseBytesLengthValid(12))
            {
                string value = Encoding.ASCII.GetString(DataTransferHelper.SubArray(ResponseByte, 4, 11));
                // ArticleNumber is the raw ASCII slice from offset 4 to 11, kept untrimmed.
                response.ArticleNumber = value;
            }
            return response;
        }
    }

}
