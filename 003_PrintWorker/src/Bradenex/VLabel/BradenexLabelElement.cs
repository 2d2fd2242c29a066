/*
 * Parses one label element from a HashMap of section strings. Head, frame and position are read
 * first, then the head's element type decides which one of text, barcode, image, line, grid or
 * rfid is filled, and the others stay null. Any exception during parsing is shown with
 * UtilMessage.ShowError and swallowed, so a constructed element may be only partly set up.
 */
using System;
using System.Windows.Forms;

using BradeNex.Framework.Misc;
using BradeNex.Framework.Data;
using BradeNex.Framework.Util;

namespace Bradenex.VLabel
{
	/// <summary>
	/// Summary description for BradenexLabelElement.
	/// </summary>
	public class BradenexLabelElement
	{		
		public ElementHead head;							
		public ElementSections sections;
		public ElementText text;
		public ElementBarcode barcode;		
		public ElementFrame frame;
		public ElementPosition position;
		public ElementImage image;
		public ElementLine line;
        public ElementGrid grid;
        public ElementRFID rfid;
        private string imageBaseUrl;
		
		/// <summary>
		/// imageBaseUrl is stored before InitElement runs because the image branch reads it.
		/// </summary>
		public BradenexLabelElement(HashMap map, string paperString, string imageBaseUrl)
		{		
             this.imageBaseUrl = imageBaseUrl;
             InitElement(map, paperString);			
		}

		/// <summary>
		/// Reads head directly, so it throws if head parsing failed and head stayed null.
		/// </summary>
		public string Name
		{
			get { return head.Name;} 		
		}
        /// <summary>
        /// Value and Scan stay empty strings unless the text or barcode branch copies them from
        /// head.
        /// </summary>
        public string Value = "";
        public string Scan = "";
		private void InitElement(HashMap map, string paperString)
		{
            try
            {
                head = new ElementHead(map.GetString("head", ""), 1);
                string eleType = head.ElementType;

                    frame = new ElementFrame(map.GetString("frame", ""), 1);
                    position = new ElementPosition(map.GetString("position", ""), 1);
                if (UtilString.Equals(eleType, "text"))
                {
                    Value = head.Value;
                    text = new ElementText(map.GetString("text", ""), 1);
                }
                else if (UtilString.Equals(eleType, "barcode"))
                {
                    Scan = head.Scan;
                    barcode = new ElementBarcode(map.GetString("barcode", ""), 1);
                    Value = head.Value;
                    text = new ElementText(map.GetString("text", ""), 1);
                }
                else if (UtilString.Equals(eleType, "image") || UtilString.Equals(eleType, "vector") || UtilString.Equals(eleType, "icon"))
                {
                    // paperString is parsed only for image, vector and icon elements; its point
                    // entry, 0 when absent, goes to ElementImage.
                    HashMap paperHashMap = UtilJson.DeserializeToHashMap(paperString);
                    image = new ElementImage(head, position, map.GetString("image", ""), imageBaseUrl, paperHashMap.GetInt("point", 0));
                }
                else if (UtilString.Equals(eleType, "shape"))
                {
                    // Shape elements keep no shape field: the shape section only fills an empty
                    // frame.Type, mapping square to rectangle and circle to ellipse, and any other
                    // shape type leaves it empty.
                    if (UtilString.IsEmpty(frame.Type))
                    {
                        ElementShape shape = new ElementShape(map.GetString("shape", ""), 1);
                        if (UtilString.Equals(shape.Type, "rectangle") || UtilString.Equals(shape.Type, "square"))
                        {
                            frame.Type = "rectangle";
                        }
                        else if (UtilString.Equals(shape.Type, "ellipse") || UtilString.Equals(shape.Type, "circle"))
                        {
                            frame.Type = "ellipse";
                        }
                    }
                }
                else if (UtilString.Equals(eleType, "line"))
                {
                    line = new ElementLine(map.GetString("line", ""), 1);
                }
                else if (UtilString.Equals(eleType, "grid"))
                {
                    grid = new ElementGrid(map.GetString("grid", ""), 1);
                }
                else if (UtilString.Equals(eleType, "rfid"))
                {
                    rfid = new ElementRFID(map.GetString("rfid", ""));
                } 
            }
            catch (Exception error)
            {
                // Errors are shown to the user instead of rethrown, so the caller gets the object
                // either way.
                UtilMessage.ShowError(error);
            }
		}
	}
}
