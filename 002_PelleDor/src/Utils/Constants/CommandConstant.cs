namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// A frame is built as PREFIX, name, fields split by commas or semicolons, and then POSTFIX.
    /// </summary>
    public class CommandConstant
    {
        public const string COMMAND_PREFIX = "{";
        public const string COMMAND_COMMA = ",";
        public const string COMMAND_SEMI_COLON = ";";
        public const string COMMAND_POSTFIX = "|}";

        public const string COMMAND_DP = "DP";
        public const string COMMAND_SG = "SG";
        public const string COMMAND_DS = "DS";
        public const string COMMAND_ZZ = "ZZ";
        public const string COMMAND_MP = "MP";
        public const string COMMAND_WO = "WO";
        public const string COMMAND_XT = "XT";
        public const string COMMAND_DT = "DT";
        public const string COMMAND_DH = "DH";
        public const string COMMAND_DB = "DB";
        public const string COMMAND_C = "C";
        public const string COMMAND_PD = "PD";
        public const string COMMAND_PC = "PC";
        public const string COMMAND_PB = "PB";
        public const string COMMAND_PA = "PA";
        public const string COMMAND_PI = "PI";
        public const string COMMAND_GZ = "GZ";
        public const string COMMAND_SZ = "SZ";
        public const string COMMAND_GT = "GT";
        public const string COMMAND_ST = "ST";
        public const string COMMAND_GL = "GL";
        public const string COMMAND_GA = "GA";
        public const string COMMAND_PA_INDEX_00 = "00";
        public const string COMMAND_PA_INDEX_01 = "01";
        public const string COMMAND_PT = "PT";
        public const string COMMAND_PT_INDEX_00 = "00";
        public const string COMMAND_PT_INDEX_01 = "01";
        public const string COMMAND_PT_INDEX_02 = "02";
        public const string COMMAND_PT_INDEX_03 = "03";
        public const string COMMAND_PS = "PS";
        public const byte COMMAND_PS_INDEX_00 = 0x00;
        public const byte COMMAND_PS_INDEX_01 = 0x01;
        public const byte COMMAND_PS_INDEX_02 = 0x02;
        public const byte COMMAND_PS_INDEX_03 = 0x03;
        public const byte COMMAND_PS_INDEX_04 = 0x04;
        public const byte COMMAND_PS_INDEX_05 = 0x05;
        public const byte COMMAND_PS_INDEX_06 = 0x06;
        public const byte COMMAND_PS_INDEX_07 = 0x07;
        public const byte COMMAND_PS_INDEX_08 = 0x08;
        public const byte COMMAND_PS_INDEX_09 = 0x09;
        public const byte COMMAND_PS_INDEX_10 = 0x0A;
        public const byte COMMAND_PS_INDEX_11 = 0x0B;
        public const string COMMAND_PN = "PN";
        public const string COMMAND_DE = "DE";
        public const string COMMAND_DC = "DC";

        /// <summary>
        /// Least number of bytes a valid response of each type must have; the sums give the field
        /// widths, and a shorter reply maps to RESPONSE_BYTES_LENGTH_ERROR.
        /// </summary>
        public const int RESPONSE_DC_MIN_LENGTH = 15;  //1+2+2+1+1+1+1+1+1+1+1+2+1
        public const int RESPONSE_GZ_MIN_LENGTH = 8;   //1+2+1+1+1+1+1
        public const int RESPONSE_SZ_MIN_LENGTH = 8;   //1+2+1+1+1+1+1
        public const int RESPONSE_GT_MIN_LENGTH = 8;   //1+2+1+1+1+1+1
        public const int RESPONSE_ST_MIN_LENGTH = 8;   //1+2+1+1+1+1+1
        public const int RESPONSE_GL_MIN_LENGTH = 6;   //1+2+1+1+1
        public const int RESPONSE_DS_MIN_LENGTH = 18;  //1+2+2+2+2+1+1+1+2+1+1+1+1
        public const int RESPONSE_DT_MIN_LENGTH = 18;  //1+2+2+2+2+1+1+1+2+1+1+1+1
        public const int RESPONSE_DP_MIN_LENGTH = 7;   //1+2+1+1+1+1
        public const int RESPONSE_WO_MIN_LENGTH = 15;  //1+2+1+2+1+2+1+1+1+1+1+1+1
        public const int RESPONSE_DH_MIN_LENGTH = 7;   //1+2+1+1+1+1
        public const int RESPONSE_DB_MIN_LENGTH = 8;   //1+2+1+1+1+1+1
        public const int RESPONSE_PC_MIN_LENGTH = 16;   //1+2+1+1+2+1+2+1+1+1+1+1+1
        public const int RESPONSE_PB_MIN_LENGTH = 15;   //1+2+1+1+2+1+2+1+2+1
        public const int RESPONSE_PA_MIN_LENGTH = 19;   //1+2+1+1+2+1+2+2+2+2+1
        public const int RESPONSE_PT_MIN_LENGTH = 17;   //1+2+1+1+2+1+2+2+2+1
        /// <summary>
        /// PS and PI carry no breakdown of field widths.
        /// </summary>
        public const int RESPONSE_PS_MIN_LENGTH = 19;
        public const int RESPONSE_PN_MIN_LENGTH = 20;   //1+2+1+1+3+1+3+1+1+2+2+1

        public const int RESPONSE_PI_MIN_LENGTH = 10;
        public const int RESPONSE_GA_MIN_LENGTH = 12;   //1+2+1+1+2+1+2+1+1
    }
}
