using BradeNex.Framework.Util;
using PrintWorker.Cloud;
using System.Runtime.InteropServices;

namespace PrintWorker.Land
{
    /// <summary>
    /// 注入Land页面的宿主对象（页面中为 shellHandle / shellHandle_sync）：
    /// 页面与C#之间的请求和应答经 FormLandMain.bridge 传递，另可打开PDF、图片打印窗口。
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class ScriptInjectObject
    {
        private readonly FormLandMain mForm;

        public ScriptInjectObject(FormLandMain form)
        {
            this.mForm = form;
        }

        /// <summary>
        /// 页面发起的请求（JSON：timingId、dispatchName、action、data）
        /// </summary>
        public void ProcessWebRequest(string json)
        {
            mForm.bridge.ProcessWebRequest(UtilJson.DeserializeToHashMap(json));
        }

        /// <summary>
        /// 页面对 Bridge.RequestWebAsync 的应答（JSON，带 timingId）
        /// </summary>
        public void ProcessWebResponse(string json)
        {
            mForm.bridge.ProcessWebResponse(UtilJson.DeserializeToHashMap(json));
        }

        public void PrintPDF()
        {
            new FormPrintPDF(mForm).Show(mForm);
        }

        public void PrintImage()
        {
            new FormPrintImage(mForm).Show(mForm);
        }
    }
}
