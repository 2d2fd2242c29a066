/*
 * Wraps an index code as the "PA" command parameter, using the given bytes unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    public class PAParameterData : AbstractParameterData
    {
        public byte[] IndexCode { get; set; }

        public PAParameterData(byte[] indexCode)
        {
            this.IndexCode = indexCode;
            this.Name = "PA";
            this.Value = this.IndexCode;

        }

    }
}
