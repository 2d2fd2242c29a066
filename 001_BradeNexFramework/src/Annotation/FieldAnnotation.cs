/*
 * Attribute for fields that carries a name, display text, an auto-increment flag and a remark,
 * which callers read back through reflection.
 */
using System;

namespace BradeNex.Framework.Annotation
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FieldAnnotation : Attribute
    {
        public FieldAnnotation()
        {

        }

        public string Name { get; set; }
        public string Text { get; set; }

        public bool AutoIncrement { get; set; }

        public string Remark { get; set; }
    }
}
