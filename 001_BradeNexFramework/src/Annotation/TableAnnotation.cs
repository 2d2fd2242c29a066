/*
 * Class-level attribute that describes a table: its name, display text, primary key, UX and IX
 * name arrays, and a remark.
 */
using System;

namespace BradeNex.Framework.Annotation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAnnotation : Attribute
    {
        public TableAnnotation()
        {

        }

        public string Name { get; set; }
        public string Text { get; set; }
        public string PrimaryKey { get; set; }
        public string[] UX { get; set; }
        public string[] IX { get; set;}
        public string Remark { get; set; }
    }
}
