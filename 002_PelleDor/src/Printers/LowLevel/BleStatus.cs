/*
 * Status for a BLE printer whose notifications are served by a scanner on the printer's BleModule.
 * SetNotify finds the node, then, under a lock on the module, either starts a new BleScanner with
 * that node registered or updates the running one. StopScan stops a running scanner. Failures are
 * logged rather than thrown, and SetNotify returns false when the node is unknown or the
 * connection is not a BleModule.
 */
using System;
using System.Collections.Concurrent;
using PelleDor.Discovery;
using PelleDor.LoggerUtils;
using PelleDor.Status;

namespace PelleDor.Printers.LowLevel
{
    public class BleStatus : LanrotorAbstractStatus
    {
        public BleStatus(LanrotorAbstractPrinter printer) : base(printer)
        {
        }

        public override bool SetNotify(string id, bool notify)
        {
            StatusNodeBuilder node = FindNodeById(id);

            if (node == null)
            {
                return false;
            }

            BleModule connectionModeue = Printer.ConnectionModule as BleModule;
            if (connectionModeue == null)
            {
                return false;
            }

            // Locking the module stops two concurrent calls from each creating and starting a
            // scanner.
            lock (connectionModeue)
            {
                if (connectionModeue.AdScanner == null || !connectionModeue.AdScanner.Scanning)
                {
                    try
                    {
                        // A new scanner replaces a stopped one, so its NotifyNodes starts empty
                        // and earlier registrations are dropped; a call with notify false also
                        // starts a scan here.
                        connectionModeue.AdScanner = new BleScanner(this, connectionModeue.Printer.Name);

                        connectionModeue.AdScanner.UpdateNotifiableNodes(id, node, notify, connectionModeue.AdScanner.Status, connectionModeue.AdScanner.NotifyNodes);

                        connectionModeue.AdScanner.StartScan();
                        // Set only after StartScan, because StartScan does nothing while Scanning
                        // is already true.
                        connectionModeue.AdScanner.Scanning = true;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"{e}");
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        connectionModeue.AdScanner.UpdateNotifiableNodes(id, node, notify, connectionModeue.AdScanner.Status, connectionModeue.AdScanner.NotifyNodes);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Logger.Error($"{e}");
                        return false;
                    }
                }
            }
        }

        public void StopScan()
        {
            BleModule connectionModeue = Printer.ConnectionModule as BleModule;
            if (connectionModeue != null && connectionModeue.AdScanner != null && connectionModeue.AdScanner.Scanning)
            {
                try
                {
                    connectionModeue.AdScanner.StopScan();

                    // Cleared only after StopScan, because StopScan acts only while Scanning is
                    // true.
                    connectionModeue.AdScanner.Scanning = false;
                }
                catch (Exception e)
                {
                    Logger.Error($"{e}");
                }
            }
        }
    }
}
