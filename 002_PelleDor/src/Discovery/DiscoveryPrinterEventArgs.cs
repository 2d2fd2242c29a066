/*
 * Event argument that carries one printer, set in the constructor and read-only to handlers.
 */
using System;
using PelleDor.Printers;

namespace PelleDor.Discovery
{
    public class DiscoveryPrinterEventArgs : EventArgs
    {
        public LanrotorAbstractPrinter Printer { get; private set; }

        public DiscoveryPrinterEventArgs(LanrotorAbstractPrinter p)
        {
            Printer = p;
        }
    }
}
