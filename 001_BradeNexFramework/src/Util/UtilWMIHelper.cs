using System;
using System.Collections.Generic;
using System.Globalization;
using System.Management;

namespace BradeNex.Framework.Util
{
    /// <summary>
    /// 通过WMI（Win32_PnPEntity）列出即插即用设备。WMI不可用时（如Mono下）返回空数组。
    /// </summary>
    public static class UtilWMIHelper
    {
        public struct PnPEntityInfo
        {
            public string PNPDeviceID;
            public string Name;
            public string Description;
            public string Service;
            public string Status;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public Guid ClassGuid;
        }

        public static class UsbHelper
        {
            /// <summary>设备ID含VID_和PID_的设备</summary>
            public static PnPEntityInfo[] AllUsbDevices
            {
                get { return Query(true); }
            }

            public static PnPEntityInfo[] AllPnPEntities
            {
                get { return Query(false); }
            }
        }

        private static PnPEntityInfo[] Query(bool usbOnly)
        {
            List<PnPEntityInfo> list = new List<PnPEntityInfo>();
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity"))
                {
                    foreach (ManagementBaseObject mo in searcher.Get())
                    {
                        string id = mo["PNPDeviceID"] as string ?? "";
                        ushort vid = HexAfter(id, "VID_"), pid = HexAfter(id, "PID_");
                        if (usbOnly && (id.IndexOf("VID_", StringComparison.OrdinalIgnoreCase) < 0 || id.IndexOf("PID_", StringComparison.OrdinalIgnoreCase) < 0))
                        {
                            continue;
                        }
                        Guid.TryParse(mo["ClassGuid"] as string ?? "", out Guid classGuid);
                        list.Add(new PnPEntityInfo()
                        {
                            PNPDeviceID = id,
                            Name = mo["Name"] as string,
                            Description = mo["Description"] as string,
                            Service = mo["Service"] as string,
                            Status = mo["Status"] as string,
                            VendorID = vid,
                            ProductID = pid,
                            ClassGuid = classGuid
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("WMI不可用：" + e.Message);
            }
            return list.ToArray();
        }

        /// <summary>marker后的4位十六进制数，没有时为0</summary>
        private static ushort HexAfter(string id, string marker)
        {
            int i = id.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
            ushort value = 0;
            if (i >= 0 && id.Length >= i + marker.Length + 4)
            {
                ushort.TryParse(id.Substring(i + marker.Length, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
            }
            return value;
        }
    }
}
