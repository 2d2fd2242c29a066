/*
 * Carries the PrintingErrorEnum value of a printing error event; the constructor sets it, and the
 * Error property reads or replaces it.
 */
namespace PelleDor.Printers
{
    public class PrintingErrorEventArgs
    {
        PrintingErrorEnum _error;

        public PrintingErrorEnum Error
        {
            get {
                return _error;
            }
            set {
                _error = value;
            }
        }
        public PrintingErrorEventArgs(PrintingErrorEnum error)
        {
            _error = error;
        }
    }
}
