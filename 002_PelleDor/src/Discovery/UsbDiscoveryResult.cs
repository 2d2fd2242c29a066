/*
 * Splits a USB device path on '#' into its trimmed path, vendor id, product id, serial and display
 * name. The constructor writes the backing fields directly, not through the null-guarded private
 * setters, so VID and PID are null when the path lacks them. E.g.
 * "a#vid_aaaa&pid_bbbb#SER1#g#NAME" gives path "a#vid_aaaa&pid_bbbb#SER1#g", VID "vid_aaaa", PID
 * "pid_bbbb", serial "SER1" and display name "NAME".
 */
using System;
using System.Text.RegularExpressions;

namespace PelleDor.Discovery
{
    class UsbDiscoveryResult: IDiscoveryResult
    {
        private string _devicePath;
        private string _vid;
        private string _pid;
        private string _serialNumber;
        private string _deviceDisplayName;

        public string DevicePath
        {
            get
            {
                return _devicePath;
            }
            private set
            {
                if(null != value)
                {
                    _devicePath = value;
                }
            }
        }
        public string VID
        {
            get
            {
                return _vid;
            }
            private set
            {
                if (null != value)
                {
                    _vid = value;
                }
            }
        }
        public string PID
        {
            get
            {
                return _pid;
            }
            private set
            {
                if (null != value)
                {
                    _pid = value;
                }
            }
        }
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            private set
            {
                if (null != value)
                {
                    _serialNumber = value;
                }
            }
        }
        public string DeviceDisplayName
        {
            get
            {
                return _deviceDisplayName;
            }
            private set
            {
                if (null != value)
                {
                    _deviceDisplayName = value;
                }
            }
        }

        internal UsbDiscoveryResult(string devicePath)
        {
            // More than three '#' means the last segment is a display name, so it is cut off the
            // stored path.
            if(Regex.Matches(devicePath, "#").Count > 3)
            {
                this._devicePath = devicePath.Substring(0, devicePath.LastIndexOf("#"));
            }
            else
            {
                this._devicePath = devicePath;
            }
            
            // The ids and serial are read from the untrimmed path.
            _vid = GetVID(devicePath);
            _pid = GetPID(devicePath);
            _serialNumber = GetSerialNumber(devicePath);
            _deviceDisplayName = GetDeviceDisplayName(devicePath);
        }
        /// <summary>
        /// Returns "pid" plus the next 5 characters from the lowercased path, e.g. "pid_bbbb".
        /// Throws ArgumentOutOfRangeException if fewer than 8 characters remain after the match.
        /// </summary>
        private string GetPID(string devicePath)
        {
            string devPath = devicePath.ToLower();
            int index = devPath.IndexOf("pid");
            if (index < 0)
            {
                return null;
            }
            return devPath.Substring(index, 8);
        }
        /// <summary>
        /// Same rule as GetPID for the first "vid", e.g. "vid_aaaa".
        /// </summary>
        private string GetVID(string devicePath)
        {
            string devPath = devicePath.ToLower();
            int index = devPath.IndexOf("vid");
            if (index < 0)
            {
                return null;
            }
            return devPath.Substring(index, 8);
        }

        /// <summary>
        /// Uses the fixed default name unless the path has more than three '#', in which case it
        /// takes everything after the last one.
        /// </summary>
        private string GetDeviceDisplayName(string devicePath)
        {
            string result = "ZALLEDEX_0000";
            if (Regex.Matches(devicePath, "#").Count > 3)
            {
                int index = devicePath.LastIndexOf("#");
               
                result = devicePath.Substring(index + 1, devicePath.Length - index - 1);
            }
            return result;
        }

        /// <summary>
        /// Third '#' segment, in its original case; empty if the path has fewer than three
        /// segments.
        /// </summary>
        private string GetSerialNumber(string devicePath)
        {
            string serial = "";
            string[] strs = devicePath.Split(new char [] {'#'});
            if(strs.Length >= 3)
            {
                serial = strs[2];
            }
            return serial;
        }
    }
}
