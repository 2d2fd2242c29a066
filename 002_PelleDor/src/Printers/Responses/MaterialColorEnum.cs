/*
 * Material colours numbered 1 to 15, with Invalid at 0 and Undefined at 16, each with a
 * Description attribute; the two-word colours use spaced text such as "Light Blue".
 */
using System.ComponentModel;

namespace PelleDor.Printers.Responses
{
    public enum MaterialColorEnum
    {
        [Description("Invalid")]
        Invalid = 0,
        [Description("White")]
        White = 1,
        [Description("Red")]
        Red = 2,
        [Description("Blue")]
        Blue = 3,
        [Description("Green")]
        Green = 4,
        [Description("Yellow")]
        Yellow = 5,
        [Description("Orange")]
        Orange = 6,
        [Description("Black")]
        Black = 7,
        [Description("Silvery")]
        Silvery = 8,
        [Description("Transparent")]
        Transparent = 9,
        [Description("Violet")]
        Violet = 10,
        [Description("Brown")]
        Brown = 11,
        [Description("Gold")]
        Gold = 12,
        [Description("Pink")]
        Pink = 13,
        [Description("Light Blue")]
        LightBlue = 14,
        [Description("Light Green")]
        LightGreen = 15,
        /// <summary>
        /// Undefined takes the highest value, after every named colour.
        /// </summary>
        [Description("Undefined")]
        Undefined = 16
    }
}
