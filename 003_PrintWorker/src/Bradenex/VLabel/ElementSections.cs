/*
 * Parses a JSON array of section objects and joins into Value the "value" of each entry whose
 * "type" is "fixed", in array order, skipping every other type. For example,
 * [{"type":"fixed","value":"AB"},{"type":"x"},{"type":"fixed","value":"12"}] gives "AB12".
 */
using System;
using System.Text.Json;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;

namespace Bradenex.VLabel
{
    public class ElementSections
    {
        public HashMap[] mapSections;

        public ElementSections(String elementSectionsString)
        {
            this.Init(elementSectionsString);
        }

        private void Init(String elementImageString)
        {
            String type;
            String valueString="";
            HashMap mapSection;

            try
            {
                // If the JSON is the literal null, Deserialize returns null and Length throws.
                // That and any other failure is shown through UtilMessage, and Value then stays
                // null rather than holding a partial string, since _value is assigned only after
                // the loop.
                mapSections = JsonSerializer.Deserialize<HashMap[]>(elementImageString);
                for (int i = 0; i < this.mapSections.Length; i++)
                {
                    mapSection = this.mapSections[i];
                    type = mapSection.GetString("type", "");
                    if (type.Equals("fixed"))
                    {
                        valueString += mapSection["value"].ToString();
                    }
                }
                this._value = valueString;
            }
            catch (Exception exception)
            {
                UtilMessage.ShowError(exception);
            }
        }

        private String _value;

        /// <summary>
        /// Value is empty when no entry has the type "fixed".
        /// </summary>
        public String Value
        {
            get => _value;
        }
    }
}
