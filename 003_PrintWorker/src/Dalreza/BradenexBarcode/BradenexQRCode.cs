/*
 * Encodes a string into a QR symbol with ZXing and draws it through Barcode2D on GDI+ or a
 * PdfSharp page. Both Draw methods build the same encoder hints and send specially prefixed values
 * and any exception to Barcode0D.DrawErr. They return the module size, or -1 when no symbol was
 * drawn.
 */
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using ZXing;
using ZXing.QrCode.Internal;

namespace Dalreza.BradenexBarcode
{
	public class BradenexQRCode : Barcode2D
	{
		/// <summary>
		/// GDI+ entry point; meet selects the fractional fit-to-box renderer DrawMatrixMeet instead
		/// of the whole-pixel DrawMatrix.
		/// </summary>
		public new static float Draw(Graphics g, string value, ErrorCorrectionLevel level, string characterSet, bool isGS1, int x, int y, int w, int h, string colorType, System.Drawing.Color blackColor, System.Drawing.Color blackColor1, string colorMode, string colorImage, System.Drawing.Color whiteColor, string textAlign, string verticalAlign, string textPosition, int MF, int qrversion, int minLineWidthPixel, ElementImage elImage, bool meet)
		{
			float result = -1f;
			// The error correction level and GS1 flag are always passed as hints, and the level is
			// also given to encode directly.
			Dictionary<EncodeHintType, object> dictionary = new Dictionary<EncodeHintType, object>
			{
				{
					EncodeHintType.ERROR_CORRECTION,
					level
				},
				{
					EncodeHintType.GS1_FORMAT,
					isGS1
				}
			};
			bool hasCharacterSet = UtilString.NotEmpty(characterSet);
			if (hasCharacterSet)
			{
				dictionary.Add(EncodeHintType.CHARACTER_SET, characterSet);
			}
			// A qrversion of 0 adds no version hint, leaving the choice of version to the encoder.
			bool hasVersion = qrversion != 0;
			if (hasVersion)
			{
				dictionary.Add(EncodeHintType.QR_VERSION, qrversion);
			}
			try
			{
				// A value starting with this marker carries a message that is drawn in place of a
				// symbol; only the text after the marker is shown, and result stays -1.
				bool isError = value.StartsWith("BRADENEX_BARCOE_ERROR: ");
				if (isError)
				{
					Barcode0D.DrawErr(g, x, y, value.Substring("BRADENEX_BARCOE_ERROR: ".Length));
				}
				else
				{
					QRCode qrCode = Encoder.encode(value, level, dictionary);
					ByteMatrix matrix = qrCode.Matrix;
					if (meet)
					{
						// minLineWidthPixel is multiplied by MF; when minLineWidthPixel is 0 the
						// product stays 0, so the module size is computed from the box.
						result = Barcode2D.DrawMatrixMeet(g, matrix, x, y, w, h, textAlign, verticalAlign, textPosition, colorType, blackColor, blackColor1, colorMode, elImage, whiteColor, minLineWidthPixel * MF);
					}
					else
					{
						result = Barcode2D.DrawMatrix(g, matrix, x, y, w, h, textAlign, verticalAlign, textPosition, colorType, blackColor, blackColor1, colorMode, elImage, whiteColor, minLineWidthPixel * MF);
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, including encoding errors for input the encoder rejects, is drawn
				// as an error text at x, y instead of propagating, and result stays -1.
				Barcode0D.DrawErr(g, x, y, ex.Message);
			}
			return result;
		}
		/// <summary>
		/// PDF entry point with the same hints and error handling; it has no fit-to-box option and
		/// always uses the integer DrawMatrix with dpi.
		/// </summary>
		public new static int Draw(XGraphics g, float dpi, string value, ErrorCorrectionLevel level, string characterSet, bool isGS1, int x, int y, int w, int h, string colorType, System.Drawing.Color blackColor, System.Drawing.Color blackColor1, string colorMode, string colorImage, System.Drawing.Color whiteColor, string textAlign, string verticalAlign, string textPosition, int MF, int qrversion, int minLineWidthPixel, ElementImage elImage)
		{
			int result = -1;
			Dictionary<EncodeHintType, object> dictionary = new Dictionary<EncodeHintType, object>
			{
				{
					EncodeHintType.ERROR_CORRECTION,
					level
				},
				{
					EncodeHintType.GS1_FORMAT,
					isGS1
				}
			};
			bool hasCharacterSet = UtilString.NotEmpty(characterSet);
			if (hasCharacterSet)
			{
				dictionary.Add(EncodeHintType.CHARACTER_SET, characterSet);
			}
			bool hasVersion = qrversion != 0;
			if (hasVersion)
			{
				dictionary.Add(EncodeHintType.QR_VERSION, qrversion);
			}
			try
			{
				bool isError = value.StartsWith("BRADENEX_BARCOE_ERROR: ");
				if (isError)
				{
					Barcode0D.DrawErr(g, x, y, value.Substring("BRADENEX_BARCOE_ERROR: ".Length));
				}
				else
				{
					QRCode qrCode = Encoder.encode(value, level, dictionary);
					ByteMatrix matrix = qrCode.Matrix;
					result = Barcode2D.DrawMatrix(g, dpi, matrix, x, y, w, h, textAlign, verticalAlign, textPosition, colorType, blackColor, blackColor1, colorMode, elImage, whiteColor, minLineWidthPixel * MF);
				}
			}
			catch (Exception ex)
			{
				Barcode0D.DrawErr(g, x, y, ex.Message);
			}
			return result;
		}
	}
}
