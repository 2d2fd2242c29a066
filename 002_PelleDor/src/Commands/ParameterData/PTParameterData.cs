/*
 * Wraps an index code as the "PT" command parameter, using the given bytes unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    public class PTParameterData : AbstractParameterData
    {
        public byte[] IndexCode { get; set; }

        public PTParameterData(byte[] indexCode)
        {
            this.IndexCode = indexCode;
            this.Name = "PT";
            this.Value = this.IndexCode;
        }

    }
}
