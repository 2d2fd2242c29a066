/*
 * Turns a label template plus a JSON array of field data into print-ready data by running
 * JavaScript. This runs either inside a WebView2 control owned by the main form or in a pooled
 * ClearScript V8 engine. The WebView paths build one JSON parameter object from the template and
 * request options, fetch the WebView for the printer and template on the form's thread, and call a
 * named page function through ExecuteScriptAsync. Failures are written to the console or the log
 * and returned as null or a default JsonElement rather than thrown.
 */
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using Microsoft.Web.WebView2.WinForms;
using PrintWorker.ClearScript;
using PrintWorker.Config;
using PrintWorker.Templet;
using System;
using System.Collections;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PrintWorker.Service {
    public static class PrintApiService {

        /// <summary>
        /// Takes margins, rotation, color, watermark and layer from the request, and falls back to
        /// ProjectConfig.IMAGE_BASE_URL when the request gives an empty image base URL. For ALabel
        /// templates, the page's htmlstr is packed with paper size, copies and orientation into a
        /// print action. Other template types return the page result parsed as JSON.
        /// </summary>
        public static async Task<JsonElement> GetRipeData(string printerName, TempletDLabel templet, JsonElement dataRaw, int copies, EntityRequest entityReq) {
            string imageBaseUrl = entityReq.GetString("imageBaseUrl", "");
            if (imageBaseUrl.Length == 0) {
                imageBaseUrl = ProjectConfig.IMAGE_BASE_URL;
            }

            Hashtable htPara = new Hashtable() {
                {"labelKey", templet.Key },
                {"content", templet.Content},
                {"dataString", dataRaw.ToString() },
                {"marginLeft", entityReq.GetFloat("marginLeft", default) },
                {"marginTop", entityReq.GetFloat("marginTop", default) },
                {"rotate", entityReq.GetFloat("rotate", default) },
                {"color", entityReq.GetString("color", "") },
                {"addWatermark", entityReq.GetBool("addWatermark", false) },
                {"layer", entityReq.GetString("layer", "") },
                {"imageBaseUrl", imageBaseUrl }
            };

            string para = UtilJson.SerializeHashtable(htPara);
            try {
                dlGetWebView<string> d_getWebView = new dlGetWebView<string>(GetWebView);
                // WebView2 must be used on the thread that created it, so both the lookup and the
                // script call are marshalled to the form through Invoke. The returned task is then
                // awaited here.
                WebView2 webView = (WebView2)ProjectConfig.FormPW.Invoke(d_getWebView, printerName, templet);
                dlInvokeWebView<string> d_InvokeWebView = new dlInvokeWebView<string>(InvokeWebViewScript);
                if (templet.Type.Equals("ALabel")) {
                    string htmlString = await (Task<string>)ProjectConfig.FormPW.Invoke(d_InvokeWebView, webView, "getElementDataByFieldData", para);
                    // ExecuteScriptAsync returns the script result serialised as JSON, so the
                    // returned object is parsed before htmlstr is read.
                    var jsonDocument = JsonDocument.Parse(htmlString);
                    var res = jsonDocument.RootElement;
                    res = res.GetProperty("htmlstr");
                    string? htmlstr = res.GetString();
                    HashMap mapLabel = UtilJson.DeserializeToHashMap(templet.Content);
                    HashMap mapPaper = UtilJson.DeserializeToHashMap(mapLabel.GetString("paper", string.Empty));
                    // Orientation is the number of quarter turns in rotate plus the paper's
                    // landscape value, reduced to 0 or 1. For example, rotate 90 on landscape
                    // paper gives 1 + 1 = 2, which becomes 0; rotate 270 on portrait gives 3,
                    // which becomes 1. The float is truncated before the integer division, so 45
                    // counts as 0 turns.
                    int orientation = (int)entityReq.GetFloat("rotate", default) / 90;
                    orientation += mapPaper.GetInt("landscape", 0);
                    orientation %= 2;
                    // Both to and index are the record count of dataRaw, so dataRaw must be a JSON
                    // array; anything else throws and the method returns the default JsonElement.
                    // taskId falls back to 100.
                    Hashtable aPara = new Hashtable() {
                        {"print",true },
                        {"from", 1 },
                        {"to", dataRaw.GetArrayLength()},
                        {"index", dataRaw.GetArrayLength()},
                        {"type",  "ALabel"},
                        {"code", templet.Code },
                        {"mdate", templet.MDate},
                        {"printerName", printerName },
                        {"copies", copies },
                        {"orientation", orientation },
                        {"action", "print" },
                        {"taskId", entityReq.GetInt("taskId", 100) },
                        {"pageWidth", mapPaper.GetFloat("width", default) },
                        {"pageHeight", mapPaper.GetFloat("height", default) },
                        {"htmlString", htmlstr }
                    };
                    string ripeString = UtilJson.SerializeHashtable(aPara);
                    return JsonSerializer.Deserialize<JsonElement>(ripeString);
                } else {
                    string ripeString = await (Task<string>)ProjectConfig.FormPW.Invoke(d_InvokeWebView, webView, "getElementDataByFieldData", para);
                    return JsonSerializer.Deserialize<JsonElement>(ripeString);
                }
            } catch (Exception ex) {
                Console.WriteLine(ex.ToString());
                return default;
            }
        }

        /// <summary>
        /// Takes this route only when ProjectConfig.ClearScript is set, and otherwise logs and
        /// returns null. Each call reads prototype.js, jst.js and compute.js from data\Res and
        /// joins them in that order into one script. It compiles and runs that script on the pooled
        /// engine, then calls computeData with the template content, the data text and true. Any
        /// exception is logged and gives null.
        /// </summary>
        public static string GetCombineVariantDataSync(string printerName, TempletDLabel templet, JsonElement dataRaw, int copies, EntityRequest entityReq) {
            string imageBaseUrl = entityReq.GetString("imageBaseUrl", "");
            if (imageBaseUrl.Length == 0) {
                imageBaseUrl = ProjectConfig.IMAGE_BASE_URL;
            }

            Hashtable htPara = new Hashtable() {
                {"labelKey", templet.Key },
                {"content", templet.Content},
                {"dataString", dataRaw.ToString() },
                {"marginLeft", entityReq.GetFloat("marginLeft", default) },
                {"marginTop", entityReq.GetFloat("marginTop", default) },
                {"rotate", entityReq.GetFloat("rotate", default) },
                {"color", entityReq.GetString("color", "") },
                {"addWatermark", entityReq.GetBool("addWatermark", false) },
                {"layer", entityReq.GetString("layer", "") },
                {"imageBaseUrl", imageBaseUrl }
            };

            string para = UtilJson.SerializeHashtable(htPara);
            try {
                if (ProjectConfig.ClearScript) {
                    Console.WriteLine("calc GetCombineVariantData start:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
                    V8ScriptEngine v8 = JsEnginePool.GetEngine();
                    // File loading and full host access are switched on for the engine on every
                    // call, before the scripts run.
                    v8.DocumentSettings.AccessFlags = DocumentAccessFlags.EnableFileLoading;
                    v8.DefaultAccess = ScriptAccess.Full;
                    string folerPath = UtilFile.Combine(Application.StartupPath, "data\\Res");
                    string path = folerPath + "\\prototype.js";
                    string prototypeFile = File.ReadAllText(path);
                    path = folerPath + "\\jst.js";
                    string jstFile = File.ReadAllText(path);
                    path = folerPath + "\\compute.js";
                    string computeFile = File.ReadAllText(path);
                    string script = $"{prototypeFile}\r\n{jstFile}\r\n{computeFile}";
                    var program = v8.Compile(script);
                    v8.Execute(program);

                    dynamic dyn = v8.Script;
                    dynamic res = dyn.computeData(templet.Content, dataRaw.ToString(), true);
                    Console.WriteLine("calc GetCombineVariantData final:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
                    return res;
                } else {
                    Log.Error("请先配置ClearScript选项");
                    return null;
                }
            } catch (Exception e) {
                Log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Follows the same WebView route as GetRipeData but calls the page function
        /// getCombineVarianData. The string is returned exactly as ExecuteScriptAsync produced it,
        /// still JSON-encoded, and null is returned on any exception.
        /// </summary>
        public static async Task<string> GetCombineVariantData(string printerName, TempletDLabel templet, JsonElement dataRaw, int copies, EntityRequest entityReq) {
            string imageBaseUrl = entityReq.GetString("imageBaseUrl", "");
            if (imageBaseUrl.Length == 0) {
                imageBaseUrl = ProjectConfig.IMAGE_BASE_URL;
            }

            Hashtable htPara = new Hashtable() {
                {"labelKey", templet.Key },
                {"content", templet.Content},
                {"dataString", dataRaw.ToString() },
                {"marginLeft", entityReq.GetFloat("marginLeft", default) },
                {"marginTop", entityReq.GetFloat("marginTop", default) },
                {"rotate", entityReq.GetFloat("rotate", default) },
                {"color", entityReq.GetString("color", "") },
                {"addWatermark", entityReq.GetBool("addWatermark", false) },
                {"layer", entityReq.GetString("layer", "") },
                {"imageBaseUrl", imageBaseUrl }
            };

            string para = UtilJson.SerializeHashtable(htPara);
            try {
                Log.Info("GetWebView");
                dlGetWebView<string> d_getWebView = new dlGetWebView<string>(GetWebView);
                WebView2 webView = (WebView2)ProjectConfig.FormPW.Invoke(d_getWebView, printerName, templet);
                dlInvokeWebView<string> d_InvokeWebView = new dlInvokeWebView<string>(InvokeWebViewScript);
                Log.Info("ProjectConfig.FormPW.Invoke：getCombineVarianData");
                string cvDataString = await (Task<string>)ProjectConfig.FormPW.Invoke(d_InvokeWebView, webView, "getCombineVarianData", para);

                Log.Info("收到结果：");
                return cvDataString;
                
            } catch (Exception e) {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        private static WebView2 GetWebView(string printerName, TempletDLabel templet) {
            return ProjectConfig.FormPW.GetWebView(printerName, templet);
        }

        /// <summary>
        /// Builds the call text as method(para), where para is a JSON object literal, so method
        /// must name a function reachable from the page's global scope.
        /// </summary>
        private static Task<string> InvokeWebViewScript(WebView2 webView, string method, string para) {
            var task = webView.CoreWebView2.ExecuteScriptAsync($"{method}({para})");
            return task;

        }

        /// <summary>
        /// The second delegate is declared as returning Task, but the method behind it returns
        /// Task&lt;string&gt;, which the callers cast back to.
        /// </summary>
        public delegate WebView2 dlGetWebView<in T>(string printerName, TempletDLabel templet);
        public delegate Task dlInvokeWebView<in T>(WebView2 webView, string method, string para);
    }
}
