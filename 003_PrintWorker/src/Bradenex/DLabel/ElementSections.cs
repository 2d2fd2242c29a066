/*
 * Parses a JSON array of section maps and builds Value by joining, in order, the "value" of each
 * section whose type is "fixed". Sections of any other type add nothing.
 */
using System;
using System.Text.Json;

using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;

namespace Bradenex.DLabel
{
    public class ElementSections
    {
        public HashMap[] mapSections;
        private string _value;
        public ElementSections(string elementSectionsString)
        {
            Init(elementSectionsString);
        }
        private void Init(string elementImageString)
        {
            string type;
            string sectionStr = "";
            try
            {
                mapSections = JsonSerializer.Deserialize<HashMap[]>(elementImageString);
                HashMap row;
                for (int i = 0; i < mapSections.Length; i++)
                {
                    row = mapSections[i];
                    type = row.GetString("type", "");
                    // Example: sections fixed "AB", one non-fixed section, then fixed "12" give
                    // Value "AB12".
                    if (type.Equals("fixed"))
                    {
                        sectionStr += row["value"].ToString();
                    }

                }
                _value = sectionStr;

            }
            catch (Exception e)
            {
                // After an error here _value is never assigned, so Value returns null.
                UtilMessage.ShowError(e);
            }

        }

        public string Value
        {
            get
            {
                return _value;
            }

        }
    }
}
