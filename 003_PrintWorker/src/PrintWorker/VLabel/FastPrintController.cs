/*
 * Replaces the per-page work of StandardPrintController on Windows. The first page is started
 * through the standard controller, and its device context handle is captured. Every later page
 * reuses that handle with gdi32 StartPage/EndPage calls. OnStartPage and OnEndPage share the count
 * and hDC fields, so they rely on being called in strict start/end pairs. On other platforms, and
 * for the start and end of the whole print job, every call is passed to the standard controller.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace PrintWorker.VLabel
{
    class FastPrintController : PrintController
    {
        StandardPrintController controller = new StandardPrintController();
        IntPtr hDC;
        /// <summary>
        /// Number of pages already ended. It is 0 only while the first page is in progress.
        /// </summary>
        int count = 0;
        // gdi32 只在 Windows 上有：其他系统每页都走标准控制器
        static readonly bool gdi = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("gdi32.dll")]
        public static extern int StartPage(IntPtr hDC);

        [DllImport("gdi32.dll")]
        public static extern int EndPage(IntPtr hDC);

        public override Graphics OnStartPage(PrintDocument document, PrintPageEventArgs e)
        {
            if (!gdi)
            {
                return controller.OnStartPage(document, e);
            }
            if (count == 0)
            {
                var g = controller.OnStartPage(document, e);
                // The handle is taken from the standard controller's first-page Graphics. The
                // caller receives a new Graphics built on that handle, and later pages draw on the
                // same handle.
                hDC = g.GetHdc();
                g = Graphics.FromHdc(hDC);
                return g;
            }
            else
            {
                // Later pages skip the standard controller entirely. A new Graphics is wrapped
                // around the stored handle, and the GDI page is opened directly.
                var g = Graphics.FromHdcInternal(hDC);
                var n = StartPage(hDC);
                return g;
            }
        }

        public override void OnEndPage(PrintDocument document, PrintPageEventArgs e)
        {

            // The first page is closed by the standard controller that opened it, so both ends
            // match. Later pages are closed with EndPage on the shared handle. The counter
            // advances on every path.
            if (count == 0 || !gdi)
            {
                controller.OnEndPage(document, e);
            }
            else
            {
                var n = EndPage(hDC);
            }
            count++;
        }
        public override void OnStartPrint(PrintDocument document, PrintEventArgs e)
        {
            controller.OnStartPrint(document, e);
        }
        public override void OnEndPrint(PrintDocument document, PrintEventArgs e)
        {
            controller.OnEndPrint(document, e);
        }
    }
}
