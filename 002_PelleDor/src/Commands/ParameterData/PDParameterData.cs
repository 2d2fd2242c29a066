/*
 * Wraps a test code as the "PD" command parameter, using the given bytes unchanged as Value.
 */
namespace PelleDor.Commands.ParameterData
{
    public class PDParameterData : AbstractParameterData
    {
        public byte[] TestCode { get; set; }

        public PDParameterData(byte[] testCode)
        {
            this.TestCode = testCode;
            this.Name = "PD";
            this.Value = this.TestCode;
        }

    }
}
