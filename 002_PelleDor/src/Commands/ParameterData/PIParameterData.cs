/*
 * Wraps an address as the "PI" command parameter, using the given bytes unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    class PIParameterData : AbstractParameterData
    {
        public byte[] Address { get; set; }

        public PIParameterData(byte[] address)
        {
            this.Address = address;
            this.Name = "PI";
            this.Value = this.Address;
        }
    }
}
