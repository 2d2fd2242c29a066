using System;
using PelleDor.Status;

namespace PelleDor.Printers
{
    /// <summary>
    /// cover  the abstraction of  printer behaviors
    /// </summary>
    public abstract class AbstractPrinter
    {
        /// <summary>
        /// Get the connection type between printer and terminal
        /// </summary>
        public PrinterConnectionTypeEnum ConnectionType { get; protected set; }
        
        /// <summary>
        /// The device family of this printer.
        /// </summary>
        public DevieTypeEnum DeviceType { get; protected set; }

        public string Name { get; set; }

        public string Address { get; protected set; }

        public AbstractPrinter()
        { }
        public AbstractPrinter(string address)
        {
            Address = address;
        }
        /// <summary>
        /// True if printer is already connected otherwise the False.
        /// </summary>
        public abstract bool IsConnected { get; }

        /// <summary>
        /// True if the printer is connecing or disconnecting.
        /// False on Connected and Disconnected states.
        /// </summary>
        public abstract bool IsConnectionStateChanging { get; }

        /// <summary>
        /// True if printer is busy and False if not.
        /// </summary>
        public abstract bool IsBusy { get; }

        /// <summary>
        /// Raised when IsConnected or IsConnectionStateChanging changes.
        /// </summary>
        public abstract event EventHandler ConnectionStatusChanged;
        public abstract event EventHandler BusyStatusChanged;

        /// <summary>
        /// Return of printer's Status.
        /// </summary>
        public abstract IStatus GetStatus();

        /// <summary>
        /// The command set that applies to the whole printer.
        /// </summary>
        public abstract ICommands GetGlobalCommands();

        /// <summary>
        /// For async mode Start automatically reconnecting to printer.
        /// For sync mode any reconnect actions are deactivated.
        /// </summary>
        public abstract void StartConnect();

        /// <summary>
        /// Connect to printer
        /// </summary>
        /// <returns>
        /// True if sucessfully connected otherwise the False.
        /// </returns>
        public virtual bool Connect() { return false; }

        /// <summary>
        /// Disconnect from printer
        /// </summary>
        /// <returns>
        /// True if Sucessfully disconnected otherwise the False.
        /// </returns>
        public virtual bool Disconnect() { return false; }

        public override string ToString()
        {
            return "Name:" + Name + ",Address:" + Address + ",ConnectionType:" + ConnectionType.ToString();
        }
    }
}
