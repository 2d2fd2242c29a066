/*
 * Drives a COM label designer application to open label files, fill their free variables, and
 * preview, print and describe them. One application and one open document are kept in static
 * fields. Every label call goes through GetLabel, which closes the previous document before
 * opening the requested one, so the methods work on one label at a time. Request data is a JSON
 * table whose first row lists variable names and whose later rows each hold one label's values.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using LabelManager2;
using PrintWorker.Config;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace PrintWorker.LabelSoftware
{
    /// <summary>
    /// LPPX2 CommonSide标签打印机服务
    /// </summary>
    class CSPrintService
    {
        /// <summary>
        /// These are created once by init and then reused. m_activeDocument is the label opened by
        /// the latest GetLabel.
        /// </summary>
        private static Lppx2Manager m_lppx2Manager;
        private static LabelManager2.Application m_csApp;
        private static LabelManager2.Document m_activeDocument;
        public static void init()
        {
            // The application is created only on the first call; later calls reuse it.
            if (m_csApp == null)
            {
                m_lppx2Manager = new Lppx2Manager();
                m_csApp = m_lppx2Manager.GetApplication();
                m_csApp.PreloadUI();
            }
        }
        private static bool GetLabel(string labFileName)
        {
            try
            {
               init();
                //Close the current document if any.
                CloseLabel();
                
                if (m_csApp != null)
                {

                    LabelManager2.Documents docs = m_csApp.Documents;

                    // Remote label files are cached under LabelImagePath with a name made from the
                    // MD5 of the URL plus its extension, so the same URL always maps to the same
                    // local file.
                    if (labFileName.StartsWith("http://") || labFileName.StartsWith("https://"))
                    {
                        string url = labFileName;
                        string extName = UtilFile.GetExtName(url);
                        string localName = UtilSecurity.MD5(url) + extName;
                        string localPath = UtilFile.Combine(ProjectConfig.LabelImagePath, localName);
                        long localFileLen = 0;
                        if (System.IO.File.Exists(localPath))
                        {
                            localFileLen = new System.IO.FileInfo(localPath).Length;
                        }

                        UrlFile urlFile = null;
                        try
                        {
                            // Download errors are logged and then handled the same way as an
                            // invalid download.
                            urlFile = UtilUrl.CacheUrlFile(url, localPath, 60);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        // A failed or invalid download makes GetLabel return false instead of
                        // opening the file.
                        if (urlFile == null || !urlFile.Valid)
                        {
                            return false;
                        }

                        labFileName = localPath;
                    }

                    // open the label
                    m_activeDocument = docs.Open(labFileName, false);
                    // The Documents collection is a COM reference fetched for this call and
                    // released once the document is open.
                    Release(docs);
                    return true;
                }


            }
            catch (Exception e)
            {
                //it seems, if there are any errors in the Open method, the activeDocument holds a document, to intialized from the last opening time. 
                // so catch expression to uninitialize active document. 
                if (m_activeDocument != null)
                {
                    Release(m_activeDocument);
                    m_activeDocument = null;
                }
                Debug.Assert(false, e.Message);
            }
            return false;
        }
        /// <summary>
        /// 释放COM对象（托管对象无需释放）
        /// </summary>
        private static void Release(object o)
        {
            // Only COM objects are released; passing a managed object does nothing.
            if (Marshal.IsComObject(o)) Marshal.ReleaseComObject(o);
        }
        /// <summary>
        /// Closes the open document and releases its COM reference, leaving m_activeDocument null
        /// so the next open starts from nothing.
        /// </summary>
        private static void CloseLabel()
        {
            if (m_activeDocument != null)
            {
                m_activeDocument.Close(false);

                if (m_activeDocument != null)
                {
                    Release(m_activeDocument);
                    m_activeDocument = null;
                }
            }
        }
        /// <summary>
        /// 获取标签预览图片
        /// </summary>
        /// <returns></returns>
        public static byte[] GetPng(Dictionary<string, object> dicRequestData)
        {
            EntityRequest request = new EntityRequest(dicRequestData);
            // content holds the label file path or an http/https URL, since GetLabel accepts both.
            string strLabName = request.GetString("content", "");
            string strPrinterName = request.GetString("printerName", "");
            System.Text.Json.JsonElement json_strData = request.GetJsonElement("data");
            string[][] array_a_data = new string[0][];
            bool bSuccess = GetLabel(strLabName);
            if (!bSuccess)
                return null;

            HashMap hmFreeVariableNames = new HashMap();
            // The COM collection is 1-based. Names are keyed in lower case so header names match
            // regardless of case, and the map returns the name as the label spells it.
            for (int i = 1; i <= m_activeDocument.Variables.FreeVariables.Count; i++)
            {
                Free freeVariable = m_activeDocument.Variables.FreeVariables.Item(i);
                hmFreeVariableNames.Add(freeVariable.Name.ToLower(), freeVariable.Name);
                Release(freeVariable);
            }
            if (json_strData.GetArrayLength() > 0)
            {
                // Row 0 is the header, and each later row overwrites the same variables, so the
                // preview shows the last row. For example, [["Name","Qty"],["A","1"],["B","2"]]
                // previews Name=B, Qty=2. Header names the label lacks are skipped.
                for (int q = 1; q < json_strData.GetArrayLength(); q++)
                {
                    for (int j = 0; j < json_strData[0].GetArrayLength(); j++)
                    {
                        string strVariableName = json_strData[0][j].GetString().ToLower();
                        if (hmFreeVariableNames.Contains(strVariableName))
                        {
                            Variable variable = m_activeDocument.Variables.Item(hmFreeVariableNames.GetString(strVariableName, ""));
                            variable.Value = json_strData[q][j].GetString();
                        }
                    }

                }
            }

            // Only an Array result is treated as image bytes. It is decoded and re-encoded as PNG;
            // any other result gives null.
            object result =  m_activeDocument.GetPreview(true, true, 600);
            if (result is Array)
            {
                byte[] result2 = (byte[])result;
                Bitmap b = new Bitmap(new MemoryStream(result2));

                MemoryStream outStream = new MemoryStream();
                b.Save(outStream, ImageFormat.Png);
                byte[] bytes = outStream.ToArray();
                return bytes;
            }
            else
                return null;
        }
        /// <summary>
        /// 进行标签打印
        /// </summary>
        /// <param name="dicRequestData"></param>
        /// <returns>是否成功</returns>
        public static bool PrintLabel(Dictionary<string, object> dicRequestData)
        {
            DateTime tLastUpdate = DateTime.Now;
            try
            {
                EntityRequest request = new EntityRequest(dicRequestData);
                string strLabName = request.GetString("content", "");
                string strPrinterName = request.GetString("printerName", "");
                string strJobName = request.GetString("jobName", "");
                System.Text.Json.JsonElement json_strData = request.GetJsonElement("data");
                int copies = request.GetInt("copies", 0);
                bool bSuccess = GetLabel(strLabName);

                strJobName = m_activeDocument.PrintName;

                // The printer is switched only when the label's current printer differs from the
                // requested one.
                if(m_activeDocument.Printer.Name != strPrinterName)
                {
                    m_activeDocument.Printer.SwitchTo(strPrinterName, "", false);
                }
                HashMap hmFreeVariableNames = new HashMap();
                for (int i = 1; i <= m_activeDocument.Variables.FreeVariables.Count; i++)
                {
                    Free freeVariable = m_activeDocument.Variables.FreeVariables.Item(i);
                    hmFreeVariableNames.Add(freeVariable.Name.ToLower(), freeVariable.Name);
                    Release(freeVariable);
                }
                if (json_strData.GetArrayLength() > 0)
                {
                    // Each data row sets the variables and then prints once with the requested
                    // copies. copies defaults to 0 when the request has none.
                    for (int q = 1; q < json_strData.GetArrayLength(); q++)
                    {
                        for (int j = 0; j < json_strData[0].GetArrayLength(); j++)
                        {

                            string strVariableName = json_strData[0][j].GetString().ToLower();
                            if (hmFreeVariableNames.Contains(strVariableName))
                            {
                                Variable variable = m_activeDocument.Variables.Item(hmFreeVariableNames.GetString(strVariableName, ""));
                                variable.Value = json_strData[q][j].GetString();
                            }

                        }
                        m_activeDocument.PrintLabel(1, copies, 1, 1, 0, "");

                    }
                    // Called once after all rows, including when the data holds only the header
                    // row and nothing was printed.
                    m_activeDocument.FormFeed();

                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception while opening, filling or printing is logged and reported as false
                // instead of being thrown.
                Log.Error(e);
                return false;
            }
        }
        /// <summary>
        /// 获取标签需要的参数
        /// </summary>
        /// <param name="labelFileName"></param>
        /// <returns></returns>
        public static object[] GetVariables(string labelFileName)
        {
            ArrayList dicList = new ArrayList();
            bool bSuccess = GetLabel(labelFileName);
            // A failed open becomes an exception that carries the file name.
            if (!bSuccess)
                throw new Exception("打开标签文件失败：" + labelFileName);
            HashMap hmFreeVariableNames = new HashMap();
            for (int i = 1; i <= m_activeDocument.Variables.FreeVariables.Count; i++)
            {
                Free freeVariable = m_activeDocument.Variables.FreeVariables.Item(i);
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Each entry is a one-key dictionary mapping the variable name to its base type
                // and current value, joined by four underscores.
                dic.Add(freeVariable.Name, freeVariable.BaseType.ToString() + "____" + freeVariable.Value);
                dicList.Add(dic);
                Release(freeVariable);
            }
            return dicList.ToArray();
        }
        /// <summary>
        /// 获取标签相关信息
        /// </summary>
        /// <returns></returns>
        public static Hashtable GetLabelInfo(string labelFileName)
        {
            bool bSuccess = GetLabel(labelFileName);
            if (!bSuccess)
                throw new Exception("打开标签文件失败：" + labelFileName);

            ArrayList varList = new ArrayList();
            Hashtable hashLabelSettings = new Hashtable()
                   {
                       { "width", m_activeDocument.Format.LabelWidth*10 },
                       { "height", m_activeDocument.Format.LabelHeight*10 },
                       { "orientation", m_activeDocument.Format.Portrait?1:2 },
                   };
            return hashLabelSettings;
        }

        public static bool PrintPDF(Dictionary<string, object> dicRequestData)
        {
            return true;
        }
    }
}
