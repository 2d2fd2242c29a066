/*
 * Lets script code read and write label fields by name through a shared dictionary of
 * BradenexLabelField objects. Each getter and setter comes in a PascalCase and a camelCase form
 * that both run the same helper, so scripts may call either spelling. Writes go straight into the
 * field objects, so the dictionary's owner sees every change.
 */
using System;
using System.Dynamic;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;


using Microsoft.ClearScript.V8;
using Microsoft.Extensions.ObjectPool;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Microsoft.Web.WebView2.Core;
using Bradenex.DLabel;
using PrintWorker.VLabel;

namespace PrintWorker.ClearScript
{
    /// <summary>
    /// 提供标签对象，在支持JavaScript的环境中，提供访问Label对象的方法
    /// </summary>
    public class JsHost
    {
        private Dictionary<string, BradenexLabelField> fields;
        /// <summary>
        /// The dictionary is held by reference, not copied; SetFields swaps it for another set of
        /// fields.
        /// </summary>
        public JsHost(Dictionary<string, BradenexLabelField> fields)
        {
            this.fields = fields;
        }

        public void SetFields(Dictionary<string, BradenexLabelField> fields)
        {
            this.fields = fields;
        }
        public string GetValue(string name)
        {
            return _getValue(name);
        }

        public string getValue(string name)
        {
            return _getValue(name);
        }
        public string _getValue(string name)
        {
            // An unknown name throws instead of yielding an empty string, and the setter does the
            // same.
            if (fields.ContainsKey(name))
            {
                return fields[name].Value.ToString();
            }
            else
            {
                throw new Exception("The base variable " + name + " does not exist");
            }
        }

        public void SetValue(string name, string value)
        {
            _setValue(name, value);
        }

        public void setValue(string name, string value)
        {
            _setValue(name, value);
        }
        private void _setValue(string name, string value)
        {
            if (fields.ContainsKey(name))
            {
                BradenexLabelField field = fields[name];
                field.Value = value;

            }
            else
            {
                throw new Exception("The base variable " + name + " does not exist");
            }
        }
    }
}
