/*
 * Carries the printers found by one discovery run, with the connection type they were found over,
 * as the payload of DiscoveryManager's completion event.
 */
using PelleDor.Printers;
using System;
using System.Collections.Generic;

namespace PelleDor.Discovery
{
    public class DiscoveryCompleteEventArgs : EventArgs
    {
        public List<LanrotorAbstractPrinter> PrinterList { get; set; }
        public PrinterConnectionTypeEnum ConnectionTypeEnum { get; set; }

        public DiscoveryCompleteEventArgs(List<LanrotorAbstractPrinter> printerList, PrinterConnectionTypeEnum printerConnectionTypeEnum)
        {
            this.PrinterList = printerList;
            this.ConnectionTypeEnum = printerConnectionTypeEnum;
        }
    }

}
