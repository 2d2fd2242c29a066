/*
 * Printer object for a USB connection: the constructor passes the USB module to the base printer,
 * records the connection type, device type, address and name, and attaches a USB status object.
 */
using PelleDor.Printers;
using PelleDor.Printers.LowLevel;

namespace PelleDor.Discovery
{
    
    /// <summary>
    /// Construct lanrotor printer through USB connection
    /// </summary> 
    internal class UsbPrinter : LanrotorAbstractPrinter
    {    
        public UsbPrinter(string deviceName, DevieTypeEnum deviceType, string deviceAddress, UsbModule module) : base(module)
        {
            ConnectionType = PrinterConnectionTypeEnum.usb;
            DeviceType = deviceType;
            Address = deviceAddress;
            Name = deviceName;
            _status = new UsbStatus(this);
        }
    }
}
