/*
 * Settings for one printer: network address, file path and parsing options, print behaviour flags,
 * data format, charset and identifying fields. PDL, data format and charset have defaults.
 */
using BradeNex.Framework.Util;

namespace BradeNex.Framework.Entity
{
    public class BradenexPrinter
    {
        public float DPI { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public const string DATA_FORMAT_Raw = "Raw";
        public const string DATA_FORMAT_Ripe = "Ripe";
        /// <summary>
        /// New instances use the Raw format. The DataFormat setter accepts any string, not only the
        /// two constants.
        /// </summary>
        private string _dataFormat = DATA_FORMAT_Raw;


        private string pdl;

        public string PDL
        {
            get
            {
                // Whenever IsEmpty reports the stored value empty, the getter returns "TSPL"
                // instead, while the field itself keeps what was set.
                if (pdl.IsEmpty())
                {
                    return "TSPL";
                }
                return pdl;
            }
            set { pdl = value; }
        }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string Path { get; set; }
        public string FileType { get; set; }
        public string Separator { get; set; }
        public bool IgnoreHeader { get; set; }
        public bool AutoClear { get; set; }
        public bool AutoPrint { get; set; }
        public string DataFormat
        {
            get { return _dataFormat; }
            set { _dataFormat = value; }
        }

        /// <summary>
        /// The charset name is UTF-8 until it is set.
        /// </summary>
        private string _charset = "UTF-8";
        public string CharSet
        {
            get { return _charset; }
            set { _charset = value; }
        }

        public bool JsonFormat { get; set; }


        public bool IsDedicated { get; set; }
        public string UrlPost { get; set; }
        public string ImagePath { get; set; }
        public string EncryptedString { get; set; }
        public string SN { get; set; }
    }
}
