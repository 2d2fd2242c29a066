using PelleDor.Status;

namespace PelleDor.Printers
{
    public interface IPrinter
    {
        string DeviceName { get; }

        /// <summary>
        /// These ints correspond to DevieTypeEnum and PrinterConnectionTypeEnum.
        /// </summary>
        int DeviceType { get; }

        int ConnectionType { get; }

        /// <summary>
        /// Printer status assemble
        /// </summary>
        IStatus GetStatus();

        /// <summary>
        /// All available commands for this printer. This interface can only be called after connection established.
        /// </summary>
        ICommands GetGlobalCommands();

        /// <summary>
        /// Checking is the printer connected boolean
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// True while a connect or disconnect is still in progress.
        /// </summary>
        bool IsConnectionStateChanging { get; }
        event System.EventHandler ConnectionStatusChanged;
        /// <summary>
        /// Checking is the printer currently printing status
        /// </summary>
        bool IsBusy { get; }
        /// <summary>
        /// is printer status isprinting
        /// </summary>
        event System.EventHandler BusyStatusChanged;

        /// <summary>
        /// Starter for connection action
        /// </summary>

        void StartConnect();
    }
}
