/*
 * Describes one piece of a composite label text and turns it into a string plus the font to draw
 * it with. Compute chooses the text by section type. The text is the literal value, a parsed
 * symbol, a named field formatted by ComputeField, or JavaScript evaluated in the supplied V8
 * engine. An optional font override builds a new Font whose size is scaled by MF.
 */
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using Microsoft.ClearScript.V8;
using PrintWorker.ClearScript;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.Json;


namespace PrintWorker.VLabel
{
    /// <summary>
    /// 单标签可变片段
    /// </summary>
    public class BradenexLabelSection
    {
        public int Pos { get; set; }
        /// <summary>
        /// 片段类型
        ///   fixed 固定内容
        ///   symbol 符号酬码
        ///   field 导入变量
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 片段值。
        ///   fixed 固定内容
        ///   symbol 符号酬码
        ///   field 导入变量（省略$号）
        /// </summary>
        public string Value { get; set; }
        /// <summary>
        /// 格式信息
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// 指定以不同的字体属性显示
        /// </summary>
        public BradenexLabelSectionFont SectionFont { get; set; }
        
        /// <summary>
        /// 计算显示文字
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public (string, Font) Compute(V8ScriptEngine engine , Dictionary<string, BradenexLabelField> fields, Font defaultFt, int MF)
        {
            StringBuilder sb = new StringBuilder();
            var section = this;
            // Type matching is case-sensitive. An unknown type, or a field name missing from
            // fields, throws; a null Type throws NullReferenceException.
            if (section.Type.Equals("fixed"))
            {
                sb.Append(section.Value);
            }
            else if (section.Type.Equals("symbol"))
            {
                sb.Append(UtilBradenexLabel.ParseSymbol(section.Value));
            }
            else if (section.Type.Equals("field"))
            {
                if (fields.ContainsKey(section.Value))
                {
                    BradenexLabelField field = fields[section.Value];
                    sb.Append(ComputeField(section, field));
                }
                else
                {
                    throw new Exception("The composition of the combined variable contains a non-existent field (" + section.Value + ")");
                }
            }
            else if(section.Type.Equals("script"))
            {
                // script evaluates the value as an expression, while scriptBlock first wraps it
                // with UtilClearScript.IIFE. The result is appended as an object, so it is
                // converted with ToString, and a null result appends nothing.
                sb.Append(engine.Evaluate(section.Value));
            }
            else if (section.Type.Equals("scriptBlock"))
            {
                sb.Append(engine.Evaluate(UtilClearScript.IIFE(section.Value)));
            }
            else
            {
                throw new Exception("BradenexLabelVariable.Compute, Unsupported section type: " + section.Type);
            }
            // Without SectionFont, the caller's own Font object is returned unchanged. With it, a
            // new Font is created on every call, and disposing it falls to the caller.
            Font ft = defaultFt;
            if (section.SectionFont != null)
            {
                //生成字体
                FontStyle fs = FontStyle.Regular;
                if (SectionFont.Bold)
                {
                    fs = fs | FontStyle.Bold;
                }
                if (SectionFont.Italic)
                {
                    fs = fs | FontStyle.Italic;
                }
                if (SectionFont.Through)
                {
                    fs = fs | FontStyle.Strikeout;
                }
                if (SectionFont.Underline)
                {
                    fs = fs | FontStyle.Underline;
                }
                // Size is a string parsed with float.Parse under the current culture and then
                // multiplied by MF. Size 9 with MF 2 gives an 18-point font, and a non-numeric
                // size throws.
                ft = new Font(SectionFont.Name, float.Parse(SectionFont.Size) * MF, fs);
            }
            return (sb.ToString(), ft);
        }

        /// <summary>
        /// A date field is reformatted with the section's format only when both the format and the
        /// value are present; otherwise the raw value is used. Parsing goes through
        /// Convert.ToDateTime, so unparsable text throws. string and seq values pass through
        /// unchanged, and any other field type throws.
        /// </summary>
        private string ComputeField(BradenexLabelSection section, BradenexLabelField field)
        {
            String rt;
            if (field.Type.Equals("date"))
            {
                if (UtilString.NotEmpty(section.Format) && !string.IsNullOrEmpty(field.Value))
                {
                    rt = Convert.ToDateTime(field.Value).ToString(section.Format);
                }
                else
                {
                    rt = Convert.ToString(field.Value);
                }
            }
            else if (field.Type.Equals("string") || field.Type.Equals("seq"))
            {
                rt = Convert.ToString(field.Value);
            }
            else
            {
                throw new Exception("BradenexLabelVariable.ComputeField, Unimplemented type " + field.Type);
            }
            return rt;
        }

    }

    /// <summary>
    /// 单标签字体设置
    /// </summary>
    public class BradenexLabelSectionFont
    {
        /// <summary>
        /// 字体名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 字体大小
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// 黑体
        /// </summary>
        public Boolean Bold { get; set; }
        /// <summary>
        /// 斜体
        /// </summary>
        public Boolean Italic { get; set; }
        /// <summary>
        /// 删除线
        /// </summary>
        public Boolean Through { get; set; }
        /// <summary>
        /// 实下划线
        /// </summary>
        public Boolean Underline { get; set; }
    }
}
