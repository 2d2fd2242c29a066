/*
 * Helpers for preparing a V8 engine: testing whether a global name is defined, wrapping a script
 * block so that it runs at once, and loading the shared libraries listed in DicCommonJsLib.
 */
using System;
using BradeNex.Framework.Util;
using BradeNex.Framework.Entity;
using System.IO;
using Bradenex.DLabel;
using System.Text.Json;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PrintWorker.ClearScript
{
    public static class UtilClearScript
    {
        //最常用的JS类库名称，可以自行修改
        private static readonly Dictionary<string, string> DicCommonJsLib = new Dictionary<string, string>()
            {
                {"dayjs", "dayjs.min.js"},
            };

        public static bool JsObjectNotExist(V8ScriptEngine engine, string jsObject)
        {
            string _functionType;
            // 表达式是以;结尾的才是 Statement，否则就不是Statement。不是Statement函数就不执行，只是定义了。
            _functionType = engine.Evaluate("typeof " + jsObject).ToString();

            // typeof on an undeclared name gives "undefined" without throwing, so this test works
            // before a library is loaded.
            if (_functionType.Equals("undefined"))
            {
                return true;
            }
            return false;
        }

        //IIFE:Immediately Invoked Function Expressions 立即执行的函数表达式
        public static string IIFE(string scriptBlock)
        {
            // Example: "return 1 + 2" becomes "(() => {return 1 + 2})()", which evaluates to 3 and
            // keeps its local variables out of the global scope.
            return "(() => {" + scriptBlock + "})()";

        }

        // 导入通用类库
        public static void LoadCommonJsLib(V8ScriptEngine engine)
        {
            foreach (KeyValuePair<string, string> keyValue in DicCommonJsLib)
            {
                // Names that are already defined are skipped, so repeated calls on one engine load
                // each file once.
                if (UtilClearScript.JsObjectNotExist(engine, keyValue.Key))
                {
                    string path = Path.Combine(Application.StartupPath, "data\\Res\\" + keyValue.Value);
                    string code = File.ReadAllText(path);
                    engine.Execute(code);
                }
            }
        }
    }
}
