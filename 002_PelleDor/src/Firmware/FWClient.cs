/*
 * Drives a printer firmware update over a LanrotorAbstractConnectionModule. LoadBin or ParseBin
 * reads the image header and keeps the payload, ConstructUpdateQueue splits that payload into
 * command frames, and StartUpdate then runs the exchange: handshake, switch to boot mode, erase,
 * burn every queued frame, send version, checksum and serial, and switch back to app mode. A run
 * that finds the printer in app mode stops after the boot switch, so StartUpdate has to be called
 * again once the printer answers in boot mode. Progress, mode switches and failures are reported
 * through the handler properties, each raised with a null sender.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PelleDor.LoggerUtils;
using PelleDor.Printers;
using PelleDor.Utils;

namespace PelleDor.Firmware
{
    public class FWClient
    {
        /// <summary>
        /// Every frame, from the handshake to the app switch, is sent through this module by
        /// SendPackage or SendBurnPackage.
        /// </summary>
        public LanrotorAbstractConnectionModule ConnectionModule { get; set; }
        /// <summary>
        /// FWVerison comes from header bytes 14–15, FWOffset from bytes 2–5 and FWContentLength
        /// from bytes 6–9, all big-endian and all filled by ParseBin.
        /// </summary>
        public int FWVerison { get; private set; }
        public int FWOffset { get; private set; }
        public int FWContentLength { get; private set; }
        /// <summary>
        /// Set to Boot when a handshake reply reports boot mode.
        /// </summary>
        public PrinterMode CurrentMode { get; private set; }

        /// <summary>
        /// Each handler is optional and is checked for null before it is raised; the FWClient
        /// itself is passed as the event argument, and UpdateProgressHandler gets a percentage
        /// instead.
        /// </summary>
        public EventHandler<FWClient> SwitchBootModeSuccessHandler { get; set; }
        public EventHandler<FWClient> SwitchAppModeSuccessHandler { get; set; }
        public EventHandler<int> UpdateProgressHandler { get; set; }
        public EventHandler<FWClient> UpdateFailedHandler { get; set; }

        /// <summary>
        /// Built by ConstructUpdateQueue and drained by BurnFirmware. A failed burn removes the
        /// failing frame and leaves the later ones in place, so the queue must be rebuilt before
        /// trying again.
        /// </summary>
        private ConcurrentQueue<FWDataPackage> packageQueue;
        /// <summary>
        /// updatePackageSentOK over updatePackageCount gives the progress percentage; both are
        /// reset in ConstructUpdateQueue.
        /// </summary>
        private int updatePackageSentOK = 0;
        private int updatePackageCount = 0;
        /// <summary>
        /// Overwritten by each SendBurnPackage outcome, so after BurnFirmware it reflects the last
        /// frame the loop sent.
        /// </summary>
        private bool burnFirmwareSuccess = false;

        /// <summary>
        /// Six bytes: version high and low, two zero bytes, then the checksum high and low bytes
        /// that FWUpdateParameter writes in. Only ParseBin fills it, and only for an accepted
        /// header.
        /// </summary>
        private byte[] updateParameterContent;
        private byte[] updateData;
        /// <summary>
        /// Running int sum of the payload bytes in frames the printer accepted; FWUpdateParameter
        /// sends its low 16 bits.
        /// </summary>
        private int binaryContentSum = 0;
        /// <summary>
        /// The 12 bytes following the model or boot marker in the handshake reply; this value is
        /// appended to the update-parameter frame.
        /// </summary>
        public byte[] Serial { get; private set; }

        public FWClient(LanrotorAbstractConnectionModule lanrotorAbstractConnectionModule)
        {
            this.ConnectionModule = lanrotorAbstractConnectionModule;
            this.updatePackageSentOK = 0;
        }

        /// <summary>
        /// Wraps the command and optional payload in a frame, sends it and returns the parsed
        /// reply. Null means there was no reply or the reply was shorter than 11 bytes, and every
        /// caller treats that as a timeout.
        /// </summary>
        private FWDataPackage SendPackage(byte ucCMD, byte[] ucSourceData)
        {
            if (this.ConnectionModule == null)
            {
                Logger.Info("FW:ConnectionModule is null. Stop Sending packages.");
            }
            FWDataPackage fWDataPackage = new FWDataPackage(ucCMD, ucSourceData);
            FWDataPackage response = fWDataPackage.Execute(this.ConnectionModule);
            Logger.Info("FW: Response content is:" + response);
            return response;
        }

        /// <summary>
        /// Reads the image file as raw bytes through the StreamReader's BaseStream, so no text
        /// decoding takes place, and then hands them to ParseBin. A missing file is only logged,
        /// and any previously parsed image stays loaded.
        /// </summary>
        public void LoadBin()
        {
            string path = Path.Combine("/storage/emulated/0/Download/", "update_firmware.bin");
         
            if (path != null && File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path))
                {
                 
                    byte[] binaryContent = null;
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        sr.BaseStream.CopyTo(memoryStream);
                        binaryContent = memoryStream.ToArray();
                        if (binaryContent == null)
                        {
                            Logger.Info("FW: bin file read failed!");
                            return;
                        }
                        else
                        {
                            this.ParseBin(binaryContent);
                        }
                    }
                }
            }
            else
            {
                Logger.Info("FW: bin file does not exist!");
            }
        }

        /// <summary>
        /// Header layout: bytes 0–1 are the check pair, 2–5 the offset, 6–9 the content length,
        /// 14–15 the version, and the payload starts at byte 48. The header indexes up to byte 15,
        /// so the content must hold at least 16 bytes.
        /// </summary>
        public void ParseBin(byte[] binaryContent)
        {
            if (binaryContent == null)
            {
                Logger.Info("FW: binary content is null, can not parse");
                return;
            }
            byte A1 = binaryContent[0];
            byte A2 = binaryContent[1];
            byte B1 = binaryContent[2];
            byte B2 = binaryContent[3];
            byte B3 = binaryContent[4];
            byte B4 = binaryContent[5];
            byte C1 = binaryContent[6];
            byte C2 = binaryContent[7];
            byte C3 = binaryContent[8];
            byte C4 = binaryContent[9];
            byte D1 = binaryContent[14];
            byte D2 = binaryContent[15];
            // The payload is stored before validation and cleared again if the check fails, so a
            // non-null updateData means an accepted image with updateParameterContent filled.
            this.updateData = DataTransferHelper.SubArray(binaryContent, 48, binaryContent.Length);
            // Big-endian 16-bit value: D1 = 0x01, D2 = 0x02 gives 0x0102 = 258.
            this.FWVerison = (D1 << 8 | D2);
            Logger.Info("FW: firmware version is :" + FWVerison);
            // Big-endian 32-bit value: bytes 00 00 10 00 give 0x00001000 = 4096.
            this.FWOffset = (B1 << 24 | B2 << 16 | B3 << 8 | B4);
            Logger.Info("FW: firmware offset is :" + FWOffset);
            this.FWContentLength = (C1 << 24 | C2 << 16 | C3 << 8 | C4);
            Logger.Info("FW: firmware content length is :" + FWContentLength);
            // The image is accepted only when its first two bytes are 0x00 and 0x01.
            if (A1 == 0x0 && A2 == 0x01)
            {
                Logger.Info("FW: firmware validation OK");
            }
            else
            {
                Logger.Info("FW: firmware invalid and first two bytes are：" + A1 + "," + A2);
                this.updateData = null;
                return;
            }
           
            // Bytes 2–3 stay zero; bytes 4–5 are placeholders until FWUpdateParameter writes the
            // checksum into them.
            updateParameterContent = new byte[6];
            updateParameterContent[0] = D1;
            updateParameterContent[1] = D2;
            updateParameterContent[2] = 0x0;
            updateParameterContent[3] = 0x0;
            updateParameterContent[4] = 0x0;
            updateParameterContent[5] = 0x0;

        }

        /// <summary>
        /// Splits the payload into BLE_UPDATE_PACKAGE_SIZE chunks and wraps each chunk in a
        /// BootUpdate_CMD frame. It also resets the counters, the success flag and the checksum so
        /// a repeated run starts clean. For example, a 5000-byte payload gives 3 frames. When no
        /// image is loaded, it does nothing and any old queue stays.
        /// </summary>
        public void ConstructUpdateQueue()
        {
            if (this.updateData != null)
            {
                byte[][] chunkedArray = FWUtils.ChunkArray(this.updateData, FWCommandConstant.BLE_UPDATE_PACKAGE_SIZE);
                this.packageQueue = new ConcurrentQueue<FWDataPackage>();
                for (int i = 0; i < chunkedArray.Length; i++)
                {
                    this.packageQueue.Enqueue(new FWDataPackage(FWCommandConstant.BootUpdate_CMD, chunkedArray[i]));
                }
                this.updatePackageSentOK = 0;
                this.updatePackageCount = this.packageQueue.Count;
                this.burnFirmwareSuccess = false;
                this.binaryContentSum = 0;
                Logger.Info("FW: firmware data packages have been parepared successfully, update package count is :" + updatePackageCount);
            }
        }

        /// <summary>
        /// Each step expects a specific reply command byte. A null reply, an unexpected code or an
        /// exception raises UpdateFailedHandler and ends the run. In boot mode the steps run in the
        /// order handshake, erase, burn, update parameter and app switch.
        /// </summary>
        public void StartUpdate()
        {
            try
            {
                Logger.Info("FW: * Handshake.");
                FWDataPackage res_HandShake = FWHandShake();
                if (res_HandShake == null)
                {
                    Logger.Info("FW: Handshake timeout failed.");
                    if (this.UpdateFailedHandler != null)
                    {
                        this.UpdateFailedHandler(null, this);
                    }
                    return;
                }
                // A successful handshake echoes WO_CMD in the reply's command byte.
                if (FWCommandConstant.WO_CMD == res_HandShake.ucCMD)
                {
                    Logger.Info("FW: Handshake command success.");
                    // The serial is read here and kept in Serial, because the update-parameter
                    // step needs it later in the same run.
                    this.Serial = FWUtils.GetSerial(res_HandShake);
                    Logger.Info("FW: Serial number is:" + Encoding.UTF8.GetString(this.Serial));
                    PrinterMode mode = FWUtils.CurrentMode(res_HandShake);
                    if (PrinterMode.Invalid == mode)
                    {
                        Logger.Info("FW: Handshake response error.");
                        return;
                    }
                    // In app mode the only action is the switch to boot mode; no erase or burn
                    // happens in this call.
                    if (PrinterMode.App == mode)
                    {
                        Logger.Info("FW: * SwitchBootMode.");
                        FWDataPackage response = FWSwitchBootMode();
                        if (response == null)
                        {
                            Logger.Info("FW: FWSwitchBootMode timeout failed.");
                            if (this.UpdateFailedHandler != null)
                            {
                                this.UpdateFailedHandler(null, this);
                            }
                            return;
                        }
                        // After BootApplyBootOK_CMD the printer has to be rebooted and
                        // reconnected, and StartUpdate called again. SwitchBootModeSuccessHandler
                        // is the caller's signal for that.
                        if (FWCommandConstant.BootApplyBootOK_CMD == response.ucCMD)
                        {
                            Logger.Info("FW: SwitchBootMode command success.");
                            Logger.Info("FW: Please reboot the printer-> reconnect it-> and then continue update.");
                            if (this.SwitchBootModeSuccessHandler != null)
                            {
                                this.SwitchBootModeSuccessHandler(null, this);
                            }

                        }
                        else
                        {
                            if (this.UpdateFailedHandler != null)
                            {
                                this.UpdateFailedHandler(null, this);
                            }
                            Logger.Info("FW: SwitchBootMode command failed. return code is " + response.ucCMD);
                        }
                    }
                    else
                    {
                        this.CurrentMode = PrinterMode.Boot;
                        // This guard also ensures that updateParameterContent exists, since
                        // ParseBin fills both together.
                        if (this.updateData == null)
                        {
                            Logger.Info("FW: no valid firmware loaded, erase skipped.");
                            this.UpdateFailedHandler?.Invoke(null, this);
                            return;
                        }
                        Logger.Info("FW: * Erase....");
                        FWDataPackage res_Erase = FWErase();
                        if (res_Erase == null)
                        {
                            Logger.Info("FW: FWErase timeout failed.");
                            if (this.UpdateFailedHandler != null)
                            {
                                this.UpdateFailedHandler(null, this);
                            }
                            return;
                        }
                        // The erase is confirmed only by a BootApplyOK_CMD reply.
                        if (FWCommandConstant.BootApplyOK_CMD == res_Erase.ucCMD)
                        {
                            Logger.Info("FW: Erase command success.");
                            Logger.Info("FW: * Burn Firmware...");
                            // BurnFirmware reads packageQueue, so ConstructUpdateQueue must have
                            // run after the image was parsed.
                            this.BurnFirmware();
                            if (this.burnFirmwareSuccess)
                            {
                                // The serial is appended to the update-parameter frame, so without
                                // it the completion step cannot be built.
                                if (Serial == null)
                                {
                                    Logger.Info("FW: Serial from handshake is null. could not continue.");
                                    if (this.UpdateFailedHandler != null)
                                    {
                                        this.UpdateFailedHandler(null, this);
                                    }
                                    return;
                                }
                                Logger.Info("FW: * UpdateParameter.");

                                FWDataPackage res_UpdateParameter = FWUpdateParameter(Serial);
                                if (res_UpdateParameter == null)
                                {
                                    Logger.Info("FW: FWUpdateParameter timeout failed.");
                                    if (this.UpdateFailedHandler != null)
                                    {
                                        this.UpdateFailedHandler(null, this);
                                    }
                                    return;
                                }
                                // The printer confirms the completion frame by echoing
                                // BootUpdateComp_CMD.
                                if (FWCommandConstant.BootUpdateComp_CMD == res_UpdateParameter.ucCMD)
                                {
                                    Logger.Info("FW: UpdateParameter command success.");
                                    Logger.Info("FW: * SwitchAppMode.");

                                    FWDataPackage res_SwitchApp = FWSwitchAppMode();
                                    if (res_SwitchApp == null)
                                    {
                                        Logger.Info("FW: FWSwitchAppMode timeout failed.");
                                        if (this.UpdateFailedHandler != null)
                                        {
                                            this.UpdateFailedHandler(null, this);
                                        }
                                        return;
                                    }
                                    // BootApplyAPPOK_CMD confirms the switch back to app mode,
                                    // which ends a successful update.
                                    if (FWCommandConstant.BootApplyAPPOK_CMD == res_SwitchApp.ucCMD)
                                    {
                                        if (this.SwitchAppModeSuccessHandler != null)
                                        {
                                            this.SwitchAppModeSuccessHandler(null, this);
                                        }
                                        Logger.Info("FW: SwitchAppMode command success.");
                                    }
                                    else
                                    {
                                        if (this.UpdateFailedHandler != null)
                                        {
                                            this.UpdateFailedHandler(null, this);
                                        }
                                        Logger.Info("FW: SwitchAppMode command failed. return code is " + res_SwitchApp.ucCMD);
                                    }
                                }
                                else
                                {
                                    if (this.UpdateFailedHandler != null)
                                    {
                                        this.UpdateFailedHandler(null, this);
                                    }
                                    Logger.Info("FW: UpdateParameter command failed.return code is " + res_UpdateParameter.ucCMD);
                                }
                            }
                            else
                            {
                                if (this.UpdateFailedHandler != null)
                                {
                                    this.UpdateFailedHandler(null, this);
                                }
                                Logger.Info("FW: BurnFirmware failed.");
                            }
                        }
                        else
                        {
                            if (this.UpdateFailedHandler != null)
                            {
                                this.UpdateFailedHandler(null, this);
                            }
                            Logger.Info("FW: Erase command failed. return code is " + res_Erase.ucCMD);
                        }
                    }
                }
                else
                {
                    if (this.UpdateFailedHandler != null)
                    {
                        this.UpdateFailedHandler(null, this);
                    }
                    Logger.Info("FW: Handshake command failed.return code is " + res_HandShake.ucCMD);
                }
            }
            catch (Exception e)
            {
                // Any exception thrown during the exchange, for example from a null connection
                // module or queue, ends up here and is reported as a failed update.
                if (this.UpdateFailedHandler != null)
                {
                    this.UpdateFailedHandler(null, this);
                }
                Logger.Info("FW: firmware update exception." + e.Message + ":" + e.StackTrace);
            }
        }

        /// <summary>
        /// Sends the queued frames in order and stops at the first frame that is not accepted. With
        /// an empty queue, burnFirmwareSuccess keeps the false set by ConstructUpdateQueue, and
        /// StartUpdate then reports a burn failure.
        /// </summary>
        public void BurnFirmware()
        {
            if (this.ConnectionModule == null)
            {
                Logger.Info("FW:ConnectionModule is null. Stop burning firmware.");
            }
            if (!this.packageQueue.IsEmpty)
            {
                // The count is taken once, so the loop runs exactly as many times as there were
                // frames at the start.
                int packageCount = this.packageQueue.Count;
                for (int i = 0; i < packageCount; i++)
                {
                    FWDataPackage fWDataPackage = null;
                    this.packageQueue.TryDequeue(out fWDataPackage);
                    if (fWDataPackage != null)
                    {
                        int sendCount = 0;
                        this.SendBurnPackage(fWDataPackage, ref sendCount);
                        if (!this.burnFirmwareSuccess)
                        {
                            return;
                        }
                        // Bytes are added only after the printer accepts the frame, so
                        // binaryContentSum matches the whole image only when every frame succeeds.
                        for (int j = 0; j < fWDataPackage.ucSourceData.Length; j++)
                        {
                            binaryContentSum += fWDataPackage.ucSourceData[j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// sendCount counts the transmissions of this one frame across resends, and the caller
        /// starts it at 0.
        /// </summary>
        private void SendBurnPackage(FWDataPackage fWDataPackage, ref int sendCount)
        {
            FWDataPackage response = fWDataPackage.Execute(this.ConnectionModule);
            sendCount += 1;
            if (response != null)
            {
                Logger.Info("FW: burn return bytes：" + FWUtils.GetStringFromBytes(response?.Data));
                if (FWCommandConstant.BootUpdateOK_CMD == response.ucCMD)
                {
                    this.updatePackageSentOK++;
                    this.burnFirmwareSuccess = true;
                    Logger.Info("FW: burn success, firmware progress:" + updatePackageSentOK + "/" + updatePackageCount);
                    // Progress is a truncated percentage: with 3 of 8 frames sent, 3 × 1.0 / 8 ×
                    // 100 = 37.5, which becomes 37.
                    this.UpdateProgressHandler?.Invoke(null, (int)(this.updatePackageSentOK * 1.0 / this.updatePackageCount * 100));

                }
                else if (FWCommandConstant.Repeat_CMD == response.ucCMD)
                {
                    // A Repeat_CMD reply asks for the same frame again.
                    this.Resend(fWDataPackage, ref sendCount);
                }
                else
                {
                    Logger.Info("FW: burn failed! return code is " + response.ucCMD);
                    this.burnFirmwareSuccess = false;
                }
            }
            else
            {
                Logger.Info("FW: SendBurnPackage timeout failed.");
                this.burnFirmwareSuccess = false;
            }
        }

        /// <summary>
        /// The limit allows at most five transmissions of a frame. Sends 1 to 4 answered with
        /// Repeat_CMD are resent, and a fifth Repeat_CMD reply reaches sendCount 5 and fails the
        /// burn.
        /// </summary>
        private void Resend(FWDataPackage fWDataPackage, ref int sendCount)
        {
            Logger.Info("FW: burn package sent ,but printer wants the driver to retry...");
            if (5 == sendCount)
            {
                Logger.Info("FW: reach the max sendCount, burn faild, sendCount is " + sendCount);
                this.burnFirmwareSuccess = false;
                return;
            }
            Logger.Info("FW: resend, sendCount is " + sendCount);
            this.SendBurnPackage(fWDataPackage, ref sendCount);
        }

        /// <summary>
        /// Each step method sends a single command frame and returns the parsed reply, or null on
        /// no reply.
        /// </summary>
        public FWDataPackage FWHandShake()
        {
            byte xieyiAndCheck = FWCommandConstant.WO_CMD;
            return this.SendPackage(xieyiAndCheck, null);
        }

        public FWDataPackage FWSwitchBootMode()
        {
            byte xieyiAndCheck = FWCommandConstant.BootModeBoot_CMD;
            return this.SendPackage(xieyiAndCheck, null);
        }
        public FWDataPackage FWErase()
        {
            byte xieyiAndCheck = FWCommandConstant.BootApply_CMD;
            return this.SendPackage(xieyiAndCheck, null);
        }

        /// <summary>
        /// Sends one payload under BootUpdate_CMD, the same command that ConstructUpdateQueue gives
        /// every chunk.
        /// </summary>
        private FWDataPackage FWUpdate(byte[] updateContent)
        {
            byte xieyiAndCheck = FWCommandConstant.BootUpdate_CMD;
            return this.SendPackage(xieyiAndCheck, updateContent);
        }

        /// <summary>
        /// Writes the low 16 bits of the checksum big-endian; for example, a sum of 0x12345 becomes
        /// bytes 0x23 and 0x45. This needs updateParameterContent from ParseBin.
        /// </summary>
        public FWDataPackage FWUpdateParameter(byte[] serial)
        {
            updateParameterContent[4] = (byte)(((binaryContentSum) & 0xFF00) >> 8);
            updateParameterContent[5] = (byte)(((binaryContentSum) & 0X00FF));
            Logger.Info("FW: bianry content validation bytes are:" + updateParameterContent[4] + " " + updateParameterContent[5]);
            // Frame payload: version (2 bytes), two zero bytes, checksum (2 bytes), then the
            // serial bytes.
            byte[] sendArray = DataTransferHelper.MergeByteArray(new byte[][] { updateParameterContent, serial });
            byte xieyiAndCheck = FWCommandConstant.BootUpdateComp_CMD;
            return this.SendPackage(xieyiAndCheck, sendArray);
        }

        public FWDataPackage FWSwitchAppMode()
        {
            byte xieyiAndCheck = FWCommandConstant.BootModeAPP_CMD;
            return this.SendPackage(xieyiAndCheck, null);
        }
    }
}
