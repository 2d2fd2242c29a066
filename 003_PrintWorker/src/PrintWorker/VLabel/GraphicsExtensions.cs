/*
 * Draws a string one character at a time along a GraphicsPath, centred on the path's length and
 * then shifted by startOffset. Each character is rotated to the direction of the path segment
 * under its centre, plus angleOffset. Path length, positions and angles all come from
 * straight-line distances between consecutive PathPoints. The Graphics transform is replaced for
 * each character and is left reset to identity when the method returns.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PrintWorker.VLabel
{
	public static class GraphicsExtensions
	{
		public static void DrawStringOnPath(this Graphics g, string text, Font font, Brush brush, GraphicsPath path, float startOffset, float angleOffset)
		{
			using (StringFormat sf = new StringFormat())
			{
				sf.Alignment = StringAlignment.Center;
				sf.LineAlignment = StringAlignment.Center;

				float pathLength = GetPathLength(path);
				float textWidth = MeasureStringWidth(g, text, font);

				// 開始位置にオフセット加算
				float currentOffset = startOffset + (pathLength - textWidth) / 2;

				// Each character's centre is the running offset plus half its width. For example,
				// with a 100-long path, 40-wide text and startOffset 0, drawing starts at 30, and
				// a 10-wide first character is centred at 35.
				for (int i = 0; i < text.Length; i++)
				{
					char c = text[i];
					float charWidth = MeasureStringWidth(g, c.ToString(), font);
					// Characters are placed by accumulating the width of each preceding character.
					float charCenterOffset = currentOffset + charWidth / 2;
					currentOffset += charWidth;

					// A character whose centre falls outside the path still advances the offset,
					// so the characters after it keep their places.
					if (charCenterOffset < 0 || charCenterOffset > pathLength)
					{
						// パス外の文字は描画しない
						continue;
					}

					// パス上の位置を取得
					PointF pos = GetPointAtLength(path, charCenterOffset);

					// パス上の角度を取得
					float angle = GetAngleAtLength(path, charCenterOffset) + angleOffset;

					// 変換行列を作成
					using (Matrix matrix = new Matrix())
					{
						// The rotation pivots on the character's point on the path. The glyph is
						// drawn there with centre alignment, lifted by half the font height.
						matrix.RotateAt(angle, pos);
						g.Transform = matrix;
						g.DrawString(c.ToString(), font, brush, pos.X, pos.Y - GetFontHeight(font) / 2, sf);
						g.ResetTransform(); // 行列をリセット
					}
				}
			}
		}

		private static float GetPathLength(GraphicsPath path)
		{
			float length = 0;
			PointF[] points = path.PathPoints;
			// A path with fewer than two points has length 0.
			for (int i = 0; i < points.Length - 1; i++)
			{
				length += GetDistance(points[i], points[i + 1]);
			}
			return length;
		}

		private static PointF GetPointAtLength(GraphicsPath path, float length)
		{
			PointF[] points = path.PathPoints;
			float distance = 0;
			for (int i = 0; i < points.Length - 1; i++)
			{
				PointF p1 = points[i];
				PointF p2 = points[i + 1];
				float segmentLength = GetDistance(p1, p2);

				// The first segment whose cumulative end reaches the requested length is used, and
				// the point is interpolated linearly inside it. A length past the end returns the
				// last point.
				if (distance + segmentLength >= length)
				{
					float fraction = (length - distance) / segmentLength;
					return new PointF(
						p1.X + fraction * (p2.X - p1.X),
						p1.Y + fraction * (p2.Y - p1.Y)
					);
				}
				distance += segmentLength;
			}

			// 終了点の場合、または長さが不足している場合
			return points[points.Length - 1];
		}

		private static float GetAngleAtLength(GraphicsPath path, float length)
		{
			PointF[] points = path.PathPoints;
			float distance = 0;
			for (int i = 0; i < points.Length - 1; i++)
			{
				PointF p1 = points[i];
				PointF p2 = points[i + 1];
				float segmentLength = GetDistance(p1, p2);

				if (distance + segmentLength >= length)
				{
					// Returns the direction of the segment in degrees, as Matrix.RotateAt expects.
					// It returns 0 when the length lies beyond the path.
					return (float)(Math.Atan2(p2.Y - p1.Y, p2.X - p1.X) * 180 / Math.PI);
				}
				distance += segmentLength;
			}
			return 0;
		}

		private static float GetDistance(PointF p1, PointF p2)
		{
			float dx = p2.X - p1.X;
			float dy = p2.Y - p1.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		private static float MeasureStringWidth(Graphics g, string text, Font font)
		{
			return g.MeasureString(text, font).Width;
		}

		private static float GetFontHeight(Font font)
		{
			return font.GetHeight();
		}
	}
}
