/*
 * Drives the program's windows inside the child process that InProgram.Run starts, because every
 * test body here runs through it. Start opens the main window as the program does, once a test has
 * set the mode flags in ProjectConfig. Until pumps window messages while polling for a result.
 * Answer runs a WinForms timer that fills in or clicks through modal dialogs as they appear.
 * Together they let a test on the UI thread wait for windows, pages and dialogs without blocking
 * them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PrintWorker.Cloud;
using PrintWorker.Config;
using PrintWorker.Land;
using Xunit;

namespace PrintWorker.Tests.Browser
{
    public class ScreenTests
    {
        /// <summary>Pumps the window messages until value() gives something, for at most a minute.</summary>
        internal static T Until<T>(Func<T> value)
        {
            // The deadline is fixed once, so every poll counts against the same minute; once it
            // passes, the Assert fails the test instead of spinning on.
            DateTime end = DateTime.Now.AddMinutes(1);
            for (T v = value(); ; v = value())
            {
                // Any non-default value ends the wait. For a bool the wait lasts until true, and
                // for a reference until it is non-null. For a bool? a false result also ends it,
                // because only null is the default.
                if (!EqualityComparer<T>.Default.Equals(v, default(T))) return v;
                Assert.True(DateTime.Now < end, "timed out");
                // The test runs on the UI thread, so pumping messages here is what lets window
                // creation, timers and WebView2 callbacks make progress while it waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Find searches child controls recursively and the first match is cast to Button, so the
        /// name must belong to a button.
        /// </summary>
        internal static void Click(Control form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

        internal static T Field<T>(object o, Type type, string name) => (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// Answers the modal windows the screens open, as a user would: answer(window or its dialog) gives the file or folder
        /// to choose, or the button to click; message boxes get their first button (OK, Yes).
        /// </summary>
        internal static System.Windows.Forms.Timer Answer(Func<object, string> answer)
        {
            // Each visible form is answered once: HashSet.Add returns false for a form already
            // seen, so the Where filter drops it on later ticks.
            var answered = new HashSet<Form>();
            // A WinForms timer ticks on the UI thread whenever messages are pumped, whether by
            // DoEvents in Until or by a modal dialog's own loop. This lets it reach dialogs that
            // block the test's code.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && answered.Add(f)).ToArray())
                {
                    // For a common dialog, the visible form holds the dialog object in its private
                    // owner field, and that object is what answer receives; any other form is
                    // passed as itself.
                    object dialog = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f) ?? f;
                    string choice = f.GetType().Name == "MessageBoxForm" ? "" : answer(dialog);
                    if (choice == "") Field<Button[]>(f, f.GetType(), "buttons")[0].PerformClick();
                    // A null choice takes the form back out of the set, so answer is asked about
                    // it again on the next tick.
                    if (choice == null) answered.Remove(f);
                    else if (dialog is FileDialog file)
                    {
                        // The name is typed into the dialog's file name box and its open or save
                        // button is clicked, the same path a user's choice takes.
                        Field<ComboBox>(file, typeof(FileDialog), "fileNameComboBox").Text = choice;
                        Field<Button>(file, typeof(FileDialog), "openSaveButton").PerformClick();
                    }
                    else if (dialog is FolderBrowserDialog folder)
                    {
                        folder.SelectedPath = choice;
                        // The path is set before DialogResult, because setting DialogResult on the
                        // form closes the modal folder dialog with OK.
                        f.DialogResult = DialogResult.OK;
                    }
                    else if (choice != "") Click(f, choice);
                }
            };
            timer.Start();
            // The caller disposes the timer, as the tests do with using, which stops the answers
            // when the block ends.
            return timer;
        }

        /// <summary>The program's start (Program.Main) once the mode is set: the main window opens the mode's window.</summary>
        internal static void Start()
        {
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException); // a fault fails the test at once
            ProjectConfig.FormPW = new global::PrintWorker.FormPrintWorkstation();
            ProjectConfig.FormPW.Show();
        }

        [Fact]
        public void CloudOpensAfterFirstRunDialog() => InProgram.Run(this, () =>
        {
            string page = Path.Combine(InProgram.Folder, "cloud_login.html");
            // The login URL becomes the file URI of a page written into the output folder, so the
            // cloud window loads without any network.
            File.WriteAllText(page, "<!DOCTYPE html><html><body>login</body></html>");
            CloudConfig.url_login = new Uri(page).AbsoluteUri; // the login page, on this machine
            // With IsFirstOpen at "1", the answer below expects a FormFirst window and clicks its
            // btnLogin. Every other window gets null and waits for later ticks. Afterwards the
            // flag is expected back at "0".
            CloudConfig.UpdateAppConfig("IsFirstOpen", "1");
            ProjectConfig.IS_CLOUD = true;
            using (Answer(w => w is FormFirst ? "btnLogin" : null))
            {
                Start();
                FormCloudMain cloud = Until(() => CloudConfig.FormMain);
                // The cloud window counts as loaded once its lblLoading label is hidden.
                Until(() => !cloud.Controls.Find("lblLoading", true)[0].Visible);
            }
            Assert.Equal("0", CloudConfig.GetAppConfig("IsFirstOpen"));
            // LocalPath turns the file URI returned by getUrl back into a path, so it compares
            // directly with the file written above.
            Assert.Equal(page, new Uri(CloudConfig.getUrl()).LocalPath);
        });

        /// <summary>LAND mode's start; returns the Land window once its page (data\WebRoot, served by the program) is loaded.</summary>
        static FormLandMain StartLand()
        {
            ProjectConfig.IS_LAND = true;
            Start();
            // loaded stays null until NavigationCompleted fires; Until then returns its IsSuccess,
            // and a false result fails the Assert instead of waiting on.
            bool? loaded = null;
            FormLandMain land = Until(() => LandConfig.FormMain);
            land.GetWebView2().NavigationCompleted += (s, e) => loaded = e.IsSuccess;
            Assert.True(Until(() => loaded));
            return land;
        }

        /// <summary>Runs a script in the page as the program does, and waits for its JSON result.</summary>
        static string Script(FormLandMain land, string script)
        {
            var task = land.GetWebView2().ExecuteScriptAsync(script);
            // Polling with messages pumped, rather than reading Result at once, lets the UI thread
            // finish the script. The result is the JSON text of the script's value.
            return Until(() => task.IsCompleted ? task.Result : null);
        }

        [Fact]
        public void LandOpensItsPage() => InProgram.Run(this, () => StartLand());

        [V8Fact]
        public void LandLoadsLocalTemplate() => InProgram.Run(this, () =>
        {
            FormLandMain land = StartLand();
            string alb = Path.Combine(InProgram.Folder, "模板.alb");
            File.WriteAllText(alb, "{\"width\":60}");
            UtilLand.SendDblClickMessage(alb);
            // templet.content is a string, so its JSON comes back quoted with escaped inner
            // quotes. The script yields "null" until the file's content is loaded, and Until keeps
            // polling until then.
            Assert.Equal("\"{\\\"width\\\":60}\"", Until(() => Script(land, "templet && templet.content") is string r && r != "null" ? r : null));
        });

        [V8Fact]
        public void LandMenusOpenPrintWindowsAndCloseAsksThePage() => InProgram.Run(this, () =>
        {
            FormLandMain land = StartLand();
            Script(land, "shellHandle.PrintPDF()");
            Script(land, "shellHandle.PrintImage()");
            // Each menu call must have opened exactly one window of its kind.
            Assert.Single(Application.OpenForms.OfType<FormPrintPDF>());
            Assert.Single(Application.OpenForms.OfType<FormPrintImage>());
            // Answering null to every window leaves only message boxes, whose first button is
            // clicked.
            using (Answer(w => null))
            {
                land.Close(); // the page says nothing is unsaved; the confirmation is answered Yes
                Until(() => ProjectConfig.FLAG_SYSTEM_CLOSE);
            }
        });

        /// <summary>
        /// Each page is 60 x 40 mm and carries a black bar 20 points wider than the one on the
        /// previous page, so the pages differ: page 0 draws 20 points and page 3 draws 80.
        /// </summary>
        static string Pdf(string file, int pages)
        {
            var pdf = new PdfDocument();
            for (int i = 0; i < pages; i++)
            {
                PdfPage page = pdf.AddPage();
                page.Width = XUnit.FromMillimeter(60);
                page.Height = XUnit.FromMillimeter(40);
                using (XGraphics g = XGraphics.FromPdfPage(page)) g.DrawRectangle(XBrushes.Black, 10, 10, 20 + 20 * i, 20);
            }
            pdf.Save(file);
            return file;
        }

        [Fact]
        public void PdfToImagesAndMerge() => InProgram.Run(this, () =>
        {
            string dir = Path.Combine(InProgram.Folder, "pdf_test"), images = Path.Combine(dir, "images");
            // Starting from an empty folder means the image listing below holds only this run's
            // files.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(images);
            string a = Pdf(Path.Combine(dir, "a.pdf"), 4), b = Pdf(Path.Combine(dir, "b.pdf"), 1);
            // Dialogs take these choices in the order they open: the PDF to print, the folder for
            // the images, then both PDFs as a quoted list for the merge.
            var choices = new Queue<string>(new[] { a, images, "\"" + a + "\" \"" + b + "\"" });
            var form = new FormPrintPDF(null);
            using (Answer(w => w is CommonDialog ? choices.Dequeue() : null))
            {
                form.Show();
                Click(form, "btnSelectFile");
                ((CheckBox)form.Controls.Find("chkDistinct", true)[0]).Checked = false;
                ((NumericUpDown)form.Controls.Find("nudStart", true)[0]).Value = 2; // pages 2 to 3
                ((NumericUpDown)form.Controls.Find("nudFinal", true)[0]).Value = 3;
                // With pages 2 to 3 selected and chkDistinct cleared, two images are expected,
                // numbered from page_0.
                Click(form, "btnPrintToImage");
                Click(form, "btnMerge");
            }
            // Each page at 600 dpi, sized from page 1: 60 x 40 mm.
            Assert.Equal(new[] { "page_0.png", "page_1.png" }, Directory.GetFiles(images).Select(Path.GetFileName).OrderBy(n => n));
            // 60 mm at 600 dpi is 60 / 25.4 x 600 = 1417.3 pixels, and 40 mm is 944.9 pixels, so
            // the ranges leave room for rounding.
            using (var png = Image.FromFile(Path.Combine(images, "page_1.png")))
            {
                Assert.InRange(png.Width, 1415, 1418);
                Assert.InRange(png.Height, 942, 945);
            }
            // The merged file must hold the four pages of a.pdf and the one page of b.pdf.
            Assert.Equal(5, PdfReader.Open(Path.Combine(dir, "MASO合并后的文件"), PdfDocumentOpenMode.Import).PageCount);
        });
    }
}
