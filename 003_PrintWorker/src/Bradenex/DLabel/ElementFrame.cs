/*
 * Parses a frame description from JSON once and exposes its type, width, corner radius and two
 * colors as cached properties. Width and radius are multiplied by the MF factor; ElementPosition
 * subtracts this frame width on each side of an element when computing inner areas.
 */
using System;
using System.Drawing;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker;

namespace Bradenex.DLabel
{
    public class ElementFrame
    {
        private readonly int MF;
        private HashMap mapFrame;
        private string _type;
        private float _width;
        private float _radius;
        private string _foreColorHex;
        private Color _foreColor;
        private string _fillColorHex;
        private Color _fillColor;

        public ElementFrame(string elementFrameString, int mf = 1)
        {
            MF = mf;
            Init(elementFrameString);
        }

        private void Init(string elementFrameString)
        {
            try
            {
                mapFrame = UtilJson.DeserializeToHashMap(elementFrameString);
            }
            catch (Exception ex)
            {
                UtilMessage.ShowError(ex);
            }
        }

        public string Type
        {
            get
            {
                if (_type == null)
                    _type = mapFrame.GetString("type");
                return _type;
            }
        }

        public float Width
        {
            get
            {
                // Zero is the unread marker, so a frame width of 0 is looked up on every access.
                // Example: width 0.5 with MF 2 gives 1.
                if (_width == 0)
                    _width = mapFrame.GetFloat("width") * MF;
                return _width;
            }
        }

        public float Radius
        {
            get
            {
                if (_radius == 0)
                    _radius = mapFrame.GetFloat("radius") * MF;
                return _radius;
            }
        }

        public Color ForeColor
        {
            get
            {
                if (_foreColorHex == null)
                {
                    _foreColorHex = mapFrame.GetString("color");
                    // Unlike ElementFont.Color, there is no black fallback for an empty string;
                    // the value goes straight to ColorTranslator.FromHtml.
                    _foreColor = ColorTranslator.FromHtml(_foreColorHex);
                }

                return _foreColor;
            }
        }

        public Color FillColor
        {
            get
            {
                if (_fillColorHex == null)
                {
                    _fillColorHex = mapFrame.GetString("fillColor");
                    // Read from the fillColor key and cached the same way, keyed on the hex string
                    // being non-null.
                    _fillColor = ColorTranslator.FromHtml(_fillColorHex);
                }

                return _fillColor;
            }
        }
    }
}
