/*
 * Starts and stops Bluetooth LE discovery on a BleManager obtained from BleManager.InitBleManager.
 * It passes the BleDiscovery itself to the manager. The callback given to the constructor is kept
 * on the AbstractDiscoveryProducer base so that producers can report to it. BleDiscoveryResult
 * pairs a wclBluetoothRadio with a long device address as an IDiscoveryResult.
 */
using wclBluetooth;

namespace PelleDor.Discovery
{
    abstract public class AbstractDiscoveryProducer
    {
        public IDiscoveryManagerCallback callback;
        public AbstractDiscoveryProducer(IDiscoveryManagerCallback cb)
        {
            this.callback = cb;
        }

        public abstract void OnDiscovery(IDiscoveryResult result);
    }

    public class BleDiscovery : AbstractDiscoveryProducer, IDiscoveryMethod
    {
        /// <summary>
        /// Each BleDiscovery instance gets its manager from BleManager.InitBleManager when it is
        /// constructed, and Start and Stop both use that same reference.
        /// </summary>
        private BleManager bleManager = BleManager.InitBleManager();

        public BleDiscovery(IDiscoveryManagerCallback cb) : base(cb)
        {

        }
        public void Start()
        {
            bleManager.StartDiscovery(this);
        }
        public void Stop()
        {
            bleManager.StopDiscovery(this);
        }

        public override void OnDiscovery(IDiscoveryResult result)
        {

        }
    }

    public class BleDiscoveryResult : IDiscoveryResult
    {
        public wclBluetoothRadio Radio { get; set; }
        public long Address { get; set; }

        public BleDiscoveryResult(wclBluetoothRadio radio, long address) : base()
        {
            this.Radio = radio;
            this.Address = address;
        }
    }
}
