/*
 * Builds a command without parameters whose data is the ASCII bytes of "{name|}", for example
 * "{XT|}" for XT, passed through MergeByteArray.
 */
using PelleDor.Printers;
using PelleDor.Utils;

namespace PelleDor.Commands
{
    /// <summary>
    /// General command do not have additional parameter
    /// </summary>
    public class GeneralCommand : AbstractCommand
    {
        public GeneralCommand(string name)
        {
            Name = name;
            Data = ConstructData(name);
        }

        private byte[] ConstructData(string name)
        {
            // A null name is rejected with LanrotorException before any bytes are built.
            if (name == null)
            {
                throw new LanrotorException("Invalid command name");
            }

            byte[] dataBuffer = new byte[] { };
            dataBuffer = DataTransferHelper.MergeByteArray(System.Text.Encoding.ASCII.GetBytes("{" + name + "|}"));
            return dataBuffer;
        }
    }
}
