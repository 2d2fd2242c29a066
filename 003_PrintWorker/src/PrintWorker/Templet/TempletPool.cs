/*
 * Resolves a print request to a label template object and keeps resolved templates in a
 * process-wide dictionary keyed by template key. GetTemplet picks the template type, defaulting to
 * BarTender or DLabel, and derives the key from code and mdate. When the key is empty, it builds a
 * one-off template straight from the request. Otherwise it looks in order at the memory pool, a
 * local .elb/.alb file, a single row of the SQLite label table, and finally the request content or
 * the remote server. New templates from those later sources are saved and then pooled through
 * AddTemplet. All dictionary access goes through lockdicET. RemoveTemplet also drops the key from
 * the raw and printer monitor factories.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.Data.Sqlite;
using BradeNex.Framework.Data;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using BradeNex.Framework.Ex;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Http;

namespace PrintWorker.Templet
{
    //缓存所有模板对象
    public static class TempletPool
    {
        /// <summary>
        /// This lock guards every read and write of dicET, because Dictionary does not support
        /// concurrent changes.
        /// </summary>
        private static readonly Object lockdicET = new Object();
        private static readonly Dictionary<string, TempletBase> dicET = new Dictionary<string, TempletBase>();

        // 获取模板
        public static TempletBase GetTemplet(EntityRequest entityReq)
        {
            bool isFile = false; //调试用的本地模板文件
            // A tenant id that parses to 0, such as a missing one, falls back to the configured
            // default tenant.
            int tenantId = UtilAjax.ParseTenantId(entityReq.GetString("tenantId", ""));
            if (tenantId == 0) tenantId = ProjectConfig.TENANT_ID;

            string labelKey, sql, fullname;
            string code = entityReq.GetString("code", "");
            string mdate = entityReq.GetString("mdate", "");
            labelKey = TempletBase.GetLabelKey(code, mdate);
            // For a code ending in .elb or .alb that names an existing file, this returns its path
            // and sets isFile. Otherwise it returns an empty string.
            fullname = GetFullnameByCode(code, out isFile);

            string type = entityReq.GetString("type", "");
            // An empty server parameter falls back to the configured server address plus "/aups".
            string server = UtilString.ValueOr(entityReq.GetString("server", ""),
                    ProjectConfig.BradeNexSV + "/aups");
            string diskBtw = "", urlBtw = "";
            string content = "";
            // With no explicit type, a request that carries urlBtw or diskBtw is treated as
            // BarTender, and every other request as DLabel.
            if (UtilString.IsEmpty(type))
            {
                if (UtilString.NotEmpty(entityReq.GetString("urlBtw", ""))
                    || UtilString.NotEmpty(entityReq.GetString("diskBtw", "")))
                {
                    type = "BarTender";
                }
                else
                {
                    type = "DLabel";
                }
            }
            // For a local file, the code becomes the resolved path and the key is rebuilt without
            // mdate. The cache entry therefore depends only on the file path.
            if (isFile)
            {
                code = fullname;
                labelKey = TempletBase.GetLabelKey(code, "");
            }
            // An empty key means the template cannot be pooled. Each call in this branch builds a
            // fresh object from the request that is neither saved nor added to dicET.
            if (UtilString.IsEmpty(labelKey))
            {
                if (UtilString.Equals(type, "BarTender"))
                {
                    TempletBT templetBT = new TempletBT("");
                    diskBtw = entityReq.GetString("diskBtw", "");
                    // A disk path takes priority over a URL. Only the URL route downloads files,
                    // and a request with neither throws.
                    if (UtilString.NotEmpty(diskBtw))
                    {
                        templetBT.DiskBtw = diskBtw;
                        templetBT.DiskCsv = entityReq.GetString("diskCsv", "");
                    }
                    else
                    {
                        urlBtw = entityReq.GetString("urlBtw", "");
                        if (UtilString.NotEmpty(urlBtw))
                        {
                            templetBT.UrlBtw = urlBtw;
                            templetBT.UrlCsv = entityReq.GetString("urlCsv", "");
                            templetBT.Download();
                        }
                        else
                        {
                            throw new CommonException("缺少必要的模板参数，获取模板失败。");
                        }
                    }
                    templetBT.Summary = entityReq.GetString("summary", "");
                    return templetBT;
                }
                else if (UtilString.Equals(type, "ALabel"))
                {
                    TempletDLabel templetDLabelA = new TempletDLabel(labelKey)
                    {
                        Code = entityReq.GetString("code", ""),
                        Content = entityReq.GetString("content", ""),
                        OutputTemplet = entityReq.GetString("outputTemplet", ""),
                        DetectTemplet = entityReq.GetString("detectTemplet", "")
                    };
                    if (UtilString.IsEmpty(templetDLabelA.Content))
                    {
                        throw new CommonException("缺少模板内容参数，缓存模板失败。");
                    }
                    return templetDLabelA;
                }
                else if (UtilString.Equals(type, "VLabel"))
                {
                    TempletVLabel templetVLabelA = new TempletVLabel(labelKey)
                    {
                        Code = entityReq.GetString("code", ""),
                        Content = entityReq.GetString("content", ""),
                        ImageBaseUrl = entityReq.GetString("imageBaseUrl", ""),
                        OutputTemplet = entityReq.GetString("outputTemplet", ""),
                        DetectTemplet = entityReq.GetString("detectTemplet", "")
                    };
                    if (UtilString.IsEmpty(templetVLabelA.Content))
                    {
                        throw new CommonException("缺少模板内容参数，缓存模板失败。");
                    }
                    return templetVLabelA;
                }
                else
                {
                    // This branch handles DLabel and any unrecognized type name alike, treating
                    // both as a DLabel.
                    TempletDLabel templetDLabel = new TempletDLabel(labelKey)
                    {
                        Code = entityReq.GetString("code", ""),
                        Content = entityReq.GetString("content", ""),
                        OutputTemplet = entityReq.GetString("outputTemplet", ""),
                        DetectTemplet = entityReq.GetString("detectTemplet", "")
                    };
                    if (UtilString.IsEmpty(templetDLabel.Content))
                    {
                        throw new CommonException("缺少模板内容参数，缓存模板失败。");
                    }
                    return templetDLabel;
                }
            }
            else if (TryGetCached(labelKey, out TempletBase cached)) //先内存
            {
                return cached;
            }
            else if (isFile) //其次本地文件（最主要是本地调试用）
            {
                // Local file templates are always built as VLabel, and the whole file is read as
                // UTF-8 text.
                content = File.ReadAllText(fullname, Encoding.UTF8);
                TempletVLabel templetVLabelA = new TempletVLabel(labelKey)
                {
                    Type = type,
                    Code = code,
                    MDate = "",
                    Content = content
                };
                return AddTemplet(templetVLabelA);
            }
            else //其次本地sqlite
            {
                SqliteConnection conn = UtilSqlite.GetConnection(ProjectConfig.DB_PrintWorker);
                // Single quotes in the key are doubled so that the key stays inside the SQL string
                // literal.
                sql = @"SELECT * FROM label WHERE pk = '" + labelKey.Replace("'", "''") + "'";
                DataTable labelData = UtilSqlite.GetDataTable(conn, sql);

                // Only exactly one matching row counts as stored. Zero or several rows fall
                // through to the create branch below.
                if (labelData.Rows.Count == 1)
                {
                    // A non-empty type stored in the row overrides the request's type.
                    type = UtilString.ValueOr(labelData.Rows[0]["type"].ToString(), type);
                    //DLabel
                    if (UtilString.Equals(type, "DLabel"))
                    {
                        TempletDLabel templetDLabel = new TempletDLabel(labelKey)
                        {
                            Code = labelData.Rows[0]["code"].ToString(),
                            MDate = labelData.Rows[0]["mdate"].ToString(),
                            PaperWidth = Convert.ToSingle(labelData.Rows[0]["paper_width"]),
                            PaperHeight = Convert.ToSingle(labelData.Rows[0]["paper_height"]),
                            LabelWidth = Convert.ToSingle(labelData.Rows[0]["label_width"]),
                            LabelHeight = Convert.ToSingle(labelData.Rows[0]["label_height"]),
                            Content = labelData.Rows[0]["content"].ToString(),
                            OutputTemplet = labelData.Rows[0]["output_templet"].ToString(),
                            DetectTemplet = labelData.Rows[0]["detect_templet"].ToString(),
                            Summary = labelData.Rows[0]["summary"].ToString()
                        };
                        return AddTemplet(templetDLabel);
                    }
                    else if (UtilString.Equals(type, "ALabel"))
                    {
                        TempletDLabel templetDLabelA = new TempletDLabel(labelKey)
                        {
                            Code = labelData.Rows[0]["code"].ToString(),
                            MDate = labelData.Rows[0]["mdate"].ToString(),
                            PaperWidth = Convert.ToSingle(labelData.Rows[0]["paper_width"]),
                            PaperHeight = Convert.ToSingle(labelData.Rows[0]["paper_height"]),
                            LabelWidth = Convert.ToSingle(labelData.Rows[0]["label_width"]),
                            LabelHeight = Convert.ToSingle(labelData.Rows[0]["label_height"]),
                            Content = labelData.Rows[0]["content"].ToString(),
                            OutputTemplet = labelData.Rows[0]["output_templet"].ToString(),
                            DetectTemplet = labelData.Rows[0]["detect_templet"].ToString(),
                            Summary = labelData.Rows[0]["summary"].ToString()
                        };
                        return AddTemplet(templetDLabelA);
                    }
                    else if (UtilString.Equals(type, "VLabel"))
                    {
                        TempletVLabel templetVLabelA = new TempletVLabel(labelKey)
                        {
                            Code = labelData.Rows[0]["code"].ToString(),
                            MDate = labelData.Rows[0]["mdate"].ToString(),
                            PaperWidth = Convert.ToSingle(labelData.Rows[0]["paper_width"]),
                            PaperHeight = Convert.ToSingle(labelData.Rows[0]["paper_height"]),
                            LabelWidth = Convert.ToSingle(labelData.Rows[0]["label_width"]),
                            LabelHeight = Convert.ToSingle(labelData.Rows[0]["label_height"]),
                            Content = labelData.Rows[0]["content"].ToString(),
                            OutputTemplet = labelData.Rows[0]["output_templet"].ToString(),
                            DetectTemplet = labelData.Rows[0]["detect_templet"].ToString(),
                            Summary = labelData.Rows[0]["summary"].ToString()
                        };
                        return AddTemplet(templetVLabelA);
                    }
                    else if (UtilString.Equals(type, "BarTender"))
                    {
                        TempletBT templetBT = new TempletBT(labelKey)
                        {
                            Code = labelData.Rows[0]["code"].ToString(),
                            MDate = labelData.Rows[0]["mdate"].ToString(),
                            PaperWidth = Convert.ToSingle(labelData.Rows[0]["paper_width"]),
                            PaperHeight = Convert.ToSingle(labelData.Rows[0]["paper_height"]),
                            LabelWidth = Convert.ToSingle(labelData.Rows[0]["label_width"]),
                            LabelHeight = Convert.ToSingle(labelData.Rows[0]["label_height"]),
                            DiskBtw = labelData.Rows[0]["disk_btw"].ToString(),
                            DiskCsv = labelData.Rows[0]["disk_csv"].ToString(),
                            UrlBtw = labelData.Rows[0]["url_btw"].ToString(),
                            UrlCsv = labelData.Rows[0]["url_csv"].ToString(),
                            Summary = labelData.Rows[0]["summary"].ToString()
                        };
                        // Stored BarTender templates call Download before they enter the pool.
                        templetBT.Download();
                        return AddTemplet(templetBT);
                    }
                    else
                    {
                        // A stored type outside the four known names is rejected.
                        throw new UnexpectedException();
                    }
                }
                //创建
                else
                {
                    if (UtilString.Equals(type, "DLabel")) /// templetDLabel创建
                    {
                        content = entityReq.GetString("content", "");

                        // Content supplied in the request wins over the server. A request with
                        // neither content nor a usable server and positive tenant fails.
                        if (UtilString.NotEmpty(content))
                        {
                            TempletDLabel templetDLabel = new TempletDLabel(labelKey)
                            {
                                Code = entityReq.GetString("code", ""),
                                MDate = entityReq.GetString("mdate", ""),
                                Content = entityReq.GetString("content", ""),
                                OutputTemplet = entityReq.GetString("outputTemplet", ""),
                                DetectTemplet = entityReq.GetString("detectTemplet", "")
                            };
                            // Save runs before pooling. If another thread pooled the same key
                            // first, the saved object is discarded and the pooled one is returned.
                            templetDLabel.Save();
                            return AddTemplet(templetDLabel);
                        }
                        else if (UtilString.NotEmpty(server) && tenantId > 0)
                        {
                            // The server reply is used as-is, and missing fields become empty
                            // strings.
                            HashMap hs = GetTempletFromServer(server, tenantId, code, mdate);
                            TempletDLabel templetDLabel = new TempletDLabel(labelKey)
                            {
                                Code = hs.GetString("code", ""),
                                MDate = hs.GetString("mdate", ""),
                                Content = hs.GetString("content", ""),
                                OutputTemplet = hs.GetString("outputTemplet", ""),
                                DetectTemplet = hs.GetString("detectTemplet", "")
                            };
                            templetDLabel.Save();
                            return AddTemplet(templetDLabel);
                        }
                        else
                        {
                            throw new CommonException("缺少模板内容参数，缓存模板失败。");
                        }
                    }
                    else if (UtilString.Equals(type, "ALabel"))
                    {
                        // ALabel templates in this branch are returned without Save or pooling. An
                        // empty content therefore fails on every request.
                        TempletDLabel templetDLabelA = new TempletDLabel(labelKey)
                        {
                            Code = entityReq.GetString("code", ""),
                            Content = entityReq.GetString("content", ""),
                            OutputTemplet = entityReq.GetString("outputTemplet", ""),
                            DetectTemplet = entityReq.GetString("detectTemplet", "")
                        };
                        if (UtilString.IsEmpty(templetDLabelA.Content))
                        {
                            throw new CommonException("缺少模板内容参数，缓存模板失败。");
                        }
                        return templetDLabelA;
                    }
                    else if (UtilString.Equals(type, "VLabel"))
                    {
                        // The content is taken from the request here. When it is empty, the code
                        // falls back to the server.
                        if (UtilString.IsEmpty(content))
                        {
                            content = entityReq.GetString("content", "");
                        }

                        if (UtilString.NotEmpty(content))
                        {
                            TempletVLabel templetVLabelA = new TempletVLabel(labelKey)
                            {
                                Type = type,
                                Code = entityReq.GetString("code", ""),
                                MDate = entityReq.GetString("mdate", ""),
                                Content = content,
                                OutputTemplet = entityReq.GetString("outputTemplet", ""),
                                DetectTemplet = entityReq.GetString("detectTemplet", "")
                            };
                            templetVLabelA.Save();
                            return AddTemplet(templetVLabelA);
                        }
                        else if (UtilString.NotEmpty(server) && tenantId > 0)
                        {
                            // 获取模板
                            HashMap hs = GetTempletFromServer(server, tenantId, code, mdate);
                            TempletVLabel templetVLabelA = new TempletVLabel(labelKey)
                            {
                                Type = type,
                                Code = hs.GetString("code", ""),
                                MDate = hs.GetString("mdate", ""),
                                Content = hs.GetString("content", ""),
                                OutputTemplet = hs.GetString("outputTemplet", ""),
                                DetectTemplet = hs.GetString("detectTemplet", "")
                            };
                            templetVLabelA.Save();
                            return AddTemplet(templetVLabelA);
                        }
                        else
                        {
                            // This is reached when there is no content and either no server or a
                            // tenant id of 0 or less.
                            throw new CommonException("The template does not exist, please cache it into PrintWorker in advance");
                        }
                    }
                    else if (UtilString.Equals(type, "BarTender")) /// templetBT创建
                    {
                        TempletBT templetBT = new TempletBT(labelKey);
                        diskBtw = entityReq.GetString("diskBtw", "");
                        // BarTender creation tries sources in order: a disk path, then a request
                        // URL, then the server. The disk path is used without downloading
                        // anything.
                        if (UtilString.NotEmpty(diskBtw))
                        {
                            templetBT.DiskBtw = diskBtw;
                            templetBT.DiskCsv = entityReq.GetString("diskCsv", "");
                        }
                        else
                        {
                            urlBtw = entityReq.GetString("urlBtw", "");
                            if (UtilString.NotEmpty(urlBtw))
                            {
                                templetBT.UrlBtw = urlBtw;
                                templetBT.UrlCsv = entityReq.GetString("urlCsv", "");
                                templetBT.Summary = entityReq.GetString("summary", "");
                                templetBT.Download();
                            }
                            else if (UtilString.NotEmpty(server) && tenantId > 0)
                            {
                                HashMap hs = GetTempletFromServer(server, tenantId, code, mdate);
                                if (UtilString.NotEmpty(hs.GetString("urlBtw", "")))
                                {
                                    // The server returns paths relative to the configured server
                                    // address, so that address is prepended to form the download
                                    // URL.
                                    templetBT.UrlBtw = ProjectConfig.BradeNexSV + hs.GetString("urlBtw", "");
                                }
                                else
                                {
                                    throw new CommonException("当前模板未配置模板文件，请先上传模板文件。");
                                }
                                
                                // A server template must provide both a .btw and a .csv path. If
                                // either is missing, it throws before anything is downloaded.
                                if (UtilString.NotEmpty(hs.GetString("urlCsv", "")))
                                {
                                    templetBT.UrlCsv = ProjectConfig.BradeNexSV + hs.GetString("urlCsv", "");
                                }
                                else
                                {
                                    throw new CommonException("当前模板未配置数据源文件，请先上传数据源文件。");
                                }
                                
                                
                                // Width and height default to 0 when the server omits them.
                                templetBT.LabelWidth = hs.GetFloat("width", 0);
                                templetBT.LabelHeight = hs.GetFloat("height", 0);
                                templetBT.Summary = hs.GetString("summary", "");
                                templetBT.Download();
                            }
                            else
                            {
                                throw new CommonException("缺少必要的模板参数，获取模板失败。");
                            }
                        }
                        // Every successful BarTender route is saved and pooled, including the disk
                        // path route that never downloads.
                        templetBT.Save();
                        return AddTemplet(templetBT);
                    }
                    else
                    {
                        throw new UnexpectedException();
                    }
                }
            }
        }
        /// <summary>
        /// Returns the pooled instance for the template's key. The instance passed in is kept only
        /// when the key was not yet present, so concurrent creators of one key all receive the same
        /// first-added object.
        /// </summary>
        private static TempletBase AddTemplet(TempletBase templet)
        {
            //载入标签模板
            string key = templet.Key;
            lock (lockdicET)
            {
                if (!dicET.ContainsKey(key))
                {
                    Log.Info("Add Templet to Templet Pool: " + templet.Code);
                    dicET.Add(key, templet);
                }
                else
                {
                    templet = null;
                    BradeNex.Framework.Util.Log.D("调试信息：创建模板并发重复，忽略");
                }
                // This read happens inside the lock, so it returns whichever instance is now
                // pooled for the key.
                return dicET[key];
            }
        }
        /// <summary>
        /// This performs a locked lookup that returns false with a null template when the key is
        /// not pooled.
        /// </summary>
        private static bool TryGetCached(string key, out TempletBase templet)
        {
            lock (lockdicET)
            {
                return dicET.TryGetValue(key, out templet);
            }
        }
        /// <summary>
        /// Removing an unknown key does nothing. For a known key, both monitor factories are told
        /// to drop the label while the lock is still held.
        /// </summary>
        public static void RemoveTemplet(string key)
        {
            lock (lockdicET)
            {
                if (dicET.ContainsKey(key))
                {
                    Log.Info("Remove Templet from Templet Pool: " + dicET[key].Code);
                    dicET.Remove(key);
                    RawMonitorFactory.RemoveLabel(key);
                    PrinterMonitorFactory.RemoveLabel(key);
                }
            }
        }
        /// <summary>
        /// Only codes ending in .elb or .alb are checked. An existing path is used as given, and
        /// otherwise the code is looked up under TEMPLET_PATH.
        /// </summary>
        static string GetFullnameByCode(string code, out bool isFile)
        {
            isFile = false;
            string fullname = "";
            if (UtilString.EndsWith(code, ".elb") || UtilString.EndsWith(code, ".alb"))
            {
                if (File.Exists(code))
                {
                    fullname = code;
                    isFile = true;
                }
                else
                {
                    fullname = UtilFile.Combine(ProjectConfig.TEMPLET_PATH, code);
                    if (File.Exists(fullname))
                    {
                        isFile = true;
                    }
                }
            }
            if (isFile)
                return fullname;

            return "";
        }
        /// <summary>
        /// Posts tenantId, code and mdate to the getLabelByCode API and returns the whole reply. A
        /// reply whose "ok" is not true raises an Exception carrying the server's error text, or an
        /// empty message when there is none.
        /// </summary>
        static HashMap GetTempletFromServer(string server, int tenantId, string code, string mdate)
        {
            // A server value ending in "BradeNexSV" gets "/aprint" added before the API path.
            // Other values, such as the default ending in "/aups", are used unchanged.
            if (server.EndsWith("BradeNexSV"))
            {
                server += "/aprint";
            }
            string url = server + "/api/common/print_worker/getLabelByCode";
            HashMap hs = new HashMap { { "tenantId", tenantId },
                {"code",code},
                {"mdate",mdate}};
            HashMap hsresult = UtilAjax.Post(url, hs);
            if (!hsresult.GetBool("ok", false))
            {
                throw new Exception(hsresult.GetString("error", ""));
            }
            return hsresult;
        }
    }
}
