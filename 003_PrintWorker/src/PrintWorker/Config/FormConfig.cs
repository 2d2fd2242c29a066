using BradeNex.Framework.Util;
using System;
using System.Windows.Forms;

namespace PrintWorker.Config
{
    /// <summary>
    /// 调试配置：标签输出方式的调整项，写入config.ini
    /// </summary>
    public class FormConfig : Form
    {
        private readonly CheckBox chkImagePrintMode = new CheckBox { Text = "图片打印模式", AutoSize = true };
        private readonly CheckBox chkSvgToPng = new CheckBox { Text = "SVG转为PNG打印", AutoSize = true };
        private readonly CheckBox chkIconToPng = new CheckBox { Text = "图标转为PNG打印", AutoSize = true };
        private readonly CheckBox chkLandscapeToRotate = new CheckBox { Text = "横向标签旋转打印", AutoSize = true };
        /// <summary>
        /// Maximum 255 matches the byte range accepted when loading. The minimum stays at the
        /// default of 0.
        /// </summary>
        private readonly NumericUpDown nudThreshoding203 = new NumericUpDown { Maximum = 255 };

        public FormConfig()
        {
            // Checkbox rows get an empty caption because each checkbox shows its own text.
            FormSetup.InitSettingsForm(this, "调试配置", btnSave_Click,
                ("", chkImagePrintMode), ("", chkSvgToPng), ("", chkIconToPng), ("", chkLandscapeToRotate),
                ("203dpi二值化阈值：", nudThreshoding203));

            chkImagePrintMode.Checked = ProjectConfig.IMAGE_PRINT_MODE;
            chkSvgToPng.Checked = ProjectConfig.SVG_TO_PNG;
            chkIconToPng.Checked = ProjectConfig.ICON_TO_PNG;
            chkLandscapeToRotate.Checked = ProjectConfig.LANDSCAPE_TO_ROTATE;
            // Falls back to 144 when the stored value is missing or outside 0–255. Because byte
            // parsing rejects such values, the control's Maximum is never exceeded.
            nudThreshoding203.Value = byte.TryParse(ProjectConfig.THRESHODING_FOR_203, out byte threshoding) ? threshoding : 144;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            ProjectConfig.IMAGE_PRINT_MODE = chkImagePrintMode.Checked;
            ProjectConfig.SVG_TO_PNG = chkSvgToPng.Checked;
            ProjectConfig.ICON_TO_PNG = chkIconToPng.Checked;
            ProjectConfig.LANDSCAPE_TO_ROTATE = chkLandscapeToRotate.Checked;
            ProjectConfig.THRESHODING_FOR_203 = nudThreshoding203.Value.ToString();
            Log.Info("调试配置已保存。");
            this.Close();
        }
    }
}
