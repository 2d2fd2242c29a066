/*
 * Printer bound to a BLE connection module; it records its name, type and address and attaches a
 * BleStatus that handles notifications.
 */
using PelleDor.Discovery;
using PelleDor.Lables;

namespace PelleDor.Printers.LowLevel
{
	public class BlePrinter : LanrotorAbstractPrinter
	{
		public BlePrinter(string deviceName, DevieTypeEnum deviceType, string deviceAddress, LanrotorAbstractConnectionModule connectionModule) : base(connectionModule)
		{
			this.ConnectionType = PrinterConnectionTypeEnum.Ble;
			this.DeviceType = deviceType;
			this.Address = deviceAddress;
			this.Name = deviceName;
			_status = new BleStatus(this);
		}
	}
}
