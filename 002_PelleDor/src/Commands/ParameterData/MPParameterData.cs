/*
 * Holds the "MP" parameter as two byte pairs, with Value laid out as LH, an ASCII comma, then LL.
 */
using System.Text;
using PelleDor.Utils;

namespace PelleDor.Commands.ParameterData
{
    public class MPParameterData : AbstractParameterData
    {
        public byte[] LH { get; set; }
        public byte[] LL { get; set; }

        public MPParameterData(byte[] lH, byte[] lL)
        {
            this.LH = lH;
            this.LL = lL;
            this.Name = "MP";
            this.Value = DataTransferHelper.MergeByteArray(new byte[][] { this.LH, System.Text.Encoding.ASCII.GetBytes(","), this.LL });
        }

        /// <summary>
        /// Reads LH followed by LL, without the comma, as one ASCII decimal number and divides by
        /// 8, so the digits "0800" give 100; non-digit bytes make int.Parse throw.
        /// </summary>
        public float GetHumanLength()
        {
            var bytes = DataTransferHelper.MergeByteArray(new byte[][] { this.LH, this.LL });
            var asciistring = System.Text.Encoding.ASCII.GetString(bytes);
            return (float)(int.Parse(asciistring)) / 8.0f;
        }
    }
}
