/*
 * Builds the discovery methods for the chosen mode and passes Start and Stop on to each of them in
 * turn. As their callback, it re-raises each method's start, stop, found-printer and completion
 * reports as events, with itself as sender. In WIFI mode no method is added, so Start and Stop do
 * nothing. In ALL mode USB and BLE both run, so OnDiscoveredCompleted fires once per method, each
 * time with that method's connection type. Events are raised on the thread the method reports
 * from, e.g. the USB worker thread.
 */
using System;
using System.Collections.Generic;
using PelleDor.Utils;
using PelleDor.Printers;
using System.Runtime.CompilerServices;

namespace PelleDor.Discovery
{
    public class DiscoveryManager : IDiscoveryManagerCallback
    {
        public enum DiscoverMode
        {
            USB,
            BLE,
            WIFI,
            ALL
        }
        /// <summary>
        /// Set by the constructor; changing it later does not change which methods were built.
        /// </summary>
        public DiscoverMode DiscoveryMode = DiscoverMode.USB;
        private readonly List<IDiscoveryMethod> _methods = new List<IDiscoveryMethod>();

        public event EventHandler<IDiscoveryMethod> OnDiscoveryStart;
        public event EventHandler<IDiscoveryMethod> OnDiscoveryStop;
        public event EventHandler<DiscoveryPrinterEventArgs> OnDiscovered;
        public event EventHandler<DiscoveryCompleteEventArgs> OnDiscoveredCompleted;

        public DiscoveryManager(DiscoverMode mode = DiscoverMode.USB)
        {
            this.DiscoveryMode = mode;
            if(DiscoverMode.USB == mode)
            {
                _methods.Add(new UsbDiscovery(this));
            }
            else if(DiscoverMode.BLE == mode)
            {
                _methods.Add(new BleDiscovery(this));
            }
            else if(DiscoverMode.WIFI == mode)
            {
            }
            else if(DiscoverMode.ALL == mode)
            {
                _methods.Add(new UsbDiscovery(this));
                _methods.Add(new BleDiscovery(this));
            }
        }

        public void StartDiscovery()
        {
            foreach(IDiscoveryMethod i in _methods)
            {
                i.Start();
            }
        }

        public void StopDiscovery()
        {
            foreach (IDiscoveryMethod i in _methods)
            {
                i.Stop();
            }
        }

        void IDiscoveryManagerCallback.OnDiscovery(LanrotorAbstractPrinter printer) {
            OnDiscovered?.Invoke(this, new DiscoveryPrinterEventArgs(printer));
        }

        /// <summary>
        /// Public, unlike the other callback members, which are explicit interface implementations.
        /// </summary>
        public void OnDiscoveryCompleted(List<LanrotorAbstractPrinter> printerList, PrinterConnectionTypeEnum printerConnectionTypeEnum)
        {
            OnDiscoveredCompleted?.Invoke(this, new DiscoveryCompleteEventArgs(printerList, printerConnectionTypeEnum));
        }

        void IDiscoveryManagerCallback.OnDiscoveryStart(IDiscoveryMethod method)
        {
            OnDiscoveryStart?.Invoke(this, method);
        }

        void IDiscoveryManagerCallback.OnDiscoveryStop(IDiscoveryMethod method)
        {
            OnDiscoveryStop?.Invoke(this, method);
        }
    }
}
