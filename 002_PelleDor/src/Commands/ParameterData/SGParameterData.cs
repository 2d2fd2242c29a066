/*
 * Builds the "SG" image parameter from ASCII position and size fields, a type byte and bitmap
 * bytes. The constructor calls CompressData right away, and type 6 selects run-length compression
 * through RLECompressor. Either way the payload is summed together with SERIAL into a checksum,
 * and Value is laid out as X, Y, W, H and TYPE separated by commas, then a comma, the payload,
 * SERIAL placed directly after it, and the two checksum bytes each preceded by a comma. Changing a
 * field later leaves Value as it was until CompressData is called again.
 */
using PelleDor.Commands.Compress;
using PelleDor.LoggerUtils;
using PelleDor.Utils;

namespace PelleDor.Commands.ParameterData
{
    public class SGParameterData : AbstractParameterData
    {
        public byte[] X { get; set; }
        public byte[] Y { get; set; }
        public byte[] W { get; set; }
        public byte[] H { get; set; }

        public byte TYPE { get; set; }

        public byte[] DATA { get; set; }

        /// <summary>
        /// Added into the checksum and written after the payload; the constructor does not assign
        /// it, so the Value built during construction uses 0.
        /// </summary>
        public byte SERIAL { get; set; }

        public byte SUMH { get; set; }
        public byte SUML { get; set; }

        public int LeftColumnsLastSG { get; set; }

        public SGParameterData(byte[] x, byte[] y, byte[] w, byte[] h, byte tYPE, byte[] dATA)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
            TYPE = tYPE;
            DATA = dATA;
            this.Name = "SG";
            // Runs before the constructor returns, so when TYPE is 6 the W and H arrays must
            // already hold ASCII decimal digits.
            this.CompressData(this.TYPE == 6);

        }

        public void CompressData(bool compress)
        {

            if (compress)
            {
                var compressedData = this.Compress(DATA);
                // The checksum covers the compressed bytes, not the original DATA; compressed
                // bytes 0xAA, 0x55, 0x05 sum to 170 + 85 + 5 = 260.
                int sum = 0;
                for (int i = 0; i < compressedData.Length; i++)
                {
                    sum += compressedData[i];
                }
                sum += this.SERIAL;
                // GetLowTwoBytes reduces the int sum to two bytes; Value writes element 0 before
                // element 1, while the log message prints them in the opposite order.
                var lowTwoBytes = DataTransferHelper.GetLowTwoBytes(sum);
                Logger.Info("Compressed Data Validation Low 2 bytes are:" + lowTwoBytes[1].ToString() + "," + lowTwoBytes[0].ToString());
                this.Value = DataTransferHelper.MergeByteArray(new byte[][] { this.X, System.Text.Encoding.ASCII.GetBytes(","), this.Y,
                                                        System.Text.Encoding.ASCII.GetBytes(","), this.W, System.Text.Encoding.ASCII.GetBytes(","), this.H,
                                                        System.Text.Encoding.ASCII.GetBytes(","), new byte[] { this.TYPE }, System.Text.Encoding.ASCII.GetBytes(","),
                                                        compressedData, new byte[] { this.SERIAL }, System.Text.Encoding.ASCII.GetBytes(","), new byte[] { lowTwoBytes[0] }, System.Text.Encoding.ASCII.GetBytes(","),
                                                        new byte[] { lowTwoBytes[1] }});
            }
            else
            {
                int sum = 0;
                for (int i = 0; i < DATA.Length; i++)
                {
                    sum += DATA[i];
                }
                sum += this.SERIAL;
                var lowTwoBytes = DataTransferHelper.GetLowTwoBytes(sum);
                Logger.Info("Not Compressed Data Validation Low 2 bytes are:" + lowTwoBytes[1].ToString() + "," + lowTwoBytes[0].ToString());
                this.Value = DataTransferHelper.MergeByteArray(new byte[][] { this.X, System.Text.Encoding.ASCII.GetBytes(","), this.Y,
                                                                                        System.Text.Encoding.ASCII.GetBytes(","), this.W, System.Text.Encoding.ASCII.GetBytes(","), this.H,
                                                                                        System.Text.Encoding.ASCII.GetBytes(","), new byte[] { this.TYPE }, System.Text.Encoding.ASCII.GetBytes(","),
                                                                                        this.DATA, new byte[]{this.SERIAL}, System.Text.Encoding.ASCII.GetBytes(","), new byte[] { lowTwoBytes[0] }, System.Text.Encoding.ASCII.GetBytes(","),
                                                                                        new byte[] { lowTwoBytes[1] } });
            }

        }

        private byte[] Compress(byte[] dATA)
        {
            Logger.Info("SG Data size before compress:" + dATA.Length.ToString() + "bytes");
            // W and H are parsed from their ASCII digits as the bitmap width and height in pixels;
            // the DATA field is read rather than the dATA argument, which is the same array in the
            // call above.
            var RLECompressor = new RLECompressor(int.Parse(System.Text.Encoding.ASCII.GetString(this.W)), int.Parse(System.Text.Encoding.ASCII.GetString(this.H)), this.DATA);
            var compressData = RLECompressor.Compress();
            Logger.Info("SG Data size after compress:" + compressData.Length.ToString() + "bytes");
            return compressData;
        }

        /// <summary>
        /// Height in pixels from the ASCII H field divided by 8, so "0800" gives 100.
        /// </summary>
        public float GetHumanLength()
        {
            return (float)(int.Parse(System.Text.Encoding.ASCII.GetString(this.H))) / 8.0f;
        }
    }
}
