/*
 * Wraps a System.Drawing Bitmap as an AbstractBitmap so images can be padded, cropped, mirrored
 * and joined. Each editing method draws into a new 32-bit ARGB bitmap, replaces the wrapped one
 * and updates Width and Height; HorizontalMirror instead returns a new object. Padding is white
 * because each new canvas is cleared to white, and ReviseHeight pads the top until Height is a
 * multiple of 8.
 */
using System.Drawing;
using PelleDor.Lables;
using System.Drawing.Imaging;

namespace PelleDor.Printers.LowLevel
{
	public class LanrotorWindowsBitmap : AbstractBitmap
	{
		private Bitmap bitmap;

		public LanrotorWindowsBitmap(Bitmap bitmap)
		{
			this.bitmap = bitmap;
			this.Width = bitmap.Width;
			this.Height = bitmap.Height;
		}
		public override void AddWhiteFromLeft(int whiteColumnsLeftAdd)
		{
			// The temporary bitmap starts fully transparent, so drawing it changes nothing; the
			// white columns come from Clear. Example: width 100, add 4, gives width 104 with the
			// image drawn from x = 4.
			Bitmap temp = whiteColumnsLeftAdd > 0 ? new Bitmap(whiteColumnsLeftAdd, this.Height, PixelFormat.Format32bppArgb) : null;
			if (temp != null)
			{
				this.Width += whiteColumnsLeftAdd;
				Bitmap newBmp = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(newBmp);
				g.Clear(Color.White);
				g.DrawImage(temp, 0, 0);
				g.DrawImage(bitmap, whiteColumnsLeftAdd, 0);
				bitmap = newBmp;
			}
		}

		public override void DeleteWhiteFromLeft(int whiteColumnsLeftDelete)
		{
			// Counts out of range are ignored, and the removed columns are not checked for being
			// white.
			if (whiteColumnsLeftDelete > 0 && whiteColumnsLeftDelete < this.Width)
			{
				var tempBitmap = new Bitmap(this.Width - whiteColumnsLeftDelete, this.Height, PixelFormat.Format32bppArgb);
				for (int i = whiteColumnsLeftDelete; i < this.Width; i++)
				{
					for (int j = 0; j < this.Height; j++)
					{
						tempBitmap.SetPixel(i - whiteColumnsLeftDelete, j, bitmap.GetPixel(i, j));
					}
				}
				bitmap = tempBitmap;
				this.Width = tempBitmap.Width;
			}
		}

		public override int GetPixel(int x, int y)
		{
			return bitmap.GetPixel(x, y).ToArgb();
		}

		public override AbstractBitmap HorizontalMirror()
		{
			Bitmap temp = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
			if (temp != null)
			{




				// Columns are swapped in pairs from both ends; for width 5 the pairs are (0,4),
				// (1,3) and (2,2), where the middle column copies onto itself.
				for (int i = 0, j = temp.Width - 1; j >= i; j--, i++)
				{
					for (int k = 0; k < temp.Height; k++)
					{
						Color color1 = bitmap.GetPixel(i, k);
						Color color2 = bitmap.GetPixel(j, k);
						temp.SetPixel(i, k, color2);
						temp.SetPixel(j, k, color1);
					}
				}

			}

			return new LanrotorWindowsBitmap(temp); ;
		}

		public override void Merge(AbstractBitmap abstractBitmap)
		{
			var LanrotorWindowsBitmap = abstractBitmap as LanrotorWindowsBitmap;
			if (LanrotorWindowsBitmap != null)
			{
				// The result keeps this image's height, so a taller appended image is clipped and
				// a shorter one leaves white below it; an argument of another type does nothing.
				var NeedWidth = this.Width + LanrotorWindowsBitmap.Width;
				Bitmap newBmp = new Bitmap(NeedWidth, this.Height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(newBmp);
				g.Clear(Color.White);
				g.DrawImage(bitmap, 0, 0);
				g.DrawImage(LanrotorWindowsBitmap.bitmap, this.Width, 0);
				bitmap = newBmp;
				this.Width = NeedWidth;
			}
		}

		public override void AddWhiteFromBottom(int xoffset)
		{
			Bitmap temp = xoffset > 0 ? new Bitmap(this.Width, xoffset, PixelFormat.Format32bppArgb) : null;

			// White rows are added at the bottom, then the top is padded so that the total added
			// is a multiple of 8: an offset of 3 adds 3 + 5 = 8 rows, and 10 adds 10 + 6 = 16.
			if (temp != null && xoffset > 0)
			{
				this.Height += xoffset;
				Bitmap newBmp = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(newBmp);
				g.Clear(Color.White);
				g.DrawImage(bitmap, 0, 0);
				g.DrawImage(temp, 0, this.Height);
				bitmap = newBmp;
				if (xoffset == 0)
				{
					return;
				}
				else if (xoffset > 0 && xoffset < 8)
				{

					AddWhiteFromTop(8 - xoffset);
					return;
				}
				else
				{
					int res = xoffset % 8;
					if (res != 0)
					{
						AddWhiteFromTop(8 - res);
					}

				}
			}
		}

		public override void ReviseHeight()
		{
			// Example: height 45 leaves 5, so 3 rows are added on top to reach 48.
			var res = this.Height % 8;
			if (res != 0)
			{
				AddWhiteFromTop(8 - res);
			}
		}

		private void AddWhiteFromTop(int xoffset)
		{
			// Callers here pass 1 to 7; a zero height would make this constructor throw before the
			// check below.
			Bitmap temp = new Bitmap(this.Width, xoffset, PixelFormat.Format32bppArgb);

			if (temp != null && xoffset > 0)
			{
				this.Height += xoffset;
				Bitmap newBmp = new Bitmap(this.Width, this.Height, PixelFormat.Format32bppArgb);
				Graphics g = Graphics.FromImage(newBmp);
				g.Clear(Color.White);
				g.DrawImage(temp, 0, 0);
				g.DrawImage(bitmap, 0, temp.Height);
				bitmap = newBmp;
			}
		}
	}
}
