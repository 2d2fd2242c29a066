/*
 * Method-level attribute that holds a route string and a verb. The route defaults to an empty
 * string and the verb to POST until they are set.
 */
using System;

namespace BradeNex.Framework.Annotation
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RequestMapping : Attribute
    {
        private string mValue = "";
        /// <summary>
        /// Stays POST unless Method is assigned. GET is the only other value the enum offers.
        /// </summary>
        private METHOD mMethod = METHOD.POST;

        public RequestMapping()
        {

        }

        public RequestMapping(string value)
        {
            mValue = value;
        }


        public string Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        public METHOD Method
        {
            get { return mMethod; }
            set { mMethod = value; }
        }
    }

    public enum METHOD
    {
        POST,
        GET
    }
}
