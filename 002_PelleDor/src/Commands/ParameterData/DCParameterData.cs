/*
 * Builds the "DC" command parameter, whose Value is the length bytes, an ASCII comma, then the
 * time bytes; both arrays are also kept as properties exactly as given.
 */
using System.Text;
using PelleDor.Utils;
namespace PelleDor.Commands.ParameterData
{
    public class DCParameterData : AbstractParameterData
    {
        public byte[] LengthBytes { get; set; }
        public byte[] TimeBytes { get; set; }

        public DCParameterData(byte[] lengthBytes, byte[] timeBytes)
        {
            this.LengthBytes = lengthBytes;
            this.TimeBytes = timeBytes;
            this.Name = "DC";
            this.Value = DataTransferHelper.MergeByteArray(new byte[][] { this.LengthBytes, System.Text.Encoding.ASCII.GetBytes(","), this.TimeBytes });
        }

    }
}
