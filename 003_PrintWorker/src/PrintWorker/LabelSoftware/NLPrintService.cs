/*
 * Uses the NiceLabel SDK print engine to open label files, fill their variables from a request,
 * and preview, print, describe or export them to PDF. Every public method opens its label through
 * GetLabel, which first makes sure the SDK files path and engine are set up. Request data uses the
 * same table layout as the CS service: row 0 names the variables, each later row holds one label's
 * values, and names match label variables regardless of case.
 */
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using NiceLabel.SDK;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PrintWorker.Config;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace PrintWorker.LabelSoftware
{
    /// <summary>
    /// NiceLabel标签打印机服务
    /// </summary>
    class NLPrintService
    {
       
        private static ILabel GetLabel(string labelFileName)
        {
            ILabel label;
            try
            {
                
                // When the SDK's default files folder does not exist, the path is read from
                // nicelabel_sdk_path in config\config.ini under the application path.
                string path = NiceLabel.SDK.PrintEngineFactory.SDKFilesPath;
                if (!Directory.Exists(path))
                {
                    IniFile file = IniFile.GetIniFile(ProjectConfig.AppPath + "\\config\\config.ini");
                    path = file.getValue("nicelabel_sdk_path");
                    NiceLabel.SDK.PrintEngineFactory.SDKFilesPath = path;
                }
                Log.Info("NiceLabel标签文件路径：" + labelFileName);

                // Initialize the API, if not already initialized.
                if (!NiceLabel.SDK.PrintEngineFactory.PrintEngine.Initialized)
                {
                    NiceLabel.SDK.PrintEngineFactory.PrintEngine.Initialize();
                }
            }
            catch (SDKException eSDK)
            {
                // Error occured, log the cause.
                Log.Error("Initialization of the SDK failed." + Environment.NewLine + Environment.NewLine + eSDK.ToString());
            }
            // This is reached even when initialization threw and was only logged. Any error from
            // opening the label propagates to the caller.
            label = NiceLabel.SDK.PrintEngineFactory.PrintEngine.OpenLabel(labelFileName);
            return label;
        }
        /// <summary>
        /// 获取标签预览图片
        /// </summary>
        /// <returns></returns>
        public static byte[] GetPng(Dictionary<string, object> dicRequestData,int index=1)
        {
            EntityRequest request = new EntityRequest(dicRequestData);
            string strLabName = request.GetString("content", "");
            string strPrinterName = request.GetString("printerName", "");
            System.Text.Json.JsonElement json_strData = request.GetJsonElement("data");
            string[][] array_a_data = new string[0][];
            ILabel label = GetLabel(strLabName);
            
            HashMap hmFreeVariableNames = new HashMap();
            foreach (NiceLabel.SDK.IVariable freeVariable in label.Variables)
            {
                hmFreeVariableNames.Add(freeVariable.Name.ToLower(), freeVariable.Name);
            }
            if (json_strData.GetArrayLength() > 0)
            {
                // Only row index is applied: the loop starts there and breaks once past it. With
                // the default index of 1 the first data row is used. An index at or beyond the row
                // count sets nothing, and the preview keeps the label's own values.
                for (int q = index; q < json_strData.GetArrayLength(); q++)
                {
                    if (q > index)
                        break;
                    for (int j = 0; j < json_strData[0].GetArrayLength(); j++)
                    {
                        string strVariableName = json_strData[0][j].GetString().ToLower();
                        if (hmFreeVariableNames.Contains(strVariableName))
                        {
                            // The variable is looked up by the label's own spelling of the name,
                            // taken from the map.
                            NiceLabel.SDK.IVariable variable = label.Variables[hmFreeVariableNames.GetString(strVariableName, "")];
                            variable.SetValue(json_strData[q][j].GetString());

                        }
                    }

                }
            }

            ILabelPreviewSettings pset = new LabelPreviewSettings();
            pset.PreviewToFile = false;
            pset.ImageFormat = "PNG";
            // Converts the label size, divided by 1000 and read as millimetres, to pixels at 300
            // per inch. For example, 50000 → 50 mm → 50 × 300 / 25.4 ≈ 590.55, truncated to 590.
            pset.Width = (int)(label.LabelSettings.Width / 1000 * 300 / 25.4f);
            pset.Height = (int)(label.LabelSettings.Height / 1000 * 300 / 25.4f);
            pset.Destination = "preview.png";
            pset.FormatPreviewSide = FormatPreviewSide.FrontSide;
            object preview = label.GetLabelPreview(pset);
            // Only a byte array result is returned; a string or any other result gives null.
            if (preview is byte[])
            {
                return (byte[])preview;
            }
            else if (preview is string)
            {
                return null;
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
                NiceLabel.SDK.ILabel label = GetLabel(strLabName);
                label.PrintSettings.JobName = strJobName;
                label.PrintSettings.PrinterName = strPrinterName;
                // Each SessionPrint below prints this many identical copies. copies defaults to 0
                // when the request has none.
                label.PrintSettings.IdenticalCopies = copies;
                // Opens one print session for all rows. Each data row is sent with SessionPrint,
                // and the session is closed after the loop.
                ISessionPrintRequest print =label.StartSessionPrint();
                HashMap hmFreeVariableNames = new HashMap();
                foreach (NiceLabel.SDK.IVariable freeVariable in label.Variables)
                {
                    hmFreeVariableNames.Add(freeVariable.Name.ToLower(), freeVariable.Name);
                }
                if (json_strData.GetArrayLength() > 0)
                {
                    for (int q = 1; q < json_strData.GetArrayLength(); q++)
                    {
                        for (int j = 0; j < json_strData[0].GetArrayLength(); j++)
                        {
                            string strVariableName = json_strData[0][j].GetString().ToLower();
                            if (hmFreeVariableNames.Contains(strVariableName))
                            {
                                NiceLabel.SDK.IVariable variable = label.Variables[hmFreeVariableNames.GetString(strVariableName, "")];
                                variable.SetValue(json_strData[q][j].GetString());

                            }
                        }
                        
                        label.SessionPrint(1, print);
                    }
                }
                // Also reached when the data has no value rows, which closes a session that
                // printed nothing.
                label.EndSessionPrint(print);
                return true;
            }
            catch (Exception e)
            {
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
            NiceLabel.SDK.ILabel label = GetLabel(labelFileName);
            ArrayList dicList = new ArrayList();
            foreach (NiceLabel.SDK.IVariable freeVariable in label.Variables)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                string value = "";
                try
                {
                    // A variable whose current value can't be read is logged and listed with an
                    // empty value, so one bad variable does not fail the whole list.
                    value = freeVariable.CurrentValue;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                // Same entry format as the CS service: name mapped to type and value joined by
                // four underscores.
                dic.Add(freeVariable.Name, freeVariable.VariableType.ToString() + "____" + value);
                dicList.Add(dic);
            }
            return dicList.ToArray();
        }
        /// <summary>
        /// 获取标签相关信息
        /// </summary>
        /// <returns></returns>
        public static Hashtable GetLabelInfo(string labelFileName)
        {
            NiceLabel.SDK.ILabel label = GetLabel(labelFileName);
            ArrayList varList = new ArrayList();
            // Unlike the CS service, width, height and orientation are returned as the SDK reports
            // them, without scaling.
            Hashtable hashLabelSettings = new Hashtable()
                   {
                       { "width", label.LabelSettings.Width },
                       { "height", label.LabelSettings.Height },
                       { "orientation", label.LabelSettings.Orientation },
                   };
            return hashLabelSettings;
        }


        public static byte[] PrintPDF(Dictionary<string, object> dicRequestData)
        {
            PdfDocument pdf = new PdfDocument();
            EntityRequest request = new EntityRequest(dicRequestData);
            string strLabName = request.GetString("content", "");
            string strPrinterName = request.GetString("printerName", "");
            System.Text.Json.JsonElement json_strData = request.GetJsonElement("data");
            string[][] array_a_data = new string[0][];
            ILabel label = GetLabel(strLabName);

            HashMap hmFreeVariableNames = new HashMap();
            foreach (NiceLabel.SDK.IVariable freeVariable in label.Variables)
            {
                hmFreeVariableNames.Add(freeVariable.Name.ToLower(), freeVariable.Name);
            }
            if (json_strData.GetArrayLength() > 0)
            {
                // Builds one PDF page per data row. The row's values are set, a preview is
                // rendered, and the image is drawn over the whole page.
                for (int q = 1; q < json_strData.GetArrayLength(); q++)
                {
                    for (int j = 0; j < json_strData[0].GetArrayLength(); j++)
                    {
                        string strVariableName = json_strData[0][j].GetString().ToLower();
                        if (hmFreeVariableNames.Contains(strVariableName))
                        {
                            NiceLabel.SDK.IVariable variable = label.Variables[hmFreeVariableNames.GetString(strVariableName, "")];
                            variable.SetValue(json_strData[q][j].GetString());

                        }
                    }
                    ILabelPreviewSettings pset = new LabelPreviewSettings();
                    // Render resolution per inch. A missing or zero point value falls back to 300.
                    float point = request.GetFloat("point", 0);
                    if (point == 0)
                    {
                        point = 300f;
                    }
                    pset.PreviewToFile = false;
                    pset.ImageFormat = "PNG";
                    // Same size conversion as GetPng, but at point pixels per inch.
                    pset.Width = (int)(label.LabelSettings.Width / 1000 * point / 25.4f);
                    pset.Height = (int)(label.LabelSettings.Height / 1000 * point / 25.4f);
                    pset.Destination = "preview.png";
                    pset.FormatPreviewSide = FormatPreviewSide.FrontSide;
                    object preview = label.GetLabelPreview(pset);
                    // Rows whose preview is not a byte array add no page.
                    if (preview is byte[])
                    {
                        byte[] imagebyte = (byte[])preview;
                        MemoryStream outStream = new MemoryStream(imagebyte);

                        PdfPage page1 = pdf.Pages.Add();

                        // Page size uses 72 PDF points per inch, so a width of 50000 gives 50 × 72
                        // / 25.4 ≈ 141.7 points whatever the render resolution. The
                        // higher-resolution image is scaled down to fit the page.
                        page1.Width = (XUnit)(double)(label.LabelSettings.Width / 1000 * 72 / 25.4f);
                        page1.Height = (XUnit)(double)(label.LabelSettings.Height / 1000 * 72 / 25.4f);
                        page1.Rotate = 0;

                        XGraphics gfx1 = XGraphics.FromPdfPage(page1);


                        XImage image = XImage.FromStream(outStream);
                        
                        gfx1.DrawImage(image, new XRect(0, 0, (double)(label.LabelSettings.Width / 1000 * 72 / 25.4f), (double)(label.LabelSettings.Height / 1000 * 72 / 25.4f)));
                    }
                }
                
            }
            MemoryStream outStream2 = new MemoryStream();
            pdf.Save(outStream2);
            // The finished PDF is also written to VALDALIO.pdf in the configured desktop image
            // folder, replacing any earlier file, and its bytes are returned.
            string dest = UtilFile.Combine(ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "VALDALIO.pdf");
            File.WriteAllBytes(dest, outStream2.ToArray());
            return outStream2.ToArray();
        }
    }
}
