/*
 * Drives a label printer through a connection module, turning typed queries and settings into
 * single text commands and mapping a missing response to -1, Invalid or null. Print handshakes,
 * reads the material type from DT, checks status and stock, then takes one of two paths. The
 * consecutive path merges bitmaps with margins, lays copies out as coordinates and walks them with
 * a head and a tail 124 units behind it to split labels and place cut lines. The die-cut path
 * repeats a WO, DS, DT preamble before each label. Both paths tag every command with the material
 * type and send the queue through CommandSequenceClient.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using PelleDor.Commands;
using PelleDor.Lables;
using PelleDor.LoggerUtils;
using PelleDor.Printers.Responses;
using PelleDor.Status;
using PelleDor.Utils;
using static PelleDor.LoggerUtils.Logger;
using static PelleDor.Utils.DataTransferHelper;
using static PelleDor.Utils.Global;
using static PelleDor.Commands.ParameterizedCommandBuilder;
using static PelleDor.Printers.Responses.MaterialInfoEnum;
using static PelleDor.Printers.Responses.MaterialTypeEnum;
using static PelleDor.Utils.Variables;
using System;

namespace PelleDor.Printers {
    /// <summary>
    /// Subclasses supply the connection module. Every query and setter here sends its command
    /// synchronously through that module. A null result from execute counts as failure: setters
    /// return false and getters return a sentinel value.
    /// </summary>
    public abstract class LanrotorAbstractPrinter : AbstractPrinter
    {
        /// <summary>
        /// Assigned once in the constructor. All commands and all connection and busy state pass
        /// through this one module.
        /// </summary>
        protected readonly LanrotorAbstractConnectionModule _connectionModule;

        /// <summary>
        /// GetStatus returns this field as it is. This class never assigns it.
        /// </summary>
        public LanrotorAbstractStatus _status;

        public LanrotorAbstractConnectionModule ConnectionModule => _connectionModule;

        /// <summary>
        /// These state properties forward to the connection module and keep no state of their own.
        /// </summary>
        public override bool IsConnected
        {
            get { return _connectionModule.IsConnected; }
        }

        public override bool IsConnectionStateChanging
        {
            get { return _connectionModule.IsConnectionStateChanging; }
        }

        /// <summary>
        /// Raised with this printer as sender each time the module raises its own
        /// ConnectionStatusChanged, through the handler the constructor adds.
        /// </summary>
        public override event System.EventHandler ConnectionStatusChanged;

        public override bool IsBusy
        {
            get { return _connectionModule.IsBusy; }
        }

        /// <summary>
        /// Raised with this printer as sender and null event arguments each time the module's busy
        /// state changes.
        /// </summary>
        public override event System.EventHandler BusyStatusChanged;

        /// <summary>
        /// Optional callbacks. Every use in this class is null-conditional, so leaving one unset
        /// skips that notification but still raises OnPrintingError and still throws where the code
        /// throws.
        /// </summary>
        public IManualCutCallback ManualCutCallback { get; set; }
        public IExceptionCallback ExceptionCallback { get; set; }

        public IPrinterCallback PrinterCallback { get; set; }

        /// <summary>
        /// The event is invoked when connection to printer is established, and printer can be used for the change of
        /// firmware version
        /// </summary>
        public System.EventHandler<LanrotorAbstractPrinter> PrinterPrepared { get; set; }

        /// <summary>
        /// SuspendPrinting sets this flag and ContinuePrinting clears it.
        /// </summary>
        public bool Suspended { get; set; } = false;

        /// <summary>
        /// Raised by ContinuePrinting after Suspended has been cleared.
        /// </summary>
        public event System.EventHandler ContinueEvent;

        /// <summary>
        /// Raised by CancelPrinting. That includes the disconnect callback that StartConnect
        /// installs on the module.
        /// </summary>
        public event System.EventHandler CancelEvent;

        /// <summary>
        /// Carries the same error as the ExceptionCallback method called beside it, as an enum
        /// value. Listeners get it even when no callback object is set.
        /// </summary>
        public event System.EventHandler<PrintingErrorEventArgs> OnPrintingError;

        /// <summary>
        /// Called right after the matching ExceptionCallback method at each error site: before each
        /// LanrotorException is thrown, and when the handshake after connecting fails.
        /// </summary>
        internal void InvokePrintingError(PrintingErrorEnum error)
        {
            OnPrintingError?.Invoke(this, new PrintingErrorEventArgs(error));
        }

        /// <summary>
        /// Subscribes to the module's events once, using lambdas that capture this printer. The
        /// handlers are never removed, so the module keeps a reference to this printer for as long
        /// as the subscription lasts.
        /// </summary>
        protected LanrotorAbstractPrinter(LanrotorAbstractConnectionModule connectionModule)
        {
            _connectionModule = connectionModule;
            _connectionModule.ConnectionStatusChanged += (sender, e) =>
                ConnectionStatusChanged?.Invoke(this, e);

            // The module's sender and event arguments are dropped. Listeners always receive this
            // printer and null.
            _connectionModule.BusyStatusChanged += (b, e) => BusyStatusChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Returns the same instance as the ConnectionModule property.
        /// </summary>
        public LanrotorAbstractConnectionModule GetConnectionModule()
        {
            return _connectionModule;
        }

        /// <summary>
        /// Installs both callbacks on the module before starting the connect, so they are in place
        /// when the connection completes. Calling this again replaces both callbacks.
        /// </summary>
        public override void StartConnect()
        {
            _connectionModule.ConnectedCallback = (sender, e) =>
            {
                // Runs on a thread-pool task so the module's callback returns at once. The
                // handshake is sent only after a one-second blocking wait on that task.
                Task.Run(() =>
                {
                    Task.Delay(1000).Wait();
                    // A failed handshake is reported through the callback, the error event and the
                    // log. The connection is not closed.
                    if ( !HandShake() )
                    {
                        ExceptionCallback?.OnHandShakeError();
                        InvokePrintingError(PrintingErrorEnum.HandShakeError);
                        Logger.Error("Handshake Failed");
                    }
                    else
                    {
                        // PrinterPrepared gets a null sender and the printer as its argument.
                        PrinterPrepared?.Invoke(null, this);
                        Logger.Info("Handshake OK and firmware used is switched to newer!");
                    }
                });
            };

            // On disconnect, CancelPrinting runs on a pool task, so CancelEvent listeners run off
            // the module's thread.
            _connectionModule.InnerDisconnectedCallback = (sender, e) =>
            {
                Task.Run(() =>
                {
                    CancelPrinting();
                    Logger.Info("Disconnected.");
                });
            };
            _connectionModule.StartConnect();
        }

        /// <summary>
        /// Starts the module's connect without installing the handshake and disconnect callbacks
        /// from StartConnect. This path itself never raises PrinterPrepared.
        /// </summary>
        public void StartConnectForFW()
        {
            _connectionModule?.StartConnect();
        }

        public void Disconnect()
        {
            _connectionModule.DisConnect();
        }

        /// <summary>
        /// Like the other command wrappers here, success only means that some response came back.
        /// Its content is not inspected.
        /// </summary>
        public bool TestPrint(TestGraphEnum testGraphEnum)
        {
            var command = PDCommandBuilder(testGraphEnum);
            return command.execute(_connectionModule) != null;
        }

        /// <summary>
        /// Sends WO with parameters 0 and 2. A command of the same shape is also queued before
        /// every die-cut label.
        /// </summary>
        public bool HandShake()
        {
            var command = new ParameterizedCommand("WO", new Commands.ParameterData.WOParameterData(0, 2));
            return command.execute(_connectionModule) != null;
        }

        /// <summary>
        /// Each of these getters sends its own DT command. Reading paper colour, ribbon colour and
        /// paper type therefore takes three separate round trips.
        /// </summary>
        public MaterialColorEnum GetPaperColor()
        {
            var response = new GeneralCommand("DT").execute(_connectionModule);
            return response?.DTResponseParse().PaperColor ?? MaterialColorEnum.Invalid;
        }

        public MaterialColorEnum GetRibbonColor()
        {
            var response = new GeneralCommand("DT").execute(_connectionModule);
            return response?.DTResponseParse().RibbColor ?? MaterialColorEnum.Invalid;
        }

        /// <summary>
        /// Returns -1 when DS gets no response. Otherwise it returns the width field of the parsed
        /// DS response.
        /// </summary>
        public float GetPaperWidth()
        {
            var response = new GeneralCommand("DS").execute(_connectionModule);
            return response?.DSResponseParse().Width ?? -1;
        }

        public MaterialTypeEnum GetPaperType()
        {
            var response = new GeneralCommand("DT").execute(_connectionModule);
            return response?.DTResponseParse().LabelType ?? MaterialTypeEnum.Invalid;
        }

        /// <summary>
        /// Returns null when DB gets no response. GetMaterialName, GetModelNumber and
        /// GetSerialNumber follow the same rule for their commands.
        /// </summary>
        public string GetFirmwareVersion()
        {
            var response = new GeneralCommand("DB").execute(_connectionModule);
            return response?.DBResponseParse().FirmwareVersion;
        }

        /// <summary>
        /// Returns -1 when DH gets no response.
        /// </summary>
        public int GetCacheSize()
        {
            var response = new GeneralCommand("DH").execute(_connectionModule);
            return response?.DHResponseParse().Cache ?? -1;
        }

        public string GetMaterialName()
        {
            var response = new GeneralCommand("DP").execute(_connectionModule);
            return response?.DPResponseParse().MaterialName;
        }

        /// <summary>
        /// Sends the single-letter command C. Success only means that a response arrived.
        /// </summary>
        public bool CleanCache()
        {
            var command = new GeneralCommand("C");
            return command.execute(_connectionModule) != null;
        }

        /// <summary>
        /// The length goes to MPCommandBuilder unchanged. Any scaling or range check happens in
        /// that builder.
        /// </summary>
        public bool FeedPaper(int length)
        {
            var command = MPCommandBuilder(length);
            return command.execute(_connectionModule) != null;
        }

        public bool FeedFixedPaper()
        {
            var command = new GeneralCommand("ZZ");
            return command.execute(_connectionModule) != null;
        }

        public bool CutPaper()
        {
            var command = new GeneralCommand("XT");
            return command.execute(_connectionModule) != null;
        }

        /// <summary>
        /// Returns null when PC gets no response. Otherwise the parsed response formats the factory
        /// time itself.
        /// </summary>
        public string GetFactoryTime()
        {
            var response = new GeneralCommand("PC").execute(_connectionModule);

            return response?.PCResponseParse().GetFactoryTime();
        }

        public string GetModelNumber()
        {
            var response = new GeneralCommand("PB").execute(_connectionModule);
            return response?.PBResponseParse().ModelNO;
        }

        /// <summary>
        /// The PT argument selects the counter these four getters read: 00 total, 01 DC power, 02
        /// Li power, 03 AA power. Each returns -1 when there is no response.
        /// </summary>
        public int GetTotalRunningHours()
        {
            var response = PTCommandBuilder("00").execute(_connectionModule);
            return response?.PTResponseParse().Time ?? -1;
        }

        public int GetDCPowerRunningHours()
        {
            var response = PTCommandBuilder("01").execute(_connectionModule);
            return response?.PTResponseParse().Time ?? -1;
        }

        public int GetLiPowerRunningHours()
        {
            var response = PTCommandBuilder("02").execute(_connectionModule);
            return response?.PTResponseParse().Time ?? -1;
        }

        public int GetAAPowerRunningHours()
        {
            var response = PTCommandBuilder("03").execute(_connectionModule);
            return response?.PTResponseParse().Time ?? -1;
        }

        /// <summary>
        /// PSCommandBuilder indexes 0 to 11 select which statistic the printer reports. Each getter
        /// below reads the matching field of the parsed PS response and returns -1 when there is no
        /// response.
        /// </summary>
        public int GetTotalLength()
        {
            var response = PSCommandBuilder(0).execute(_connectionModule);

            return response?.PSResponseParse().TotalLength ?? -1;
        }

        public int GetPrintPages()
        {
            var response = PSCommandBuilder(1).execute(_connectionModule);

            return response?.PSResponseParse().PrintPages ?? -1;
        }

        public int GetColdStartTimes()
        {
            var response = PSCommandBuilder(2).execute(_connectionModule);

            return response?.PSResponseParse().ColdStarts ?? -1;
        }

        public int GetCutTimes()
        {
            var response = PSCommandBuilder(3).execute(_connectionModule);

            return response?.PSResponseParse().CutTimes ?? -1;
        }

        public int GetDoorSwitchTimes()
        {
            var response = PSCommandBuilder(4).execute(_connectionModule);

            return response?.PSResponseParse().DoorTimes ?? -1;
        }

        public int GetOptTimes()
        {
            var response = PSCommandBuilder(5).execute(_connectionModule);

            return response?.PSResponseParse().OptTimes ?? -1;
        }

        public int GetCutErrorTimes()
        {
            var response = PSCommandBuilder(6).execute(_connectionModule);

            return response?.PSResponseParse().CutErrorTimes ?? -1;
        }

        public int GetAABatPluggedTimes()
        {
            var response = PSCommandBuilder(7).execute(_connectionModule);

            return response?.PSResponseParse().AABatTimes ?? -1;
        }

        public int GetLiBatPluggedTimes()
        {
            var response = PSCommandBuilder(8).execute(_connectionModule);

            return response?.PSResponseParse().LiBatTimes ?? -1;
        }

        public float DCVoltage()
        {
            var response = PSCommandBuilder(9).execute(_connectionModule);

            return response?.PSResponseParse().DC ?? -1;
        }

        public float AAVoltage()
        {
            var response = PSCommandBuilder(10).execute(_connectionModule);

            return response?.PSResponseParse().AA ?? -1;
        }

        public float LiVoltage()
        {
            var response = PSCommandBuilder(11).execute(_connectionModule);

            return response?.PSResponseParse().Li ?? -1;
        }

        /// <summary>
        /// Sends the same PS index as AAVoltage and reads the percent field of that response
        /// instead of the voltage.
        /// </summary>
        public int AAPowerPercent()
        {
            var response = PSCommandBuilder(10).execute(_connectionModule);

            return response?.PSResponseParse().AAPercent ?? -1;
        }

        /// <summary>
        /// Sends the same PS index as LiVoltage and reads the percent field of that response.
        /// </summary>
        public int LiPowerPercent()
        {
            var response = PSCommandBuilder(11).execute(_connectionModule);

            return response?.PSResponseParse().LiPercent ?? -1;
        }

        public string GetSerialNumber()
        {
            var response = new GeneralCommand("PN").execute(_connectionModule);

            return response?.PNResponseParse().SerialNO;
        }

        /// <summary>
        /// Returns LanguageEnum.Invalid when GL gets no response.
        /// </summary>
        public LanguageEnum GetLanguage()
        {
            var response = new GeneralCommand("GL").execute(_connectionModule);
            return response?.GLResponseParse().Language ?? LanguageEnum.Invalid;
        }

        public bool SetLanguage(LanguageEnum languageEnum)
        {
            var command = DECommandBuilder(languageEnum);
            return command.execute(_connectionModule) != null;
        }

        /// <summary>
        /// The raw GZ length is divided by 8, so a raw value of 100 returns 12.5. With no response
        /// the null-propagated product is null, and -1 is returned.
        /// </summary>
        public float GetFixedFeedPaperLength()
        {
            var response = new GeneralCommand("GZ").execute(_connectionModule);
            return ( response?.GZResponseParse().Length * 1.0f / 8 ) ?? -1;
        }

        /// <summary>
        /// The value goes to SZCommandBuilder as given. GetFixedFeedPaperLength divides the raw
        /// reading by 8, so any matching factor has to come from that builder.
        /// </summary>
        public bool SetFeedFixedPaperLength(float length)
        {
            var command = SZCommandBuilder(length);
            return command.execute(_connectionModule) != null;
        }

        /// <summary>
        /// Returns -1 when GT gets no response. SetAutoPowerOffTime passes its value to
        /// STCommandBuilder unchanged.
        /// </summary>
        public int GetAutoPowerOffTime()
        {
            var response = new GeneralCommand("GT").execute(_connectionModule);
            return response?.GTResponseParse().Time ?? -1;
        }

        public bool SetAutoPowerOffTime(int time)
        {
            var command = STCommandBuilder(time);
            return command.execute(_connectionModule) != null;
        }

        /// <summary>
        /// Returns null when DS gets no response, so callers must check for null before reading the
        /// status flags.
        /// </summary>
        public MaterialStatus GetMaterialStatus()
        {
            var response = new GeneralCommand("DS").execute(_connectionModule);
            return response?.DSResponseParse().Status;
        }

        /// <summary>
        /// Both PA sections, 00 and 01, are always requested, and their name parts are joined in
        /// that order. If either request gets no response, or the builder returns null, the method
        /// returns null rather than half a name.
        /// </summary>
        public string GetModelName()
        {
            var response00 = PACommandBuilder("00")?.execute(_connectionModule);
            var response01 = PACommandBuilder("01")?.execute(_connectionModule);
            return response00 != null && response01 != null ?
                response00.PAResponseParse().ModelNameSection + response01.PAResponseParse().ModelNameSection : null;
        }

        /// <summary>
        /// Returns a fixed string without contacting the printer.
        /// </summary>
        public string GetVendorName()
        {
            return "VairCutForTest";
        }

        /// <summary>
        /// Copies SUPPORTED_CONNECTIONS into a new list. Callers can change the result without
        /// touching the shared collection.
        /// </summary>
        public List<string> GetSupportedConnections()
        {
            List<string> res = new List<string>();
            foreach ( string supportedConnection in SUPPORTED_CONNECTIONS )
            {
                res.Add(supportedConnection);
            }
            return res;
        }

        /// <summary>
        /// Always reports BLE, whatever module type was passed to the constructor.
        /// </summary>
        public List<string> GetCurrentConnections()
        {
            return new List<string> { "BLE" };
        }

        public override IStatus GetStatus()
        {
            return _status;
        }

        /// <summary>
        /// Builds a new LanrotorCommands wrapper on the same module on every call.
        /// </summary>
        public override ICommands GetGlobalCommands()
        {
            return new LanrotorCommands(_connectionModule);
        }

        /// <summary>
        /// Single-bitmap entry point. The handshake must succeed first, then DT decides the path.
        /// If DT gets no response, the method returns without printing and without throwing.
        /// </summary>
        public async Task Print(AbstractBitmap bitmap, int XOffset,
            int YOffset, float margin, int copy, SplitLineEnum lineEnum, bool cutBefore, bool middleCut, bool lastCut)
        {
            if ( HandShake() == false )
            {
                ExceptionCallback?.OnHandShakeError();
                InvokePrintingError(PrintingErrorEnum.HandShakeError);
                throw new LanrotorException("HandShake Failed");
            }
            // A null DT response skips the whole switch, so no status check and no print happens.
            var dtResponse = new GeneralCommand("DT").execute(ConnectionModule);
            if ( dtResponse != null )
            {
                var dtResponseClass = dtResponse.DTResponseParse();
                var type = dtResponseClass.LabelType;
                switch ( type )
                {
                    // An Invalid type is reported and thrown before any status check, so nothing
                    // is sent to print.
                    case Invalid:
                        ExceptionCallback?.OnMaterialTypeError();
                        InvokePrintingError(PrintingErrorEnum.MaterialTypeError);
                        throw new LanrotorException("Mateiral Type is Invalid");
                    case Consecutive:
                        CheckStatusBeforePrint(Consecutive);
                        await PrintBitmap(bitmap, XOffset, YOffset, margin, copy, lineEnum, cutBefore, lastCut);
                        break;
                    case Diecut:
                    // Every type other than Invalid or Consecutive falls through to the die-cut
                    // path.
                    default:
                        CheckStatusBeforePrint(Diecut);
                        // Each copy needs one die-cut label. The copy count is checked against
                        // TotalLabel from the same DT response, without asking again.
                        CheckDiecutCount(copy, dtResponseClass.TotalLabel);
                        await PrintDieCuttingBitmap(bitmap, XOffset, YOffset, copy, middleCut, lastCut);
                        break;
                }
            }
        }

        /// <summary>
        /// Multi-bitmap entry point: all bitmaps together form one copy. Margin, splitLineSub,
        /// splitLine and cutBefore only reach the consecutive path. copyCut and middleCut only
        /// reach the die-cut path.
        /// </summary>
        public async Task Print(AbstractBitmap[] bitmaps, int XOffset,
            int YOffset, float margin, SplitLineEnum splitLineSub, int copy, SplitLineEnum splitLine, bool cutBefore,
            bool copyCut, bool middleCut, bool lastCut)
        {
            if ( HandShake() == false )
            {
                ExceptionCallback?.OnHandShakeError();
                InvokePrintingError(PrintingErrorEnum.HandShakeError);
                throw new LanrotorException("HandShake Failed");
            }
            var dtResponse = new GeneralCommand("DT").execute(ConnectionModule);
            if ( dtResponse != null )
            {
                var dtResponseClass = dtResponse.DTResponseParse();
                var type = dtResponseClass.LabelType;
                switch ( type )
                {
                    case Invalid:
                        ExceptionCallback?.OnMaterialTypeError();
                        InvokePrintingError(PrintingErrorEnum.MaterialTypeError);
                        throw new LanrotorException("Mateiral Type is Invalid");
                    case Consecutive:
                        // The status check is made with the material type that DT reported, so the
                        // DS request is tagged for that type.
                        CheckStatusBeforePrint(Consecutive);
                        await PrintBitmap(bitmaps, XOffset, YOffset, margin,
                            splitLineSub, copy, splitLine, cutBefore, lastCut);
                        break;
                    case Diecut:
                    default:
                        CheckStatusBeforePrint(Diecut);
                        // One label is needed for each bitmap of each copy. Three copies of two
                        // bitmaps need at least six labels left.
                        CheckDiecutCount(copy * bitmaps.Length, dtResponseClass.TotalLabel);
                        await PrintDieCuttingBitmap(bitmaps, XOffset, YOffset, copy, copyCut, middleCut, lastCut);
                        break;
                }
            }
        }


        /// <summary>
        /// Consecutive print of one bitmap. ReviseHeight runs before the copy check, so the bitmap
        /// is revised even when copy is below 1 and the method throws.
        /// </summary>
        public async Task PrintBitmap(AbstractBitmap bitmap, int XOffset, int YOffset, float margin,
            int copy, SplitLineEnum lineEnum, bool cutBefore, bool lastCut)
        {
            bitmap.ReviseHeight();
            if ( copy < 1 )
            {
                throw new LanrotorException("Invalid Copy number");
            }

            // The offsets are applied to the bitmap itself, which is why the converter then
            // receives 0 and 0.
            AddOffset(bitmap, XOffset, YOffset);
            // The margin is multiplied by 8 and truncated: a margin of 2.5 gives a length of 20.
            // The same margin label is used before and after the bitmap.
            var marginLabel = new MarginLabel(bitmap.Height, (int)( margin * 8 ));
            var bitmapLabel = new BitmapConverter(bitmap, 0, 0).ConvertToSingleLabel();
            var l = new List<IMergeable>
            {
                // 初 始 化 标 签
                marginLabel,bitmapLabel,marginLabel
            };

            // Merges margin, bitmap and margin in that order into one SingleLabel, passing
            // bitmap.Height as the container's width argument. The minimum-length step then runs
            // on that merged label.
            var singleLabel = GetMergedLabel(0, 0, bitmap.Height, l.ToArray());
            singleLabel.GuaranteeMinimumLength();

            // 最终打印队列
            var finalLabs = new List<AbstractLabel>();
            // 一次打印中每行标签的队列
            var labs = new List<SingleLabel>() { singleLabel };

            // 分隔符（重打印还是采用）
            var cutter = new LineLabel(lineEnum, bitmap.Height);

            // 构建坐标轴
            var coordinateList = ConstructCoordinateList(ref labs, copy, lineEnum, lineEnum, cutBefore);
            // 处理坐标轴，解析出标签构成，这里面会调用OptimizeFirstLabel
            ParseCoordinates(ref finalLabs, ref labs, coordinateList, copy, cutBefore, lastCut, bitmap,margin);


            // The print is awaited before LastCutAfter is set. If a check throws, LastCutAfter
            // keeps its earlier value. ParseCoordinates, which ran before this, read the value
            // left by the previous consecutive print.
            await PrintConsecutiveLabels(finalLabs.ToArray());
            LastCutAfter = lastCut;
        }

        /// <summary>
        /// Returns 0 for an empty array. The only caller has already returned on empty input.
        /// </summary>
        private int GetMaxHeight(AbstractBitmap[] bitmaps)
        {
            int height = 0;
            for ( int i = 0; i < bitmaps.Length; i++ )
            {
                if ( bitmaps[i].Height > height )
                {
                    height = bitmaps[i].Height;
                }
            }
            return height;
        }

        /// <summary>
        /// Consecutive print of several bitmaps as one copy. Null or empty input returns before the
        /// copy check. Each bitmap becomes its own margin, bitmap and margin label, in array order.
        /// </summary>
        public async Task PrintBitmap(AbstractBitmap[] bitmaps, int XOffset, int YOffset, float margin,
            SplitLineEnum splitLineSub, int copy, SplitLineEnum splitLine, bool cutBefore, bool lastCut)
        {
            if ( bitmaps == null || bitmaps.Length == 0 )
                return;

            if ( copy < 1 )
            {
                throw new LanrotorException("Invalid Copy number");
            }
            var singleLabels = new List<SingleLabel>();
            for ( int i = 0; i < bitmaps.Length; i++ )
            {
                // The offset is applied and the height revised before the margin label reads it.
                AddOffset(bitmaps[i], XOffset, YOffset);
                var bitmap = bitmaps[i];
                bitmap.ReviseHeight();
                var marginLabel = new MarginLabel(bitmaps[i].Height, (int)( margin * 8 ));
                var bitmapLabel = new BitmapConverter(bitmap, 0, 0).ConvertToSingleLabel();
                var l = new List<IMergeable>
                        {
                            // 初 始 化 标 签
                            marginLabel,bitmapLabel,marginLabel
                        };
                var singleLabel = GetMergedLabel(0, 0, bitmap.Height, l.ToArray());
                singleLabel.GuaranteeMinimumLength();
                singleLabels.Add(singleLabel);
            }
            // The tallest bitmap sets the height used for the separator line labels.
            int height = GetMaxHeight(bitmaps);
            var cutterSub = new LineLabel(splitLineSub, height);
            var cutter = new LineLabel(splitLine, height);//沿线cut
            var finalLabs = new List<AbstractLabel>();
            // splitLineSub separates bitmaps inside a copy and splitLine separates copies. The
            // final boundary is always a cut.
            var coordinateList = ConstructCoordinateList(ref singleLabels, copy, splitLineSub, splitLine, cutBefore);
            // Only bitmaps[0] is passed on. When the first label is rebuilt, it is built from the
            // first bitmap alone.
            ParseCoordinates(ref finalLabs, ref singleLabels, coordinateList, copy, cutBefore, lastCut, bitmaps[0],margin);
            await PrintConsecutiveLabels(finalLabs.ToArray());
            LastCutAfter = lastCut;
        }

        /// <summary>
        /// Lists boundary positions in ascending order, starting with a label-less entry at 0 whose
        /// separator is Cut when cutBefore is set and Dashed otherwise. Each label adds an entry at
        /// its cumulative end. Example: heights 100 and 80 with copy 2 give positions 0, 100, 180,
        /// 280 and 360. Their separators are the start entry, sub, splitLine, sub and Cut.
        /// </summary>
        private List<Coordinate> ConstructCoordinateList(ref List<SingleLabel> labelsSub, int copy, SplitLineEnum splitLineSub, SplitLineEnum splitLine, bool cutBefore)
        {
            var coordinatesList = new List<Coordinate>() {
                new Coordinate(){
                    Label = null,
                    Separator=cutBefore?SplitLineEnum.Cut:SplitLineEnum.Dashed,
                    Position=0
                }
            };
            int pos = 0;
            for ( int c = 0; c < copy; c++ )
            {
                for ( int i = 0; i < labelsSub.Count; i++ )
                {
                    var label = labelsSub[i];
                    int length = label.Height;
                    pos += length;
                    coordinatesList.Add(new Coordinate()
                    {
                        Label = label,
                        Separator = splitLineSub,
                        Position = pos
                    });
                }
                // The last label of each copy gets its separator overwritten: splitLine between
                // copies, and Cut after the final copy.
                if ( c != copy - 1 )
                {
                    coordinatesList[coordinatesList.Count - 1].Separator = splitLine;
                }
                else
                {
                    coordinatesList[coordinatesList.Count - 1].Separator = SplitLineEnum.Cut;
                }
            }
            return coordinatesList;
        }

        /// <summary>
        /// Turns the coordinates into the print stream. Each step advances head to whichever comes
        /// first: the next label boundary, or the point where tail crosses its next boundary. A Cut
        /// boundary therefore gets its cut line only once head is 124 units past it, while other
        /// separators are emitted at once. Example: one 200-long label with cutBefore gives a 124
        /// slice, a cut, then a 76 slice.
        /// </summary>
        private void ParseCoordinates(ref List<AbstractLabel> finalLabs, ref List<SingleLabel> labelsSub,
            List<Coordinate> coordinates, int copy, bool cutBefore, bool cutAfter, AbstractBitmap bitmap,float margin)
        {
            int head = 0;
            // the length is 124
            int tail = -124;
            // Sum of one copy's label lengths, L. The walk limit and the reuse index below are
            // measured in multiples of it.
            int firstLabSubLength = 0;
            for ( int i = 0; i < labelsSub.Count; i++ )
            {
                firstLabSubLength += labelsSub[i].Height;
            }
            int firstTriPrinSize = 3 * firstLabSubLength;
            int secondTriPrinSize = 4 * firstLabSubLength;
            var firstTriPrinSizeLength = coordinates[coordinates.Count - 1].Position;
            // With five or more copies only the first four are walked. Head stops at 4L instead of
            // at the end of the last copy.
            if ( copy >= 5 )
            {
                firstTriPrinSizeLength = secondTriPrinSize;
            }
            int secondTriPrinLabIndex = 0;
            int firstLabelElemLength = 0;
            // Head can never skip a boundary, because each step stops at the next boundary at the
            // latest. So it lands exactly on 3L, and the index recorded there marks where the
            // fourth copy's entries begin.
            while ( head < firstTriPrinSizeLength )
            {
                if ( head == firstTriPrinSize )
                {
                    secondTriPrinLabIndex = finalLabs.Count;
                }
                var currentCoord = GetNeraestPot(head, coordinates);
                var tailCoord = GetNeraestPot(tail, coordinates);

                var headDis = currentCoord.Position - head;
                var tailDis = tailCoord.Position - tail;

                // Start position of the label that head is inside. head minus this value is the
                // offset into that label where the slice begins.
                var currentRelativeHead = currentCoord.Position - currentCoord.Label.Height;
                // The tail reaches a boundary first or at the same time. The label is sliced up to
                // head plus tailDis, and a cut line follows only when the boundary the tail
                // reached is a Cut.
                if ( tailDis <= headDis )
                {
                    //tail -> head

                    var label = DataTransferHelper.GetLabeL(currentCoord.Label, head - currentRelativeHead, tailDis);
                    finalLabs.Add(label);
                    if ( tailCoord.Separator == SplitLineEnum.Cut )
                    {
                        finalLabs.Add(new LineLabel(SplitLineEnum.Cut, 0));
                    }
                    head += tailDis;
                }
                else
                {
                    //head
                    var label = DataTransferHelper.GetLabeL(currentCoord.Label, head - currentRelativeHead, currentCoord.Position - head);
                    finalLabs.Add(label);
                    if ( currentCoord.Separator != SplitLineEnum.Cut )
                    {
                        if ( currentCoord.Label != null )
                        {
                            finalLabs.Add(new LineLabel(currentCoord.Separator, currentCoord.Label.Width));
                        }
                    }

                    head = currentCoord.Position;
                }
                // The tail is always re-derived from head, so it stays exactly 124 units behind
                // it.
                tail = head - 124;
                // Runs after every step. It records a value only in the step where head lands on
                // the end of the first label.
                GetFirstLabelLength(head, coordinates, ref finalLabs, ref firstLabelElemLength);
            }

            // The fourth copy's entries are appended copy minus 4 more times. With copy 6 they are
            // added twice, giving six copies in total.
            if ( copy >= 5 )
            {
                var seLabs = finalLabs.GetRange(secondTriPrinLabIndex, finalLabs.Count - secondTriPrinLabIndex);
                int complete = copy - 4;
                for ( int i = 0; i < complete; i++ )
                {
                    for ( int cou = 0; cou < seLabs.Count; cou++ )
                    {
                        // On the final repetition, a trailing None or Dashed line label is
                        // dropped, so the stream does not end on a non-cut separator.
                        if ( i == complete - 1 && cou == seLabs.Count - 1 )
                        {
                            var last = seLabs[seLabs.Count - 1] as LineLabel;
                            if ( last != null )
                            {
                                var type = last.LineType;

                                if ( type == SplitLineEnum.None || type == SplitLineEnum.Dashed )
                                {
                                    continue;
                                }
                            }

                        }
                        finalLabs.Add(seLabs[cou]);
                    }
                }// arrange the last label
                // Head and tail are moved to the true end of all copies, so HandleCutAfter
                // continues from 124 units before it.
                head = coordinates[coordinates.Count - 1].Position;
                tail = head - 124;

            }
            // cut after printing
            var lastLabel = labelsSub[labelsSub.Count - 1];
            // The cut-after tail is added before the first label is rebuilt. The rebuild only
            // touches entries at the front of the list.
            HandleCutAfter(ref finalLabs, lastLabel, cutAfter, coordinates, ref tail);
            HandleFirstLabel(coordinates, firstLabelElemLength, ref finalLabs, cutBefore, bitmap,margin);
        }

        /// <summary>
        /// 获取第一段标签的长度，以便删除掉
        /// 第一段标签长度为 分割符的前一个label
        /// </summary>
        /// <param name="head"></param>
        /// <param name="coordinates"></param>
        /// <param name="finalLabs"></param>
        /// <param name="length"></param>
        private void GetFirstLabelLength(int head, List<Coordinate> coordinates,
            ref List<AbstractLabel> finalLabs, ref int length)
        {
            if ( head == coordinates[1].Position )
            {
                if ( coordinates[1].Separator != SplitLineEnum.Cut )
                {
                    length = finalLabs.Count - 1;
                }
                else
                {
                    length = finalLabs.Count;
                }
            }
        }

        /// <summary>
        /// Only when cutAfter is set. Blank margin labels feed from the tail position up to the
        /// last boundary, and a cut line is added at each Cut boundary reached. In the 200-long
        /// example the tail starts at 76, so 124 blank units feed before the final cut.
        /// </summary>
        private void HandleCutAfter(ref List<AbstractLabel> finalLabs, SingleLabel lastLabel, bool cutAfter,
            List<Coordinate> coordinates, ref int cutter)
        {
            if ( cutAfter == true )
            {
                while ( cutter < coordinates[coordinates.Count - 1].Position )
                {
                    var point = GetNeraestPot(cutter, coordinates);
                    int cutterLength = point.Position - cutter;
                    if ( point.Separator == SplitLineEnum.Cut )
                    {
                        // Blank feed uses the width of the last coordinate's label and the
                        // distance to the next boundary as its length.
                        finalLabs.Add(new MarginLabel(coordinates[coordinates.Count - 1].Label.Width, cutterLength));
                        finalLabs.Add(new LineLabel(SplitLineEnum.Cut, 0));
                    }
                    else
                    {
                        finalLabs.Add(new MarginLabel(coordinates[coordinates.Count - 1].Label.Width, cutterLength));
                    }

                    cutter += cutterLength;
                }
            }
        }

        /// <summary>
        /// Rebuilds the start of the stream only when the previous consecutive print ended with a
        /// cut and the bitmap is wider than 124. The first label's entries are replaced by the
        /// output of OptimizeFirstLabel.
        /// </summary>
        private void HandleFirstLabel(List<Coordinate> coordinates, int firstLabelElemLength,
            ref List<AbstractLabel> finalLabs, bool cutBefore, AbstractBitmap bitmap,float margin)
        {
            if ( LastCutAfter )
            {
                if ( bitmap.Width > 124)
                {
                    finalLabs.RemoveRange(0, firstLabelElemLength);
                    var newFinalLabs = new List<AbstractLabel>();
                    OptimizeFirstLabel(newFinalLabs, bitmap, 0, 0, margin, cutBefore);
                    finalLabs.InsertRange(0, newFinalLabs);
                }
            }
        }

        /// <summary>
        /// Returns the first coordinate whose position is strictly greater than the given point,
        /// relying on the ascending order. With positions 0, 100 and 180, a point of 100 gives 180
        /// and a point of -124 gives 0. Past the end it returns a label-less coordinate at
        /// int.MaxValue.
        /// </summary>
        private Coordinate GetNeraestPot(int currentPot, List<Coordinate> coordinates)
        {
            var neraestCoorinate = new Coordinate() { Position = int.MaxValue };
            for ( int i = 0; i < coordinates.Count; i++ )
            {
                int position = coordinates[i].Position;
                if ( currentPot < position )
                {
                    neraestCoorinate = coordinates[i];
                    break;
                }
            }

            return neraestCoorinate;
        }

        /// <summary>
        /// Flattens the labels into one command queue, checks the remaining length, tags every
        /// command as Consecutive and sends the queue. If the length check throws, nothing is sent.
        /// A null array does nothing.
        /// </summary>
        private async Task PrintConsecutiveLabels(params AbstractLabel[] labels)
        {
            var finalCommandQueue = new ConcurrentQueue<AbstractCommand>();
            if ( labels != null )
            {
                foreach ( var label in labels )
                    if ( (label != null) && (label.CommandQueue != null) )
                    {
                        // Non-line labels pass this test, because the null-conditional result is
                        // null and null is not None. Only line labels of type None are dropped.
                        if ( ( label as LineLabel )?.LineType != SplitLineEnum.None )
                        {
                            foreach ( var command in label.CommandQueue )
                            {
                                finalCommandQueue.Enqueue(command);
                            }
                        }
                    }
                CheckConsecutiveLength(finalCommandQueue);
                SetMaterialTypeForCommand(finalCommandQueue, MaterialTypeEnum.Consecutive);
                await CommandSequenceClient.GetCommandSequenceClient(this).
                    AddCommandQueue(finalCommandQueue).Execute(_connectionModule);
            }
        }

        /// <summary>
        /// Folds the leading margin into the bitmap's left white columns and splits the first 48 or
        /// fewer units off for the early cut. Example with margin 5, so marginI is 40: 50 white
        /// columns pass the 76 threshold, 36 are deleted and the split is at 48. With 20 white
        /// columns, all 20 are deleted and the split is at 124 minus 60, which is 64.
        /// </summary>
        private void OptimizeFirstLabel(List<AbstractLabel> labels, AbstractBitmap bitmap, int XOffset, int YOffset, float margin,bool cutBefore)
        {
            int baseHead = 60 + 16;
            int whiteBlockLeft = CalculateWhiteColumnsLeft(bitmap);
            int firstLabelLength = 0;
            int marginI = (int)( margin * 8 );
            // A margin of at least 76 is made up by adding white columns on the left. Only the
            // excess over 76 is added.
            if ( marginI >= baseHead )
            {
                int addWhite = marginI - baseHead;
                bitmap.AddWhiteFromLeft(addWhite);
                firstLabelLength = 48;
            }
            else
            {
                if ( marginI + whiteBlockLeft >= baseHead )
                {
                    int deleteWhite = baseHead - marginI;
                    bitmap.DeleteWhiteFromLeft(deleteWhite);
                    firstLabelLength = 48;
                }
                else
                {
                    int whiteToDelete = whiteBlockLeft;
                    bitmap.DeleteWhiteFromLeft(whiteToDelete);
                    firstLabelLength = 124 - ( marginI + whiteToDelete );
                }
            }

            var repriceLabel = new BitmapConverter(bitmap, XOffset, YOffset).ConvertToSingleLabel();
            repriceLabel.GuaranteeMinimumLength();
            var labelAfterSplit = repriceLabel.SplitTwoLabels(firstLabelLength);
            // Without cutBefore the rebuilt label is emitted whole and the split result is not
            // used. A trailing margin label is added in both cases.
            if ( cutBefore )
            {
                labels.Add(labelAfterSplit[0]);
                labels.Add(new LineLabel(SplitLineEnum.Cut, 0));
                labels.Add(labelAfterSplit[1]);
            }
            else
            {
                labels.Add(repriceLabel);
            }
            labels.Add(new MarginLabel(bitmap.Height, (int)( margin * 8 )));

        }

        /// <summary>
        /// Die-cut print of one bitmap. Each copy is a WO, DS and DT preamble followed by the
        /// label's commands. middleCut adds XT between copies and lastCut adds one XT at the end.
        /// Three copies with both flags set give three cuts.
        /// </summary>
        public async Task PrintDieCuttingBitmap(AbstractBitmap bitmap, int XOffset, int YOffset,
            int copy, bool middleCut, bool lastCut)
        {
            bitmap.ReviseHeight();
            if ( copy < 1 )
            {
                throw new LanrotorException("Invalid Copy number");
            }

            AddOffset(bitmap, XOffset, YOffset);

            SingleLabel bitmapLabel = new BitmapConverter(bitmap, 0, 0).ConvertToSingleLabel();

            // The same preamble and cut command objects are queued over and over, so one instance
            // can appear many times in the queue.
            var queue = new ConcurrentQueue<AbstractCommand>();
            var extraWo = new ParameterizedCommand("WO", new Commands.ParameterData.WOParameterData(0, 2));
            var extraDs = new GeneralCommand("DS");
            var extraDt = new GeneralCommand("DT");
            var extraCut = new GeneralCommand("XT");

            for ( int c = 0; c < copy; c++ )
            {
                queue.Enqueue(extraWo);
                queue.Enqueue(extraDs);
                queue.Enqueue(extraDt);
                foreach ( var command in bitmapLabel.CommandQueue )
                {
                    queue.Enqueue(command);
                }

                if ( middleCut == true && c != copy - 1 )
                {
                    queue.Enqueue(extraCut);
                }
            }
            if ( lastCut == true )
            {
                queue.Enqueue(extraCut);
            }
            SetMaterialTypeForCommand(queue, MaterialTypeEnum.Diecut);
            await CommandSequenceClient.GetCommandSequenceClient(this).AddCommandQueue(queue).Execute(_connectionModule);
        }

        /// <summary>
        /// Die-cut print with several bitmaps per copy. Two bitmaps, two copies, copyCut and
        /// lastCut give L1 L2 XT L1 L2 XT. middleCut also cuts between the bitmaps inside a copy,
        /// and it cuts between copies even when copyCut is not set.
        /// </summary>
        public async Task PrintDieCuttingBitmap(AbstractBitmap[] bitmaps, int XOffset, int YOffset,
            int copy, bool copyCut, bool middleCut, bool lastCut)
        {
            if ( bitmaps == null || bitmaps.Length == 0 )
                return;

            if ( copy < 1 )
            {
                throw new LanrotorException("Invalid Copy number");
            }
            var singleLabels = new List<SingleLabel>();
            for ( int i = 0; i < bitmaps.Length; i++ )
            {
                AddOffset(bitmaps[i], XOffset, YOffset);
                var bitmap = bitmaps[i];
                bitmap.ReviseHeight();
                SingleLabel bitmapLabel = new BitmapConverter(bitmap, 0, 0).ConvertToSingleLabel();
                singleLabels.Add(bitmapLabel);
            }

            var queue = new ConcurrentQueue<AbstractCommand>();
            var extraWo = new ParameterizedCommand("WO", new Commands.ParameterData.WOParameterData(0, 2));
            var extraDs = new GeneralCommand("DS");
            var extraDt = new GeneralCommand("DT");
            var extraCut = new GeneralCommand("XT");

            for ( int c = 0; c < copy; c++ )
            {
                for ( int i = 0; i < singleLabels.Count; i++ )
                {
                    var singleLable = singleLabels[i];
                    queue.Enqueue(extraWo);
                    queue.Enqueue(extraDs);
                    queue.Enqueue(extraDt);
                    foreach ( var command in singleLable.CommandQueue )
                    {
                        queue.Enqueue(command);
                    }
                    //middle cut
                    if ( i != singleLabels.Count - 1 )//set label in middle, but not the last label
                    {
                        if ( middleCut )
                        {
                            queue.Enqueue(extraCut);
                        }
                    }
                }
                if ( c != copy - 1 )//set join cut between copies
                {
                    if ( middleCut || copyCut )
                    {
                        queue.Enqueue(extraCut);
                    }
                }
            }
            if ( lastCut == true )
            {
                queue.Enqueue(extraCut);
            }
            SetMaterialTypeForCommand(queue, MaterialTypeEnum.Diecut);
            await CommandSequenceClient.GetCommandSequenceClient(this).AddCommandQueue(queue).Execute(_connectionModule);
        }

        /// <summary>
        /// Tags each queued entry. An instance that appears several times is tagged again each
        /// time, always with the same value.
        /// </summary>
        private void SetMaterialTypeForCommand(ConcurrentQueue<AbstractCommand> commandQueue, MaterialTypeEnum materialTypeEnum)
        {
            var enumerator = commandQueue.GetEnumerator();

            while ( enumerator.MoveNext() )
            {
                enumerator.Current.SetLabelTypeUsed(materialTypeEnum);
            }
        }

        /// <summary>
        /// DS is tagged with the material type before it is sent. No response is treated as a
        /// timeout and throws, so printing never starts on an unanswered status request.
        /// </summary>
        public void CheckStatusBeforePrint(MaterialTypeEnum materialTypeEnum)
        {
            var response = new GeneralCommand("DS").SetLabelTypeUsed(materialTypeEnum).execute(ConnectionModule);
            if ( response == null )
            {
                ExceptionCallback?.OnCommandTimeoutError("DS");
                InvokePrintingError(PrintingErrorEnum.CommandTimeoutError);
                throw new LanrotorException("DS command Timeout, printer not ready.");
            }
            var statusClass = response.DSResponseParse();
            CheckStatus(statusClass);
            Logger.Info("Check Status OK");
        }

        /// <summary>
        /// The flags are checked in a fixed order: cancel, cabin open, invalid material, no
        /// material, scissors. Only the first flag that is set is reported and thrown, even if
        /// several are set.
        /// </summary>
        public void CheckStatus(DSResponse dSResponse)
        {
            if ( dSResponse.Status.CancelPrint )
            {
                ExceptionCallback?.OnCancelPrint();
                InvokePrintingError(PrintingErrorEnum.PrintCanceled);
                throw new LanrotorException("Printer cancels the printing.");
            }
            if ( dSResponse.Status.CabinOpen )
            {
                ExceptionCallback?.OnCabinOpen();
                InvokePrintingError(PrintingErrorEnum.CabinOpen);
                throw new LanrotorException("Printer cabin is open, printer not ready.");
            }
            if ( dSResponse.Status.InvalidMaterial )
            {
                ExceptionCallback?.OnInvalidMaterial();
                InvokePrintingError(PrintingErrorEnum.InvalidMaterial);
                throw new LanrotorException("Material is invalid, printer not ready.");
            }
            if ( dSResponse.Status.NoMaterial )
            {
                ExceptionCallback?.OnNoMaterial();
                InvokePrintingError(PrintingErrorEnum.NoMaterial);
                throw new LanrotorException("No material, printer not ready.");
            }
            if ( dSResponse.Status.ScissorsError )
            {
                ExceptionCallback?.OnScissorsError();
                InvokePrintingError(PrintingErrorEnum.ScissorsError);
                throw new LanrotorException("Scissors Error, printer not ready.");
            }

        }


        /// <summary>
        /// If DS gets no response, the length check is skipped and printing goes ahead. Otherwise
        /// IsLengthValid alone decides; the two lengths are only used in the message and the log.
        /// </summary>
        private void CheckConsecutiveLength(ConcurrentQueue<AbstractCommand> commandQueue)
        {
            if ( commandQueue != null )
            {
                Logger.Info("Consecutive label to be printed.");
                var result = new GeneralCommand("DS").execute(ConnectionModule);
                if ( result == null )
                {
                    return;
                }
                var dSResponse = result.DSResponseParse();
                float leftLength = dSResponse.Length;
                float printLength = GetPrintLengthForConsecutive(commandQueue);
                if ( !dSResponse.IsLengthValid(printLength) )
                {
                    ExceptionCallback?.OnMaterialLengthInsufficient(leftLength, printLength);
                    InvokePrintingError(PrintingErrorEnum.MaterialLengthInsufficient);
                    throw new LanrotorException("The material length left " + leftLength + " is not enough (than print length " + printLength + "), printer not ready.");
                }
                else
                {
                    Logger.Info("Length Left:" + leftLength + " mm, Print Length:" + printLength);
                }
                Logger.Info("Check Length OK");
            }
        }

        /// <summary>
        /// A negative count left always fails. Otherwise copy may equal the count: five copies pass
        /// with five labels left, and six fail.
        /// </summary>
        public void CheckDiecutCount(int copy, int countLeft)
        {
            Logger.Info("Die cut label to be printed.");
            if ( countLeft < 0 || ( copy > countLeft ) )
            {
                ExceptionCallback?.OnMaterialCountInsufficient(countLeft, copy);
                InvokePrintingError(PrintingErrorEnum.MaterialCountInsufficient);
                throw new LanrotorException("The material label count left " + countLeft + " is not enough (than count left " + copy + "), printer not ready.");
            }
            else
            {
                Logger.Info("Material label count Left:" + countLeft);
            }
            Logger.Info("Check Length OK");
        }

        /// <summary>
        /// Merges the non-null parts into an empty container in the given order, then builds it.
        /// Null comes back only when the array itself is null; the callers here always pass one.
        /// </summary>
        private SingleLabel GetMergedLabel(int XOffset, int YOffset, int Width, params IMergeable[] labels)
        {
            var container = new SingleLabel(XOffset, YOffset, Width, 0, new byte[0]);
            if ( labels != null )
            {
                foreach ( var label in labels )
                {
                    if ( label != null )
                    {
                        label.MergeLabelTo(container);
                    }
                }
            }
            if ( labels != null )
            {
                container.ConstructLabel();
                return container;
            }
            return null;
        }

        /// <summary>
        /// Compares the printer's Name against each manual-cut prefix, ordinal and case-sensitive.
        /// The first match returns true.
        /// </summary>
        public bool IsCutByManual()
        {
            foreach ( string x in PRINTER_TYPES_MANUAL_CUT )
            {
                if ( this.Name.StartsWith(x,StringComparison.Ordinal) )
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Has the same effect as setting ManualCutCallback directly.
        /// </summary>
        public void AddManualCutCallback(IManualCutCallback manualCutCallback)
        {
            ManualCutCallback = manualCutCallback;
        }

        protected void SuspendPrinting()
        {
            Suspended = true;
        }

        /// <summary>
        /// Suspended is cleared before ContinueEvent fires, so handlers already see the printer as
        /// not suspended.
        /// </summary>
        protected void ContinuePrinting()
        {
            Suspended = false;
            ContinueEvent?.Invoke(this, null);
        }

        public void CancelPrinting()
        {
            CancelEvent?.Invoke(this, null);
        }

        /// <summary>
        /// Both helpers pass straight through to DataTransferHelper and add no checks of their own.
        /// </summary>
        public AbstractBitmap MergeBitmaps(AbstractBitmap[] bitmaps)
        {
            return DataTransferHelper.MergeBitmaps(bitmaps);
        }

        public AbstractBitmap HorizontalMirror(AbstractBitmap bitmap)
        {
            return DataTransferHelper.HorizontalMirror(bitmap);
        }

        /// <summary>
        /// The two address cases read a low and a high part with two PI requests and return high
        /// times 256 plus low: high 1 and low 44 give 300. HPT_STARTPOS reads only one part. Any
        /// other value returns -1 without sending anything.
        /// </summary>
        public int GetMaterialInfo(MaterialInfoEnum materialInfoEnum)
        {
            LanroTorResponse resLow = null;
            LanroTorResponse resHigh = null;
            int result = -1;
            switch ( materialInfoEnum )
            {
                case DIECUT_START_POS_ADDR:
                    resLow = PICommandBuilder(materialInfoEnum, "0100").execute(_connectionModule);
                    resHigh = PICommandBuilder(materialInfoEnum, "0101").execute(_connectionModule);
                    break;
                case DIECUT_LABEL_CUTPOS_ADDR:
                    resLow = PICommandBuilder(materialInfoEnum, "0090").execute(_connectionModule);
                    resHigh = PICommandBuilder(materialInfoEnum, "0091").execute(_connectionModule);
                    break;
                case HPT_STARTPOS:
                    resLow = PICommandBuilder(materialInfoEnum, "0049").execute(_connectionModule);
                    break;
                default:
                    break;
            }

            try
            {
                // If the high request gets no response but the low one does, the low value alone
                // is returned.
                if ( resHigh != null && resLow != null )
                {
                    int high = int.Parse(resHigh.PIResponseParse().Info);
                    int low = int.Parse(resLow.PIResponseParse().Info);
                    result = high * 256 + low;
                }
                else if ( resLow != null )
                {
                    result = int.Parse(resLow.PIResponseParse().Info);
                }
            }
            catch ( System.Exception e )
            {
                Logger.Error("Error in GetMaterialInfo, " + e.Message + "," + e.StackTrace);
            }
            Logger.Info("GetMaterialInfo, res = " + result);
            return result;
        }

        /// <summary>
        /// Starts as Invalid with -1 left. For consecutive material the remaining length comes from
        /// a second DS request, and if that request fails the result stays Invalid and -1. Any
        /// other type reports TotalLabel from DT.
        /// </summary>
        public MaterialLeftStruct GetMaterialRemainingState()
        {
            MaterialLeftStruct result;
            result.MaterialType = MaterialTypeEnum.Invalid;
            result.MaterialLeft = -1;
            var response = new GeneralCommand("DT").execute(ConnectionModule);
            if ( response != null )
            {
                var dTResponse = response.DTResponseParse();
                if ( dTResponse.LabelType == MaterialTypeEnum.Consecutive )
                {
                    var response2 = new GeneralCommand("DS").execute(ConnectionModule);
                    if ( response2 != null )
                    {
                        var dSResponse = response2.DSResponseParse();
                        result.MaterialType = MaterialTypeEnum.Consecutive;
                        result.MaterialLeft = dSResponse.Length;
                    }
                }
                else
                {
                    result.MaterialType = dTResponse.LabelType;
                    result.MaterialLeft = dTResponse.TotalLabel;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when GA gets no response.
        /// </summary>
        public string GetMaterialArticleNumber()
        {
            var response = new GeneralCommand("GA").execute(_connectionModule);
            return response?.GAResponseParse().ArticleNumber??null;
        }
    }
}
