/*
 * Runs L250 against a PlayedHandset, a simulated device whose Blocks build the status blocks it
 * reports, whose Extra handlers map a packet from the host to reply packets (null when the packet
 * is not theirs), and whose Device records what the host sent in FromHost and Received. Each test
 * connects, starts a download or command, and polls with PlayedDevice.WaitFor until an event
 * handler has recorded the outcome. It then checks both what L250 decoded and which commands it
 * sent. The cases are the handset event log, photo and client-image downloads from the PAM
 * controller (built by PamImage and PamImagePackets), and raw byte reporting with logging.
 */
using System.ComponentModel;
using L250_DLL;
using Xunit;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    public class HandsetLogTests
    {
        private const DeviceType HANDSET = DeviceType.PRO_FC250_HANDSET_DEVICE;

        private static bool IsCommand(GenericPkt pkt_in, Commands cmd_in)
        {
            // Both tests are needed: only a command-type packet carries a command, so the packet
            // type is checked before CommandOf reads it.
            return pkt_in.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_COMMAND && PlayedDevice.CommandOf(pkt_in).command == cmd_in;
        }

        /// <summary>An event record as the device stores it: the source in the top two bits of the code, the raw detail.</summary>
        private static Event Record(ushort source_in, Events code_in, ushort raw_in, uint reference_in)
        {
            // The source is ORed into the code, and the event log test shows how L250 splits it
            // back out: 0x0000 gives the handset, 0x4000 the relay and 0x8000 the camera as
            // sourceDevice, with the bare code as eventId. Year 24 of DateTime250 reads back as
            // 2024.
            return new Event { eventId = (Events)(source_in | (ushort)code_in), details = raw_in, referenceNumber = reference_in, dateTime = new DateTime250(24, 3, 4, 5, 6, 7) };
        }

        [Fact]
        public void EventLogDownload_DecodesEachEventsCodeAndSource()
        {
            var hs = new PlayedHandset();
            // The handset status advertises the same three events that the log reply carries.
            var status = new HsStatusBlock { NumEvents = 3 };
            hs.Blocks[PacketType.PRO_PKT_TYPE_HANDSET_STATUS] = d => status.Build();
            var log = new EventLogData { numberOfFirstEvent = 0, numberOfEventsPopulated = 3 };
            log.events[0] = Record(0x0000, Events.EVENT_HS_BRAC, 82, 11);
            log.events[1] = Record(0x4000, Events.EVENT_HS_CAR_BATTERY_VOLTAGE, 125, 12);
            // The test expects raw 125 to decode as 12.5 and 0x8000|3450 as -34.5, so for this
            // code the top bit of the detail marks a negative value.
            log.events[2] = Record(0x8000, Events.EVENT_HS_BREATH_TEMP_DATA, 0x8000 | 3450, 13);
            hs.Extra.Add(p =>
            {
                if (p.pktPreamble.destDevice == HANDSET && IsCommand(p, Commands.PRO_CMD_READ_EVENT_LOG_DATA_PKT))
                    return new[] { hs.Reply(HANDSET, PacketType.PRO_PKT_TYPE_EVT_LOG_DATA, log.ToByteArray()) };
                // A stop request is answered with an empty EventLogData, so the cancel at the end
                // of the test still gets a reply.
                if (p.pktPreamble.destDevice == HANDSET && IsCommand(p, Commands.PRO_CMD_STOP_SENDING_EVENT_DATA))
                    return new[] { hs.Reply(HANDSET, PacketType.PRO_PKT_TYPE_EVT_LOG_DATA, new EventLogData().ToByteArray()) };
                return null;
            });
            using (hs.Device)
            {
                var oL250 = new L250();
                var progress = new List<int>();
                L250.LogDownloadArgs result = null;
                // The list is locked because the handler may run on another thread while the test
                // reads it.
                oL250.LogDownloadProgress += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
                oL250.LogDownloadResult += (s, e) => result = e;
                Assert.True(oL250.Connect("", true, false) > 0);
                // The handset status is read before the download starts.
                Assert.NotNull(oL250.GetHandsetStatus(true));

                // A return of 1 means the download was started; the outcome arrives later through
                // LogDownloadResult, which the WaitFor polls for up to 8000.
                Assert.Equal(1, oL250.StartEventLogDownload());
                PlayedDevice.WaitFor(() => result != null, 8000);
                Assert.Equal(L250.LogDownloadResults.SUCCESS, result.result);
                Assert.Equal(100, oL250.GetEventLogProgress());
                Assert.Contains(100, progress);
                var request = PlayedDevice.CommandOf(hs.Device.FromHost.First(p => IsCommand(p, Commands.PRO_CMD_READ_EVENT_LOG_DATA_PKT)));
                // The library asks for the whole log, from event 0 up to 65535, rather than for
                // the three events the status reports.
                Assert.Equal(new uint[] { 0, 65535 }, new[] { request.detail1, request.detail2 });

                var events = oL250.GetEventLog();
                Assert.Equal(new[] { Events.EVENT_HS_BRAC, Events.EVENT_HS_CAR_BATTERY_VOLTAGE, Events.EVENT_HS_BREATH_TEMP_DATA }, events.Select(e => e.eventId));
                Assert.Equal(new[] { HANDSET, DeviceType.PRO_FC250_RELAY_DEVICE, DeviceType.PRO_FC250_CAMERA_DEVICE }, events.Select(e => e.sourceDevice));
                Assert.Equal(new[] { 0.008, 12.5, -34.5 }, events.Select(e => e.details));
                Assert.Equal(new uint[] { 11, 12, 13 }, events.Select(e => e.referenceNumber));
                Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), events[2].dateTime.ToSystemDateTime());

                // Cancelling after the download has finished still returns 1 and sends
                // PRO_CMD_STOP_SENDING_EVENT_DATA, which the checks below look for.
                Assert.Equal(1, oL250.CancelEventLogDownload());
                oL250.ClearLog(HANDSET);
                oL250.Disconnect();
                var commands = hs.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND).Where(p => p.pktPreamble.destDevice == HANDSET)
                    .Select(p => PlayedDevice.CommandOf(p).command).ToList();
                Assert.Contains(Commands.PRO_CMD_STOP_SENDING_EVENT_DATA, commands);
                // IndexOf gives -1 for a command that was never sent, so this ordering check alone
                // would pass without any clear; the next line checks that the clear was sent.
                Assert.True(commands.IndexOf(Commands.PRO_CMD_CLEAR_EVENT_LOG_DATA) < commands.IndexOf(Commands.PRO_CMD_FORMAT_HS_SD_CARD));
                Assert.Contains(Commands.PRO_CMD_CLEAR_EVENT_LOG_DATA, commands);
            }
        }

        /// <summary>A PAM controller image: the picture, then its name, event, GPS fix and local time as Image250.ParseMetaData reads them.</summary>
        private static byte[] PamImage(byte[] picture_in, string name_in, Event event_in, GpsData gps_in, DateTime250 localTime_in)
        {
            // The name takes a fixed 21 bytes, so the event, GPS fix and local time start at a
            // known offset after the picture.
            return picture_in.Concat(PlayedDevice.Text(name_in, 21)).Concat(event_in.ToByteArray()).Concat(gps_in.ToByteArray())
                .Concat(localTime_in.ToByteArray()).ToArray();
        }

        /// <summary>The DOWNLOAD_IMAGES packets the PAM controller sends an image in, laid out as ImageData.ParseBlock reads them.</summary>
        private static IEnumerable<GenericPkt> PamImagePackets(byte[] image_in)
        {
            var chunks = image_in.Chunk(ImageData.IMAGE_DATA_SIZE).ToList();
            // Each packet holds a byte for its index, a byte for the chunk count, the chunk length
            // and the byte sum as 16-bit values, then the chunk. The sum is cut to 16 bits by the
            // cast, so it wraps above 65535.
            return chunks.Select((c, n) => PlayedDevice.Packet(DeviceType.PRO_MMU_BASE_DEVICE, PlayedHandset.SerialOf(DeviceType.PRO_MMU_BASE_DEVICE),
                PacketType.PRO_PKT_TYPE_DOWNLOAD_IMAGES, new byte[] { (byte)n, (byte)chunks.Count }
                    .Concat(BitConverter.GetBytes((ushort)c.Length)).Concat(BitConverter.GetBytes((ushort)c.Sum(b => b))).Concat(c).ToArray()));
        }

        /// <summary>
        /// The PAM controller sends one photo per download request; the library asks again from the index after the
        /// last photo's name. Photos arrive with their metadata (no EXIF, see ClientImage below).
        /// </summary>
        [Fact]
        public void PhotoDownload_FromThePamController_ContinuesAfterTheLastNameAndKeepsEachPhotosMetadata()
        {
            const DeviceType PAM = DeviceType.PRO_MMU_BASE_DEVICE;
            var hs = new PlayedHandset();
            hs.Present.Add(PAM);
            // The status block is built with the value 2 at offset 291, so that the wait after
            // Connect sees numImages == 2.
            hs.Blocks[PacketType.PRO_PKT_TYPE_MMU_STATUS] = d => HandsetFamily.Status(new PamV3ControllerStatus().preamble, 400, HandsetFamily.At(291, BitConverter.GetBytes(2u)));
            // Images 7 and 8 have pictures of 1207 and 1208 bytes (byte i is i*n), names
            // IMG00007.JPG and IMG00008.JPG, reference numbers 47 and 48, 7 and 8 satellites,
            // longitude fractions 507 and 508, and the 7th and 8th day.
            var images = new[] { 7, 8 }.Select(n => PamImage(Enumerable.Range(0, 1200 + n).Select(i => (byte)(i * n)).ToArray(), $"IMG{n:D5}.JPG",
                Record(0x0000, Events.EVENT_HS_BAC_PASS, 0, (uint)(40 + n)),
                new GpsData { fix = 1, numberOfSatellites = (byte)n, latitudeWhole = 45, latitudeFraction = 12345, longitudeWhole = -93, longitudeFraction = (uint)(500 + n) },
                new DateTime250(24, 7, (byte)n, 9, 10, 11))).ToList();
            hs.Extra.Add(p =>
            {
                if (p.pktPreamble.destDevice != PAM || !IsCommand(p, Commands.PRO_CAM_CMD_DOWNLOAD_IMAGES))
                    return null;
                // as bus master the controller then sends its status, which gives the host its turn to send what it queued;
                // the handset's status comes last, so the retry's acknowledgement must still go to the controller
                var index = (int)PlayedDevice.CommandOf(p).detail1 - 7;
                return index >= 0 && index < images.Count ? PamImagePackets(images[index]).Append(hs.Reply(PAM, PacketType.PRO_PKT_TYPE_MMU_STATUS, hs.BlockOf(PAM, PacketType.PRO_PKT_TYPE_MMU_STATUS)))
                    .Append(hs.Reply(HANDSET, PacketType.PRO_PKT_TYPE_HANDSET_STATUS, hs.BlockOf(HANDSET, PacketType.PRO_PKT_TYPE_HANDSET_STATUS))) : null;
            });
            using (hs.Device)
            {
                var oL250 = new L250();
                var progress = new List<int>();
                L250.LogDownloadArgs result = null;
                oL250.LogDownloadProgress += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
                oL250.LogDownloadResult += (s, e) => result = e;
                Assert.True(oL250.Connect("", true, false) > 0);
                PlayedDevice.WaitFor(() => oL250.GetPamv3ControllerStatus(false)?.numImages == 2);

                // The download starts at image index 7 and asks for two images.
                Assert.Equal(1, oL250.StartPhotoDownload(PAM, 7, 2));
                PlayedDevice.WaitFor(() => result != null, 12000);
                oL250.Disconnect();

                Assert.Equal(L250.LogDownloadResults.SUCCESS, result.result);
                Assert.Equal(100, oL250.GetPhotoProgress());
                Assert.Contains(100, progress);
                var requests = hs.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND).Where(p => p.pktPreamble.destDevice == PAM && IsCommand(p, Commands.PRO_CAM_CMD_DOWNLOAD_IMAGES))
                    .Select(p => PlayedDevice.CommandOf(p)).Select(c => (c.detail1, c.detail2)).ToList();
                // The first request yields IMG00007.JPG, so the second asks from 8, with 0 as its
                // second detail.
                Assert.Equal(new[] { (7u, 2u), (8u, 0u) }, requests);
                Assert.Contains(hs.Device.FromHost, p => p.pktPreamble.destDevice == PAM && IsCommand(p, Commands.PRO_CAM_CMD_ACK_LAST_PACKET));
                // Each acknowledgement goes to the PAM, even though the handset status is the last
                // packet before it.
                Assert.All(hs.Device.FromHost.Where(p => IsCommand(p, Commands.PRO_CAM_CMD_ACK_LAST_PACKET)), p => Assert.Equal(PAM, p.pktPreamble.destDevice));

                var photos = oL250.GetPhotos();
                Assert.Equal(2, photos.Count);
                for (int n = 0; n < 2; n++)
                {
                    // Only the image's own length is compared, so any bytes after it in imageData
                    // are not checked.
                    Assert.Equal(images[n], photos[n].imageData.Take(images[n].Length));
                    Assert.Equal($"IMG{n + 7:D5}.JPG", photos[n].imageName);
                    Assert.Equal(Events.EVENT_HS_BAC_PASS, photos[n].imageEvent.eventId);
                    Assert.Equal((uint)(47 + n), photos[n].imageEvent.referenceNumber);
                    Assert.Equal(((byte)(7 + n), (short)45, 12345u, (short)-93, (uint)(507 + n)), (photos[n].gpsData.numberOfSatellites,
                        photos[n].gpsData.latitudeWhole, photos[n].gpsData.latitudeFraction, photos[n].gpsData.longitudeWhole, photos[n].gpsData.longitudeFraction));
                    // For the first photo, whole -93 and fraction 507 read as five decimal places
                    // give -93.00507; the second gives -93.00508. The comparison holds to 5
                    // decimals.
                    Assert.Equal(-93.00507 - n / 100000.0, photos[n].gpsData.longitude, 5);
                    Assert.Equal(new DateTime(2024, 7, 7 + n, 9, 10, 11), photos[n].localTime.ToSystemDateTime());
                }
            }
        }

        /// <summary>
        /// A PAM controller image carries its metadata after the picture (name, event, GPS, local time), so it is read
        /// without the EXIF decoder (System.Drawing), which runs on Windows only.
        /// </summary>
        [Fact]
        public void ClientImage_FromThePamController_ArrivesWithItsMetadata()
        {
            var hs = new PlayedHandset();
            var picture = Enumerable.Range(0, 1500).Select(i => (byte)(i * 13)).ToArray();
            var image = PamImage(picture, "IMG00042.JPG", Record(0x0000, Events.EVENT_HS_BAC_PASS, 0, 42), new GpsData(), new DateTime250(24, 7, 8, 9, 10, 11));
            hs.Extra.Add(p =>
            {
                // Only a store request addressed to the PAM gets image packets back.
                if (p.pktPreamble.destDevice != DeviceType.PRO_MMU_BASE_DEVICE || !IsCommand(p, Commands.PRO_CAM_CMD_STORE_CLIENT_IMAGE))
                    return null;
                return PamImagePackets(image);
            });
            using (hs.Device)
            {
                var oL250 = new L250();
                var ready = 0;
                oL250.ClientImageReady += (s, e) => ready++;
                Assert.True(oL250.Connect("", true, false) > 0);
                // This request goes to the cell app device, which gets no reply, so it yields no
                // image; the check below confirms it was sent once and to that device.
                Assert.Equal(1, oL250.StoreClientImage(DeviceType.PRO_CELL_APP_DEVICE, false, 1));
                PlayedDevice.WaitFor(() => hs.Device.FromHost.ToList().Any(p => IsCommand(p, Commands.PRO_CAM_CMD_STORE_CLIENT_IMAGE)));
                Assert.Equal(DeviceType.PRO_CELL_APP_DEVICE, hs.Device.Received(PacketType.PRO_PKT_TYPE_COMMAND).Single(p => IsCommand(p, Commands.PRO_CAM_CMD_STORE_CLIENT_IMAGE)).pktPreamble.destDevice);

                Assert.Equal(1, oL250.StoreClientImage(DeviceType.PRO_MMU_BASE_DEVICE));
                PlayedDevice.WaitFor(() => ready > 0, 4000);
                oL250.Disconnect();

                // Exactly one ClientImageReady event fires, for the PAM request; the cell app
                // request raised none.
                Assert.Equal(1, ready);
                var photo = Assert.Single(oL250.GetPhotos());
                Assert.Equal(image, photo.imageData.Take(image.Length));
                Assert.Equal("IMG00042.JPG", photo.imageName);
                Assert.Equal(Events.EVENT_HS_BAC_PASS, photo.imageEvent.eventId);
                Assert.Equal(42u, photo.imageEvent.referenceNumber);
                Assert.Equal(new DateTime(2024, 7, 8, 9, 10, 11), photo.localTime.ToSystemDateTime());
                Assert.Equal(100, oL250.GetPhotoProgress());
            }
        }

        [Fact]
        public void RawData_ReportsTheBytesEachWayAndTheLogGoesToWriteLLF()
        {
            var hs = new PlayedHandset();
            using (hs.Device)
            {
                var oL250 = new L250();
                var rx = new List<byte>();
                var tx = new List<byte>();
                var lines = new List<string>();
                oL250.RawDataReceived += (s, data, length, isRx) => { lock (rx) (isRx ? rx : tx).AddRange(data.Take(length)); };
                oL250.WriteLLF += (s, e) => { lock (lines) lines.Add(e.sMessage); };
                Assert.True(oL250.Connect("", true, false) > 0);
                // Raw reporting is switched on only after Connect, so the bytes captured start
                // partway through the session.
                oL250.RawDataEnabled = true;
                var goodPkts = oL250.packetStats.goodPkts;
                var status = PlayedDevice.Frame(hs.Reply(HANDSET, PacketType.PRO_PKT_TYPE_HANDSET_STATUS, hs.BlockOf(HANDSET, PacketType.PRO_PKT_TYPE_HANDSET_STATUS)));

                Assert.Equal(1, oL250.ClearLastKnownDeviceInfo());
                PlayedDevice.WaitFor(() => hs.Device.FromHost.ToList().Any(p => IsCommand(p, Commands.PRO_CMD_CLEAR_LAST_KNOWN_DEVICES)));
                // The wait lasts until more than two status frames' worth of bytes have been
                // received, leaving room for a whole status frame in the capture searched below.
                PlayedDevice.WaitFor(() => { lock (rx) return rx.Count > status.Length * 2; });
                oL250.SetLogLevel(L250.LogLevel.OFF);
                int logged;
                // The count is taken once logging is off; the status read and Disconnect that
                // follow must add no lines.
                lock (lines)
                    logged = lines.Count;
                oL250.GetHandsetStatus(true);
                oL250.Disconnect();

                Assert.Contains(lines, l => l.Contains("Connected"));
                Assert.Equal(logged, lines.Count);
                Assert.True(oL250.packetStats.goodPkts > goodPkts);
                lock (rx)
                {
                    // Both byte runs are turned into hex strings so that Contains can search for
                    // the frame as a substring.
                    Assert.Contains(Convert.ToHexString(status), Convert.ToHexString(rx.ToArray()));
                    var sent = hs.Device.FromHost.First(p => IsCommand(p, Commands.PRO_CMD_CLEAR_LAST_KNOWN_DEVICES));
                    Assert.Contains(Convert.ToHexString(PlayedDevice.Frame(sent)), Convert.ToHexString(tx.ToArray()));
                }
            }
        }
    }
}
