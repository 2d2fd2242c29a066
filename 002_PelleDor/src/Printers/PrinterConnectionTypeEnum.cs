/*
 * Connection transports BLE, Wi-Fi and USB numbered from 0, with Undefined as -1.
 */
namespace PelleDor.Printers
{
    public enum PrinterConnectionTypeEnum
    {
        Undefined = -1,
        Ble = 0,
        Wifi = 1,
        usb = 2
    }
}
