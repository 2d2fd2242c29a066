/*
 * Sends a queued sequence of printer commands one at a time on a background task, through a
 * connection module, and checks every reply before it goes on. Callers fill the queue with
 * AddCommand or AddCommandQueue, which also count the commands. Execute copies the queue into a
 * list, may fold two adjacent SG commands into one, stamps each SG with a rolling serial and
 * reports progress after each matched reply. Cancellation runs through one CancellationTokenSource
 * that is shared with the module and tripped by the printer's CancelEvent. A suspended printer
 * parks the loop on an AutoResetEvent until ContinueEvent fires.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using PelleDor.Commands.ParameterData;
using PelleDor.LoggerUtils;
using PelleDor.Printers;
using PelleDor.Printers.Responses;
using PelleDor.Utils;

namespace PelleDor.Commands
{
    /// <summary>
    /// Elaborate all the request will be sent to lanrotor printer, all the command before print will be put into the concurrent queue
    /// </summary>
    internal class CommandSequenceClient
    {
        /// <summary>
        /// Printer whose callbacks, suspend flag, cut mode and events drive Execute. It is also the
        /// lock object for Clear and for the progress update, so a counter reset and a progress
        /// report never interleave.
        /// </summary>
        private LanrotorAbstractPrinter lanrotorAbstractPrinter;

        /// <summary>
        /// Shared instance built with the parameterless constructor, so its printer field is left
        /// unset. GetCommandSequenceClient instead gives each caller a separate instance bound to a
        /// printer.
        /// </summary>
        private static CommandSequenceClient _instance = new CommandSequenceClient();
        /// <summary>
        /// Commands waiting to be sent. Execute reads them through a snapshot copy rather than
        /// dequeuing them, so only Clear removes them.
        /// </summary>
        private ConcurrentQueue<AbstractCommand> _commandQueue = new ConcurrentQueue<AbstractCommand>();
        /// <summary>
        /// Starts unsignalled. Execute blocks on it while the printer is suspended, and
        /// ContinuePrint sets it, which releases one waiter and resets automatically.
        /// </summary>
        private EventWaitHandle _suspendWait = new AutoResetEvent(false);
        //CancellationTokenSource that can cancel the token
        private CancellationTokenSource _cts;
        //Cancellation Token to monitor for the request to cancel an print
        private CancellationToken _token = CancellationToken.None;
        //Count of complete command send
        private int _commandOKCount { get; set; }
        //the total count of command to send
        private int _commandTotalCount { get; set; }

        /// <summary>
        /// The token is taken from this source once, and the source is never replaced in this
        /// class. After a cancel, every later Execute on the same instance therefore starts with a
        /// cancelled token: Task.Run does not run the body, and the await reports PrintCanceled.
        /// </summary>
        public CommandSequenceClient()
        {
            _cts = new CancellationTokenSource();
            _token = _cts.Token;
        }

        /// <summary>
        /// Same token setup as the parameterless constructor, plus the printer that Execute uses
        /// and that Clear and the progress update lock on.
        /// </summary>
        public CommandSequenceClient(LanrotorAbstractPrinter lanrotorAbstractPrinter)
        {
            this.lanrotorAbstractPrinter = lanrotorAbstractPrinter;
            _cts = new CancellationTokenSource();
            _token = _cts.Token;
        }

        public static CommandSequenceClient GetGlobalCommandSequenceClient()
        {
            return _instance;
        }

        /// <summary>
        /// Builds a new instance on every call, each with its own queue, counters and cancellation
        /// source, unlike the shared instance above.
        /// </summary>
        public static CommandSequenceClient GetCommandSequenceClient(LanrotorAbstractPrinter lanrotorAbstractPrinter)
        {
            return new CommandSequenceClient(lanrotorAbstractPrinter);
        }

        /// <summary>
        /// Takes the same lock as AddCommand, and Monitor locks are re-entrant, so the nested lock
        /// inside AddCommand succeeds. No other AddCommand on this instance can slip into the
        /// middle of the batch. The source queue is enumerated rather than drained, so it keeps its
        /// items.
        /// </summary>
        public CommandSequenceClient AddCommandQueue(ConcurrentQueue<AbstractCommand> commands)
        {
            lock (this)
            {
                foreach (var command in commands) AddCommand(command);
            }

            return this;
        }

        /// <summary>
        /// Clear the status 
        /// </summary>
        public void Clear()
        {
            // Locks the printer rather than this instance, which matches the progress update
            // inside Execute.
            lock (lanrotorAbstractPrinter)
            {
                _commandTotalCount = 0;
                _commandOKCount = 0;
                AbstractCommand comm = null;
                // Drains the queue. The body is empty because TryDequeue does the removal and
                // returns false once nothing is left.
                while (_commandQueue.TryDequeue(out comm))
                {
                }
            }
        }

        /// <summary>
        /// Every enqueue raises the total that GetPrintingProgress divides by, so adding the same
        /// command twice counts it twice and sends it twice.
        /// </summary>
        public CommandSequenceClient AddCommand(AbstractCommand abstractCommand)
        {
            lock (this)
            {
                _commandQueue.Enqueue(abstractCommand);
                _commandTotalCount++;
            }

            return this;
        }

        /// <summary>
        /// Get the progress of the current print job. Return as %
        /// </summary>
        /// <returns>A integer from 0 to 100.</returns>
        public int GetPrintingProgress()
        {
            // Multiplying by 1.0 makes the division floating point; integer division would give 0
            // until the last command. Example: 3 of 8 done gives 0.375, times 100 is 37.5, and the
            // cast truncates that to 37.
            return ((int) ((_commandOKCount * 1.0 / _commandTotalCount) * 100));
        }

        /**
         * Asynchronous method, each command in the command sequence can be send success will return true, otherwise false.
         * This method return until all command send, or all command cancelled or until a command cancel print.
         * 
         */

        public async Task Execute(LanrotorAbstractConnectionModule lanrotorAbstractConnectionModule)
        {
            // PrintStart fires before the task is created, so it is raised even when a cancelled
            // token keeps the body from running.
            lanrotorAbstractPrinter.PrinterCallback?.PrintStart();
            // The module receives the same source and token, so its chunked SG writes stop on the
            // same cancellation that this loop checks.
            lanrotorAbstractConnectionModule.Cts = _cts;
            lanrotorAbstractConnectionModule.Token = _token;
            // Passing _token to Task.Run means an OperationCanceledException thrown with this
            // token marks the task Canceled rather than Faulted. The inner catch rethrows that
            // exception so the await below can turn it into PrintCanceled.
            Task printTask = System.Threading.Tasks.Task.Run((() =>
            {
                try
                {
                    // Checked before subscribing, so a print that is already cancelled never
                    // attaches a handler.
                    CheckAndCancelPrint();
                    // Lets a cancel raised on the printer trip _cts. The finally block removes
                    // this subscription on every exit.
                    lanrotorAbstractPrinter.CancelEvent += CancelPrinting;
                    // Column count reported by the previous SG reply, handed to the next SG's
                    // parameter data. It starts at 0 because no SG has been answered yet.
                    int leftColumnsLastSG = 0; //the first command corresponds to 0
                    //Changed after changing the local command queue to a regular queue rather than the concurrent one
                    var commandList = new System.Collections.Generic.List<AbstractCommand>();
                    // A list allows the look-ahead at i + 1 and the skip with i++ that the SG
                    // merge uses. A ConcurrentQueue enumerates a snapshot, so commands enqueued
                    // after this point are not sent in this run.
                    foreach (var cmd in _commandQueue)
                    {
                        commandList.Add(cmd);
                    }

                    int commandCount = commandList.Count;
                    Logger.Info("Command Total Count:" + commandCount);
                    // Serial stamped on SG commands. XT and WO reset it, and it wraps after 99.
                    byte serialNo = 0;
                    for (int i = 0; i < commandCount; i++)
                    {
                        Logger.Info($@"Start to send {i + 1} th request to printer");
                        var abstractCommand = commandList[i];

                        #region SG merge optimization

                        // Only an SG that has a following command can be merged; the last command
                        // has nothing to look ahead to.
                        if (abstractCommand.Name == "SG" && i != commandCount - 1)
                        {
                            // Both commands must be ParameterizedCommand with SG parameter data.
                            // Otherwise the `as` casts give null and the command is sent
                            // unchanged.
                            ParameterizedCommand nextCommand = commandList[i + 1] as ParameterizedCommand;
                            ParameterizedCommand currentCommand = abstractCommand as ParameterizedCommand;
                            // 两个打印命令的离散度很高
                            if (nextCommand != null && currentCommand != null && nextCommand.Name == "SG" &&
                                nextCommand.ParameterData != null && currentCommand.ParameterData != null)
                            {
                                SGParameterData nextSg = nextCommand.ParameterData as SGParameterData;
                                SGParameterData currentSg = currentCommand.ParameterData as SGParameterData;
                                if (nextSg != null && currentSg != null)
                                {
                                    // Height limit derived from the width: 1920 divided by W/8,
                                    // with integer division. Example: W = 240 gives 240/8 = 30 and
                                    // a limit of 1920/30 = 64. A W below 8 makes the divisor 0,
                                    // and the DivideByZeroException ends the print through the
                                    // general catch.
                                    int H = 1920 / (DataTransferHelper.ConvertFourASCIIBytesToDecimal(currentSg.W) / 8);
                                    int maxH = DataTransferHelper.ConvertFourASCIIBytesToDecimal(currentSg.H) +
                                               DataTransferHelper.ConvertFourASCIIBytesToDecimal(nextSg.H);
                                    if (maxH < H)
                                    {
                                        Logger.Info("The two SG colums sum less than " + H);
                                    }

                                    // Merge when the next SG has H = 1, or when the two heights
                                    // together stay under the limit, and only if both widths are
                                    // equal. Example: with W = 240 the limit is 64, so heights 20
                                    // and 30 sum to 50 and become one SG of height 50.
                                    if (DataTransferHelper.ConvertFourASCIIBytesToDecimal(nextSg.H) == 1 ||
                                        maxH < H)
                                    {
                                        if (DataTransferHelper.ConvertFourASCIIBytesToDecimal(currentSg.W) ==
                                            DataTransferHelper.ConvertFourASCIIBytesToDecimal(nextSg.W))
                                        {
                                            // Only pairs are merged: the result is not compared
                                            // again with the command after the absorbed one.
                                            abstractCommand = MergeCommands(currentSg, nextSg);
                                            Logger.Info("The next label command has been merged");
                                            // Skips the absorbed command. Progress is set to i +
                                            // 1, so a merged pair counts as two sent commands.
                                            i++;
                                        }
                                    }
                                }
                            }
                        }

                        #endregion

                        CheckAndCancelPrint();
                        // Checked before the increment below, so consecutive SG serials run 1, 2,
                        // …, 99 and then start again at 1.
                        if (serialNo == 99)
                        {
                            serialNo = 0;
                        }

                        // The handler is removed before it is added, so it stays attached only
                        // once however often the print is suspended. WaitOne then blocks this
                        // worker thread until ContinuePrint sets the event.
                        if (lanrotorAbstractPrinter.Suspended)
                        {
                            Logger.Info("Suspend the printing.");
                            lanrotorAbstractPrinter.ContinueEvent -= ContinuePrint;
                            lanrotorAbstractPrinter.ContinueEvent += ContinuePrint;
                            _suspendWait.WaitOne();
                        }


                        // execCommand may be swapped below for a manual-cut command or a rebuilt
                        // SG, while abstractCommand keeps the queued one.
                        AbstractCommand execCommand = abstractCommand;
                        // 这一类命令可以重复压序列号
                        if (execCommand != null)
                        {
                            //XT、WO 会强制打印机清空打印缓存 重置序列号  精简的命令不需要重置序列号 只需要假剪刀纸
                            if (execCommand.Name == "XT" || execCommand.Name == "WO")
                                serialNo = 0;

                            //判断切刀模式是否为假剪刀
                            if (execCommand.Name == "XT" && lanrotorAbstractPrinter.IsCutByManual())
                            {
                                // The replacement keeps the name XT, so reply matching is
                                // unchanged. Its type is what the checks after sending use to
                                // raise the manual-cut callbacks.
                                execCommand = new ManualXTCommand("XT");
                                Logger.Info("Cut by Manual Start");
                                lanrotorAbstractPrinter.ManualCutCallback?.CutStart();
                            }

                            if (execCommand.Name == "SG")
                            {
                                // Modifies in place the SGParameterData held by the queued
                                // command: it receives the carried column count and the new
                                // serial, then is compressed. A fresh SG command built from it is
                                // what gets sent.
                                var setting = (SGParameterData) ((ParameterizedCommand) execCommand).ParameterData;
                                setting.LeftColumnsLastSG = leftColumnsLastSG;
                                serialNo++;
                                setting.SERIAL = serialNo;

                                setting.CompressData(true);
                                execCommand = new ParameterizedCommand("SG", setting);
                            }

                            // Blocks until the module returns a reply or null, or throws. With
                            // UsbModule, timeouts arrive as TimeoutException, and other driver
                            // failures give null.
                            var response = execCommand.execute(lanrotorAbstractConnectionModule);
                            CheckAndCancelPrint();
                            // A null reply to a manual cut is reported as a cut timeout first; the
                            // general null check below then still ends the print.
                            if (response == null && execCommand.GetType().Name.Equals(typeof(ManualXTCommand).Name))
                            {
                                Logger.Error("Manual Cut Timeout");
                                lanrotorAbstractPrinter.ManualCutCallback?.CutTimeout();
                            }

                            if (response != null && execCommand.GetType().Name.Equals(typeof(ManualXTCommand).Name))
                            {
                                Logger.Info("Manual Cut OK");
                                lanrotorAbstractPrinter.ManualCutCallback?.CutOK();
                            }

                            // Returning here runs the finally block but skips the success report
                            // after it, so PrintOver(true) is not called.
                            if (response == null)
                            {
                                Logger.Error("Response is null, cancel printing");
                                lanrotorAbstractPrinter.InvokePrintingError(PrintingErrorEnum.CommandTimeoutError);
                                return;
                            }


                            // The reply's name must match the request's name, so a reply to a
                            // different command stops the print.
                            if (!DataTransferHelper.IsMatched(response.Name, execCommand.Name))
                            {
                                lanrotorAbstractPrinter.InvokePrintingError(PrintingErrorEnum.ResponseNotMatchedError);
                                Logger.Error("Error: response " + response.Name + "  not matched with " +
                                             execCommand.Name);

                                return;
                            }

                            Logger.Info("response " + response.Name + "  matched with request " + execCommand.Name);


                            // 执行完成改变command进度
                            lock (lanrotorAbstractPrinter)
                            {
                                // Set from the list index rather than incremented, so a merged
                                // pair advances progress by two.
                                _commandOKCount = i + 1;
                                Logger.Info("Command Send Finished Count:" + _commandOKCount);
                                Logger.Info("Command Total Count:" + _commandTotalCount);
                                Logger.Info("Print Progress:" + GetPrintingProgress() + "%");
                                lanrotorAbstractPrinter.PrinterCallback?.PrintProgressUpdate(GetPrintingProgress());
                            }

                            // Only DS and SG replies are parsed for length, columns, serial and
                            // status below.
                            if (execCommand.Name == "DS" || execCommand.Name == "SG")
                            {
                                if (response != null)
                                {
                                    DSResponse dsResponse = response.DSResponseParse();
                                    Logger.Info("Length Left:" + dsResponse.Length + " mm");
                                    if (execCommand.Name == "SG")
                                    {
                                        // Taken from this first reply; a successful validation
                                        // retry below does not update it.
                                        leftColumnsLastSG = dsResponse.ColumnLeft;
                                        byte SG = dsResponse.SGSerial;
                                        Logger.Info("SG Serial of Response:" + SG);
                                        // The printer must echo the serial just stamped on this
                                        // SG. A mismatch reports an error and stops the loop.
                                        if (SG != serialNo)
                                        {
                                            lanrotorAbstractPrinter.InvokePrintingError(PrintingErrorEnum
                                                .ResponseNotMatchedError);
                                            Logger.Info(
                                                $"Error: response serial {(int) SG}  not matched with sender {serialNo}");
                                            return;
                                        }

                                        Logger.Info("SG Serial is matched on the " + serialNo + " th SG");
                                    }


                                    // The same command is resent up to 5 times while the printer
                                    // reports a validation error. A null reply also counts as
                                    // an attempt.
                                    if (dsResponse.IsValidationError())
                                    {
                                        string logString = "OnDataValidationError:";
                                        bool b = dsResponse.IsValidationError();
                                        Logger.Error(logString + b);
                                        // Example: if two retries still fail and the third passes,
                                        // times is 2 at the break and printing continues.
                                        int times = 0;
                                        while (times < 5)
                                        {
                                            CheckAndCancelPrint();
                                            Logger.Error("OnDataValidationError: Send SG again, repeat " +
                                                         (times + 1));
                                            // Each retry resends the same command with the same
                                            // serial and column count.
                                            var responseAgain = execCommand.execute(lanrotorAbstractConnectionModule);
                                            CheckAndCancelPrint();
                                            if (responseAgain != null)
                                            {
                                                var result =
                                                    responseAgain.DSResponseParse().IsValidationError();
                                                if (false == result)
                                                    break;
                                                else
                                                {
                                                    times++;
                                                }
                                            }
                                            else
                                            {
                                                times++;
                                            }
                                        }

                                        // times reaches 5 only when no retry succeeded. The
                                        // exception is caught below and reported with
                                        // PrintOver(false).
                                        if (times == 5)
                                        {
                                            lanrotorAbstractPrinter.ExceptionCallback?.OnPrintDataValidationError();
                                            lanrotorAbstractPrinter.InvokePrintingError(PrintingErrorEnum
                                                .PrintDataValidationError);
                                            throw new LanrotorException("Data validation error.");
                                        }
                                    }
                                    else
                                    {
                                        Logger.Info("DS data validation OK");
                                    }

                                    // The type check and CheckStatus use the first reply, even
                                    // when a retry succeeded.
                                    if (false == dsResponse.IsTypeValid())
                                    {
                                        Logger.Error("OnTypeInvalid:" + dsResponse.Type);
                                        lanrotorAbstractPrinter.ExceptionCallback?.OnMaterialTypeError();
                                        lanrotorAbstractPrinter.InvokePrintingError(PrintingErrorEnum.MaterialTypeError);
                                        throw new LanrotorException("OnTypeInvalid:" + dsResponse.Type);
                                    }

                                    lanrotorAbstractPrinter.CheckStatus(dsResponse);
                                }
                            }
                        }
                    }
                }
                catch (LanrotorException qrException)
                {
                    // Reached for the validation and material-type failures above, and for module
                    // errors such as a reply without "|}". PrintOver(false) carries the exception.
                    Logger.Error("Printing Occurs Error, exit print:" + qrException);
                    lanrotorAbstractPrinter.PrinterCallback?.PrintOver(false, qrException);
                    return;
                }
                catch (TimeoutException)
                {
                    // Comes from module write or read timeouts. After the printer is asked to
                    // cancel, CheckAndCancelPrint throws from inside this catch if the token is
                    // already cancelled, and the task then ends Canceled instead of returning.
                    lanrotorAbstractPrinter.InvokePrintingError(PrintingErrorEnum.CommandTimeoutError);
                    Logger.Error("Error:Command Timeout, cancel print");
                    lanrotorAbstractPrinter.CancelPrinting();
                    CheckAndCancelPrint();
                    return;
                }
                catch (OperationCanceledException)
                {
                    //自定义的异常需要向上抛出 不然外层得不到回调
                    throw;
                }
                catch (Exception e)
                {
                    // Any other failure ends the print with PrintOver(false) and the exception.
                    Logger.Error("Other Error in Printing, exit print:" + e);
                    lanrotorAbstractPrinter.PrinterCallback?.PrintOver(false, e);
                    return;
                }
                finally
                {
                    //Cancellation of a print can only happen while printing. The variable is bound while printing
                    //We may not get to this 'finally' block while still printing. When we are not - we must un-bind
                    lanrotorAbstractPrinter.ContinueEvent -= (ContinuePrint);
                    // Both handlers are removed before the printer's CancelPrinting is called, so
                    // that call cannot trip _cts through this class's handler.
                    lanrotorAbstractPrinter.CancelEvent -= (CancelPrinting);
                    // Runs on every exit, including a successful one.
                    lanrotorAbstractPrinter.CancelPrinting();
                    // Empties the queue and resets both counters, so a later Execute on this
                    // instance does not resend these commands.
                    Clear();
                }

                // This is reached only when every command completed without a caught exception.
                Logger.Info("Print Success.");
                lanrotorAbstractPrinter.PrinterCallback?.PrintOver(true, null);
            }), _token);
            try
            {
                Logger.Info("About to wait for the print to complete...");
                // A cancel surfaces here as OperationCanceledException; every other failure has
                // already been handled inside the task.
                await printTask;
            }
            catch (OperationCanceledException)
            {
                Logger.Info("Printing has been canceled");
                // The cancel path reports only PrintCanceled; it does not call PrintOver.
                lanrotorAbstractPrinter.PrinterCallback?.PrintCanceled();
            }

            // Logs Canceled after a cancel, and RanToCompletion after a success or a handled
            // error.
            Logger.Info("Print Task status is now:" + printTask.Status);
        }


        /// <summary>
        /// Appends the next SG's data after the current SG's data and adds the two heights. The
        /// width comes from the current command, which the caller has already checked equals the
        /// next one. Example: heights 20 and 30 with 600 and 900 data bytes give height 50 and 1500
        /// bytes.
        /// </summary>
        private AbstractCommand MergeCommands(SGParameterData currentCmd, SGParameterData nextCmd)
        {
            int W = DataTransferHelper.ConvertFourASCIIBytesToDecimal(currentCmd.W);
            int H1 = DataTransferHelper.ConvertFourASCIIBytesToDecimal(currentCmd.H);
            int H2 = DataTransferHelper.ConvertFourASCIIBytesToDecimal(nextCmd.H);
            byte[] dataMerge = new byte[currentCmd.DATA.Length + nextCmd.DATA.Length];
            currentCmd.DATA.CopyTo(dataMerge, 0);
            nextCmd.DATA.CopyTo(dataMerge, currentCmd.DATA.Length);
            return ParameterizedCommandBuilder.SGCommandBuilder(0, 0, W, H1 + H2, dataMerge);
        }

        /// <summary>
        /// Throws OperationCanceledException once cancellation is requested, and the rethrow inside
        /// the task passes it on to the await.
        /// </summary>
        private void CheckAndCancelPrint()
        {
            //let the taks know if it should be cancelled.  
            if (_token.IsCancellationRequested)
            {
                //the acknowledge the cancellation
                _token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Handler for the printer's CancelEvent. The module shares this source, so a chunked SG
        /// write also stops before its next chunk.
        /// </summary>
        private void CancelPrinting(object sender, EventArgs e)
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Releases the WaitOne in Execute's suspend branch.
        /// </summary>
        private void ContinuePrint(object sender, EventArgs eventArgs)
        {
            _suspendWait.Set();
            Logger.Info("Continue the printing.");
        }
    }
}
