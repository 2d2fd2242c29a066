namespace PelleDor.Utils
{
    using System;
    using System.Linq;

    /// <summary>
    /// Its message is one of the constants below, so callers can compare messages to tell failures
    /// apart.
    /// </summary>
    public class LanrotorException : ApplicationException
    {
        public const String OVERFLOW_MAX_FEED_LENGTH = "Over flow max feed paper length";

        public const String INVALID_COMMAND_NAME = "Invalid command name";


        /// <summary>
        /// <para>
        /// Khi LanrotorException với message này được báo lên cho client thì có thể là đang lỗi connection.
        /// </para>
        ///
        /// </summary>
        public const String COMMAND_TIMEOUT = "Command timeout";

        public const String COMPRESS_DATA_SOURCE_FORMAT_ERROR = "Data error, not permit values except 0 and 1";

        public const String RESPONSE_BYTES_LENGTH_ERROR = "Response byte length returned from printer error";

        public const String OVERFLOW_MAX_TIME = "Over flow max time";

        public const String REQUEST_FAILED = "Request update failed";

        public const String INVALID_COPY = "Invalid Copy number";

        public const String INVALID_BITMAP = "Invalid bitmap as height is not divisible by 8";

        public LanrotorException(string message) : base(message)
        {
        }
    }
}
