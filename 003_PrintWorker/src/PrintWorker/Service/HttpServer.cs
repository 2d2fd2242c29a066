/*
 * Runs the local HTTP server on port 4195, serving data\WebRoot under the application path.
 * GetHttpServlet, an override of the base server, maps a controller name to a new servlet
 * instance. One static server instance is shared by the start, stop and restart methods, so they
 * act only on the most recently created server.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BradeNex.Framework.Http;
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Controller;

namespace PrintWorker.Service {
    public class HttpServer : HttpWebServerBase {
        private static HttpServer _webServer;

        /// <summary>
        /// Compares the full class name string against each known controller in turn, and any other
        /// name throws. A new controller therefore needs its own branch here.
        /// </summary>
        public override HttpServletBase GetHttpServlet(string controller) {
            HttpServletBase servletBase;
            try {
                if (UtilString.Equals(controller, "PrintWorker.Controller.EmbeddedPrint")) {
                    servletBase = new EmbeddedPrint();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.Label")) {
                    servletBase = new Controller.Label();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.WebPrint")) {
                    servletBase = new WebPrint();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.WebDraft")) {
                    servletBase = new WebDraft();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.ElementGenerator")) {
                    servletBase = new ElementGenerator();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.ElementBase64")) {
                    servletBase = new ElementBase64();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.Common")) {
                    servletBase = new Common();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.Disk")) {
                    servletBase = new Disk();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.LabelPrint")) {
                    servletBase = new LabelPrint();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.Root")) {
                    servletBase = new Root();
                } else if (UtilString.Equals(controller, "PrintWorker.Controller.Hawk")) {
                    servletBase = new Hawk();
                } else {
                    throw new Exception($"PrintWorker.Service.GetHttpServlet:: class({controller}) not found");
                }
            } catch (Exception e) {
                throw e;
            }
            return servletBase;
        }


        /// <summary>
        /// Binds to localhost only when ProjectConfig.IS_LAND is set, and otherwise to every host
        /// name. If Start reports failure, a fresh server is started on localhost alone with the
        /// last Start argument set to false. A second failure is only logged, and the field keeps
        /// that unstarted server.
        /// </summary>
        public static void StartWebServer() {
            bool ret;
            string bashPath = UtilFile.Combine(ProjectConfig.AppPath, "data\\WebRoot");
            List<string>? webUrlList;
            // The executable's assembly is passed to Start together with the web root.
            var entryAssembly = System.Reflection.Assembly.LoadFrom(Application.ExecutablePath);
            if (ProjectConfig.IS_LAND) {
                webUrlList = new List<string>() {"http://localhost:4195/"};
            }
            else {
                webUrlList = new List<string>() { "http://*:4195/"};
            }
            _webServer = new HttpServer();
            ret = _webServer.Start(webUrlList, entryAssembly, bashPath, true);
            if (!ret) {
                webUrlList = new List<string>() { "http://localhost:4195/" };
                _webServer = new HttpServer();
                ret = _webServer.Start(webUrlList, entryAssembly, bashPath, false);
                if (!ret) {
                    Log.Error("Http Service Startup Failed");
                }
            }
        }

        /// <summary>
        /// Stops the current instance first; StartWebServer then replaces the static field with a
        /// new server.
        /// </summary>
        public static void RestartWebServer() {
            StopWebServer();
            StartWebServer();
        }

        public static void StopWebServer() {
            // Does nothing when no server has been created yet.
            _webServer?.Stop();
        }
    }
}
