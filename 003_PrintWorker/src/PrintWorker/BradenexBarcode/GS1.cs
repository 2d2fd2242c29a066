/*
 * Turns barcode content into two strings: Scan, the data encoded in the symbol, and Value, a
 * readable form. The constructor picks the group separator from the barcode type and then assigns
 * Content, whose setter runs ParseContent. Content that starts with a bracketed application
 * identifier goes through ParseValue, which splits it into parts, checks each part against
 * DIC_GS1_AI using VerifyCheckbit, GetChecksumEAN and VerifyAiValue, and joins the parts again.
 * Other content is copied to both outputs unchanged. A validation failure is caught and written
 * into Scan as error text.
 */
using BradeNex.Framework.Util;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

namespace PrintWorker.BradenexBarcode
{
    public class GS1
    {
        /// <summary>
        /// Separator used for all types except QR_CODE and DATA_MATRIX, which use GS2D, the ASCII
        /// group separator control character.
        /// </summary>
        public const char GS1D = 'ñ';
        public const char GS2D = (char)0x1D;

        private readonly char GS = GS1D;
        private readonly bool Is1D=false;
        /// <summary>
        /// Only DATA_MATRIX sets this, which makes ParseValue put one separator in front of the
        /// whole scan string.
        /// </summary>
        private readonly bool HasGS0 = false;

        private string _content;
        private string _scan = "";
        private string _value = "";
        
        


        public GS1(string barcodeType, string content)
        {
            if (UtilString.Equals(barcodeType, "QR_CODE"))
            {
                GS = GS2D;
            }
            else if (UtilString.Equals(barcodeType, "DATA_MATRIX"))
            {
                GS = GS2D;
                HasGS0 = true;
            }
            else
            {
                // PDF147
                // C128
                // C39
                Is1D = true;
            }
            Content = content;
        }

        public string Content
        {
            set
            {
                // Parsing runs only when the text differs, so assigning the same content again
                // keeps whatever was later set through Scan or Value.
                if (!UtilString.Equals(this._content, value))
                {
                    this._content = value;
                    ParseContent();
                }
            }
        }
        
        public string Scan
        {
            get { return this._scan; }
            set { this._scan = value; }
        }
        public string Value
        {
            get { return this._value; }
            set { this._value = value; }
        }

        private void ParseContent()
        {
            try
            {
                // Empty content leaves Scan and Value as they were, which is the empty string for
                // a new instance.
                if (UtilString.IsEmpty(_content))
                {
                }
                else if (_content.StartsWith("(") && _content.Contains(")"))
                {
                    ParseValue();
                }
                else
                {
                    ParseScan();
                }
            }
            catch (Exception e)
            {
                // Validation and Substring failures from ParseValue end here, so no exception
                // reaches the caller: Scan gets the message and Value gets the raw content.
                _scan = "BRADENEX_BARCOE_ERROR: " + e.Message;
                _value = _content;
            }
        }
        
        private void ParseValue()
        {
            Boolean isAppendGS;
            int cntFNC1=0;
            string v, checkbit, newValue;
            string re = @"(\(\d{2,4}\))";
            MatchCollection mc = Regex.Matches(_content, re);
            int cnt = mc.Count ;
            string[] ais = new string[cnt];
            string[] values = new string[cnt];
            int[] positions = new int[cnt];
            int ii = 0;
            foreach (Match m in mc)
            {
                ais[ii] = m.Value;
                positions[ii] = _content.IndexOf(m.Value);
                ii++;
            }
            string[] arrCode = new string[cnt];
            string[] arrValue = new string[cnt];
            for (int i = 0; i < cnt; i++)
            {
                // A part's value runs from the end of its bracketed identifier to the start of the
                // next one, or to the end of the content for the last part.
                if (i == cnt - 1)
                {
                    values[i] = _content.Substring(positions[i] + ais[i].Length);
                }
                else
                {
                    values[i] = _content.Substring(positions[i] + ais[i].Length, positions[i + 1] - positions[i] - ais[i].Length);
                }

                var ai = ais[i].Substring(1, ais[i].Length - 2);
                var value = values[i];
                isAppendGS = false;
                if (DIC_GS1_AI.ContainsKey(ai))
                {
                    var _AI = DIC_GS1_AI[ai];
                    // A full-length value has its check digit verified, and a value one digit
                    // short gets the digit appended. For example, (01)0950110153000 has 13 digits,
                    // GetChecksumEAN yields 3, and the value becomes 09501101530003. Any other
                    // length is left for VerifyAiValue's length check.
                    if (_AI.checkbit)
                    {
                        if (value.Length == _AI.len)
                        {
                            VerifyCheckbit(value);
                        }
                        else if (value.Length == _AI.len - 1)
                        {
                            checkbit = GetChecksumEAN(value);
                            value = value + checkbit;
                        }
                    }
                    VerifyAiValue(_AI, ai, value);
                    // A separator follows a variable-length part so its end is known. The last
                    // part needs none, and unknown identifiers get the same treatment below.
                    if (_AI.len <= 0 && i<cnt-1)
                    {
                        isAppendGS = true;
                    }
                    if(ai.Equals("00") || ai.Equals("01") || ai.Equals("02")){
                        cntFNC1++; // GJB263C要求表示成FNC1
                    }
                }
                else
                {
                    if (i < cnt - 1)
                    {
                        isAppendGS = true;
                    }
                }
                // Value keeps the brackets while the scan form drops them. With a QR code,
                // (10)ABC(21)X1 gives Value (10)ABC(21)X1 and Scan 10ABC, then GS, then 21X1.
                arrValue[i]= ais[i]+value;
                if (isAppendGS) value = value + GS;
                arrCode[i] = ai + value;
            }

            newValue = string.Join("", arrCode);
            if (HasGS0)
            {
                // GJB263C要求表示成FNC1
                newValue = (GS) + newValue;
            }

            _scan = newValue;
            _value = string.Join("", arrValue);
        }

        private void ParseScan()
        {
            _scan = _content;
            _value = _content;
        }


        public static void VerifyCheckbit(string value)
        {
            var checkbit = GetChecksumEAN(value.Substring(0, value.Length - 1));
            if (!value.EndsWith(checkbit))
            {
                throw new Exception("值" + value + "的校验位应为" + checkbit);
            }
        }

        public static void VerifyAiValue(GS1_AI AI, string ai, string value)
        {
            if (AI.datatype.Equals("number") || AI.datatype.Equals("date"))
            {
                if (!Regex.IsMatch(value, "^[0-9]*$"))
                {
                    throw new Exception("码段" + ai + "的内容必须是数字");
                }
            }
            if (AI.datatype.Equals("date"))
            {
                // A YYMMDD value is read as 20YY-MM-DD, with a day of 00 replaced by 01, so 250100
                // becomes 2025-01-01. If that fails, the first four characters are tried as a year
                // and the next two as a month. A value shorter than four characters makes
                // Substring throw before the length check.
                string dateString = "20" + value.Substring(0, 2) + "-" + value.Substring(2, 2) + "-" + value.Substring(4);
                if (dateString.EndsWith("00"))
                {
                    dateString = dateString.Substring(0, dateString.Length - 2) + "01";
                }
                DateTime date;
                if (!DateTime.TryParse(dateString, out date))
                {
                    var dateString2 = value.Substring(0, 4) + "-" + value.Substring(4, 2) + "-01";
                    if (!DateTime.TryParse(dateString2, out date))
                    {
                        throw new Exception("码段" + ai + "的内容不是有效的日期");
                    }
                }
            }
            // A positive len demands exactly that length, a negative len allows at most -len
            // characters, and zero sets no limit.
            if (AI.len > 0)
            {
                if (!(value.Length == AI.len))
                {
                    throw new Exception("码段" + ai + "的内容长度必须是" + (AI.len).ToString() + "位");
                }
            }
            else if (AI.len < 0)
            {
                if (value.Length > -AI.len)
                {
                    throw new Exception("码段" + ai + "的最大允许长度为" + (-AI.len).ToString() + "位");
                }
            }

        }

        public static string GetChecksumEAN(string code)
        {
            int len = code.Length;
            int sum = 0;
            int cur;
            // Digits are weighted from the right, alternating 3 and 1. For 123 the sum is 3*3 + 2
            // + 1*3 = 14, so the result is 10 - 4 = 6. A sum ending in 0 gives 0, and a non-digit
            // makes Convert.ToInt32 throw.
            for (int c = 1; c <= len; c++)
            {
                cur = Convert.ToInt32(code.Substring(len - c, 1));
                if (c % 2 == 0)
                {
                    sum = sum + cur;
                }
                else
                {
                    sum = sum + 3 * cur;
                }
            }
            sum = 10 - sum % 10;
            if (sum == 10) return "0";
            return sum.ToString();
        }


        /// <summary>
        /// Identifiers not listed here pass without checks. In each entry, len is a fixed length if
        /// positive and a maximum if negative, and checkbit marks a trailing check digit.
        /// </summary>
        public static Dictionary<string, GS1_AI> DIC_GS1_AI = new Dictionary<string, GS1_AI>
        {
            {"00",new GS1_AI("number", 18, true)},
            {"01",new GS1_AI("number", 14, true)},
            {"02",new GS1_AI("number", 14, true)},
            {"10",new GS1_AI("string",-20)},
            {"11",new GS1_AI("date", 6)},
            {"12",new GS1_AI("date", 6)},
            {"13",new GS1_AI("date", 6)},
            {"15",new GS1_AI("date", 6)},
            {"16",new GS1_AI("date", 6)},
            {"17",new GS1_AI("date", 6)},
            {"20",new GS1_AI("string",  2)},
            {"21",new GS1_AI("string",-20)},
            {"22",new GS1_AI("string",-20)},
        };
    }

    public class GS1_AI
    {
        public readonly string datatype;
        public readonly int len;
        public readonly bool checkbit;
        public GS1_AI(string datatype, int len, bool checkbit = false)
        {
            this.datatype = datatype;
            this.checkbit = checkbit;
            this.len = len;
        }
    }
}
