using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;
using static L250_DLL.Protocol.HandsetStatus;

namespace ClientLite.Tests.Device
{
    /// <summary>Status blocks and checks shared by the handset-family tests.</summary>
    internal static class HandsetFamily
    {
        /// <summary>
        /// A status block of the given size: the class's own preamble (magic) followed by zeros, with the
        /// given bytes put at offsets counted from the block start the way the class's ParseBlock reads it.
        /// </summary>
        public static byte[] Status(BlockPreamble preamble_in, int size_in, params (int offset, byte[] bytes)[] fields_in)
        {
            var block = PlayedDevice.Block(preamble_in.magicNumber, preamble_in.layout, new byte[size_in - 7]);
            foreach (var (offset, bytes) in fields_in)
                bytes.CopyTo(block, offset);
            return block;
        }

        public static (int, byte[]) At(int offset_in, params byte[] bytes_in) => (offset_in, bytes_in);

        /// <summary>The status reads the played relay, camera, controller and sampler answer with their own status.</summary>
        public static readonly Commands[] StatusReads =
        {
            Commands.PRO_CMD_READ_HANDSET_STATUS_PKT, Commands.PRO_HMB_CMD_READ_STATUS_PKT,
            Commands.PRO_REL_CMD_READ_RELAY_STATUS_PKT, Commands.PRO_CAM_CMD_READ_CAMERA_STATUS_PKT,
        };

        public static IEnumerable<GenericPkt> AnswerStatusReads(PlayedHandset hs_in, GenericPkt pkt_in)
        {
            var dest = pkt_in.pktPreamble.destDevice;
            if (pkt_in.pktPreamble.pktType != PacketType.PRO_PKT_TYPE_COMMAND || dest == DeviceType.PRO_FC250_HANDSET_DEVICE ||
                !hs_in.Present.Contains(dest) || !StatusReads.Contains(PlayedDevice.CommandOf(pkt_in).command))
                return null;
            var type = PlayedHandset.StatusOf[dest];
            return new[] { hs_in.Reply(dest, type, hs_in.BlockOf(dest, type)) };
        }

        /// <summary>The commands the played devices received (device, command, details), keep-alives and status reads left out.</summary>
        public static List<(DeviceType, Commands, uint, uint, uint)> CommandsSeen(PlayedHandset hs_in)
        {
            return hs_in.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND)
                .Where(p => p.pktPreamble.destDevice != DeviceType.PRO_BROADCAST_DEVICE)
                .Select(p => (p.pktPreamble.destDevice, PlayedDevice.CommandOf(p)))
                .Where(c => !StatusReads.Contains(c.Item2.command))
                .Select(c => (c.Item1, c.Item2.command, c.Item2.detail1, c.Item2.detail2, c.Item2.detail3)).ToList();
        }
    }

    public class HandsetStatusTests
    {
        private const int SAMPLER_ACSM_TIMER = 264; // preamble 7, failures 54, flags/state/temps/counts/dates ... 13 comm counters

        [Fact]
        public void Statuses_OfEachDevice_ReportWhatTheDevicesSent()
        {
            var hs = new PlayedHandset();
            using (hs.Device)
            {
                foreach (var device in PlayedHandset.StatusOf.Keys)
                    hs.Present.Add(device);
                // handset: failure 4, waiting for its blow (state and basic state at 66, 67)
                hs.Blocks[PacketType.PRO_PKT_TYPE_HANDSET_STATUS] = d => HandsetFamily.Status(new HandsetStatus().preamble, 300,
                    HandsetFamily.At(7 + 4, 1), HandsetFamily.At(66, (byte)HandsetState.WAIT_FOR_BLOW, (byte)HandsetBasicState.WAIT_FOR_BLOW));
                // sampler (its state drives the handset state queries): blowing, 37 s on its timer
                hs.Blocks[PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS] = d => HandsetFamily.Status(new PamV3SamplerStatus().preamble, 300,
                    HandsetFamily.At(66, (byte)HandsetState.BLOWING, (byte)HandsetBasicState.BLOWING),
                    HandsetFamily.At(SAMPLER_ACSM_TIMER, BitConverter.GetBytes(37u)));
                // relay: hardware revision 160 (rev E) at 73
                hs.Blocks[PacketType.PRO_PKT_TYPE_RELAY_STATUS] = d => HandsetFamily.Status(new RelayStatus().preamble, 200,
                    HandsetFamily.At(73, BitConverter.GetBytes(160f)));
                // camera: GPS fix at 79
                hs.Blocks[PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS] = d => HandsetFamily.Status(new CameraStatus().preamble, 300,
                    HandsetFamily.At(79, 1));
                // controller: year 24 of its current date at 101, client state SEND_STATUS at 137, program test IDLE and random test IN_PROGRESS at 295, 296
                hs.Blocks[PacketType.PRO_PKT_TYPE_MMU_STATUS] = d => HandsetFamily.Status(new PamV3ControllerStatus().preamble, 400, HandsetFamily.At(101, 24),
                    HandsetFamily.At(137, (byte)PamV3ControllerStatus.eClientState.SEND_STATUS),
                    HandsetFamily.At(295, (byte)PamV3ControllerStatus.eProgramTestState.IDLE, (byte)PamV3ControllerStatus.eRandomTestState.IN_PROGRESS));
                hs.Blocks[PacketType.PRO_PKT_TYPE_CELL_APP_STATUS] = d => new CellAppStatus { batteryLevel = 77, testState = CellAppStatus.CellAppTestState.IN_PROGRESS }.ToByteArray();
                hs.Extra.Add(p => HandsetFamily.AnswerStatusReads(hs, p));

                var oL250 = new L250();
                Assert.True(oL250.Connect("", true, false) > 0);

                var handset = oL250.GetHandsetStatus(true, 300);
                Assert.Equal(HandsetState.WAIT_FOR_BLOW, handset.state);
                Assert.True(handset.failures[4]);
                Assert.Equal(160f, oL250.GetRelayStatus(true, 100).hwRevision);
                Assert.True(oL250.RelaySupportsAccelerometer() && oL250.RelaySupportsEvCable());
                Assert.Equal(1, oL250.GetCameraStatus(true, 300).gpsData.fix);
                Assert.True(oL250.GpsFixValid());
                Assert.False(oL250.GpsFixValid(DeviceType.PRO_MMU_BASE_DEVICE));
                var controller = oL250.GetPamv3ControllerStatus(true, 100);
                Assert.Equal(PamV3ControllerStatus.eClientState.SEND_STATUS, controller.clientState);
                Assert.Equal(L250.WirelessConnectionState.CONNECTED, oL250.GetWirelessConnectionState());
                Assert.True(oL250.PamV3TestActive());
                var sampler = oL250.GetPamv3SamplerStatus(true, 100);
                Assert.Equal(HandsetState.BLOWING, sampler.state);
                Assert.Equal(77, oL250.GetCellAppStatus().batteryLevel);

                Assert.True(oL250.HandsetIsTesting());
                Assert.True(oL250.HandsetIsBlowing());
                Assert.False(oL250.HandsetWaitingForBlow());
                Assert.Equal(37, oL250.HandsetTimeUntilBlow());
                Assert.False(oL250.HandsetDoneTesting());
                Assert.False(oL250.HandsetAborted());

                // a status read is a snapshot: the handset's next status, with its failure cleared, and the controller's, with
                // its date cleared, leave them as they were
                hs.Blocks[PacketType.PRO_PKT_TYPE_HANDSET_STATUS] = d => HandsetFamily.Status(new HandsetStatus().preamble, 300);
                Assert.False(oL250.GetHandsetStatus(true, 300).failures[4]);
                Assert.True(handset.failures[4]);
                hs.Blocks[PacketType.PRO_PKT_TYPE_MMU_STATUS] = d => HandsetFamily.Status(new PamV3ControllerStatus().preamble, 400);
                Assert.Equal((byte)0, oL250.GetPamv3ControllerStatus(true, 100).currentDateTime.year);
                Assert.Equal((byte)24, controller.currentDateTime.year);
                oL250.Disconnect();
            }
        }
    }
}
