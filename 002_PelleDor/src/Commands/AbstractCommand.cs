using System.Text;
using PelleDor.Printers;
using PelleDor.Printers.Responses;

namespace PelleDor.Commands
{
    /// <summary>
    /// Foundation for all lanrotor printer commands
    /// </summary>
    public abstract class AbstractCommand
    {
        public string Name { set; get; }
        /// <summary>
        /// The whole transfer data
        /// </summary>
        public byte[] Data { set; get; }
        /// <summary>
        /// This stays Invalid unless SetLabelTypeUsed is called. The parameterless constructor
        /// leaves it at the enum default.
        /// </summary>
        public MaterialTypeEnum LabelTypeUsed { get; private set; }

        public AbstractCommand()
        {
        }

        public AbstractCommand(string name, byte[] data)
        {
            Name = name;
            Data = data;
            LabelTypeUsed = MaterialTypeEnum.Invalid;
        }

        /// <summary>
        /// Data is decoded as ASCII, so non-ASCII payload bytes show up as '?'.
        /// </summary>
        public override string ToString()
        {
            return Encoding.ASCII.GetString(Data);
        }

        /// <summary>
        /// Supporter to execute the command and send command to lanrotor printer 
        /// </summary>
        /// <param name="module">lanrotor module</param>
        internal virtual LanroTorResponse execute(LanrotorAbstractConnectionModule module)
        {
            return module.SendCommand(this);
        }
        /// <summary>
        /// Returns this so the call can be chained after construction.
        /// </summary>
        public AbstractCommand SetLabelTypeUsed(MaterialTypeEnum materialTypeEnum)
        {
            LabelTypeUsed = materialTypeEnum;
            return this;
        }
    }
}
