/*
 * Wraps length bytes as the "SZ" command parameter, using them unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    public class SZParameterData : AbstractParameterData
    {
        public byte[] LengthBytes { get; set; }
        
        public SZParameterData(byte[] lengthBytes)
        {
            this.LengthBytes = lengthBytes;
            this.Name = "SZ";
            this.Value = this.LengthBytes;
        }

    }
}
