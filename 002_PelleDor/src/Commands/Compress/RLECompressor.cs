/*
 * Run-length encodes a 1-bit-per-pixel bitmap one row at a time. Compress first expands every byte
 * of Data into eight 0/1 values, most significant bit first, then walks the bitmap in rows of
 * Width bits. Each row becomes one of three records: a two-byte copy marker when it matches the
 * row above, or a two-byte compress marker followed by the Segment encodings of its runs when
 * IsCompressNeed allows, or otherwise the row's original bytes taken straight from Data. Width,
 * Height and Data are set in the constructor and read by Compress, so they must agree before it
 * runs.
 */
using System;
using System.Collections.Generic;
using PelleDor.Utils;

namespace PelleDor.Commands.Compress
{
    class RLECompressor
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public byte[] Data { get; set; }

        /// <summary>
        /// Two-byte markers written at the start of a row record: CompressPrefix introduces
        /// run-length bytes and CopyPrefix alone stands for a repeat of the previous row.
        /// </summary>
        private readonly byte[] CompressPrefix = new byte[] { 0xAA, 0x55 };
        private readonly byte[] CopyPrefix = new byte[] { 0xAA, 0xAA };


        public RLECompressor(int w, int h, byte[] data)
        {
            Width = w;
            Height = h;
            Data = data;
        }

        public byte[] Compress()
        {
            int j = 0;
            var resultLi = new List<byte>();
            // Holds one entry per pixel; Data may supply at most Width*Height/8 bytes or the bit
            // copy below indexes past the end, e.g. Width 384 and Height 2 take 96 bytes.
            byte[] bits = new byte[Width * Height];

            for (int i = 0; i < this.Data.Length; i++)
            {
                string ss = GetBinaryString(this.Data[i]);

                for (int b = 0; b < 8; b++)
                {
                    bits[i * 8 + b] = byte.Parse(ss[b].ToString());
                }
            }

            for (j = 0; j < Width * Height; j += Width)
            {
                var line = DataTransferHelper.SubArray(bits, j, j + Width);
                var segments = this.ConstructSegments(line);
                byte[] lastColumn = null;
                if (j > 0)
                {
                    lastColumn = DataTransferHelper.SubArray(bits, j - Width, j);
                }

                // The copy test comes first, so a repeated row costs two bytes even when it could
                // also be run-length encoded.
                if (this.IsColumnEqual(lastColumn, line))
                {
                    resultLi.AddRange(CopyPrefix);
                }
                else if (IsCompressNeed(segments))
                {
                    resultLi.AddRange(CompressPrefix);
                    for (int k = 0; k < segments.Count; k++)
                    {
                        resultLi.AddRange(segments[k].Compress());
                    }
                }
                else
                {
                    // Raw row: the bit offset j divided by 8 is the byte offset, so with Width 384
                    // the second row (j = 384) copies 48 bytes of Data starting at byte 48.
                    resultLi.AddRange(DataTransferHelper.SubArray(this.Data, j / 8, j / 8 + Width / 8));
                }
            }

            return resultLi.ToArray();
        }


        /// <summary>
        /// Left-pads the base-2 text of b with zeros to exactly eight characters, so 5 becomes
        /// "00000101" and index 0 is the most significant bit.
        /// </summary>
        private string GetBinaryString(byte b)
        {
            var s = Convert.ToString(b, 2);
            var currentLen = s.Length;
            if (s.Length < 8)
            {
                for (int i = 0; i < 8 - currentLen; i++)
                {
                    s = "0" + s;
                }
            }
            return s;
        }

        /// <summary>
        /// Splits a row into maximal runs of equal values, each with an inclusive Start and an
        /// exclusive End; [1,1,0] gives (1,0,2) and (0,2,3), and an empty row gives an empty list.
        /// </summary>
        private List<Segment> ConstructSegments(byte[] column)
        {
            var segments = new List<Segment>();
            for (int i = 0; i < column.Length; i++)
            {
                if (i == 0)
                {
                    segments.Add(new Segment(column[0], 0, 1));
                }
                else
                {
                    if (column[i] != segments[segments.Count - 1].Value)
                    {
                        segments.Add(new Segment(column[i], i, i + 1));
                    }
                    else
                    {
                        segments[segments.Count - 1].End = i + 1;
                    }
                }
            }
            return segments;
        }

        private bool IsCompressNeed(List<Segment> segments)
        {
            int count = 0;
            for (int i = 0; i < segments.Count; i++)
            {

                if (segments[i].Value == 1)
                {
                    count += 1;
                }
            }

            // Encodes when the number of runs of ones times two, plus one, is below the row's raw
            // byte count; with Width 384 (48 bytes), 10 runs of ones give 21 < 48.
            if (count * 2 + 1 < (this.Width / 8))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false when there is no previous row, so the first row is never a copy record;
        /// otherwise compares value by value over the current row's length.
        /// </summary>
        private bool IsColumnEqual(byte[] last, byte[] current)
        {
            if (last != null)
            {
                for (int i = 0; i < current.Length; i++)
                {
                    if (current[i] != last[i])
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
