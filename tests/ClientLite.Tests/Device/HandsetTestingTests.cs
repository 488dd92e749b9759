/*
 * Runs a calibration through L250 against a played handset whose status block the tests rewrite as
 * events arrive. HsStatusBlock holds the status fields and serialises them again on every status
 * request, so a change made inside an event handler appears in the next status the host reads.
 * CalibratingHandset links that block to the handset and moves it into the countdown once the
 * calibration command arrives. Each test then steers the handset from event handlers and checks
 * the commands the handset received and the event arguments the host raised.
 */
using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    /// <summary>The handset status block the played handset sends, laid out as HandsetStatus.ParseBlock reads it (layout 0).</summary>
    public class HsStatusBlock
    {
        /// <summary>
        /// The defaults describe an idle handset in POWER_ON_RESET; the tests move State and
        /// BasicState step by step to walk the host through a calibration.
        /// </summary>
        public HandsetStatus.HandsetState State = HandsetStatus.HandsetState.POWER_ON_RESET;
        public HandsetStatus.HandsetBasicState BasicState = HandsetStatus.HandsetBasicState.IDLE;
        public HandsetStatus.eHeaterState HeaterState;
        public Events LastEventLogged;
        /// <summary>
        /// Written as is into the block; CalibratingHandset sets it to 3, the first timeUntilTest
        /// the dry-gas test expects to see.
        /// </summary>
        public uint AcsmTimer = 5000;
        public ushort FcGainSetting;
        public ushort NumImages;
        public uint NumEvents;

        /// <summary>
        /// BinaryWriter writes each field little-endian in the order the parser reads them, with
        /// zero bytes for every field the tests never set, so moving or resizing any write shifts
        /// every later field. The body comes to 392 bytes, so Block stamps a length of 392 + 7 =
        /// 399.
        /// </summary>
        public byte[] Build()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new byte[54 + 1]);              // failures, failurePresent
            w.Write(0u);                            // testActive
            w.Write((byte)State);
            w.Write((byte)BasicState);
            w.Write((byte)HeaterState);
            w.Write(new byte[2]);                   // cellHeatLevel, clstStatus
            w.Write(new byte[8 * 4 + 4 + 2]);       // eight temperatures and voltages, caseTemp, restriction, override
            w.Write(new byte[22 + 3 + 11]);         // counters, lockout period bytes, lockout flags
            w.Write(new byte[10 * 6 + 16]);         // dates, lastEventFromRelay
            // Events is cast to ushort, so the event code takes two bytes at this point.
            w.Write((ushort)LastEventLogged);
            w.Write(new byte[4 + 4 + 2 + 4 + 2 + 4 + 4 + 4]); // fcBase x2, finished x2, brac, brac16, humLevel, pressures
            w.Write(new byte[2 + 1 + 1 + 13 * 4]);  // initialDeviceFailure, keypad, solenoid, commStat counters
            w.Write(AcsmTimer);
            w.Write(0u);                            // currentDynamicWarmPerSec
            w.Write(new byte[2]);                   // battSaverCount, firmwareReset
            w.Write(FcGainSetting);
            w.Write(new byte[1 + 2 + 3]);           // fcAlcRespIdx, fcSensorValue, seq, inverseSeq, blockRead
            w.Write(NumImages);
            w.Write(NumEvents);
            w.Write(new byte[4 * 16 + 4]);          // four event records, four option flags
            return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_HANDSET_STATUS, 0, ms.ToArray());
        }
    }

    public class HandsetTestingTests
    {
        /// <summary>
        /// Builds a layout-1 blow block around the given peak pressure and integrated volume; of
        /// its values the tests read back only these two, as highestBreathPressure and
        /// integratedVolume.
        /// </summary>
        private static byte[] BlowBlock(int highest_in, uint volume_in)
        {
            return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_BLOW_BLOCK, 1, BitConverter.GetBytes(highest_in), BitConverter.GetBytes(-3),
                BitConverter.GetBytes(34.5f), BitConverter.GetBytes(30f), BitConverter.GetBytes(31f), new byte[] { 0 },
                BitConverter.GetBytes(volume_in), BitConverter.GetBytes(33.5f), new byte[] { 24, 5, 6, 7, 8, 9 });
        }

        /// <summary>
        /// Builds a layout-3 analysis block that carries the concentration twice, as brac_in /
        /// 1000f and as the raw ushort; for 82 that is 0.082, the concentration the dry-gas test
        /// calibrates with. The 4321 comes back as integratedArea, and f and s are zero fields of
        /// four and two bytes.
        /// </summary>
        private static byte[] FcBlock(ushort brac_in)
        {
            var f = new byte[4];
            var s = new byte[2];
            return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_ANALYSIS_METHOD, 3, BitConverter.GetBytes(1.25f), f, f, s, s, s, f,
                BitConverter.GetBytes(4321u), BitConverter.GetBytes(0.5f), BitConverter.GetBytes(brac_in / 1000f), BitConverter.GetBytes(brac_in), f, s, s);
        }

        /// <summary>A played handset that reports <paramref name="status_in"/>, and begins the calibration when told, counting down from 3.</summary>
        private static PlayedHandset CalibratingHandset(HsStatusBlock status_in)
        {
            var hs = new PlayedHandset();
            // The lambda rebuilds the block for every status request, so later edits to status_in
            // are reported.
            hs.Blocks[PacketType.PRO_PKT_TYPE_HANDSET_STATUS] = d => status_in.Build();
            // Sees every packet the host sends, but only the calibration command changes anything:
            // it moves the handset into the pre-test countdown with 3 on its timer, and the
            // handler returns null.
            hs.Extra.Add(p =>
            {
                if (p.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_COMMAND &&
                    PlayedDevice.CommandOf(p).command == Commands.PRO_CMD_DO_WET_BATH_CALIBRATION)
                {
                    status_in.BasicState = HandsetStatus.HandsetBasicState.CLEARING;
                    status_in.State = HandsetStatus.HandsetState.WAIT_FOR_TEST_INTERVAL_CAL;
                    status_in.AcsmTimer = 3;
                }
                return null;
            });
            return hs;
        }

        [Fact]
        public void DryGasCalibration_RaisesTheEventsTheHandsetStatusCalls()
        {
            var status = new HsStatusBlock();
            var hs = CalibratingHandset(status);
            hs.Blocks[PacketType.PRO_PKT_TYPE_BLOW] = d => BlowBlock(1234, 987);
            hs.Blocks[PacketType.PRO_PKT_TYPE_FC_ANALYSIS] = d => FcBlock(82);
            using (hs.Device)
            {
                var oL250 = new L250();
                var times = new List<uint>();
                var gas = new List<bool>();
                L250.CalBlowCompleteArgs blow = null;
                L250.CalibrationCompleteArgs done = null;
                // The list is locked because the event is raised while the test thread is waiting.
                // At a countdown of 3 the handset starts asking for the calibration blow, which
                // leads the host to raise CalBlowGas.
                oL250.CalTimeUntilTest += (s, e) =>
                {
                    lock (times)
                        times.Add(e.timeUntilTest);
                    if (e.timeUntilTest == 3)
                        status.State = HandsetStatus.HandsetState.WAIT_FOR_CALIBRATION_BLOW;
                };
                // Answering the blow request finishes the analysis in the status; the gain of 7
                // and EVENT_HS_CALIBRATION set here must come back in CalBlowComplete as
                // fcGainSetting and lastEvent.
                oL250.CalBlowGas += (s, e) =>
                {
                    gas.Add(e.manualBlowRequired);
                    status.BasicState = HandsetStatus.HandsetBasicState.ANALYZING;
                    status.State = HandsetStatus.HandsetState.LSA_CALIBRATION_COMPLETE;
                    status.FcGainSetting = 7;
                    status.LastEventLogged = Events.EVENT_HS_CALIBRATION;
                };
                oL250.CalBlowComplete += (s, e) => blow = e;
                oL250.CalibrationComplete += (s, e) => done = e;
                Assert.True(oL250.Connect("", true, false) > 0);

                // The concentration reaches the handset scaled by 10000, so 0.082 becomes detail1
                // 820, followed by the alcohol type and 30 in detail2 and detail3.
                Assert.Equal(1, oL250.StartCalibration(L250.AlcoholType.DRY_GAS, 0.082, 30));
                var cmd = PlayedDevice.CommandOf(hs.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND)
                    .First(p => PlayedDevice.CommandOf(p).command == Commands.PRO_CMD_DO_WET_BATH_CALIBRATION));
                Assert.Equal(new uint[] { 820, (uint)L250.AlcoholType.DRY_GAS, 30 }, new[] { cmd.detail1, cmd.detail2, cmd.detail3 });

                // WaitFor gives up without throwing after 12 s, so a missing completion shows up
                // as a failure in the later asserts.
                PlayedDevice.WaitFor(() => done != null, 12000);
                // The interval of 45 is sent as an engineering test command with detail1 3 and
                // detail2 45, which is checked after disconnecting.
                Assert.Equal(1, oL250.SetTestInterval(45));
                Assert.Equal(1, oL250.StartHandsetDryGasBlow());
                PlayedDevice.WaitFor(() => hs.Device.FromHost.ToList().Any(p => p.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_COMMAND &&
                    PlayedDevice.CommandOf(p).command == Commands.PRO_CMD_BLOW_DRY_GAS));
                oL250.Disconnect();
                var interval = PlayedDevice.CommandOf(hs.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND)
                    .First(p => PlayedDevice.CommandOf(p).command == Commands.PRO_CMD_ENGINEERING_TEST));
                Assert.Equal(new uint[] { 3, 45 }, new[] { interval.detail1, interval.detail2 });
                Assert.Contains(hs.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND), p => PlayedDevice.CommandOf(p).command == Commands.PRO_CMD_BLOW_DRY_GAS);
                Assert.Equal(3u, times.First());
                // Exactly one blow request was raised, and it asked for a manual blow.
                Assert.Equal(new[] { true }, gas);
                Assert.NotNull(blow);
                Assert.Equal(1234, blow.blow.highestBreathPressure);
                Assert.Equal(987u, blow.blow.integratedVolume);
                Assert.Equal((ushort)82, blow.fc.brac);
                Assert.Equal(4321u, blow.fc.integratedArea);
                Assert.Equal(7, blow.fcGainSetting);
                Assert.False(blow.testAborted);
                Assert.Equal(Events.EVENT_HS_CALIBRATION, blow.lastEvent);
                Assert.Equal(L250.CalibrationResults.SUCCESS, done.result);
            }
        }

        [Fact]
        public void Calibration_EndsCancelled_WhenTheHandsetStopsAnsweringMidway()
        {
            var hs = CalibratingHandset(new HsStatusBlock());
            using (hs.Device)
            {
                var oL250 = new L250();
                L250.CalibrationCompleteArgs done = null;
                // the handset falls silent once it has counted down once
                oL250.CalTimeUntilTest += (s, e) => hs.Device.Silent = true;
                oL250.CalibrationComplete += (s, e) => done = e;
                Assert.True(oL250.Connect("", true, false) > 0);

                Assert.Equal(1, oL250.StartCalibration(L250.AlcoholType.DRY_GAS, 0.082, 30));
                // The host has to give up by itself once status stops arriving; 45 s leaves room
                // for its timeouts. Using done?.result turns a missing completion into an
                // assertion failure instead of a null dereference.
                PlayedDevice.WaitFor(() => done != null, 45000);
                oL250.Disconnect();

                Assert.Equal(L250.CalibrationResults.CANCELLED, done?.result);
            }
        }
    }
}
