/*
 * Turns a label job into output for whatever device or format the job's printer name selects:
 * preview images, PDF files, Base64 images handed to JobStatus.JobImage, raw command streams for a
 * USB device path or a Windows printer, or a normal PrintDocument run. Print first copies this
 * label's paper and label sizes onto the job template. It then resets the instance paging fields
 * (page, copy, row, col, pages, dpiX, dpiY, Rotate) that the rendering helpers read, so those
 * helpers depend on it running first. Most raster branches render PNGs into a temporary folder
 * with PrintToImages, read them back through BmpToBit into command payloads, and delete the
 * folder. The inspector branches narrow Job.RipeData to a first batch, keep the full list in
 * printData and subscribe result handlers. CombineWithinFolder keeps a supplied file name inside a
 * target folder.
 */
using BradeNex.Framework.Misc;
using BradeNex.Framework.Util;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PrintWorker.Job;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ZXing;
using ZXing.Common;

namespace Bradenex.VLabel
{
    public partial class BradenexLabel : BaseLabel
    {
        /// <summary>
        /// Entry point for one job. It compares Job.PrinterName against configured names in order,
        /// runs the first matching branch and falls back to the real-printer path. Afterwards it
        /// can render a preview of the first or last page. It returns early, printing nothing, when
        /// the job has no rows or when an inspector connection cannot be made.
        /// </summary>
        public void Print(PrintWorker.Job.JobVLabel job)
        {
            // dt is the start time for the elapsed-millisecond logs in the Bluetooth and RFID
            // branches; dtStart below feeds the elapsed-seconds logs.
            DateTime dt = DateTime.Now;
            Console.WriteLine("start print:" + dt.ToString("yyyy-MM-dd HH:mm:ss"));
            // INVALID is set when the license is not valid or has zero or fewer days left; for
            // example, IS_VALID true with EXP_DAYS 0 still sets it.
            this.INVALID = (!Dalreza.Config.License.IS_VALID) || !(Dalreza.Config.License.EXP_DAYS > 0);
            Job = job;
            // The template takes its sizes from this label instance, so the PDF branches that read
            // job.Templet.PaperWidth and PaperHeight see the same values as paperWidth and
            // paperHeight.
            job.Templet.LabelWidth = this.labelWidth;
            job.Templet.LabelHeight = this.labelHeight;
            job.Templet.PaperWidth = this.paperWidth;
            job.Templet.PaperHeight = this.paperHeight;
            // printerName0 is the name used for spooling, raw sends and the driver lookup; it is
            // refreshed when an empty name is replaced by the system default printer.
            this.printerName0 = Job.PrinterName;
            if (Job.PrinterName.Equals(""))
            {
                Job.PrinterName = BradeNex.Framework.Util.UtilPrinter.DefaultPrinterName;
                this.printerName0 = Job.PrinterName;
            }

            // Color.Empty means no override; any other color is applied to the elements before
            // rendering.
            if (Job.SPECIFIED_COLOR != Color.Empty)
            {
                SetElementColor(Job.SPECIFIED_COLOR);
            }
            // pages is the number of data rows, one per label, and the rendering helpers use it
            // together with page.
            pages = Job.RipeData.Count;
            if (pages == 0)
            {
                // With no rows nothing is rendered: the user gets a message and Print returns
                // before the paging fields are reset.
                BradeNex.Framework.Util.UtilMessage.ShowMessage("缺少打印数据。");
                return;
            }

            // These fields live on the instance and are reset here so that values from a previous
            // job printed with the same label do not carry over.
            page = 0;
            copy = 0;
            row = 0;
            col = 0;
            // Both resolutions start at labelPoint; only the desktop branch replaces them with a
            // value from the request.
            dpiX = labelPoint;
            dpiY = labelPoint;
            dtStart = System.DateTime.Now;
            Rotate = 0;
            // Job.Rotate is copied only when UtilNumber.NotNULL accepts it; otherwise Rotate stays
            // 0.
            if (BradeNex.Framework.Util.UtilNumber.NotNULL(Job.Rotate))
            {
                Rotate = Job.Rotate;
            }
            // Desktop output: the request may override printerDpi (default is the current dpiX)
            // and threshoding (default is the current value), and dpiY is set equal to dpiX.
            if (Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToDesktop))
            {
                dpiX = job.EntityReq.GetInt("printerDpi", (int)dpiX);
                dpiY = dpiX;
                threshoding = (byte)job.EntityReq.GetInt("threshoding", threshoding);
                PrintToDesktop(job.Id, true);
            }
            else if (Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToPDFSharp))
            {
                // PDFSharp output always goes to the same file name in the image desktop folder,
                // and any existing file is deleted first so this run replaces it.
                string filename = Path.Combine(PrintWorker.Config.ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "always.pdf");
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                PrintToPDFSharp(job.Id, filename);
            }
            else if (Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToImage))
            {
                // Image output is written as BMP to job.Fullname, with Format1bppIndexed set on
                // the job before rendering.
                job.Format1bppIndexed = true;
                PrintToImages(job.Id, job.Fullname, ImageFormat.Bmp);
            }
            else if (Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToBase64))
            {
                // A non-blank bgColor is parsed as an HTML color such as "#FFFFFF" or a named
                // color; ColorTranslator.FromHtml throws on text it cannot parse, and a null or
                // blank value leaves backgroundColor unchanged.
                if (bgColor != null && bgColor.Trim().Length > 0)
                {
                    backgroundColor = ColorTranslator.FromHtml(this.bgColor);
                }
                PrintToBase64(job.Id);
            }
            else if (Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToBase64_1))
            {
                // The tick count gives a folder name for this call under the startup path, so
                // these PNGs are not mixed with other files; the whole folder is deleted at the
                // end of the branch.
                string id = DateTime.Now.Ticks.ToString();
                string imgDir = Path.Combine(Application.StartupPath, id);
                Directory.CreateDirectory(imgDir);
                if (bgColor != null && bgColor.Trim().Length > 0)
                {
                    backgroundColor = ColorTranslator.FromHtml(this.bgColor);
                }
                // Every PNG PrintToImages writes into imgDir is found again by the *.png search
                // below.
                PrintToImages(job.Id, imgDir, ImageFormat.Png);
                string[] images = Directory.GetFiles(imgDir, "*.png");
                // With several pages, up to the first ten are stacked into one image; with a
                // single page, its PNG bytes are sent as they are.
                if (images.Length > 1)
                {
                    // Image.FromStream needs its stream to stay open while the image is in use, so
                    // the width, height and resolution are read inside this using block. A
                    // FileStream opened with FileAccess.Read shares read access, which lets the
                    // loop below open the first file a second time.
                    using (FileStream fs = new FileStream(images[0], FileMode.Open, FileAccess.Read))
                    {
                        Image i = Image.FromStream(fs);
                        // Example: 3 PNGs of height 200 give downLoadCount 3 and a canvas height
                        // of 3*200 + 2*IMAGE_MARGIN, with image k placed at y = (200 +
                        // IMAGE_MARGIN) * k; with 25 PNGs, only the first 10 are used.
                        int downLoadCount = 10;
                        if (images.Length < downLoadCount)
                        {
                            downLoadCount = images.Length;
                        }
                        Bitmap target = new Bitmap(i.Width, i.Height * downLoadCount + PrintWorker.Config.ProjectConfig.IMAGE_MARGIN * (downLoadCount - 1));
                        target.SetResolution(i.HorizontalResolution, i.VerticalResolution);
                        Graphics g = Graphics.FromImage(target);
                        // Clearing the canvas to black leaves the IMAGE_MARGIN gaps between
                        // stacked images black.
                        g.Clear(Color.Black);
                        for (int k = 0; k < downLoadCount; k++)
                        {
                            using (FileStream fsk = new FileStream(images[k], FileMode.Open, FileAccess.Read))
                            {
                                Image ik = Image.FromStream(fsk);
                                // DrawImageUnscaled places each page at its offset without
                                // resizing, and the offsets are computed from the first page's
                                // height.
                                g.DrawImageUnscaled(ik, new Point(0, (i.Height + PrintWorker.Config.ProjectConfig.IMAGE_MARGIN) * k));
                            }
                        }
                        // The stacked 24-bit canvas is reduced to 1 bit per pixel, given the first
                        // page's resolution again, and returned as one Base64 PNG.
                        Bitmap bit = ConvertTo24bppTo1bpp(target);
                        bit.SetResolution(i.HorizontalResolution, i.VerticalResolution);
                        MemoryStream ms = new MemoryStream();
                        bit.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                        List<string> images0 = new List<string>();
                        images0.Add(Convert.ToBase64String(ms.ToArray()));
                        PrintWorker.Job.JobStatus.JobImage(Job.Id, images0);
                    }
                }
                else
                {
                    List<string> images0 = new List<string>();
                    // Single-page case: the file bytes are Base64-encoded directly, without the
                    // 1bpp conversion.
                    byte[] bytes = File.ReadAllBytes(images[0]);
                    images0.Add(Convert.ToBase64String(bytes));
                    PrintWorker.Job.JobStatus.JobImage(Job.Id, images0);
                }
                // The temporary folder and its PNGs are removed recursively once the Base64 result
                // has been handed to JobStatus.
                Directory.Delete(imgDir, true);
            }
            else if (Job.PrinterName.StartsWith(@"\\?\usb"))
            {
                string id = DateTime.Now.Ticks.ToString();
                // A trailing backslash is ensured so the tick id becomes a subfolder rather than
                // being appended to the last folder's name.
                string startUpPath = Application.StartupPath.EndsWith("\\") ? Application.StartupPath : Application.StartupPath + "\\";
                startUpPath += id;
                Directory.CreateDirectory(startUpPath);
                PrintToImages(job.Id, startUpPath, System.Drawing.Imaging.ImageFormat.Png);
                // Every PNG in the folder is sent, so the number of printed pages equals the
                // number of files PrintToImages wrote.
                string[] images = Directory.GetFiles(startUpPath, "*.png");

                BradeNex.Framework.Util.UtilUsbDevice usbDevice = new BradeNex.Framework.Util.UtilUsbDevice();

                // The device is opened before any commands are built, and CloseDevice below ends
                // the session after all images are sent.
                int res = usbDevice.OpenUsbDevice1(Job.PrinterName);
                // Landscape adds a quarter turn to Job.Rotate, except that -1314159 is replaced by
                // 90 instead of incremented; for example, 0 becomes 90 and 90 becomes 180. The
                // PNGs are already rendered at this point, so the adjusted value only steers the
                // width and height order in the SIZE and Q/q commands.
                if (landscape)
                {
                    if (Job.Rotate == -1314159)
                    {
                        Job.Rotate = 90;
                    }
                    else
                    {
                        Job.Rotate += 90;
                    }
                }
                // TSPL is the default. Each PRINTER_VID_PID entry whose KEY occurs in the device
                // path (case-insensitive) sets the language from CODE, and because the loop does
                // not stop, the last matching entry wins.
                string language = "TSPL";
                List<Hashtable> VIDs_PIDs = PrintWorker.Cloud.CloudConfig.PRINTER_VID_PID;
                for (int i = 0; i < VIDs_PIDs.Count; i++)
                {
                    Hashtable ht = (Hashtable) VIDs_PIDs[i];
                    string vidPid = (string)ht["KEY"];
                    if (Job.PrinterName.IndexOf(vidPid, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        language = (string)ht["CODE"];
                    }
                }

                if (language.Equals("TSPL", StringComparison.OrdinalIgnoreCase))
                {
                    // SIZE lists width then height in millimetres; at 90 or 270 degrees the two
                    // are swapped, so 60 by 40 paper sends "SIZE 40 mm,60 mm".
                    if (Job.Rotate == 90 || Job.Rotate == 270)
                    {
                        usbDevice.Send("SIZE " + this.paperHeight.ToString() + " mm," + this.paperWidth.ToString() + " mm" + "\r\n");
                    }
                    else
                    {
                        usbDevice.Send("SIZE " + this.paperWidth.ToString() + " mm," + this.paperHeight.ToString() + " mm" + "\r\n");
                    }
                    // AUTODETECT and CLS are sent once before the pages; each page sends CLS again
                    // after PRINT 1, so the next BITMAP starts on an empty buffer.
                    usbDevice.Send("AUTODETECT\r\n");
                    usbDevice.Send("CLS\r\n");
                    for (int i = 0; i < images.Length; i++)
                    {
                        int width, height;
                        // BmpToBit reads the PNG back and returns its bitmap bytes, along with the
                        // width and height values that go into the header.
                        var bytes = BmpToBit(images[i], true, out width, out height);
                        // Each page is one binary command: the header "BITMAP 0,0,w,h,0," encoded
                        // in GBK, then the bitmap bytes, then 0x0d 0x0a. The buffer is sized as
                        // header plus data plus 2 for those two bytes.
                        string flag = "BITMAP 0,0," + width.ToString() + "," + height.ToString() + ",0,";
                        byte[] flagBytes = Encoding.GetEncoding("GBK").GetBytes(flag);
                        byte[] bytes0 = new byte[flagBytes.Length + bytes.Length + 2];
                        Array.Copy(flagBytes, 0, bytes0, 0, flagBytes.Length);
                        Array.Copy(bytes, 0, bytes0, flagBytes.Length, bytes.Length);
                        bytes0[bytes0.Length - 2] = 0x0d;
                        bytes0[bytes0.Length - 1] = 0x0a;
                        usbDevice.Send(bytes0);
                        usbDevice.Send("PRINT 1\r\n");
                        usbDevice.Send("CLS" + "\r\n");
                    }
                }
                else if (language.Equals("ZPL", StringComparison.OrdinalIgnoreCase))
                {
                    // ZPL pages are sent as separate ^XA ... ^XZ formats, each with a ^FO0,0
                    // origin and a ^GFB binary graphic field.
                    for (int i = 0; i < images.Length; i++)
                    {
                        StringBuilder str = new StringBuilder();
                        usbDevice.Send("^XA");
                        usbDevice.Send("^FO0,0");
                        int width, height;
                        var bytes = BmpToBit(images[i], false, out width, out height);
                        // ^GFB gets the payload byte count twice, then the width value from
                        // BmpToBit, and the binary data follows directly after the last comma.
                        string flag = string.Format("^GFB,{0},{1},{2},", bytes.Length, bytes.Length, width);
                        byte[] flagBytes = Encoding.GetEncoding("GBK").GetBytes(flag);
                        byte[] bytes0 = new byte[flagBytes.Length + bytes.Length];
                        Array.Copy(flagBytes, 0, bytes0, 0, flagBytes.Length);
                        Array.Copy(bytes, 0, bytes0, flagBytes.Length, bytes.Length);
                        usbDevice.Send(bytes0);
                        // str holds only the closing ^XZ plus the line break that AppendLine adds.
                        str.AppendLine("^XZ");
                        usbDevice.Send(str.ToString());
                    }
                }
                else if (language.Equals("CPCL", StringComparison.OrdinalIgnoreCase))
                {
                    for (int i = 0; i < images.Length; i++)
                    {
                        StringBuilder str = new StringBuilder();
                        // The CPCL header is "! 0 dpiX dpiY height 1", with height in dots
                        // computed from paperHeight in mm; for example, 40 mm at 203 dpi gives
                        // (int)(40/25.4*203) = 319.
                        str.Append(string.Format("! 0 {0} {1} {2} 1\r\n", dpiX, dpiY, (int)(paperHeight / 25.4 * dpiY)));
                        int width, height1;
                        var bytes = BmpToBit(images[i], false, out width, out height1);
                        // EG takes the width, the height and position 0,0, followed by the bitmap
                        // bytes as a hex string; each page ends with PRINT.
                        string flag = string.Format("EG {0} {1} 0 0 ", width, height1);
                        str.Append(flag);
                        string body = BradeNex.Framework.Util.UtilString.BytesToHexString(bytes, false);
                        str.Append(body);
                        str.Append("\r\n");
                        str.Append("PRINT\r\n");
                        usbDevice.Send(str.ToString());
                    }
                }
                else if (language.Equals("PPLE", StringComparison.OrdinalIgnoreCase))
                {
                    // Q sets the label length plus a 2 mm gap in dots, and q sets the width in
                    // dots, each computed as mm*dpiX/25.4 and truncated; at 203 dpi, a 30 mm
                    // height gives Q239,15. Multiples of 180 (and -1314159) keep the height as the
                    // length; other rotations swap width and height.
                    if (Job.Rotate == -1314159 || Job.Rotate % 180 == 0)
                    {
                        usbDevice.Send("Q" + ((int)(this.paperHeight * dpiX / 25.4)).ToString() + "," + ((int)(2 * dpiX / 25.4)).ToString() + "\r\n");
                        usbDevice.Send("q" + ((int)(this.paperWidth * dpiX / 25.4)).ToString() + "\r\n");
                    }
                    else
                    {
                        usbDevice.Send("Q" + ((int)(this.paperWidth * dpiX / 25.4)).ToString() + "," + ((int)(2 * dpiX / 25.4)).ToString() + "\r\n");
                        usbDevice.Send("q" + ((int)(this.paperHeight * dpiX / 25.4)).ToString() + "\r\n");
                    }
                    // JF is sent once, before any image data.
                    usbDevice.Send("JF\r\n");
                    MemoryStream ms = new MemoryStream();
                    for (int i = 0; i < images.Length; i++)
                    {
                        int width, height;
                        var bytes = BmpToBit(images[i], true, out width, out height);
                        // Each page becomes a GW0,0,w,h, header plus bitmap bytes, followed by a
                        // fixed nine-byte trailer that starts and ends with 0x0d 0x0a.
                        string flag = string.Format("GW0,0,{0},{1},", width, height);
                        byte[] flagBytes = Encoding.GetEncoding("GBK").GetBytes(flag);
                        byte[] bytes0 = new byte[flagBytes.Length + bytes.Length];
                        Array.Copy(flagBytes, 0, bytes0, 0, flagBytes.Length);
                        Array.Copy(bytes, 0, bytes0, flagBytes.Length, bytes.Length);
                        ms.Write(bytes0, 0, bytes0.Length);
                        ms.WriteByte(0x0d);
                        ms.WriteByte(0x0a);
                        ms.WriteByte(0x4e);
                        ms.WriteByte(0x0d);
                        ms.WriteByte(0x0a);
                        ms.WriteByte(0x57);
                        ms.WriteByte(0x31);
                        ms.WriteByte(0x0d);
                        ms.WriteByte(0x0a);
                        // The buffer is flushed whenever it passes 512000 bytes, so the device
                        // receives chunks of about that size; whatever is left is sent after the
                        // loop.
                        if (ms.Length > 512000)
                        {
                            usbDevice.Send(ms.ToArray());
                            ms = new MemoryStream();
                        }
                    }
                    if (ms.Length > 0)
                    {
                        usbDevice.Send(ms.ToArray());
                    }
                }

                // Errors deleting the folder are logged rather than thrown, so a leftover file
                // does not fail a job that has already been sent.
                usbDevice.CloseDevice();
                try
                {
                    Directory.Delete(startUpPath, true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
            else if (job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_TSPL))
            {
                // Portrait Bluetooth TSPL uses PrintToSets, which returns Base64 command strings;
                // only the first one is stored as the job image.
                if (!landscape)
                {
                    Console.WriteLine("start PrintToTSPLs:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                    List<string> images = PrintToSets(Job.Id, PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_TSPL);
                    Console.WriteLine("finish PrintToTSPLs:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                    string bytesBase64String = images[0];
                    // On a developer PC, the decoded commands are also saved as m.tspl.
                    if (PrintWorker.Config.ProjectConfig.IS_DEVELOPER_PC)
                    {
                        File.WriteAllBytes(UtilFile.Combine(PrintWorker.Config.ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "m.tspl"), Convert.FromBase64String(bytesBase64String));
                    }
                    List<string> images0 = new List<string>() { bytesBase64String };
                    PrintWorker.Job.JobStatus.JobImage(Job.Id, images0);
                    // AddRipeData with "0,0" followed by uploadPrintResult closes the job record
                    // in the Bluetooth branches; only CPCL stores a real width and height instead.
                    PrintWorker.Job.JobBase.AddRipeData(Job.Id, "0,0");
                    uploadPrintResult();
                }
                else
                {
                    // Landscape Bluetooth TSPL sets Job.Rotate to 90 before rendering. It then
                    // builds one self-contained program per PNG: SIZE, AUTODETECT, CLS, BITMAP,
                    // PRINT 1, CLS.
                    Job.Rotate = 90;
                    string id = DateTime.Now.Ticks.ToString();
                    string startUpPath = Application.StartupPath.EndsWith("\\") ? Application.StartupPath : Application.StartupPath + "\\";
                    startUpPath += id;
                    Directory.CreateDirectory(startUpPath);
                    PrintToImages(job.Id, startUpPath, ImageFormat.Png);
                    string[] images = Directory.GetFiles(startUpPath, "*.png");
                    List<string> images0 = new List<string>();
                    System.IO.MemoryStream ms0 = new System.IO.MemoryStream();
                    for (int i = 0; i < images.Length; i++)
                    {
                        // byess collects the parts of one page's program in send order; the text
                        // parts use Encoding.Default while the BITMAP header uses GBK.
                        List<byte[]> byess = new List<byte[]>();
                        string str0;
                        if (Job.Rotate == 90 || Job.Rotate == 270)
                        {
                            str0 = "SIZE " + this.paperHeight.ToString() + " mm," + this.paperWidth.ToString() + " mm" + "\r\n";
                            byess.Add(System.Text.Encoding.Default.GetBytes(str0));
                        }
                        else
                        {
                            str0 = "SIZE " + this.paperWidth.ToString() + " mm," + this.paperHeight.ToString() + " mm" + "\r\n";
                            byess.Add(System.Text.Encoding.Default.GetBytes(str0));
                        }
                        str0 = "AUTODETECT\r\n";
                        byess.Add(System.Text.Encoding.Default.GetBytes(str0));
                        str0 = "CLS\r\n";
                        byess.Add(System.Text.Encoding.Default.GetBytes(str0));
                        int width0, height0;
                        var bytes2 = BmpToBit(images[i], true, out width0, out height0);
                        string flag2 = "BITMAP 0,0," + width0.ToString() + "," + height0.ToString() + ",0,";
                        byte[] flagBytes0 = Encoding.GetEncoding("GBK").GetBytes(flag2);
                        byte[] bytes02 = new byte[flagBytes0.Length + bytes2.Length + 2];
                        Array.Copy(flagBytes0, 0, bytes02, 0, flagBytes0.Length);
                        Array.Copy(bytes2, 0, bytes02, flagBytes0.Length, bytes2.Length);
                        bytes02[bytes02.Length - 2] = 0x0d;
                        bytes02[bytes02.Length - 1] = 0x0a;
                        byess.Add(bytes02);
                        str0 = "PRINT 1\r\n";
                        byess.Add(System.Text.Encoding.Default.GetBytes(str0));
                        str0 = "CLS\r\n";
                        byess.Add(System.Text.Encoding.Default.GetBytes(str0));
                        // Two passes join the parts: the first sums their lengths to size the
                        // buffer, the second copies each part in at the running offset length1.
                        int length0 = 0;
                        for (int k = 0; k < byess.Count; k++)
                        {
                            length0 += byess[k].Length;
                        }
                        byte[] bytes0 = new byte[length0];
                        int length1 = 0;
                        for (int k = 0; k < byess.Count; k++)
                        {
                            Array.Copy(byess[k], 0, bytes0, length1, byess[k].Length);
                            length1 += byess[k].Length;
                        }
                        if (PrintWorker.Config.ProjectConfig.IS_DEVELOPER_PC)
                        {
                            File.WriteAllBytes(UtilFile.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), "tspl.txt"), bytes0);
                        }
                        // Each page adds one Base64 entry, so images0 has as many entries as PNGs
                        // were found.
                        images0.Add(Convert.ToBase64String(bytes0));
                    }
                    PrintWorker.Job.JobStatus.JobImage(Job.Id, images0);
                    PrintWorker.Job.JobBase.AddRipeData(Job.Id, "0,0");
                    uploadPrintResult();
                    try
                    {
                        Directory.Delete(startUpPath, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
            else if (job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_ZPL))
            {
                // ZPL over Bluetooth passes every PrintToSets entry to JobImage, whereas portrait
                // TSPL keeps only the first.
                Console.WriteLine("start PrintToZPLs:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                List<string> images = PrintToSets(Job.Id, PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_ZPL);
                Console.WriteLine("finish PrintToZPLs:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                string bytesBase64String = images[0];
                PrintWorker.Job.JobStatus.JobImage(Job.Id, images);
                PrintWorker.Job.JobBase.AddRipeData(Job.Id, "0,0");
                uploadPrintResult();
            }
            else if (job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_CPCL))
            {
                // CPCL over Bluetooth renders a single PNG named after TaskID in the startup
                // folder, by pointing Job.Fullname at that path before calling PrintToDesktop.
                string id = DateTime.Now.Ticks.ToString();
                string startUpPath = Application.StartupPath.EndsWith("\\") ? Application.StartupPath : Application.StartupPath + "\\";
                string bitFullname = startUpPath + job.TaskID.ToString() + ".png";
                Job.Fullname = bitFullname;
                PrintToDesktop(Job.Id, false);

                StringBuilder str = new StringBuilder();
                // Same header layout as the USB CPCL branch, except that the last field is
                // job.Copies instead of 1.
                str.Append(string.Format("! 0 {0} {1} {2} {3}\r\n", dpiX, dpiY, (int)(paperHeight / 25.4 * dpiY), job.Copies));
                int width, height;
                var bytes = BmpToBit(bitFullname, false, out width, out height);
                string flag = string.Format("EG {0} {1} 0 0 ", width, height);
                str.Append(flag);
                string body = BradeNex.Framework.Util.UtilString.BytesToHexString(bytes, false);
                str.Append(body);
                str.Append("\r\n");
                str.Append("PRINT\r\n");

                // The PNG is deleted once BmpToBit has read it; the whole program is then UTF-8
                // encoded and Base64-encoded as the job image.
                File.Delete(bitFullname);

                string send = Convert.ToBase64String(Encoding.UTF8.GetBytes(str.ToString()));
                if (PrintWorker.Config.ProjectConfig.IS_DEVELOPER_PC)
                {
                    File.WriteAllText(BradeNex.Framework.Util.UtilFile.Combine(PrintWorker.Config.ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, "m.cpcl"), send);
                }
                List<string> images = new List<string>() { send };
                PrintWorker.Job.JobStatus.JobImage(Job.Id, images);
                // Unlike the other Bluetooth branches, the ripe-data record holds the bitmap width
                // and height from BmpToBit.
                PrintWorker.Job.JobBase.AddRipeData(Job.Id, width.ToString() + "," + height.ToString());
                uploadPrintResult();
            }
            else if (job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_DP))
            {
                // DP output is both returned as a job image and written as a file on the desktop.
                Console.WriteLine("start PrintToDPs:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                List<string> images = PrintToSets(Job.Id, PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_DP);
                Console.WriteLine("finish PrintToDPs:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                string bytesBase64String = images[0];
                // An empty job.Fullname falls back to m_small.dp; CombineWithinFolder throws
                // ArgumentException if the name resolves outside the desktop, for example
                // "..\m.dp".
                string filename = job.Fullname;
                if (UtilString.IsEmpty(filename))
                {
                    filename = "m_small.dp";
                }
                File.WriteAllBytes(CombineWithinFolder(UtilFile.DesktopPath(), filename), Convert.FromBase64String(bytesBase64String));
                List<string> images0 = new List<string>() { bytesBase64String };
                PrintWorker.Job.JobStatus.JobImage(Job.Id, images0);
                PrintWorker.Job.JobBase.AddRipeData(Job.Id, "0,0");
                uploadPrintResult();
            }
            else if (Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ValdalioPrintToPDF_1))
            {
                // Rotation and landscape are saved and then cleared so PrintToImages renders
                // upright pages; the rotation is applied per PDF page through page.Rotate, and
                // landscape is restored on the instance afterwards.
                int Rotate = this.Rotate;
                bool landscape = this.landscape;
                Job.Rotate = 0;
                this.landscape = false;

                string fullname = Job.Fullname;
                // An empty Fullname becomes a timestamped MASO_yyyyMMddHHmmss.pdf on the desktop
                // and is written back to the job.
                if (fullname.Length == 0)
                {
                    fullname = BradeNex.Framework.Util.UtilFile.DesktopFile("MASO_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf");
                    job.Fullname = fullname;
                }
                string id = DateTime.Now.Ticks.ToString();
                string dir = Path.Combine(Application.StartupPath, id);       //生成图片目录
                Directory.CreateDirectory(dir);
                PrintToImages(job.Id, dir, ImageFormat.Png);
                // Each PNG becomes one PDF page of the template's paper size.
                string[] images = Directory.GetFiles(dir, "*.png");
                PdfSharp.Pdf.PdfDocument document = new PdfSharp.Pdf.PdfDocument();
                for (int i = 0; i < images.Length; i++)
                {
                    byte[] bytes = File.ReadAllBytes(images[i]);
                    MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length, true, true);
                    XImage img = XImage.FromStream(ms);
                    PdfSharp.Pdf.PdfPage page = document.AddPage();
                    // The page size is set in millimetres, and the image is drawn to fill the page
                    // in points (mm*72/25.4); 100 mm wide paper gives about 283.46 points.
                    XUnit paperWidth = new XUnit(job.Templet.PaperWidth, XGraphicsUnit.Millimeter);
                    XUnit paperHeight = new XUnit(job.Templet.PaperHeight, XGraphicsUnit.Millimeter);
                    page.Width = paperWidth;
                    page.Height = paperHeight;
                    XGraphics gfx = XGraphics.FromPdfPage(page);
                    gfx.DrawImage(img, new XRect(0, 0, job.Templet.PaperWidth * 72 / 25.4, job.Templet.PaperHeight * 72 / 25.4));
                    // page.Rotate is the saved rotation plus 90 when landscape, so 90 with
                    // landscape gives 180; when both are unset, the page keeps no rotation.
                    if (Rotate != 0 || landscape)
                    {
                        page.Rotate = Rotate + (landscape ? 90 : 0);
                    }
                }
                // The PDF is written to Fullname and also returned Base64-encoded; this branch
                // reports with uploadPrintResultAsync, while the others call uploadPrintResult.
                MemoryStream ms0 = new MemoryStream();
                document.Save(ms0);
                byte[] buffer = ms0.ToArray();
                File.WriteAllBytes(fullname, buffer);
                Directory.Delete(dir, true);
                this.landscape = landscape;
                List<string> images0 = new List<string>();
                images0.Add(Convert.ToBase64String(buffer));
                PrintWorker.Job.JobStatus.JobImage(Job.Id, images0);
                Log.Info("打印耗时：" + (System.DateTime.Now - dtStart).TotalSeconds.ToString() + "秒");
                uploadPrintResultAsync();
            }
            else if (Job.PrinterName.Equals(PrintWorker.Config.ProjectConfig.ALWAYS_PRINT_TO_PDF))
            {
                // Prints through the printer named by MicrosoftPrintToPdf into a file, then
                // adjusts that file with PdfRotate and ModifyPdfPaperSize.
                bool use = false;
                // Unlike the PDF_1 branch, the saved rotation comes from Job.Rotate rather than
                // the Rotate field; Job.Rotate and landscape are cleared so Pd_PrintPage draws
                // upright pages.
                int Rotate = Job.Rotate;
                bool landscape = this.landscape;
                Job.Rotate = 0;
                this.landscape = false;

                int width = UtilPrinter.GetPaperSizeByMM(paperWidth);
                int height = UtilPrinter.GetPaperSizeByMM(paperHeight);

                string paperName = "MASO_" + paperWidth.ToString() + "*" + paperHeight.ToString();
                string paperName1 = UtilPrinter.GetOptimalDefaultPrinterName(PrintWorker.Config.ProjectConfig.MicrosoftPrintToPdf);
                PaperSize size = new PaperSize(paperName, width, height);
                PrintDocument pd = new PrintDocument();
                pd.PrinterSettings.PrinterName = PrintWorker.Config.ProjectConfig.MicrosoftPrintToPdf;

                if (use)
                {
                    pd.DefaultPageSettings.PaperSize = size;
                    pd.PrinterSettings.DefaultPageSettings.PaperSize = size;
                }
                else
                {
                    // Selects the driver's paper size named exactly "A3"; if no size has that
                    // name, the printer's default paper stays, and ModifyPdfPaperSize is later
                    // called with paperWidth and paperHeight.
                    foreach (PaperSize ps in pd.PrinterSettings.PaperSizes)
                    {
                        if (ps.PaperName.Equals("A3"))
                        {
                            pd.DefaultPageSettings.PaperSize = ps;           //直接这样设置应该就可以了
                            pd.PrinterSettings.DefaultPageSettings.PaperSize = ps;
                            break;
                        }
                    }
                }
                // With no Fullname, the output is MASO.pdf on the desktop, or a timestamped name
                // if that file already exists; a given name is passed through
                // UtilFile.DesktopFile.
                if (UtilString.IsEmpty(Job.Fullname))
                {
                    Job.Fullname = UtilFile.DesktopFile("MASO.pdf");
                    if (File.Exists(Job.Fullname))
                    {
                        Job.Fullname = UtilFile.DesktopFile("MASO_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".pdf");
                    }
                }
                else
                {
                    Job.Fullname = UtilFile.DesktopFile(Job.Fullname);
                }
                // PrintToFile together with PrintFileName makes the spooler write its output to
                // that path.
                pd.PrinterSettings.PrintFileName = Job.Fullname;
                pd.PrinterSettings.PrintToFile = true;
                // With more than one label column per page, MaximumCopies is limited to 1.
                if (pageCols > 1)
                {
                    Job.MaximumCopies = 1;    
                }
                // FLAG_SILENCE uses a plain StandardPrintController so no progress dialog appears;
                // otherwise the same controller is wrapped in a status dialog.
                if (job.FLAG_SILENCE)
                {
                    pd.PrintController = new StandardPrintController();
                }
                else
                {
                    pd.PrintController = new PrintControllerWithStatusDialog(new StandardPrintController());
                }
                pd.DocumentName = Job.TaskName;
                // The Pd_PrintPage handler draws the pages during pd.Print(); the PDF file is
                // adjusted only after that call has returned.
                pd.PrintPage += new PrintPageEventHandler(Pd_PrintPage);
                pd.Print();
                // The saved rotation and landscape are applied to the finished file, and landscape
                // is then restored on the instance.
                UtilBradenexLabel.PdfRotate(Job.Fullname, Rotate, landscape);
                this.landscape = landscape;
                uploadPrintResult();
                Log.Info("打印耗时：" + (System.DateTime.Now - dtStart).TotalSeconds.ToString() + "秒");
                if (use)
                {
                    UtilPrinterHelper.DeleteCustomPaperSize(paperName1, paperName);
                }
                else
                {
                    UtilBradenexLabel.ModifyPdfPaperSize(Job.Fullname, paperWidth, paperHeight, "");
                }
            }
            else
            {
                // Any other name is a real printer; its driver name decides between raw command
                // output for RFID labels and a normal PrintDocument run.
                string deviceDriverName = PrintWorker.Printer.UtilPrinterDriver.GetDriverName(this.printerName0);

                bool oRfidWritable = false;
                string printFile = PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_PPLE;
                // printFile starts as the PPLE identifier. When the driver name contains one of
                // four substrings (case-insensitive), the elements are checked for an rfid type;
                // the first substring keeps PPLE and the other three switch to ZPL.
                if (deviceDriverName != null && (deviceDriverName.IndexOf("postek", StringComparison.OrdinalIgnoreCase) >= 0 || deviceDriverName.IndexOf("ZDesigner", StringComparison.OrdinalIgnoreCase) >= 0 || deviceDriverName.IndexOf("Zebra", StringComparison.OrdinalIgnoreCase) >= 0 || deviceDriverName.IndexOf("XT3000", StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    for (int i = 0; i < this.elements.Length; i++)
                    {
#pragma warning disable CC0031 // Check for null before calling a delegate
                        if (this.elements[i].head.ElementType.Equals("rfid"))
#pragma warning restore CC0031 // Check for null before calling a delegate
                        {
                            oRfidWritable = true;
                            break;
                        }
                    }
                    if (deviceDriverName.IndexOf("postek", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        printFile = PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_PPLE;
                    }
                    else
                    {
                        printFile = PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_ZPL;
                    }
                }

                // RFID labels are sent as raw commands from PrintToSets instead of being drawn
                // through PrintDocument.
                if (oRfidWritable)
                {
                    Log.Info("start " + printFile + ":" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                    List<string> images = PrintToSets(Job.Id, printFile);
                    Log.Info("finish " + printFile + ":" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());

                    //每100条发一次指令
                    int step = (int)Math.Ceiling(images.Count / (float)100);
                    // Entries are sent in batches of 100, with step = ceil(count/100); for
                    // example, 250 entries give three batches of 100, 100 and 50, each decoded
                    // from Base64 and concatenated.
                    for (int i = 0; i < step; i++)
                    {
                        System.IO.MemoryStream temp = new MemoryStream();
                        for (int j = 100 * i; j < 100 * (i + 1) && j < images.Count; j++)
                        {
                            byte[] bytesTemp = Convert.FromBase64String(images[j]);
                            temp.Write(bytesTemp, 0, bytesTemp.Length);
                        }
                        byte[] bytes = temp.ToArray();
                        if (PrintWorker.Config.ProjectConfig.IS_DEVELOPER_PC)
                        {
                            File.WriteAllBytes(UtilFile.Combine(PrintWorker.Config.ProjectConfig.PATH_VALDALIO_IMG_DESKTOP, string.Format("mzpl_{0}.code", i)), bytes);
                        }
                        
                        // Each batch goes straight to printerName0 as raw bytes and is followed by
                        // a 10-second pause, including after the last batch.
                        PrintWorker.PrintWorker.RawPrinterHelper.SendBytesToPrinter(this.printerName0, bytes);

                        Thread.Sleep(10000);
                    }
                    uploadPrintResult();
                }
                else
                {
                    // Spooler path: builds a custom PaperSize from the label paper and prints
                    // through PrintData, with inspector variants that print only a first part of
                    // the data.
                    string paperName = "MASO_" + paperWidth.ToString() + "*" + paperHeight.ToString();
                    PrintDocument pd = new PrintDocument();
                    pd.PrinterSettings.PrinterName = this.printerName0;
                    // In cloud mode, when the default paper is neither A4 nor A3, in0 and in1 add
                    // the gap between paper size and printable area to the custom size; otherwise
                    // both stay 0.
                    int in0 = 0, in1 = 0;
                    if (PrintWorker.Config.ProjectConfig.IS_CLOUD)
                    {
                        if (pd.DefaultPageSettings.PaperSize.Kind == PaperKind.A4 || pd.DefaultPageSettings.PaperSize.Kind == PaperKind.A3)
                        {

                        }
                        else
                        {
                            in0 = (int)(pd.DefaultPageSettings.PaperSize.Width - pd.DefaultPageSettings.PrintableArea.Width);
                            in1 = (int)(pd.DefaultPageSettings.PaperSize.Height - pd.DefaultPageSettings.PrintableArea.Height);
                        }
                    }
                    // PaperSize measures in hundredths of an inch, and the values from
                    // GetPaperSizeByMM are passed straight to it.
                    int width = UtilPrinter.GetPaperSizeByMM(paperWidth);
                    int height = UtilPrinter.GetPaperSizeByMM(paperHeight);
                    PaperSize size = new PaperSize(paperName, width + in0, height + in1);
                    //纸张横向时纸张长宽相反
                    if (landscape == false && (Rotate == 90 || Rotate == 270) || landscape == true && (Rotate == 0 || Rotate == 180))
                    {
                        // Width and height swap when exactly one of landscape and a 90 or 270
                        // rotation applies: landscape false with Rotate 90 swaps, while landscape
                        // true with Rotate 90 keeps the order. in0 and in1 still add to the first
                        // and second dimension respectively.
                        paperName = height.ToString() + "*" + width.ToString();
                        size = new PaperSize(height.ToString() + "*" + width.ToString(), height + in0, width + in1);
                    }
                    // With port "30000" the Inspector class is used, otherwise InspectorHawk; each
                    // variant prints only a first part of the rows and keeps the full list in
                    // printData.
                    if (PrintWorker.Config.ProjectConfig.INSPECTOR_MODE)
                    {
                        if (PrintWorker.Config.ProjectConfig.INSPECTOR_SERVER_PORT == "30000")
                        {
                            // If the inspector cannot be restarted, the lights are switched, a
                            // warning dialog is shown, and Print returns without printing or
                            // uploading a result.
                            if (!PrintWorker.VLabel.Inspector.Restart())
                            {
                                PrintWorker.VLabel.Inspector.CloseLight(2);
                                PrintWorker.VLabel.Inspector.OpenLight(0);
                                MessageBox.Show("无法连接到霍克检测，请先启动检测后打印。", "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                PrintWorker.VLabel.Inspector.CloseLight(0);
                                PrintWorker.VLabel.Inspector.OpenLight(2);
                                return;
                            }

                            PrintWorker.VLabel.Inspector.Printing = true;
                            PrintWorker.VLabel.Inspector.OpenLight(2);
                            PrintWorker.VLabel.Inspector.onReceivedInspectorData += new PrintWorker.VLabel.Inspector.ReceivedInspectorData(Inspector_onReceivedInspectorData);
                            PrintWorker.VLabel.Inspector.InspectorData = Job.InspectorData;

                            // printData keeps all rows and psBlank keeps the paper size, while
                            // Job.RipeData is cut to the first row (the loop stops at i < 1);
                            // PrintData then prints one label with pages 1, and PrintStopped is
                            // set afterwards.
                            printData = Job.RipeData;
                            psBlank = size;

                            for (int i = 0; i < printData.Count && i < 1; i++)
                            {
                                currentPrintDataIndex = i;
                                List<HashMap> rd = new List<HashMap>() { (HashMap)printData[i] };
                                Job.RipeData = rd;
                                page = 0;
                                pages = currentPrintDataIndex + 1;
                                PrintData(size, Job, this.printerName0);
                            }
                            PrintWorker.Config.ProjectConfig.PrintStopped = true;
                        }
                        else
                        {
                            // With a notify port set, the first pageRows*pageCols rows are
                            // rendered as ZPL and only the first PrintToSets entry is sent raw;
                            // with 2x3 labels per page, 10 rows give 6 and 4 rows give 4.
                            if (PrintWorker.Config.ProjectConfig.InspectorResultNotifyPort != 0)
                            {
                                PrintWorker.VLabel.InspectorHawk.Printing = true;
                                PrintWorker.VLabel.InspectorHawk.InspectorData = Job.InspectorData;

                                printData = Job.RipeData;
                                psBlank = size;
                                int c = pageRows * pageCols;
                                int c0 = 0;
                                List<HashMap> rd = new List<HashMap>();
                                for (int i = 0; i < c && i < printData.Count; i++)
                                {
                                    currentPrintDataIndex = i;
                                    rd.Add((HashMap)printData[i]);
                                    c0 = c0 + 1;
                                }
                                Job.RipeData = rd;
                                page = 0;
                                pages = c0;
                                List<string> images = PrintToSets(Job.Id, PrintWorker.Config.ProjectConfig.ValdalioPrintToBlueTooth_ZPL);
                                Console.WriteLine("finish PrintToZPLs:" + (System.DateTime.Now - dt).TotalMilliseconds.ToString());
                                string bytesBase64String = images[0];
                                PrintWorker.PrintWorker.RawPrinterHelper.SendBytesToPrinter(this.printerName0, Convert.FromBase64String(bytesBase64String));
                            }
                            else
                            {
                                // Hawk path: resumes detection if it is paused, switches the
                                // inspector product to the template code and task id and reports
                                // the result, then needs a successful Restart before printing.
                                if (PrintWorker.VLabel.InspectorHawk.DetectionPaused)
                                {
                                    PrintWorker.VLabel.InspectorHawk.StartDetection();
                                }

                                if (PrintWorker.VLabel.InspectorHawk.TrySetProduct(job.Templet.Code, job.TaskID.ToString() ?? ""))
                                {
                                    PrintWorker.Config.ProjectConfig.FormPW.frmHawk.SetMessage("模板切换成功", true);
                                }
                                else
                                {
                                    PrintWorker.Config.ProjectConfig.FormPW.frmHawk.SetMessage("模板切换失败", true);
                                }


                                // PrintStopped is cleared before the restart attempt and set again
                                // only when more than one row was given.
                                PrintWorker.Config.ProjectConfig.PrintStopped = false;
                                if (!PrintWorker.VLabel.InspectorHawk.Restart())
                                {
                                    PrintWorker.VLabel.Inspector.CloseLight(2);
                                    PrintWorker.VLabel.Inspector.OpenLight(0);
                                    MessageBox.Show("无法连接到霍克检测，请先启动检测后打印。", "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    PrintWorker.VLabel.Inspector.CloseLight(0);
                                    PrintWorker.VLabel.Inspector.OpenLight(2);
                                    return;
                                }

                                PrintWorker.VLabel.InspectorHawk.Printing = true;
                                PrintWorker.VLabel.Inspector.OpenLight(2);

                                PrintWorker.VLabel.InspectorHawk.onReceivedInspectorData += new PrintWorker.VLabel.InspectorHawk.ReceivedInspectorData(InspectorHawk_onReceivedInspectorData);
                                PrintWorker.VLabel.InspectorHawk.InspectorData = Job.InspectorData;

                                printData = Job.RipeData;
                                // The full row count becomes the form's total, and after PrintData
                                // the first batch size c0 is added to its printed quantity.
                                PrintWorker.Config.ProjectConfig.FormPW.frmHawk.SetTotalQty(printData.Count);
                                psBlank = size;
                                int c = pageRows * pageCols;
                                int c0 = 0;
                                List<HashMap> rd = new List<HashMap>();
                                for (int i = 0; i < c && i < printData.Count; i++)
                                {
                                    currentPrintDataIndex = i;
                                    rd.Add((HashMap)printData[i]);
                                    c0 = c0 + 1;
                                }
                                Job.RipeData = rd;
                                page = 0;
                                pages = c0;
                                PrintData(size, Job, this.printerName0);
                                PrintWorker.Config.ProjectConfig.FormPW.frmHawk.AddPrintedQty(c0);
                                if (printData.Count > 1)
                                {
                                    PrintWorker.Config.ProjectConfig.FormPW.ShowHawk = true;
                                    PrintWorker.Config.ProjectConfig.PrintStopped = true;
                                }
                                // A non-empty INSPECTOR_TIMEOUT is parsed with int.Parse, which
                                // throws on non-numeric text; a positive value enables
                                // timerHawkTimeout.
                                if (PrintWorker.Config.ProjectConfig.INSPECTOR_TIMEOUT.Length > 0)
                                {
                                    int timeout = int.Parse(PrintWorker.Config.ProjectConfig.INSPECTOR_TIMEOUT);
                                    if (timeout > 0)
                                    {
                                        timerHawkTimeout.Enabled = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Outside inspector mode, printing is local unless the driver name
                        // contains a specific model substring, the job has InspectorData, and
                        // SetPrinter succeeds.
                        bool flagPrintLocal = true;
                        if (deviceDriverName != null && deviceDriverName.IndexOf("PX940V") >= 0)
                        {
                            if (Job.InspectorData != null)
                            {
                                if (!PrintWorker.VLabel.InspectorPX940.SetPrinter(this.printerName0))
                                {
                                    flagPrintLocal = true;
                                }
                                else
                                {
                                    // This path passes the task id and barcode positions, restarts
                                    // the command channel if it is not connected (showing a dialog
                                    // and returning if that fails), and then prints only the first
                                    // row, like the other inspector paths.
                                    PrintWorker.VLabel.InspectorPX940.SetTaskId(job.TaskID.ToString() ?? "");
                                    Dictionary<string, string> barcodePosition = Job.InspectorPosition;
                                    PrintWorker.VLabel.InspectorPX940.SetBarcodePosition(barcodePosition);
                                    flagPrintLocal = false;
                                    if (!PrintWorker.VLabel.InspectorPX940.CommandChannelConnected())
                                    {
                                        if (!PrintWorker.VLabel.InspectorPX940.Restart())
                                        {
                                            MessageBox.Show("无法连接到检测，请确认打印机已开机。", "警告信息", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                            return;
                                        }
                                    }

                                    PrintWorker.VLabel.InspectorPX940.onReceivedInspectorData += new PrintWorker.VLabel.InspectorPX940.ReceivedInspectorData(InspectorPX940_onReceivedInspectorData);


                                    PrintWorker.VLabel.InspectorPX940.Printing = true;

                                    PrintWorker.VLabel.InspectorPX940.InspectorData = Job.InspectorData;

                                    printData = Job.RipeData;
                                    psBlank = size;

                                    for (int i = 0; i < printData.Count && i < 1; i++)
                                    {
                                        currentPrintDataIndex = i;
                                        List<HashMap> rd = new List<HashMap>() { (HashMap)printData[i] };
                                        Job.RipeData = rd;
                                        page = 0;
                                        pages = 1;
                                        PrintData(size, Job, this.printerName0);
                                    }
                                    PrintWorker.Config.ProjectConfig.PrintStopped = true;
                                }
                            }
                        }
                        if (flagPrintLocal)
                        {
                            // Local printing passes the job unchanged, with all its rows, to
                            // PrintData.
                            PrintData(size, job, this.printerName0);
                        }
                    }
                    // On Windows NT, for jobs with more than 100 raw rows, printui is started with
                    // /o and a /n argument naming this machine and the printer with its quotes
                    // removed.
                    if (job.RawData != null && job.RawData.Count > 100 && Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        string com = System.Environment.MachineName;
                        System.Diagnostics.Process.Start("rundll32.exe", "printui.dll,PrintUIEntry /o /n\\\\" + com + "\\\\\"" + this.printerName0.Replace("\"", "") + "\"");
                    }
                    // uploadPrintResult runs for every spooler path that did not return early,
                    // including the inspector paths.
                    uploadPrintResult();
                }
                Log.Info("打印耗时：" + (System.DateTime.Now - dtStart).TotalSeconds.ToString() + "秒");
            }

            // Preview after printing: PreviewIndex 1 selects the first page and -1 the last (pages
            // - 1, so 5 pages give page 4); any other nonzero value is logged and reset to 0, so
            // no preview is made. pages may already have been changed by the inspector paths.
            if (job.PreviewIndex != 0)
            {
                if (job.PreviewIndex == 1)
                {
                    page = 0;
                }
                else if (job.PreviewIndex == -1)
                {
                    page = pages - 1;
                }
                else
                {
                    Log.Info("暂不支持的参数值：Job.PreviewIndex = " + job.PreviewIndex.ToString());
                    job.PreviewIndex = 0;
                }
                if (job.PreviewIndex != 0)
                {
                    PrintToBase64(job.Id);
                }
            }
        }

        /// <summary>
        /// Joins name onto baseDir and returns the full path only if it stays inside baseDir;
        /// otherwise throws ArgumentException.
        /// </summary>
        private static string CombineWithinFolder(string baseDir, string name)
        {
            string root = Path.GetFullPath(baseDir);
            // The trailing separator prevents a sibling folder sharing the prefix from passing;
            // without it, root D:\Labels would accept D:\LabelsOld\x.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." segments, and an absolute name replaces root in
            // Path.Combine, so "..\x.dp" and "C:\x.dp" both land outside root and are rejected;
            // the prefix check ignores case.
            string full = Path.GetFullPath(Path.Combine(root, name));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must stay inside the target folder: " + name);
            }
            return full;
        }
    }
}
