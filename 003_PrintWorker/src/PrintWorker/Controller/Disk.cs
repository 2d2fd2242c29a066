/*
 * Exposes two HTTP endpoints under /Disk. SaveFile writes request text to a file under the
 * desktop, and LoadTemplet passes a file name to the main form to load. Both log errors and report
 * them through Err.
 */
using BradeNex.Framework.Annotation;
using BradeNex.Framework.Http;

using BradeNex.Framework.Util;
using PrintWorker.Config;
using PrintWorker.Controller;
using PrintWorker.Land;
using System;


namespace PrintWorker.Controller
{
    [RestController("/Disk")]
   
    public class Disk : HttpServletBase
    {
        [RequestMapping("/SaveFile")]
        public void SaveFile()
        {
            String action = base.Para("action", "");
            String fullname = base.Para("fullname", "");
            String content = base.Para("content", "");
            try
            {
                if (UtilString.Equals(action, "saveToDesktop"))
                {
                    // The name is checked before UtilFile.DesktopFile combines it with the desktop
                    // folder.
                    if (!IsRelativeWithoutParent(fullname))
                    {
                        throw new ArgumentException("fullname must be a path relative to the desktop: " + fullname);
                    }
                    fullname = UtilFile.DesktopFile(fullname);
                    UtilFile.WriteFile(fullname, content, "UTF-8");
                }
                else
                {
                    // Any action other than saveToDesktop throws UnImplementException, which is
                    // reported like other errors.
                    throw new BradeNex.Framework.Ex.UnImplementException();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }


        private static bool IsRelativeWithoutParent(string name)
        {
            // Rejects null, rooted names and any colon, which also covers drive letters. Then it
            // rejects any slash- or backslash-separated segment made only of dots and spaces with
            // at least two dots, such as a/../b or a/ .. /b; single-dot segments pass.
            if (name == null || System.IO.Path.IsPathRooted(name) || name.IndexOf(':') >= 0)
            {
                return false;
            }
            foreach (string part in name.Split('\\', '/'))
            {
                if (part.Trim().Trim('.').Length == 0 && part.Contains(".."))
                {
                    return false;
                }
            }
            return true;
        }

        [RequestMapping("/LoadTemplet")]
        public void LoadTemplet()
        {
            String fullname = base.Para("fullname", "");
            try
            {
                Log.Info("fullname = " + fullname);
                // The reply is set with Ok before loading, so a failure in LoadByDoubleClick
                // reaches the catch afterwards.
                base.Ok("fullname",fullname);
                LandConfig.FormMain.LoadByDoubleClick(fullname);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                base.Err(ex);
            }
        }
    }
}
