/*
 * Holds one label's packed bitmap and turns it into printer SG commands. Data holds Width / 8
 * bytes for each of Height columns. The constructor sets Data before ConstructLabel so that the
 * command split sees it. Any change to Height or Data needs ConstructLabel again to refresh
 * CommandQueue; GuaranteeMinimumLength does this itself, while MergeLabelTo leaves the target's
 * queue as it was.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PelleDor.Commands;
using PelleDor.LoggerUtils;
using PelleDor.Utils;

namespace PelleDor.Lables
{
    public class SingleLabel : AbstractLabel, IMergeable
    {
        public int Xoffset { get; set; }

        public int Yoffset { get; set; }

        public int Width { get; set; }
        
        /// <summary>
        /// Set for margin offset,you can use this clumn to add the distance between the physical margin of label.
        /// Notice: If you have set 4 at default,then you have to add 4 and subtract 4 for this column
        /// which represens the real label length you want to display.
        /// </summary>
        public int Height { get; set; }

        public byte[] Data { get; set; }

        public SingleLabel(int xoffset, int yoffset, int w, int h, byte[] data)
        {
            Xoffset = xoffset;
            Yoffset = yoffset;
            Width = w;
            Height = h;
            Data = data;
            ConstructLabel();
        }

        /// <summary>
        /// Cuts the data into commands of at most 1920 bytes. With Width 96 each column takes 12
        /// bytes, so a command carries 160 columns, and a Height of 400 yields three commands of
        /// 160, 160 and 80 columns. A zero Height returns null, which leaves an empty queue.
        /// </summary>
        public ParameterizedCommand[] SplitToSGCommands()
        {
            if (Height == 0)
                return null;
            var sgColumn = 1920 / (Width / 8);//fixed 1920 bytes per sg
            var sgArray = GetHArray(sgColumn);

            var accumulate = 0;

            var commands = new ParameterizedCommand[sgArray.Length];
            for (int i = 0; i < sgArray.Length; i++)
            {
                var length = sgArray[i] * (Width / 8);
                // Each slice runs from accumulate to accumulate + length, so consecutive commands
                // take adjacent, non-overlapping parts of Data.
                var fixedData = DataTransferHelper.SubArray(this.Data, accumulate, accumulate + length);
                commands[i] = ParameterizedCommandBuilder.SGCommandBuilder(Xoffset, Yoffset, Width, sgArray[i], fixedData);
                accumulate += length;
            }
            return commands;
        }
        private int GetSGNumber(int sgColumn)
        {
            int sgNumber = 0;
            // Rounds up: 400 columns at 160 per command gives 3.
            if (Height % sgColumn == 0)
                sgNumber = Height / sgColumn;
            else
                sgNumber = Height / sgColumn + 1;
            return sgNumber;
        }
        private int[] GetHArray(int sgColumn)
        {
            var sgNumber = GetSGNumber(sgColumn);
            var sgHarray = new int[sgNumber];
            for (int i = 0; i < sgNumber; i++)
            {
                if (i != sgNumber - 1)
                {
                    sgHarray[i] = sgColumn;
                }
                else
                {
                    // The last entry takes whatever remains: 400 - 2 * 160 = 80.
                    sgHarray[i] = Height - (sgNumber - 1) * sgColumn;
                }
            }
            return sgHarray;
        }

        public override void ConstructLabel()
        {
            CommandQueue = new ConcurrentQueue<AbstractCommand>();
            ParameterizedCommand[] commands = SplitToSGCommands();
            if (commands != null)
            {
                foreach (ParameterizedCommand command in commands)
                {
                    this.CommandQueue.Enqueue(command);
                }
            }
        }

        /// <summary>
        /// Appends this label's data after the target's and adds this Height to the target's; null
        /// targets are ignored.
        /// </summary>
        public void MergeLabelTo(SingleLabel label)
        {
            if (label != null)
            {
                label.Height += this.Height;
                var bytearr = new byte[Data.Length + label.Data.Length];
                label.Data.CopyTo(bytearr, 0);
                Data.CopyTo(bytearr, label.Data.Length);
                label.Data = bytearr;
            }
        }

        /// <summary>
        /// Pads a label shorter than 56 columns with blank columns split evenly before and after,
        /// rounding up. For example, Height 51 needs 5 more, so 3 go on each side and Height
        /// becomes 57. The commands are then rebuilt from the padded data.
        /// </summary>
        public void GuaranteeMinimumLength()
        {
            if (Height < 56)
            {
                Logger.Info($"The label length with margin is less than min length:{7}mm");
                var addLength = 56 - Height;
                var intAddLength = 0;
                if (addLength % 2 == 0)
                {
                    intAddLength = (int)addLength / 2;
                }
                else
                {
                    intAddLength = (int)(addLength + 1) / 2;
                }
                var bytesAdd = intAddLength * Width / 8;
                var appendData = new byte[bytesAdd];
                var newData = new byte[Data.Length + bytesAdd * 2];
                appendData.CopyTo(newData, 0);
                Data.CopyTo(newData, bytesAdd);
                appendData.CopyTo(newData, Data.Length + bytesAdd);
                Height += intAddLength * 2;
                Data = newData;
                ConstructLabel();
            }
        }

        /// <summary>
        /// Splits the columns at physicalMargin into two labels with the same offsets. With Width
        /// 96, Height 100 and a margin of 4, the first gets 48 bytes and the second gets 1152. A
        /// part with zero columns stays null in the returned array.
        /// </summary>
        internal AbstractLabel[] SplitTwoLabels(int physicalMargin)
        {
            AbstractLabel[] labelsSplit = new SingleLabel[2];
            var firstBytesLength = Width / 8 * physicalMargin;
            var secondBytesLength = Width / 8 * (Height - physicalMargin);
            var firstDataArr = new byte[firstBytesLength];
            var secondDataArr = new byte[secondBytesLength];
            for (int i = 0; i < Data.Length; i++)
            {
                if (i < firstBytesLength)
                {
                    firstDataArr[i] = Data[i];
                }
                else
                {
                    secondDataArr[i - firstBytesLength] = Data[i];
                }
            }
            if (physicalMargin != 0)
                labelsSplit[0] = new SingleLabel(Xoffset, Yoffset, Width, physicalMargin, firstDataArr);
            if ((Height - physicalMargin) != 0)
                labelsSplit[1] = new SingleLabel(Xoffset, Yoffset, Width, Height - physicalMargin, secondDataArr);
            return labelsSplit;
        }
    }
}
