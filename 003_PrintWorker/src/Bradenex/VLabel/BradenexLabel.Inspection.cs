/*
 * Prints a label job one record at a time, in step with an inspection device. Each inspection
 * result checks for alerts, then moves currentPrintDataIndex forward and prints the next record
 * through PrintData. The Hawk path prints a grid page's worth of records instead of one. The
 * handlers share printData, currentPrintDataIndex, Job, page/pages and dialogMessageShowing, and
 * the Hawk path also uses timerHawkTimeout, which is re-armed after each print and calls
 * TimerHawkTimeout_Elapsed if no result comes in time. At the last record the generic and Hawk
 * handlers restart their listener, while the PX940 handler unsubscribes and reports stopped
 * through its out parameter. Results are reported with UtilAjax.Post, and BmpToBit packs a bitmap
 * into one-bit-per-pixel rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Text;
using System.Management;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Collections;


using System.Drawing.Imaging;
using System.Drawing;
using System.Threading;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker;
using Dalreza.Config;
using BradeNex.Framework.Data;

using System.Data;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Microsoft.Data.Sqlite;
using System.Data.Common;
using PrintWorker.Config;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Timers;

using PrintWorker.VLabel;
namespace Bradenex.VLabel
{
    public partial class BradenexLabel : BaseLabel
    {

        /// <summary>
        /// Runs when no Hawk result arrived within the timer interval after a print. The timer is
        /// disabled first so it cannot fire again while the question box waits for the operator.
        /// </summary>
        private void TimerHawkTimeout_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.timerHawkTimeout.Enabled = false;
            DialogResult res = MessageBox.Show("获取霍克检测结果超时，需要取消打印吗？", "请确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (res == DialogResult.OK)
            {
                // Choosing OK ends the run the same way a normal finish does: the handler is
                // detached so later results are ignored, and the listener is restarted.
                ProjectConfig.PrintStopped = false;
                PrintWorker.VLabel.InspectorHawk.onReceivedInspectorData -= new PrintWorker.VLabel.InspectorHawk.ReceivedInspectorData(InspectorHawk_onReceivedInspectorData);
                PrintWorker.VLabel.InspectorHawk.Restart();
            }
            else
            {
                // Choosing Cancel keeps waiting: the timer is re-armed, so the same question comes
                // back after another full interval if still no result arrives.
                this.timerHawkTimeout.Enabled = true;
            }
        }

        /// <summary>
        /// Fire-and-forget: the caller returns at once, and any exception thrown inside the task is
        /// never seen by the caller.
        /// </summary>
        internal void uploadPrintResultAsync()
        {
            Task.Run(() => {
                uploadPrintResult();
            });
        }

        internal void uploadPrintResult()
        {
            // Only jobs with a positive TaskID are reported; for zero or negative IDs the method
            // sends nothing.
            if (this.Job.TaskID > 0)
            {
                HashMap reqData = new HashMap
                {
                    { "action", "uploadPrintResult" },
                    { "tenantId", ProjectConfig.TENANT_ID},
                    { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                    { "taskId", this.Job.TaskID },
                    { "userPk", this.Job.UserPK},
                    { "printId", this.Job.PrintID},
                    { "printerName", Job.PrinterName},
                    { "deviceDigest", License.DEVICE_DIGEST}
                };
                // A non-empty ErrorMessage marks the job as failed (code -1 plus the message),
                // otherwise it succeeded (code 1, empty message). ErrorMessage must not be null,
                // since its Length is read.
                if (Job.ErrorMessage.Length > 0)
                {
                    reqData.Add("printResultCode", -1);
                    reqData.Add("printResultMessage", Job.ErrorMessage);
                }
                else
                {
                    reqData.Add("printResultCode", 1);
                    reqData.Add("printResultMessage", "");
                }
                String TC = "cloud";
                if (ProjectConfig.URL_WS_SERVER.IndexOf("/aups/") > 0)
                {
                    TC = "aups";
                }
                string url = ProjectConfig.BradeNexSV + "/" + TC + "/api/print/pdf/uploadPrintResult";
                // The reply is stored but not inspected, so a failed upload has no effect on the
                // caller.
                HashMap hm = UtilAjax.Post(url, reqData);
            }

        }

        /// <summary>
        /// Handler for the generic Inspector. It may stop the run on an alert, and otherwise prints
        /// the next single record. Returning early without changing currentPrintDataIndex means no
        /// further label is printed for this run.
        /// </summary>
        private void Inspector_onReceivedInspectorData(Inspector.InspectorResult result, Hashtable ht)
        {
            String message = "";
            if (result == Inspector.InspectorResult.NormalAlert)
            {
                // Lights 1 and 3 are switched on and light 2 off while the prompt is open. The
                // reverse is done after the prompt, whatever the operator picks.
                Inspector.OpenLight(1);
                Inspector.OpenLight(3);
                Inspector.CloseLight(2);
                message = "检测到标签质量问题，请解决问题后点击【确定】按钮，点击【取消】按钮可停止打印。";
                Log.Error(message);
                DialogResult res = MessageBox.Show(message, "警告信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand);
                Inspector.CloseLight(1);
                Inspector.CloseLight(3);
                Inspector.OpenLight(2);
                if (res == DialogResult.Cancel)
                {
                    // Cancel restarts the inspector and leaves the index where it is, so printing
                    // stops here.
                    Inspector.Restart();
                    return;
                }
            }
            else if (result == Inspector.InspectorResult.SequenceAlert)
            {
                Inspector.OpenLight(0);
                Inspector.OpenLight(3);
                Inspector.CloseLight(2);
                message = "检测到序列号出现重复，请解决问题后点击【确定】按钮。";
                Log.Error(message);
                // PrintStopped is set before the prompt and is only cleared again when the last
                // result arrives or the inspector is restarted elsewhere.
                PrintWorker.Config.ProjectConfig.PrintStopped = true;
                DialogResult res = MessageBox.Show(message, "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Inspector.CloseLight(0);
                Inspector.CloseLight(3);
                Inspector.OpenLight(2);
                if (res == DialogResult.Cancel)
                {
                    Inspector.Restart();
                    return;
                }

                // After a duplicate is acknowledged, the operator must pass a server password
                // check before printing goes on. A rejected password shows the server's error and
                // shows the dialog again. Any dialog result other than OK restarts the inspector
                // and stops.
                PrintWorker.PrintWorker.FormPassword dialog = new PrintWorker.PrintWorker.FormPassword();
                dialog.ShowCancelButton = false;
                while (true)
                {
                    var res1 = dialog.ShowDialog();
                    if (res1 == DialogResult.OK)
                    {
                        String password = dialog.Password;
                        HashMap reqData = new HashMap
                        {
                            { "action", "checkPassword" },
                            { "tenantId", PrintWorker.Config.ProjectConfig.TENANT_ID },
                            { "userName", this.Job.UserPK },
                            { "password", password },
                            { "printWorkerId", PrintWorker.Config.ProjectConfig.PRINT_WORKER_ID }
                        };
                        // The path segment is fixed to "aups" here, unlike uploadPrintResult,
                        // which picks it from the websocket URL.
                        String TC = "aups";
                        string url = ProjectConfig.BradeNexSV + "/" + TC + "/api/print/pdf/checkPassword";
                        HashMap hm = UtilAjax.Post(url, reqData);
                        Log.Info("校验二级密码");
                        if (hm.GetBool("ok", false))
                        {
                            break;
                        }
                        else
                        {
                            MessageBox.Show(hm.GetString("error", ""), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            continue;
                        }
                    }
                    else
                    {
                        Inspector.Restart();
                        return;
                    }
                }
            }
            Log.Info("currentPrintDataIndex=" + currentPrintDataIndex.ToString());
            // While the current record is not the last, the index moves to the next record, which
            // is printed alone (page 0 of 1 page). Example: with Count = 3 and index 0, record 1
            // is printed and the index becomes 1.
            if (currentPrintDataIndex < printData.Count - 1)
            {
                currentPrintDataIndex++;
                List<HashMap> ripeData = new System.Collections.Generic.List<HashMap>();
                ripeData.Add(printData[currentPrintDataIndex]);
                Job.RipeData = ripeData;
                page = 0;
                pages = 1;
                PrintData(psBlank, Job, printerName0);
                // The keys of ht choose which fields of the record just printed are joined, each
                // followed by a space, into LastKeyValue; keys the record lacks are skipped.
                // Example: key "sn" with record sn=A1 gives "A1 ". The field order follows the
                // Hashtable's enumeration order.
                if (ht != null)
                {
                    String data = "";
                    foreach (String key in ht.Keys)
                    {
                        if (printData[currentPrintDataIndex].ContainsKey(key))
                        {
                            data += printData[currentPrintDataIndex][key] + " ";
                        }
                    }
                    Inspector.LastKeyValue = data;
                }
                Log.Info("已打印" + (currentPrintDataIndex + 1).ToString() + "张");
            }
            else if (currentPrintDataIndex == printData.Count - 1)
            {
                Log.Info("收到全部检测结果，重启监听程序");
                currentPrintDataIndex++;
                ProjectConfig.PrintStopped = false;
                Inspector.Restart();
            }
            else
            {
                Log.Info("应该不会执行到这里来，请报告开发人员");
                currentPrintDataIndex++;
                ProjectConfig.PrintStopped = false;
                Inspector.Restart();
            }
        }

        
        /// <summary>
        /// Handler for the Hawk inspector. Every result is counted, uploaded and saved locally
        /// before alerts are handled. Afterwards it prints the next page of up to pageRows ×
        /// pageCols records, then restarts the timeout timer.
        /// </summary>
        private void InspectorHawk_onReceivedInspectorData(Inspector.InspectorResult result, Hashtable ht)
        {
            // The timeout is stopped as soon as any result arrives, so TimerHawkTimeout_Elapsed
            // cannot prompt while this result is being handled.
            if (this.timerHawkTimeout != null)
            {
                this.timerHawkTimeout.Enabled = false;
            }
            // dialogMessageShowing is true while an alert or password dialog from an earlier
            // result is open. A result arriving in that window is logged and dropped, without
            // being counted, uploaded or printed for.
            if (dialogMessageShowing)
            {
                Log.Error("霍克出现异常，单次打印收到多次检测结果。");
                return;
            }

            String message = "";
            PrintWorker.Config.ProjectConfig.FormPW.frmHawk.AddInspectedQty(1);
            // The direct index into ht requires ht to be non-null here, even though a null check
            // comes later.
            String xml = (String)ht["inspector_result_xml"];
            String inspectorImage = "";
            if (ht.ContainsKey("inspector_image"))
            {
                inspectorImage = (String)ht["inspector_image"];
            }
            // Every result is uploaded, passes included. row_no is 1-based: index 0 is sent as 1.
            HashMap reqData = new HashMap
            {
                { "action", "uploadInspectResult" },
                { "tenantId", ProjectConfig.TENANT_ID},
                { "printWorkerId", ProjectConfig.PRINT_WORKER_ID },
                { "printerName", Job.PrinterName},
                { "taskId", this.Job.TaskID}
            };

            reqData.Add("inspector_image", inspectorImage);
            reqData.Add("inspector_result_xml", xml);
            reqData.Add("inspector_result", result);
            reqData.Add("row_no", this.currentPrintDataIndex + 1);
            string url = ProjectConfig.BradeNexSV + "/aups/api/print/pdf/uploadInspectResult";
            HashMap hm = UtilAjax.Post(url, reqData);

            // The local SQLite record in x_label is best effort: a failure is logged and the
            // result is still handled.
            try
            {
                SqliteConnection conn = UtilSqlite.GetConnection(PrintWorker.Config.ProjectConfig.DB_PrintWorker);
                SimpleEntity einspector_result = new SimpleEntity(conn, "x_label", new string[] { "id" });
                einspector_result.SetValue("task_id", this.Job.TaskID)
                .SetValue("row_no", this.currentPrintDataIndex + 1)
                .SetValue("inspector_image", inspectorImage)
                .SetValue("cdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                .Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            if (result == Inspector.InspectorResult.NormalAlert)
            {
                dialogMessageShowing = true;
                Inspector.OpenLight(1);
                Inspector.OpenLight(3);
                Inspector.CloseLight(2);
                message = "检测到标签质量问题，请解决问题后点击【确定】按钮，点击【取消】按钮可停止打印。";
                Log.Error(message);
                DialogResult res = MessageBox.Show(PrintWorker.Config.ProjectConfig.FormPW.frmHawk, message, "警告信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand);
                Inspector.CloseLight(1);
                Inspector.CloseLight(3);
                Inspector.OpenLight(2);
                // Cancel fully ends the run: the handler is detached, the timer stopped,
                // PrintStopped cleared, the listener restarted and the re-entry flag reset.
                if (res == DialogResult.Cancel)
                {
                    PrintWorker.VLabel.InspectorHawk.onReceivedInspectorData -= new PrintWorker.VLabel.InspectorHawk.ReceivedInspectorData(InspectorHawk_onReceivedInspectorData);

                    if (this.timerHawkTimeout != null)
                    {
                        this.timerHawkTimeout.Enabled = false;
                    }

                    PrintWorker.Config.ProjectConfig.PrintStopped = false;
                    PrintWorker.VLabel.InspectorHawk.Restart();
                    dialogMessageShowing = false;
                    return;
                }
                // OK only clears the flag and falls through, so the next page is printed.
                dialogMessageShowing = false;
            }
            else if (result == Inspector.InspectorResult.SequenceAlert)
            {
                dialogMessageShowing = true;
                Inspector.OpenLight(0);
                Inspector.OpenLight(3);
                Inspector.CloseLight(2);
                // The message names the duplicated item and serial number taken from ht's "name"
                // and "sn" entries.
                message = string.Format("检测到【{0}】序列号【{1}】出现重复，请解决问题后点击【确定】按钮。", ht["name"], ht["sn"]);
                Log.Error(message);
                DialogResult res = MessageBox.Show(PrintWorker.Config.ProjectConfig.FormPW.frmHawk, message, "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                Inspector.CloseLight(0);
                Inspector.CloseLight(3);
                Inspector.OpenLight(2);
                if (res == DialogResult.Cancel)
                {
                    PrintWorker.VLabel.InspectorHawk.onReceivedInspectorData -= new PrintWorker.VLabel.InspectorHawk.ReceivedInspectorData(InspectorHawk_onReceivedInspectorData);
                    if (this.timerHawkTimeout != null)
                    {
                        this.timerHawkTimeout.Enabled = false;
                    }

                    PrintWorker.Config.ProjectConfig.PrintStopped = false;
                    PrintWorker.VLabel.InspectorHawk.Restart();
                    dialogMessageShowing = false;
                    return;
                }

                // The password is checked whatever button closed the dialog. Accepted with OK,
                // printing resumes. Accepted after Cancel, the run ends as on the Cancel path.
                // Rejected, the error is shown and the dialog comes back, so leaving the loop
                // needs a password the server accepts.
                PrintWorker.PrintWorker.FormPassword dialog = new PrintWorker.PrintWorker.FormPassword();
                dialog.ShowCancelButton = true;
                while (true)
                {
                    var res1 = dialog.ShowDialog(PrintWorker.Config.ProjectConfig.FormPW);
                    String password = dialog.Password;
                    reqData = new HashMap
                        {
                            { "action", "checkPassword" },
                            { "tenantId", PrintWorker.Config.ProjectConfig.TENANT_ID },
                            { "userName", this.Job.UserPK },
                            { "password", password },
                            { "printWorkerId", PrintWorker.Config.ProjectConfig.PRINT_WORKER_ID }
                        };
                    String TC = "aups";
                    url = ProjectConfig.BradeNexSV + "/" + TC + "/api/print/pdf/checkPassword";
                    hm = UtilAjax.Post(url, reqData);
                    Log.Info("校验二级密码");
                    if (hm.GetBool("ok", false))
                    {
                        if (res1 == DialogResult.OK)
                        {
                            break;
                        }
                        else
                        {
                            PrintWorker.VLabel.InspectorHawk.onReceivedInspectorData -= new PrintWorker.VLabel.InspectorHawk.ReceivedInspectorData(InspectorHawk_onReceivedInspectorData);
                            if (this.timerHawkTimeout != null)
                            {
                                this.timerHawkTimeout.Enabled = false;
                            }

                            PrintWorker.Config.ProjectConfig.PrintStopped = false;
                            PrintWorker.VLabel.InspectorHawk.Restart();
                            dialogMessageShowing = false;
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(hm.GetString("error", ""), "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        continue;
                    }
                }
                // The re-entry flag is cleared only after the password loop, so results arriving
                // during the check are dropped.
                dialogMessageShowing = false;

            }
            Log.Info("currentPrintDataIndex=" + currentPrintDataIndex.ToString());
            // A page holds up to pageRows × pageCols records. The loop leaves the index on the
            // last record placed on the page. Example: Count = 10, index 3, a 2 × 2 grid: records
            // 4–7 are printed, the index ends at 7 and pages = 4. The next result prints 8 and 9
            // with count 2.
            if (currentPrintDataIndex < printData.Count - 1)
            {
                currentPrintDataIndex++;
                int maxpages = this.pageRows * this.pageCols;
                int start = currentPrintDataIndex;
                int count = 0;
                List<HashMap> ripeData = new System.Collections.Generic.List<HashMap>();
                for (int i = start; i < start + maxpages && i < printData.Count; i++)
                {
                    currentPrintDataIndex = i;
                    ripeData.Add(printData[i]);
                    count += 1;
                }
                Job.RipeData = ripeData;
                page = 0;
                pages = count;
                PrintData(psBlank, Job, printerName0);
                // The key values are taken from the last record on the page, because the loop left
                // the index there.
                if (ht != null)
                {
                    String data = "";
                    foreach (String key in ht.Keys)
                    {
                        if (printData[currentPrintDataIndex].ContainsKey(key))
                        {
                            data += printData[currentPrintDataIndex][key] + " ";
                        }
                    }
                    InspectorHawk.LastKeyValue = data;
                }
                // The printed count goes up by the number of records on the page, not by one.
                PrintWorker.Config.ProjectConfig.FormPW.frmHawk.AddPrintedQty(count);
                Log.Info("已打印" + (currentPrintDataIndex + 1).ToString() + "张");

                //timer超时起计时，这里是计时开始的地方
                if (this.timerHawkTimeout != null)
                {
                    this.timerHawkTimeout.Enabled = true;
                }
            }
            else if (currentPrintDataIndex == printData.Count - 1)
            {
                Log.Info("收到全部检测结果，重启监听程序");
                currentPrintDataIndex++;

                //timer超时停止计时，这个地方为正常停量
                if (this.timerHawkTimeout != null)
                {
                    this.timerHawkTimeout.Enabled = false;
                }

                PrintWorker.VLabel.InspectorHawk.onReceivedInspectorData -= new PrintWorker.VLabel.InspectorHawk.ReceivedInspectorData(InspectorHawk_onReceivedInspectorData);
                PrintWorker.Config.ProjectConfig.PrintStopped = false;
                PrintWorker.VLabel.InspectorHawk.Restart();

            }
            else
            {
                Log.Info("应该不会执行到这里来，请报告开发人员");
                currentPrintDataIndex++;

                if (this.timerHawkTimeout != null)
                {
                    this.timerHawkTimeout.Enabled = false;
                }

                PrintWorker.VLabel.InspectorHawk.onReceivedInspectorData -= new PrintWorker.VLabel.InspectorHawk.ReceivedInspectorData(InspectorHawk_onReceivedInspectorData);
                PrintWorker.Config.ProjectConfig.PrintStopped = false;
                PrintWorker.VLabel.InspectorHawk.Restart();
            }

        }

        /// <summary>
        /// Handler for the PX940 inspector. It does not restart anything; it reports through
        /// stopped, which is true on a Cancel and at the end of the data. When IS_LAND is set, the
        /// prompt goes through FormMain.Confirm instead of a message box.
        /// </summary>
        private void InspectorPX940_onReceivedInspectorData(Inspector.InspectorResult result, String labelId, Hashtable ht, out bool stopped)
        {
            stopped = false;
            String message = "";
            if (result == Inspector.InspectorResult.NormalAlert)
            {
                message = "检测到标签质量问题，请解决问题后点击【确定】按钮，点击【取消】按钮可停止打印。";
                Log.Error(message);
                DialogResult res;
                if (ProjectConfig.IS_LAND)
                {
                    res = PrintWorker.Land.LandConfig.FormMain.Confirm(message);
                }
                else
                {
                    res = MessageBox.Show(message, "警告信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand);
                }
                // On Cancel only the handler is detached and stopped is set. The index and
                // PrintStopped are left unchanged.
                if (res == DialogResult.Cancel)
                {
                    InspectorPX940.onReceivedInspectorData -= new InspectorPX940.ReceivedInspectorData(InspectorPX940_onReceivedInspectorData);
                    stopped = true;
                    return;
                }
            }
            else if (result == Inspector.InspectorResult.SequenceAlert)
            {
                message = "检测到序列号出现重复，请解决问题后点击【确定】按钮，或点击【取消】按钮停止打印。";
                Log.Error(message);
                // PrintStopped is raised before the prompt and is not cleared on the Cancel path
                // below.
                PrintWorker.Config.ProjectConfig.PrintStopped = true;
                DialogResult res;
                if (ProjectConfig.IS_LAND)
                {
                    res = PrintWorker.Land.LandConfig.FormMain.Confirm(message);
                }
                else
                {
                    res = MessageBox.Show(message, "警告信息", MessageBoxButtons.OKCancel, MessageBoxIcon.Hand);
                }
                if (res == DialogResult.Cancel)
                {
                    InspectorPX940.onReceivedInspectorData -= new InspectorPX940.ReceivedInspectorData(InspectorPX940_onReceivedInspectorData);
                    stopped = true;
                    return;
                }
            }
            Log.Info("currentPrintDataIndex=" + currentPrintDataIndex.ToString());
            // The next single record is printed exactly as in the generic Inspector handler.
            if (currentPrintDataIndex < printData.Count - 1)
            {
                currentPrintDataIndex++;
                List<HashMap> ripeData = new System.Collections.Generic.List<HashMap>();
                ripeData.Add(printData[currentPrintDataIndex]);
                Job.RipeData = ripeData;
                page = 0;
                pages = 1;
                PrintData(psBlank, Job, printerName0);
                if (ht != null)
                {
                    String data = "";
                    foreach (String key in ht.Keys)
                    {
                        if (printData[currentPrintDataIndex].ContainsKey(key))
                        {
                            data += printData[currentPrintDataIndex][key] + " ";
                        }
                    }
                    InspectorPX940.LastKeyValue = data;
                }
                Log.Info("已打印" + (currentPrintDataIndex + 1).ToString() + "张");
            }
            else if (currentPrintDataIndex == printData.Count - 1)
            {
                // This is the final result: the index moves past the end, stopped is reported and
                // the handler detaches itself.
                Log.Info("收到全部检测结果，重启监听程序");
                currentPrintDataIndex++;
                stopped = true;
                ProjectConfig.PrintStopped = false;
                InspectorPX940.onReceivedInspectorData -= new InspectorPX940.ReceivedInspectorData(InspectorPX940_onReceivedInspectorData);
            }
            else
            {
                Log.Info("应该不会执行到这里来，请报告开发人员");
                currentPrintDataIndex++;
                stopped = true;
                ProjectConfig.PrintStopped = false;
                PrintWorker.VLabel.InspectorPX940.onReceivedInspectorData -= new PrintWorker.VLabel.InspectorPX940.ReceivedInspectorData(InspectorPX940_onReceivedInspectorData);
            }
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 bytes as uppercase hex. Each byte is written without zero
        /// padding, so 0x0A gives "A" and 0xFF gives "FF"; the result is 16 to 32 characters long.
        /// </summary>
        public static string MD5Encrypt32(string password)
        {
            //实例化一个md5对像
            string phrase = password;
            string str = "";
            System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
            // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
            byte[] encryptdata = md5.ComputeHash(Encoding.UTF8.GetBytes(phrase));

            for (int i = 0; i < encryptdata.Length; i++) {
                str += encryptdata[i].ToString("X");
            }

            return str;
        }


        /// <summary>
        /// Prints one page on the job's printer with the given paper size. Its only mark is a
        /// one-pixel line drawn by Pd_PrintPage1.
        /// </summary>
        private void PrintBlank(PaperSize ps)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.DefaultPageSettings.PaperSize = ps;
            pd.DefaultPageSettings.PaperSize = ps;
            pd.PrinterSettings.PrinterName = Job.PrinterName;
            pd.PrintPage += new PrintPageEventHandler(Pd_PrintPage1);
            pd.Print();
        }

        /// <summary>
        /// Draws the line from (10,10) to (11,10) and reports that the document has no further
        /// pages.
        /// </summary>
        private void Pd_PrintPage1(object sender, PrintPageEventArgs e)
        {
            e.Graphics.DrawLine(Pens.Black, new Point(10, 10), new Point(11, 10));
            e.HasMorePages = false;
        }


        /// <summary>
        /// Holds the Job that has already been given its landscape rotation. PrintData runs once
        /// per inspection result, and without this 90 would be added each time. Example: Rotate 0
        /// becomes 90 on the first call and stays 90 on later calls for the same job.
        /// </summary>
        private object landscapeRotatedJob;

        /// <summary>
        /// Builds a PrintDocument from the job, the printer settings and ps, then chooses the
        /// paper, orientation, copies and print controller. It prints synchronously through
        /// Pd_PrintPage. It may then wait for a PDF output file to appear and post-process it.
        /// </summary>
        private void PrintData(PaperSize ps, PrintWorker.Job.JobBase job, String printerName0)
        {

            PrintDocument pd = new PrintDocument();
            pd.PrinterSettings.DefaultPageSettings.PaperSize = ps;
            pd.DefaultPageSettings.PaperSize = ps;
            pd.PrinterSettings.PrinterName = this.Job.PrinterName;
            // When the configured PrinterSettings belong to this printer, they replace the
            // settings as a whole, including the paper size set just above.
            if (PrintWorker.Config.ProjectConfig.PrinterSettings != null && Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.PrinterSettings.PrinterName))
            {
                pd.PrinterSettings = PrintWorker.Config.ProjectConfig.PrinterSettings;
            }
            // With A4 paper (or defaultPaper) on a non-PDF printer, the printer's paper is kept.
            // Otherwise the printer's own PaperSize whose width and height exactly match ps is
            // used, falling back to ps itself.
            if ((pd.PrinterSettings.DefaultPageSettings.PaperSize.PaperName.Equals("A4") || defaultPaper) && Job.PrinterName.IndexOf("PDF") < 0)
            {

            }
            else
            {
                pd.DefaultPageSettings.PaperSize = ps;
                foreach (PaperSize paperSize in pd.PrinterSettings.PaperSizes)
                {
                    if (paperSize.Width == ps.Width && paperSize.Height == ps.Height)
                    {
                        pd.DefaultPageSettings.PaperSize = paperSize;
                        pd.PrinterSettings.DefaultPageSettings.PaperSize = paperSize;
                        break;
                    }
                }
            }
            // The condition is true when IS_CLOUD, IS_LAND or LANDSCAPE_TO_ROTATE is set. In that
            // case landscape content is rotated through Job.Rotate and the page stays portrait;
            // otherwise the printer itself is asked for landscape.
            if (!(!PrintWorker.Config.ProjectConfig.IS_CLOUD && !PrintWorker.Config.ProjectConfig.IS_LAND) || PrintWorker.Config.ProjectConfig.LANDSCAPE_TO_ROTATE)
            {
                if (landscape)
                {
                    if (!ReferenceEquals(landscapeRotatedJob, Job))
                    {
                        landscapeRotatedJob = Job;
                        if (Job.Rotate == -1314159)
                        {
                            Job.Rotate = 90;
                        }
                        else
                        {
                            Job.Rotate += 90;
                        }
                    }
                    pd.DefaultPageSettings.Landscape = false;
                }
            }
            else
            {
                pd.DefaultPageSettings.Landscape = landscape;
            }
            if (Job.Templet.DisabledCopies)
            {
                Log.Info("模板禁用copies属性");
            }
            else
            {
                // Copies go to the printer only if it reports a maximum above 1. Otherwise the job
                // is printed once per call.
                Job.MaximumCopies = pd.PrinterSettings.MaximumCopies;
                if (Job.MaximumCopies > 1)
                {
                    Log.Info("打印机支持copies属性");
                    pd.PrinterSettings.Copies = (short)Job.Copies;
                }
                else
                {
                    Log.Info("打印机不支持copies属性");
                }
            }
            // Grid layouts force a single copy, overriding the copies setting chosen above.
            if (pageRows > 1 || pageCols > 1)
            {
                this.Job.MaximumCopies = 1;
                pd.PrinterSettings.Copies = (short)1;
            }
            // PDF printers, and jobs without RawData, use StandardPrintController, wrapped in a
            // status dialog unless the job is silent. The printer matched by name at 642 uses
            // FastPrintController instead.
            if (pd.PrinterSettings.PrinterName.IndexOf("PDF") >= 0 || Job.RawData == null)
            {
                if (job.FLAG_SILENCE)
                {
                    pd.PrintController = new StandardPrintController();
                }
                else
                {
                    if (pd.PrinterSettings.PrinterName.IndexOf("pdf24", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        pd.PrintController = new PrintControllerWithStatusDialog(new FastPrintController());

                    }
                    else
                    {
                        pd.PrintController = new PrintControllerWithStatusDialog(new StandardPrintController());

                    }
                }
            }
            else
            {
                if (job.FLAG_SILENCE)
                {
                    pd.PrintController = new FastPrintController();
                }
                else
                {
                    pd.PrintController = new PrintControllerWithStatusDialog(new FastPrintController());
                }
            }
            pd.DocumentName = Job.TaskName;
            pd.PrintPage += new PrintPageEventHandler(Pd_PrintPage);
            DateTime dt = DateTime.Now;
            Console.WriteLine("start Print:" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
            // Print is synchronous: Pd_PrintPage runs for every page before this call returns.
            pd.Print();
            Console.WriteLine("final Print:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
            Console.WriteLine(string.Format("Print MS:{0}", (DateTime.Now - dt).TotalMilliseconds));
            // When printing to the always-to-PDF target, the method waits for the output file,
            // polling every 200 ms up to 600 times, which is about 120 seconds. A landscape paper
            // size is rotated by -90. The file is then copied to job.Fullname; a failure here,
            // such as an existing target file, is only logged.
            if (printerName0.Equals(PrintWorker.Config.ProjectConfig.ALWAYS_PRINT_TO_PDF) && job.PrinterName.Equals("PDF24"))
            {
                try
                {
                    String fs = UtilFile.Combine(PrintWorker.Config.ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "MASO.pdf");
                    int q = 600;
                    while (!File.Exists(fs))
                    {
                        Thread.Sleep(200);
                        q -= 1;
                        if (q <= 0)
                        {
                            break;
                        }
                    }
                    if (File.Exists(fs))
                    {
                        //横向1个页旋转 
                        if (ps.Width > ps.Height)
                        {
                            UtilBradenexLabel.PdfRotate(fs, -90, false);
                        }
                        if (job.Fullname != null && !job.Fullname.Equals(fs))
                        {
                            File.Copy(fs, job.Fullname);
                        }
                    }
                }
                catch (Exception ex) {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Loads the image from file, converts it, and disposes both the loaded image and its
        /// Bitmap copy.
        /// </summary>
        private byte[] BmpToBit(String fileName, bool blackIsZero, out int width, out int height)
        {
            Image img = System.Drawing.Image.FromFile(fileName);
            Bitmap bmp = new Bitmap(img);
            byte[] arr = BmpToBit(bmp, blackIsZero, out width, out height);
            img.Dispose();
            img = null;
            bmp.Dispose();
            bmp = null;
            return arr;
        }

        private byte[] BmpToBit(Bitmap bmp, bool blackIsZero, out int width, out int height)
        {
            // Below 310 dpi the image is first reduced to 1 bpp using THRESHODING_FOR_203, which
            // must parse as a byte from 0 to 255.
            if (dpiX < 310)
            {
                Bitmap bmp2 = PrintWorker.Cloud.FormPrintPDF.ConvertTo24bppTo1bpp(bmp, byte.Parse(PrintWorker.Config.ProjectConfig.THRESHODING_FOR_203));
                bmp2.SetResolution(dpiX, dpiY);
                bmp = bmp2;
            }
            // Only exact values 90, 180 and 270 rotate the image. RotateFlip changes the bitmap in
            // place, which at 310 dpi and above is the caller's bitmap.
            if (Job.Rotate == 90)
            {
                bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
            }
            else if (Job.Rotate == 180)
            {
                bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
            }
            else if (Job.Rotate == 270)
            {
                bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
            }
            // The width is returned in bytes, with 8 pixels per byte. Example: 203 pixels gives
            // ceil(25.375) = 26 bytes, and the last byte carries 3 real pixels plus 5 padding bits
            // written as white.
            width = (int)Math.Ceiling(bmp.Width / 8.0f);
            height = bmp.Height;
            byte[] arr = new byte[width * height];
            for (int j = 0; j < bmp.Height; j++)
            {
                for (int i = 0; i < width * 8; i += 8)
                {
                    String column = "";
                    for (int k = 0; k < 8; k++)
                    {
                        if (i + k < bmp.Width)
                        {
                            Color c = bmp.GetPixel(i + k, j);
                            // Only exact white (R, G and B all 255) counts as white. Any other
                            // colour, light grey included, becomes an ink bit, and alpha is
                            // ignored.
                            if (c.R == Color.White.R && c.G == Color.White.G && c.B == Color.White.B)
                            {
                                column += blackIsZero ? "1" : "0";
                            }
                            else
                            {
                                column += blackIsZero ? "0" : "1";
                            }
                        }
                        else
                        {
                            column += blackIsZero ? "1" : "0";
                        }
                    }
                    // Bits are stored most significant first, so the leftmost pixel is the high
                    // bit. Example: with blackIsZero false, black followed by seven white pixels
                    // gives "10000000" = 0x80.
                    arr[j * width + i / 8] = Convert.ToByte(column, 2);
                }
            }
            return arr;
        }

    }

}
