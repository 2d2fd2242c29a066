/*
 * Wraps the BarTender print engine to check that it can run, fill a label's named substrings from
 * a table of rows, and then print the label, export it as a PNG, or read its variables and page
 * size. GetLabel is the single entry point for opening a label, and every public label operation
 * goes through it. It opens labels on one shared engine and first downloads labels given as http
 * or https URLs into a local cache file. Each operation opens the label, works on it and closes it
 * without saving, except GetLabelInfo, which closes with SaveChanges. BarTenderEnvReady runs the
 * environment check lazily and caches its result.
 */
using BradeNex.Framework.Entity;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using Seagull.BarTender.Print;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace PrintWorker.BarTender
{
    /// <summary>
    /// BarTender操作服务
    /// </summary>
    static class BarTenderService
    {
        /// <summary>
        /// Together these cache the environment check: Checked records that a check has run, and
        /// Ready holds its outcome, which stays false when the check threw.
        /// </summary>
        static bool barTenderEnvChecked = false;
        static bool barTenderEnvReady = false;

        public static bool BarTenderEnvReady
        {
            get
            {
                // The check runs at most once per process, so a BarTender installed or licensed
                // later is not noticed until restart.
                if (!barTenderEnvChecked)
                {
                    try
                    {
                        barTenderEnvReady = CheckBarTenderEnv();
                    }
                    catch (Exception ex)
                    {
                        // CheckBarTenderEnv catches its own exceptions, so this catch only sees
                        // failures from outside its try. The text matched here is the localized
                        // .NET message for a file or assembly that could not be loaded, which gets
                        // the extra hint that BarTender labels cannot be printed.
                        if (ex.Message.IndexOf("未能加载文件或程序集") >= 0)
                        {
                            Log.Error(ex);
                            Log.Error("初始化BarTender组件失败，不能打印BarTender标签，请检查。");
                        }
                        else
                        {
                            Log.Error(ex);
                        }
                    }
                    finally
                    {
                        // Marking the check as done in finally means a failed check is not
                        // retried, and the property keeps returning false.
                        barTenderEnvChecked = true;
                    }
                }
                return barTenderEnvReady;
            }
        }

        /// <summary>
        /// 检查BarTender运行环境
        /// </summary>
        /// <returns>
        /// 可以：返回true
        /// 不可：返回false
        /// </returns>
        public static bool CheckBarTenderEnv()
        {
            try
            {
                Log.Info("检查BarTender运行环境");
                // Constructing an Engine with true starts it. Success is taken as proof that the
                // installation and license work, so the engine is stopped again at once.
                Engine engine = new Engine(true);
                if (engine != null)
                {
                    StopEngine(engine);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            Log.Error("BarTender运行环境不具备，请检查BarTender是否安装，版本是否正确，是否有符合条件的使用授权。");
            return false;
        }

        /// <summary>
        /// 优雅地关闭引擎
        /// </summary>
        public static void StopEngine(Engine engine)
        {
            try
            {
                if (engine != null)
                {
                    // Stopping with DoNotSaveChanges closes any open documents without writing
                    // them before the engine is disposed. Any exception is only logged.
                    engine.Stop(SaveOptions.DoNotSaveChanges);
                    engine.Dispose();
                    engine = null;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// This single engine is created on the first GetLabel call and then reused by every later
        /// label operation, unlike the throwaway engine in CheckBarTenderEnv.
        /// </summary>
        static Engine mEngine;

        /// <summary>
        /// 从网址拷贝到本地，或者不拷贝
        /// </summary>
        private static LabelFormatDocument GetLabel(string labFileName)
        {
            if (mEngine == null)
            {
                mEngine = new Engine(true);
            }

            Engine engine = mEngine;

            if (labFileName.StartsWith("http://") || labFileName.StartsWith("https://"))
            {
                string labUrl = labFileName;
                string extName = UtilFile.GetExtName(labUrl);
                // The cache file name is the MD5 of the full URL plus the URL's extension, so the
                // same URL always maps to the same file in LabelImagePath.
                string fileName = UtilSecurity.MD5(labUrl) + extName;
                string labFilePath = UtilFile.Combine(ProjectConfig.LabelImagePath, fileName);

                long oldFileSize = 0;
                if (File.Exists(labFilePath))
                {
                    oldFileSize = new FileInfo(labFilePath).Length;
                }

                UrlFile urlFile = null;
                try
                {
                    // A download exception or an invalid result makes GetLabel return null instead
                    // of throwing, and callers must handle that null.
                    urlFile = UtilUrl.CacheUrlFile(labUrl, labFilePath, 60);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }
                if (urlFile == null || !urlFile.Valid)
                {
                    return null;
                }
                labFileName = labFilePath;
            }

            // Opening failures here are not caught and propagate to the caller.
            return engine.Documents.Open(labFileName);
        }

        /// <summary>
        /// 打印
        /// </summary>
        public static bool PrintLabel(Dictionary<string, object> dicRequestData)
        {
            DateTime start = DateTime.Now;
            try
            {
                EntityRequest request = new EntityRequest(dicRequestData);

                string content = request.GetString("content");
                string printerName = request.GetString("printerName");
                string jobName = request.GetString("jobName");
                // The data value is expected to be a JSON array of arrays: row 0 holds the column
                // names and each later row holds one label's values in the same column order.
                JsonElement dicData = request.GetJsonElement("data");
                int copies = request.GetInt("copies");

                // When GetLabel returns null, the property access below throws, and the catch
                // turns that into a false result.
                LabelFormatDocument label = GetLabel(content);
                label.PrintSetup.PrinterName = printerName;
                label.PrintSetup.IdenticalCopiesOfLabel = copies;

                #region 组装打印数据

                //列名#
                HashMap hm = new HashMap();
                // This maps each lowercased substring name to its real name, so request columns
                // match label names without regard to case. For example, a column "SKU" finds a
                // substring named "Sku".
                foreach (SubString sub in label.SubStrings)
                {
                    hm.Add(sub.Name.ToLower(), sub.Name);
                }
                //数据
                if (dicData.GetArrayLength() > 0)
                {
                    // The loop starts at 1 because row 0 is the header. A data array that holds
                    // only the header prints nothing.
                    for (int j = 1; j < dicData.GetArrayLength(); j++)
                    {
                        for (int i = 0; i < dicData[0].GetArrayLength(); i++)
                        {
                            string keyName = dicData[0][i].GetString().ToLower();

                            // Columns with no matching substring are skipped. A substring not
                            // named in the header keeps its value from the earlier row, or from
                            // the label file itself.
                            if (hm.Contains(keyName))
                            {
                                Seagull.BarTender.Print.SubString sub = label.SubStrings[hm.GetString(keyName, "")];
                                sub.Value = dicData[j][i].GetString();
                            }
                        }
                        // Each data row prints once, with the IdenticalCopiesOfLabel copies set
                        // above. For example, a header plus 3 rows with copies 2 sends three print
                        // calls.
                        label.Print();
                    }
                }
                #endregion

                // This close runs only when printing succeeded, and the open label is left as is
                // when an exception occurs.
                label.Close(SaveOptions.DoNotSaveChanges);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        public static byte[] GetPng(Dictionary<string, object> dicRequestData)
        {
            EntityRequest request = new EntityRequest(dicRequestData);

            string content = request.GetString("content");
            string printerName = request.GetString("printerName");
            JsonElement dicData = request.GetJsonElement("data");

            string[][] subDataNames = new string[0][];

            LabelFormatDocument label = GetLabel(content);

            #region 组装打印数据
            HashMap hm = new HashMap();
            foreach (SubString sub in label.SubStrings)
            {
                hm.Add(sub.Name.ToLower(), sub.Name);
            }

            //数据
            if (dicData.GetArrayLength() > 0)
            {
                // The fill works the same way as in PrintLabel, but the rows only overwrite values
                // one after another. The exported image therefore shows the last data row's
                // values.
                for (int j = 1; j < dicData.GetArrayLength(); j++)
                {
                    for (int i = 0; i < dicData[0].GetArrayLength(); i++)
                    {
                        string keyName = dicData[0][i].GetString().ToLower();

                        if (hm.Contains(keyName))
                        {
                            Seagull.BarTender.Print.SubString sub = label.SubStrings[hm.GetString(keyName, "")];
                            sub.Value = dicData[j][i].GetString();
                        }
                    }
                }
            }
            #endregion

            // The PNG is written next to the label file as its name plus ".png", at 300 dpi with
            // 24-bit color, and replaces any earlier export.
            label.ExportImageToFile(label.FileName + ".png", ImageType.PNG, Seagull.BarTender.Print.ColorDepth.ColorDepth24bit,
                new Resolution(ImageResolution.Resolution300), OverwriteOptions.Overwrite);

            // The exported file is read back whole into memory. The cast to int limits the read to
            // files below 2 GB.
            FileStream fs = new System.IO.FileStream(label.FileName + ".png", System.IO.FileMode.Open);
            BinaryReader tr = new BinaryReader(fs);
            long fileSize = fs.Length;
            byte[] buffer = new byte[fileSize];
            buffer = tr.ReadBytes((int)fileSize);
            tr.Close();
            fs.Close();
            label.Close(SaveOptions.DoNotSaveChanges);
            return buffer;
        }

        public static object[] GetVariables(string labelFileName)
        {
            LabelFormatDocument label = GetLabel(labelFileName);

            ArrayList subStrings = new ArrayList();
            foreach (SubString sub in label.SubStrings)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // Each entry is a one-key dictionary from the substring name to its type name, the
                // separator "____", and its current value. For example, a text substring "Sku"
                // holding "A1" gives "<type>____A1".
                dic.Add(sub.Name, sub.Type.ToString() + "____" + sub.Value);
                subStrings.Add(dic);
            }

            label.Close(SaveOptions.DoNotSaveChanges);

            return subStrings.ToArray();
        }

        public static Hashtable GetLabelInfo(string labelFileName)
        {
            LabelFormatDocument label = GetLabel(labelFileName);

            ArrayList subStrings = new ArrayList();

            // Width and height are the label's PageSetup sizes multiplied by 1000. Orientation is
            // 1 for Landscape and 2 for every other value.
            Hashtable hs = new Hashtable
            {
                { "width", label.PageSetup.LabelWidth * 1000 },
                { "height", label.PageSetup.LabelHeight * 1000 },
                //1 横向，2 纵向
                { "orientation", label.PageSetup.Orientation == Orientation.Landscape ? 1 : 2 }
            };

            label.Close(SaveOptions.SaveChanges);

            return hs;
        }

        /// <summary>
        /// PDF打印
        /// </summary>
        public static bool PrintPDF(Dictionary<string, object> dicRequestData)
        {
            return true;
        }
    }
}
