/*
 * Turns a grayscale bitmap into a SingleLabel of packed one-bit column data. The bitmap is scanned
 * twice, column by column from the bottom pixel up. The first pass sums the grayscale values to
 * get their integer average. The second marks each pixel at or below that average as 1 and each
 * brighter one as 0. The bits are packed eight at a time into bytes, and the label gets the bitmap
 * height as its Width and the bitmap width as its Height.
 */
using System;
using System.Collections.Generic;
using PelleDor.Utils;

namespace PelleDor.Lables
{
    class BitmapConverter
    {
        protected int Xoffset { get; set; }

        protected int Yoffset { get; set; }


        public AbstractBitmap AbstractBmp { get; set; }

        public BitmapConverter(AbstractBitmap abstractBitmap, int xOffset, int yOffset)
        {
            AbstractBmp = abstractBitmap;
            Xoffset = xOffset;
            Yoffset = yOffset;
        }

        public SingleLabel ConvertToSingleLabel()
        {

            if (AbstractBmp != null)
            {
                var width = AbstractBmp.Width;
                var heigth = AbstractBmp.Height;
                // Each column must fill whole bytes: a height of 16 gives two bytes per column,
                // and no byte spans two columns.
                if (heigth % 8 != 0)
                {
                    throw new LanrotorException("Bitmp error: The bitmap's height is not divisible by " + 8);
                }
                var list = new List<Byte>();
                long grayscaleValue = 0;
                for (int x = 0; x < width; x++)
                {
                    for (int y = heigth - 1; y >= 0; y--)
                    {
                        var grayscale = AbstractBmp.GetPixel(x, y);
                        grayscaleValue += grayscale;
                    }
                }
                var grayscaleAvg = grayscaleValue / (width * heigth);
                for (int x = 0; x < width; x++)
                {
                    for (int y = heigth - 1; y >= 0; y--)
                    {
                        if (AbstractBmp.GetPixel(x, y) > grayscaleAvg)
                            list.Add(0);
                        else
                            list.Add(1);
                    }
                }
                var data = new byte[list.Count / 8];
                var index = 0;
                for (int i = 0; i < list.Count; i += 8)
                {
                    // The first bit of each group is the most significant, so 1,0,0,0,0,0,0,1
                    // becomes 129.
                    var binary = list[i].ToString() + list[i + 1].ToString() + list[i + 2].ToString()
                                + list[i + 3].ToString() + list[i + 4].ToString() + list[i + 5]
                                .ToString() + list[i + 6].ToString() + list[i + 7].ToString();
                    data[index++] = (byte)Convert.ToInt32(binary, 2);
                }
                return new SingleLabel(this.Xoffset, this.Yoffset, heigth, width, data);
            }
            return null;
        }

    }
}
