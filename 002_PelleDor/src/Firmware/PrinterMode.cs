/*
 * Lists the printer modes App, Boot and Invalid with fixed values 0 to 2.
 */
namespace PelleDor.Firmware
{
    public enum PrinterMode
    {
        App = 0,
        Boot = 1,
        Invalid = 2
    }
}
