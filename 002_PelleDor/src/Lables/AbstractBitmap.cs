namespace PelleDor.Lables
{
    /// <summary>
    /// Bitmap covers the  abstraction of jpg ,png files  and so on.
    /// </summary>
    public abstract class AbstractBitmap
    {
        /// <summary>
        /// Width and height are in pixels.
        /// </summary>
        public int Width { get; protected set; }

        public int Height { get; protected set; }
        /// <summary>
        /// Get one pixel in the coordinate of(x,y)
        /// </summary>
        public abstract int GetPixel(int x, int y);

        /// <summary>
        /// Add white pixel which is equals to columns from left
        /// </summary>
        public abstract void AddWhiteFromLeft(int whiteColumnsLeftAdd);

        /// <summary>
        /// Delete the white pixel which is equals to columns from left
        /// </summary>
        public abstract void DeleteWhiteFromLeft(int whiteColumnsLeftDelete);

        /// <summary>
        /// Merge the other bitmap.
        /// </summary>
        public abstract void Merge(AbstractBitmap abstractBitmap);

        /// <summary>
        /// Get the horizontal mirror of bitmap
        /// </summary>
        public abstract AbstractBitmap HorizontalMirror();

        /// <summary>
        /// Add the blank from the bottom
        /// </summary>
        public abstract void AddWhiteFromBottom(int xoffset);

        /// <summary>
        /// Left for derived classes to define.
        /// </summary>
        public abstract void ReviseHeight();
    }
}
