namespace PelleDor.Utils.Constants
{
    /// <summary>
    /// Values are the ASCII digits '1' to '9', giving the cache size in thousands of bytes.
    /// </summary>
    class CacheConstant
    {
        public const byte CACHE_1000_BYTE = 0x31;
        public const byte CACHE_2000_BYTE = 0x32;
        public const byte CACHE_3000_BYTE = 0x33;
        public const byte CACHE_4000_BYTE = 0x34;
        public const byte CACHE_5000_BYTE = 0x35; //byte codes for Hex value of CACHE

        public const byte CACHE_6000_BYTE = 0x36;
        public const byte CACHE_7000_BYTE = 0x37;
        public const byte CACHE_8000_BYTE = 0x38;
        public const byte CACHE_9000_BYTE = 0x39;
    }
}
