/*
 * Exposes HTTP actions under /Label for reading, listing, caching and deleting print templates and
 * for listing a template's fields. Each action reads its request parameters with an empty-string
 * default, checks them, then calls DBPrintWorkerService or TempletPool and writes the result with
 * Ok. Any exception, including the CommonException thrown by the checks, is logged and passed to
 * Err, so a bad parameter and a service failure reach the client the same way.
 */
using System;
using System.Collections.Generic;
using PrintWorker.Service;
using PrintWorker.Templet;
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Ex;
using BradeNex.Framework.Http;
using BradeNex.Framework.Util;

namespace PrintWorker.Controller
{
    [RestController("/Label")]
    public class Label : HttpServletBase
    {
        [RequestMapping("/GetTemplet")]
        public void GetTemplet()
        {
            String code = Para("code", "");
            String mdate = Para("mdate", "");
            try
            {

                // A missing code arrives as "" because of the Para default, so it is rejected
                // here; mdate is not checked and may go to the service empty.
                if (code.Equals(""))
                {
                    throw new CommonException("参数 code 不能为空。");
                }

                string v = DBPrintWorkerService.GetTemplet(code, mdate);
                base.Ok("content", v);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }

        [RequestMapping("/GetTempletList")]
        public void GetTempletList()
        {
            String code = Para("code", "");
            try
            {
                // No check on code here, so a missing code is passed on as "".
                List<Dictionary<string,string>> list = DBPrintWorkerService.GetTempletList(code);
                base.Ok("list", list);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }

        [RequestMapping("/CacheTemplet")]
        public void CacheTemplet()
        {
            String code = Para("code", "");
            String mdate = Para("mdate", "");
            String content = Para("content", "");
            String outputTemplet = Para("outputTemplet", "");
            String detectTemplet = Para("detectTemplet", "");

            try
            {
                if (UtilString.IsEmpty(code))
                {
                    throw new CommonException("参数 code 不能为空。");
                }

                if (UtilString.IsEmpty(content))
                {
                    throw new CommonException("参数 content 不能为空。");
                }
                // This is a length check only: content of 999 characters is rejected and 1000
                // passes, whatever it contains.
                if (content.Length < 1000)
                {
                    throw new CommonException("参数 content 的值不是模板文件的内容，请检查。");
                }
                // outputTemplet and detectTemplet are optional and are passed on as "" when
                // absent.
                DBPrintWorkerService.CacheTemplet(code, mdate, content, outputTemplet, detectTemplet);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }

        [RequestMapping("/DeleteTemplet")]
        public void DeleteTemplet()
        {
            int result;
            String code = Para("code", "");
            String mdate = Para("mdate", "");

            try
            {
                if (code.Equals(""))
                {
                    throw new CommonException("The parameter [code] cannot be empty.");
                }

                // Whatever count the service returns is sent back under "result".
                result = DBPrintWorkerService.DeleteTemplet(code, mdate);
                base.Ok("result", result);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }

        [RequestMapping("/GetFieldList")]
        public void GetFieldList()
        {
            String code = Para("code", "");
            try
            {
                if (UtilString.IsEmpty(code))
                {
                    throw new CommonException("参数 code 的值不能为空");
                }

                // The pool receives every request parameter, not just code.
                EntityRequest param = GetEntiRequest();
                // Without a type the pool is asked for a VLabel, which the cast below needs; if
                // the caller names another type, a failing cast is caught and reported through
                // Err.
                if (UtilString.IsEmpty(Para("type", "")))
                {
                    param.SetString("type", "VLabel");
                }


                TempletVLabel templet = (TempletVLabel) TempletPool.GetTemplet(param);


                base.Ok("fields",  templet.Fields );
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }
    }
}
