// Stand-in for the Bluetooth LE stack the printer SDK calls (the wclBluetooth and wclCommunication
// namespaces of a commercial Windows-only library): the members the SDK uses, with one radio and the
// simulated printer in range. Methods return 0 for success; results arrive through the events.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Stubs;

namespace wclCommunication
{
    public delegate void wclClientConnectionConnectEvent(object Sender, int Error);
    public delegate void wclClientConnectionDisconnectEvent(object Sender, int Reason);
}

namespace wclBluetooth
{
    public enum wclBluetoothDiscoverKind { dkBle }
    public enum wclBluetoothDeviceType { dtBle, dtMixed }
    public enum wclGattOperationFlag { goNone }
    public enum wclGattProtectionLevel { plNone }
    public enum wclBluetoothLeAdvertisementType { }
    public enum wclBluetoothLeAdvertisementFlag { }

    public delegate void wclBluetoothEvent(object Sender, wclBluetoothRadio Radio);
    public delegate void wclBluetoothDeviceEvent(object Sender, wclBluetoothRadio Radio, long Address);
    public delegate void wclBluetoothResultEvent(object Sender, wclBluetoothRadio Radio, int Error);
    public delegate void wclGattCharacteristicChangedEvent(object Sender, ushort Handle, byte[] Value);
    public delegate void wclBluetoothLeManufacturerRawFrameEvent(object Sender, long Address, long Timestamp, sbyte Rssi, ushort CompanyId, byte[] Data);
    public delegate void wclBluetoothLeAdvertisementFrameInformationEvent(object Sender, long Address, long Timestamp, sbyte Rssi, string Name,
        wclBluetoothLeAdvertisementType PacketType, wclBluetoothLeAdvertisementFlag Flags);

    public class wclBluetoothManager
    {
        private readonly List<wclBluetoothRadio> radios = new List<wclBluetoothRadio>();

        public event wclBluetoothDeviceEvent OnDeviceFound;
        public event wclBluetoothEvent OnDiscoveringStarted;
        public event wclBluetoothResultEvent OnDiscoveringCompleted;

        public int Count => radios.Count;

        public wclBluetoothRadio this[int index] => radios[index];

        public int Open()
        {
            // Unlike the library, which finds the radios installed on the machine, Open adds the
            // one simulated radio on its first call and never fails.
            if (radios.Count == 0) radios.Add(new wclBluetoothRadio(this));
            return 0;
        }

        public int Close()
        {
            radios.Clear();
            return 0;
        }

        /// <summary>A scan reports every device in range, here the simulated printer, then completes.</summary>
        internal void Scan(wclBluetoothRadio radio)
        {
            OnDiscoveringStarted?.Invoke(this, radio);
            OnDeviceFound?.Invoke(this, radio, SimulatedPrinter.Instance.BleAddress);
            OnDiscoveringCompleted?.Invoke(this, radio, 0);
        }
    }

    public class wclBluetoothRadio
    {
        private readonly wclBluetoothManager manager;

        internal wclBluetoothRadio(wclBluetoothManager manager)
        {
            this.manager = manager;
        }

        public bool Available => true;

        /// <summary>
        /// The timeout and kind are ignored. The scan runs at once on a pool thread, reports the
        /// simulated printer and completes without waiting, whereas the library's discovery lasts
        /// for the timeout given.
        /// </summary>
        public int Discover(int timeout, wclBluetoothDiscoverKind kind)
        {
            Task.Run(() => manager.Scan(this));
            return 0;
        }

        public int Terminate()
        {
            return 0;
        }

        /// <summary>
        /// Only the simulated printer's address has a name here; every other address gives null and
        /// result 1, where the library reads the name of any device it can reach.
        /// </summary>
        public int GetRemoteName(long address, out string name)
        {
            name = address == SimulatedPrinter.Instance.BleAddress ? SimulatedPrinter.Instance.Name : null;
            return name == null ? 1 : 0;
        }

        public int GetRemoteDeviceType(long address, out wclBluetoothDeviceType type)
        {
            type = wclBluetoothDeviceType.dtBle;
            return address == SimulatedPrinter.Instance.BleAddress ? 0 : 1;
        }
    }

    public struct wclGattUuid
    {
        public bool IsShortUuid;
        public ushort ShortUuid;
        public Guid LongUuid;
    }

    public struct wclGattService
    {
        public wclGattUuid Uuid;
    }

    public struct wclGattCharacteristic
    {
        public wclGattUuid Uuid;
        public ushort Handle;
    }

    public struct wclGattDescriptor
    {
    }

    /// <summary>
    /// GATT client of the simulated printer: one service with a notify and a write characteristic. The
    /// written bytes are collected until they make a whole frame; the reply comes back as a notification.
    /// </summary>
    public class wclGattClient
    {
        private static readonly Guid Service = new Guid("569a1101-b87f-490c-92cb-11ba5ea5167c"),
            Notify = new Guid("569a2000-b87f-490c-92cb-11ba5ea5167c"), Write = new Guid("569a2001-b87f-490c-92cb-11ba5ea5167c");
        private readonly List<byte> pending = new List<byte>();
        private bool connected, subscribed;

        public long Address { get; set; }

        public event wclGattCharacteristicChangedEvent OnCharacteristicChanged;
        public event wclCommunication.wclClientConnectionConnectEvent OnConnect;
        public event wclCommunication.wclClientConnectionDisconnectEvent OnDisconnect;

        private static SimulatedPrinter Printer => SimulatedPrinter.Instance;

        public int Connect(wclBluetoothRadio radio)
        {
            if (connected) return 1;
            Task.Run(() =>
            {
                lock (Printer)
                {
                    connected = Address == Printer.BleAddress && !Printer.Connected;
                    Printer.Connected |= connected;
                }
                OnConnect?.Invoke(this, connected ? 0 : 1);
            });
            return 0;
        }

        public int Disconnect()
        {
            if (!connected) return 1;
            connected = subscribed = false;
            Printer.Connected = false;
            pending.Clear();
            OnDisconnect?.Invoke(this, 0);
            return 0;
        }

        public int ReadServices(wclGattOperationFlag flag, out wclGattService[] services)
        {
            services = connected ? new[] { new wclGattService { Uuid = new wclGattUuid { LongUuid = Service } } } : null;
            return connected ? 0 : 1;
        }

        public int ReadCharacteristics(wclGattService service, wclGattOperationFlag flag, out wclGattCharacteristic[] characteristics)
        {
            characteristics = connected && service.Uuid.LongUuid == Service ? new[]
            {
                new wclGattCharacteristic { Uuid = new wclGattUuid { LongUuid = Notify }, Handle = 2 },
                new wclGattCharacteristic { Uuid = new wclGattUuid { LongUuid = Write }, Handle = 4 }
            } : null;
            return characteristics == null ? 1 : 0;
        }

        /// <summary>
        /// Subscribe only checks the characteristic and records nothing; replies come as
        /// notifications only after WriteClientConfiguration with subscribe true. In the library,
        /// Subscribe registers the client for that characteristic's change events.
        /// </summary>
        public int Subscribe(wclGattCharacteristic characteristic)
        {
            return connected && characteristic.Uuid.LongUuid == Notify ? 0 : 1;
        }

        public int WriteClientConfiguration(wclGattCharacteristic characteristic, bool subscribe, wclGattOperationFlag flag, wclGattProtectionLevel level)
        {
            if (!connected || characteristic.Uuid.LongUuid != Notify) return 1;
            subscribed = subscribe;
            return 0;
        }

        public int WriteCharacteristicValue(wclGattCharacteristic characteristic, byte[] value, wclGattProtectionLevel level)
        {
            if (!connected || characteristic.Uuid.LongUuid != Write) return 1;
            byte[] frame;
            lock (pending)
            {
                pending.AddRange(value);
                frame = pending.ToArray();
                int length = SimulatedPrinter.FrameLength(frame);
                if (length < 0) return 0;
                pending.RemoveRange(0, length);
                Array.Resize(ref frame, length);
            }
            var reply = Printer.Answer(frame);
            if (reply != null && subscribed) OnCharacteristicChanged?.Invoke(this, 2, reply);
            return 0;
        }
    }

    /// <summary>
    /// While started, the simulated printer's advertisement (its name, then its manufacturer frame) is
    /// received once a second.
    /// </summary>
    public class wclBluetoothLeBeaconWatcher
    {
        private Timer timer;

        public event EventHandler OnStarted;
        public event EventHandler OnStopped;
        public event wclBluetoothLeManufacturerRawFrameEvent OnManufacturerRawFrame;
        public event wclBluetoothLeAdvertisementFrameInformationEvent OnAdvertisementFrameInformation;

        public int Start(wclBluetoothRadio radio)
        {
            if (timer != null) return 1;
            OnStarted?.Invoke(this, EventArgs.Empty);
            timer = new Timer(_ => Advertise(), null, 0, 1000);
            return 0;
        }

        public int Stop()
        {
            if (timer == null) return 1;
            timer.Dispose();
            timer = null;
            OnStopped?.Invoke(this, EventArgs.Empty);
            return 0;
        }

        private void Advertise()
        {
            var printer = SimulatedPrinter.Instance;
            long time = DateTime.Now.Ticks;
            // Signal strength is fixed at -60, and the packet type and flags are default values
            // here, where the library reports what each received advertisement carries.
            OnAdvertisementFrameInformation?.Invoke(this, printer.BleAddress, time, -60, printer.Name, default, default);
            OnManufacturerRawFrame?.Invoke(this, printer.BleAddress, time, -60, printer.AdCompanyId, printer.AdData);
        }
    }
}
