// Stand-in for the printer maker's USB driver (UsbPrinterCLRLibrary, a C++/CLI assembly on the Windows
// USB printer stack): the members the printer SDK calls. It lists and talks to the simulated printer.
// Return codes as the SDK reads them: 1 OK, 2 timeout, anything else failed.
using System;
using System.Collections.Generic;
using Stubs;

namespace UsbPrinterCLRLibrary
{
    public class UsbManagedCPlusPlusDriver
    {
        private const int OK = 1, Timeout = 2, Failed = 0;
        private readonly List<byte> pending = new List<byte>();
        private byte[] reply;
        private bool open;

        private static SimulatedPrinter Printer => SimulatedPrinter.Instance;

        /// <summary>Device interface paths, each followed by "#" and the device's name.</summary>
        public string[] GetAllDeviceName()
        {
            return new[] { Printer.DevicePath + "#" + Printer.Name };
        }

        public int OpenDevice(string path)
        {
            open = path == Printer.DevicePath;
            return open ? OK : Failed;
        }

        public int CloseDevice()
        {
            if (!open) return Failed;
            open = false;
            pending.Clear();
            return OK;
        }

        /// <summary>Collects the written chunks; a whole frame goes to the printer, whose reply waits for ReadData.</summary>
        public int WriteData(byte[] data, uint timeoutMs, out uint written)
        {
            written = 0;
            if (!open) return Failed;
            pending.AddRange(data);
            written = (uint)data.Length;
            var frame = pending.ToArray();
            int length = SimulatedPrinter.FrameLength(frame);
            if (length > 0)
            {
                pending.RemoveRange(0, length);
                Array.Resize(ref frame, length);
                reply = Printer.Answer(frame);
            }
            return OK;
        }

        public int ReadData(ref byte[] buffer, uint timeoutMs, out uint read)
        {
            read = 0;
            if (!open) return Failed;
            if (reply == null) return Timeout;
            read = (uint)Math.Min(reply.Length, buffer.Length);
            Array.Copy(reply, buffer, read);
            reply = null;
            return OK;
        }
    }
}
