// The printer SDK's example: finds printers over USB and Bluetooth LE, connects, runs the queries and
// settings, prints a label from an image file (continuous and die-cut), reads the status tree and
// updates the firmware over USB, printing what comes back.
// Usage: mono PelleDorExample.exe <label image> <firmware .bin>
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PelleDor.Discovery;
using PelleDor.Firmware;
using PelleDor.Lables;
using PelleDor.Printers;
using PelleDor.Printers.LowLevel;
using PelleDor.Printers.Responses;
using PelleDor.Status;

namespace PelleDorExample
{
    internal static class Program
    {
        /// <summary>
        /// Both paths are required even though the firmware one is used only over USB; if either is
        /// missing, the program exits with code 1 before any discovery.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: PelleDorExample.exe <label image> <firmware .bin>");
                return 1;
            }
            // USB is tried before BLE, and each mode runs the same steps on the first printer it
            // finds; a mode with no printer, or whose connection fails, is skipped.
            foreach (var mode in new[] { DiscoveryManager.DiscoverMode.USB, DiscoveryManager.DiscoverMode.BLE })
            {
                var printer = Discover(mode);
                Console.WriteLine($"{mode}: {printer?.ToString() ?? "no printer found"}");
                if (printer == null || !Connect(printer))
                    continue;
                Query(printer);
                Set(printer);
                Print(printer, args[0]);
                ReadStatus(printer);
                // The firmware update runs only for the USB printer.
                if (mode == DiscoveryManager.DiscoverMode.USB)
                    UpdateFirmware(printer, args[1]);
                // The printer is disconnected after its steps, before the next mode is tried.
                printer.Disconnect();
            }
            // The BLE manager is disposed once, after both modes, and the exit code is 0 even when
            // no printer was found.
            BleManager.DisposeBleManager();
            return 0;
        }

        private static LanrotorAbstractPrinter Discover(DiscoveryManager.DiscoverMode mode)
        {
            // TrySetResult ignores any completion after the first one, so a repeated completion
            // event does not throw.
            var found = new TaskCompletionSource<List<LanrotorAbstractPrinter>>();
            var manager = new DiscoveryManager(mode);
            manager.OnDiscovered += (s, e) => Console.WriteLine("  discovered " + e.Printer);
            manager.OnDiscoveredCompleted += (s, e) => found.TrySetResult(e.PrinterList.ToList());
            manager.StartDiscovery();
            // Waits up to 15 seconds; on time-out printers stays null and no printer is returned.
            var printers = found.Task.Wait(15000) ? found.Task.Result : null;
            // Discovery is stopped whether or not it completed.
            manager.StopDiscovery();
            // Only the first printer in the list is used.
            return printers?.FirstOrDefault();
        }

        private static bool Connect(LanrotorAbstractPrinter printer)
        {
            var prepared = new ManualResetEventSlim();
            // The connection counts as ready only when PrinterPrepared fires. ConnectFailed just
            // prints, so a failure shows up as the 10-second time-out.
            printer.PrinterPrepared = (s, p) => prepared.Set();
            printer.ConnectionModule.ConnectFailed = (s, p) => Console.WriteLine("  connect failed");
            printer.StartConnect();
            bool ok = prepared.Wait(10000);
            Console.WriteLine(ok ? "  connected, handshake OK" : "  not connected");
            return ok;
        }

        private static void Query(LanrotorAbstractPrinter p)
        {
            // A method group fits Func<object> only when it returns a reference type, so calls
            // returning value types, or combining several values, are wrapped in lambdas.
            var queries = new (string, Func<object>)[]
            {
                ("model name", p.GetModelName), ("model number", p.GetModelNumber), ("serial number", p.GetSerialNumber),
                ("firmware version", p.GetFirmwareVersion), ("factory time", p.GetFactoryTime), ("cache size", () => p.GetCacheSize()),
                ("material name", p.GetMaterialName), ("paper type", () => p.GetPaperType()), ("paper width", () => p.GetPaperWidth()),
                ("paper color", () => p.GetPaperColor()), ("ribbon color", () => p.GetRibbonColor()),
                ("material status", () => p.GetMaterialStatus()), ("article number", p.GetMaterialArticleNumber),
                ("material left", () => { var m = p.GetMaterialRemainingState(); return m.MaterialType + " " + m.MaterialLeft; }),
                ("die-cut start position", () => p.GetMaterialInfo(MaterialInfoEnum.DIECUT_START_POS_ADDR)),
                ("running hours total/DC/Li/AA", () => $"{p.GetTotalRunningHours()}/{p.GetDCPowerRunningHours()}/{p.GetLiPowerRunningHours()}/{p.GetAAPowerRunningHours()}"),
                ("printed length/pages/cuts", () => $"{p.GetTotalLength()}/{p.GetPrintPages()}/{p.GetCutTimes()}"),
                ("cold starts/door/opt/cut errors", () => $"{p.GetColdStartTimes()}/{p.GetDoorSwitchTimes()}/{p.GetOptTimes()}/{p.GetCutErrorTimes()}"),
                ("AA/Li battery plugged", () => $"{p.GetAABatPluggedTimes()}/{p.GetLiBatPluggedTimes()}"),
                ("voltage DC/AA/Li", () => $"{p.DCVoltage()}/{p.AAVoltage()} ({p.AAPowerPercent()}%)/{p.LiVoltage()} ({p.LiPowerPercent()}%)"),
                ("language", () => p.GetLanguage()), ("fixed feed length", () => p.GetFixedFeedPaperLength()),
                ("auto power off", () => p.GetAutoPowerOffTime()), ("vendor", p.GetVendorName),
                ("connections", () => string.Join(",", p.GetSupportedConnections())), ("cut by hand", () => p.IsCutByManual()),
            };
            // The queries run in list order, each one when its line is printed.
            foreach (var (name, query) in queries)
                Console.WriteLine($"  {name}: {query()}");
        }

        private static void Set(LanrotorAbstractPrinter p)
        {
            // Each setter's result is printed next to a read-back, so a setting that is accepted
            // but not applied shows up.
            Console.WriteLine($"  set language German: {p.SetLanguage(LanguageEnum.German)}, now {p.GetLanguage()}");
            Console.WriteLine($"  set fixed feed 10 mm: {p.SetFeedFixedPaperLength(10)}, now {p.GetFixedFeedPaperLength()}");
            // These calls change the printer's state: paper is fed and cut.
            Console.WriteLine($"  feed 5 mm: {p.FeedPaper(5)}, feed fixed: {p.FeedFixedPaper()}, cut: {p.CutPaper()}");
            Console.WriteLine($"  test print: {p.TestPrint(TestGraphEnum.Grid)}, clean cache: {p.CleanCache()}");
            // The same through the global command set.
            var done = new ManualResetEventSlim();
            // ST is looked up by name in the global command set and sent with time 600, up to 2
            // retries and a 5-second timeout.
            p.GetGlobalCommands().Commands["ST"].Execute().SetParameter("time", 600).SetRetryCount(2).SetTimeout(5000)
                .SetCallback((s, r) => { Console.WriteLine("  ST reply: " + r); done.Set(); })
                .SetErrorCallback((s, e) => { Console.WriteLine("  ST failed: " + e); done.Set(); }).Start();
            // The wait has no time limit, so it depends on either the success or the error
            // callback calling done.Set.
            done.Wait();
            Console.WriteLine("  auto power off now " + p.GetAutoPowerOffTime());
        }

        private static void Print(LanrotorAbstractPrinter p, string imagePath)
        {
            // The progress callback and error handler are set before printing, so both print jobs
            // report through them.
            p.PrinterCallback = new PrintProgress();
            p.OnPrintingError += (s, e) => Console.WriteLine("  printing error: " + e.Error);
            // Print picks continuous or die-cut from the loaded material; PrintDieCuttingBitmap lays out die-cut labels.
            p.Print(Image(imagePath), 0, 0, 2, 2, SplitLineEnum.Dashed, true, false, true).Wait();
            p.PrintDieCuttingBitmap(Image(imagePath), 0, 0, 1, false, true).Wait();
        }

        /// <summary>
        /// The bitmap loaded from the file is copied into a new Bitmap before the using block
        /// disposes it, so the returned image no longer depends on the file.
        /// </summary>
        private static AbstractBitmap Image(string path)
        {
            using (var file = new Bitmap(path))
                return new LanrotorWindowsBitmap(new Bitmap(file));
        }

        private static void ReadStatus(LanrotorAbstractPrinter p)
        {
            var status = p.GetStatus();
            // One AutoResetEvent serves both waits; each Set releases one wait.
            var updated = new AutoResetEvent(false);
            // root starts as the current tree and is printed unchanged if no update arrives in
            // time.
            var root = status.Root;
            // The event comes with the new tree, before status.Root is replaced.
            status.Root.MapUpdated += (s, e) => { root = e.UpdatedMap; updated.Set(); };
            // Asks for a refresh of the whole tree, then waits up to 30 seconds for it.
            status.RequestUpdate(LanrotorAbstractStatus.IdRoot);
            updated.WaitOne(30000);
            // On BLE the power and material fields come from the printer's advertisements.
            if (status.SetNotify(LanrotorAbstractStatus.IdRoot, true) && p.ConnectionType == PrinterConnectionTypeEnum.Ble)
                updated.WaitOne(5000);
            // Printing starts at the root with an indent of two spaces.
            Show(LanrotorAbstractStatus.IdRoot, root, "  ");
        }

        private static void Show(string name, IStatusNode node, string indent)
        {
            // A field prints its name and value; maps and arrays print their name, then their
            // children indented two more spaces.
            if (node is IStatusField field)
                Console.WriteLine($"{indent}{name}: {field.Value.Value}");
            else
                Console.WriteLine(indent + name);
            // A node that is neither a map nor an array has no children to print.
            foreach (var item in (node as IStatusMap)?.Items ?? Enumerable.Empty<KeyValuePair<string, IStatusNode>>())
                Show(item.Key, item.Value, indent + "  ");
            // Array items are named by their Id.
            foreach (var item in (node as IStatusArray)?.Items ?? Enumerable.Empty<IStatusNode>())
                Show(item.Id, item, indent + "  ");
        }

        private static void UpdateFirmware(LanrotorAbstractPrinter p, string binPath)
        {
            // The updater works over the printer's existing connection.
            var client = new FWClient(p.ConnectionModule);
            // The whole .bin file is read into memory and parsed before any handler is set or the
            // update starts.
            client.ParseBin(File.ReadAllBytes(binPath));
            Console.WriteLine($"  firmware file: version {client.FWVerison}, {client.FWContentLength} bytes");
            client.SwitchBootModeSuccessHandler = (s, c) => Console.WriteLine("  switched to boot mode");
            client.UpdateProgressHandler = (s, percent) => Console.WriteLine($"  burnt {percent}%");
            client.SwitchAppModeSuccessHandler = (s, c) => Console.WriteLine("  back in app mode");
            client.UpdateFailedHandler = (s, c) => Console.WriteLine("  firmware update failed");
            // The first run switches the printer to its boot loader, the second burns the firmware.
            client.StartUpdate();
            // ConstructUpdateQueue sits between the two StartUpdate calls, so the queue is built
            // only after the switch to boot mode.
            client.ConstructUpdateQueue();
            client.StartUpdate();
            // The version is read again afterwards to show whether the update took effect.
            Console.WriteLine("  firmware version now " + p.GetFirmwareVersion());
        }

        /// <summary>
        /// Writes each print event to the console. On failure, PrintOver prints the exception's
        /// message, so it expects a non-null exception whenever success is false.
        /// </summary>
        private class PrintProgress : IPrinterCallback
        {
            public void PrintStart() => Console.WriteLine("  print started");
            public void PrintProgressUpdate(int progress) => Console.WriteLine($"  printed {progress}%");
            public void PrintOver(bool success, Exception exception) => Console.WriteLine($"  print over: {(success ? "OK" : exception.Message)}");
            public void PrintCanceled() => Console.WriteLine("  print canceled");
        }
    }
}
