/*
 * Wraps the wclBluetooth manager, GATT client and advertisement watcher behind one shared instance
 * so the app can find BLE printers, connect to one and exchange commands with it. During
 * discovery, OnDeviceFound builds and reports a BlePrinter for each BLE address.
 * OnDiscoveringCompleted then looks up each device name and passes on only devices whose name
 * starts with a supported prefix. A connection goes through Client_OnConnect, GetServices,
 * GetCharacteristics and Subscribe, and a failure at any step raises the module's ConnectFailed
 * and disconnects. Sending writes to the write characteristic, then blocks on an AutoResetEvent
 * that the notification handler sets after storing the reply in the shared response field, so only
 * one command should be in flight at a time. Monitoring matches advertisements to LEScanner, first
 * by name and then by address, and feeds manufacturer data into its status tree.
 */
using System;
using System.Collections.Generic;
using System.Text;
using wclBluetooth;
using PelleDor;
using System.Threading;
using PelleDor.Printers;
using System.Threading.Tasks;
using PelleDor.Printers.LowLevel;
using PelleDor.Discovery;
using PelleDor.Printers.BleAd;
using PelleDor.Status;
using PelleDor.Commands;
using PelleDor.LoggerUtils;
using PelleDor.Utils;

namespace PelleDor.Discovery
{
    public class BleManager
    {
        /// <summary>
        /// Shared instance. InitBleManager fills it and DisposeBleManager clears it; volatile so
        /// other threads see the reference written after OnCreate returns.
        /// </summary>
        private static volatile BleManager Instance;

        /// <summary>
        /// The new object is assigned to Instance only after OnCreate has wired and opened
        /// everything, so callers are never handed a manager that has not been opened.
        /// </summary>
        public static BleManager InitBleManager()
        {
            if (Instance == null)
            {
                var initInstance = new BleManager();
                initInstance.OnCreate();
                Instance = initInstance;
            }
            return Instance;
        }

        /// <summary>
        /// Discovery whose callback receives the start, found, completion and stop reports; set by
        /// StartDiscovery and read by the manager's discovery handlers.
        /// </summary>
        private BleDiscovery bleDiscovery;

        /// <summary>
        /// Module of the printer being connected or in use, set by StartConnect; the connect,
        /// disconnect and GATT steps report through its callbacks and flags.
        /// </summary>
        private BleModule bleModule;
        /// <summary>
        /// Printers from the current discovery run: cleared when discovering starts, appended by
        /// OnDeviceFound and filtered by name on completion.
        /// </summary>
        private List<LanrotorAbstractPrinter> printerList;

        private wclBluetoothManager Manager;

        private wclBluetoothLeBeaconWatcher wclBluetoothLeBeaconWatcher;

        private wclGattClient Client;

        /// <summary>
        /// Last reply, written by Client_OnCharacteristicChanged and returned by the send methods;
        /// both send methods clear it first, so a timeout returns null.
        /// </summary>
        private LanroTorResponse response;

        /// <summary>
        /// Target of advertisement monitoring: its Name selects which device's address is learned,
        /// and that Address filters the manufacturer frames.
        /// </summary>
        public BleScanner LEScanner { get; set; }

        /// <summary>
        /// Set when a notification arrives. The send methods Reset it before writing so a signal
        /// left over from an earlier reply cannot end the next wait early.
        /// </summary>
        private EventWaitHandle eventWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Splits the command into chunks sized by the module, writes them in order 30 ms apart,
        /// then waits once for the reply using the module's timeout for this command. Returns the
        /// reply, or null on timeout. The command must be a ParameterizedCommand, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public LanroTorResponse SendParameterCommand(PelleDor.Commands.AbstractCommand command)
        {
            response = null;
            var chunks = ((ParameterizedCommand)command).SplitToChunks(bleModule);
            eventWaitHandle.Reset();
            for (int i = 0; i < chunks.Length; i++)
            {
                // Only the "SG" command is checked for cancellation between chunks. On cancel it
                // sets the event, clears the reply and throws OperationCanceledException, so the
                // remaining chunks are not sent.
                if ("SG" == command.Name)
                {
                    if (bleModule.Token.IsCancellationRequested)
                    {
                        eventWaitHandle.Set();
                        response = null;
                        PelleDor.LoggerUtils.Logger.Info("Canceled in SG sending progress!");

                        bleModule.Token.ThrowIfCancellationRequested();
                    }
                }

                PelleDor.LoggerUtils.Logger.Info("[" + command.Name + "] LanrotorAndroidBleModule.SendData: " + i);
                SetValue(chunks[i]);
                // Blocks the calling thread for the gap between chunk writes.
                Task.Delay(30).Wait();
            }
            long tmStart = DataTransferHelper.GetTimeStampMills();
            int timeoutValue = bleModule.GetTimeoutValue(command);
            PelleDor.LoggerUtils.Logger.Info("[" + command.Name + "] sent. Timeout setting is:" + timeoutValue);
            // The timeout starts after the last chunk is written. If a notification came in while
            // chunks were still going out, the event is already set and this returns at once with
            // that reply.
            var bWait = eventWaitHandle.WaitOne(timeoutValue);

            long tmEnd = DataTransferHelper.GetTimeStampMills();
            PelleDor.LoggerUtils.Logger.Info("[" + command.Name + "] Wait for " + (tmEnd - tmStart) + "ms");
            if (bWait == false)
            {
                PelleDor.LoggerUtils.Logger.Info("[" + command.Name + "] timeout " + timeoutValue + "!");
            }
            return response;

        }

        /// <summary>
        /// Writes raw bytes to the write characteristic found during connection, with no protection
        /// level. A nonzero error is only logged, so the sender sees a failed write as a timeout
        /// with a null reply.
        /// </summary>
        private void SetValue(byte[] val)
        {
            var characteristic = this.writeCharacteristic;
            int Err = Client.WriteCharacteristicValue(characteristic, val, wclGattProtectionLevel.plNone);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("WriteCharacteristicValue Error: 0x" + Err.ToString("X8"));
            }
            else
            {
                PelleDor.LoggerUtils.Logger.Info("WriteCharacteristicValue OK, bytes count:" + val?.Length);
            }
        }

        /// <summary>
        /// Sends the command's bytes in one write and waits for the reply up to the module's
        /// timeout for that command. The "C" command does not wait and gets a response built from
        /// null data.
        /// </summary>
        public LanroTorResponse SendCommand(PelleDor.Commands.AbstractCommand command)
        {
            response = null;
            eventWaitHandle.Reset();
            SetValue(command.Data);
            if ("C" == command.Name)
            {
                PelleDor.LoggerUtils.Logger.Info("[C] Clean Cache command not wait for response");
                return new LanroTorResponse(null);
            }
            int timeoutValue = bleModule.GetTimeoutValue(command);
            PelleDor.LoggerUtils.Logger.Info("[" + command.Name + "] sent. Timeout setting is:" + timeoutValue);
            var bWait = eventWaitHandle.WaitOne(timeoutValue);
            if (bWait == false)
            {
                PelleDor.LoggerUtils.Logger.Info("[" + command.Name + "] timeout " + timeoutValue + "!");
            }
            // Null if the wait timed out; otherwise the reply stored by the notification handler.
            return response;
        }

        /// <summary>
        /// Disposes the shared instance and clears the static reference, so InitBleManager
        /// afterwards builds a new object.
        /// </summary>
        public static void DisposeBleManager()
        {
            if (Instance != null)
            {
                Instance.Dispose();
                Instance = null;
            }
        }

        /// <summary>
        /// Only requests the disconnect and logs an error code. Flags and callbacks are updated in
        /// Client_OnDisconnect.
        /// </summary>
        public void DisConnect()
        {
            int Err = Client.Disconnect();
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("Disconnect Error: 0x" + Err.ToString("X8"));
            }
        }

        /// <summary>
        /// Creates the manager, watcher and GATT client and attaches every handler before
        /// Manager.Open, so no event is missed. Runs from InitBleManager, and again from
        /// StartDiscovery or StartMonitor once Dispose has set Manager to null.
        /// </summary>
        private void OnCreate()
        {
            Manager = new wclBluetoothManager();
            wclBluetoothLeBeaconWatcher = new wclBluetoothLeBeaconWatcher();
            Client = new wclGattClient();
            this.printerList = new List<LanrotorAbstractPrinter>();
            Manager.OnDeviceFound += new wclBluetoothDeviceEvent(Manager_OnDeviceFound);
            Manager.OnDiscoveringCompleted += new wclBluetoothResultEvent(Manager_OnDiscoveringCompleted);
            Manager.OnDiscoveringStarted += new wclBluetoothEvent(Manager_OnDiscoveringStarted);
            Client.OnCharacteristicChanged += new wclGattCharacteristicChangedEvent(Client_OnCharacteristicChanged);
            Client.OnConnect += new wclCommunication.wclClientConnectionConnectEvent(Client_OnConnect);
            Client.OnDisconnect += new wclCommunication.wclClientConnectionDisconnectEvent(Client_OnDisconnect);

            //////////监听////////////////
            wclBluetoothLeBeaconWatcher.OnManufacturerRawFrame += new wclBluetoothLeManufacturerRawFrameEvent(wclBluetoothLeBeaconWatcher_OnManufacturerRawFrame);
            wclBluetoothLeBeaconWatcher.OnAdvertisementFrameInformation += new wclBluetoothLeAdvertisementFrameInformationEvent(wclBluetoothLeBeaconWatcher_OnAdvertisementFrameInformation);
            wclBluetoothLeBeaconWatcher.OnStarted += wclBluetoothLeBeaconWatcher_OnStarted;
            wclBluetoothLeBeaconWatcher.OnStopped += wclBluetoothLeBeaconWatcher_OnStopped;
            //////////监听////////////////


            Manager.Open();
            Cleanup();
        }


        /// <summary>
        /// Stores the module, points the client at the discovered address and connects on the radio
        /// that found it. A nonzero immediate error raises ConnectFailed; otherwise the outcome
        /// comes later through Client_OnConnect.
        /// </summary>
        public void StartConnect(BleModule bleModule)
        {
            if (bleModule == null)
            {
                PelleDor.LoggerUtils.Logger.Warn("Connect Failed, no discovery result");
                return;
            }
            // Assigned before Connect because the connection and GATT handlers read
            // this.bleModule.
            this.bleModule = bleModule;
            Client.Address = bleModule.DiscoveryResult.Address;
            int Err = Client.Connect(bleModule.DiscoveryResult.Radio);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("Connect Error: 0x" + Err.ToString("X8"));
                bleModule.ConnectFailed?.Invoke(null, bleModule.Printer);
            }
        }

        /// <summary>
        /// Terminates discovery on the selected radio. OnDiscoveryStop is raised only when
        /// Terminate succeeds, and nothing happens when no radio is available.
        /// </summary>
        public void StopDiscovery(BleDiscovery bleDiscovery)
        {
            var radio = GetRadio();
            if (radio != null)
            {
                int Err = radio.Terminate();
                if (Err != 0)
                {
                    PelleDor.LoggerUtils.Logger.Error("Error terminating discovering: 0x" + Err.ToString("X8"));
                }
                else
                {
                    PelleDor.LoggerUtils.Logger.Info("Terminating discovering OK");
                    bleDiscovery.callback.OnDiscoveryStop(bleDiscovery);
                }
            }
        }

        /// <summary>
        /// Rebuilds the manager if it was disposed, records the discovery for the event handlers,
        /// and starts a 10-second BLE-only discovery. OnDiscoveryStart is raised only when Discover
        /// returns 0; an error is only logged.
        /// </summary>
        public void StartDiscovery(BleDiscovery bleDiscovery)
        {
            if (Manager == null)
            {
                OnCreate();
            }
            var radio = GetRadio();
            if (radio != null)
            {
                // Set before Discover because OnDeviceFound and OnDiscoveringCompleted report
                // through this field's callback.
                this.bleDiscovery = bleDiscovery;
                wclBluetoothDiscoverKind Kind = wclBluetoothDiscoverKind.dkBle;

                int Err = radio.Discover(10, /* 10 seconds */ Kind);
                if (Err != 0)
                {
                    PelleDor.LoggerUtils.Logger.Error("Error starting discovering: 0x" + Err.ToString("X8"));
                }
                else
                {
                    bleDiscovery.callback.OnDiscoveryStart(bleDiscovery);
                    PelleDor.LoggerUtils.Logger.Info("Starting discovering OK");
                }
            }
        }

        /// <summary>
        /// Clears the connected flag, raises the public disconnect callback and then the internal
        /// one, and drops the cached GATT arrays.
        /// </summary>
        private void Client_OnDisconnect(object Sender, int Reason)
        {
            this.bleModule.ConnectedSate = false;
            this.bleModule.DisconnectedCallback?.Invoke(null, this.bleModule.Printer);
            this.bleModule.InnerDisconnectedCallback?.Invoke(null, null);

            PelleDor.LoggerUtils.Logger.Info("Disconnect from " + ((wclGattClient)Sender).Address + "Reason", "0x" + Reason.ToString("X8"));
            Cleanup();
        }

        /// <summary>
        /// On success it waits 500 ms, marks the module connected and runs GetServices on this
        /// thread. ConnectedSate is already true before the services are read, while
        /// ConnectedCallback fires only after Subscribe succeeds.
        /// </summary>
        private void Client_OnConnect(object Sender, int Error)
        {
            if (Error == 0)
            {
                PelleDor.LoggerUtils.Logger.Info("Connected to " + ((wclGattClient)Sender).Address + " Successfully.");
                Task.Delay(500).Wait();
                this.bleModule.ConnectedSate = true;

                GetServices();
            }
            else
            {
                PelleDor.LoggerUtils.Logger.Info("Connected to " + ((wclGattClient)Sender).Address + " Error", "0x" + Error.ToString("X8"));
                bleModule.ConnectFailed?.Invoke(null, bleModule.Printer);
            }
        }

        /// <summary>
        /// Handles each notification. Null or empty values are ignored without setting the event,
        /// so the sender keeps waiting. The reply name is characters 1 and 2 of the ASCII text,
        /// e.g. "xAB9" gives "AB"; replies shorter than 3 bytes get an empty name.
        /// </summary>
        private void Client_OnCharacteristicChanged(object Sender, ushort Handle, byte[] Value)
        {
            var addr = ((wclGattClient)Sender).Address;
            PelleDor.LoggerUtils.Logger.Info(addr + " ValueChanged,Handle", Handle.ToString("X4"));
            if (Value == null)
            {
                PelleDor.LoggerUtils.Logger.Warn("Value is Null");
                return;
            }
            if (Value.Length == 0)
            {
                PelleDor.LoggerUtils.Logger.Warn("Value Length is 0");
                return;
            }

            var strRes = Encoding.ASCII.GetString(Value);
            string commandName = "";
            if (Value.Length >= 3)
            {
                commandName = strRes.Substring(1, 2);
            }
            PelleDor.LoggerUtils.Logger.Info(string.Format("[{0}] return. Length:{1}, Character:{2}, Number:{3}", commandName, Value.Length, strRes, DataTransferHelper.GetStringofBytes(Value)));

            // Stored before Set so the thread released by WaitOne reads this reply.
            response = new LanroTorResponse(Value);
            response.Name = commandName;
            eventWaitHandle.Set();
        }

        private void Manager_OnDiscoveringStarted(object Sender, wclBluetoothRadio Radio)
        {
            PelleDor.LoggerUtils.Logger.Info("Ble Discovering started");
            // Clearing here keeps devices from an earlier run out of this run's completion list.
            printerList?.Clear();
        }

        /// <summary>
        /// An empty run reports an empty list. Otherwise each device's name is looked up on the
        /// radio. A device whose lookup fails is dropped, and the others are kept only if the name
        /// starts with one of Global.PRINTER_TYPES_SUPPORTED.
        /// </summary>
        private void Manager_OnDiscoveringCompleted(object Sender, wclBluetoothRadio Radio, int Error)
        {
            // When nothing was found the completion callback is called with an empty list.
            if (printerList.Count == 0)
            {
                PelleDor.LoggerUtils.Logger.Error("No BLE devices were found.");
                bleDiscovery.callback.OnDiscoveryCompleted(new List<LanrotorAbstractPrinter>(), PrinterConnectionTypeEnum.Ble);
            }
            else
            {
                var res = new List<LanrotorAbstractPrinter>();
                for (int i = 0; i < printerList.Count; i++)
                {
                    LanrotorAbstractPrinter printer = printerList[i];

                    // The address was stored as 12 hex digits in OnDeviceFound, so parsing it as
                    // base 16 gives back the original long.
                    Int64 adr = Convert.ToInt64(printer.Address, 16);
                    string devName;
                    int Err = Radio.GetRemoteName(adr, out devName);
                    if (Err != 0)
                    {
                        PelleDor.LoggerUtils.Logger.Error("Get device name Error: 0x" + Err.ToString("X8"));
                    }
                    else
                    {
                        PelleDor.LoggerUtils.Logger.Info("Get device name OK" + ": DevName is " + devName);
                        // The name is set even on printers the prefix filter then leaves out.
                        printer.Name = devName;
                        // only get lanrotor devices
                        for (int k = 0; k < Global.PRINTER_TYPES_SUPPORTED.Length; k++)
                        {
                            if (devName.StartsWith(Global.PRINTER_TYPES_SUPPORTED[k]))
                            {
                                res.Add(printer);
                                // Stops at the first matching prefix so a printer is added only
                                // once.
                                break;
                            }
                        }
                    }

                }
                bleDiscovery.callback.OnDiscoveryCompleted(res, PrinterConnectionTypeEnum.Ble);
            }
            PelleDor.LoggerUtils.Logger.Info("Discovering completed");

        }

        /// <summary>
        /// Only devices of type dtBle are kept. Each one gets a discovery result, a module tied to
        /// this manager and a printer with an empty name and a 12-hex-digit address, e.g.
        /// 0x1A2B3C4D5E6F gives "1A2B3C4D5E6F". It is reported at once, before its name is known.
        /// </summary>
        private void Manager_OnDeviceFound(object Sender, wclBluetoothRadio Radio, long Address)
        {
            var dt = wclBluetoothDeviceType.dtMixed;
            int Err = Radio.GetRemoteDeviceType(Address, out dt);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("DeviceFound Error: 0x" + Err.ToString("X8"));
            }
            else
            {
                switch (dt)
                {
                    case wclBluetoothDeviceType.dtBle:
                        {
                            PelleDor.LoggerUtils.Logger.Info("BLE Device found:" + Address);
                            var dr = new BleDiscoveryResult(Radio, Address);
                            BleModule bleModule = new BleModule(dr, this);
                            var printer = new BlePrinter("", DevieTypeEnum.ZALLEDEX, Address.ToString("X12"), bleModule);
                            bleModule.Printer = printer;

                            bleDiscovery.callback.OnDiscovery(printer);

                            printerList.Add(printer);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Disconnects, stops the watcher, closes the manager and clears the caches. StopMonitor
        /// must run before Manager is set to null, because it returns early when Manager is null. A
        /// null Manager makes StartDiscovery and StartMonitor run OnCreate again.
        /// </summary>
        public void Dispose()
        {
            Client.Disconnect();
            Client = null;
            this.StopMonitor();
            wclBluetoothLeBeaconWatcher.Stop();
            Manager.Close();
            Manager = null;
            Cleanup();
            printerList.Clear();
        }

        /// <summary>
        /// With exactly one radio, that radio is returned whether or not it is available; with
        /// several, the first available one; null if none is.
        /// </summary>
        private wclBluetoothRadio GetRadio()
        {
            if (Manager.Count == 1)
            {
                return Manager[0];
            }
            for (int i = 0; i < Manager.Count; i++)
            {
                if (Manager[i].Available == true)
                {
                    return Manager[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the services and looks for the one with the fixed UUID. Short UUIDs are compared
        /// as 4 hex digits, long ones as Guid.ToString's lowercase hyphenated form. A read error, a
        /// null result or no match raises ConnectFailed and disconnects. On a match it pauses 500
        /// ms before and after reading the characteristics, then subscribes.
        /// </summary>
        private void GetServices()
        {
            FServices = null;
            int Err = Client.ReadServices(OpFlag(), out FServices);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("Get Services Error: 0x" + Err.ToString("X8"));
                ConnectFailedTodo();
                return;
            }

            if (FServices == null)
            {
                ConnectFailedTodo();
                return;
            }

            foreach (wclGattService s in FServices)
            {
                string us;
                if (s.Uuid.IsShortUuid)
                    us = s.Uuid.ShortUuid.ToString("X4");
                else
                    us = s.Uuid.LongUuid.ToString();
                PelleDor.LoggerUtils.Logger.Info("Found Service:" + us);
                if (us.Equals("569a1101-b87f-490c-92cb-11ba5ea5167c"))
                {
                    PelleDor.LoggerUtils.Logger.Info("Found Lanraria Service");
                    service = s;
                    Task.Delay(500).Wait();
                    if (!GetCharacteristics())
                    {
                        return;
                    }
                    Task.Delay(500).Wait();
                    Subscribe();
                    return;
                }
            }
            PelleDor.LoggerUtils.Logger.Info("Not Found Lanraria Valid Service");
            ConnectFailedTodo();
        }

        /// <summary>
        /// The single place that picks the GATT operation flag for reads and the client
        /// configuration write.
        /// </summary>
        private wclGattOperationFlag OpFlag()
        {
            return wclGattOperationFlag.goNone;
        }

        /// <summary>
        /// Reads the chosen service's characteristics and records the notify and write
        /// characteristics by UUID. Returns true once at least one of the two is seen. Otherwise,
        /// and on a read error or a null result, it reports the failure and returns false.
        /// </summary>
        private bool GetCharacteristics()
        {
            FCharacteristics = null;
            var s = service;
            int Err = Client.ReadCharacteristics(s, OpFlag(), out FCharacteristics);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("Get Characteristics Error: 0x" + Err.ToString("X8"));
                ConnectFailedTodo();
                return false;
            }
            if (FCharacteristics == null)
            {
                ConnectFailedTodo();
                return false;
            }

            var bFound = false;
            foreach (var item in FCharacteristics)
            {
                var c = item;
                string us;
                if (c.Uuid.IsShortUuid)
                    us = c.Uuid.ShortUuid.ToString("X4");
                else
                    us = c.Uuid.LongUuid.ToString();
                PelleDor.LoggerUtils.Logger.Info("Found Character:" + us);
                if (us.Equals("569a2000-b87f-490c-92cb-11ba5ea5167c"))
                {
                    PelleDor.LoggerUtils.Logger.Info("Found Notify Character");
                    notifyCharacteristic = c;
                    bFound = true;
                }
                else if (us.Equals("569a2001-b87f-490c-92cb-11ba5ea5167c"))
                {
                    PelleDor.LoggerUtils.Logger.Info("Found Write Character");
                    writeCharacteristic = c;
                    bFound = true;
                }
            }

            if (!bFound)
            {
                PelleDor.LoggerUtils.Logger.Info("Not Found Lanraria Valid Character");
                ConnectFailedTodo();
            }
            return bFound;
        }

        /// <summary>
        /// Raises the module's ConnectFailed with its printer, then asks the client to disconnect.
        /// </summary>
        private void ConnectFailedTodo()
        {
            bleModule.ConnectFailed?.Invoke(null, bleModule.Printer);
            DisConnect();
        }

        /// <summary>
        /// GATT read results cached during connection; Cleanup clears these three arrays but not
        /// the chosen service or characteristics.
        /// </summary>
        private wclGattService[] FServices;
        private wclGattService service;
        private wclGattCharacteristic[] FCharacteristics;

        private wclGattCharacteristic writeCharacteristic;
        private wclGattCharacteristic notifyCharacteristic;
        private wclGattDescriptor[] FDescriptors;

        private void Cleanup()
        {
            FCharacteristics = null;
            FDescriptors = null;
            FServices = null;
        }

        /// <summary>
        /// Subscribes to the notify characteristic and writes its client configuration to turn
        /// notifications on. Only after both succeed does ConnectedCallback fire. A failure at
        /// either step raises ConnectFailed and disconnects.
        /// </summary>
        private void Subscribe()
        {
            var c = this.notifyCharacteristic;
            int Err = Client.Subscribe(c);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("Subscribe Error: 0x" + Err.ToString("X8"));
                ConnectFailedTodo();
                return;
            }

            Err = Client.WriteClientConfiguration(c, true, OpFlag(), wclGattProtectionLevel.plNone);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("WriteClientConfiguration Error: 0x" + Err.ToString("X8"));
                ConnectFailedTodo();
                return;
            }

            this.bleModule.ConnectedCallback?.Invoke(null, this.bleModule.Printer);
            // Assigned after ConnectedCallback returns, so the callback's handlers still see the
            // previous MTU value.
            this.bleModule.MTU = 185;
        }



        /// <summary>
        /// Starts the advertisement watcher on the selected radio; a disposed instance is opened
        /// again first.
        /// </summary>
        public void StartMonitor()
        {
            if (Manager == null)
            {
                OnCreate();
            }
            wclBluetoothRadio Radio = GetRadio();
            if (Radio == null)
            {
                PelleDor.LoggerUtils.Logger.Error("No one Bluetooth Radio found");
                return;
            }
            // A start failure is only logged; LEScanner.Scanning is changed by the OnStarted
            // handler, not here.
            int Err = wclBluetoothLeBeaconWatcher.Start(Radio);
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("StartMonitor Error: 0x" + Err.ToString("X8"));
            }
        }

        /// <summary>
        /// Does nothing when the manager is closed or disposed; Scanning is cleared by the
        /// OnStopped handler.
        /// </summary>
        public void StopMonitor()
        {
            if (Manager == null)
            {
                PelleDor.LoggerUtils.Logger.Error("Bluetooth Manager was not opened");
                return;
            }
            int Err = wclBluetoothLeBeaconWatcher.Stop();
            if (Err != 0)
            {
                PelleDor.LoggerUtils.Logger.Error("StopMonitor Error: 0x" + Err.ToString("X8"));
            }
        }

        /// <summary>
        /// The Scanning flag follows the watcher's own stop events rather than the StopMonitor
        /// call.
        /// </summary>
        private void wclBluetoothLeBeaconWatcher_OnStopped(object sender, EventArgs e)
        {
            if (LEScanner != null)
            {
                LEScanner.Scanning = false;
            }
            PelleDor.LoggerUtils.Logger.Info("Monitor stopped");
        }

        private void wclBluetoothLeBeaconWatcher_OnStarted(object sender, EventArgs e)
        {
            if (LEScanner != null)
            {
                LEScanner.Scanning = true;
            }
            PelleDor.LoggerUtils.Logger.Info("Monitor started");
        }

        /// <summary>
        /// When an advertisement's name equals LEScanner.Name, stores that device's address as 12
        /// hex digits, the format the manufacturer-frame handler compares against.
        /// </summary>
        private void wclBluetoothLeBeaconWatcher_OnAdvertisementFrameInformation(object Sender, long Address, long Timestamp, sbyte Rssi, string Name, wclBluetoothLeAdvertisementType PacketType, wclBluetoothLeAdvertisementFlag Flags)
        {
            if (LEScanner.Name == Name)
            {
                LEScanner.Address = Address.ToString("X12");
            }
        }

        /// <summary>
        /// Handles only frames from the learned address. The company id is put in front of the
        /// data, low byte first, e.g. 0x1234 gives 34 12, and AdCustomData parses the merged bytes.
        /// Each notify node is then updated, error notifications are checked, and changes are
        /// published once.
        /// </summary>
        private void wclBluetoothLeBeaconWatcher_OnManufacturerRawFrame(object Sender, long Address, long Timestamp, sbyte Rssi, ushort CompanyId, byte[] Data)
        {
            if (LEScanner.Address == Address.ToString("X12"))
            {
                var a1 = new byte[] { (byte)(CompanyId & 0xFF), (byte)((CompanyId >> 8) & 0xFF) };
                byte[] merged = DataTransferHelper.MergeByteArray(a1, Data);

                string log = "";
                for (int i = 0; i < merged.Length; i++)
                {
                    log += merged[i].ToString("X2");
                }
                PelleDor.LoggerUtils.Logger.Info("Receive " + LEScanner.Name + " Packge content:" + log);
                var ad = new AdCustomData();
                ad.SetStatus(merged);
                ad.SetIsConnectable(ad.PowerStatus.IsConnectable);

                var leafNodes = LEScanner.Status.LeafNodes;
                foreach (var statusNodeBuilder in LEScanner.NotifyNodes.Values)
                {
                    LEScanner.Status.UpdateLeafNodeByAd(statusNodeBuilder, ad);
                    PelleDor.LoggerUtils.Logger.Info("update node [" + statusNodeBuilder.id + "]");

                }
                LEScanner.CheckErrorNotification(ad);
                // Publishes once, after every node has been updated from this frame.
                LEScanner.Status.PublishChanges();
            }
        }
    }
}
