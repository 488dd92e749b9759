/*
 * Checks that settings written through the L250 library land in the played devices and read back,
 * and that zap and transfer calls send their commands. Blocks gives each packet type a default
 * block; once a set call writes a block, reads are answered from what the device keeps. Extra
 * handlers alter that storage: one forwards controller options to the sampler, another discards
 * date writes to simulate a clock that ignores the new time. Commands are checked as tuples from
 * HandsetFamily.CommandsSeen after waiting for them.
 */
using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    public class HandsetSettingsTests
    {
        private const DeviceType HANDSET = DeviceType.PRO_FC250_HANDSET_DEVICE;
        private const DeviceType CAMERA = DeviceType.PRO_FC250_CAMERA_DEVICE;
        private const DeviceType SAMPLER = DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
        private const DeviceType MMU = DeviceType.PRO_MMU_BASE_DEVICE;

        /// <summary>Answers the given read commands to a present device with what it keeps (else its Blocks default).</summary>
        [Fact]
        public void Options_SetOnEachDevice_ReadBackThroughTheDevice()
        {
            var hs = new PlayedHandset();
            using (hs.Device)
            {
                foreach (var device in new[] { CAMERA, MMU, SAMPLER })
                    hs.Present.Add(device);
                // These defaults answer reads until a set call stores a new block for that device
                // and type.
                hs.Blocks[PacketType.PRO_PKT_TYPE_HANDSET_OPTIONS] = d => new HandsetOptions().ToByteArray();
                hs.Blocks[PacketType.PRO_PKT_TYPE_CAMERA_DEVICE_OPTIONS] = d => new CameraOptions().ToByteArray();
                // One packet type serves two layouts: to the handset it is PAMv2 MmuOptions, to
                // any other device PamV3Options.
                hs.Blocks[PacketType.PRO_PKT_TYPE_MMU_OPTIONS] = d => d == HANDSET ? new MmuOptions().ToByteArray() : new PamV3Options().ToByteArray();
                // the controller (FW 1.08 +) passes the options it is given down to the sampler
                hs.Extra.Add(p =>
                {
                    if (p.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_MMU_OPTIONS && p.pktPreamble.destDevice == MMU)
                        lock (hs.Device.FromHost)
                            hs.Device.Kept[(SAMPLER, PacketType.PRO_PKT_TYPE_MMU_OPTIONS)] = new List<byte[]> { p.block.Take(p.pktPreamble.blockLength).ToArray() };
                    return null;
                });
                var oL250 = new L250();
                Assert.True(oL250.Connect("", true, false) > 0);
                // Camera and PAMv3 calls below need both devices connected.
                PlayedDevice.WaitFor(() => oL250.DeviceIsConnected(SAMPLER) && oL250.DeviceIsConnected(CAMERA));

                var handsetOptions = oL250.GetHandsetOptions();
                handsetOptions.warnLevel = 123;
                // Set calls return 1 on success; the following Get re-reads the stored block, so
                // the value must survive a round trip through the device.
                Assert.Equal(1, oL250.SetHandsetOptions(ref handsetOptions));
                Assert.Equal(123, (int)oL250.GetHandsetOptions().warnLevel);

                var cameraOptions = oL250.GetCameraOptions(CAMERA);
                cameraOptions.eventImageMask1 = 0x5A5A;
                Assert.Equal(1, oL250.SetCameraOptions(ref cameraOptions, CAMERA));
                Assert.Equal(0x5A5Au, oL250.GetCameraOptions(CAMERA).eventImageMask1);

                // PAMv3 options go to the controller, then the sampler
                var pamV3Options = oL250.GetPAMV3Options();
                pamV3Options.eventImageMask1 = 0x3333;
                Assert.Equal(1, oL250.SetPAMV3Options(ref pamV3Options));
                // Reading from SAMPLER rather than the controller proves the options were passed
                // down by the Extra handler.
                Assert.Equal(0x3333u, oL250.GetPAMV3Options(SAMPLER).eventImageMask1);

                // PAMv2 options live in the handset
                var pamV2Options = new MmuOptions { eventImageMask1 = 0x2222 };
                Assert.Equal(1, oL250.SetPAMV2Options(ref pamV2Options));
                Assert.Equal(0x2222u, oL250.GetPAMV2Options().eventImageMask1);

                oL250.ZapHandsetOptions();
                oL250.ZapCameraOptions(CAMERA);
                oL250.ZapMmuOptions(MMU);
                var expected = new List<(DeviceType, Commands, uint, uint, uint)>
                {
                    (HANDSET, Commands.PRO_CMD_ZAP_HANDSET_OPTIONS_PKT, 0, 0, 0),
                    (CAMERA, Commands.PRO_CAM_CMD_ZAP_OPTIONS, 0, 0, 0),
                    (MMU, Commands.PRO_CAM_CMD_ZAP_OPTIONS, 0, 0, 0),
                    (HANDSET, Commands.PRO_CMD_START_BT_OPT_TRANSFER, 0, 0, 0),
                };
                // the controller masters the bus: each status it sends lets the host send one queued packet
                var mmuStatus = hs.Reply(MMU, PacketType.PRO_PKT_TYPE_MMU_STATUS, hs.BlockOf(MMU, PacketType.PRO_PKT_TYPE_MMU_STATUS));
                // The zaps above and the transfer below sit in the host queue until controller
                // status arrives, which this 50 ms timer supplies.
                using (new Timer(_ => hs.Device.Send(mmuStatus), null, 0, 50))
                {
                    oL250.StartPamV2OptionsTransfer();
                    PlayedDevice.WaitFor(() => expected.All(HandsetFamily.CommandsSeen(hs).Contains));
                }
                Assert.All(expected, e => Assert.Contains(e, HandsetFamily.CommandsSeen(hs)));
                oL250.Disconnect();
            }
        }

        [Fact]
        public void DatesEngineeringUserProviderAndFlexField_SetThenReadBackThroughTheDevice()
        {
            var hs = new PlayedHandset();
            using (hs.Device)
            {
                hs.Blocks[PacketType.PRO_PKT_TYPE_DATES] = d => new Dates { currentDate = new DateTime250(24, 1, 2, 3, 4, 5) }.ToByteArray();
                hs.Blocks[PacketType.PRO_PKT_TYPE_HANDSET_ENGINEERING] = d => new Engineering().ToByteArray();
                hs.Blocks[PacketType.PRO_PKT_TYPE_USER] = d => new User().ToByteArray();
                hs.Blocks[PacketType.PRO_PKT_TYPE_SERVICE_PROVIDER] = d => new ServiceProvider().ToByteArray();
                // calibration: solution value after the 6-byte date; analysis: response first; blow: highest pressure first
                hs.Blocks[PacketType.PRO_PKT_TYPE_HANDSET_CALIBRATION] = d => HandsetFamily.Status(new Calibration().preamble, 200, HandsetFamily.At(13, BitConverter.GetBytes((ushort)345)));
                hs.Blocks[PacketType.PRO_PKT_TYPE_FC_ANALYSIS] = d => HandsetFamily.Status(new FcAnalysis().preamble, 100, HandsetFamily.At(7, BitConverter.GetBytes(1.5f)));
                hs.Blocks[PacketType.PRO_PKT_TYPE_BLOW] = d => HandsetFamily.Status(new Blow().preamble, 100, HandsetFamily.At(7, BitConverter.GetBytes(4321)));
                var oL250 = new L250();
                Assert.True(oL250.Connect("", true, false) > 0);

                // The written service date is read back, the current date stays as the default
                // block gave it, and transferDates reads as true.
                Assert.Equal(1, oL250.SetServiceDate(new DateTime(2025, 3, 4, 5, 6, 7)));
                var dates = oL250.GetDates();
                Assert.Equal(new DateTime250(25, 3, 4, 5, 6, 7).ToString(), dates.serviceDate.ToString());
                Assert.Equal(new DateTime250(24, 1, 2, 3, 4, 5).ToString(), dates.currentDate.ToString());
                Assert.True(dates.transferDates);
                // a handset whose clock does not take the new time: the write is not reported as done
                var unchanged = hs.BlockOf(HANDSET, PacketType.PRO_PKT_TYPE_DATES);
                hs.Extra.Add(p =>
                {
                    if (p.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_DATES)
                        lock (hs.Device.FromHost)
                            hs.Device.Kept[(HANDSET, PacketType.PRO_PKT_TYPE_DATES)] = new List<byte[]> { unchanged };
                    return null;
                });
                Assert.Equal(-3, oL250.SetCurrentTime(new DateTime(2025, 6, 7, 8, 9, 10)));
                // Removing the handler lets the later writes land normally.
                hs.Extra.Clear();

                var engineering = oL250.GetHandsetEngineering();
                engineering.minBrac = 77;
                Assert.Equal(1, oL250.SetHandsetEngineering(ref engineering));
                Assert.Equal(77, (int)oL250.GetHandsetEngineering().minBrac);

                var user = new User { userKey = 3, fullName = "Ann Lee", userNumber = "U-17", passKey = 2468, deleted = true };
                Assert.Equal(1, oL250.SetUserInfo(ref user));
                var userRead = oL250.GetUserInfo(3);
                // Strings come back NUL-padded to their field size, so they are trimmed before
                // comparing.
                Assert.Equal(("Ann Lee", 3, 2468u, true), (userRead.fullName.TrimEnd('\0'), userRead.userKey, userRead.passKey, userRead.deleted));

                var provider = new ServiceProvider { name = "North Service", phoneNumber = "5550100", defaultUser = 3 };
                Assert.Equal(1, oL250.SetServiceProvider(ref provider));
                var providerRead = oL250.GetServiceProvider();
                Assert.Equal(("North Service", 3u), (providerRead.name.TrimEnd('\0'), providerRead.defaultUser));

                // 610 characters in all; the whole text must come back unchanged.
                var flex = "flex text " + new string('x', 600);
                Assert.Equal(1, oL250.SetFlexField(ref flex));
                Assert.Equal(flex, oL250.GetFlexField());

                Assert.Equal(1, oL250.SetSerialNumber(PlayedHandset.SerialOf(HANDSET), HANDSET));
                // The serial number is written as a factory block; its four bytes right after the
                // 7-byte preamble hold it.
                var factory = hs.Device.Kept[(HANDSET, PacketType.PRO_PKT_TYPE_FACTORY)].Last();
                Assert.Equal(PlayedHandset.SerialOf(HANDSET), BitConverter.ToUInt32(factory, 7));

                Assert.Equal(345, oL250.GetCalibrationInfo().solutionValue);
                Assert.Equal(1.5f, oL250.GetFcAnalysisInfo().response);
                Assert.Equal(4321, oL250.GetBlowInfo().highestBreathPressure);

                oL250.ZapDates();
                oL250.ZapEngineering();
                oL250.ZapUserInfo();
                oL250.ZapServiceProvider();
                oL250.ZapCalibrationInfo();
                oL250.ZapFlexField();
                var expected = new[] { Commands.PRO_CMD_ZAP_DATES_PKT, Commands.PRO_CMD_ZAP_HANDSET_ENGINEERING_PKT, Commands.PRO_CMD_ZAP_USER_PKT,
                    Commands.PRO_CMD_ZAP_SERVICE_PROVIDER_PKT, Commands.PRO_CMD_ZAP_CALIBRATION_PKT, Commands.PRO_CMD_ZAP_SOFTWARE_FLEX_FIELD };
                // Only device and command are matched here; zap details are not checked.
                PlayedDevice.WaitFor(() => expected.All(c => HandsetFamily.CommandsSeen(hs).Any(s => s.Item1 == HANDSET && s.Item2 == c)));
                Assert.All(expected, c => Assert.Contains(HandsetFamily.CommandsSeen(hs), s => s.Item1 == HANDSET && s.Item2 == c));
                oL250.Disconnect();
            }
        }
    }
}
