namespace PelleDor.Utils
{
    #region package_dependency
    using System.Collections.Concurrent;
    using PelleDor.Commands;
    using PelleDor.Commands.ParameterData;
    using PelleDor.Lables;
    using PelleDor.Status;
    using PelleDor.Utils.Constants;
    #endregion

    /// <summary>
    /// Shared protocol limits, timeouts and device identifiers; timeouts and intervals are in
    /// milliseconds unless named otherwise.
    /// </summary>
    public class Global
    {
        //thời gian retry gửi trong trường hợp ERROR_DATA_NOT_CORRECT
        public const int DATA_VALIDATION_ERROR_REPEAT = 5;

        /// <summary>
        /// Name fragments a discovered device must match to be offered as a supported printer.
        /// </summary>
        public readonly static string[] PRINTER_TYPES_SUPPORTED = new string[]
        {
        "TM"
        };

        /// <summary>
        /// Both spellings are listed so a name with or without spaces is matched as a manual-cut
        /// model.
        /// </summary>
        public readonly static string[] PRINTER_TYPES_MANUAL_CUT = new string[]
        {
        "TMGOS",
            "TM GO S"
        };
        public readonly static string[] SUPPORTED_CONNECTIONS = new string[]
        {
        "BLE", "USB"
        };

        /// <summary>
        /// Bt1P/Bt1: Speed = 7
        /// MW-11 : Speed = 6
        /// </summary>
        public const int BLE_PRINT_SPEED = 7;
    
        /// <summary>
        /// Thời gian timeout mặc định khi gửi command.
        /// </summary>
        public const int BLE_COMMAND_TIMEOUT_SPAN = 10000;
        /// <summary>
        /// USB replies come over a wired link, so its timeout is much shorter than the BLE one.
        /// </summary>
        public const int USB_COMMAND_TIMEOUT_SPAN = 3000;

        /// <summary>
        /// Thời gian timeout ngắn hơn khi gửi với MTU can thiệp trực tiếp đến lượng data gửi nhiều.
        /// </summary>
        public const int BLE_COMMAND_TIMEOUT_SPAN_SHORT = 500;

        /// <summary>
        /// Thời gian timeout mặc định khi connect tới máy in.
        /// </summary>
        public const int BLE_CONNECT_TIMEOUT_SPAN = 10000;

        /// <summary>
        /// Thời gian timeout mặc định khi delay setnotification.
        /// </summary>
        public const int BLE_SET_NOTIFICATION_SPAN = 600;

        /// <summary>
        /// Thời gian timeout mặc định khi delay discover services.
        /// </summary>
        public const int BLE_DISCOVER_SERVICES_SPAN = 600;

        /// <summary>
        /// Thời gian timeout cắt tay khi delay discover services.
        /// </summary>
        public const int BLE_MANUAL_CUT_TIMEOUT = 15000;

        /// <summary>
        /// Upper bound on resending a request that the printer reports as failed.
        /// </summary>
        public const int REQUEST_FAIL_RETRY_COUNT = 5;

        /// <summary>
        /// Largest feed length the protocol accepts; exceeding it maps to OVERFLOW_MAX_FEED_LENGTH.
        /// </summary>
        public const int MAX_FEED_PAPER_LENGTH = 9999;

        /// <summary>
        /// Dots per millimetre, so a 10 mm length becomes 80 dots.
        /// </summary>
        public const int MM_DOT_UNIT = 8;

        /// <summary>
        /// <para>
        /// Type nén.
        /// </para>
        /// "6"
        /// "0"-"9"
        /// </summary>
        public const int TYPE_COMPRESS = 6;

        /// <summary>
        /// <para>
        /// Type không nén.
        /// </para>
        /// "1"
        /// </summary>
        public const int TYPE_NOT_COMPRESS = 1;

        /// <summary>
        /// Chiều dài tối đa của một gói tin trong một lần gửi nếu là IOS
        /// </summary>
        public const int BLE_MAX_SG_DATA_LENGTH = 1920;

        /// <summary>
        /// Delay time để chia nhỏ gửi gói SG trong Windows
        /// </summary>
        public const int BLE_DATA_SEND_INTERVAL = 30;

        /// <summary>
        /// Zero means USB chunks are written back to back with no pause between them.
        /// </summary>
        public const int USB_DATA_SEND_INTERVAL = 0;
        public const int USB_DATA_READ_INTERVAL = 100;
        public const int USB_WRITE_TIMEOUT = 3000;

        /// <summary>
        /// Bytes per USB write, far above the BLE chunk sizes.
        /// </summary>
        public const int USB_MTU = 2000;
        /// <summary>
        /// Four ASCII digits hold at most 9999, which matches ConvertDecimalToFourASCIIBytes.
        /// </summary>
        public const int MAX_TIME = 9999;

        public const int DEFAULT_OFF_TIME = 300;

        /// <summary>
        /// Length limits are given in dots; at 8 dots per mm, 56 dots is 7 mm.
        /// </summary>
        public const int MIN_LABEL_LENGTH = 56;

        public const int PHYSICAL_MARGIN = 124;

        public const int MIN_LENGTH_CUT = 48;


        public const string DEVICE_NAME_TMGOS = "TMGOS";

        public const string DEVICE_NAME_ZALLEDEX = "ZALLEDEX";

        /// <summary>
        /// Lower-case fragments in the form found in Windows USB device instance paths.
        /// </summary>
        public const string LANROTOR_VID = "vid_1b93";

        public const string ZALLEDEX_PID = "pid_101a";

        public const string LOG_FOLDER_NAME = "ZALLEDEX";
        public const string LOG_CONFIG_FILE_NAME = "Log.config";
        public const string DEFAULT_LOG_OUTPUT_FILE_NAME = "ZALLEDEX-PC.log";

        public const int BLE_DISCOVERY_TIMEOUT = 10;

        /// <summary>
        /// Byte đầu tiên của WO parameter, value mặc định là 0.
        /// </summary>
        public const byte WO_PARAMETER_HI = 0;
        /// <summary>
        /// Byte thứ hai của WO parameter, value mặc định là 2.
        /// </summary>
        public const byte WO_PARAMETER_LO = 2;

        /// <summary>
        /// Serial numbers fit two ASCII digits, so they must stay within 0 to 99.
        /// </summary>
        public const byte SG_MAX_SERIAL_NUMBER = 99;

        public const int BLE_FW_MAX_SEND_COUNT = 5;

        public const int USB_READ_WRITE_TIMEOUT_RETRY = 1;
    }
}
