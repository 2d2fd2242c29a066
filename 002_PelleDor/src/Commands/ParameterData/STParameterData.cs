/*
 * Wraps time bytes as the "ST" parameter; the constructor argument named lengthBytes is stored as
 * TimeBytes and used unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    public class STParameterData : AbstractParameterData
    {
        public byte[] TimeBytes { get; set; }

        public STParameterData(byte[] lengthBytes)
        {
            this.TimeBytes = lengthBytes;
            this.Name = "ST";
            this.Value = this.TimeBytes;
        }

    }
}
