/*
 * Shows an error as a user notification through the main form, with an error icon and a duration
 * argument of 10.
 */
using System.Windows.Forms;

namespace PrintWorker.Config
{
    public static class UtilNotify
    {
        public static void Error(string title, string error)
        {
            ProjectConfig.FormPW.NotifyUser(title, error, ToolTipIcon.Error,10);
        }
    }
}
