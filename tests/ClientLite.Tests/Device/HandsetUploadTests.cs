/*
 * Checks four upload paths of L250 against a played handset: handset firmware, the handset
 * bootloader, remote firmware stored through the handset, and wave files for the camera. Each test
 * adds Extra handlers that act out the device's side of the exchange, such as bootloader echoes,
 * byte-sum acknowledgements and file-information replies. It then starts the upload, waits for the
 * result event, and rebuilds what was written from the binary-image or wave packets the device
 * received. Image fills a buffer with a shifting pattern under an ASCII header so misplaced bytes
 * show, and Uploaded reassembles binary blocks by address so resent blocks count once.
 */
using System.ComponentModel;
using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    public class HandsetUploadTests
    {
        private const DeviceType HANDSET = DeviceType.PRO_FC250_HANDSET_DEVICE;

        /// <summary>
        /// Each byte is i * 7 + 3 truncated to a byte: 3, 10 and 17 for i = 0, 1 and 2, and 27 for
        /// i = 40 (283 - 256). The pattern shifts from block to block, so reordered blocks are
        /// caught. The header then overwrites the first bytes and must fit within length_in.
        /// </summary>
        private static byte[] Image(string header_in, int length_in)
        {
            var image = new byte[length_in];
            for (int i = 0; i < length_in; i++)
                image[i] = (byte)(i * 7 + 3);
            System.Text.Encoding.ASCII.GetBytes(header_in).CopyTo(image, 0);
            return image;
        }

        /// <summary>
        /// Commands count under either the ordinary or the bootloader command packet type.
        /// </summary>
        private static bool IsCommand(GenericPkt pkt_in, Commands cmd_in)
        {
            return (pkt_in.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_COMMAND || pkt_in.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_BOOTLOADER_COMMAND) &&
                   PlayedDevice.CommandOf(pkt_in).command == cmd_in;
        }

        /// <summary>
        /// Decodes a binary-image packet into its address, length, data and last-block flag.
        /// </summary>
        private static BinaryImage BinaryOf(GenericPkt pkt_in)
        {
            var bin = new BinaryImage();
            bin.ParseBlock(ref pkt_in);
            return bin;
        }

        /// <summary>The bytes of the binary-image packets the host wrote to a device, in the order of their addresses.</summary>
        private static byte[] Uploaded(PlayedHandset hs_in, DeviceType device_in)
        {
            // Only the last packet for each address is kept, so blocks sent again after a rejected
            // acknowledgement count once with their final content. Only binaryLength bytes of each
            // block are taken, and blocks are concatenated as they stand, so a gap between
            // addresses would not show.
            return hs_in.Device.Received(PacketType.PRO_PKT_TYPE_BINARY_IMAGE).Where(p => p.pktPreamble.destDevice == device_in)
                .Select(BinaryOf).GroupBy(b => b.address).Select(g => g.Last()).OrderBy(b => b.address)
                .SelectMany(b => b.binary.Take(b.binaryLength)).ToArray();
        }

        /// <summary>
        /// A boot status under magic 0 and layout 0, with the given boot version in its first two
        /// bytes and zeros after it; the tests report version 2100.
        /// </summary>
        private static byte[] BootStatusBlock(ushort bootVersion_in)
        {
            return PlayedDevice.Block((MagicNumber)0, 0, BitConverter.GetBytes(bootVersion_in), new byte[58], new byte[9 * 4], new byte[1]);
        }

        [Fact]
        public void FirmwareUpload_WritesTheImageToTheBootloaderAndReportsSuccess()
        {
            var hs = new PlayedHandset();
            // True from the handset's reset until the app descriptor that ends the update; it
            // chooses which replies the handler gives.
            var boot = false;
            // on reset the handset restarts in its bootloader, which echoes each binary block; the app descriptor ends the update
            hs.Extra.Add(p =>
            {
                var dest = p.pktPreamble.destDevice;
                // The first reset sent to the handset switches to bootloader mode and removes
                // HANDSET from Present until the app descriptor arrives.
                if (!boot && dest == HANDSET && IsCommand(p, Commands.PRO_CMD_RESET))
                {
                    boot = true;
                    hs.Present.Remove(HANDSET);
                }
                // Before the reset, and for packets to other devices, the handler returns null.
                if (!boot || (dest != HANDSET && dest != DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE))
                    return null;
                // Each binary block is echoed back from the bootloader device, using only the
                // blockLength bytes of the packet.
                if (p.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_BINARY_IMAGE)
                    return new[] { hs.Reply(DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE, PacketType.PRO_PKT_TYPE_BINARY_IMAGE, p.block.Take(p.pktPreamble.blockLength).ToArray()) };
                if (p.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_APP_DESCRIPTOR)
                {
                    boot = false;
                    hs.Present.Add(HANDSET);
                    return null;
                }
                // Any other packet to the handset or bootloader, such as the erase command, is
                // answered with a boot status from the bootloader.
                return new[] { hs.Reply(DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE, PacketType.PRO_PKT_TYPE_BOOT_STATUS, BootStatusBlock(2100)) };
            });
            using (hs.Device)
            {
                var oL250 = new L250();
                var progress = new List<int>();
                L250.FwUploadArgs result = null;
                // The list is locked because the event is raised while the test thread polls it.
                oL250.FwUpdateProgress += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
                oL250.FwUploadResult += (s, e) => result = e;
                Assert.True(oL250.Connect("", true, false) > 0);
                var image = Image("***** GARNOREN FC250 Handset FW Version 1.10 Compiled", 1100);

                Assert.Equal(1, oL250.StartFirmwareUpload(HANDSET, ref image));
                // The second, shorter wait gives a 100% report up to a second to arrive after the
                // result.
                PlayedDevice.WaitFor(() => result != null, 12000);
                PlayedDevice.WaitFor(() => { lock (progress) return progress.Contains(100); }, 1000);
                // Read before Disconnect, while the host still holds the state it saw after the
                // update.
                var restarted = oL250.handsetInfo;
                oL250.Disconnect();

                Assert.Equal(L250.FwUploadResults.SUCCESS, result.result);
                Assert.Contains(hs.Device.FromHost, p => p.pktPreamble.destDevice == DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE && IsCommand(p, Commands.PRO_CMD_ERASE_APPLICATION));
                var uploaded = Uploaded(hs, DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE);
                // The image must come first, in address order; whatever follows it in the last
                // block must be 0xFF padding.
                Assert.Equal(image, uploaded.Take(image.Length));
                Assert.All(uploaded.Skip(image.Length), b => Assert.Equal(0xFF, b));
                var desc = new AppDescriptor();
                var descPkt = hs.Device.Received(PacketType.PRO_PKT_TYPE_APP_DESCRIPTOR).Single();
                desc.ParseBlock(ref descPkt);
                // The checksum is the plain byte sum of the image without padding, and the end
                // address is 0x10000 + 1100 = 0x1044C here.
                Assert.Equal((uint)image.Sum(b => b), desc.pcChecksum);
                Assert.Equal(0x10000u + (uint)image.Length, desc.endAddress);
                Assert.Contains(100, progress);
                Assert.False(restarted.isBootloader);
                Assert.Equal(1200, restarted.firmwareVersion);
            }
        }

        [Fact]
        public void BootloaderUpload_WritesTheImageToTheBootUpdaterAndReportsSuccess()
        {
            const DeviceType UPDATER = DeviceType.PRO_HANDSET_BOOTLOADER_APPLICATION_DEVICE;
            var hs = new PlayedHandset();
            // Present starts empty, and the handset makes itself known only through the replies
            // this handler sends as UPDATER.
            hs.Present.Clear();
            var reset = false;
            // the handset runs its boot updater: it reports its status when asked to speak, acknowledges each block
            // with the sum of its bytes, and once reset reports the launched bootloader's status instead
            hs.Extra.Add(p =>
            {
                var dest = p.pktPreamble.destDevice;
                var type = p.pktPreamble.pktType;
                // A reset sent to the updater switches the handler to reporting the launched
                // bootloader.
                if (dest == UPDATER && IsCommand(p, Commands.PRO_CMD_RESET))
                    reset = true;
                // Broadcast commands and speak requests to the handset both get a status: a
                // handset status from UPDATER before the reset, and a boot status of version 2100
                // after it. This status is what the test waits on for isBootUpdater.
                if ((type == PacketType.PRO_PKT_TYPE_COMMAND && dest == DeviceType.PRO_BROADCAST_DEVICE) || (type == PacketType.PRO_PKT_TYPE_SLAVE_SPEAK && dest == HANDSET))
                    return new[] { reset ? hs.Reply(UPDATER, PacketType.PRO_PKT_TYPE_BOOT_STATUS, BootStatusBlock(2100)) :
                        hs.Reply(UPDATER, PacketType.PRO_PKT_TYPE_HANDSET_STATUS, new HsStatusBlock().Build()) };
                if (dest == UPDATER && type == PacketType.PRO_PKT_TYPE_BINARY_IMAGE)
                {
                    var bin = BinaryOf(p);
                    // The acknowledgement is a command whose detail2 holds the byte sum of the
                    // block's data; for bytes 3, 10 and 17 that sum is 30.
                    var ack = new CommandPacket { detail2 = (uint)bin.binary.Take(bin.binaryLength).Sum(b => b) };
                    return new[] { hs.Reply(UPDATER, PacketType.PRO_PKT_TYPE_COMMAND, ack.ToByteArray()) };
                }
                return null;
            });
            using (hs.Device)
            {
                var oL250 = new L250();
                var progress = new List<int>();
                L250.BootUploadArgs result = null;
                oL250.BootUpdateProgress += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
                oL250.BootUploadResult += (s, e) => result = e;
                Assert.True(oL250.Connect("", true, false) > 0);
                // The upload starts only once the host has seen the boot updater.
                PlayedDevice.WaitFor(() => oL250.handsetInfo.isBootUpdater);
                var image = Image("***** GARNOREN FC250 Handset Bootloader Version 2100 Compiled", 1100);

                Assert.Equal(1, oL250.StartBootloaderUpload(HANDSET, ref image));
                PlayedDevice.WaitFor(() => result != null, 10000);
                PlayedDevice.WaitFor(() => { lock (progress) return progress.Contains(100); }, 1000);
                oL250.Disconnect();

                Assert.Equal(L250.BootUploadResults.SUCCESS, result.result);
                var commands = hs.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND).Where(p => p.pktPreamble.destDevice == UPDATER)
                    .Select(p => PlayedDevice.CommandOf(p).command).ToList();
                // Exactly these three commands go to the updater, in this order: erase, transfer,
                // reset.
                Assert.Equal(new[] { Commands.PRO_CMD_ERASE_APPLICATION, Commands.PRO_CMD_TRANSFER_BOOTLOADER, Commands.PRO_CMD_RESET }, commands);
                var uploaded = Uploaded(hs, UPDATER);
                Assert.Equal(image, uploaded.Take(image.Length));
                Assert.All(uploaded.Skip(image.Length), b => Assert.Equal(0xFF, b));
                // Bootloader blocks start at address 0, whereas the firmware descriptor's end
                // address is based at 0x10000.
                Assert.Equal(0u, hs.Device.Received(PacketType.PRO_PKT_TYPE_BINARY_IMAGE).Select(BinaryOf).Min(b => b.address));
                // The final binary packet must carry the last-block flag.
                Assert.True(BinaryOf(hs.Device.Received(PacketType.PRO_PKT_TYPE_BINARY_IMAGE).Last()).isLastBlock);
                Assert.Contains(100, progress);
            }
        }

        /// <summary>The first last block is acknowledged with a wrong sum, so the upload starts again from its first block.</summary>
        private static Func<GenericPkt, IEnumerable<GenericPkt>> AckBlocksWithTheirSum(PlayedHandset hs_in)
        {
            // spoiled lives in the closure, so only the first last-block acknowledgement from this
            // handler is wrong, and only by one; every later one is correct.
            var spoiled = false;
            return p =>
            {
                // Only binary-image packets for the handset are acknowledged; for anything else
                // the handler returns null.
                if (p.pktPreamble.pktType != PacketType.PRO_PKT_TYPE_BINARY_IMAGE || p.pktPreamble.destDevice != HANDSET)
                    return null;
                var bin = BinaryOf(p);
                var ack = new CommandPacket { detail2 = (uint)bin.binary.Take(bin.binaryLength).Sum(b => b) };
                if (bin.isLastBlock && !spoiled)
                {
                    spoiled = true;
                    // Uploaded later keeps only the final copy at each address, so the blocks sent
                    // again do not change the reassembled image.
                    ack.detail2++;
                }
                return new[] { hs_in.Reply(HANDSET, PacketType.PRO_PKT_TYPE_COMMAND, ack.ToByteArray()) };
            };
        }

        [Fact]
        public void RemoteFirmware_UploadsThroughTheHandsetAndReadsTheStoredFiles()
        {
            var hs = new PlayedHandset();
            // the handset reports file n as device n, version 1100 + n, checksum 0xC0DE00 + n
            hs.Extra.Add(p =>
            {
                // Only requests for stored file information sent to the handset are answered; n is
                // the file index from detail1.
                if (p.pktPreamble.destDevice != HANDSET || !IsCommand(p, Commands.PRO_CMD_GET_SD_FIRMARE_IMAGE_INFO))
                    return null;
                var n = PlayedDevice.CommandOf(p).detail1;
                // The high 16 bits hold n and the low 16 bits hold 1100 + n. For n = 1 that is (1
                // << 16) | 1101, read back as relayA.version 1101, and n = 4 gives checksum
                // 0xC0DE04 for cameraB.
                var desc = new AppDescriptor { bootloaderVersion = (n << 16) | (1100 + n), targetChecksum = 0xC0DE00 + n };
                return new[] { hs.Reply(HANDSET, PacketType.PRO_PKT_TYPE_APP_DESCRIPTOR, desc.ToByteArray()) };
            });
            using (hs.Device)
            {
                var oL250 = new L250();
                var progress = new List<int>();
                L250.FwUploadArgs result = null;
                oL250.RemoteFwUploadProgress += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
                oL250.RemoteFwUploadResult += (s, e) => result = e;
                Assert.True(oL250.Connect("", true, false) > 0);

                var info = oL250.GetRemoteFileInformation();
                Assert.Equal((ushort)1101, info.relayA.version);
                Assert.Equal(0xC0DE04u, info.cameraB.checksum);
                Assert.Equal(L250.RemoteFirmwareInfo.RemoteDevice.REMOTE_FIRMWARE_DEVICE_MMU_B, info.mmuB.device);
                // Deleting camera B must send file index 4, the same n its information request
                // used.
                Assert.Equal(1, oL250.DeleteRemoteFirmwareFile(L250.RemoteFirmwareInfo.RemoteDevice.REMOTE_FIRMWARE_DEVICE_CAMERA_B));
                PlayedDevice.WaitFor(() => hs.Device.FromHost.ToList().Any(p => IsCommand(p, Commands.PRO_CMD_DELETE_SD_FIRMARE_IMAGE)));
                Assert.Equal(4u, PlayedDevice.CommandOf(hs.Device.FromHost.ToList().First(p => IsCommand(p, Commands.PRO_CMD_DELETE_SD_FIRMARE_IMAGE))).detail1);

                // the handset now acknowledges each block with the sum of its bytes
                hs.Present.Remove(HANDSET);
                // Added after the file-information handler, which returns null for binary blocks.
                hs.Extra.Add(AckBlocksWithTheirSum(hs));
                var image = Image("***** GARNOREN FC250 Relay FW Address 0x00010000", 1300);
                Assert.Equal(1, oL250.StartRemoteFirmwareUpload(DeviceType.PRO_FC250_RELAY_DEVICE, ref image));
                PlayedDevice.WaitFor(() => result != null, 8000);
                PlayedDevice.WaitFor(() => { lock (progress) return progress.Contains(100); }, 1000);
                oL250.Disconnect();

                Assert.Equal(L250.FwUploadResults.SUCCESS, result.result);
                // Unlike the local uploads, the handset receives exactly the image with no 0xFF
                // padding, even after the restart that the spoiled acknowledgement causes.
                Assert.Equal(image, Uploaded(hs, HANDSET));
                // Remote blocks are addressed from 0x10000.
                Assert.Equal(0x10000u, hs.Device.Received(PacketType.PRO_PKT_TYPE_BINARY_IMAGE).Select(BinaryOf).Min(b => b.address));
                Assert.Contains(100, progress);
            }
        }

        [Fact]
        public void RemoteFirmware_FailsWhenTheHandsetStopsAnswering()
        {
            var hs = new PlayedHandset();
            using (hs.Device)
            {
                var oL250 = new L250();
                L250.FwUploadArgs result = null;
                oL250.RemoteFwUploadResult += (s, e) => result = e;
                Assert.True(oL250.Connect("", true, false) > 0);
                // Silenced after Connect, so the connection succeeds but no acknowledgement ever
                // arrives.
                hs.Device.Silent = true;
                var image = Image("***** GARNOREN FC250 Relay FW Address 0x00010000", 1300);
                Assert.Equal(1, oL250.StartRemoteFirmwareUpload(DeviceType.PRO_FC250_RELAY_DEVICE, ref image));
                PlayedDevice.WaitFor(() => result != null, 8000);
                oL250.Disconnect();

                Assert.Equal(L250.FwUploadResults.FAIL, result.result);
                // Progress must stop short of 100 when the upload fails.
                Assert.True(oL250.GetRemoteFwUploadProgress() < 100);
            }
        }

        /// <summary>
        /// Each case fixes the packet count for a file length; taken together they need a payload
        /// of at least 1024 and less than 1250 bytes per packet.
        /// </summary>
        [Theory]
        [InlineData(2500, 3)]
        [InlineData(800, 1)]
        [InlineData(2048, 2)]
        public void WaveFileUpload_SendsTheFileToTheCameraInOrder(int length_in, int packets_in)
        {
            var hs = new PlayedHandset();
            // With the camera in Present, the test can wait for cameraInfo.isConnected before
            // uploading.
            hs.Present.Add(DeviceType.PRO_FC250_CAMERA_DEVICE);
            using (hs.Device)
            {
                var oL250 = new L250();
                var progress = new List<int>();
                L250.WaveFileUploadArgs result = null;
                oL250.WaveFileUploadProgress += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
                oL250.WaveFileUploadResult += (s, e) => result = e;
                Assert.True(oL250.Connect("", true, false) > 0);
                PlayedDevice.WaitFor(() => oL250.cameraInfo.isConnected);
                var wave = Image("RIFF", length_in);

                Assert.Equal(1, oL250.StartWaveFileUpload(ref wave, "beep.wav"));
                PlayedDevice.WaitFor(() => result != null, 6000);
                PlayedDevice.WaitFor(() => { lock (progress) return progress.Contains(100); }, 1000);
                oL250.Disconnect();

                Assert.Equal(L250.WaveFileUploadResults.SUCCESS, result.result);
                var sent = hs.Device.Received(PacketType.PRO_PKT_TYPE_WAVE_TRANSFER).Select(p =>
                {
                    var data = new WaveFileData();
                    data.ParseBlock(ref p);
                    return data;
                }).ToList();
                // Packets are numbered from 0 in the order sent, and their data joins back into
                // the file.
                Assert.Equal(Enumerable.Range(0, packets_in).Select(i => (ushort)i), sent.Select(d => d.packetNumber));
                Assert.Equal(wave, sent.SelectMany(d => d.waveData.Take(d.dataCount)));
                // The file name in each packet is padded with zero bytes, which are trimmed before
                // comparing.
                Assert.All(sent, d => Assert.Equal("beep.wav", System.Text.Encoding.ASCII.GetString(d.fileName).TrimEnd('\0')));
                // Each packet's checksum is the byte sum of its own data truncated to 16 bits.
                Assert.All(sent, d => Assert.Equal((ushort)d.waveData.Take(d.dataCount).Sum(b => b), d.waveChecksum));
                Assert.Contains(100, progress);
            }
        }
    }
}
