using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace BradeNex.Framework.Util
{
    public static class UtilImage
    {
        /// <summary>PNG的Base64（不带"data:"前缀）</summary>
        public static string ToBase64(Bitmap bitmap)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
