/*
 * Printer languages numbered 0 to 20, plus Invalid as 21, each with a Description attribute equal
 * to its name.
 */
using System.ComponentModel;

namespace PelleDor.Printers.Responses
{
    public enum LanguageEnum
    {
        /// <summary>
        /// These numbers match the two-digit codes DECommandBuilder sends, so English sends "00"
        /// and Korean sends "20".
        /// </summary>
        [Description("English")]
        English = 0x00,
        [Description("Chinese")]
        Chinese = 0x01,
        [Description("German")]
        German = 0x02,
        [Description("Finnish")]
        Finnish = 0x03,
        [Description("French")]
        French = 0x04,
        [Description("Greek")]
        Greek = 0x05,
        [Description("Italian")]
        Italian = 0x06,
        [Description("Dutch")]
        Dutch = 0x07,
        [Description("Norwegian")]
        Norwegian = 0x08,
        [Description("Polish")]
        Polish = 0x09,
        /// <summary>
        /// Literals switch from hex to decimal here, but the sequence continues without a gap.
        /// </summary>
        [Description("Portuguese")]
        Portuguese = 10,
        [Description("Slovenian")]
        Slovenian = 11,
        [Description("Spanish")]
        Spanish = 12,
        [Description("Swedish")]
        Swedish = 13,
        [Description("Czech")]
        Czech = 14,
        [Description("Hungarian")]
        Hungarian = 15,
        [Description("Turkish")]
        Turkish = 16,
        [Description("Russian")]
        Russian = 17,
        [Description("Danish")]
        Danish = 18,
        [Description("Japanese")]
        Japanese = 19,
        [Description("Korean")]
        Korean = 20,
        /// <summary>
        /// DECommandBuilder has no case for Invalid and sends English's "00" for it.
        /// </summary>
        [Description("Invalid")]
        Invalid = 21

    }
}
