/*
 * Watches WMI for USB devices that look like printers being added or removed, and turns each one
 * into a PrinterInserted or PrinterRemoved event carrying a USBEventArgs. Start builds one WQL
 * query for creation events and derives the removal query from it by swapping the event class, so
 * both share the same filter. Each watcher calls its handler, which reads the device properties
 * and raises the static event with a null sender. Stop halts and disposes both watchers, which are
 * held in static fields, so there is one monitor per process.
 */
using System;
using System.Management;

namespace PrintWorker.Printer
{
    /// <summary>
    /// 监听 USB 设备插拔（仅限打印机）
    /// 基于 WMI Win32_DeviceChangeEvent
    /// </summary>
    public static class UsbMonitor
    {
        private static ManagementEventWatcher _watcherInsert;
        private static ManagementEventWatcher _watcherRemove;

        /// <summary>检测到 USB 打印机插入</summary>
        public static event EventHandler<USBEventArgs> PrinterInserted;
        /// <summary>检测到 USB 打印机拔出</summary>
        public static event EventHandler<USBEventArgs> PrinterRemoved;

        /// <summary>
        /// 启动 USB 打印机插拔监控
        /// </summary>
        public static void Start()
        {
            // Any failure while building or starting the watchers is only written to the console,
            // and the events then stay silent.
            try
            {
                // USB 插入监控（Win32_PnPEntity — 直接捕获真实设备实例）
                string queryInsert =
                    "SELECT * FROM __InstanceCreationEvent WITHIN 2 " +
                    "WHERE TargetInstance ISA 'Win32_PnPEntity' " +
                    "AND (" +
                    "  TargetInstance.DeviceID LIKE '%USB%' " +
                    "  AND (" +
                    "    TargetInstance.Description LIKE '%Printer%' " +
                    "    OR TargetInstance.Name LIKE '%Printer%' " +
                    "    OR TargetInstance.Service = 'USBPRINT' " +
                    "    OR TargetInstance.ClassGuid = '{4d36e979-e325-11ce-bfc1-08002be10318}'" +
                    "  )" +
                    ")";

                // WITHIN 2 makes WMI poll for new Win32_PnPEntity instances every 2 seconds, so
                // events can arrive that late. A device passes if its DeviceID contains USB and
                // its description, name, service or class GUID marks it as a printer.
                var watchInsert = new WqlEventQuery(queryInsert);
                _watcherInsert = new ManagementEventWatcher(watchInsert);
                _watcherInsert.EventArrived += OnPrinterInserted;
                _watcherInsert.Start();

                // USB 拔出监控
                var watchRemove = new WqlEventQuery(queryInsert.Replace("__InstanceCreationEvent", "__InstanceDeletionEvent"));
                // The removal query comes from a plain string replace, which works because the
                // creation event class name appears once in queryInsert.
                _watcherRemove = new ManagementEventWatcher(watchRemove);
                _watcherRemove.EventArrived += OnPrinterRemoved;
                _watcherRemove.Start();

                Console.WriteLine("USB 打印机插拔监控已启动");
            }
            catch (Exception ex)
            {
                Console.WriteLine("USB 打印机监控启动失败: " + ex.Message);
            }
        }

        private static void OnPrinterInserted(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // TargetInstance is the Win32_PnPEntity that appeared; missing properties become
                // empty strings rather than null.
                var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                string deviceId = targetInstance["DeviceID"]?.ToString() ?? "";
                string name = targetInstance["Name"]?.ToString() ?? "";
                string description = targetInstance["Description"]?.ToString() ?? "";
                string manufacturer = targetInstance["Manufacturer"]?.ToString() ?? "";
                Console.WriteLine("[打印机 插入] " + name + " | " + description + " | " + deviceId);
                // Subscribers run on the thread that delivers the WMI event, not on a UI thread,
                // and any exception they throw is swallowed by the catch below.
                PrinterInserted?.Invoke(null, new USBEventArgs(deviceId, name, manufacturer, true));
            }
            catch { }
        }

        private static void OnPrinterRemoved(object sender, EventArrivedEventArgs e)
        {
            try
            {
                var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"];
                string deviceId = targetInstance["DeviceID"]?.ToString() ?? "";
                string name = targetInstance["Name"]?.ToString() ?? "";
                string description = targetInstance["Description"]?.ToString() ?? "";
                Console.WriteLine("[打印机 拔出] " + name + " | " + description + " | " + deviceId);
                // Manufacturer is passed empty for removals.
                PrinterRemoved?.Invoke(null, new USBEventArgs(deviceId, name, "", false));
            }
            catch { }
        }

        /// <summary>
        /// 停止监控
        /// </summary>
        public static void Stop()
        {
            // The null-conditional calls let Stop run even if Start never created the watchers;
            // the fields keep the disposed objects afterwards.
            _watcherInsert?.Stop();
            _watcherRemove?.Stop();
            _watcherInsert?.Dispose();
            _watcherRemove?.Dispose();
            Console.WriteLine("打印机监控已停止");
        }
    }

    /// <summary>
    /// USB 事件参数
    /// </summary>
    public class USBEventArgs : EventArgs
    {
        public string DeviceID { get; }
        public string Name { get; }
        public string Manufacturer { get; }
        public bool IsInsert { get; }

        public USBEventArgs(string deviceId, string name, string manufacturer, bool isInsert)
        {
            DeviceID = deviceId;
            Name = name;
            Manufacturer = manufacturer;
            IsInsert = isInsert;
        }
    }
}
