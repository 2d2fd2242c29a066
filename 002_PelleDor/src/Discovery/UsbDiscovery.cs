/*
 * Lists USB device paths on a worker thread and turns each path with the supported vendor and
 * product ids into a UsbPrinter. Each printer is reported as it is built, then the whole list,
 * then a stop. Start signals the start and returns at once. Stop only raises the stop report and
 * does not halt the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using PelleDor.Printers;
using PelleDor.Utils;
using UsbPrinterCLRLibrary;

namespace PelleDor.Discovery
{
    public class UsbDiscovery : AbstractDiscoveryProducer, IDiscoveryMethod
    {
        /// <summary>
        /// Replaced at the start of each run and handed to listeners as the completion list.
        /// </summary>
        private List<LanrotorAbstractPrinter> _printers = new List<LanrotorAbstractPrinter>();
        public UsbDiscovery(IDiscoveryManagerCallback cb) : base(cb)
        {
        }

        public void Start()
        {
            callback.OnDiscoveryStart(this);
            Thread discoveryThread = new Thread(new ThreadStart(this.DiscoveryProcess));
            discoveryThread.Start();
        }
        

        public void Stop()
        {
            callback.OnDiscoveryStop(this);
        }

        /// <summary>
        /// Expects a UsbDiscoveryResult; any other type becomes null through "as" and throws on
        /// access. Paths with no vid or pid are skipped, and so are unsupported ids.
        /// </summary>
        public override void OnDiscovery(IDiscoveryResult result)
        {
            UsbDiscoveryResult usbDiscoResult = result as UsbDiscoveryResult;
            if(usbDiscoResult.VID == null || usbDiscoResult.PID == null)
            {
                return;
            }
            string name = usbDiscoResult.DeviceDisplayName;
            DevieTypeEnum type = GetDeviceType(usbDiscoResult.VID, usbDiscoResult.PID);
            if (type != DevieTypeEnum.INVALID)
            {
                string Address = usbDiscoResult.DevicePath;
                // Each module gets its own driver object, bound to the trimmed device path.
                UsbModule module = new UsbModule(new UsbManagedCPlusPlusDriver(), Address);
                UsbPrinter usbPrinter = new UsbPrinter(name,type, Address, module);
                module.Printer = usbPrinter;
                callback.OnDiscovery(usbPrinter);

                // used for device enumeration
                _printers.Add(usbPrinter);
            }
        }

        /// <summary>
        /// Runs on its own thread: queries the driver for every device path, parses each path, then
        /// reports completion before the stop.
        /// </summary>
        private void DiscoveryProcess()
        {
            UsbManagedCPlusPlusDriver driver = new UsbManagedCPlusPlusDriver();
            string[] list = driver.GetAllDeviceName();
            // Each run starts a fresh list, so a list already handed to listeners is left as it was.
            _printers = new List<LanrotorAbstractPrinter>();

            foreach (string deviceName in list)
            {
                OnDiscovery(new UsbDiscoveryResult(deviceName));
            }
            callback.OnDiscoveryCompleted(_printers, PrinterConnectionTypeEnum.usb);
            callback.OnDiscoveryStop(this);
        }

        /// <summary>
        /// For the supported ids, gives the prefix plus the last four characters of the serial,
        /// e.g. serial "AB123456" gives "ZALLEDEX_3456"; otherwise empty.
        /// </summary>
        private string GetDeviceName(string vid, string pid, string serialNumber)
        {
            string name = "";
            string prefix = "";
            if ("vid_1b93" == vid && pid == "pid_101a")
            {
                prefix = "ZALLEDEX";
            }
            if (serialNumber.Length >= 4 && !String.IsNullOrEmpty(prefix))
            {
                name = prefix + "_" + serialNumber.Substring(serialNumber.Length - 4, 4);
            }
            return name;
        }

        /// <summary>
        /// Expects lowercase "vid_xxxx" and "pid_xxxx" strings, which UsbDiscoveryResult produces
        /// by lowercasing the path; any other pair gives INVALID.
        /// </summary>
        private DevieTypeEnum GetDeviceType(string vid, string pid)
        {
            DevieTypeEnum result = DevieTypeEnum.INVALID;
            if ("vid_1b93" == vid && pid == "pid_101a")
            {
                result =  DevieTypeEnum.ZALLEDEX;
            }
            return result;
        }
    }
}
