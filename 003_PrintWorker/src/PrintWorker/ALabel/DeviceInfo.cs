/*
 * Builds the XML device-information strings used for rendering, from integer page, margin, DPI and
 * column settings plus an image output format. Callers set the properties first and then call
 * GetDeviceInfo for the full element list, or GetDeviceInfoForImage for just the page range,
 * format and resolution. Both methods read the property values at the moment they are called.
 */
using System;

namespace PrintWorker.ALabel
{
    public class DeviceInfo
    {
        public enum GDIOutputFormat
        {
            BMP,
            EMF,
            GIF,
            JPEG,
            PNG,
            TIFF
        };
        /// <summary>
        /// Composite format string with fourteen placeholders, {0} to {13}. GetDeviceInfo fills
        /// them in this same element order, so the argument list there must follow these indexes
        /// exactly.
        /// </summary>
        private const string xmlFormater = "<DeviceInfo>  \r\n" +
                "                <ColorDepth>{0}</ColorDepth>  \r\n" +
                "                <Columns>{1}</Columns>  \r\n" +
                "                <ColumnSpacing>{2}</ColumnSpacing>  \r\n" +
                "                <DpiX>{3}</DpiX>  \r\n" +
                "                <DpiY>{4}</DpiY>  \r\n" +
                "                <EndPage>{5}</EndPage>  \r\n" +
                "                <MarginBottom>{6}</MarginBottom>  \r\n" +
                "                <MarginLeft>{7}</MarginLeft>  \r\n" +
                "                <MarginRight>{8}</MarginRight>  \r\n" +
                "                <MarginTop>{9}</MarginTop>  \r\n" +
                "                <OutputFormat>{10}</OutputFormat>  \r\n" +
                "                <PageHeight>{11}</PageHeight>  \r\n" +
                "                <PageWidth>{12}</PageWidth>  \r\n" +
                "                <StartPage>{13}</StartPage>  \r\n" +
                "                </DeviceInfo>";

        public int ColorDepth { get; set; }
        public int Columns { get; set; }
        public int ColumnSpacing { get; set; }
        public int DpiX { get; set; }
        public int DpiY { get; set; }
        public int EndPage { get; set; }
        public int MarginBottom { get; set; }
        public int MarginLeft { get; set; }
        public int MarginRight { get; set; }
        public int MarginTop { get; set; }
        public GDIOutputFormat OutputFormat { get; set; }
        public int PageHeight { get; set; }
        public int PageWidth { get; set; }
        public int StartPage { get; set; }

        /// <summary>
        /// The defaults give 24-bit colour and a one-page range on page 1. Every other integer
        /// stays 0 until set, including DPI, margins and page size. OutputFormat starts as BMP
        /// because BMP is the enum's zero value.
        /// </summary>
        public DeviceInfo()
        {
            this.ColorDepth = 24;
            this.Columns = 0;
            this.StartPage = 1;
            this.EndPage = 1;
        }

        public string GetDeviceInfo()
        {
            // OutputFormat is formatted by its enum name, so PNG appears as the text PNG inside
            // the OutputFormat element.
            string deviceInfo = string.Format(DeviceInfo.xmlFormater, ColorDepth, Columns, ColumnSpacing, DpiX, DpiY, EndPage, MarginBottom, MarginLeft, MarginRight, MarginTop, OutputFormat, PageHeight, PageWidth, StartPage);
            return deviceInfo;
        }

        public string GetDeviceInfoForImage()
        {
            // Produces a compact element with no whitespace. It carries only the start page, end
            // page, format name and both DPI values; margins, page size and columns are left out.
            string deviceInfo = String.Format("<DeviceInfo>"
             + "<StartPage>{0}</StartPage>"
             + "<EndPage>{1}</EndPage>"
             + "<OutputFormat>{2}</OutputFormat>"
             + "<DpiX>{3}</DpiX>"
             + "<DpiY>{4}</DpiY>"
             + "</DeviceInfo>", this.StartPage, this.EndPage, this.OutputFormat, this.DpiX, this.DpiY);
            return deviceInfo;
        }
    }
}
