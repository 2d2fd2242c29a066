/*
 * Holds the shared part of a printer connection: subclasses supply the connection state flags,
 * connect and disconnect, and the three send methods that return a LanroTorResponse. This class
 * raises the status and busy events through protected helpers and works out per-command timeouts.
 * OnConnected and OnDisConnected both forward to OnConnectionStatusChanged, so subscribers learn
 * which change happened only from the event args. The two timeout methods choose a millisecond
 * value from the command name and compute SG the same way, but their defaults differ, as do the
 * commands they special-case.
 */
using System;
using System.Text;
using System.Threading;
using PelleDor.Commands;
using PelleDor.LoggerUtils;

namespace PelleDor.Printers
{
    /// <summary>
    /// Create new connection module of Printer.
    /// </summary>
    public abstract class LanrotorAbstractConnectionModule
    {
        public abstract bool IsConnected { get; }

        public abstract bool IsConnectionStateChanging { get; }

        public abstract bool IsBusy { get; }

        public event EventHandler<LanrotorConnectedEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// These callbacks are public delegate fields, not events, so outside code can assign,
        /// replace or invoke them directly.
        /// </summary>
        public EventHandler<LanrotorAbstractPrinter> ConnectedCallback;

        public EventHandler<LanrotorAbstractPrinter> ConnectFailed;

        public EventHandler<LanrotorAbstractPrinter> DisconnectedCallback;

        public EventHandler InnerDisconnectedCallback;

        public event EventHandler BusyStatusChanged;

        public CancellationTokenSource Cts { get; set; }

        public IPrinterCallback PrinterCallback { get; set; }

        public int MTU { get; set; }

        public CancellationToken Token { get; internal set; }

        public abstract void StartConnect();

        public abstract void DisConnect();

        public abstract LanroTorResponse SendCommand(AbstractCommand command);

        public abstract LanroTorResponse SendParameterCommand(AbstractCommand command);

        public abstract LanroTorResponse SendFWPackage(AbstractCommand command);

        protected void OnConnected(LanrotorConnectedEventArgs args)
        {
            OnConnectionStatusChanged(args);
        }

        protected void OnDisConnected(LanrotorConnectedEventArgs args)
        {
            OnConnectionStatusChanged(args);
        }

        protected void OnConnectionStatusChanged(LanrotorConnectedEventArgs args)
        {
            this.ConnectionStatusChanged?.Invoke(this, args);
        }

        protected void OnBusyStatusChanged()
        {
            // Subscribers receive null as the EventArgs, so handlers must not read from it.
            this.BusyStatusChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Timeout for the USB path: 3000ms by default, 5000ms for an ordinary XT and 15000ms for a
        /// manual XT, with SG scaled by column count.
        /// </summary>
        public int GetTimeoutValueOfUSB(AbstractCommand command)
        {
            int timeout = 3000;
            switch (command.Name)
            {
                case "XT":
                    // The check compares simple type names, so a subclass of ManualXTCommand with
                    // a different name takes the 5000ms branch.
                    if (command.GetType().Name.Equals(typeof(ManualXTCommand).Name))
                    {
                        timeout = 15000;
                        Logger.Info($"Manual Cut timeout :{timeout}ms,Command name is:{command.Name}");
                    }
                    else
                    {
                        timeout = 5000;
                    }
                    break;
                case "SG":
                    {
                        // An SG command must be a ParameterizedCommand holding SGParameterData, or
                        // these casts throw InvalidCastException.
                        var sgCommand = (ParameterizedCommand)command;
                        byte[] columnData = ((Commands.ParameterData.SGParameterData)sgCommand.ParameterData).H;
                        string columnString = UTF8Encoding.UTF8.GetString(columnData);
                        int nColumnsCurrent = 0;
                        // If H does not parse as an integer, TryParse leaves zero, so the current
                        // column count adds nothing.
                        Int32.TryParse(columnString, out nColumnsCurrent);
                        int nColumnsLastSG = ((Commands.ParameterData.SGParameterData)sgCommand.ParameterData).LeftColumnsLastSG;
                        Logger.Info($"Left Columns Last SG:{nColumnsLastSG}, Current Columns:{nColumnsCurrent}");

                        // Allows one second per 56 columns, rounded up. For example, 100 current
                        // plus 12 left over is 112, 112/56 is 2, giving 2000ms. For 500 columns,
                        // 500/56 is about 8.93, which rounds up to 9 and gives 9000ms.
                        timeout = (int)Math.Ceiling(1.0 * (nColumnsCurrent + nColumnsLastSG)/8/7 );
                        if (timeout == 0)
                        {
                            timeout = 1;
                        }
                        timeout = timeout*1000;
                        // Any result under two seconds, including zero columns, is raised to
                        // 2000ms, so SG never waits less than that.
                        if (timeout < 2000)
                        {
                            timeout = 2000;
                        }

                        Logger.Info($"Timeout is {timeout}ms");
                        break;
                    }
                    default:
                    break;
            }
            return timeout;
        }
        /// <summary>
        /// The default here is 10000ms, so an XT that is not manual keeps 10000ms instead of the
        /// USB path's 5000ms.
        /// </summary>
        public int GetTimeoutValue(AbstractCommand command)
        {
            int timeout = 10000;
            switch (command.Name)
            {
                
                case "DS":
                case "DH":
                case "C":
                    // DS, DH and C drop to 500ms only when the label material is Consecutive; with
                    // any other material they keep 10000ms.
                    if (command.LabelTypeUsed == Printers.Responses.MaterialTypeEnum.Consecutive)
                    {
                        timeout = 500;
                        Logger.Info($"Short timeout :{timeout}ms,Command name is:{command.Name}");
                    }
                    break;
                case "XT":
                    if (command.GetType().Name.Equals(typeof(ManualXTCommand).Name))
                    {
                        timeout = 15000;
                        Logger.Info($"Manual Cut timeout :{timeout}ms,Command name is:{command.Name}");
                    }
                    break;
                case "SG":
                    {
                        var sgCommand = (ParameterizedCommand)command;
                        byte[] columnData = ((Commands.ParameterData.SGParameterData)sgCommand.ParameterData).H;
                        string columnString = UTF8Encoding.UTF8.GetString(columnData);
                        int nColumnsCurrent = 0;
                        Int32.TryParse(columnString, out nColumnsCurrent);
                        int nColumnsLastSG = ((Commands.ParameterData.SGParameterData)sgCommand.ParameterData).LeftColumnsLastSG;
                        Logger.Info($"Left Columns Last SG:{nColumnsLastSG}, Current Columns:{nColumnsCurrent}");

                        // This uses the same formula and 2000ms floor as the USB method, so SG
                        // timeouts match on both paths.
                        timeout = (int)Math.Ceiling(1.0 * (nColumnsCurrent + nColumnsLastSG)/8/7 );
                        if (timeout == 0)
                        {
                            timeout = 1;
                        }
                        timeout = timeout*1000;
                        if (timeout < 2000)
                        {
                            timeout = 2000;
                        }

                        Logger.Info($"Timeout is {timeout}ms");
                        break;
                    }
            }
            return timeout;
        }
    }
}
