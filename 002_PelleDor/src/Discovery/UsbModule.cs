/*
 * Talks to a printer through a USB driver whose calls return 1 for success and 2 for timeout; any
 * other value counts as a failure. Plain commands go out in one write, parameter commands in the
 * chunks the command produces, and firmware packages in chunks made with an MTU of 2000. Except
 * for the clean-cache command C, each send then waits 100 ms, reads into a 100-byte buffer and
 * cuts the reply at its last "|}". Timeouts throw TimeoutException, and other driver failures
 * yield a null response. The connected flag follows the results of open and close.
 */
using System;
using System.Threading.Tasks;
using PelleDor.Commands;
using PelleDor.Firmware;
using PelleDor.LoggerUtils;
using PelleDor.Printers;
using PelleDor.Printers.LowLevel;
using PelleDor.Utils;
using UsbPrinterCLRLibrary;

namespace PelleDor.Discovery
{
    /// <summary>
    /// Build the communication between software and printer through USB connection, it is corresponding C# USB module for lanrotor printer returns.
    /// </summary>
    internal class UsbModule : LanrotorAbstractConnectionModule
    {
        /// <summary>
        /// Driver that performs the device open, close, write and read calls.
        /// </summary>
        private readonly UsbManagedCPlusPlusDriver _driver;
        private readonly string _address;
        /// <summary>
        /// Reset to null at the start of every send and returned at the end, so any failed step
        /// leaves the result null.
        /// </summary>
        private LanroTorResponse _response;

        /// <summary>
        /// Printer passed to the connection callbacks; it is null until assigned.
        /// </summary>
        public UsbPrinter Printer { get; set; }

        public UsbModule(UsbManagedCPlusPlusDriver driver, string address)
        {
            _driver = driver;
            _address = address;
            // Chunk size for firmware packages in WriteSyncFW. The module itself is also handed to
            // SplitToChunks for parameter commands.
            this.MTU = 2000;
        }

        /// <summary>
        /// If printer return "is OK", return true
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        private bool ReturnIsOK(int res)
        {
            return (1 == res);
        }

        /// <summary>
        /// If printer return "Timeout", return true
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        private bool ReturnTimeout(int res)
        {
            return (2 == res);
        }

        /// <summary>
        /// Only StartConnect and a successful DisConnect change this flag.
        /// </summary>
        private bool _connectedSate = false;

        public override bool IsConnected => _connectedSate;

        /// <summary>
        /// This module never reports a pending state change or a busy state.
        /// </summary>
        public override bool IsConnectionStateChanging => false;

        public override bool IsBusy => false;

        /// <summary>
        /// Connect the printer
        /// </summary>
        public override void StartConnect()
        {
            // The callbacks run before _connectedSate is updated, so a handler that reads
            // IsConnected during ConnectedCallback still sees the previous value.
            int connectionResult = _driver.OpenDevice(_address);
            if (ReturnIsOK(connectionResult))
            {
                ConnectedCallback?.Invoke(null, Printer);
            }
            else
            {
                ConnectFailed?.Invoke(null, Printer);
            }

            _connectedSate = ReturnIsOK(connectionResult);
        }

        /// <summary>
        /// Disconnect the printer
        /// </summary>
        public override void DisConnect()
        {
            // If closing fails, no callback runs and the module stays marked as connected.
            int disconnectionResult = _driver.CloseDevice();
            if (ReturnIsOK(disconnectionResult))
            {
                DisconnectedCallback?.Invoke(null, Printer);
                InnerDisconnectedCallback?.Invoke(null, null);
                _connectedSate = false;
            }
        }

        /// <summary>
        /// Send command to lanrotor printer through USB, waiting for printer return
        /// </summary>
        public override LanroTorResponse SendCommand(AbstractCommand command)
        {
            _response = null;
            byte[] sendBytes = command.Data;
            int writeResult;
            uint bytesWritten;
            // One write with a 3000 ms timeout. Unlike parameter writes, it has no retry, so a
            // timeout throws at once.
            writeResult = _driver.WriteData(sendBytes, 3 * 1000, out bytesWritten);
            if (ReturnIsOK(writeResult))
            {
                Logger.Info("[" + command.Name + "] Write Data OK, bytes written:" + sendBytes.Length);
                // The clean-cache command C gets a response with null data, and nothing is read.
                if (command.Name == "C")
                {
                    Logger.Info("[" + command.Name + "] is clean cache, read not required");
                    return new LanroTorResponse(null);
                }

                byte[] receivedBytes = ReadSync(command);
                if (receivedBytes != null)
                {
                    string str = System.Text.Encoding.ASCII.GetString(receivedBytes);
                    var responseName = "";
                    if (receivedBytes.Length >= 3)
                    {
                        // Characters 1 and 2 form the name, skipping the first byte. Example: a
                        // reply starting "{DS" is named DS. A reply shorter than 3 bytes keeps an
                        // empty name.
                        responseName = str.Substring(1, 2);
                    }

                    Logger.Info(string.Format(@"[{0}] return. Length:{1}, Character:{2}, Number:{3}",
                        responseName, receivedBytes.Length, str,
                        DataTransferHelper.GetStringofBytes(receivedBytes)));
                    _response = new LanroTorResponse(receivedBytes);
                    _response.Name = responseName;
                }
            }
            else if (ReturnTimeout(writeResult))
            {
                Logger.Error("[" + command.Name + " write timeout!]");
                throw new TimeoutException("[" + command.Name + "] Write Data Tiemout!");
            }
            else
            {
                // A failure other than a timeout is only logged, so null is returned.
                Logger.Error("[" + command.Name + "] Write Data Failed,Error Code is " + bytesWritten);
            }

            return _response;
        }

        /// <summary>
        /// Send parameter command to lanrotor printer through USB, waiting for printer return
        /// </summary>
        public override LanroTorResponse SendParameterCommand(AbstractCommand command)
        {
            _response = null;
            // Reads only after the chunks were written. A failed chunk, or a chunk list that is
            // null or empty, returns null without reading.
            if (WriteSync(command))
            {
                byte[] receivedBytes = ReadSync(command);
                if (receivedBytes != null)
                {
                    string str = System.Text.Encoding.ASCII.GetString(receivedBytes);
                    var responseName = "";
                    if (receivedBytes.Length >= 3)
                    {
                        responseName = str.Substring(1, 2);
                    }

                    Logger.Info(string.Format(@"[{0}] return. Length:{1}, Character:{2}, Number:{3}",
                        responseName, receivedBytes.Length, str,
                        DataTransferHelper.GetStringofBytes(receivedBytes)));
                    _response = new LanroTorResponse(receivedBytes);
                    _response.Name = responseName;
                }
            }

            return _response;
        }

        /// <summary>
        /// Supporter to write data in sync mode
        /// </summary>
        private bool WriteSync(AbstractCommand command)
        {
            // Precondition: command must be a ParameterizedCommand, because it produces its own
            // chunks.
            byte[][] chunks = ((ParameterizedCommand) command).SplitToChunks(this);
            bool result = false;
            if (chunks != null)
            {
                for (int i = 0; i < chunks.Length; i++)
                {
                    // Cancellation is checked before each SG chunk, so a cancelled print stops
                    // between chunks with OperationCanceledException.
                    if ("SG" == command.Name)
                    {
                        if (Token.IsCancellationRequested)
                        {
                            Logger.Info("Canceled in SG Sending");
                            Token.ThrowIfCancellationRequested();
                        }
                    }

                    int writeResult;
                    uint bytesWritten;
                    writeResult = _driver.WriteData(chunks[i], 3 * 1000, out bytesWritten);
                    Logger.Info("[" + command.Name + "] Write Data Times:" + (i + 1));
                    //判断时序过快 导致丢包 重发
                    if (ReturnTimeout(writeResult))
                    {
                        // One retry only: on a repeated timeout, times goes to 2 and the loop
                        // breaks. If the retry also times out, the branch below throws; if it
                        // succeeds, the chunk counts as written.
                        int times = 1;
                        while (ReturnTimeout(writeResult =
                                   _driver.WriteData(chunks[i], 3 * 1000, out bytesWritten)))
                        {
                            Logger.Error($"[{command.Name}] write timeout, retry {times}");
                            times++;
                            if (times > 1)
                            {
                                break;
                            }
                        }
                    }

                    if (ReturnIsOK(writeResult))
                    {
                        Logger.Info("[" + command.Name + "] Write Data OK, bytes written:" + chunks[i].Length);
                        // result ends true only if the last chunk succeeded, because a failure
                        // sets it false and stops the loop.
                        result = true;
                    }
                    else if (ReturnTimeout(writeResult))
                    {
                        Logger.Error("[" + command.Name + "] write timeout, over");
                        throw new TimeoutException("[" + command.Name + "] Write Data Tiemout!");
                    }
                    else
                    {
                        Logger.Error("[" + command.Name + "] Write Data Failed,Error Code is " + bytesWritten);
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Supporter to read the response in sync mode
        /// </summary>
        private byte[] ReadSync(AbstractCommand command)
        {
            byte[] receivedBytes = null;
            // Per-command read timeout, in milliseconds as the log shows.
            uint timeout = (uint) GetTimeoutValueOfUSB(command);
            Logger.Info($"[{command.Name}] Read timeout time: {timeout}ms");
            // Fixed 100 ms pause before reading, which blocks the calling thread.
            System.Threading.Tasks.Task.Delay(100).Wait();
            // A new zero-filled 100-byte buffer on each call; bytes past the reply stay zero and
            // are trimmed below.
            byte[] buffer = new byte[100];
            int readResult;
            uint bytesRead;
            readResult = _driver.ReadData(ref buffer, timeout, out bytesRead);
            if (ReturnTimeout(readResult))
            {
                // Same single retry as for writes; a second timeout throws at the end of this
                // method.
                int times = 1;
                while (ReturnTimeout(readResult =  _driver.ReadData(ref buffer, timeout, out bytesRead)))
                {
                    Logger.Error($"[{command.Name}] read timeout, retry {times}");
                    times++;
                    if (times > 1)
                    {
                        break;
                    }
                }
            }

            if (ReturnIsOK(readResult))
            {
                //VarioPrint v2.0 打印指令 指令前 4个字节长度 1~10个字节 打印生产日期、生产批次号、序列号不定长，处理有点麻烦
                if (command.Name == "WH")
                {
                    //varioPrintExp ~ 00000011 |}
                    int resEnd = buffer.Length - 1;
                    int splitIndex;
                    // Scans back from the end for a "|}" whose byte 10 positions before the '}'
                    // holds '1'. It sets that byte to '0' and stops; a match with any other byte
                    // there is passed over. Example: '}' at index 40 gives splitIndex 41 − 11 =
                    // 30.
                    while (resEnd >= 0)
                    {
                        if (buffer[resEnd] == '}' && buffer[resEnd - 1] == '|')
                        {
                            splitIndex = resEnd + 1 - "00000011 |}".Length;
                            if (splitIndex >= 0 && buffer[splitIndex] == '1')
                            {
                                buffer[splitIndex] = (byte)'0';
                                break;
                            }
                        }

                        resEnd--;
                    }
                }

                // 找出真正的结尾
                int effectiveEnd = -1;
                // The last "|}" marks the end of the reply, so the buffer's trailing zero padding
                // is dropped. Example: a '}' at index 12 gives a 13-byte reply.
                for (int i = buffer.Length-1; i >= 0; i--)
                {
                    if (buffer[i] == '}'&& buffer[i-1] == '|')
                    {
                        effectiveEnd = i;
                        break;
                    }
                }

                // A reply without "|}" throws LanrotorException, which Execute reports through
                // PrintOver(false).
                if (effectiveEnd == -1)
                    throw new LanrotorException("Response not include |} exception");
                byte[] effectiveBuffer = new byte[effectiveEnd + 1];
                Array.Copy(buffer, effectiveBuffer, effectiveEnd+1);
                buffer = effectiveBuffer;
                Logger.Info("[" + command.Name + "] Read Data OK, bytes read:" + buffer.Length + ", Number:" +
                            DataTransferHelper.GetStringofBytes(buffer));
                Logger.Info($"[{command.Name}] return Character: {System.Text.Encoding.ASCII.GetString(buffer)}");
                if (buffer != null)
                    receivedBytes = buffer;
            }
            else
            {
                if (ReturnTimeout(readResult))
                {
                    Logger.Error("[" + command.Name + "] Read Data Tiemout over");
                    throw new TimeoutException("[" + command.Name + "] Read Data Tiemout!");
                }
                else
                {
                    // A read failure other than a timeout is logged and null is returned.
                    Logger.Error("[" + command.Name + "] Read Data failed,Error Code is " + bytesRead);
                }
            }

            return receivedBytes;
        }

        /// <summary>
        /// Firmware variant: it writes chunks without retries and, unlike the other sends, leaves
        /// the response name unset.
        /// </summary>
        public override LanroTorResponse SendFWPackage(AbstractCommand command)
        {
            _response = null;
            if (WriteSyncFW(command))
            {
                byte[] receivedBytes = ReadSync(command);
                if (receivedBytes != null)
                {
                    string str = System.Text.Encoding.ASCII.GetString(receivedBytes);

                    Logger.Info(string.Format(@"[FW Length:{0}, Character:{1}, Number:{2}",
                        receivedBytes.Length, str,
                        DataTransferHelper.GetStringofBytes(receivedBytes)));
                    _response = new LanroTorResponse(receivedBytes);
                }
            }

            return _response;
        }

        private bool WriteSyncFW(AbstractCommand command)
        {
            // Chunks come from FWUtils.ChunkArray with MTU as the size.
            byte[][] chunks = FWUtils.ChunkArray(command.Data, MTU);
            bool result = false;
            if (chunks != null)
            {
                for (int i = 0; i < chunks.Length; i++)
                {
                    int writeResult;
                    uint bytesWritten;
                    // No retry here: the first timeout throws.
                    writeResult = _driver.WriteData(chunks[i], 3 * 1000, out bytesWritten);
                    Logger.Info("[" + command.Name + "] Write Data Times:" + (i + 1));
                    if (ReturnIsOK(writeResult))
                    {
                        Logger.Info("[" + command.Name + "] Write Data OK, bytes written:" + chunks[i].Length);
                        result = true;
                    }
                    else if (ReturnTimeout(writeResult))
                    {
                        Logger.Error("[" + command.Name + "] Write Data Tiemout!");
                        throw new TimeoutException("[" + command.Name + "] Write Data Tiemout!");
                    }
                    else
                    {
                        Logger.Error("[" + command.Name + "] Write Data Failed,Error Code is " + bytesWritten);
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
