/*
 * Drives a BarTender engine from a topmost window, one job at a time. PrintJob copies the job's
 * CSV over the template's data file, opens the template, shows its summary, exports one page as a
 * PNG preview into the job root folder and displays it, then prints to the job's printer if the
 * job asks for it. The engine is created on Load or by ReShow and released by Shutdown. While an
 * engine exists, closing the window only hides it.
 */
namespace PrintWorker.BarTender
{
    using BradeNex.Framework.Util;
    using global::PrintWorker.Job;
    using global::PrintWorker.Templet;
    using Seagull.BarTender.Print;
    using System;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.IO;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Windows.Forms;

    public partial class FormBarTenderMonitor : Form
    {
        /// <summary>
        /// Null before Load, after a failed creation and after Shutdown; whether it is null decides
        /// if closing hides or really closes.
        /// </summary>
        private Engine engine;
        /// <summary>
        /// Set at the start of PrintJob and cleared in its finally block, so it also drops back to
        /// false after a failed job.
        /// </summary>
        public bool FLAG_RUNNING = false;
        private PictureBox picPreview;
        private TextBox txtSummary;
        private Timer timerJob;

        public FormBarTenderMonitor()
        {
            this.InitializeComponent();
        }

        private void FormBarTenderMonitor_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.engine != null)
            {
                // Cancelling keeps the form and engine alive for later jobs.
                e.Cancel = true;
                base.Hide();
            }
        }

        private void FormBarTenderMonitor_Load(object sender, EventArgs e)
        {
            try
            {
                this.picPreview.BackgroundImageLayout = ImageLayout.Zoom;
                // A failure is only logged and leaves engine null, so a later PrintJob fails in
                // LoadTemplet and logs there.
                this.engine = new Engine(true);
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message);
            }
        }

        private void FormBarTenderMonitor_SizeChanged(object sender, EventArgs e)
        {
            this.FormResize();
        }

        private void FormResize()
        {
            this.picPreview.Top = this.txtSummary.Height + 12;
            this.picPreview.Left = 12;
            // Example: a window 700 wide gives 700 - 12 - 12 - 16 = 660.
            this.picPreview.Width = (base.Width - 12 - this.picPreview.Left) - 16;
            this.picPreview.Height = (base.Height - this.picPreview.Top) - 50;
        }

        private LabelFormatDocument LoadTemplet(TempletBT templet)
        {
            LabelFormatDocument document = this.engine.Documents.Open(templet.DiskBtw);
            // A label width of 0 means the sizes were never read, so only the first open fills all
            // four. The format rounds to one decimal, e.g. 101.66 becomes 101.7.
            if (templet.LabelWidth == 0f)
            {
                templet.PaperWidth = Convert.ToSingle(document.PageSetup.PaperWidth.ToString("#,##0.#"));
                templet.PaperHeight = Convert.ToSingle(document.PageSetup.PaperHeight.ToString("#,##0.#"));
                templet.LabelWidth = Convert.ToSingle(document.PageSetup.LabelWidth.ToString("#,##0.#"));
                templet.LabelHeight = Convert.ToSingle(document.PageSetup.LabelHeight.ToString("#,##0.#"));
            }
            return document;
        }

        private void PreviewJob(LabelFormatDocument format, JobBT job, bool flagFirstPage = true)
        {
            string str = JobPoolBT.JobRootPath;
            string fileName;
            // Exports just one page, either the first or the one at RowCount, e.g. "5" for five
            // rows.
            string str3 = flagFirstPage ? "1" : Convert.ToString(job.RowCount);
            //预览文件名后缀将会自动生成结算页码（0，1，2...）
            string str4 = job.Id.ToString() + "_%PageNumber%.png";
            Resolution resolution = new Resolution(300);
            Seagull.BarTender.Print.ColorDepth colorDepth = Seagull.BarTender.Print.ColorDepth.ColorDepth24bit;
            Messages messages;
            format.ExportPrintPreviewRangeToFile(str3, str, str4,
                Seagull.BarTender.Print.ImageType.PNG,
                colorDepth, resolution, Color.Empty,
                Seagull.BarTender.Print.OverwriteOptions.Overwrite, true, true, out messages);
            if (messages.Count > 0)
            {
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < messages.Count; i++)
                {
                    // Messages with ID 2625 are ignored; any other text is logged and ends the
                    // preview, leaving the previous image shown.
                    if (messages[i].ID != 2625)
                    {
                        builder.Append(messages[i].Text);
                    }
                }
                if (builder.Length > 0)
                {
                    Log.Error(builder.ToString());
                    return;
                }
            }
            // Rebuilds the name the export produced with %PageNumber% filled in, e.g. job 42 and
            // page 1 give "42_1.png".
            fileName = UtilFile.Combine(str, job.Id.ToString() + "_" + str3 + ".png");
            this.picPreview.BackgroundImage = Image.FromFile(fileName);
            // Lets the form repaint, since the job runs on the UI thread.
            Application.DoEvents();
        }

        /// <summary>
        /// 执行带模板的打印任务：任务数据作为模板的CSV数据源，载入模板，显示摘要和预览，需要时打印。
        /// </summary>
        public void PrintJob(JobBT job)
        {
            this.FLAG_RUNNING = true;
            LabelFormatDocument document = null;
            try
            {
                base.Show();
                // The template reads its data from DiskCsv, so the job's CSV must replace it
                // before the template is opened.
                File.Copy(job.CsvFile, job.Templet.DiskCsv, true);
                document = this.LoadTemplet(job.Templet);
                this.ShowSummary(job.Templet, job);
                this.PreviewJob(document, job);
                if (job.FLAG_PRINT)
                {
                    document.PrintSetup.PrinterName = job.PrinterName;
                    document.Print();
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
            finally
            {
                // Null if opening failed; otherwise the template is closed unsaved even after an
                // error.
                document?.Close(SaveOptions.DoNotSaveChanges);
                this.FLAG_RUNNING = false;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        public void ReShow()
        {
            // Minimizes the form and recreates the engine if Shutdown or a failed Load left it
            // null.
            base.WindowState = FormWindowState.Minimized;
            if (this.engine == null)
            {
                this.engine = new Engine(true);
            }
            Application.DoEvents();
        }

        public void Shutdown()
        {
            BarTenderService.StopEngine(this.engine);
            // Clearing the field lets a later close really close and makes ReShow create a new
            // engine.
            this.engine = null;
        }

        private void ShowSummary(TempletBT templet, JobBT job)
        {
            this.txtSummary.Text = templet.Summary;
            Log.Info("模板文件：" + templet.DiskBtw);
            Log.Info("数据文件：" + job.CsvFile);
        }
    }
}
