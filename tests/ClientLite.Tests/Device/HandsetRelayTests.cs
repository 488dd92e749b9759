/*
 * Drives the L250 library against a played handset whose answers come from per-packet-type block
 * factories, and checks which commands reach which device and with what details. Each test fills
 * the device's Present set and Blocks, optionally adds Extra handlers, connects, makes library
 * calls, then waits until HandsetFamily.CommandsSeen holds every expected tuple. The second test
 * also needs a timer that keeps sending relay status, because queued packets only go out after a
 * relay status arrives. Disposing hs.Device at the end of each using block ends the played device.
 */
using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    public class HandsetRelayTests
    {
        private const DeviceType RELAY = DeviceType.PRO_FC250_RELAY_DEVICE;
        private const DeviceType CAMERA = DeviceType.PRO_FC250_CAMERA_DEVICE;
        private const DeviceType HANDSET = DeviceType.PRO_FC250_HANDSET_DEVICE;
        private const DeviceType SAMPLER = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
        private const DeviceType MMU = DeviceType.PRO_MMU_BASE_DEVICE;

        [Fact]
        public void RelayPowerAndSoundCalls_ReachTheDevicesWithTheirCommandAndDetails()
        {
            // Only the camera is added to Present here, so status reads and power-cycle waits
            // involve the camera alone.
            var hs = new PlayedHandset();
            using (hs.Device)
            {
                hs.Present.Add(CAMERA);
                // the camera reports it is ready for power down (at 156), so the power cycle does not wait on it
                hs.Blocks[PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS] = d => HandsetFamily.Status(new CameraStatus().preamble, 300, HandsetFamily.At(156, 1));
                var oL250 = new L250();
                Assert.True(oL250.Connect("", true, false) > 0);
                // Several calls below address the camera, so the test waits until the library
                // reports it as connected.
                PlayedDevice.WaitFor(() => oL250.DeviceIsConnected(CAMERA));

                oL250.IgnitionRelay(true);
                oL250.HornRelay(false);
                oL250.LightRelay(true);
                oL250.HearingImpairedRelay(false);
                oL250.HybridRelay(true);
                oL250.PlayRelayTone();
                oL250.ClearTestMode();
                oL250.CameraPowerOn();
                oL250.HandsetPowerOn(false);
                oL250.HandsetPowerDown();
                oL250.MateDevices();
                oL250.CameraPlayTone(500, 3000, 12);
                oL250.CameraPlayWave(CameraAudioPhrases.BLOW_PHRASE);
                oL250.MmuPlayTone(700, 2000, 4);
                Assert.True(oL250.HandsetPlayTune(HandsetTunes.TUNE_PASS) > 0);
                Assert.Equal(-2, oL250.HandsetPlayTune(HandsetTunes.TUNE_MAX_NUMBER_TUNES));
                oL250.SetCameraLed(L250.CameraLedType.IR, true, L250.IrLedLevel.LOW);
                oL250.SetCameraLed(L250.CameraLedType.RED, true);
                oL250.CycleHandsetCameraPower();

                // Tuples are (device, command, detail1, detail2, detail3) as CommandsSeen builds
                // them, leaving out broadcasts and status reads; order is not checked, only
                // presence.
                var expected = new List<(DeviceType, Commands, uint, uint, uint)>
                {
                    (RELAY, Commands.PRO_REL_CMD_CLOSE_STARTER_RELAY, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_OPEN_HORN_RELAY, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_CLOSE_LIGHT_RELAY, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_OPEN_HEARING_IMPARED_RELAY, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_CLOSE_HYBRID_RELAY, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_START_SOUND, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_CLEAR_TEST_MODE_TIMER, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_CAMERA_POWER, 1, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_HANDSET_POWER, 0, 0, 0),
                    (HANDSET, Commands.PRO_CMD_SLEEP, 0, 0, 0),
                    (HANDSET, Commands.PRO_CMD_MATE_SERIAL_NUMBERS, 0, 0, 0),
                    (CAMERA, Commands.PRO_CMD_PLAY_TUNE, 3000, 500, 10),     // volume above 10 is sent as 10
                    (CAMERA, Commands.PRO_CAM_CMD_PLAY_PHRASE, 0, (uint)CameraAudioPhrases.BLOW_PHRASE, 0),
                    (MMU, Commands.PRO_CMD_PLAY_TUNE, 2000, 700, 4),
                    (HANDSET, Commands.PRO_CMD_PLAY_TUNE, (uint)HandsetTunes.TUNE_PASS, 0, 0),
                    (CAMERA, Commands.PRO_CAM_CMD_SET_LED, (uint)L250.CameraLedType.IR, (uint)L250.IrLedLevel.LOW, 0),
                    (CAMERA, Commands.PRO_CAM_CMD_SET_LED, (uint)L250.CameraLedType.RED, 1, 0),
                    // the power cycle: handset and camera off, the camera relay opened, then both powered again
                    (CAMERA, Commands.PRO_REL_CMD_CAMERA_POWER, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_CAMERA_POWER, 0, 0, 0),
                    (RELAY, Commands.PRO_REL_CMD_HANDSET_POWER, 1, 0, 0),
                };
                // The camera-relay close command appears once in expected but is sent twice, once
                // by CameraPowerOn and once when CycleHandsetCameraPower repowers, so the wait
                // also counts it; the longer 6000 limit covers the power cycle.
                PlayedDevice.WaitFor(() => expected.All(HandsetFamily.CommandsSeen(hs).Contains) &&
                    HandsetFamily.CommandsSeen(hs).Count(c => c == (RELAY, Commands.PRO_REL_CMD_CAMERA_POWER, 1, 0, 0)) == 2, 6000);
                var seen = HandsetFamily.CommandsSeen(hs);
                Assert.All(expected, e => Assert.Contains(e, seen));
                Assert.Equal(2, seen.Count(c => c == (RELAY, Commands.PRO_REL_CMD_CAMERA_POWER, 1, 0, 0)));
                Assert.DoesNotContain(seen, c => c.Item3 == (uint)HandsetTunes.TUNE_MAX_NUMBER_TUNES && c.Item2 == Commands.PRO_CMD_PLAY_TUNE);
                oL250.Disconnect();
            }
        }

        [Fact]
        public void FailureClearsAndSelfTests_ClearTheFailuresEachDeviceReported()
        {
            var hs = new PlayedHandset();
            using (hs.Device)
            {
                // Clearing first leaves only these four devices answering status reads through
                // AnswerStatusReads.
                hs.Present.Clear();
                foreach (var device in new[] { RELAY, CAMERA, MMU, SAMPLER })
                    hs.Present.Add(device);
                // failures: sampler 5 and 17 (from 7), controller 2 (from 59), camera 3 (from 127)
                hs.Blocks[PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS] = d => HandsetFamily.Status(new PamV3SamplerStatus().preamble, 300,
                    HandsetFamily.At(7 + 5, 1), HandsetFamily.At(7 + 17, 1));
                hs.Blocks[PacketType.PRO_PKT_TYPE_MMU_STATUS] = d => HandsetFamily.Status(new PamV3ControllerStatus().preamble, 400, HandsetFamily.At(59 + 2, 1));
                hs.Blocks[PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS] = d => HandsetFamily.Status(new CameraStatus().preamble, 300, HandsetFamily.At(127 + 3, 1));
                // Returns null for anything other than a status-read command to a present device
                // that is not the handset, so other packets get no extra reply.
                hs.Extra.Add(p => HandsetFamily.AnswerStatusReads(hs, p));
                var oL250 = new L250();
                Assert.True(oL250.Connect("", true, false) > 0);
                // Reading each status first gives the library the failure bits that
                // ClearSystemFailures then clears one command at a time.
                Assert.NotNull(oL250.GetPamv3SamplerStatus(true, 100));
                Assert.NotNull(oL250.GetPamv3ControllerStatus(true, 100));
                Assert.NotNull(oL250.GetCameraStatus(true, 100));
                Assert.NotNull(oL250.GetRelayStatus(true, 100));
                // the relay masters the bus: each status it sends lets the host send one queued packet
                var relayStatus = hs.Reply(RELAY, PacketType.PRO_PKT_TYPE_RELAY_STATUS, hs.BlockOf(RELAY, PacketType.PRO_PKT_TYPE_RELAY_STATUS));
                // System.Threading.Timer fires at once and then every 50 ms; disposing it at the
                // end of the using block stops the relay status and so stops queued sends.
                using (new Timer(_ => hs.Device.Send(relayStatus), null, 0, 50))
                {
                    oL250.ClearSystemFailures();
                    oL250.ResetGracePeriodsAndViolations();
                    // In this setup the handset self-test command goes to the sampler as
                    // DO_CLST_FUNCTION, as the expected list shows.
                    oL250.HandsetRunClst(HandsetClst.SOLENOID);
                    oL250.CameraRunClst(CameraClst.SD_CARD);
                    // InjectEvent returns 1; the event is sent to the sampler with CAMERA taken
                    // from the mask as its source device.
                    Assert.Equal(1, oL250.InjectEvent(SAMPLER, L250.EventDeviceMask.CAMERA, new DateTime(2024, 5, 6, 7, 8, 9),
                        Events.EVENT_HS_BAC_WARN, 9, 1234, false));

                    var expected = new List<(DeviceType, Commands, uint, uint, uint)>
                    {
                        (RELAY, Commands.PRO_REL_CMD_CLEAR_FAILURE_FLAGS, 0, 0, 0),
                        (MMU, Commands.PRO_CMD_CLR_FAILED, 2, 0, 0),
                        (CAMERA, Commands.PRO_CMD_CLR_FAILED, 3, 0, 0),
                        (SAMPLER, Commands.PRO_CMD_CLR_FAILED, 5, 0, 0),
                        (SAMPLER, Commands.PRO_CMD_CLR_FAILED, 17, 0, 0),
                        (SAMPLER, Commands.PRO_CMD_RESET_GRACE_PERIODS, 0, 0, 0),
                        (SAMPLER, Commands.PRO_CMD_DO_CLST_FUNCTION, (uint)HandsetClst.SOLENOID, 0, 0),
                        (CAMERA, Commands.PRO_CAM_CMD_BEGIN_CLST, (uint)CameraClst.SD_CARD, 0, 0),
                    };
                    PlayedDevice.WaitFor(() => expected.All(HandsetFamily.CommandsSeen(hs).Contains));
                    var seen = HandsetFamily.CommandsSeen(hs);
                    Assert.All(expected, e => Assert.Contains(e, seen));
                    // Exactly four clears: one per set failure bit (MMU 2, camera 3, sampler 5 and
                    // 17), so unset bits send nothing.
                    Assert.Equal(4, seen.Count(c => c.Item2 == Commands.PRO_CMD_CLR_FAILED));
                }

                List<byte[]> kept;
                // Kept is filled on the device's side, so it is copied under the same lock the
                // device uses.
                lock (hs.Device.FromHost)
                    kept = hs.Device.Kept[(SAMPLER, PacketType.PRO_PKT_TYPE_NEW_EVENT)].ToList();
                // The last kept new-event packet is the one just injected; Parse starts at index 0
                // of the whole block.
                var block = kept.Last();
                var evt = new EventPacket();
                int index = 0;
                evt.Parse(ref block, ref index);
                Assert.Equal(Events.EVENT_HS_BAC_WARN, evt.newEvent.eventId);
                Assert.Equal(CAMERA, evt.newEvent.sourceDevice);
                Assert.Equal(1234u, evt.newEvent.referenceNumber);
                // The event time is stored in a DateTime250, which keeps the year as two digits,
                // so 2024 is read back as 24.
                Assert.Equal((byte)24, evt.newEvent.dateTime.year);
                Assert.Equal((byte)9, evt.newEvent.dateTime.second);
                oL250.Disconnect();
            }
        }
    }
}
