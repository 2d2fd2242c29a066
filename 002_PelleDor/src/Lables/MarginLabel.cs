/*
 * Produces a blank margin of zero bytes, _height columns of _width / 8 bytes each. It serves both
 * as its own printable commands and as data that MergeLabelTo appends to another label.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PelleDor.Commands;

namespace PelleDor.Lables
{
    class MarginLabel : AbstractLabel, IMergeable
    {

        private int _width;
        private int _height;

        private byte[] _data;
        public MarginLabel(int width, int height)
        {
            _width = width;
            _height = height;
            ConstructLabel();
        }

        public override void ConstructLabel()
        {
            var dataLength = _height * _width / 8;
            var data = new byte[dataLength];
            for (int i = 0; i < dataLength; i++)
            {
                data[i] = 0x00;
            }
            _data = data;
            SingleLabel sigleLabel = new SingleLabel(0, 0, _width, _height, data);
            CommandQueue = sigleLabel.CommandQueue;
        }

        /// <summary>
        /// Appends the blank bytes after the target's data and adds the margin height to its
        /// Height. The target's CommandQueue is not rebuilt here, and null targets are ignored.
        /// </summary>
        public void MergeLabelTo(SingleLabel label)
        {
            if (label != null)
            {
                label.Height += this._height;
                var bytearr = new byte[_data.Length + label.Data.Length];
                label.Data.CopyTo(bytearr, 0);
                _data.CopyTo(bytearr, label.Data.Length);
                label.Data = bytearr;
            }
        }
    }
}
