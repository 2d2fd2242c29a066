/*
 * Numbers for the optional PDF417 macro fields, from FileName 0 to Checksum 6.
 */
namespace ZXing.PDF417.Internal
{
    internal enum PDF417OptionalMacroFields_byZ
    {
        Addressee = 4,
        Checksum = 6,
        FileName = 0,
        FileSize = 5,
        Sender = 3,
        SegmentCount = 1,
        TimeStamp = 2
    }
}
