/*
 * Connects to an FTDI serial device, turns its incoming bytes back into packets, and provides the
 * send and wait calls that device commands use. Connect probes each matching FTDI device in turn:
 * it starts ReadDataThread, sends a broadcast NOP and a hello, then joins that thread, which stops
 * once connectingTimer clears m_continueProcessing. After a device answers, a second read thread
 * runs for the whole connection and passes every byte to ParseByte. The parser keeps its progress
 * in fields (m_protocolState, value, expectedBytes, blockIndex, calculatedCrc), so one packet may
 * span several reads. Disconnect stops the threads and timers and resets the parser and device
 * state.
 */
using System;
using System.Threading;
using FTD2XX_NET;
using static L250_DLL.Protocol;

namespace L250_DLL
{
    /// <summary>
    /// The transport layer: opening the FTDI device, the read thread and byte parser that turn the
    /// bytes WritePacket writes (STX, magic, preamble, block, checksum, ETX) back into packets for
    /// ProcessPacket, and the send and wait primitives the device calls are built on.
    /// </summary>
    public partial class L250
    {
        /// <summary>
        /// How long each candidate device gets to answer the probe before connectingTimer ends its
        /// read thread.
        /// </summary>
        private const int CONNECT_PROBE_MS = 1500;
        /// <summary>
        /// Upper bound on the WaitForDevices poll loop.
        /// </summary>
        private const int WAIT_FOR_DEVICES_MS = 2000;
        private const uint BUS_BAUD_RATE = 115200;
        /// <summary>
        /// Set by ParseByte on every packet that passes the checksum and ETX checks.
        /// WaitForAnyRxPacket resets it and then waits on it.
        /// </summary>
        private readonly AutoResetEvent m_anyPktRx = new AutoResetEvent(false);

        #region Connection
        /// <summary>
        /// Finds the FTDI device (by serial when one is given, else the first with the device's
        /// VID/PID), opens it and waits for a packet from the bus. Returns 1 when a device answered.
        /// </summary>
        public int Connect(string serial, bool waitForDevices, bool holdOffMastering)
        {
            uint numDevices = 0;
            // A failed count and a count of zero are both reported as -1.
            if (m_ftdiDevice.GetNumberOfDevices(ref numDevices) != FTDI.FT_STATUS.FT_OK || numDevices == 0)
                return LogReturn(-1, "No FTDI device attached");
            var devices = new FTDI.FT_DEVICE_INFO_NODE[numDevices];
            m_ftdiDevice.GetDeviceList(devices);

            // ReadDataThread also stops on m_forceShutdown, so it is cleared before any probe
            // thread starts.
            m_forceShutdown = false;
            connectingTimer = new System.Timers.Timer(CONNECT_PROBE_MS) { AutoReset = false };
            // The timer is one-shot (AutoReset false). When it fires, m_continueProcessing is
            // cleared, which ends the probe's ReadDataThread loop and releases the Join below.
            connectingTimer.Elapsed += (s, e) => m_continueProcessing = false;
            foreach (var node in devices)
            {
                // Skips empty list entries and entries whose ID matches neither FTDI part. When a
                // serial is given, it also skips every device whose serial differs; a null or
                // empty serial accepts any matching device.
                if (node == null || (node.ID != FTDI_FT2232D_ID && node.ID != FTDI_FT232R_ID) ||
                    (!string.IsNullOrEmpty(serial) && node.SerialNumber != serial))
                    continue;
                if (m_ftdiDevice.OpenBySerialNumber(node.SerialNumber) != FTDI.FT_STATUS.FT_OK)
                    continue;
                m_ftdiDevice.SetBaudRate(BUS_BAUD_RATE);
                ftdiRxEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                // Sets ftdiRxEvent whenever a character arrives, so ReadDataThread wakes at once
                // instead of waiting out its 50 ms timeout.
                m_ftdiDevice.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, ftdiRxEvent);

                // A packet that arrives while connectingTimer runs ends the read thread (ProcessPacket),
                // which tells this device is the one on the bus.
                m_deviceDetected = false;
                m_continueProcessing = true;
                connectingTimer.Start();
                StartReadThread();
                // m_ftdiConnected is still false here, but m_continueProcessing was just set true.
                // That passes the guard in SendCommandPacket, and the NOP is written immediately
                // rather than queued.
                SendCommand(DeviceType.PRO_BROADCAST_DEVICE, Commands.PRO_CMD_NOP, false, 0, 0, 0, false, true);
                VmsSendHello();
                // Blocks until the probe read thread exits, either when a reply ends it or after
                // CONNECT_PROBE_MS.
                m_thrdReadData.Join();
                connectingTimer.Stop();
                if (m_deviceDetected)
                {
                    m_ftdiConnected = true;
                    break;
                }
                // This device did not answer, so it is closed before the next candidate is opened
                // on the same m_ftdiDevice.
                m_ftdiDevice.Close();
            }
            if (!m_ftdiConnected)
                return LogReturn(-2, "No device answered on the FTDI link");

            // The probe cleared m_continueProcessing to stop its thread, so it must be set again
            // before the long-running read thread starts.
            m_continueProcessing = true;
            StartReadThread();
            // Runs MonitorDeviceConnections once a second and KeepDevicesAwake every 30 s for as
            // long as the connection lasts.
            disconnectCheck = new System.Timers.Timer(1000);
            disconnectCheck.Elapsed += MonitorDeviceConnections;
            disconnectCheck.Start();
            keepAliveTimer = new System.Timers.Timer(30000);
            keepAliveTimer.Elapsed += KeepDevicesAwake;
            keepAliveTimer.Start();
            // HoldOffMasteringBegin is called before StartMastering so that the hold-off is
            // already in effect when mastering begins.
            if (holdOffMastering)
                HoldOffMasteringBegin();
            StartMastering();
            if (waitForDevices)
                WaitForDevices();
            return LogReturn(1, "Connected");
        }

        public void Disconnect()
        {
            // Clearing this flag ends the ReadDataThread loop on its next check.
            m_continueProcessing = false;
            StopMastering();
            // Null timers are skipped, so Disconnect can run before Connect has created them.
            foreach (var timer in new[] { connectingTimer, disconnectCheck, keepAliveTimer, holdOffMastering })
                timer?.Stop();
            // Wakes the read thread from its WaitOne so it sees the cleared flag without waiting
            // out the timeout.
            ftdiRxEvent?.Set();
            // A thread cannot join itself. If Disconnect runs on the read or mastering thread,
            // that join is skipped; every other join gives up after one second.
            if (m_thrdReadData != null && m_thrdReadData != Thread.CurrentThread)
                m_thrdReadData.Join(1000);
            if (m_thrdPcMaster != null && m_thrdPcMaster != Thread.CurrentThread)
                m_thrdPcMaster.Join(1000);
            if (m_ftdiConnected)
                m_ftdiDevice.Close();
            m_ftdiConnected = false;
            m_outBoundPackets.Clear();
            // A packet cut off mid-parse would otherwise leave the next connection's parser in a
            // middle state.
            m_protocolState = ProtocolState.PRO_EXPECTING_STX;
            // Replaces each DeviceInfo, discarding what was learned about the devices on this
            // link.
            handsetInfo = new DeviceInfo();
            relayInfo = new DeviceInfo();
            cameraInfo = new DeviceInfo();
            pamV3SamplerInfo = new DeviceInfo();
            pamV3ControllerInfo = new DeviceInfo();
            cellAppInfo = new DeviceInfo();
            vmsInfo = new DeviceInfo();
            isamInfo = new DeviceInfo();
        }

        /// <summary>
        /// Waits until a device on the bus has reported itself; true when one has.
        /// </summary>
        private bool WaitForDevices()
        {
            var end = DateTime.Now.AddMilliseconds(WAIT_FOR_DEVICES_MS);
            do
            {
                // Any one device type reporting itself is enough to end the wait.
                if (handsetInfo.isConnected || relayInfo.isConnected || cameraInfo.isConnected || pamV3ControllerInfo.isConnected ||
                    pamV3SamplerInfo.isConnected || cellAppInfo.isConnected || vmsInfo.isConnected || isamInfo.isConnected)
                    return true;
                Thread.Sleep(10);
            } while (DateTime.Now < end && m_ftdiConnected);
            return false;
        }
        #endregion

        #region Read thread and parser
        private void StartReadThread()
        {
            m_thrdReadData = new Thread(ReadDataThread);
            m_thrdReadData.Name = "Read Data Thread";
            // A background thread, so it does not keep the process alive on exit.
            m_thrdReadData.IsBackground = true;
            m_thrdReadData.Start();
        }

        private void ReadDataThread()
        {
            var data = new byte[DATA_BUFFER_SIZE];
            while (m_continueProcessing && !m_forceShutdown)
            {
                // The 50 ms timeout means the loop flags are rechecked even when no data arrives.
                ftdiRxEvent.WaitOne(50);
                uint available = 0;
                if (m_ftdiDevice.GetRxBytesAvailable(ref available) != FTDI.FT_STATUS.FT_OK || available == 0)
                    continue;
                uint read = 0;
                // Reads at most one buffer's worth per pass; any remaining bytes are picked up on
                // the next pass.
                m_ftdiDevice.Read(data, Math.Min(available, (uint)data.Length), ref read);
                if (RawDataEnabled)
                    OnRawDataReceived(data[..(int)read], (int)read, true);
                // Bytes are parsed in arrival order, and parser state carries over between reads.
                for (int i = 0; i < read; i++)
                    ParseByte(data[i]);
            }
        }

        /// <summary>
        /// Feeds one received byte to the protocol state machine; a complete packet whose checksum
        /// and ETX are right goes to ProcessPacket, any other is counted in packetStats and dropped.
        /// </summary>
        private void ParseByte(byte b)
        {
            var preamble = m_buildPkt.pktPreamble;
            // The checksum is a 16-bit sum, wrapping at 65536, over every byte from the first
            // magic byte through the last block byte. STX, CRC and ETX bytes are left out, which
            // relies on the order of the ProtocolState values. For example, bytes 0xFF and 0x02
            // add to 0x101.
            if (m_protocolState != ProtocolState.PRO_EXPECTING_STX && m_protocolState < ProtocolState.PRO_EXPECTING_CRC)
                calculatedCrc = (ushort)(calculatedCrc + b);
            switch (m_protocolState)
            {
                case ProtocolState.PRO_EXPECTING_STX:
                    // Bytes outside a packet are counted as STX errors one at a time until an STX
                    // byte (value 2) arrives.
                    if (b != 2)
                    {
                        packetStats.errorStx++;
                        return;
                    }
                    m_buildPkt = new GenericPkt();
                    m_buildPkt.pktPreamble.stx = b;
                    // Starts the running sum for the new packet at zero.
                    calculatedCrc = 0;
                    BeginField(ProtocolState.PRO_EXPECTING_MAGIC_NUMBER_C6, 2);
                    return;
                case ProtocolState.PRO_EXPECTING_MAGIC_NUMBER_C6:
                    // The first magic byte fills the low half of value. The state is then switched
                    // by hand, because AddFieldByte only reports completion after the second byte.
                    AddFieldByte(b);
                    m_protocolState = ProtocolState.PRO_EXPECTING_MAGIC_NUMBER_13;
                    return;
                case ProtocolState.PRO_EXPECTING_MAGIC_NUMBER_13:
                    AddFieldByte(b);
                    // The two magic bytes, read little-endian, must equal this constant. Otherwise
                    // the packet is dropped and the parser waits for the next STX.
                    if (value != 50707)
                    {
                        packetStats.errorMagNum++;
                        m_protocolState = ProtocolState.PRO_EXPECTING_STX;
                        return;
                    }
                    preamble.magicNumber = (ushort)value;
                    m_protocolState = ProtocolState.PRO_EXPECTING_PACKET_TYPE;
                    return;
                case ProtocolState.PRO_EXPECTING_PACKET_TYPE:
                    // Type bytes from PRO_FIRST_PKT_TYPE up to, but not including,
                    // PRO_LAST_PKT_TYPE are accepted.
                    if (b < (byte)PacketType.PRO_FIRST_PKT_TYPE || b >= (byte)PacketType.PRO_LAST_PKT_TYPE)
                    {
                        packetStats.errorPktType++;
                        m_protocolState = ProtocolState.PRO_EXPECTING_STX;
                        return;
                    }
                    preamble.pktType = (PacketType)b;
                    m_protocolState = ProtocolState.PRO_EXPECTING_SRC_DEVICE_TYPE;
                    return;
                case ProtocolState.PRO_EXPECTING_SRC_DEVICE_TYPE:
                    preamble.sourceDevice = (DeviceType)b;
                    // Source and destination serials are 4-byte little-endian fields, collected
                    // through BeginField and AddFieldByte.
                    BeginField(ProtocolState.PRO_EXPECTING_SRC_ADDR, 4);
                    return;
                case ProtocolState.PRO_EXPECTING_SRC_ADDR:
                    if (AddFieldByte(b))
                    {
                        preamble.sourceSerial = value;
                        m_protocolState = ProtocolState.PRO_EXPECTING_DEST_DEVICE_TYPE;
                    }
                    return;
                case ProtocolState.PRO_EXPECTING_DEST_DEVICE_TYPE:
                    preamble.destDevice = (DeviceType)b;
                    BeginField(ProtocolState.PRO_EXPECTING_DEST_ADDR, 4);
                    return;
                case ProtocolState.PRO_EXPECTING_DEST_ADDR:
                    if (AddFieldByte(b))
                    {
                        preamble.destSerial = value;
                        m_protocolState = ProtocolState.PRO_EXPECTING_PACKET_NUMBER;
                    }
                    return;
                case ProtocolState.PRO_EXPECTING_PACKET_NUMBER:
                    preamble.pktNumber = b;
                    BeginField(ProtocolState.PRO_EXPECTING_FIRMWARE_VERSION, 2);
                    return;
                case ProtocolState.PRO_EXPECTING_FIRMWARE_VERSION:
                    if (AddFieldByte(b))
                    {
                        preamble.fwVersion = (ushort)value;
                        BeginField(ProtocolState.PRO_EXPECTING_MORE_PACKETS, 2);
                    }
                    return;
                case ProtocolState.PRO_EXPECTING_MORE_PACKETS:
                    if (AddFieldByte(b))
                    {
                        preamble.expectMorePackets = (ushort)value;
                        BeginField(ProtocolState.PRO_EXPECTING_BLOCK_LENGTH, 2);
                    }
                    return;
                case ProtocolState.PRO_EXPECTING_BLOCK_LENGTH:
                    if (!AddFieldByte(b))
                        return;
                    // A length over LARGEST_BLOCK_SIZE is counted as a framing error before any
                    // block byte is stored.
                    if (value > LARGEST_BLOCK_SIZE)
                    {
                        packetStats.errorFraming++;
                        m_protocolState = ProtocolState.PRO_EXPECTING_STX;
                        return;
                    }
                    preamble.blockLength = (ushort)value;
                    blockIndex = 0;
                    // An empty block goes straight to the 2-byte CRC field.
                    if (value == 0)
                        BeginField(ProtocolState.PRO_EXPECTING_CRC, 2);
                    else
                        m_protocolState = ProtocolState.PRO_EXPECTING_BLOCK;
                    return;
                case ProtocolState.PRO_EXPECTING_BLOCK:
                    // blockIndex, reset when the length field completed, counts block bytes until
                    // it reaches blockLength.
                    m_buildPkt.block[blockIndex++] = b;
                    if (blockIndex == preamble.blockLength)
                        BeginField(ProtocolState.PRO_EXPECTING_CRC, 2);
                    return;
                case ProtocolState.PRO_EXPECTING_CRC:
                    if (AddFieldByte(b))
                    {
                        m_buildPkt.crc = (ushort)value;
                        m_protocolState = ProtocolState.PRO_EXPECTING_ETX;
                    }
                    return;
                case ProtocolState.PRO_EXPECTING_ETX:
                    // The parser returns to looking for STX whatever the outcome, so a bad packet
                    // costs only itself.
                    m_protocolState = ProtocolState.PRO_EXPECTING_STX;
                    // The ETX byte must be 3; it is checked before the sum.
                    if (b != 3)
                        packetStats.errorEtx++;
                    else if (m_buildPkt.crc != calculatedCrc)
                        packetStats.errorCrc++;
                    else
                    {
                        packetStats.goodPkts++;
                        m_anyPktRx.Set();
                        // ProcessPacket runs on the read thread, so no further bytes are parsed
                        // until it returns.
                        ProcessPacket();
                    }
                    return;
            }
        }

        /// <summary>
        /// Sets up a multi-byte field. blockIndex is reused here as the byte offset within the
        /// field.
        /// </summary>
        private void BeginField(ProtocolState state, uint numBytes)
        {
            m_protocolState = state;
            expectedBytes = numBytes;
            blockIndex = 0;
            value = 0;
        }

        /// <summary>
        /// Adds a byte of a little-endian field to value; true when the field is complete.
        /// </summary>
        private bool AddFieldByte(byte b)
        {
            // Each byte is shifted into place by its offset, lowest byte first. For example, a
            // 4-byte field 01 02 03 04 gives 0x04030201.
            value |= (uint)b << (int)(8 * blockIndex++);
            return --expectedBytes == 0;
        }
        #endregion

        #region Sending and waiting
        /// <summary>
        /// Sends a command packet to a device, written now or queued for the mastering thread.
        /// relay and allowRouting choose the path on a multi-drop bus; over the one FTDI link every
        /// packet goes straight to its device. Returns 1 when sent or queued, negative when no device
        /// is open.
        /// </summary>
        private int SendCommand(DeviceType device, Commands cmd, bool relay = false, uint detail1 = 0, uint detail2 = 0,
            uint detail3 = 0, bool allowRouting = true, bool sendImmediately = false)
        {
            // SendCommand and SendBootloaderCommand differ only in the packet type they pass on.
            return SendCommandPacket(PacketType.PRO_PKT_TYPE_COMMAND, device, cmd, detail1, detail2, detail3, sendImmediately);
        }

        private int SendBootloaderCommand(DeviceType device, Commands cmd, bool relay = false, uint detail1 = 0,
            uint detail2 = 0, uint detail3 = 0, bool sendImmediately = false)
        {
            return SendCommandPacket(PacketType.PRO_PKT_TYPE_BOOTLOADER_COMMAND, device, cmd, detail1, detail2, detail3, sendImmediately);
        }

        private int SendCommandPacket(PacketType pktType, DeviceType device, Commands cmd, uint detail1, uint detail2,
            uint detail3, bool sendImmediately)
        {
            // Sending is refused only when both flags are clear, which lets the probe in Connect
            // send before m_ftdiConnected is set.
            if (!m_ftdiConnected && !m_continueProcessing)
                return LogReturn(-1, "Cannot send " + cmd + ": no device open");
            var command = new CommandPacket { command = cmd, detail1 = detail1, detail2 = detail2, detail3 = detail3 };
            var pkt = new GenericPkt();
            pkt.pktPreamble.destDevice = device;
            // The destination serial is looked up from the device type; the caller does not supply
            // it.
            pkt.pktPreamble.destSerial = GetDeviceSerial(device);
            pkt.pktPreamble.pktType = pktType;
            // blockLength comes from the command's BlockSize so that it matches the block that
            // follows.
            pkt.pktPreamble.blockLength = command.BlockSize();
            pkt.block = command.ToByteArray();
            SendPacket(ref pkt, sendImmediately);
            // Returns 1 once the packet is handed to SendPacket, whether it was written
            // immediately or queued.
            return 1;
        }

        /// <summary>
        /// Writes a data packet, reads it back with readCmd and compares the two blocks; 1 when the
        /// device holds what was sent.
        /// </summary>
        private int SendAndConfirmPacket(DeviceType device, ref GenericPkt pkt, Commands readCmd, PacketType pktType, uint detail1 = 0)
        {
            // The block is copied before sending, so the comparison uses what was sent even if
            // SendPacket changes pkt through the ref.
            var sent = new GenericPkt(pkt);
            SendPacket(ref pkt, true);
            // Any result of zero or less from GetCommandedPacket counts as nothing read back.
            if (0 >= GetCommandedPacket(device, readCmd, pktType, (ushort)detail1))
                return LogReturn(-1, "No " + pktType + " read back from " + device);
            // Compares only the sent blockLength bytes and stops at the first mismatch, whose
            // index goes into the message.
            for (int i = 0; i < sent.pktPreamble.blockLength; i++)
            {
                if (sent.block[i] != m_comparePkt.block[i])
                    return LogReturn(-2, pktType + " read back from " + device + " differs at byte " + i);
            }
            return 1;
        }

        private void SetDesiredPacket(PacketType pktType, DeviceType device = DeviceType.PRO_NULL_DEVICE)
        {
            // Registers the packet type, and a device unless it is PRO_NULL_DEVICE, with
            // m_pktMonitor, which CheckDesiredPacketRx and WaitForRxPacket later query.
            m_pktMonitor.SetDesiredPacket(pktType, device);
        }

        /// <summary>
        /// True when the desired packet has already arrived; it is kept in m_comparePkt.
        /// </summary>
        private bool CheckDesiredPacketRx(PacketType pktType)
        {
            // Does not wait; returns false at once if m_pktMonitor holds no packet of this type.
            var pkt = m_pktMonitor.RetrieveDesiredPacket(pktType);
            if (pkt != null)
                m_comparePkt = pkt;
            return pkt != null;
        }

        /// <summary>
        /// Waits for a packet of the type (from the device, or any with PRO_NULL_DEVICE); it is kept in m_comparePkt.
        /// </summary>
        private bool WaitForRxPacket(PacketType pktType, DeviceType device = DeviceType.PRO_NULL_DEVICE, int timeout = 2000)
        {
            // Returns false at once when no device is open, without waiting.
            if (!m_ftdiConnected)
                return false;
            var pkt = m_pktMonitor.WaitForDesiredPacket(pktType, device, timeout);
            if (pkt != null)
                m_comparePkt = pkt;
            return pkt != null;
        }

        /// <summary>
        /// Waits until the mastering thread has sent every queued packet.
        /// </summary>
        private bool WaitForTxPacket(int timeout = 2000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            // Polls the queue every millisecond. Returns false on timeout or as soon as the link
            // is closed.
            while (m_outBoundPackets.Count != 0)
            {
                if (DateTime.Now > end || !m_ftdiConnected)
                    return false;
                Thread.Sleep(1);
            }
            // a packet the mastering thread has just dequeued is written before the lock is free
            lock (_writeLock)
                return true;
        }

        private bool WaitForAnyRxPacket(int timeout)
        {
            // Resetting first means only a packet that arrives after this call ends the wait.
            // Returns false if none arrives within timeout milliseconds.
            m_anyPktRx.Reset();
            return m_anyPktRx.WaitOne(timeout);
        }
        #endregion
    }
}
