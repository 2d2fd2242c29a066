/*
 * Splits a packed 32-bit color into alpha from the top byte, then red, green, and blue from the
 * lowest byte.
 */
namespace PelleDor.Lables
{
    public class RGBA
    {
        public int R { get; set; }

        public int G { get; set; }

        public int B { get; set; }

        public int A { get; set; }

        public RGBA(int color)
        {
            A = color >> 24 & 0xff;
            R = color >> 16 & 0xff;
            G = color >> 8 & 0xff;
            B = color & 0xff;
        }
    }
}
