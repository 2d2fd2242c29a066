/*
 * Encodes text as a Data Matrix symbol and returns a copy with the internal alignment rows and
 * columns removed. One list of kept indices is used for both axes, so the result stays square.
 */
using System.Collections.Generic;
using ZXing.QrCode.Internal;

namespace ZXing.Datamatrix
{
    /// <summary>
    /// 基于 ZXing.Net 公开的 DataMatrixWriter（其编码器为 internal）：返回去掉内部对齐线的符号矩阵，
    /// 即只保留外框与数据模块，内部对齐线由调用方（BradenexDataMatrix.FixedMatrix）补回。
    /// </summary>
    public class DataMatrixWriter_byZ
    {
        public ByteMatrix Encode(string contents, BarcodeFormat format, IDictionary<EncodeHintType, object> hints)
        {
            // The hints are copied so the caller's dictionary is not changed.
            hints = new Dictionary<EncodeHintType, object>(hints);
            // GS1 的 FNC1 只在 compact 编码时写入
            if (hints.TryGetValue(EncodeHintType.GS1_FORMAT, out object gs1) && true.Equals(gs1))
            {
                // GS1_FORMAT set to true also turns on compact encoding.
                hints[EncodeHintType.DATA_MATRIX_COMPACT] = true;
            }
            Common.BitMatrix symbol = new DataMatrixWriter().encode(contents, format, 0, 0, hints);
            int size = symbol.Width;
            // 每边的数据区数：32~52 为2，64~104 为4，120~144 为6
            int regions = size <= 26 ? 1 : size <= 52 ? 2 : size <= 104 ? 4 : 6;
            // For example, size 32 gives 2 regions and step 16, so indices 15 and 16 form the
            // alignment pair and are dropped, leaving 30 of 32.
            int step = size / regions;
            List<int> keep = new List<int>();
            for (int i = 0; i < size; i++)
            {
                // Index 0 and index size-1 are the outer border and are always kept, even though
                // they fall on a region boundary.
                if (i == 0 || i == size - 1 || (i % step != 0 && i % step != step - 1))
                {
                    keep.Add(i);
                }
            }
            ByteMatrix matrix = new ByteMatrix(keep.Count, keep.Count);
            for (int y = 0; y < keep.Count; y++)
            {
                for (int x = 0; x < keep.Count; x++)
                {
                    // symbol is indexed as column, then row.
                    matrix.set(x, y, symbol[keep[x], keep[y]]);
                }
            }
            return matrix;
        }
    }
}
