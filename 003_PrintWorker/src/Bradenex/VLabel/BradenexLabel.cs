/*
 * Parses a JSON label template into paper and layout settings, named fields, computed variables
 * and a layer-sorted array of drawable elements, then evaluates them with a V8 script engine. The
 * constructor calls LoadLabel, which calls InitLabelProp, InitVariables, deserializes the fields
 * and builds and sorts the elements. At print time the same fields dictionary is shared with the
 * JsHost object and the variables. Values stored through SetFieldValue are what ComputeVariables
 * copies into the script's $ object, so they must be set first. GetElementsPrintData afterwards
 * resolves each element's value and scan references against those field and variable values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Text;
using System.Text.Json;
using Microsoft.ClearScript.V8;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Config;
using BradeNex.Framework.Util;
using PrintWorker.Job;
using PrintWorker.Config;
using PrintWorker.ClearScript;
using PrintWorker.VLabel;

namespace Bradenex.VLabel
{
    /// <summary>
    /// 打印标签模板定义
    /// </summary>
    public partial class BradenexLabel : BaseLabel
    {
        private int elementCount = 0;
        /// <summary>
        /// Parsed when the object is built, so a non-numeric or out-of-byte-range config value
        /// throws from either constructor.
        /// </summary>
        private byte threshoding = byte.Parse(ProjectConfig.THRESHODING_FOR_203);
        private bool INVALID = false;

        private DateTime dtStart;
        private string imageBaseUrl;

        private float dpiX;
        private float dpiY;

        private int page;
        private int pages;
        private int copy;

        private int row;
        private int pageRows;

        private int col;
        private int pageCols;

        private string bgColor;
        private Color backgroundColor;
        private string labelCode;

        private int Rotate = 0;

        // 纸张旋转
        private bool landscape;
        //默认的标签大小
        private bool defaultPaper;
        private float paperWidth;
        private float paperHeight;
        private float pageMarginLeft;
        private float pageMarginTop;
        private float horizontalSpace;
        private float verticalSpace;
        private float labelOffsetX;
        private float labelOffsetY;
        private float labelWidth;
        private float labelHeight;
        private float labelPoint;

        private BradenexLabelElement[] elements;

        private Dictionary<string, BradenexLabelField> fields;
        private SortedDictionary<string, BradenexLabelVariable> variables;

        private JsHost CS;
        private string jsAfterCompute;

        List<HashMap> printData = null;
        /// <summary>
        /// Starts at -1 so that no printData row is selected until an index is assigned.
        /// </summary>
        int currentPrintDataIndex = -1;

        internal JobVLabel Job;

        System.Timers.Timer timerHawkTimeout = null;

        System.Drawing.Printing.PaperSize psBlank;

        private string printerName0;

        public BradenexLabel()
        {
            LabelType = "VLabel";
        }

        /// <summary>
        /// 直接解析模板创建VLabel
        /// </summary>
        /// <param name="content">模板</param>
        /// <param name="imageBaseUrl">图片地址：优先使用这个地址</param>
        public BradenexLabel(string content, string imageBaseUrl)
        {
            // An explicit imageBaseUrl wins; otherwise the project-wide default is used, and the
            // template's own labelHead value only applies if both are empty (see InitLabelProp).
            LabelType = "VLabel";
            if (UtilString.NotEmpty(imageBaseUrl))
            {
                this.imageBaseUrl = imageBaseUrl;
            }
            else
            {
                this.imageBaseUrl = ProjectConfig.IMAGE_BASE_URL;
            }

            LoadLabel(content);

            // The timeout is configured in seconds, so "30" gives a 30000 ms interval; the timer
            // is created disabled, and a value of 0 or less creates no timer at all.
            if (ProjectConfig.INSPECTOR_TIMEOUT.Length > 0)
            {
                // int.Parse throws here on a non-numeric setting, because only an empty string is
                // skipped above.
                int inspectorTimeout = int.Parse(ProjectConfig.INSPECTOR_TIMEOUT);
                if (inspectorTimeout > 0)
                {
                    timerHawkTimeout = new System.Timers.Timer();
                    timerHawkTimeout.Interval = inspectorTimeout * 1000;
                    timerHawkTimeout.Elapsed += TimerHawkTimeout_Elapsed;
                    timerHawkTimeout.Enabled = false;
                }
            }
        }

        private void LoadLabel(string labelString)
        {
            try
            {
                // The template is a single JSON object whose "paper", "labelHead", "variables",
                // "fields" and "elements" members are each read back as JSON strings and parsed
                // separately.
                HashMap hm = UtilJson.DeserializeToHashMap(labelString);
                InitLabelProp(hm.GetString("paper", ""), hm.GetString("labelHead", ""));
                InitVariables(hm.GetString("variables", ""));
                fields = JsonSerializer.Deserialize<Dictionary<string, BradenexLabelField>>(hm.GetString("fields", ""), GlobalConfig.DeserializerOptions);
                HashMap[] hmElements = UtilJson.DeserializeToHashMaps(hm.GetString("elements", ""));
                elementCount = hmElements.Length;
                elements = new BradenexLabelElement[elementCount];
                for (int i = 0; i < elementCount; i++)
                {
                    // Each element receives the raw paper JSON and the resolved image base URL, so
                    // InitLabelProp must have run before this loop for a labelHead fallback URL to
                    // reach the elements.
                    elements[i] = new BradenexLabelElement(hmElements[i], hm.GetString("paper", ""), this.imageBaseUrl);
                }

                // Ordering: lower Layer first; within a layer, elements with OffsetXReferenced or
                // OffsetYReferenced set come before those without; otherwise by culture-sensitive
                // name comparison. Example: same layer, A referenced and B not gives A before B;
                // layers 1 and 2 give layer 1 first regardless of references.
                Array.Sort(elements, delegate (BradenexLabelElement element1, BradenexLabelElement element2)
                {
                    int layer1 = element1.position.Layer;
                    int layer2 = element2.position.Layer;

                    if (layer1 > layer2)
                    {
                        return 1;
                    }
                    else if (layer1 < layer2)
                    {
                        return -1;
                    }
                    else
                    {
                        //来这里，layer是一致的
                        //如果存在引用情况，那么被引用的放后面

                        if (element1.position.OffsetXReferenced || element1.position.OffsetYReferenced)
                        {
                            if (element2.position.OffsetXReferenced || element2.position.OffsetYReferenced)
                            {
                                //被都引用
                                return 0;
                            }
                            else
                            {
                                //1被引用，2没有
                                return -1;
                            }
                        }
                        else
                        {
                            if (element2.position.OffsetXReferenced || element2.position.OffsetYReferenced)
                            {
                                //2被引用，1没有
                                return 1;
                            }
                            else
                            {
                                //这种情况下继续处理：元素的名字
                                string name1 = element1.head.Name;
                                string name2 = element2.head.Name;
                                int compareResult = name1.CompareTo(name2);
                                if (compareResult < 0)
                                {
                                    return -1;
                                }
                                else if (compareResult > 0)
                                {
                                    return 1;
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // Errors are logged and shown to the user but not rethrown, so construction still
                // completes with whatever members were assigned before the failure.
                Log.Error("模板加载（解析）失败：" + e.Message);
                Log.Error(e);
                UtilNotify.Error("模板加载（解析）失败", e.Message);
            }
        }

        private void InitVariables(string variablesString)
        {
            // Each top-level key becomes one variable owning its list of sections; the
            // SortedDictionary keeps variables in key order, which is the order ComputeVariables
            // evaluates them.
            SortedDictionary<string, List<BradenexLabelSection>> mapVariableAndSections = JsonSerializer.Deserialize<SortedDictionary<string, List<BradenexLabelSection>>>(variablesString, GlobalConfig.DeserializerOptions);
            variables = new SortedDictionary<string, BradenexLabelVariable>();
            foreach (KeyValuePair<string, List<BradenexLabelSection>> kv in mapVariableAndSections)
            {
                variables.Add(kv.Key, new BradenexLabelVariable() { Name = kv.Key, ListSection = kv.Value });
            }
        }

        private void InitLabelProp(string paperString, string labelHeadString)
        {
            try
            {
                HashMap hmPaper = UtilJson.DeserializeToHashMap(paperString);

                this.paperHeight = hmPaper.GetFloat("height", 0);
                this.paperWidth = hmPaper.GetFloat("width", 0);
                this.defaultPaper = hmPaper.GetBool("defaultPaper", false);

                this.pageRows = hmPaper.GetInt("rows", 0);
                this.pageCols = hmPaper.GetInt("cols", 0);
                this.pageMarginLeft = hmPaper.GetFloat("marginLeft", 0);
                this.pageMarginTop = hmPaper.GetFloat("marginTop", 0);
                this.horizontalSpace = hmPaper.GetFloat("horizontalSpace", 0);
                this.verticalSpace = hmPaper.GetFloat("verticalSpace", 0);

                this.labelHeight = hmPaper.GetFloat("pageHeight", 0);
                this.labelWidth = hmPaper.GetFloat("pageWidth", 0);
                // Read as an integer and stored as a float, so fractional point values in the
                // template are not kept.
                this.labelPoint = hmPaper.GetInt("point", 0);

                this.bgColor = hmPaper.GetString("bgColor", "");
                this.backgroundColor = ProjectConfig.ELEMENT_BG_COLOR;

                #region 判断横纵并根据横纵与203dpi处理
                // A 200 value is treated as 203, so both end up on the same path wherever
                // labelPoint is compared later.
                if (this.labelPoint == 200f)
                {
                    //为解决生产环节的问题    这种情况下强制转换为203
                    labelPoint = 203f;
                }

                #endregion
                int landscapeType = hmPaper.GetInt("landscape", 0);

                // Only the parity matters: 0 or 2 give portrait, 1 or 3 give landscape; a negative
                // odd value also yields landscape because its remainder is -1, not 0.
                if (landscapeType % 2 == 0)
                {
                    this.landscape = false;
                }
                else
                {
                    this.landscape = true;
                }
                HashMap hmLabelHead = UtilJson.DeserializeToHashMap(labelHeadString);
                if (UtilString.IsEmpty(imageBaseUrl))
                {
                    this.imageBaseUrl = hmLabelHead.GetString("imageBaseUrl", "");
                }
                this.labelCode = hmLabelHead.GetString("name", "");
                this.jsAfterCompute = hmLabelHead.GetString("afterCompute", "");
            }
            catch (Exception e)
            {
                // Failures here are shown to the user and swallowed, so LoadLabel continues with
                // default-valued paper settings.
                UtilMessage.ShowError(e);
            }
        }

        public void InjectHost(V8ScriptEngine engine)
        {
            // The JsHost is created once and then only rebound to the current fields, so repeated
            // injections into engines reuse the same host object.
            if (CS == null)
            {
                CS = new JsHost(fields);
            }
            else
            {
                CS.SetFields(fields);
            }
            // The host object is registered before the common library loads, so that library's
            // code can reach CS while it is being loaded.
            engine.AddHostObject("CS", CS);
            UtilClearScript.LoadCommonJsLib(engine);
        }

        public void SetFieldValue(string fieldname, string value)
        {
            // Any name not already in the template's fields is ignored, including names starting
            // with "$"; no new field is ever created, so only fields declared in the template can
            // receive values.
            if (!fields.ContainsKey(fieldname))
            {
                if (fieldname.Equals("PSEUDO_ODUESP"))
                {
                    return;
                }
                if (fieldname.StartsWith("$"))
                {
                    return;
                }
            }
            else
            {
                BradenexLabelField field = fields[fieldname];
                field.Value = value;
            }
        }

        public void ComputeVariables(V8ScriptEngine engine)
        {
            BradenexLabelField field;
            StringBuilder sb = new StringBuilder();
            // The "let" keyword is emitted only the first time in an engine, since redeclaring a
            // let binding in the same global scope is a script error; later calls just reassign $.
            if (UtilClearScript.JsObjectNotExist(engine, "$"))
            {
                sb.Append("let ");
            }
            sb.Append("$ = {\n");
            foreach (KeyValuePair<string, BradenexLabelField> pair in fields)
            {
                field = pair.Value;
                // Keys and values are JSON-encoded so quotes and backslashes stay valid
                // JavaScript; e.g. field qty = 5 produces the line "qty": "5", and every value
                // reaches the script as a string. The trailing comma is legal in object literals.
                sb.Append(JsonSerializer.Serialize(pair.Key) + ": " + JsonSerializer.Serialize(field.Value.ToString()) + ",\n");
            }
            sb.Append("};");

            engine.Execute(sb.ToString());

            foreach (BradenexLabelVariable variable in variables.Values)
            {
                // Variables run in sorted key order against the same engine after $ is assigned,
                // so their section logic sees the current field values.
                variable.Compute(engine, fields);
            }
        }

        public void ExecuteScript(V8ScriptEngine engine)
        {
            try
            {
                if (UtilString.NotEmpty(jsAfterCompute))
                {
                    // The after-compute template script runs wrapped by UtilClearScript.IIFE, and
                    // only after ComputeVariables has populated $ and the variables.
                    engine.Execute(UtilClearScript.IIFE(jsAfterCompute));
                }
            }
            catch (Exception se)
            {
                // Any script failure is rethrown with only the original message text; the original
                // exception object is not attached.
                throw new Exception("Templet script execution failed: " + se.Message);
            }
        }

        public HashMap GetElementsPrintData()
        {
            HashMap hm;
            HashMap hmElements = new HashMap();
            string valueRef, valueText, scanRef;
            BradenexLabelElement element;
            for (int i = 0; i < this.elements.Length; i++)
            {
                element = this.elements[i];
                valueRef = element.head.ValueRef;
                scanRef = element.head.ScanRef;
                // Only elements that reference a field or variable appear in the result; elements
                // with neither get their static head value copied onto Value and are left out of
                // the returned map.
                if (valueRef != "" || scanRef != "")
                {
                    valueText = "";
                    string scan = "";
                    if (valueRef != "")
                    {
                        // Fields are checked before variables, so when both share a name the
                        // field's formatted value wins.
                        if (fields.ContainsKey(valueRef))
                        {
                            valueText = fields[valueRef].FormattedValue;
                        }
                        else if (variables.ContainsKey(valueRef))
                        {
                            valueText = variables[valueRef].Value;
                        }
                        else
                        {
                            // An unresolvable reference aborts the whole call, so one misnamed
                            // element prevents print data for every element.
                            throw new Exception("Element (" + element.Name + ") refers to a variable (" + valueRef + ") that does not exist");
                        }
                    }
                    if (scanRef != "")
                    {
                        if (fields.ContainsKey(scanRef))
                        {
                            scan = fields[scanRef].FormattedValue;
                        }
                        else if (variables.ContainsKey(scanRef))
                        {
                            scan = variables[scanRef].Value;
                        }
                        else
                        {
                            throw new Exception("Element (" + element.Name + ") refers to a variable (" + scanRef + ") that does not exist");
                        }
                    }
                    hm = new HashMap
                    {
                        { "value", valueText }
                    };

                    if (scan != "")
                    {
                        hm.Add("scan", scan);
                    }

                    // The element name is the map key, so two elements with the same name cannot
                    // both be added here.
                    hmElements.Add(element.Name, hm);
                }
                else
                {
                    element.Value = element.head.Value;
                }
            }
            return hmElements;
        }
    }
}
