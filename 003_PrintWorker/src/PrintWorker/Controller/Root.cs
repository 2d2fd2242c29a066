/*
 * Answers liveness checks at the HTTP root. The / path echoes the request and returns the local
 * time, a version summary and the printer list. The /abc path returns only the version summary and
 * the server time.
 */
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using System;
using System.Collections.Generic;

namespace PrintWorker.Controller
{
    [RestController("")]
    public class Root : HttpServletBase
    {
        /// <summary>
        /// 确认在线url
        /// </summary>
        [RequestMapping("/")]
        public void SayHello()
        {
            Dictionary<string, object> req = this.GetRequest();
            try
            {
                // Uses local time with four fractional-second digits.
                this.Ok("timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
                this.Ok("summary", "PrintWorker HTTP Service Ready, Version: " + ProjectConfig.VERSION);
                this.Ok("request", req);
                List<string> printers = UtilPrinter.GetPrinters();
                this.Ok("printers", UtilPrinter.GetPrinters());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                this.Err(ex);
            }
        }

        /// <summary>
        /// 确认在线url
        /// </summary>
        [RequestMapping("/abc")]
        public void Abc()
        {
            this.Ok("summary", "PrintWorker HTTP Service Ready, Version: " + ProjectConfig.VERSION);
            this.Ok("serverTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffff"));
        }
    }
}
