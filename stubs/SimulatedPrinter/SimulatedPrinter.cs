// Stand-in for the label printer itself (the device the printer SDK drives over USB and Bluetooth LE).
// One simulated printer stands behind the USB driver and Bluetooth stand-ins. It reads the SDK's
// command frames and answers from its own state and from what it is sent, in the reply layouts the
// SDK parses. Its public fields are the physical side: the loaded roll, the faults, the printed image.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Stubs
{
    public class SimulatedPrinter
    {
        /// <summary>The printer attached to both stand-ins; a new one is a fresh printer plugged in.</summary>
        public static SimulatedPrinter Instance { get; set; } = new SimulatedPrinter();

        public string Name = "TM-0042", Serial = "AB12CD34EF", ModelName = "TM Label Printer", ModelNumber = "TM12345",
            MaterialName = "Tape 12mm white", ArticleNumber = "1234567", FactoryDate = "2024,05,17",
            PaperColor = "01", RibbonColor = "00";
        public long BleAddress = 0x00A0B1C2D3E4;
        public int FirmwareVersion = 0x0102;
        /// <summary>Loaded roll: DT type digit (0 continuous, 1..4 die-cut kinds), DS width code and width in 1/80 mm.</summary>
        public int MaterialType, WidthCode = 2, Width80 = 960, LengthLeftDots = 5000 * 8, LabelsLeft = 100;
        /// <summary>DS status bits set from outside: 1 scissors, 2 cabin open, 8 cancel, 16 invalid material, 32 low battery, 64 data error.</summary>
        public byte Faults;
        public int Language, AutoOffMinutes = 300, FixedFeedDots = 40, CacheK = 8, Battery = 80, PrintedDots;
        public bool Adapter = true, Connected, BootMode;
        /// <summary>PT 00..03 running hours; PS 1..8 counters, 9..11 voltages in hundredths (PS 0 is the printed length).</summary>
        public readonly int[] Hours = { 1234, 1200, 30, 4 }, Counters = { 0, 0, 1, 0, 0, 0, 0, 0, 0, 1200, 0, 740 };
        public readonly Dictionary<string, int> MaterialInfo = new Dictionary<string, int> { ["0100"] = 10, ["0101"] = 2, ["0090"] = 60, ["0091"] = 0, ["0049"] = 124 };
        /// <summary>Every printed column, one bool per dot across the tape, decoded from the SG packets.</summary>
        public readonly List<bool[]> Printed = new List<bool[]>();
        public byte[] FirmwareImage;
        private List<byte> image;
        private byte lastSerial;
        private bool labelOpen;

        public string DevicePath => @"\\?\usb#vid_1b93&pid_101a#" + Serial + "#{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";
        public string FwSerial => Serial.PadRight(12, '0');
        private bool Empty => MaterialType == 0 ? LengthLeftDots <= 0 : LabelsLeft <= 0;
        private byte Bits => (byte)(Faults | (Empty ? 4 : 0));

        /// <summary>Length of the first whole frame in buf, or -1 while more bytes are due.</summary>
        public static int FrameLength(byte[] buf)
        {
            try
            {
                if (buf[0] == 0x7B && buf[1] == 0x46)
                    return 11 + (buf[2] << 8 | buf[3]) <= buf.Length ? 11 + (buf[2] << 8 | buf[3]) : -1;
                if (Encoding.ASCII.GetString(buf, 0, 4) == "{SG;")
                    return Rows(buf, null) + 7 is int n && n <= buf.Length ? n : -1;
            }
            catch (IndexOutOfRangeException)
            {
                return -1;
            }
            catch (ArgumentException)
            {
                return -1;
            }
            for (int i = 1; i < buf.Length; i++)
                if (buf[i - 1] == '|' && buf[i] == '}') return i + 1;
            return -1;
        }

        /// <summary>Walks the image rows of an SG frame ("{SG;xxxx,yyyy,wwww,hhhh,T," then data), returns where they end.</summary>
        private static int Rows(byte[] f, List<bool[]> rows)
        {
            int w = Num(f, 14, 4), h = Num(f, 19, 4), pos = 26;
            bool rle = f[24] == 6;
            bool[] prev = new bool[w];
            for (int r = 0; r < h; r++)
            {
                var row = new bool[w];
                if (rle && f[pos] == 0xAA && f[pos + 1] == 0xAA)
                {
                    row = prev;
                    pos += 2;
                }
                else if (rle && f[pos] == 0xAA && f[pos + 1] == 0x55)
                {
                    pos += 2;
                    for (int x = 0; x < w;)
                    {
                        // A run: high bit black, low 7 bits length; 127 and then a byte of the same colour is one longer run.
                        int b = f[pos++], n = b & 0x7F;
                        if (n == 127 && x + 127 < w && (f[pos] & 0x80) == (b & 0x80)) n += f[pos++] & 0x7F;
                        for (int k = x; k < x + n && k < w; k++) row[k] = b >= 0x80;
                        x += Math.Max(n, 1);
                    }
                }
                else
                {
                    for (int x = 0; x < w; x++) row[x] = (f[pos + x / 8] >> (7 - x % 8) & 1) == 1;
                    pos += w / 8;
                }
                rows?.Add(row);
                prev = row;
            }
            return pos;
        }

        /// <summary>The reply to one whole frame, or null where the printer answers nothing.</summary>
        public byte[] Answer(byte[] f)
        {
            lock (this)
            {
                if (f[0] == 0x7B && f[1] == 0x46) return Firmware(f);
                if (BootMode) return null;
                string text = Encoding.ASCII.GetString(f);
                int end = text.IndexOfAny(new[] { ';', '|' });
                string name = text.Substring(1, end - 1), p = f[end] == ';' ? text.Substring(end + 1, text.Length - end - 3) : "";
                switch (name)
                {
                    case "SG": return Print(f);
                    case "DS": return Ds(lastSerial, 0);
                    case "WO":
                    case "C":
                    case "XT":
                        labelOpen = false;
                        if (name == "XT") Counters[3]++;
                        return name == "C" ? null : Reply(name == "WO" ? "WO;" + ModelNumber.Substring(0, 6) + "," + (char)(FirmwareVersion >> 8) + "," + (char)(FirmwareVersion & 0xFF) : name);
                    case "DT": return Reply("DT;" + D(LabelsLeft, 4) + "," + PaperColor + "," + RibbonColor + "," + MaterialType);
                    case "DB": return Reply("DB;" + (char)(FirmwareVersion >> 8) + "," + (char)(FirmwareVersion & 0xFF));
                    case "DH": return Reply("DH;" + CacheK);
                    case "DP": return Reply("DP;" + MaterialName);
                    case "PC": return Reply("PC;" + FactoryDate);
                    case "PB": return Reply("PB;0" + ModelNumber.Substring(0, 3) + "," + ModelNumber.Substring(3, 4));
                    case "PA": return Reply("PA;" + p + "," + ModelName.PadRight(20).Substring(p == "00" ? 0 : 10, 10));
                    case "PN": return Reply("PN;" + Serial.Substring(0, 4) + "," + Serial.Substring(4, 4) + "," + Serial.Substring(8, 2) + ",00");
                    case "GA": return Reply("GA;" + ArticleNumber);
                    case "GL": return Reply("GL;" + D(Language, 2));
                    case "GZ": return Reply("GZ;" + D(FixedFeedDots, 4));
                    case "GT": return Reply("GT;" + D(AutoOffMinutes, 4));
                    case "PI": return Reply("PI;" + D(MaterialInfo.TryGetValue(p, out var v) ? v : 0, 4));
                    case "DC": return Reply("DC;" + p);
                    case "PT":
                        int t = Hours[int.Parse(p)];
                        return Reply("PT;" + p + "," + D(t / 10000, 2) + "," + D(t / 100 % 100, 2) + "," + D(t % 100, 2));
                    case "PS":
                        int i = f[4], c = i == 0 ? PrintedDots / 8 : Counters[i];
                        return Reply("PS;" + (char)i + "," + D(i >= 9 ? c / 100 : i >= 6 ? c : c / 10000, 4) + "," + D(i >= 9 ? c % 100 : i >= 6 ? 0 : c % 10000, 4) + "," + D(i >= 10 ? Battery : 0, 2));
                    case "MP":
                    case "ZZ":
                        Feed(name == "ZZ" ? FixedFeedDots : int.Parse(p.Replace(",", "")));
                        return Reply(name);
                    case "SZ": FixedFeedDots = int.Parse(p); return Reply(name);
                    case "ST": AutoOffMinutes = int.Parse(p); return Reply(name);
                    case "DE": Language = int.Parse(p); return Reply(name);
                    case "PD": Counters[1]++; return Reply(name);
                    default: return null;
                }
            }
        }

        /// <summary>Prints an SG packet when its checksum holds and no fault stops the printer; answers in the DS layout.</summary>
        private byte[] Print(byte[] f)
        {
            var rows = new List<bool[]>();
            int end = Rows(f, rows), sum = f[end];
            for (int i = 26; i < end; i++) sum += f[i];
            lastSerial = f[end];
            bool valid = f[end + 2] == (byte)(sum >> 8 | 0x80) && f[end + 4] == (byte)sum;
            if (valid && (Bits & 0x1F) == 0)
            {
                if (!labelOpen)
                {
                    labelOpen = true;
                    Counters[1]++;
                    if (MaterialType != 0) LabelsLeft--;
                }
                Printed.AddRange(rows);
                Feed(rows.Count);
            }
            return Ds(lastSerial, valid ? 0 : 0x40);
        }

        private void Feed(int dots)
        {
            PrintedDots += dots;
            if (MaterialType == 0) LengthLeftDots = Math.Max(0, LengthLeftDots - dots);
        }

        /// <summary>"{DS;" type, bits, SG serial, 24-bit length in dots, columns left, width in 1/80 mm.</summary>
        private byte[] Ds(byte serial, int extraBits)
        {
            int len = LengthLeftDots;
            return Reply("DS;" + (char)WidthCode + "," + (char)(Bits | extraBits) + "," + (char)serial + (char)(len >> 16 & 0xFF) + (char)(len >> 8 & 0xFF)
                + (char)(len & 0xFF) + "," + (char)0 + (char)0 + "," + (char)(Width80 >> 8) + (char)(Width80 & 0xFF));
        }

        /// <summary>Firmware frames: 7B 46 lenH lenL obj src cmd res data check 7C 7D; the boot loader burns the image.</summary>
        private byte[] Firmware(byte[] f)
        {
            int len = f[2] << 8 | f[3];
            var data = f.Skip(8).Take(len).ToArray();
            if ((byte)f.Take(8 + len).Sum(b => b) != f[8 + len]) return Frame(0x06, null);
            switch (f[6])
            {
                case 0x00: return Frame(0x00, Encoding.ASCII.GetBytes((BootMode ? "BOOT1V" : "GT3000") + FwSerial));
                case 0x0F: BootMode = true; return Frame(0x10, null);
                case 0x09:
                    if (!BootMode) return Frame(0x07, null);
                    image = new List<byte>();
                    return Frame(0x08, null);
                case 0x0A:
                    if (image == null) return Frame(0x0D, null);
                    image.AddRange(data);
                    return Frame(0x0C, null);
                case 0x0B:
                    if (image == null || (data[4] << 8 | data[5]) != (image.Sum(b => b) & 0xFFFF) || Encoding.ASCII.GetString(data, 6, 12) != FwSerial)
                        return Frame(0x0D, null);
                    FirmwareVersion = data[0] << 8 | data[1];
                    FirmwareImage = image.ToArray();
                    image = null;
                    return Frame(0x0B, null);
                case 0x0E:
                    if (image != null) return Frame(0x13, null);
                    BootMode = false;
                    return Frame(0x12, null);
                default: return null;
            }
        }

        private static byte[] Frame(byte cmd, byte[] data)
        {
            var f = new List<byte> { 0x7B, 0x46, (byte)((data?.Length ?? 0) >> 8), (byte)(data?.Length ?? 0), 0, 0, cmd, 0 };
            f.AddRange(data ?? new byte[0]);
            f.Add((byte)f.Sum(b => b));
            f.Add(0x7C);
            f.Add(0x7D);
            return f.ToArray();
        }

        /// <summary>Advertisement: company id low byte error bits (scissors, cabin, invalid), high byte power bits.</summary>
        public ushort AdCompanyId
        {
            get { lock (this) return (ushort)(((Adapter ? 1 : 0) | (Battery > 0 ? 2 : 0) | (Connected ? 0x40 : 0)) << 8 | Bits & 3 | Bits >> 2 & 4); }
        }

        /// <summary>Advertisement data: capacity, article number as hex nibbles padded with F, material left (bits 15..14: 10 continuous, 11 die-cut).</summary>
        public byte[] AdData
        {
            get
            {
                lock (this)
                {
                    var art = ArticleNumber.PadRight(8, 'F');
                    int left = Math.Min(MaterialType == 0 ? LengthLeftDots / 8 : LabelsLeft, 0x3FFF) | (MaterialType == 0 ? 0x8000 : 0xC000);
                    return new[] { (byte)Battery }.Concat(Enumerable.Range(0, 4).Select(i => Convert.ToByte(art.Substring(2 * i, 2), 16)))
                        .Concat(new[] { (byte)(left >> 8), (byte)left }).ToArray();
                }
            }
        }

        private static int Num(byte[] f, int start, int count) => int.Parse(Encoding.ASCII.GetString(f, start, count));

        private static string D(int value, int digits) => value.ToString().PadLeft(digits, '0');

        private static byte[] Reply(string body) => ("{" + body + "|}").Select(ch => (byte)ch).ToArray();
    }
}
