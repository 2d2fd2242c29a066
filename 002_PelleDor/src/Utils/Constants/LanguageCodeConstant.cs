namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// Two-digit ASCII language codes from 00 to 20 in the order sent to the printer; changing one
    /// changes what the device shows.
    /// </summary>
    class LanguageCodeConstant
    {
        /// <summary>
        /// LANGUAGE_ENGLISH
        /// </summary>
        public const string LANGUAGE_ENGLISH = "00";

        /// <summary>
        /// LANGUAGE_CHINESE
        /// </summary>
        public const string LANGUAGE_CHINESE = "01";

        /// <summary>
        /// LANGUAGE_GERMAN
        /// </summary>
        public const string LANGUAGE_GERMAN = "02";

        /// <summary>
        /// LANGUAGE_FINNISH
        /// </summary>
        public const string LANGUAGE_FINNISH = "03";

        /// <summary>
        /// LANGUAGE_FRENCH
        /// </summary>
        public const string LANGUAGE_FRENCH = "04";

        /// <summary>
        /// LANGUAGE_GREEK
        /// </summary>
        public const string LANGUAGE_GREEK = "05";

        /// <summary>
        /// LANGUAGE_ITALIAN
        /// </summary>
        public const string LANGUAGE_ITALIAN = "06";

        /// <summary>
        /// LANGUAGE_DUTCH
        /// </summary>
        public const string LANGUAGE_DUTCH = "07";

        /// <summary>
        /// LANGUAGE_NORWEGIAN
        /// </summary>
        public const string LANGUAGE_NORWEGIAN = "08";

        /// <summary>
        /// LANGUAGE_POLISH
        /// </summary>
        public const string LANGUAGE_POLISH = "09";

        /// <summary>
        /// LANGUAGE_PORTUGUESE
        /// </summary>
        public const string LANGUAGE_PORTUGUESE = "10";

        /// <summary>
        /// LANGUAGE_SLOVENIAN
        /// </summary>
        public const string LANGUAGE_SLOVENIAN = "11";

        /// <summary>
        /// LANGUAGE_SPANISH
        /// </summary>
        public const string LANGUAGE_SPANISH = "12";

        /// <summary>
        /// LANGUAGE_SWEDISH
        /// </summary>
        public const string LANGUAGE_SWEDISH = "13";

        /// <summary>
        /// LANGUAGE_CZECH
        /// </summary>
        public const string LANGUAGE_CZECH = "14";

        /// <summary>
        /// LANGUAGE_HUNGARIAN
        /// </summary>
        public const string LANGUAGE_HUNGARIAN = "15";

        /// <summary>
        /// LANGUAGE_TURKISH
        /// </summary>
        public const string LANGUAGE_TURKISH = "16";

        /// <summary>
        /// LANGUAGE_RUSSIAN
        /// </summary>
        public const string LANGUAGE_RUSSIAN = "17";

        /// <summary>
        /// LANGUAGE_DANISH
        /// </summary>
        public const string LANGUAGE_DANISH = "18";

        /// <summary>
        /// LANGUAGE_JAPANESE
        /// </summary>
        public const string LANGUAGE_JAPANESE = "19";

        /// <summary>
        /// LANGUAGE_KOREAN
        /// </summary>
        public const string LANGUAGE_KOREAN = "20";
    }
}
