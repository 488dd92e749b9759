/*
 * Runs the PC side of a polled device link over the FTD2XX_NET handle: it reassembles multi-packet
 * image transfers, gathers event-log blocks, frames and checksums outgoing packets, and drives
 * several background workers. The mastering thread grants speaking turns with slave-speak packets,
 * alternating handset and camera, or polls VMS and ISAM status when those are connected, and lets
 * queued outbound packets take a turn first through SendQueuedPacket. A calibration thread polls
 * handset or sampler status and raises events as blow and calibration states change, while a
 * BackgroundWorker watches photo and event-log downloads and re-acknowledges or retries when
 * packets stop. Timer handlers drop devices silent for 30 seconds and broadcast NOPs when the link
 * is idle. These paths share _writeLock, the outbound queue, the mastering and download flags, and
 * the per-device DeviceInfo fields.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.ComponentModel;

using FTD2XX_NET;

namespace L250_DLL
{
    public partial class L250
    {
        #region Packet Processing
        /// <summary>
        /// Appends the block in m_rxPkt to the image being assembled and finishes the image on its
        /// last block. Completion needs the packet counter to equal totalPackets, and the counter
        /// is 1 plus the number of non-last blocks seen. With totalPackets 4, blocks 0, 1 and 2
        /// raise it to 4, so block 3 completes. If block 1 is lost, the counter ends at 3, the
        /// image is never added and no final acknowledgement goes out. With totalPackets 1, block 0
        /// is also the last block and completes at once.
        /// </summary>
        private void ProcessImageData()
        {
            // A new parser object is made for every block, so m_ImageData always reflects only the
            // current packet.
            m_ImageData = new Protocol.ImageData();
            m_ImageData.ParseBlock(ref m_rxPkt);

            try
            {
                // Only block 0 allocates the buffer and resets the write index and counter, so
                // later blocks append to whatever buffer the previous block 0 created. The buffer
                // holds one spare block: totalPackets 10 with 512-byte blocks gives 11 * 512 =
                // 5632 bytes.
                if (m_ImageData.packetNumber == 0)
                {
                    m_tempImage =
                        new Image250(((m_ImageData.totalPackets + 1) * m_ImageData.ImageDataSize()));
                    m_tempImageIndex = 0;
                    m_imagePktCount = 1;
                }
                //copy the image data into the temp image array.
                try
                {
                    // A block that would overrun the buffer is logged and dropped here, but the
                    // index below still advances by its dataCount.
                    System.Buffer.BlockCopy(m_ImageData.imageData, 0, m_tempImage.imageData, m_tempImageIndex,
                        (int)m_ImageData.dataCount);
                }
                catch (Exception e)
                {
                    Log(LogLevel.DEBUG, e.ToString());
                }

                //update the index and check for completetion.
                m_tempImageIndex += m_ImageData.dataCount;
                // A last block that arrives with a short counter falls through without an
                // acknowledgement; the download monitor's timeout path then nudges the device.
                if (m_ImageData.packetNumber == m_ImageData.totalPackets - 1)
                {
                    if (m_imagePktCount == m_ImageData.totalPackets)
                    {
                        // Waits briefly before the final acknowledgement; handset and camera use
                        // different acknowledgement commands.
                        Thread.Sleep(10);
                        //acknowledge last packet to tell the fc we're done.
                        if (m_rxPkt.pktPreamble.sourceDevice == Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE)
                            SendCommand(m_rxPkt.pktPreamble.sourceDevice, Protocol.Commands.PRO_CMD_HS_ACK_LAST_PACKET,
                                true);
                        else
                            SendCommand(m_rxPkt.pktPreamble.sourceDevice, Protocol.Commands.PRO_CAM_CMD_ACK_LAST_PACKET,
                                true);

                        // A pending cancel is sent only after the finished image is acknowledged,
                        // so the image just completed is still kept.
                        if (m_cancelPhotoDownload)
                        {
                            if (m_rxPkt.pktPreamble.sourceDevice == Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE)
                                SendCommand(m_rxPkt.pktPreamble.sourceDevice,
                                    Protocol.Commands.PRO_CMD_STOP_SENDING_BINARY_BLOCKS, true, 0, 0, 0, false);
                            else
                                SendCommand(m_rxPkt.pktPreamble.sourceDevice,
                                    Protocol.Commands.PRO_CAM_CMD_CANCEL_DOWNLOAD, true, 0, 0, 0, false);
                        }

                        // MMU base images are parsed as metadata up to m_tempImageIndex, which is
                        // the number of bytes actually copied; every other source is parsed as
                        // EXIF.
                        if (m_rxPkt.pktPreamble.sourceDevice == Protocol.DeviceType.PRO_MMU_BASE_DEVICE)
                        {
                            m_tempImage.ParseMetaData(m_tempImageIndex);
                        }
                        else
                        {
                            m_tempImage.ParseExifData();
                        }
                        // m_numImageRx counts complete images, and the download monitor uses it to
                        // choose between PARTIAL and FAIL.
                        m_imageList.Add(m_tempImage);
                        m_numImageRx++;
                        Log(LogLevel.DETAILED, m_tempImage.ToString());

                        // A client image is a one-shot request: the flag is cleared before the
                        // ready event so that handlers see it as finished.
                        if (m_downloadingClientImage)
                        {
                            m_downloadingClientImage = false;
                            OnClientImageReady(new EventArgs());
                            if (m_streamClientImage)
                            {
                                // In streaming mode the next client image is requested at once:
                                // prepare a single-image download, wait up to 1800 for camera
                                // status, then send the store command to the log target device.
                                PreparePhotoDownload(1, true);
                                m_streamClientImage = true; //just got cleared in photo prep
                                GetCameraStatus(true, 1800);
                                SendCommand(m_logTargetDevice, Protocol.Commands.PRO_CAM_CMD_STORE_CLIENT_IMAGE, false, 0, 0, 0, false);
                            }
                        }
                    }
                }
                else
                {
                    //process the next packet.
                    m_imagePktCount++;
                    // Intermediate blocks are acknowledged only in per-packet mode; otherwise the
                    // source keeps streaming until the last block.
                    if (m_ackEachPacket)
                    {
                        if (m_rxPkt.pktPreamble.sourceDevice == Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE)
                            SendCommand(m_rxPkt.pktPreamble.sourceDevice, Protocol.Commands.PRO_CMD_HS_ACK_LAST_PACKET,
                                true);
                        else
                            SendCommand(m_rxPkt.pktPreamble.sourceDevice, Protocol.Commands.PRO_CAM_CMD_ACK_LAST_PACKET,
                                true);
                    }
                }
            }

            catch (Exception e)
            {
                // Any other failure, such as a block arriving before any buffer exists, is logged
                // and the packet is dropped.
                Log(LogLevel.DEBUG, "ProcessImageData Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Event-log blocks are ignored unless a download is active. Only the first
        /// numberOfEventsPopulated entries of each block are real, and m_numEventsRx accumulates
        /// across blocks so the monitor can report PARTIAL.
        /// </summary>
        private void ProcessEventLogData()
        {
            if (m_downloadingEventLog)
            {
                var tempLog = new Protocol.EventLogData();
                tempLog.ParseBlock(ref m_rxPkt);

                for (var index = 0; index < tempLog.numberOfEventsPopulated; index++)
                {
                    m_eventList.Add(tempLog.events[index]);
                    m_numEventsRx++;
                }

                Log(LogLevel.DETAILED, tempLog.ToString());
            }
        }

        /// <summary>
        /// Serialises one packet, adds its checksum and trailer, and writes it to the device.
        /// Writes from all threads are ordered by _writeLock, and a thread that cannot get the lock
        /// within 500 ms gets a TimeoutException. Because Monitor locks are re-entrant, callers
        /// that already hold _writeLock, as SendQueuedPacket does, get in at once. Each successful
        /// write resets the keep-alive timer to 30 s, so NOP broadcasts happen only on an idle
        /// link. ToByteArray must return at least preamble size + blockLength + 3 bytes.
        /// </summary>
        private void WritePacket(ref Protocol.GenericPkt pkt)
        {
            var lockHeld = false;
            try
            {
                // TryEnter with the ref flag sets lockHeld only when the lock was actually taken,
                // which lets the finally block decide whether to release it.
                Monitor.TryEnter(_writeLock, 500, ref lockHeld);
                if (!lockHeld) throw new TimeoutException();
                ushort checkSum = 0;
                uint bytes = 0;

                //get the byte[] representation of the packet.
                var data = pkt.ToByteArray(pkt.pktPreamble.blockLength);

                //calc the check sum on everything except the last 3 bytes.. let that get zero initalized.
                uint index = 0;

                // Byte 0 is left out of the sum; the sum covers byte 1 through the last payload
                // byte.
                for (index = 1; index < pkt.pktPreamble.Size() + pkt.pktPreamble.blockLength; index++)
                {
                    // The ushort cast wraps modulo 65536, so 0xFFFF + 0x02 gives 0x0001.
                    checkSum = (ushort)(checkSum + data[index]);
                }

                //write the packet to the board
                Console.WriteLine($"TX: {pkt.pktPreamble.pktType}:{pkt.pktPreamble.destDevice}");
                // The checksum goes low byte first straight after the payload: a sum of 0x1234 is
                // written as 0x34, 0x12, then the fixed trailer 3.
                data[index] = (byte)(checkSum & 0xff);
                data[index + 1] = (byte)((checkSum >> 8) & 0xff);
                data[index + 2] = 3;

                // The whole array is written; bytes receives the count actually written and is
                // used only in the log line.
                m_ftdiDevice.Write(data, data.Length, ref bytes);
                // Transmitted frames are reported through the same raw-data event as received
                // ones.
                OnRawDataReceived(data, data.Length, false);
                Log(LogLevel.DETAILED,
                    "Sent " + pkt.pktPreamble.pktType + " for " + pkt.pktPreamble.destDevice + " : " +
                    pkt.pktPreamble.destSerial + " Bytes: " + bytes);
                //reset timer interval 
                if (keepAliveTimer != null)
                    keepAliveTimer.Interval = 30000;
            }
            finally
            {
                // The lock is released only when it was taken, so the timeout path never calls
                // Exit on a lock this thread does not own.
                if (lockHeld) Monitor.Exit(_writeLock);
            }
        }

        /// <summary>
        /// Maps a device type to the serial from its DeviceInfo, with application and bootloader
        /// types sharing one entry, so packets to a bootloader reach the same unit. Unmapped types,
        /// including the broadcast and null devices, give 0.
        /// </summary>
        private uint GetDeviceSerial(Protocol.DeviceType device)
        {
            uint deviceSerial;
            switch (device)
            {
                case Protocol.DeviceType.PRO_FC250_CAMERA_DEVICE:
                case Protocol.DeviceType.PRO_CAMERA_BOOTLOADER_DEVICE:
                    deviceSerial = (uint)cameraInfo.serial;
                    break;
                case Protocol.DeviceType.PRO_RELAY_BOOTLOADER_DEVICE:
                case Protocol.DeviceType.PRO_FC250_RELAY_DEVICE:
                    deviceSerial = (uint)relayInfo.serial;
                    break;
                case Protocol.DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE:
                case Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE:
                    deviceSerial = (uint)handsetInfo.serial;
                    break;
                case Protocol.DeviceType.PRO_MMU_BASE_DEVICE:
                case Protocol.DeviceType.PRO_MMU_BOOTLOADER_DEVICE:
                    deviceSerial = (uint)pamV3ControllerInfo.serial;
                    break;
                case Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE:
                case Protocol.DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE:
                    deviceSerial = (uint)pamV3SamplerInfo.serial;
                    break;
                case Protocol.DeviceType.PRO_CELL_APP_DEVICE:
                    deviceSerial = (uint)cellAppInfo.serial;
                    break;
                case Protocol.DeviceType.PRO_VMSM_DEVICE:
                case Protocol.DeviceType.PRO_VMSM_BOOTLOADER_DEVICE:
                    deviceSerial = (uint)vmsInfo.serial;
                    break;
                case Protocol.DeviceType.PRO_ISAM_DEVICE:
                case Protocol.DeviceType.PRO_ISAM_BOOTLOADER_DEVICE:
                    deviceSerial = (uint)isamInfo.serial;
                    break;
                default:
                    deviceSerial = 0;
                    break;
            }
            return deviceSerial;
        }

        /// <summary>
        /// Sends at most one queued packet and then clears m_continueMaster, so PcMasterThread
        /// leaves its loop after its current pass.
        /// </summary>
        private void HandleMasterPacket()
        {
            SendQueuedPacket();
            StopMastering();
        }

        /// <summary>
        /// True for any packet type outside the nine listed status types; cell-app and ISAM status
        /// types are not listed, so they return true.
        /// </summary>
        bool NotStatusPacket(Protocol.PacketType pktType) =>
            pktType switch
            {
                Protocol.PacketType.PRO_PKT_TYPE_BOOT_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_HANDSET_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_RELAY_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_HMB_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_MMU_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_RELAY_TEST_STATUS => false,
                Protocol.PacketType.PRO_PKT_TYPE_WIRELESS_CAMERA_STATUS => false,
                _ => true
            };

        /// <summary>
        /// Returns true only when a packet was dequeued and written, which callers use to give
        /// queued traffic priority over polling. The queue is touched only inside this lock, so
        /// writers need the same lock to enqueue.
        /// </summary>
        private bool SendQueuedPacket()
        {
            // dequeued and written under the write lock, so an empty queue means the packet is on the wire
            lock (_writeLock)
            {
                if (m_outBoundPackets.Count != 0)
                {
                    Protocol.GenericPkt pkt = m_outBoundPackets.Dequeue();
                    Log(LogLevel.DETAILED, "Dequeued " + pkt.pktPreamble.pktType + ". Packets in queue: " + m_outBoundPackets.Count);
                    WritePacket(ref pkt);
                    Log(LogLevel.DETAILED, "Sent Packet: " + pkt.pktPreamble.pktType);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Timer handler that marks a device disconnected once its last packet is more than 30 s
        /// old: a camera last heard 31 s ago is dropped, one heard 29 s ago is kept. For each
        /// dropped device it re-targets the packet monitor at that device's status type and
        /// replaces its DeviceInfo with a new object. Threads holding the old object keep seeing
        /// the stale copy until they read the field again.
        /// </summary>
        private void MonitorDeviceConnections(object sender, System.Timers.ElapsedEventArgs e)
        {

            if (cameraInfo.isConnected && cameraInfo.lastPacketRx.AddSeconds(30) < System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS,Protocol.DeviceType.PRO_NULL_DEVICE);
                cameraInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "Camera disconnected");
            }
            if (relayInfo.isConnected && relayInfo.lastPacketRx.AddSeconds(30) < System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_RELAY_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE);
                relayInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "Relay disconnected");
            }
            if(handsetInfo.isConnected && handsetInfo.lastPacketRx.AddSeconds(30) < System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_HANDSET_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE);
                handsetInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "Handset disconnected");
            }               
            if(pamV3ControllerInfo.isConnected && pamV3ControllerInfo.lastPacketRx.AddSeconds(30)< System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_MMU_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE);
                pamV3ControllerInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "PAMv3 Controller disconnected");
            }
            if (pamV3SamplerInfo.isConnected && pamV3SamplerInfo.lastPacketRx.AddSeconds(30) < System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_PAMV3_SAMPLER_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE);
                pamV3SamplerInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "PAMv3 Sampler disconnected");
            }
            if (cellAppInfo.isConnected && cellAppInfo.lastPacketRx.AddSeconds(30) < System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_CELL_APP_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE);
                cellAppInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "Cell App disconnected");
            }
            if (vmsInfo.isConnected && vmsInfo.lastPacketRx.AddSeconds(30) < System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_VMS_HELLO, Protocol.DeviceType.PRO_NULL_DEVICE);
                vmsInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "VMSM disconnected");
            }
            if (isamInfo.isConnected && isamInfo.lastPacketRx.AddSeconds(30) < System.DateTime.Now)
            {
                m_pktMonitor.SetDesiredPacket(Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE);
                isamInfo = new DeviceInfo();
                Log(LogLevel.DEBUG, "ISAM disconnected");
            }

            // Puts the check period back to 1 s after every tick, so a holdoff set by
            // DeviceDisconnectHoldoff delays only one check.
            disconnectCheck.Interval = 1000;
        }

        /// <summary>
        /// Stretches only the next disconnect check to 5 s; setting Interval on a running
        /// System.Timers.Timer restarts its countdown.
        /// </summary>
        private void DeviceDisconnectHoldoff()
        {
            // wait to ensure the device is really not there before disconnecting
            disconnectCheck.Interval = 5000;
        }

        /// <summary>
        /// Broadcasts a NOP without waiting for a reply. Since WritePacket pushes this timer back
        /// to 30 s on every write, this fires only after 30 s with no outbound traffic.
        /// </summary>
        private void KeepDevicesAwake(object sender, System.Timers.ElapsedEventArgs e)
        {
            SendCommand(Protocol.DeviceType.PRO_BROADCAST_DEVICE, Protocol.Commands.PRO_CMD_NOP, false, 0, 0, 0, false);
        }

        /// <summary>
        /// Same type-to-DeviceInfo mapping as GetDeviceSerial, but for firmware version; cell-app
        /// and unmapped types give 0.
        /// </summary>
        private int GetDeviceVersion(Protocol.DeviceType device)
        {
            int version;
            switch (device)
            {
                case Protocol.DeviceType.PRO_HANDSET_BOOTLOADER_DEVICE:
                case Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE:
                    version = handsetInfo.firmwareVersion;
                    break;
                case Protocol.DeviceType.PRO_RELAY_BOOTLOADER_DEVICE:
                case Protocol.DeviceType.PRO_FC250_RELAY_DEVICE:
                    version = relayInfo.firmwareVersion;
                    break;
                case Protocol.DeviceType.PRO_FC250_CAMERA_DEVICE:
                case Protocol.DeviceType.PRO_CAMERA_BOOTLOADER_DEVICE:
                    version = cameraInfo.firmwareVersion;
                    break;
                case Protocol.DeviceType.PRO_MMU_BASE_DEVICE:
                case Protocol.DeviceType.PRO_MMU_BOOTLOADER_DEVICE:
                    version = pamV3ControllerInfo.firmwareVersion;
                    break;
                case Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE:
                case Protocol.DeviceType.PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE:
                    version = pamV3SamplerInfo.firmwareVersion;
                    break;
                case Protocol.DeviceType.PRO_VMSM_DEVICE:
                case Protocol.DeviceType.PRO_VMSM_BOOTLOADER_DEVICE:
                    version = vmsInfo.firmwareVersion;
                    break;
                case Protocol.DeviceType.PRO_ISAM_DEVICE:
                case Protocol.DeviceType.PRO_ISAM_BOOTLOADER_DEVICE:
                    version = isamInfo.firmwareVersion;
                    break;
                default:
                    version = 0;
                    break;
            }
            return version;
        }

        #endregion
        #region Mastering PC Board

        /// <summary>
        /// Loops until mastering is stopped, processing ends or shutdown is forced, and picks one
        /// of three modes on each pass. With VMS or ISAM connected it polls them in a cycle. While
        /// calibration runs it grants turns to the last chosen device with the bus asserted.
        /// Otherwise it alternates turns between handset and camera every 250 ms. Because the loop
        /// condition is checked only at the end of a pass, StopMastering can take up to one full
        /// wait to take effect.
        /// </summary>
        private void PcMasterThread()
        {
            Protocol.DeviceType masterDevice = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            int vmsTransmitCount = 0;

            Log(LogLevel.DEBUG, "PC Mastering Started.");
            do
            {
                // VMS mode cycles on vmsTransmitCount: 0 requests VMS status, 1 requests ISAM
                // status if ISAM is connected or VMS status reports ISA enabled, and anything else
                // sends a NOP and resets. With ISAM present the cycle is status, ISAM, NOP;
                // without it, status, NOP.
                if (vmsInfo.isConnected || isamInfo.isConnected)
                {
                    int waitTime = 500;
                    // A queued packet takes this turn and raises the wait to 5 s, giving its reply
                    // time before polling resumes; the wait ends early if m_vmsPacketQueuedEvent
                    // is signalled.
                    if (SendQueuedPacket())
                    {
                        waitTime = 5000;
                    }
                    else if (!m_holdOffMastering)
                    {
                        // Holdoff stops only the polling; queued packets above still go out during
                        // a holdoff.
                        if (vmsTransmitCount == 0)
                        {

                            SendCommand(Protocol.DeviceType.PRO_VMSM_DEVICE, Protocol.Commands.PRO_VMS_CMD_REQ_PKT, true, (uint)Protocol.PacketType.PRO_PKT_TYPE_VMS_STATUS, 0, 0, false);
                            ++vmsTransmitCount;
                        }
                        else if (vmsTransmitCount == 1 && (isamInfo.isConnected || m_VmsStatus.isaEnabled))
                        {

                            SendCommand(Protocol.DeviceType.PRO_ISAM_DEVICE, Protocol.Commands.PRO_VMS_CMD_REQ_PKT, true, (uint)Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_STATUS, 0, 0, false);
                            ++vmsTransmitCount;
                        }
                        else
                        {
                            SendCommand(Protocol.DeviceType.PRO_VMSM_DEVICE, Protocol.Commands.PRO_CMD_NOP, true, 0, 0, 0, false);
                            vmsTransmitCount = 0;
                        }
                    }
                    //for now we'll block until we get an ACK before sending another command.
                    m_vmsPacketQueuedEvent.WaitOne(waitTime);
                }
                else if (m_thrdCalibration != null && m_thrdCalibration.IsAlive)
                {
                    //cal worker takes over, but let outbound packets take precedence over unsolicited packets
                    SendMasterPacket(masterDevice, true);
                    // In this mode masterDevice is not toggled, so turns keep going to whichever
                    // device was chosen last, every 100 ms.
                    Thread.Sleep(100);
                }
                else
                {
                    // No turns are granted during a holdoff or a photo-log download; the 250 ms
                    // sleep still runs so the loop does not spin.
                    if (!m_holdOffMastering && !m_downloadingPhotoLog)
                    {
                        //let the camera or handset speak.
                        if (masterDevice == Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE)
                        {
                            // masterDevice starts as handset, so the first turn goes to the camera
                            // and each device then gets one every 500 ms.
                            masterDevice = Protocol.DeviceType.PRO_FC250_CAMERA_DEVICE;
                        }
                        else
                        {
                            masterDevice = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
                        }

                        SendMasterPacket(masterDevice);
                    }

                    Thread.Sleep(250);
                }

            } while (m_continueMaster && m_continueProcessing && !m_forceShutdown);
            Log(LogLevel.DEBUG, "PC Mastering ended.");
        }

        /// <summary>
        /// Gives a queued packet the slot if there is one; otherwise sends a zero-length
        /// SLAVE_SPEAK to the device with its serial. The grant is skipped only when both VMS and
        /// ISAM report connected. assertBus sets expectMorePackets to 1.
        /// </summary>
        private void SendMasterPacket(Protocol.DeviceType device,bool assertBus = false)
        {
            if (!SendQueuedPacket())
            {
                if (!vmsInfo.isConnected || !isamInfo.isConnected)
                {
                    Protocol.GenericPkt pkt = new Protocol.GenericPkt();
                    pkt.pktPreamble.destDevice = device;
                    pkt.pktPreamble.destSerial = GetDeviceSerial(device);
                    pkt.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_SLAVE_SPEAK;
                    pkt.pktPreamble.expectMorePackets = (ushort)(assertBus ? 1 : 0);
                    pkt.pktPreamble.blockLength = 0;
                    SendPacket(ref pkt, true);
                    Log(LogLevel.DETAILED, "Sent Master Packet");
                }
            }
        }

        /// <summary>
        /// Pauses mastering polls for time ms, and a value of 0 or less uses 5000. The timer is
        /// created once and reused; a repeat call stops and restarts it, so the pause runs from the
        /// latest call: Begin(2000) followed 1 s later by Begin(0) clears the flag 5 s after the
        /// second call.
        /// </summary>
        private void HoldOffMasteringBegin(int time = 5000)
        {

            m_holdOffMastering = true;
            if (holdOffMastering == null)
            {
                holdOffMastering = new System.Timers.Timer();
                holdOffMastering.Elapsed += new System.Timers.ElapsedEventHandler(HoldOffMastering_Elapsed);
            }
            else
                holdOffMastering.Stop();
            holdOffMastering.Interval = time > 0 ? time : 5000;
            holdOffMastering.Start();
        }

        /// <summary>
        /// Clears the holdoff at once and stops the timer, so the auto-resetting timer does not
        /// fire again; it can be called directly to end a pause early.
        /// </summary>
        private void HoldOffMasteringEnd()
        {
            m_holdOffMastering = false;
            if (holdOffMastering != null)
                holdOffMastering.Stop();
        }

        /// <summary>
        /// Runs on a timer pool thread; the auto-reset timer would fire again, but
        /// HoldOffMasteringEnd stops it, so each pause ends once.
        /// </summary>
        private void HoldOffMastering_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            HoldOffMasteringEnd();
        }


        /// <summary>
        /// The flag is set before the thread check, so a thread still alive from an earlier stop
        /// that has not yet left its loop simply keeps running.
        /// </summary>
        private void StartMastering()
        {
            m_continueMaster = true;
            StartMasteringThread();
        }

        /// <summary>
        /// Does nothing while a mastering thread is alive; otherwise it starts a new one at highest
        /// priority and spins until IsAlive, so callers return with the thread running.
        /// </summary>
        private void StartMasteringThread()
        {
            if (m_thrdPcMaster != null)
            {
                if (m_thrdPcMaster.IsAlive)
                {
                    return;
                }
            }
            //the thread is either is dead or wasn't initalized.
            m_thrdPcMaster = new Thread(PcMasterThread);
            m_thrdPcMaster.Name = "Process Data Thread";
            m_thrdPcMaster.Priority = ThreadPriority.Highest;
            m_thrdPcMaster.Start();
            while (!m_thrdPcMaster.IsAlive) ;
        }

        /// <summary>
        /// Only clears the flag; the thread stops after its current pass. The log line is written
        /// only on a running-to-stopped change.
        /// </summary>
        private void StopMastering()
        {
            if (m_continueMaster)
                Log(LogLevel.DEBUG, "PC Mastering stopped.");
            m_continueMaster = false;

        }

        #region vms packet handling

        /// <summary>
        /// Public switch for mastering; true starts or keeps the thread, false lets it end after
        /// its current pass.
        /// </summary>
        public void VmsKeepAlive(bool keepAlive = true)
        {
            if (keepAlive)
            {
                StartMastering();
            }
            else
            {
                StopMastering();
            }
        }
        #endregion

        #endregion
        #region Calibration worker
        /// <summary>
        /// Watches one calibration test until it ends and raises OnCalibrationComplete exactly once
        /// on every exit path, with SUCCESS, FAIL or CANCELLED. It follows the PAMv3 sampler when
        /// one is connected, otherwise the handset, and reads state, timer and event fields through
        /// the status object chosen here on each pass. Dry-gas tests either signal the blow or, on
        /// handset firmware below 1070, start mastering so the device can request gas. Each
        /// detected blow leads to a status refresh, blow and FC analysis downloads and a
        /// blow-complete event. Only low-sensitivity tests go on past the first blow, until the
        /// state reports complete or failed.
        /// </summary>
        private void CalibrationThread()
        {
            bool gasBlownCR2 = false;
            bool startupBlowGas = false;
            bool checkBlowGas = false;
            uint prevAcsmTimer = 0;
            Protocol.HandsetStatus status;
            DeviceInfo deviceInfo;
            if (pamV3SamplerInfo.isConnected)
            {
                deviceInfo = pamV3SamplerInfo;
                status = m_PamV3SamplerStatus;
            }
            else
            {
                deviceInfo = handsetInfo;
                status = m_HandsetStatus;
            }

            Thread.Sleep(250);

            // The test must answer a status request within 1800 before the loop starts; otherwise
            // the worker goes straight to CANCELLED.
            if ((pamV3SamplerInfo.isConnected && GetPamv3SamplerStatus(true, 1800) != null)
                    || (!pamV3SamplerInfo.isConnected && GetHandsetStatus(true, 1800) != null))
            {
                do
                {
                    if (m_alcTypeCurrentTest == AlcoholType.DRY_GAS)
                    {
                        // The sampler and handset firmware 1070 and later signal the blow through
                        // the status state; older firmware uses the mastering path below.
                        if (pamV3SamplerInfo.isConnected || deviceInfo.firmwareVersion >= 1070)
                        {
                            // startupBlowGas latches so the event is raised once per waiting
                            // period; a pass where the device is not waiting clears the latch, and
                            // the next wait raises it again.
                            if (HandsetWaitingForBlow() && !startupBlowGas)
                            {
                                startupBlowGas = true;
                                checkBlowGas = true;
                                OnCalBlowGas(new CalBlowDryGasArgs(true));
                            }
                            else
                            {
                                startupBlowGas = false;
                            }
                        }
                        else
                        {
                            // Begin master if the handset is waiting for the blow but the board isn't. (to get the fc to blow gas)
                            if (HandsetWaitingForBlow())
                            {
                                startupBlowGas = false;
                                // Mastering is started only if it was off, and gasBlownCR2 records
                                // that this worker started it, so the branch below stops only
                                // mastering it began itself.
                                if (!m_continueMaster)
                                {
                                    StartMastering();
                                    gasBlownCR2 = true;
                                }
                            }
                            else
                            {
                                // Stop mastering if it was started last loop but is no longer needed.
                                if (gasBlownCR2)
                                {
                                    StopMastering();
                                    gasBlownCR2 = false;
                                }
                            }

                            // Inform user that they need to blow when the handset is having a blow issue. (to get the user to blow gas)
                            // Protect against spamming the user with this.
                            if (HandsetIsBlowing())
                            {
                                // This shares the startupBlowGas latch, so the user is told once
                                // per blowing period rather than on every 5 ms pass.
                                if (!startupBlowGas)
                                {
                                    startupBlowGas = true;
                                    checkBlowGas = true;
                                    OnCalBlowGas(new CalBlowDryGasArgs(false));
                                    Log(LogLevel.DEBUG, "Handset Blowing");
                                }
                            }
                        }
                    }
                    else
                    {
                        // For other alcohol types only the blow is detected; no gas or mastering
                        // events are raised.
                        if (HandsetIsBlowing())
                            checkBlowGas = true;
                    }
                    // check if clear blow complete
                    if (checkBlowGas)
                    {
                        // Gives the blow 5 s to settle, then needs fresh status within 15000;
                        // without it the loop breaks to the CANCELLED path at the end.
                        Thread.Sleep(5000);
                        checkBlowGas = false;
                        if ((pamV3SamplerInfo.isConnected && GetPamv3SamplerStatus(true, 15000) == null)
                            || (!pamV3SamplerInfo.isConnected && GetHandsetStatus(true, 15000) == null))
                        {
                            break;
                        }
                        // Wait until the handset is done testing before downloading the blow and FC data.
                        while ((pamV3SamplerInfo.isConnected || deviceInfo.firmwareVersion >= 1070)
                               && !HandsetDoneTesting())
                        {
                            // Newer firmware and samplers are awaited in 25 ms steps until testing
                            // is done, and the wait ends early in the interval-calibration wait
                            // state; older handsets skip this wait entirely.
                            if (status.state == Protocol.HandsetStatus.HandsetState.WAIT_FOR_TEST_INTERVAL_CAL)
                            {
                                break;
                            }
                            Thread.Sleep(25);
                        }

                        var blowInfo = GetBlowInfo();
                        var fcInfo = GetFcAnalysisInfo();

                        // A missing blow or FC packet cancels the test and still raises a
                        // blow-complete event with empty results and the aborted flag set.
                        if (blowInfo == null || fcInfo == null)
                        {
                            Log(LogLevel.DEBUG, "Failed to get blow or FC packet");
                            OnCalibrationComplete(new CalibrationCompleteArgs(CalibrationResults.CANCELLED));
                            OnCalBlowComplete(new CalBlowCompleteArgs(new Protocol.Blow(), new Protocol.FcAnalysis(), 0,
                                true, status.lastEventLogged));
                            return;
                        }

                        OnCalBlowComplete(new CalBlowCompleteArgs(blowInfo, fcInfo, status.fcGainSetting,
                            HandsetAborted(), status.lastEventLogged));

                        // Any test type except low sensitivity is finished after one blow.
                        if (m_testTypeCurrentTest != TestType.LOW_SENSITIVITY)
                        {
                            OnCalibrationComplete(new CalibrationCompleteArgs(CalibrationResults.SUCCESS));
                            return;
                        }
                    }
                    if (status.state == Protocol.HandsetStatus.HandsetState.LSA_CALIBRATION_COMPLETE)
                    {
                        Log(LogLevel.DEBUG, "Calibration Complete");
                        OnCalibrationComplete(new CalibrationCompleteArgs(CalibrationResults.SUCCESS));
                        return;
                    }
                    else if (status.state == Protocol.HandsetStatus.HandsetState.CALIBRATION_FAIL)
                    {
                        Log(LogLevel.DEBUG, "Calibration Failed");
                        OnCalibrationComplete(new CalibrationCompleteArgs(CalibrationResults.FAIL));
                        return;
                    }

                    // Countdown values are reported only under 1000 and only when they change:
                    // 600, 600, 599 raises events for 600 and 599.
                    if (status.acsmTimer < 1000)
                    {
                        if (status.acsmTimer != prevAcsmTimer)
                        {
                            prevAcsmTimer = status.acsmTimer;
                            OnCalTimeUntilTest(new CalTimeUntilTestArgs(prevAcsmTimer));
                        }
                    }

                    // The 5 ms sleep sets the polling rate of the whole loop.
                    Thread.Sleep(5);
                    // the disconnect monitor replaces the device's info object, so it is read again each pass
                    deviceInfo = status == m_PamV3SamplerStatus ? pamV3SamplerInfo : handsetInfo;
                } while (deviceInfo.isConnected && HandsetIsTesting() && !m_forceShutdown);
            }

            Log(LogLevel.DEBUG,
                $"Cal worker fell through: Device Connected: {deviceInfo.isConnected} Device State: {status.state}");
            OnCalibrationComplete(new CalibrationCompleteArgs(CalibrationResults.CANCELLED));
        }

        /// <summary>
        /// The test types are stored before the alive check, and the running worker reads them on
        /// each pass, so a call during a test changes that test's types instead of starting a
        /// second worker.
        /// </summary>
        private void StartCalWorker(AlcoholType alcType, TestType testType)
        {
            m_alcTypeCurrentTest = alcType;
            m_testTypeCurrentTest = testType;

            if (m_thrdCalibration != null)
            {
                if (m_thrdCalibration.IsAlive)
                {
                    return;
                }
            }
            //the thread is either is dead or wasn't initalized.
            m_thrdCalibration = new Thread(CalibrationThread);
            m_thrdCalibration.Name = "Process Data Thread";
            m_thrdCalibration.Priority = ThreadPriority.Highest;
            m_thrdCalibration.Start();
            while (!m_thrdCalibration.IsAlive) ;
            // Reached only when a new worker was started, so the log shows the test parameters it
            // began with.
            Log(LogLevel.DEBUG, "Cal Worker started: " + alcType + ", " + testType);
        }

        #endregion
        #region Log Download Monitor

        /// <summary>
        /// BackgroundWorker body that watches whichever download flag is set until it finishes,
        /// fails, is cancelled or shutdown is forced. It waits 5 s first and raises the whole
        /// process to High priority, which is not lowered here. The result starts as FAIL and is
        /// overwritten by each outcome, and a cancellation request always leaves CANCEL.
        /// </summary>
        void LogDownloadMonitor(object sender, DoWorkEventArgs e)
        {
            const int kNumReps = 5;
            int numRetries = kNumReps;

            int zeroCount = 0;
            Thread.Sleep(5000);
            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
            e.Cancel = false;
            e.Result = LogDownloadResults.FAIL;
            do
            {
                if (m_downloadingPhotoLog)
                {
                    // For photos, a 200 ms gap with no image packet from m_lastPhotoDevice counts
                    // as a miss. The first three misses in a row re-send the acknowledgement,
                    // since zeroCount post-increments 0, 1, 2, and the fourth leads to the cancel
                    // or retry decision, about 0.8 s after packets stop.
                    var percentComplete = GetPhotoProgress();

                    bwLogDownloadMonitor.ReportProgress(percentComplete);
                    if (percentComplete >= 100)
                    {
                        m_downloadingPhotoLog = false;

                        e.Result = LogDownloadResults.SUCCESS;
                        Log(LogLevel.DEBUG, "Photo download completed, " + m_imageList.Count + " images received");
                        // Completion ends with a NOP to the handset.
                        SendCommand(Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE, Protocol.Commands.PRO_CMD_NOP,true, 0, 0, 0, false);
                    }
                    else if (WaitForRxPacket(Protocol.PacketType.PRO_PKT_TYPE_DOWNLOAD_IMAGES, m_lastPhotoDevice, 200) ==
                             false)
                    {
                        //get the next image.
                        if (zeroCount++ < 3)
                        {                           
                            if (m_lastPhotoDevice == Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE)
                                SendCommand(m_lastPhotoDevice, Protocol.Commands.PRO_CMD_HS_ACK_LAST_PACKET,
                                true);
                            else
                                SendCommand(m_lastPhotoDevice, Protocol.Commands.PRO_CAM_CMD_ACK_LAST_PACKET,
                                true);
                        }
                        else
                        {
                            if (m_cancelPhotoDownload)
                            {
                                m_downloadingPhotoLog = false;
                                e.Result = LogDownloadResults.CANCEL;
                                Log(LogLevel.DEBUG,
                                    "Photo download cancelled, received " + m_imageList.Count + " of " +
                                    m_numImagesRequested + " images");
                            }
                            else
                            {
                                // Retries start at 5 but drop to 3 once any image packet arrives.
                                // handsetBusy is passed true when no packet of any kind arrives
                                // within 350 ms, and each retry waits 2 s before watching again.
                                if (numRetries-- > 0)
                                {
                                    bool handsetBusy = false;
                                    Log(LogLevel.DEBUG,
                                        "Photo download interrupted or stopped after " + m_numImageRx +
                                        " images, retrying.");
                                    //need to delay the continue commmand if we are receiving status packets, which means the handset is still busy.
                                    if (WaitForAnyRxPacket(350) == false) handsetBusy = true;

                                    ContinuePhotoDownload(handsetBusy);
                                    zeroCount = 0;
                                    Thread.Sleep(2000);
                                }
                                else
                                {
                                    // With retries used up, the result is PARTIAL if any complete
                                    // image arrived, otherwise FAIL.
                                    m_downloadingPhotoLog = false;
                                    if (m_numImageRx > 0)
                                        e.Result = LogDownloadResults.PARTIAL;
                                    else
                                        e.Result = LogDownloadResults.FAIL;

                                    Log(LogLevel.DEBUG,
                                        "Photo download failed, images stopped being received. " + m_numImageRx +
                                        " images rx, of " + m_numImagesRequested + ".");
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any received image packet clears the miss count and sets the retry
                        // budget to 3.
                        numRetries = 3;
                        zeroCount = 0;
                    }
                }
                else if (m_downloadingEventLog)
                {
                    // Event logs get no retries: one 900 ms gap without an event-log packet ends
                    // the download as PARTIAL or FAIL.
                    var percentComplete = GetEventLogProgress();
                    bwLogDownloadMonitor.ReportProgress(percentComplete);
                    if (percentComplete >= 100)
                    {
                        m_downloadingEventLog = false;
                        e.Result = LogDownloadResults.SUCCESS;
                        Log(LogLevel.DEBUG, "Event download completed, " + m_eventList.Count + " events received");
                    }
                    else if (WaitForRxPacket(Protocol.PacketType.PRO_PKT_TYPE_EVT_LOG_DATA,
                                 Protocol.DeviceType.PRO_NULL_DEVICE, 900) == false)
                    {
                        //the log either aborted or isn't there
                        m_downloadingEventLog = false;
                        if (m_numEventsRx > 0)
                            e.Result = LogDownloadResults.PARTIAL;
                        else
                            e.Result = LogDownloadResults.FAIL;
                        Log(LogLevel.DEBUG,
                            "Event download failed, received " + m_eventList.Count + " of " + m_numEventsRequested +
                            " events");
                    }
                }

                // This 5 ms sleep runs on every pass, including right after a packet was seen.
                Thread.Sleep(5);
            } while ((m_downloadingEventLog || m_downloadingPhotoLog) &&
                     !bwLogDownloadMonitor.CancellationPending && !m_forceShutdown);
            // A cancellation request overrides any result set above, even SUCCESS, so the
            // completion handler sees CANCEL.
            if (bwLogDownloadMonitor.CancellationPending)
            {
                Log(LogLevel.DEBUG, "Log Worker cancelled");
                e.Cancel = true;
                e.Result = LogDownloadResults.CANCEL;
            }
        }

        /// <summary>
        /// Creates and wires the worker once and reuses it afterwards. A call while it is busy only
        /// requests cancellation and does not start a new run, so a fresh download needs another
        /// call once the cancelled run has completed.
        /// </summary>
        private void StartLogMonitorWorker()
        {
            if (bwLogDownloadMonitor == null)
            {
                bwLogDownloadMonitor = new BackgroundWorker();
                bwLogDownloadMonitor.WorkerReportsProgress = true;
                bwLogDownloadMonitor.WorkerSupportsCancellation = true;
                bwLogDownloadMonitor.DoWork += LogDownloadMonitor;
                bwLogDownloadMonitor.ProgressChanged += OnLogDownloadProgress;
                bwLogDownloadMonitor.RunWorkerCompleted += LogMonitorWorkerComplete;
            }

            if (bwLogDownloadMonitor.IsBusy)
            {
                bwLogDownloadMonitor.CancelAsync();
            }
            else
            {
                Log(LogLevel.DEBUG, "Log Worker started");
                bwLogDownloadMonitor.RunWorkerAsync();
            }
        }

        #endregion
    }
}
