/*
 * Exposes HTTP endpoints that an external detection program calls to report label checks, report
 * its state, register a notify port, control lights and start or print single labels. Each handler
 * reads request values with Para, does its work, and replies through Ok, or logs the exception and
 * replies through Err. Handlers share state through static fields on ProjectConfig and
 * InspectorHawk. A detection_state report sets DetectionPaused, which InitHawk later reads to
 * restart detection. PrintOne fetches one row of task data from the server and hands it to
 * LabelPrint.
 */
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.VLabel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace PrintWorker.Controller
{
    [RestController("/Hawk")]

    public class Hawk : HttpServletBase
    {
        [RequestMapping("/detection_result")]
        public void DetectionResult()
        {
            string code = Para("code", "");
            string topic = Para("topic", "");
            string data = Para("data", "");

            // The raw payload is logged before the topic check, so payloads with any topic are
            // logged.
            Log.Info(data);

            try
            {
                // Only the topic "detection_result" is processed; any other topic, including the
                // empty default, still gets an ok reply with no action taken.
                if (topic.Equals("detection_result"))
                {
                    ProjectConfig.FormPW.frmHawk.SetMessage("收到标签检测结果", true);

                    // The payload is handled on a new thread so the request replies ok without
                    // waiting on ReceiveMessage; exceptions thrown on that thread are not caught
                    // by this try block.
                    Thread thread = new Thread(ReceivedMessage);
                    thread.Start(data);
                }

                Ok("ok", true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Err(ex);
            }
        }

        /// <summary>
        /// Thread entry point; the thread start passes its argument as object, so it is cast back
        /// to the string payload.
        /// </summary>
        private static void ReceivedMessage(object data)
        {
            InspectorHawk.ReceiveMessage((string)data);
        }

        [RequestMapping("/detection_state")]
        public void DetectionState()
        {
            string code = Para("code", "");
            string topic = Para("topic", "");
            string data = Para("data", "");

            try
            {
                Log.Info(data);

                if (topic.Equals("detection_state"))
                {
                    // The data value is parsed as JSON, and malformed JSON throws into the catch,
                    // which replies with Err.
                    HashMap result = UtilJson.DeserializeToHashMap(data);

                    // A code of 1 means normal. A missing code defaults to 0, which counts as
                    // abnormal; for example {"code":2,"description":"x"} pauses detection and
                    // shows the description with a false flag.
                    int resultCode = result.GetInt("code", 0);

                    if (resultCode == 1)
                    {
                        // InitHawk reads this flag and calls StartDetection when it is true.
                        InspectorHawk.DetectionPaused = false;
                        ProjectConfig.FormPW.frmHawk.SetMessage("检测状态正常：" + result.GetString("description", ""), true);
                    }
                    else
                    {
                        InspectorHawk.DetectionPaused = true;
                        ProjectConfig.FormPW.frmHawk.SetMessage("检测状态异常：" + result.GetString("description", ""), false);
                    }
                }

                Ok("ok", true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Err(ex);
            }
        }

        [RequestMapping("/regist_inspector_result_notify")]
        public void RegistInspectorResultNotify()
        {
            string port = Para("port", "");

            try
            {
                // int.Parse throws on an empty or non-numeric port, such as the "" default, so the
                // port is left unchanged and Err replies.
                ProjectConfig.InspectorResultNotifyPort = int.Parse(port);

                Log.Info("收到检测结果通知程序注册，端口：" + port);

                // Besides the ok flag, the tenant ID, print worker ID and server base address are
                // passed to Ok under their own keys.
                Ok("ok", true);
                Ok("TENANT_ID", ProjectConfig.TENANT_ID);
                Ok("PRINT_WORKER_ID", ProjectConfig.PRINT_WORKER_ID);
                Ok("BradeNexSV", ProjectConfig.BradeNexSV);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Err(ex);
            }
        }

        [RequestMapping("/window_minimize")]
        public void WindowMinimize()
        {
            try
            {
                InspectorHawk.WindowMinimized();
                Ok("ok", true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Err(ex);
            }
        }

        [RequestMapping("/reset_lights")]
        public void ResetLight()
        {
            try
            {
                // All lights are switched off first, so the red light is left as the one turned
                // on.
                Inspector.CloseAllLight();
                Inspector.OpenLight((int)LightType.红灯);
                Ok("ok", true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Err(ex);
            }
        }

        [RequestMapping("/init_hawk")]
        public void InitHawk()
        {
            string code = Para("code", "");
            string taskId = Para("taskId", "");

            try
            {
                // Detection paused by an abnormal detection_state report is started again before
                // the product switch.
                if (InspectorHawk.DetectionPaused)
                {
                    InspectorHawk.StartDetection();
                }

                // A failed template switch is only logged, and the request carries on.
                if (InspectorHawk.TrySetProduct(code, taskId))
                {
                    Log.Info("模板切换成功");
                }
                else
                {
                    Log.Info("模板切换失败");
                }

                // PrintStopped is cleared before Restart, so it stays false even when the restart
                // fails.
                ProjectConfig.PrintStopped = false;

                if (!InspectorHawk.Restart())
                {
                    // On failure, the buzzer sounds while a modal message box blocks this request
                    // until the operator clicks OK. Then red is restored and Err replies, leaving
                    // Printing unset.
                    Inspector.CloseLight((int)LightType.红灯);
                    Inspector.OpenLight((int)LightType.蜂鸣器);
                    MessageBox.Show("无法连接到霍克检测，请先启动检测后打印。", "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    Inspector.CloseLight((int)LightType.蜂鸣器);
                    Inspector.OpenLight((int)LightType.红灯);
                    Err("启动霍克失败");
                    return;
                }

                // Printing is set only after Restart succeeds.
                InspectorHawk.Printing = true;

                Inspector.OpenLight((int)LightType.红灯);

                Ok("ok", true);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Err(ex);
            }
        }

        [RequestMapping("/print_one")]
        public void PrintOne()
        {
            string token = Para("token", "");

            // The token is stored before the try, so it is kept even if later steps throw.
            ProjectConfig.Token = token;

            try
            {
                Log.Info("收到打印一张请求");

                string taskId = Para("taskId", "");
                string rowNo = Para("rowNo", "");
                string printerName = Para("printerName", "");
                string code = Para("code", "");
                string mdate = Para("mdate", "");
                int landscape = ParaInt("landscape", 0);

                // rowNoFrom and rowNoTo are both set to rowNo, so only one row is requested; for
                // example, rowNo "5" asks for row 5 alone.
                string url = ProjectConfig.BradeNexSV + "/aups/print/quick/getTaskData";
                HashMap paras = new HashMap();
                paras.Add("tenantId", ProjectConfig.TENANT_ID);
                paras.Add("printWorkerId", ProjectConfig.PRINT_WORKER_ID);
                paras.Add("taskId", taskId);
                paras.Add("rowNoFrom", rowNo);
                paras.Add("rowNoTo", rowNo);
                paras.Add("printerName", printerName);
                paras.Add("device_digest", Dalreza.Config.License.DEVICE_DIGEST);
                paras.Add("updatePrintTimes", 1);

                HashMap rst = UtilAjax.Post(url, paras, token);

                // The server's ok flag decides the outcome; otherwise its error text, defaulting
                // to empty, is passed to Err.
                if (rst.GetBool("ok", false))
                {
                    Dictionary<string, object> task = new Dictionary<string, object>();
                    task.Add("code", code);
                    task.Add("mdate", mdate);
                    task.Add("type", "VLabel");
                    task.Add("data", rst.GetString("taskData", ""));
                    task.Add("dataIsRaw", true);
                    task.Add("printerName", printerName);
                    task.Add("copies", 1);
                    task.Add("qty", 1);
                    task.Add("reverse", false);
                    task.Add("addWatermark", false);
                    task.Add("layer", "");
                    task.Add("rotate", 0);
                    task.Add("marginTop", 0);
                    task.Add("marginLeft", 0);
                    task.Add("landscape", landscape);
                    task.Add("color", "");
                    task.Add("taskId", taskId);
                    // inspectorData is added only when the key exists and its string value is
                    // non-empty; it is stored as JSON text serialized from the array list.
                    if (rst.ContainsKey("inspectorData"))
                    {
                        if (rst.GetString("inspectorData", "").Length > 0)
                        {
                            task.Add("inspectorData", System.Text.Json.JsonSerializer.Serialize(rst.GetArrayList("inspectorData")));
                        }
                    }
                    // printId defaults to 0 when the reply lacks it.
                    task.Add("printId", rst.GetInt("printId", 0));

                    // The license's last-valid time is refreshed only after a successful server
                    // reply, before printing starts.
                    Dalreza.Config.License.dtLastValid = DateTime.Now;

                    // The label prints with one copy, no rotation or margins, and landscape taken
                    // from the request, defaulting to 0.
                    LabelPrint.PrintVLabelPrintMode(task);

                    Ok("ok", true);
                }
                else
                {
                    Err(rst.GetString("error", ""));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                Err(ex);
            }
        }
    }
}
