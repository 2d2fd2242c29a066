/*
 * Wraps a parameter in the ASCII frame "{" + name + ";" + payload + "|}" and stores the result in
 * Data during construction, so the parameter's Value must already be filled in. Executing the
 * command hands it to the connection module's SendParameterCommand. SplitToChunks cuts Data into
 * pieces no longer than that module's MTU.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PelleDor.Commands.ParameterData;
using PelleDor.Printers;
using PelleDor.Utils;

namespace PelleDor.Commands
{
    public class ParameterizedCommand : AbstractCommand
    {
        public AbstractParameterData ParameterData { get; set; }

        public ParameterizedCommand(string name, AbstractParameterData parameterData) : base()
        {
            this.Name = name;
            this.ParameterData = parameterData;
            // Data is built once here; replacing ParameterData afterwards does not rebuild it.
            this.Data = ConstructCompleteCommand(name, parameterData);
        }

        internal override LanroTorResponse execute(LanrotorAbstractConnectionModule lanrotorAbstractConnectionModule)
        {
            return lanrotorAbstractConnectionModule.SendParameterCommand(this);
        }

        public byte[][] SplitToChunks(LanrotorAbstractConnectionModule lanrotorAbstractConnectionModule)
        {
            return ChunkArray(this.Data, lanrotorAbstractConnectionModule.MTU);
        }

        /// <summary>
        /// Makes ceil(length / dataOneTime) slots, so 10 bytes with an MTU of 4 give 3 chunks
        /// starting at 0, 4 and 8; empty data gives none, and an MTU of 0 throws
        /// DivideByZeroException.
        /// </summary>
        private byte[][] ChunkArray(byte[] data, int dataOneTime)
        {
            int i = 0;
            int fullLength = data.Length;
            byte[][] result = new byte[fullLength / dataOneTime + ((fullLength % dataOneTime == 0) ? 0 : 1)][];
            for (i = 0; i < fullLength; i += dataOneTime)
            {
                byte[] dataChunck = DataTransferHelper.SubArray(data, i, i + dataOneTime);
                result[i / dataOneTime] = new byte[dataChunck.Length];
                dataChunck.CopyTo(result[i / dataOneTime], 0);
            }

            return result;
        }

        private byte[] ConstructCompleteCommand(string name, AbstractParameterData parameterData)
        {
            if (name == null)
            {
                throw new LanrotorException("Invalid command name");
            }
            return this.Cosntruct(name, parameterData);
        }

        /// <summary>
        /// For name "ST" the frame starts with the bytes of "{ST;" and ends with "|}"; a null
        /// parameterData throws NullReferenceException when Value is read.
        /// </summary>
        private byte[] Cosntruct(string name, AbstractParameterData parameterData)
        {
            var head = System.Text.Encoding.ASCII.GetBytes("{" + name + ";");
            var tail = System.Text.Encoding.ASCII.GetBytes("|}");
            return DataTransferHelper.MergeByteArray(new byte[][] { head, parameterData.Value, tail});
        }
    }
}
