/*
 * USB printer status with no notification machinery: SetNotify always reports success and StopScan
 * does nothing.
 */
using PelleDor.Discovery;
using PelleDor.LoggerUtils;
using PelleDor.Status;

namespace PelleDor.Printers.LowLevel
{
    public class UsbStatus : LanrotorAbstractStatus
    {
        public UsbStatus(LanrotorAbstractPrinter printer) : base(printer)
        {
        }

        public override bool SetNotify(string id, bool notify)
        {
            return true;
        }

        public void StopScan()
        {
        }
    }
}
