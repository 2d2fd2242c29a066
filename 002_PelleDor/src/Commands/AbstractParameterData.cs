using PelleDor.Utils;

namespace PelleDor.Commands
{
    /// <summary>
    /// Foundation for the parameter in lanrotor commands
    /// </summary>
    public class AbstractParameterData
    {
        /// <summary>
        /// Name of the required parameter (ie..W,H,D,X1,X2 etc..).
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Byte array value of the parameter
        /// </summary>
        public byte[] Value { get; set; }

        public AbstractParameterData()
        {
        }
    }
}
