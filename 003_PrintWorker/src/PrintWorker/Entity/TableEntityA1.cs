/*
 * Declares field-only classes that TableAnnotation maps to four tables: x_label for per-row print
 * details, log for log entries, label for label templates and task for print tasks. Each public
 * field is a column.
 */
using BradeNex.Framework.Annotation;

namespace PrintWorker.Entity {

    namespace a1
    {
        [TableAnnotation(Name = "x_label", Text = "打印明细表", Remark = "记录每次的打印任务明细数据")]
        public class x_label
        {
            [FieldAnnotation(AutoIncrement = true)]
            public int id;
            public int task_id;
            public int row_no;
            public string inspector_image;
            public string cdate;
        }

        /// <summary>
        /// The only class here that names its primary key. UX lists code, and IX lists code and the
        /// pair type,message.
        /// </summary>
        [TableAnnotation(Name = "log", Text = "日志表", PrimaryKey = "id", UX = new string[] { "code" }, IX = new string[] { "code", "type,message" }, Remark = "")]
        public class t_log
        {
            [FieldAnnotation(AutoIncrement = true)]
            public int id;
            public string code;
            public string type;
            public string message;
            public int v3;
        }

        /// <summary>
        /// Has no auto-increment field; its key text is the string pk, and IX lists pk and the pair
        /// code,mdate.
        /// </summary>
        [TableAnnotation(Name = "label", Text = "标签模板表", IX = new string[] { "pk", "code,mdate" }, Remark = "")]
        public class Label
        {
            public string pk;
            public string code;
            public string mdate;
            public string type;
            public float paper_width;
            public float paper_height;
            public float label_width;
            public float label_height;
            public string content;
            public string output_templet;
            public string detect_templet;
            public string url_btw;
            public string url_csv;
            public string disk_btw;
            public string disk_csv;
            public string summary;
            public int v6;
        }

        [TableAnnotation(Name = "task", Text = "打印任务表", Remark = "记录每次的打印任务数据")]
        public class Task
        {
            [FieldAnnotation(AutoIncrement = true)]
            public int id;
            /// <summary>
            /// A task refers to its label through two strings, label_id and label_code, and stores
            /// label_string and data_string as text.
            /// </summary>
            public string label_id;
            public string label_code;
            public string label_string;
            public string data_string;
            public string printer_name;
            public int copies;
            public string creator;
            public string cdate;
            public int flag_printed;
            public int qty_printed;
            public int v1;
        }

    }
}
