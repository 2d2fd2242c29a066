/*
 * Builds one label element from a map whose entries are JSON strings, one per part. The head is
 * parsed first because its element type decides what else is read: sections only for text and the
 * image part only for images, while font, frame and position are read for every element.
 */
using System;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker;
using PrintWorker.DLabel;

namespace Bradenex.DLabel
{
    public class BradenexLabelElement
    {
        public ElementHead head;
        public ElementSections sections;
        public ElementFont font;
        public ElementFrame frame;
        public ElementPosition position;
        public ElementImage image;
        /// <summary>
        /// Value and Text start empty, so an element that is not text still carries non-null
        /// strings; for text, both are set to the sections value.
        /// </summary>
        public string Value = "";
        public string Text = "";

        public BradenexLabelElement(HashMap map)
        {
            InitElement(map);
        }

        private void InitElement(HashMap map)
        {
            try
            {
                head = new ElementHead(map.GetString("head"));

                string elementType = head.ElementType;
                if (elementType.Equals("text"))
                {
                    //解析文本	               
                    sections = new ElementSections(map.GetString("sections"));
                    Value = sections.Value;
                    Text = Value;
                }

                font = new ElementFont(map.GetString("font"));
                frame = new ElementFrame(map.GetString("frame"));
                position = new ElementPosition(map.GetString("position"));

                if (UtilString.Equals(elementType, "image"))
                {
                    image = new ElementImage(map.GetString("image"));
                }
            }
            catch (Exception ex)
            {
                // A failure in any step is shown and swallowed, so the parts after the failing one
                // stay null while construction still completes.
                UtilMessage.ShowError(ex);
            }
        }

        public string Name
        {
            get { return head.Name; }
        }
    }
}
