/*
 * Wraps an index code as the "PS" command parameter, using the given bytes unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    public class PSParameterData : AbstractParameterData
    {
        public byte[] IndexCode { get; set; }

        public PSParameterData(byte[] indexCode)
        {
            this.IndexCode = indexCode;
            this.Name = "PS";
            this.Value = this.IndexCode;
        }

    }
}
