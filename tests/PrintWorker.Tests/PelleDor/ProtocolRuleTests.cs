/*
 * Checks the PelleDor SDK's wire rules against literal bytes: command framing as {CODE;params|},
 * RLE coding of bitmap rows, SG serial and checksum, per-command timeouts, and the parsing of
 * replies and advertisement frames. Text and Reply map chars to bytes one for one, so each
 * expected string is the exact content on the wire.
 */
using System;
using System.Linq;
using PelleDor.Commands;
using PelleDor.Commands.Compress;
using PelleDor.Commands.ParameterData;
using PelleDor.Printers;
using PelleDor.Printers.BleAd;
using PelleDor.Printers.LowLevel;
using PelleDor.Printers.Responses;
using PelleDor.Utils;
using Xunit;
using static PelleDor.Commands.ParameterizedCommandBuilder;

namespace PrintWorker.Tests.PelleDor
{
    /// <summary>The rules the SDK's jobs rest on: building commands, compressing images, reading replies and status bits.</summary>
    public class ProtocolRuleTests
    {
        /// <summary>
        /// Each byte becomes the char with the same code, so control bytes and bytes over 0x7F stay
        /// one char each.
        /// </summary>
        private static string Text(byte[] bytes) => string.Concat(bytes.Select(b => (char)b));

        /// <summary>
        /// This is the inverse of Text: each char of the literal is one byte of the reply.
        /// </summary>
        private static LanroTorResponse Reply(string text) => new LanroTorResponse(text.Select(c => (byte)c).ToArray());

        [Fact]
        public void CommandsAreFramedWithCheckedFourDigitParameters()
        {
            Assert.Equal("{DS|}", Text(new GeneralCommand("DS").Data));
            Assert.Equal("{MP;08,00|}", Text(MPCommandBuilder(100).Data));
            Assert.Equal("{SZ;0098|}", Text(SZCommandBuilder(12.3).Data));
            Assert.Equal("{DC;0012,0030|}", Text(DCCommandBuilder(1.5, 30).Data));
            // PS takes its subcode as one raw byte, not as digits.
            Assert.Equal("{PS;\u000b|}", Text(PSCommandBuilder(11).Data));
            Assert.Equal("{DE;20|}", Text(DECommandBuilder(LanguageEnum.Korean).Data));
            Assert.Equal("{WO;\0,\u0002|}", Text(new ParameterizedCommand("WO", new WOParameterData(0, 2)).Data));
            // These arguments give null rather than a command, while the out-of-range MP and ST
            // values below throw.
            Assert.Null(PSCommandBuilder(12));
            Assert.Null(PACommandBuilder("02"));
            Assert.Throws<LanrotorException>(() => MPCommandBuilder(1250));
            Assert.Throws<LanrotorException>(() => STCommandBuilder(10000));
        }

        [Fact]
        public void RleRowsAreCopiedRunLengthCodedOrSentRaw()
        {
            // The height is the bit count over the width: 50 bytes at width 400 give 50 * 8 / 400
            // = 1 row.
            string Rle(int w, byte[] data) => BitConverter.ToString(new RLECompressor(w, data.Length * 8 / w, data).Compress());
            var half = Enumerable.Repeat((byte)0, 25).Concat(Enumerable.Repeat((byte)0xFF, 25)).ToArray();
            // Runs over 127 dots take a second byte: white 127 then 73, black 0xFF then 0x80 + 73.
            Assert.Equal("AA-55-7F-49-FF-C9", Rle(400, half));
            // A row like the one before it is AA AA.
            Assert.Equal("AA-55-7F-49-FF-C9-AA-AA", Rle(400, half.Concat(half).ToArray()));
            // After the AA 55 that opens a coded row, 0x0F at width 64 gives 4 white dots (04), 4
            // black (0x80 + 4 = 84) and 56 white (38), 64 dots in all.
            Assert.Equal("AA-55-04-84-38", Rle(64, new byte[] { 0x0F, 0, 0, 0, 0, 0, 0, 0 }));
            // Too many runs: the row goes raw.
            Assert.Equal("55-55-55-55-55-55-55-55", Rle(64, Enumerable.Repeat((byte)0x55, 8).ToArray()));
        }

        [Fact]
        public void SgPacketEndsWithSerialAndChecksumAndIsAnsweredByDs()
        {
            var sg = SGCommandBuilder(0, 0, 64, 1, new byte[] { 0x0F, 0, 0, 0, 0, 0, 0, 0 });
            var data = (SGParameterData)sg.ParameterData;
            // The serial, 7, appears in the packet right after the five compressed bytes.
            data.SERIAL = 7;
            data.CompressData(true);
            // Checksum of the compressed bytes plus the serial, 0x1C6: high byte with its top bit set, then low byte.
            Assert.Equal("{SG;0000,0000,0064,0001,\u0006,\u00AA\u0055\u0004\u0084\u0038\u0007,\u0081,\u00C6|}", Text(new ParameterizedCommand("SG", data).Data));
            // A DS reply is accepted as the answer to an SG command but not to XT.
            Assert.True(DataTransferHelper.IsMatched("DS", "SG"));
            Assert.False(DataTransferHelper.IsMatched("DS", "XT"));
        }

        [Fact]
        public void TimeoutsFollowTheCommand()
        {
            var module = new BleModule(null, null);
            var sg = SGCommandBuilder(0, 0, 16, 200, new byte[400]);
            ((SGParameterData)sg.ParameterData).LeftColumnsLastSG = 100;
            // 300 columns at 56 a second, rounded up.
            Assert.Equal(6000, module.GetTimeoutValueOfUSB(sg));
            Assert.Equal(2000, module.GetTimeoutValueOfUSB(SGCommandBuilder(0, 0, 16, 10, new byte[20])));
            // The same XT code waits 15 s as a ManualXTCommand and 5 s as a GeneralCommand, so the
            // command's class counts, not just its code.
            Assert.Equal(15000, module.GetTimeoutValueOfUSB(new ManualXTCommand("XT")));
            Assert.Equal(5000, module.GetTimeoutValueOfUSB(new GeneralCommand("XT")));
            // Marking the label type used as Consecutive cuts the DS wait from the 10000 ms it
            // gets otherwise to 500 ms.
            Assert.Equal(500, module.GetTimeoutValue(new GeneralCommand("DS").SetLabelTypeUsed(MaterialTypeEnum.Consecutive)));
            Assert.Equal(10000, module.GetTimeoutValue(new GeneralCommand("DS")));
        }

        [Fact]
        public void DsReplyReadsStatusBitsLengthWidthAndSerial()
        {
            var ds = Reply("{DS;\u0002,\u0042,\u0007\0\u0001\u0040,\u0001\u002C,\u0003\u00C0|}").DSResponseParse();
            Assert.True(ds.Status.CabinOpen && ds.Status.ValidationError);
            Assert.False(ds.Status.ScissorsError || ds.Status.NoMaterial || ds.Status.CancelPrint || ds.Status.InvalidMaterial || ds.Status.LowBattery);
            Assert.Equal((12, 40, 300, 12f, (byte)7), (ds.Type, ds.Length, ds.ColumnLeft, ds.Width, ds.SGSerial));
            // A width of 0 falls back to the type code's nominal width.
            Assert.Equal(18f, Reply("{DS;\u0004,\0,\0\0\0\0,\0\0,\0\0|}").DSResponseParse().Width);
            // A reply cut short before its fields throws LanrotorException rather than giving
            // zeros.
            Assert.Throws<LanrotorException>(() => Reply("{DS;\u0004,\0|}").DSResponseParse());
        }

        [Fact]
        public void DtReplyReadsLabelTypeColoursAndCount()
        {
            // The fields are read in order: total label count 42, paper colour 03 (red), ribbon
            // colour 99 (undefined), and label type 1 (die-cut).
            var dt = Reply("{DT;0042,03,99,1|}").DTResponseParse();
            Assert.Equal((MaterialTypeEnum.GeneralDieCutting, MaterialColorEnum.Red, MaterialColorEnum.Undefined, 42), (dt.LabelType, dt.PaperColor, dt.RibbColor, dt.TotalLabel));
            // Label type 0 reads as Consecutive and 7 as Invalid; paper colour 77 reads as
            // Invalid, and ribbon colour 00 reads as Black.
            dt = Reply("{DT;0000,77,00,0|}").DTResponseParse();
            Assert.Equal((MaterialTypeEnum.Consecutive, MaterialColorEnum.Invalid, MaterialColorEnum.Black), (dt.LabelType, dt.PaperColor, dt.RibbColor));
            Assert.Equal(MaterialTypeEnum.Invalid, Reply("{DT;0000,00,00,7|}").DTResponseParse().LabelType);
        }

        [Fact]
        public void NumericRepliesCombineTheirFields()
        {
            // The fields are joined as text before the number is read: 00 12 34 56 gives 123456.
            Assert.Equal(123456, Reply("{PT;00,12,34,56|}").PTResponseParse().Time);
            Assert.Equal(123456, Reply("{PS;\0,0012,3456,00|}").PSResponseParse().TotalLength);
            // Subcode 1 reads the same two fields as print pages; the leading zeros of 0002 drop
            // out, giving 23456.
            Assert.Equal(23456, Reply("{PS;\u0001,0002,3456,00|}").PSResponseParse().PrintPages);
            Assert.Equal(17, Reply("{PS;\u0006,0017,0000,00|}").PSResponseParse().CutErrorTimes);
            var li = Reply("{PS;\u000b,0007,0040,65|}").PSResponseParse();
            // Subcode 11 reads 0007 and 0040 as a battery value of 7.4, and the last field as 65
            // percent.
            Assert.Equal((7.4f, 65), (li.Li, li.LiPercent));
            // The two bytes 1 and 2 give version 258, that is 1 * 256 + 2; WO below reads its
            // version the same way.
            Assert.Equal("258", Reply("{DB;\u0001,\u0002|}").DBResponseParse().FirmwareVersion);
            // DH with 3 reads as a cache of 3000, and a non-digit reads as -1.
            Assert.Equal((3000, -1), (Reply("{DH;3|}").DHResponseParse().Cache, Reply("{DH;x|}").DHResponseParse().Cache));
            Assert.Equal("TM12345", Reply("{PB;0TM1,2345|}").PBResponseParse().ModelNO);
            Assert.Equal("AB12CD34EF", Reply("{PN;AB12,CD34,EF,00|}").PNResponseParse().SerialNO);
            var wo = Reply("{WO;TM1234,\u0001,\u0002|}").WOResponseParse();
            Assert.Equal(("TM1234", "258"), (wo.ModelName, wo.Version));
        }

        [Fact]
        public void AdvertisementBitsGiveErrorsPowerArticleAndMaterialLeft()
        {
            var ad = new AdCustomData();
            // Cabin and invalid material; Li battery, not connectable; 64 %; "1234567" padded with F; die-cut, 300 left.
            ad.SetStatus(new byte[] { 0x06, 0x42, 64, 0x12, 0x34, 0x56, 0x7F, 0xC1, 0x2C });
            Assert.Equal((false, true, true), (ad.ErrorStatus.ScissorsError, ad.ErrorStatus.CabinOpen, ad.ErrorStatus.InvalidMaterial));
            var power = ad.PowerStatus;
            Assert.Equal((false, true, false, false, (byte)64), (power.AdapterInUse, power.LiBatteryInUse, power.DryBatteryInUse, power.IsConnectable, power.BatteryCapacity));
            Assert.Equal("1234567", ad.ArtNoStatus.ArtNo);
            Assert.Equal((true, 300), (ad.MaterialLeftStatus.IsDieCuttingLabel, ad.MaterialLeftStatus.Length));
            // A frame too short for the later parts leaves them invalid.
            ad.SetStatus(new byte[] { 0x01, 0x01 });
            // Two bytes are enough for the error status, and a first byte of 0x01 sets
            // ScissorsError.
            Assert.True(ad.ErrorStatus.StatusValid && ad.ErrorStatus.ScissorsError);
            Assert.False(ad.PowerStatus.StatusValid || ad.ArtNoStatus.StatusValid || ad.MaterialLeftStatus.StatusValid);
        }
    }
}
