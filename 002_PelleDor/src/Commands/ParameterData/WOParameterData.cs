/*
 * Builds the "WO" parameter from two single revision bytes, with Value being APP_REVH, an ASCII
 * comma, then APP_REVL.
 */
using PelleDor.Utils;

namespace PelleDor.Commands.ParameterData
{
    public class WOParameterData : AbstractParameterData
    {
        public byte APP_REVH { get; set; }
        public byte APP_REVL { get; set; }

        public WOParameterData(byte lH, byte lL)
        {
            this.APP_REVH = lH;
            this.APP_REVL = lL;
            this.Name = "WO";
            this.Value = DataTransferHelper.MergeByteArray(new byte[][] { new byte[] { this.APP_REVH }, System.Text.Encoding.ASCII.GetBytes(","), new byte[] { this.APP_REVL } });
        }

        /// <summary>
        /// Multiplies APP_REVH by 255 and appends the decimal text of APP_REVL, so 1 and 2 give
        /// "2552" and 0 and 7 give "07".
        /// </summary>
        public string GetHumanAppRev()
        {
            return ((int)(APP_REVH * 255)).ToString() + APP_REVL.ToString();
        }
    }
}
