/*
 * Static helpers for label output: EAN check digits and a UPC-E variant, run-length encoding of a
 * black/white sequence, a date-bound MD5 origin check, PDF crop-box rewriting and page rotation,
 * and symbol parsing. GetChecksumUpcE expands its input through the EtoA templates and then
 * applies GetChecksumEAN. ModifyPdfPaperSize finds spans with the private IndexOf and builds their
 * replacement text with ParseCropBox. ModifyPdfPaperSize overwrites its input unless
 * fullpathSaveAS is given, and PdfRotate always saves over its input.
 */
using Dalreza.Config;
using System;
using System.IO;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using BradeNex.Framework.Ex;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PdfiumViewer;
using System.Collections.Generic;
using System.Linq;
using NPOI.OpenXmlFormats.Dml.WordProcessing;

namespace Bradenex.VLabel
{
    public static class UtilBradenexLabel
    {
        public const string PSEUDO_FIELD_NAME = "PSEUDO_ODUESP";

        public const string NP = "\f" + "1";

        /// <summary>
        /// Ten eleven-character templates, indexed by a digit from 0 to 9. In GetChecksumUpcE each
        /// "X" or "N" takes the next element of the input and every other character is copied as
        /// is; each template has exactly five such slots.
        /// </summary>
        private static readonly string[] EtoA = new[]
        {
            "0XX00000NNN",
            "0XX10000NNN",
            "0XX20000NNN",
            "0XXX00000NN",
            "0XXXX00000N",
            "0XXXXX00005",
            "0XXXXX00006",
            "0XXXXX00007",
            "0XXXXX00008",
            "0XXXXX00009",
        };

        /// <summary>
        /// Weights the digits from the right end, giving the rightmost a weight of 3 and the next
        /// 1, alternating, then returns the amount that lifts the sum to a multiple of 10. For
        /// example, "123" gives 3·3 + 2·1 + 1·3 = 14, so the result is 6. A sum already divisible
        /// by 10, including that of an empty code, gives "0", and a non-digit character makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static string GetChecksumEAN(string code)
        {
            int length = code.Length;
            int sum = 0;

            for (int i = 1; i <= length; i++)
            {
                int num = Convert.ToInt32(code.Substring(length - i, 1));
                if (i % 2 == 0)
                {
                    sum += num;
                }
                else
                {
                    sum += 3 * num;
                }
            }

            sum = 10 - sum % 10;
            if (sum == 10) return "0";
            return sum.ToString();
        }

        /// <summary>
        /// The code needs at least six characters, and the digit at index 5 picks the template.
        /// With digit 1, the expanded string is "0", the first two input elements, "10000", then
        /// the next three, and its EAN check digit is returned. Only the first five elements of the
        /// array are consumed.
        /// </summary>
        public static string GetChecksumUpcE(string code)
        {
            var idx = 0;
            int i = Convert.ToInt32(code.Substring(5, 1));
            string[] a1 = UtilString.ToArray(code);

            string[] a2 = UtilString.ToArray(EtoA[i].Replace("-", ""));
            StringBuilder sb = new StringBuilder();
            string str;
            for (int j = 0; j < a2.Length; j++)
            {
                str = a2[j];
                if (str.Equals("X") || str.Equals("N"))
                {
                    sb.Append(a1[idx++]);
                }
                else
                {
                    sb.Append(str);
                }
            }

            string v = sb.ToString();

            string max = GetChecksumEAN(v);
            return max;
        }

        /// <summary>
        /// Accepts md5Origin when it equals the MD5 of the fixed prefix, the device digest and a
        /// day's date formatted yyyy-MM-dd, for today or any of the 29 days before. A value
        /// therefore matches for 30 days, counting the day it was made.
        /// </summary>
        public static bool CheckOrigin(string md5Origin)
        {
            for (int i = 0; i < 30; i++)
            {
                DateTime dt = DateTime.Today.AddDays(-i);
                string md5 =
                    UtilSecurity.MD5("ORIGIN_SALT_PLACEHOLDER" + Dalreza.Config.License.DEVICE_DIGEST + dt.ToString("yyyy-MM-dd"));
                if (UtilString.Equals(md5, md5Origin)) return true;
            }

            return false;
        }

        /// <summary>
        /// Run-length encodes the flags into pairs of (1 for true or 0 for false, run length). The
        /// first pass counts runs to size the array, the second fills it, and the final run is
        /// written after the loop. For example, [true, true, false, true] gives [1, 2, 0, 1, 1, 1].
        /// An empty array throws on blackWhite[0].
        /// </summary>
        public static int[] MergeBlackWhite(bool[] blackWhite)
        {
            bool v = blackWhite[0];
            int cnt = 1;
            for (int j = 1; j < blackWhite.Length; j++)
            {
                if (blackWhite[j] != v)
                {
                    v = blackWhite[j];
                    cnt++;
                }
            }

            int[] a2 = new int[cnt * 2];
            var idx = 0;
            int count = 1;
            v = blackWhite[0];
            for (int j = 1; j < blackWhite.Length; j++)
            {
                if (v != blackWhite[j])
                {
                    a2[idx++] = v ? 1 : 0;
                    a2[idx++] = count;
                    count = 1;
                    v = blackWhite[j];
                }
                else
                {
                    count++;
                }
            }

            a2[idx++] = (v ? 1 : 0);
            a2[idx] = count;
            return a2;
        }

        /// <summary>
        /// Replaces the bytes from each "/CropBox" up to, but not including, the "/MediaBox" that
        /// follows it with a new CropBox line. The search and copying work on raw bytes, with
        /// Encoding.Default used only for the tokens and the replacement text, so bytes outside the
        /// replaced spans are copied unchanged.
        /// </summary>
        public static void ModifyPdfPaperSize(string fullpath, float paperWidth, float paperHeight,
            string fullpathSaveAS = "")
        {
            byte[] CropBox = Encoding.Default.GetBytes("/CropBox");
            byte[] MediaBox = Encoding.Default.GetBytes("/MediaBox");
            string strContent;
            int start;
            int end;
            var skey = (char)10;

            var fileBytes = File.ReadAllBytes(fullpath);
            byte[] replaceBytes = null;
            List<int> indexs = new List<int>();
            List<int> ends = new List<int>();
            int tk = 0, len = 0;
            int index = 0, startX = 0;

            start = IndexOf(fileBytes, CropBox, 0);
            end = IndexOf(fileBytes, MediaBox, 0);
            // The first "/CropBox" must come before the first "/MediaBox"; when neither is found
            // both are -1 and this throws as well. With no "/CropBox" but a "/MediaBox" present,
            // nothing is replaced and the file is written back unchanged.
            if (end <= start) throw new UnexpectedException();

            while (true)
            {
                start = IndexOf(fileBytes, CropBox, index);
                end = IndexOf(fileBytes, MediaBox, index);
                // Stops when no further "/CropBox" is found or when the next one does not come
                // before the next "/MediaBox".
                if (start < 0 || start >= end) break;

                indexs.Add(start);
                ends.Add(end);

                // The replacement is built only once, from the first span, and ends with a line
                // feed (char 10).
                if (replaceBytes == null)
                {
                    tk = end - start;
                    var srcBytes = new byte[tk];
                    Array.Copy(fileBytes, start, srcBytes, 0, tk);
                    strContent = Encoding.Default.GetString(srcBytes);
                    var cropBox = ParseCropBox(strContent, paperWidth, paperHeight) + skey;
                    replaceBytes = Encoding.Default.GetBytes(cropBox);
                    len = replaceBytes.Length;
                }

                // The search resumes after this "/MediaBox" token.
                index = end + MediaBox.Length;
            }

            // All spans get the same replacement, built from the first one; each span is cut at its
            // own end.
            byte[] targetBytes = new byte[fileBytes.Length + indexs.Count * len - ends.Select((e, n) => e - indexs[n]).Sum()];
            index = 0;
            for (int n = 0; n < indexs.Count; n++)
            {
                // Copies the untouched bytes before span n, then the replacement, then moves the
                // read position to the span's end, so the "/MediaBox" token itself is kept.
                Array.Copy(fileBytes, index, targetBytes, startX, indexs[n] - index);
                startX += indexs[n] - index;
                Array.Copy(replaceBytes, 0, targetBytes, startX, len);
                index = ends[n];
                startX += len;
            }

            // The tail after the last span fills the rest of targetBytes.
            Array.Copy(fileBytes, index, targetBytes, startX, targetBytes.Length - startX);

            // An empty save-as path overwrites the source file, and FileMode.Create truncates any
            // existing file.
            if (UtilString.IsEmpty(fullpathSaveAS)) fullpathSaveAS = fullpath;
            using (var fs = new FileStream(fullpathSaveAS, FileMode.Create))
            {
                fs.Write(targetBytes, 0, targetBytes.Length);
            }
        }

        /// <summary>
        /// A byte-by-byte search for pattern beginning at start, returning the index of the first
        /// match or -1.
        /// </summary>
        private static int IndexOf(byte[] source, byte[] pattern, int start = 0)
        {
            for (int n = source.Length - pattern.Length, i = start; i < n; i++)
            {
                if (source[i] == pattern[0])
                {
                    bool bl = true;
                    for (int j = 1; j < pattern.Length; j++)
                    {
                        if (source[i + j] != pattern[j])
                        {
                            bl = false;
                            break;
                        }
                    }

                    if (bl) return i;
                }
            }

            return -1;
        }


        /// <summary>
        /// Reads the numbers between the first "[" and "]" of the span text, split on single
        /// spaces, and keeps only the fourth as the top edge; "[" must appear after the first
        /// character and "]" after it, otherwise UnexpectedException is thrown. The new box has
        /// left 0.0, right paperWidth, and bottom equal to top − paperHeight, with both sizes
        /// converted from millimetres to points (÷ 25.4 × 72). For example, top 842 with 50 × 100
        /// mm gives "/CropBox [ 0.0 558.535 141.732 842 ]".
        /// </summary>
        private static string ParseCropBox(string cropBox, float paperWidth, float paperHeight)
        {
            int tk = cropBox.IndexOf("[");
            int end = cropBox.IndexOf("]");
            string old;
            if (end > tk && tk > 0)
            {
                old = cropBox.Substring(tk + 1, end - tk - 1).Trim();
            }
            else
            {
                throw new UnexpectedException();
            }

            var ss = old.Split(' ');
            double y3 = Convert.ToSingle(ss[3], CultureInfo.InvariantCulture);
            double y1 = y3 - paperHeight / 25.4 * 72;
            double x3 = paperWidth / 25.4 * 72;

            var rs = "/CropBox [ 0.0 " + y1.ToString("0.###", CultureInfo.InvariantCulture) + " " +
                     x3.ToString("0.###", CultureInfo.InvariantCulture) + " " + ss[3] + " ]";
            return rs;
        }


        /// <summary>
        /// Rotates every page of fullname and saves over it. A rotate of -1314159 counts as 0, and
        /// landscape adds 90. n is the number of quarter turns that, added to rotate, complete a
        /// full turn: rotate 90 gives n = (360 − 90) / 90 % 4 = 3, applied as Rotate270. Rotate 0
        /// or 360, or landscape with rotate −90, gives n = 0 and leaves the file untouched. The
        /// integer division rounds non-multiples of 90 down, so 45 gives 3.
        /// </summary>
        public static void PdfRotate(string fullname, int rotate = 90, bool landscape = false)
        {
            if (rotate == -1314159) rotate = 0;
            if (landscape) rotate += 90;
            int n = (360 - rotate % 360) / 90 % 4;
            if (n == 0) return;
            // Path.GetTempFileName creates an empty file, and the PDF is opened from a ".pdf" copy
            // beside it, so the open document is the copy rather than fullname. Both temporary
            // files are deleted afterwards.
            var tempBase = Path.GetTempFileName();
            var tempPdf = tempBase + ".pdf";
            File.Copy(fullname, tempPdf, true);
            var pdfRawer = PdfDocument.Load(tempPdf);
            for (int i = 0; i < pdfRawer.PageCount; i++)
            {
                if (n == 1)
                {
                    pdfRawer.RotatePage(i, PdfRotation.Rotate90);
                }
                else if (n == 2)
                {
                    pdfRawer.RotatePage(i, PdfRotation.Rotate180);
                }
                else if (n == 3)
                {
                    pdfRawer.RotatePage(i, PdfRotation.Rotate270);
                }
            }

            pdfRawer.Save(fullname);
            pdfRawer.Dispose();
            File.Delete(tempPdf);
            File.Delete(tempBase);
        }

        /// <summary>
        /// Only "BR" is recognised, and it maps to a line feed; any other symbol, compared
        /// case-sensitively, throws.
        /// </summary>
        public static string ParseSymbol(string symbol)
        {
            if (symbol.Equals("BR"))
            {
                return "\x0a";
            }
            else
            {
                throw new Exception("UtilBradenexLabel.ParseSymbol, Unsupported symbol: " + symbol);
            }
        }
    }
}
