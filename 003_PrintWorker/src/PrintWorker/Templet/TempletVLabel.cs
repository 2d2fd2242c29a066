/*
 * VLabel template whose content is JSON. Setting Content also reads the paper and label sizes from
 * its paper entry. Fields parses the fields entry on each read. GetInstance makes a VLabel label
 * from the content and the image base URL.
 */
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;

namespace PrintWorker.Templet
{
    /// <summary>
    /// VLabel模板
    /// </summary>
    public class TempletVLabel : TempletBase
    {
        public string ImageBaseUrl = "";
        public bool DisabledCopies;

        public TempletVLabel(string key) : base(key)
        {
            Type = "VLabel";
        }

        /// <summary>
        /// 模板内容；纸张与标签尺寸取自其中的paper
        /// </summary>
        public override string Content
        {
            get { return base.Content; }
            set
            {
                base.Content = value;
                // Empty content keeps the sizes that were set before.
                if (UtilString.IsEmpty(value)) return;
                // The paper entry is read as a string and then parsed a second time.
                HashMap paper = UtilJson.DeserializeToHashMap(UtilJson.DeserializeToHashMap(value).GetString("paper", ""));
                // A missing size becomes 0; width and height give the paper size, pageWidth and
                // pageHeight the label size.
                PaperWidth = paper.GetFloat("width", 0);
                PaperHeight = paper.GetFloat("height", 0);
                LabelWidth = paper.GetFloat("pageWidth", 0);
                LabelHeight = paper.GetFloat("pageHeight", 0);
            }
        }

        /// <summary>
        /// 模板的字段定义（fields）
        /// </summary>
        public HashMap Fields
        {
            // Parsed again on every read, so changes to the returned map are not written back to
            // Content.
            get { return UtilJson.DeserializeToHashMap(UtilJson.DeserializeToHashMap(Content).GetString("fields", "")); }
        }

        public Bradenex.VLabel.BradenexLabel GetInstance()
        {
            return new Bradenex.VLabel.BradenexLabel(Content, ImageBaseUrl);
        }
    }
}
