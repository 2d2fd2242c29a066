/*
 * Wraps the WinForms folder browser: Title becomes its description and new folders can be created.
 * FileName changes only when the user confirms, so a cancelled dialog keeps the previous
 * selection.
 */
using System.Windows.Forms;

namespace BradeNex.Framework.Form
{
    /// <summary>
    /// 选择文件夹的对话框。
    /// </summary>
    public class FolderSelectDialog
    {
        public string Title { get; set; } = "";

        /// <summary>选中的文件夹</summary>
        public string FileName { get; private set; } = "";

        /// <summary>选定文件夹时返回true</summary>
        public bool ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog() { Description = Title, ShowNewFolderButton = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
