/*
 * Battery kinds, DryBattery, LiBattery and NoBattery, numbered 0 to 2, each with a Description
 * attribute matching its name.
 */
using System.ComponentModel;
using PelleDor.Utils;

namespace PelleDor.Printers.BleAd.enums
{
    enum BatteryEnum
    {
        [System.ComponentModel.DescriptionAttribute("DryBattery")]
        DryBattery = 0,
        [System.ComponentModel.DescriptionAttribute("LiBattery")]
        LiBattery = 1,
        [System.ComponentModel.DescriptionAttribute("NoBattery")]
        NoBattery = 2,
    }
}
