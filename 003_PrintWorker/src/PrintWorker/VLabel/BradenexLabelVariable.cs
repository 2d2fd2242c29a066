/*
 * Builds a composite variable's text by walking its sections in list order and appending each
 * one's contribution. Fixed text is copied, symbols go through UtilBradenexLabel.ParseSymbol, and
 * field references are looked up in the caller's field dictionary. Script sections are evaluated
 * in the V8 engine the caller passes in. HasFont lets callers such as ForClearScript decide
 * whether per-section fonts must be laid out. Compute must run after ListSection is set, because
 * both methods read it without a null check.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BradeNex.Framework.Util;
using Bradenex.VLabel;
using Microsoft.ClearScript.V8;
using PrintWorker.ClearScript;

namespace PrintWorker.VLabel
{
    /// <summary>
    /// 帳票ラベルで使用する複合変数です
    /// Name : 複合変数名
    /// Value: 変換値
    /// ListSection: セクションクラスのリスト(core.jsから設定されます)
    /// Compute(): 変換値を計算するメソッドです
    /// ==========================================
    /// 注意!!
    /// BradenexLabelField.csのDoysLabelFieldと似た構造をもっていますが、
    /// このクラスは単一の変数名で一意となっており、
    /// 一方DoysLabelFieldは複数の変数名と紐づくので注意してください。
    /// ==========================================
    /// </summary>
    public class BradenexLabelVariable
    {
        //複合変数名
        public string Name { get; set; }

        //変換値
        public string Value { get; set; }

        // セクションのリスト
        public List<BradenexLabelSection> ListSection { get; set; }

        /// <summary>
        /// Returns true as soon as any section has a SectionFont. It returns false for an empty
        /// list.
        /// </summary>
        public bool HasFont()
        {
            for (int i = 0; i < this.ListSection.Count; i++)
            {
                var section = (BradenexLabelSection)this.ListSection[i];
                if (section.SectionFont != null)
                {
                    return true;
                }
            }
            return false;
        }

        //注意!!ここで変換値を計算します！！
        public void Compute(V8ScriptEngine engine, Dictionary<string, BradenexLabelField> fields)
        {
            // Value is assigned only after every section succeeds, so if a section throws, Value
            // keeps whatever it held before.
            var sb = new StringBuilder();

            for (var i = 0; i < this.ListSection.Count; i++)
            {
                var section = (BradenexLabelSection)this.ListSection[i];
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
                    // A field section's Value is the key into fields. A missing key stops the
                    // whole computation with an error naming both the variable and the missing
                    // field.
                    if (fields.ContainsKey(section.Value))
                    {
                        var field = (BradenexLabelField)fields[section.Value];
                        sb.Append(ComputeField(section, field));
                    }
                    else
                    {
                        throw new Exception("The composition of " +
                                            "the combined variable (" + this.Name +
                                            ") contains a non-existent variable (" + section.Value + ")");
                    }
                }
                else if (section.Type.Equals("script"))
                {
                    // The evaluation result is appended through its string form. All script
                    // sections of one Compute call run in the same engine, one after another.
                    sb.Append(engine.Evaluate(section.Value));
                }
                else if (section.Type.Equals("scriptBlock"))
                {
                    // A scriptBlock's source is first wrapped by UtilClearScript.IIFE and only
                    // then evaluated, unlike a plain script section.
                    sb.Append(engine.Evaluate(UtilClearScript.IIFE(section.Value)));
                }
                else if (section.Type.Equals(""))
                {
                }
                else
                {
                    throw new Exception("BradenexLabelVariable.Compute, " +
                        "Unsupported section type: " + section.Type);
                }
            }

            Value = sb.ToString();
        }

        /// <summary>
        /// A date field is reformatted with the section's own Format, not the field's
        /// Rule_Date_Format, and only when both the format and the value are non-empty. "string"
        /// and "seq" fields are copied as they are. Any other field type throws. All type
        /// comparisons are case-sensitive.
        /// </summary>
        private string ComputeField(BradenexLabelSection section,BradenexLabelField field)
        {
            string value;
            if (field.Type.Equals("date"))
            {
                if (UtilString.NotEmpty(section.Format) && !string.IsNullOrEmpty(Convert.ToString(field.Value)))
                {
                    value = Convert.ToDateTime(field.Value).ToString(section.Format);
                }
                else
                {
                    value = Convert.ToString(field.Value);
                }
            }
            else if (field.Type.Equals("string") || field.Type.Equals("seq"))
            {
                value = Convert.ToString(field.Value);
            }
            else
            {
                throw new Exception("BradenexLabelVariable.ComputeField, Unimplemented type " + field.Type);
            }
            return value;
        }
    }
}
