/*
 * Defines a discovery source that can be started and stopped, and the callback that receives each
 * printer found, the completed list for one connection type, and start and stop notices naming the
 * source.
 */
using System.Collections.Generic;

namespace PelleDor.Discovery
{
    public interface IDiscoveryManagerCallback
    {
        void OnDiscovery(PelleDor.Printers.LanrotorAbstractPrinter printer);
        void OnDiscoveryCompleted(List<PelleDor.Printers.LanrotorAbstractPrinter> printerList, PelleDor.Printers.PrinterConnectionTypeEnum printerConnectionTypeEnum);
        void OnDiscoveryStop(IDiscoveryMethod method);
        void OnDiscoveryStart(IDiscoveryMethod method);
    }

    public interface IDiscoveryMethod
    {
        void Start();
        void Stop();
    }
}
