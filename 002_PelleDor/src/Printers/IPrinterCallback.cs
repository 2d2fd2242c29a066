/*
 * Print job callbacks: start, progress as a percentage, completion with a success flag and an
 * exception, and cancellation.
 */
using System;

namespace PelleDor.Printers
{
    public interface IPrinterCallback
    {
        void PrintStart();

        /// <summary>
        /// In %
        /// </summary>
        void PrintProgressUpdate(int progress);

        void PrintOver(bool success, Exception exception);

        void PrintCanceled();

    }
}
