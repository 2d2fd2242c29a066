/*
 * Runs the PelleDor SDK end to end against SimulatedPrinter. Each test finds the device through
 * DiscoveryManager over USB or BLE and connects to it. It then calls queries, settings, prints,
 * status requests, firmware updates or raw commands, checking both the SDK's answers and the state
 * the device recorded. xUnit builds a new instance of the class for each test, so the field
 * initialiser installs a fresh shared SimulatedPrinter.Instance every time, and Dispose ends scans
 * and connections afterwards. Callbacks gathers print progress, results and errors for the
 * asserts. The Collection attribute keeps these tests from running in parallel with others in the
 * same collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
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
using PelleDor.Utils;
using Stubs;
using Xunit;
using Mode = PelleDor.Discovery.DiscoveryManager.DiscoverMode;

namespace PrintWorker.Tests.PelleDor
{
    /// <summary>The SDK's jobs, each against a freshly attached simulated printer.</summary>
    [Collection("PelleDor printer")]
    public class PrinterJobTests : IDisposable
    {
        /// <summary>
        /// The device is created before any discovery runs, so DiscoveryManager and the connection
        /// find this test's printer and none of the state a previous test left behind.
        /// </summary>
        private readonly SimulatedPrinter device = SimulatedPrinter.Instance = new SimulatedPrinter();
        private readonly Callbacks callbacks = new Callbacks();
        /// <summary>
        /// Set by Connect; Dispose and the firmware test read it back, and it stays null for tests
        /// that only discover.
        /// </summary>
        private LanrotorAbstractPrinter printer;

        /// <summary>
        /// A test that never connected leaves printer null, and the null checks make cleanup do
        /// nothing. Otherwise a running BLE status scan is stopped and an open connection closed,
        /// so the next test's device starts unattached.
        /// </summary>
        public void Dispose()
        {
            (printer?.GetStatus() as BleStatus)?.StopScan();
            if (printer?.IsConnected == true)
                printer.Disconnect();
        }

        private static LanrotorAbstractPrinter Discover(Mode mode)
        {
            // TrySetResult keeps only the first completed discovery, so a repeated completion
            // event cannot throw. Assert.Single then requires exactly one printer within the 5 s
            // wait.
            var done = new TaskCompletionSource<List<LanrotorAbstractPrinter>>();
            var manager = new DiscoveryManager(mode);
            manager.OnDiscoveredCompleted += (s, e) => done.TrySetResult(e.PrinterList.ToList());
            manager.StartDiscovery();
            Assert.True(done.Task.Wait(5000));
            return Assert.Single(done.Task.Result);
        }

        private LanrotorAbstractPrinter Connect(Mode mode = Mode.USB)
        {
            printer = Discover(mode);
            var prepared = new ManualResetEventSlim();
            // The callbacks are hooked before StartConnect so that neither the prepared signal nor
            // an early print error can fire unobserved.
            printer.PrinterPrepared = (s, p) => prepared.Set();
            printer.PrinterCallback = callbacks;
            printer.OnPrintingError += (s, e) => callbacks.Errors.Add(e.Error);
            printer.StartConnect();
            Assert.True(prepared.Wait(10000));
            return printer;
        }

        /// <summary>A 40 x height label; its printed columns run bottom-up, one bool per dot, padded white to a multiple of 8.</summary>
        private static AbstractBitmap Label(out List<bool[]> columns, int height = 16)
        {
            var bitmap = new Bitmap(40, height);
            columns = new List<bool[]>();
            for (int x = 0; x < 40; x++)
            {
                // Columns are rounded up to whole bytes: a height of 12 gives (12 + 7) / 8 * 8 =
                // 16 entries, and 20 gives 24. The padding entries stay false, so they count as
                // white.
                var column = new bool[(height + 7) / 8 * 8];
                for (int y = 0; y < height; y++)
                {
                    // The two left columns are solid, and the rest carry a diagonal pattern. For x
                    // = 2, (6 + y) % 7 == 0 at y = 1, 8 and 15, which makes each column distinct
                    // enough to be found in the printed output.
                    bool black = x < 2 || (x * 3 + y) % 7 == 0;
                    bitmap.SetPixel(x, y, black ? Color.Black : Color.White);
                    // The top pixel y = 0 lands at index height - 1, which is what makes the
                    // columns run bottom-up.
                    column[height - 1 - y] = black;
                }
                columns.Add(column);
            }
            return new LanrotorWindowsBitmap(bitmap);
        }

        private static int Occurrences(List<bool[]> printed, List<bool[]> label)
        {
            // This slides the label's columns along the printed ones and counts every start index
            // where all of them match in order. A label printed twice with margins between the
            // copies therefore counts 2.
            return Enumerable.Range(0, printed.Count - label.Count + 1)
                .Count(i => label.Select((c, k) => c.SequenceEqual(printed[i + k])).All(same => same));
        }

        private static object Field(IStatusMap map, params string[] path)
        {
            IStatusNode node = map;
            foreach (var id in path)
                node = node is IStatusArray array ? array.Items.First(n => n.Id.EndsWith(id)) : ((IStatusMap)node).Items[id];
            return ((IStatusField)node).Value.Value;
        }

        [Fact]
        public void DiscoveryFindsThePrinterOverUsbAndBle()
        {
            var usb = Discover(Mode.USB);
            // The expected names and addresses are the ones the simulated device reports, checked
            // for each transport.
            Assert.Equal(("TM-0042", PrinterConnectionTypeEnum.usb, device.DevicePath), (usb.Name, usb.ConnectionType, usb.Address));
            var ble = Discover(Mode.BLE);
            Assert.Equal(("TM-0042", PrinterConnectionTypeEnum.Ble, "00A0B1C2D3E4"), (ble.Name, ble.ConnectionType, ble.Address));
        }

        [Fact]
        public void ConnectHandshakesAndDisconnectOverBle()
        {
            var p = Connect(Mode.BLE);
            Assert.True(p.IsConnected && device.Connected);
            var gone = new ManualResetEventSlim();
            p.ConnectionModule.DisconnectedCallback = (s, e) => gone.Set();
            p.Disconnect();
            // The disconnected callback must already have fired by the time Disconnect returns,
            // since IsSet is checked without waiting.
            Assert.True(gone.IsSet);
            Assert.False(p.IsConnected || device.Connected);
        }

        [Fact]
        public void QueriesReadThePrintersState()
        {
            var p = Connect();
            Assert.Equal("TM Label Printer", p.GetModelName());
            Assert.Equal("TM12345", p.GetModelNumber());
            Assert.Equal("AB12CD34EF", p.GetSerialNumber());
            Assert.Equal("258", p.GetFirmwareVersion());
            Assert.Equal("20240517", p.GetFactoryTime());
            Assert.Equal(12f, p.GetPaperWidth());
            Assert.Equal(MaterialColorEnum.White, p.GetPaperColor());
            Assert.Equal("1234567", p.GetMaterialArticleNumber());
            var left = p.GetMaterialRemainingState();
            // The asserted lengths fit 8 dots per mm. The remaining 5000 matches the 5000 * 8 dots
            // the other tests start from.
            Assert.Equal((MaterialTypeEnum.Consecutive, 5000), (left.MaterialType, left.MaterialLeft));
            Assert.Equal(1234, p.GetTotalRunningHours());
            Assert.Equal(522, p.GetMaterialInfo(MaterialInfoEnum.DIECUT_START_POS_ADDR));
            Assert.Equal((7.4f, 80), (p.LiVoltage(), p.LiPowerPercent()));
        }

        [Fact]
        public void SettingsAreKeptByThePrinter()
        {
            var p = Connect();
            Assert.True(p.SetLanguage(LanguageEnum.German));
            Assert.Equal(LanguageEnum.German, p.GetLanguage());
            Assert.True(p.SetAutoPowerOffTime(600));
            Assert.Equal(600, p.GetAutoPowerOffTime());
            Assert.True(p.SetFeedFixedPaperLength(12.3f));
            // 12.3 mm becomes 98 whole dots, since 12.3 * 8 = 98.4, and 98 / 8 reads back as
            // 12.25.
            Assert.Equal(12.25f, p.GetFixedFeedPaperLength());
            Assert.True(p.FeedPaper(10) && p.CutPaper() && p.CleanCache());
            // Feeding 10 mm takes 80 dots from the material.
            Assert.Equal(5000 * 8 - 80, device.LengthLeftDots);
            Assert.Equal(1, p.GetCutTimes());
        }

        [Fact]
        public async Task ContinuousPrintLaysOutCopiesWithMarginsAndCuts()
        {
            var p = Connect();
            // Two copies are printed, and each one must appear intact among the printed columns.
            await p.Print(Label(out var columns), 0, 0, 1, 2, SplitLineEnum.Dashed, true, false, true);
            Assert.Equal(true, callbacks.Success);
            Assert.Equal(2, Occurrences(device.Printed, columns));
            Assert.Equal(2, device.Counters[3]);
            // The material shrinks by every printed column, margins and split lines included, and
            // not only by the label columns.
            Assert.Equal(5000 * 8 - device.Printed.Count, device.LengthLeftDots);
            Assert.Equal(100, callbacks.Progress);
        }

        [Fact]
        public async Task ContinuousPrintOfImagesWhoseHeightIsNoMultipleOf8()
        {
            var p = Connect();
            var images = new[] { Label(out var first, 12), Label(out var second, 20) };
            // Heights 12 and 20 are not multiples of 8, so each image is found once only if the
            // printed columns match the white padding that Label adds.
            await p.Print(images, 0, 0, 1, SplitLineEnum.Dashed, 1, SplitLineEnum.Cut, false, false, false, true);
            Assert.Equal(true, callbacks.Success);
            Assert.Equal((1, 1), (Occurrences(device.Printed, first), Occurrences(device.Printed, second)));
        }

        [Fact]
        public async Task DieCutPrintUsesOneLabelPerCopy()
        {
            // Material type 1 with a label count selects die-cut material for the device; five
            // labels are left before printing.
            device.MaterialType = 1;
            device.LabelsLeft = 5;
            var p = Connect(Mode.BLE);
            await p.Print(Label(out var columns), 0, 0, 0, 2, SplitLineEnum.Dashed, false, true, true);
            Assert.Equal(true, callbacks.Success);
            // On die-cut material the two copies follow each other with no extra columns, and each
            // uses one label, so 5 drops to 3.
            Assert.Equal(columns.Concat(columns), device.Printed);
            Assert.Equal((3, 2), (device.LabelsLeft, device.Counters[3]));
        }

        [Fact]
        public void StatusTreeIsFilledByRequests()
        {
            var status = Connect().GetStatus();
            IStatusMap root = null;
            var updated = new ManualResetEventSlim();
            // The event brings the new tree before status.Root is replaced.
            status.Root.MapUpdated += (s, e) => { root = e.UpdatedMap; updated.Set(); };
            // Connect defaults to USB, where the requested tree leaves battery_percentage null;
            // the BLE test sees it filled from advertisements.
            Assert.True(status.RequestUpdate("root"));
            Assert.True(updated.Wait(20000));
            Assert.Equal("AB12CD34EF", Field(root, "info", "serial_number"));
            Assert.Equal("258", Field(root, "status", "firmware_version"));
            Assert.Equal(MaterialTypeEnum.Consecutive, Field(root, "materials", "povx_material", "paper_type"));
            Assert.Equal(12f, Field(root, "materials", "povx_material", "paper_width"));
            Assert.Null(Field(root, "power", "battery_percentage"));
        }

        [Fact]
        public void StatusTreeFollowsBleAdvertisements()
        {
            // Device values are set before connecting, so the first advertisements already carry
            // them; 1234 * 8 dots is reported as 1234.
            device.LengthLeftDots = 1234 * 8;
            device.Battery = 55;
            var status = Connect(Mode.BLE).GetStatus();
            Assert.True(status.SetNotify("root", true));
            // A non-null battery value shows that the first advertisement has been applied to the
            // tree.
            Assert.True(SpinWait.SpinUntil(() => Field(status.Root, "power", "battery_percentage") != null, 5000));
            Assert.Equal(1234, Field(status.Root, "materials", "povx_material", "material_left"));
            Assert.Equal(55m, Field(status.Root, "power", "battery_percentage"));
            Assert.Equal("1234567", Field(status.Root, "materials", "povx_material", "order_number"));
            Assert.Equal(false, Field(status.Root, "status", "is_connectable"));
            Assert.Empty(((IStatusArray)status.Root.Items["notifications"]).Items);

            // The same fault value that stops a print with CabinOpen must add a single
            // tray_is_open notification.
            device.Faults = 2;
            Assert.True(SpinWait.SpinUntil(() => ((IStatusArray)status.Root.Items["notifications"]).Items.Count > 0, 5000));
            Assert.Equal("notifications.tray_is_open", Assert.Single(((IStatusArray)status.Root.Items["notifications"]).Items).Id);
        }

        [Fact]
        public void FirmwareUpdateBurnsTheFileOverUsb()
        {
            // The payload is 5000 bytes of i * 7, truncated to a byte.
            var data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
            var bin = new byte[48];
            bin[1] = 1;
            bin[8] = 0x13;
            bin[9] = 0x88;
            bin[14] = 1;
            bin[15] = 3;
            var client = new FWClient(Connect().ConnectionModule);
            var steps = new List<string>();
            client.SwitchBootModeSuccessHandler = (s, c) => steps.Add("boot");
            client.UpdateProgressHandler = (s, percent) => steps.Add(percent + "%");
            client.SwitchAppModeSuccessHandler = (s, c) => steps.Add("app");
            client.UpdateFailedHandler = (s, c) => steps.Add("failed");
            // A file whose header does not begin 00 01 is not burned.
            client.ParseBin(new byte[48].Concat(data).ToArray());
            client.StartUpdate();
            client.ConstructUpdateQueue();
            client.StartUpdate();
            Assert.Null(device.FirmwareImage);
            // A valid header and a rebuilt queue burn the data in three progress steps. After
            // that, the device's firmware matches the payload, and the version reads 259 instead
            // of the 258 seen earlier.
            client.ParseBin(bin.Concat(data).ToArray());
            client.ConstructUpdateQueue();
            client.StartUpdate();
            Assert.Equal(new[] { "boot", "failed", "33%", "66%", "100%", "app" }, steps);
            Assert.Equal(data, device.FirmwareImage);
            Assert.Equal("259", printer.GetFirmwareVersion());
        }

        [Fact]
        public void GlobalCommandsRunThroughTheConnection()
        {
            var commands = Connect().GetGlobalCommands().Commands;
            var replies = new BlockingQueue();
            // The commands are looked up by name. SZ with a length of 7.5 sets the device's fixed
            // feed to 7.5 * 8 = 60 dots, which is checked after DS.
            commands["SZ"].Execute().SetParameter("length", 7.5m).SetCallback(replies.Add).Start();
            Assert.IsType<LanroTorResponse>(replies.Take());
            commands["DS"].Execute().SetTimeout(5000).SetCallback(replies.Add).Start();
            Assert.Equal(5000, Assert.IsType<DSResponse>(replies.Take()).Length);
            Assert.Equal(60, device.FixedFeedDots);
            // PS with index 12 and one retry ends in the error callback, which receives the
            // exception.
            commands["PS"].Execute().SetParameter("index", 12).SetRetryCount(1).SetErrorCallback(replies.Add).Start();
            Assert.IsType<LanrotorException>(replies.Take());
        }

        [Fact]
        public async Task PrintStopsOnFaultsAndShortMaterial()
        {
            var p = Connect();
            device.Faults = 2;
            // Each refused print throws and reports one error, in the order listed below, and none
            // of them sends a column to the device.
            await Assert.ThrowsAsync<LanrotorException>(() => p.Print(Label(out _), 0, 0, 1, 1, SplitLineEnum.None, false, false, true));
            device.Faults = 0;
            device.LengthLeftDots = 40;
            await Assert.ThrowsAsync<LanrotorException>(() => p.Print(Label(out _), 0, 0, 1, 1, SplitLineEnum.None, false, false, true));
            device.MaterialType = 1;
            device.LabelsLeft = 1;
            // Two die-cut copies need two labels, but only one is left.
            await Assert.ThrowsAsync<LanrotorException>(() => p.Print(Label(out _), 0, 0, 0, 2, SplitLineEnum.None, false, false, true));
            device.LabelsLeft = 3; // two images, two copies: four labels
            await Assert.ThrowsAsync<LanrotorException>(() => p.Print(new[] { Label(out _), Label(out _) }, 0, 0, 0, SplitLineEnum.None, 2, SplitLineEnum.None, false, false, false, true));
            Assert.Equal(new[] { PrintingErrorEnum.CabinOpen, PrintingErrorEnum.MaterialLengthInsufficient, PrintingErrorEnum.MaterialCountInsufficient, PrintingErrorEnum.MaterialCountInsufficient }, callbacks.Errors.ToArray());
            Assert.Empty(device.Printed);
        }

        [Fact]
        public async Task PrintResendsAnImageFiveTimesOnValidationErrors()
        {
            var p = Connect();
            device.Faults = 0x40;
            // The whole print fails, and the image appears six times: the first send plus five
            // resends.
            await p.Print(Label(out var columns), 0, 0, 0, 1, SplitLineEnum.None, false, false, false);
            Assert.Equal(false, callbacks.Success);
            Assert.Contains(PrintingErrorEnum.PrintDataValidationError, callbacks.Errors);
            Assert.Equal(6, Occurrences(device.Printed, columns));
        }

        /// <summary>
        /// Adapts the SDK's (sender, result) callbacks to a queue, so a test can wait for each
        /// reply in turn.
        /// </summary>
        private class BlockingQueue : System.Collections.Concurrent.BlockingCollection<object>
        {
            public void Add(object sender, object result) => Add(result);

            /// <summary>
            /// Hides the base Take, which would block forever, with a 10 s wait that returns null,
            /// so a missing reply fails an assert rather than hanging the test.
            /// </summary>
            public new object Take() => TryTake(out var item, 10000) ? item : null;
        }

        private class Callbacks : IPrinterCallback
        {
            public readonly List<PrintingErrorEnum> Errors = new List<PrintingErrorEnum>();
            public bool? Success;
            public int Progress;

            /// <summary>
            /// PrintStart clears Success, so a result left over from an earlier print cannot pass
            /// for this one.
            /// </summary>
            public void PrintStart() => Success = null;
            public void PrintProgressUpdate(int progress) => Progress = progress;
            public void PrintOver(bool success, Exception exception) => Success = success;
            public void PrintCanceled() { }
        }
    }
}
