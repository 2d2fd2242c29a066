/*
 * Class-level attribute that holds one string value. The value is empty unless it is passed to the
 * constructor or set through Value.
 */
using System;

namespace BradeNex.Framework.Annotation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RestController : Attribute
    {
        private string mValue = "";

        public RestController()
        {

        }

        public RestController(string value)
        {
            mValue = value;
        }

        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }
    }
}
