/*
 * Delegate shapes for low-level USB I/O: a read that may replace the caller's buffer through ref,
 * and a write, each returning an int.
 */
using UsbPrinterCLRLibrary;

namespace PelleDor.Discovery
{
    internal delegate int ReadUSBDelLowLevel(ref byte[] bytes);
    internal delegate int WriteUSBDelLowLevel(byte[] bytes);

}
