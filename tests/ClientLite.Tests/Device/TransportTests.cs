/*
 * Checks the serial link to a played VMS unit at two levels: VMSManaged pairing with and without a
 * unit, and the L250 packet parser fed raw frames by hand. Each test with a unit holds the played
 * device in a using block for the test body. UnitInfo builds a unit-info packet whose firmware
 * major number makes each parsed packet recognisable by its version string.
 */
using ClientLiteDevice;
using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    public class TransportTests
    {
        [Fact]
        public void VmsConnect_ReportsSerialAndFirmwareTheUnitSent()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oVms = new VMSManaged(new TestLogger());
                // The expected values are the played unit's defaults: Serial 1234567, AppVersion
                // {2, 1, 5} read as "2.1.5", and the ISAM serial and ICCID.
                Assert.True(oVms.Connect());
                Assert.True(oVms.isConnected);
                Assert.Equal("1234567", oVms.serialNumber);
                Assert.Equal("2.1.5", oVms.firmwareRevisionString);
                Assert.Equal("7654321", oVms.serialNumberISAM);
                Assert.Equal(vms.IccId, oVms.ICCIDnumber_ISAM);
                oVms.Disconnect();
                Assert.False(oVms.isConnected);
            }
        }

        [Fact]
        public void VmsConnect_WithNoDeviceAttached_Fails()
        {
            // With FTDI_STANDIN cleared, nothing answers, so both Connect and isConnected are
            // expected to be false.
            Environment.SetEnvironmentVariable("FTDI_STANDIN", null);
            var oVms = new VMSManaged(new TestLogger());
            Assert.False(oVms.Connect());
            Assert.False(oVms.isConnected);
        }

        private static GenericPkt UnitInfo(PlayedVms vms_in, byte major_in)
        {
            // This also changes the unit's own AppVersion, so later default unit-info answers
            // report the same version.
            vms_in.AppVersion = new byte[] { major_in, 0, 0 };
            var block = PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_VMS_UNIT_INFO, 0, PlayedDevice.Text("VMS", 14),
                PlayedDevice.Text("PN", 14), vms_in.AppVersion, new byte[] { 1, 0, 0 });
            return vms_in.Reply(DeviceType.PRO_VMSM_DEVICE, PacketType.PRO_PKT_TYPE_VMS_UNIT_INFO, block);
        }

        [Fact]
        public void Parser_JoinsAPacketSplitAcrossReads()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oL250 = new L250();
                Assert.True(oL250.Connect("", true, false) > 0);
                var bytes = PlayedDevice.Frame(UnitInfo(vms, 7));
                // Chunks of Length / 3 give three or four parts; a 100-byte frame gives 33, 33, 33
                // and 1. The 30 ms pauses space the parts apart in time.
                foreach (var part in bytes.Chunk(bytes.Length / 3))
                {
                    vms.Device.SendBytes(part);
                    Thread.Sleep(30);
                }
                PlayedDevice.WaitFor(() => oL250.vmsInfo.firmwareVersionString == "7.0.0");
                Assert.Equal("7.0.0", oL250.vmsInfo.firmwareVersionString);
                oL250.Disconnect();
            }
        }

        [Fact]
        public void Parser_DropsAPacketWithABadChecksumAndParsesTheNext()
        {
            var vms = new PlayedVms();
            using (vms.Device)
            {
                var oL250 = new L250();
                Assert.True(oL250.Connect("", true, false) > 0);
                var bad = PlayedDevice.Frame(UnitInfo(vms, 8));
                // XOR with 0x5A changes a byte near the frame's end, so its checksum fails. The
                // count is read before sending, so the test checks for a rise of exactly one.
                bad[bad.Length - 3] ^= 0x5A;
                var crcErrors = oL250.packetStats.errorCrc;
                vms.Device.SendBytes(bad.Concat(PlayedDevice.Frame(UnitInfo(vms, 9))).ToArray());
                PlayedDevice.WaitFor(() => oL250.vmsInfo.firmwareVersionString == "9.0.0");
                Assert.Equal("9.0.0", oL250.vmsInfo.firmwareVersionString);
                Assert.Equal(crcErrors + 1, oL250.packetStats.errorCrc);
                oL250.Disconnect();
            }
        }
    }
}
