/*
 * Holds one run of identical pixel values within a row, with Start inclusive and End exclusive,
 * and turns it into the run-length bytes that RLECompressor emits after its compress marker.
 */
using PelleDor.Utils;

namespace PelleDor.Commands.Compress
{
    public class Segment
    {
        public int Start { get; set; }

        public int End { get; set; }

        public int Value { get; set; }

        public Segment(int value, int start, int end)
        {
            Start = start;
            End = end;
            Value = value;
        }

        /// <summary>
        /// Encodes the length End - Start. Up to 127 fits one byte: a zero run as the length itself
        /// and a one run with 128 added, so 5 ones give 133. Longer runs take two bytes, 127 or
        /// 0xFF and then length - 127, plus 0x80 for ones, so 200 zeros give 127, 73. Values other
        /// than 0 and 1 throw LanrotorException.
        /// </summary>
        public byte[] Compress()
        {
            if (this.Value != 0 && this.Value != 1)
            {
                throw new LanrotorException("Data error, not permit values except 0 and 1");
            }
            var length = this.End - this.Start;
            if (length > 127)
            {
                var a = new byte[2];
                if (this.Value == 0)
                {
                    a[0] = (byte)127;
                    a[1] = (byte)(length - 127);
                }
                else
                {
                    a[0] = (byte)0xFF;
                    a[1] = (byte)(length - 127 + 0x80);
                }
                return a;
            }
            else
            {
                var a = new byte[1];
                if (this.Value == 0)
                {
                    a[0] = (byte)length;
                }
                else
                {
                    a[0] = (byte)(128 + length);
                }
                return a;
            }
        }

    }
}
