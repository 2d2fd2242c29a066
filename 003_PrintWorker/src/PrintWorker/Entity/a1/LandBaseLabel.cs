/*
 * Declares the record for the land_base_label label template table, unique on id, as plain public
 * fields: name, width, height, point, mdate and content.
 */
using BradeNex.Framework.Annotation;
using PrintWorker.Config;

namespace PrintWorker.Entity.a1
{
    [TableAnnotation(Name = "land_base_label", Text = "标签模板表", UX = new string[] { "id" }, Remark = "")]
    public class LandBaseLabel
    {
        public int id;
        public string name;
        public double width;
        public double height;
        public int point;
        public string mdate;
        public string content;
    }
}
