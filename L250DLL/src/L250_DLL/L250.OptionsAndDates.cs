/*
 * Reads and writes per-device configuration blocks (handset, camera, PAMv2 and PAMv3 options, the
 * flex field, dates and engineering settings), and answers status questions from cached state.
 * Reads go through GetCommandedPacket, which fills a shared member buffer such as m_HsOptions or
 * m_Dates; the getter then returns a new object built from that buffer. Writes first ask
 * VersionToLayoutLength for a layout and length for the device's version, and fall back to a fresh
 * read of the device when layout comes back 0. They then stamp layout and length into the caller's
 * object and the packet preamble, and send. Most writes confirm through SendAndConfirmPacket,
 * while dates and the flex field do their own sending and checking. The connection, test, GPS and
 * wireless queries read only cached fields and send nothing.
 */
using System;
using static L250_DLL.Protocol.Commands;
using static L250_DLL.Protocol.DeviceType;
using static L250_DLL.Protocol.PacketType;
using static L250_DLL.Protocol;

namespace L250_DLL
{
    public partial class L250
    {
        /// <summary>
        /// Application and bootloader device types share one DeviceInfo, so a device reads as
        /// connected in either mode. Any type not listed falls through the switch and returns
        /// false.
        /// </summary>
        public bool DeviceIsConnected(DeviceType device)
        {
            switch (device)
            {
                case PRO_HANDSET_BOOTLOADER_DEVICE:
                case PRO_FC250_HANDSET_DEVICE:
                    return handsetInfo.isConnected;
                case PRO_RELAY_BOOTLOADER_DEVICE:
                case PRO_FC250_RELAY_DEVICE:
                    return relayInfo.isConnected;
                case PRO_FC250_CAMERA_DEVICE:
                case PRO_CAMERA_BOOTLOADER_DEVICE:
                    return cameraInfo.isConnected;
                case PRO_MMU_BASE_DEVICE:
                case PRO_MMU_BOOTLOADER_DEVICE:
                    return pamV3ControllerInfo.isConnected;
                case PRO_PAMV3_SAMPLER_DEVICE:
                case PRO_PAMV3_SAMPLER_BOOTLOADER_DEVICE:
                    return pamV3SamplerInfo.isConnected;
                case PRO_VMSM_DEVICE:
                case PRO_VMSM_BOOTLOADER_DEVICE:
                    return vmsInfo.isConnected;
                case PRO_ISAM_DEVICE:
                case PRO_ISAM_BOOTLOADER_DEVICE:
                    return isamInfo.isConnected;
            }
            return false;
        }

        public bool PamV3TestActive()
        {
            // A random test counts as running in any state except IDLE, COMPLETE or FAILED. A
            // program test counts as running in any state except IDLE or COMPLETE. Either one
            // running makes the result true.
            if ((m_PamV3ControllerStatus.randomTestState != PamV3ControllerStatus.eRandomTestState.IDLE &&
                m_PamV3ControllerStatus.randomTestState != PamV3ControllerStatus.eRandomTestState.COMPLETE &&
                m_PamV3ControllerStatus.randomTestState != PamV3ControllerStatus.eRandomTestState.FAILED) ||
               (m_PamV3ControllerStatus.programTestState != PamV3ControllerStatus.eProgramTestState.IDLE &&
                m_PamV3ControllerStatus.programTestState != PamV3ControllerStatus.eProgramTestState.COMPLETE))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Only the camera and the MMU base device carry GPS data here, and any non-zero fix value
        /// counts as valid. Every other device returns false without a check.
        /// </summary>
        public bool GpsFixValid(DeviceType device = PRO_FC250_CAMERA_DEVICE)
        {
            if (device == PRO_FC250_CAMERA_DEVICE)
            {

                return m_CameraStatus.gpsData.fix != 0;
            }
            else if (device == PRO_MMU_BASE_DEVICE)
            {
                return m_PamV3ControllerStatus.gpsData.fix != 0;
            }
            else 
                return false;
        }

        /// <summary>
        /// The PAMv3 controller is checked before the camera, so when both are connected the
        /// controller's client state decides the result. Each switch sends unlisted states to
        /// NOT_APPLICABLE, and the same value is returned when neither device is connected.
        /// </summary>
        public WirelessConnectionState GetWirelessConnectionState()
        {
            if (pamV3ControllerInfo.isConnected)
            {
                switch (m_PamV3ControllerStatus.clientState)
                {
                    case PamV3ControllerStatus.eClientState.POWER_OFF:
                    case PamV3ControllerStatus.eClientState.PREPARE_TO_POWER_DOWN:
                        return WirelessConnectionState.OFF;

                    case PamV3ControllerStatus.eClientState.FAILED:
                    case PamV3ControllerStatus.eClientState.FAILED_TO_CONNECT:
                        return WirelessConnectionState.FAILED;

                    case PamV3ControllerStatus.eClientState.OFF:
                    case PamV3ControllerStatus.eClientState.CELL_INITIALIZE:
                    case PamV3ControllerStatus.eClientState.GET_MEID:
                    case PamV3ControllerStatus.eClientState.NETWORK_REGISTRATION:
                    case PamV3ControllerStatus.eClientState.ENABLE_GPS:
                    case PamV3ControllerStatus.eClientState.GET_SIGNAL_STRENGTH:
                    case PamV3ControllerStatus.eClientState.GET_LOCATION:
                    case PamV3ControllerStatus.eClientState.CONNECT:
                    case PamV3ControllerStatus.eClientState.WAIT_FOR_FIX:
                    case PamV3ControllerStatus.eClientState.WAIT_FOR_CELLULAR:
                        return WirelessConnectionState.CONNECTING;

                    case PamV3ControllerStatus.eClientState.SEND_STATUS:
                    case PamV3ControllerStatus.eClientState.WAIT_FOR_STATUS_ACK:
                    case PamV3ControllerStatus.eClientState.SEND_UNSENT_ITEMS:
                    case PamV3ControllerStatus.eClientState.SEND_EVENT:
                    case PamV3ControllerStatus.eClientState.WAIT_FOR_EVENT_ACK:
                    case PamV3ControllerStatus.eClientState.SEND_IMAGE:
                    case PamV3ControllerStatus.eClientState.SEND_IMAGE_DATA:
                    case PamV3ControllerStatus.eClientState.WAIT_FOR_IMAGE_DATA_ACK:
                    case PamV3ControllerStatus.eClientState.ENTER_COMMAND_MODE_WAIT:
                        return WirelessConnectionState.CONNECTED;
                    default:
                        return WirelessConnectionState.NOT_APPLICABLE;
                }
            }
            else if(cameraInfo.isConnected)
            {
                // On the camera, COMPLETE maps to OFF rather than CONNECTED, and only the
                // CONNECTED cell state counts as connected.
                switch (m_CameraStatus.cellState)
                {
                    case CameraStatus.eCellState.COMPLETE:
                        return WirelessConnectionState.OFF;
                    case CameraStatus.eCellState.FAILED:
                        return WirelessConnectionState.FAILED;
                    case CameraStatus.eCellState.POWER_UP:
                    case CameraStatus.eCellState.INIT:
                    case CameraStatus.eCellState.ENABLE_GPS:
                    case CameraStatus.eCellState.WAIT_FOR_GPS:
                    case CameraStatus.eCellState.NETWORK_REG:
                    case CameraStatus.eCellState.CONNECT:
                        return WirelessConnectionState.CONNECTING;
                    case CameraStatus.eCellState.CONNECTED:
                        return WirelessConnectionState.CONNECTED;
                    default:
                        return WirelessConnectionState.NOT_APPLICABLE;
                }

            }
            return WirelessConnectionState.NOT_APPLICABLE;
        }

        public bool PAMv2OptionsSentToPhone()
        {
            // True only when the handset's Bluetooth app initialisation has reached SUCCESS; every
            // other init state reads as not sent.
            return m_HandsetStatus.btAppInitState == HandsetStatus.BluetoothInitState.SUCCESS;
        }

        public bool RelaySupportsAccelerometer()
        {
            // Both relay capability checks share the same hardware-revision test, so they always
            // give the same answer.
            return RelayIsRevE();
        }

        public bool RelaySupportsEvCable()
        {
            return RelayIsRevE();
        }

        private bool RelayIsRevE()
        {
            // The revision is fetched through GetRelayStatus on each call and compared inclusively
            // at both ends, so 152 and 188 both pass while 151 and 189 fail.
            float hwRevision = GetRelayStatus().hwRevision;
            return hwRevision >= 152 && hwRevision <= 188;  // 0x98-0xBC
        }

        public HandsetOptions GetHandsetOptions()
        {
            DeviceType device = PRO_FC250_HANDSET_DEVICE;
            // Without this check a disconnected handset would still be asked for options. The
            // caller gets null either for a handset that is not connected or for a failed read,
            // and the two are told apart only in the log.
            if (!handsetInfo.isConnected)
            {
                Log(LogLevel.DEBUG, "Failed to receive handset options, handset not connected");
                return null;
            }
            if (GetCommandedPacket(device, PRO_CMD_READ_HANDSET_OPTIONS_PKT, PRO_PKT_TYPE_HANDSET_OPTIONS) > 0)
                return new HandsetOptions(m_HsOptions);

            else
            {
                Log(LogLevel.DEBUG, "Failed to receive handset options");
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when layout and length cannot be found, -1 when the write is not confirmed,
        /// and 1 on success. Because options is passed by ref, the caller's object keeps the
        /// stamped preamble and any grace-date change after the call.
        /// </summary>
        public int SetHandsetOptions(ref HandsetOptions options)
        {
            DeviceType device = PRO_FC250_HANDSET_DEVICE;

            GenericPkt genericPkt = new GenericPkt();
            byte layout = 0;
            ushort length = 0;

            // When the version table has no entry for this device version, layout stays 0. That
            // value selects the fallback below, which copies layout and length from what the
            // handset currently reports.
            VersionToLayoutLength(PRO_PKT_TYPE_HANDSET_OPTIONS, GetDeviceVersion(device), ref layout, ref length);

            if (layout == 0)
            {
                HandsetOptions getOptions = new HandsetOptions();

                getOptions = GetHandsetOptions();

                if (getOptions == null)
                    return 0;

                layout = getOptions.preamble.layout;
                length = getOptions.preamble.length;
            }

            // This next if statement is for a firmware bug where the service date needs to be non-zero to set 
            // the grace period dates.
            DateTime250 dt = new DateTime250();
            dt.Zeroize();
            // The change is made only for handset firmware at or below
            // MIN_VER_HS_SERVICE_GRACE_PROTECT, and only when the grace-period service date equals
            // a zeroized DateTime250. Only the seconds field moves, from 0 to 1.
            if (handsetInfo.firmwareVersion <= MIN_VER_HS_SERVICE_GRACE_PROTECT && options.gracePeriodServiceDate.isEqual(dt))
            {
                options.gracePeriodServiceDate.second = 1;
            }

            genericPkt.pktPreamble.destDevice = device;
            genericPkt.pktPreamble.destSerial = GetDeviceSerial(device) ;
            genericPkt.pktPreamble.pktType = PRO_PKT_TYPE_HANDSET_OPTIONS;
            // blockLength and the preamble length must agree with the serialized block, so both
            // come from the same length value.
            genericPkt.pktPreamble.blockLength = length;
            options.preamble.layout = layout;
            options.preamble.length = length;
            genericPkt.block = options.ToByteArray();

            // SendAndConfirmPacket is given the read-options command and packet type, which it
            // uses to confirm the write.
            if (SendAndConfirmPacket(device, ref genericPkt, PRO_CMD_READ_HANDSET_OPTIONS_PKT, PRO_PKT_TYPE_HANDSET_OPTIONS) > 0)
                return LogReturn(1, options.ToString());
            else
                return LogReturn(-1, "Failed to Set handset options");

        }

        public int ZapHandsetOptions()
        {
            // The returned value is whatever SendCommand reports; no read-back follows the zap.
            return SendCommand(PRO_FC250_HANDSET_DEVICE, PRO_CMD_ZAP_HANDSET_OPTIONS_PKT, false, 0, 0, 0, false, true);

        }

        /// <summary>
        /// Only the handset and the camera are accepted. Any other device type returns null before
        /// anything is sent.
        /// </summary>
        public CameraOptions GetCameraOptions(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            DeviceInfo deviceInfo;

            switch (device)
            {
                case PRO_FC250_HANDSET_DEVICE:
                    deviceInfo = handsetInfo;
                    break;
                case PRO_FC250_CAMERA_DEVICE:
                    deviceInfo = cameraInfo;
                    break;
                default:
                    Log(LogLevel.DEBUG, "Failed to receive camera options from " + device.ToString() + ". Device not supported");
                    return null;
            }
            if (!deviceInfo.isConnected)
            {
                Log(LogLevel.DEBUG, "Failed to receive camera options from " + device.ToString() + ". Device not connected");
                return null;
            }
            // The returned object is built from m_CamOptions, which the commanded read fills, so
            // each call gets its own object rather than the shared buffer.
            if (GetCommandedPacket(device, PRO_CAM_CMD_READ_OPTIONS_PKT, PRO_PKT_TYPE_CAMERA_DEVICE_OPTIONS) > 0)
                return new CameraOptions(m_CamOptions);
            else
            {
                Log(LogLevel.DEBUG, "Failed to receive camera options from " + device.ToString());
                return null;
            }
        }

        /// <summary>
        /// Follows the same layout fallback and return codes as SetHandsetOptions, without the
        /// grace-date adjustment. The target device is the one passed in, and it defaults to the
        /// handset.
        /// </summary>
        public int SetCameraOptions(ref CameraOptions options, DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            GenericPkt genericPkt = new GenericPkt();
            byte layout = 0;
            ushort length = 0;

            VersionToLayoutLength(PRO_PKT_TYPE_CAMERA_DEVICE_OPTIONS, GetDeviceVersion(device), ref layout, ref length);

            if (layout == 0)
            {
                CameraOptions getOptions = new CameraOptions();

                getOptions = GetCameraOptions(device);

                if (getOptions == null)
                    return 0;

                layout = getOptions.preamble.layout;
                length = getOptions.preamble.length;
            }

            genericPkt.pktPreamble.destDevice = device;
            genericPkt.pktPreamble.destSerial = GetDeviceSerial(device);
            genericPkt.pktPreamble.pktType = PRO_PKT_TYPE_CAMERA_DEVICE_OPTIONS;
            genericPkt.pktPreamble.blockLength = length;
            options.preamble.layout = layout;
            options.preamble.length = length;
            genericPkt.block = options.ToByteArray();

            if (SendAndConfirmPacket(device, ref genericPkt, PRO_CAM_CMD_READ_OPTIONS_PKT, PRO_PKT_TYPE_CAMERA_DEVICE_OPTIONS) > 0)
                return LogReturn(1, options.ToString());
            else
                return LogReturn(-1, "Failed to set camera options in " + device.ToString());

        }

        public int ZapCameraOptions(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            // The command goes to whichever device is passed, with the handset as the default.
            return SendCommand(device, PRO_CAM_CMD_ZAP_OPTIONS, false, 0, 0, 0, false, true);

        }

        /// <summary>
        /// Unlike the handset and camera getters, this makes no connection check, so a missing
        /// device shows up only as a failed read and a null result.
        /// </summary>
        public PamV3Options GetPAMV3Options(DeviceType device = PRO_MMU_BASE_DEVICE)
        {

            if (GetCommandedPacket(device, PRO_HMB_CMD_READ_DEVICE_OPTIONS_PKT, PRO_PKT_TYPE_MMU_OPTIONS) > 0)
                return new PamV3Options(m_PamV3Options);
            else
            {
                Log(LogLevel.DEBUG, "Failed to receive PAMv3 options from " + device.ToString());
                return null;
            }
        }

        /// <summary>
        /// PAMv2 and PAMv3 options use the same read command and packet type, but this method wraps
        /// m_PamV2Options. For the handset, firmware below MIN_HS_VERSION_MMU_SUPPORT returns null
        /// before any request is made.
        /// </summary>
        public MmuOptions GetPAMV2Options(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {

            if(device == PRO_FC250_HANDSET_DEVICE && handsetInfo.firmwareVersion < MIN_HS_VERSION_MMU_SUPPORT)
            {
                Log(LogLevel.DEBUG, "Handset version does not support PAMv2");
                return null;
            }
            if (GetCommandedPacket(device, PRO_HMB_CMD_READ_DEVICE_OPTIONS_PKT, PRO_PKT_TYPE_MMU_OPTIONS) > 0)
                return new MmuOptions(m_PamV2Options);
            else
            {
                Log(LogLevel.DEBUG, "Failed to receive PAMv2 options from " + device.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when the layout fallback read fails and -1 when either send fails. It returns
        /// 1 only after both the controller write and the sampler write are confirmed.
        /// </summary>
        public int SetPAMV3Options(ref PamV3Options options, DeviceType device = PRO_MMU_BASE_DEVICE)
        {
            GenericPkt genericPkt = new GenericPkt();
            byte layout = 0;
            ushort length = 0;

            VersionToLayoutLength(PRO_PKT_TYPE_MMU_OPTIONS, GetDeviceVersion(device), ref layout, ref length);

            if (layout == 0)
            {
                PamV3Options getOptions = new PamV3Options();

                getOptions = GetPAMV3Options(device);

                if (getOptions == null)
                    return 0;

                layout = getOptions.preamble.layout;
                length = getOptions.preamble.length;
            }

            // This next if statement is for a firmware bug where the service date needs to be non-zero to set 
            // the grace period dates.
            DateTime250 dt = new DateTime250();
            dt.Zeroize();
            // This guard checks the sampler's firmware version against
            // MIN_VER_V3SAMP_SERVICE_GRACE_PROTECT, even though the first write goes to the
            // controller.
            if (pamV3SamplerInfo.firmwareVersion <= MIN_VER_V3SAMP_SERVICE_GRACE_PROTECT && options.gracePeriodServiceDate.isEqual(dt))
            {
                options.gracePeriodServiceDate.second = 1;
            }

            genericPkt.pktPreamble.destDevice = device;
            genericPkt.pktPreamble.destSerial = GetDeviceSerial(device);
            genericPkt.pktPreamble.pktType = PRO_PKT_TYPE_MMU_OPTIONS;
            genericPkt.pktPreamble.blockLength = length;
            options.preamble.layout = layout;
            options.preamble.length = length;
            genericPkt.block = options.ToByteArray();

            if (SendAndConfirmPacket(device, ref genericPkt, PRO_HMB_CMD_READ_DEVICE_OPTIONS_PKT, PRO_PKT_TYPE_MMU_OPTIONS) > 0)
            {
                // The controller now passes options down to the sampler (FW 1.08 +), these options need to match
                // so send from the controller and then the sampler to make sure they match.
                device = PRO_PAMV3_SAMPLER_DEVICE;
                // The same genericPkt is sent again unchanged. Because device was reassigned just
                // before, a failure message here names the sampler, while the outer else still
                // names the original device.
                if (SendAndConfirmPacket(device, ref genericPkt, PRO_HMB_CMD_READ_DEVICE_OPTIONS_PKT, PRO_PKT_TYPE_MMU_OPTIONS) > 0)
                    return LogReturn(1, options.ToString());
                else 
                    return LogReturn(-1, "Failed to set PAMv3 options in " + device.ToString());
            }
            else
                return LogReturn(-1, "Failed to set PAMv3 options in " + device.ToString());

        }

        /// <summary>
        /// The firmware check comes before the version lookup, so an unsupported handset returns -3
        /// without any traffic. The remaining steps and codes match the other option setters: 0
        /// when the fallback read fails, -1 on a failed write and 1 on success.
        /// </summary>
        public int SetPAMV2Options(ref MmuOptions options, DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            GenericPkt genericPkt = new GenericPkt();
            byte layout = 0;
            ushort length = 0;

            if (device == PRO_FC250_HANDSET_DEVICE && handsetInfo.firmwareVersion < MIN_HS_VERSION_MMU_SUPPORT)
                return LogReturn(-3, "Handset version does not support PAMv2");

            VersionToLayoutLength(PRO_PKT_TYPE_MMU_OPTIONS, GetDeviceVersion(device), ref layout, ref length);

            // Default to latest by getting options and accessing that layout and length
            if (layout == 0)
            {
                MmuOptions getOptions = new MmuOptions();

                getOptions = GetPAMV2Options(device);

                if (getOptions == null)
                    return 0;

                layout = getOptions.preamble.layout;
                length = getOptions.preamble.length;
            }
            
            genericPkt.pktPreamble.destDevice = device;
            genericPkt.pktPreamble.destSerial = GetDeviceSerial(device);
            genericPkt.pktPreamble.pktType = PRO_PKT_TYPE_MMU_OPTIONS;
            genericPkt.pktPreamble.blockLength = length;
            options.preamble.layout = layout;
            options.preamble.length = length;
            genericPkt.block = options.ToByteArray();

            if (SendAndConfirmPacket(device, ref genericPkt, PRO_HMB_CMD_READ_DEVICE_OPTIONS_PKT, PRO_PKT_TYPE_MMU_OPTIONS) > 0)
                return LogReturn(1, options.ToString());
            else 
                return LogReturn(-1, "Failed to set MMU options in " + device.ToString());

        }
        public int ZapMmuOptions(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            // Sends PRO_CAM_CMD_ZAP_OPTIONS to the given device, which is the same command
            // ZapCameraOptions sends.
            return SendCommand(device, PRO_CAM_CMD_ZAP_OPTIONS, false, 0, 0, 0, false, true);

        }


        public string GetFlexField(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            // Devices for which IsIsaDevice is true are asked through the generic
            // PRO_VMS_CMD_REQ_PKT request, with the flex-field packet type passed as its argument.
            // Every other device gets the dedicated flex-field read command.
            if (IsIsaDevice(device))
            {
                if (GetCommandedPacket(device, PRO_VMS_CMD_REQ_PKT, PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD, (ushort)PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD) <= 0)
                    return null;
            }
            else if (GetCommandedPacket(device, PRO_CMD_READ_SOFTWARE_FLEX_FIELD, PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD) <= 0)
                return null;

            // These packets are chunked into blocks. The last packet has: lastPacket = 1
            while (m_FlexField.lastPacket == 0)
            {
                // The loop ends only when a received chunk leaves m_FlexField.lastPacket set to 1.
                // Each wait allows 500 ms, and a single timeout discards what has arrived and
                // returns null.
                if (!WaitForRxPacket(PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD, device, 500))
                {
                    Log(LogLevel.DEBUG, "Failed to receive entire flex field");
                    return null;
                }
            }
            

            // GetFullString builds the returned text from the chunks held in m_FlexField.
            return m_FlexField.GetFullString();
        }

        /// <summary>
        /// Returns -4 when the text is too large, -1 when the first packet is not transmitted, -2
        /// or -3 for a missing ack on the first or a later packet, and 1 otherwise. An empty string
        /// sends no data packets, but the last-packet acknowledge command is still sent and the
        /// result is 1.
        /// </summary>
        public int SetFlexField(ref string flexString, DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            GenericPkt genericPkt = new GenericPkt();
            FlexField flexField = new FlexField();

            // Fill in the packet preamble.
            genericPkt.pktPreamble.destDevice = device;
            genericPkt.pktPreamble.destSerial = GetDeviceSerial(device);
            genericPkt.pktPreamble.pktType = PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD;
            // The block length is fixed by FlexField, so every packet carries a full payload array
            // even when fewer data bytes are used.
            genericPkt.pktPreamble.blockLength = flexField.BlockLength();

            // This command doesn't use the standard sendandconfirm packet, because flex fields are sent in mulitple packets.
            // The amount of data sent is the length of the flex field string.

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(flexString);
            // The limit applies to UTF-8 bytes, not characters. A 1000-character string with
            // multi-byte characters can therefore exceed the 1000-byte limit for these devices.
            int dataSize = bytes.Length;
            int maxSize = 4000;
            if (IsIsaDevice(device))
                maxSize = 1000;

            if (dataSize > maxSize)
            {
                return LogReturn(-4, $"Failed to set Flex Field: Byte count {dataSize} is greater than {maxSize}");
            }


            // This is the number of 8-bit data that can be sent in the packet.
            int payloadSize = flexField.flexField.Length;  

            // blockNum is a byte and is post-incremented, so the first packet carries 0, the next
            // 1, and so on. For example, with a 200-byte payload and 450 data bytes, offsets 0,
            // 200 and 400 send 200, 200 and 50 bytes as blocks 0, 1 and 2, and only block 2 has
            // lastPacket set to 1.
            byte blockNum = 0;
            // Loop until we've sent all the data.
            for (int offset = 0; offset < dataSize; offset += payloadSize)
            {
                // Calculate the number of bytes to send in this packet.
                int bytesToSend = Math.Min(payloadSize, dataSize - offset);

                // Set the 'lastPacket' flag.
                if (offset + bytesToSend < dataSize)
                {
                    // This is not the last packet.
                    flexField.lastPacket = 0;
                    // expectMorePackets in the preamble mirrors lastPacket in the block. Both
                    // change together, so the receiver sees the same end marker at both levels.
                    genericPkt.pktPreamble.expectMorePackets = 1;
                }
                else
                {
                    // This is the last packet.
                    flexField.lastPacket = 1;
                    genericPkt.pktPreamble.expectMorePackets = 0;
                }

                // Assign block number
                flexField.blockNum = blockNum++;

                // Prepare the payload for sending.
                Array.Clear(flexField.flexField, 0, flexField.flexField.Length);
                // The payload array is cleared before copying, so a short final chunk is padded
                // with zeros rather than leftover bytes from the previous chunk.
                Array.Copy(bytes, offset, flexField.flexField, 0, bytesToSend);
                genericPkt.block = flexField.ToByteArray();

                // Only block 0 waits up to 2000 ms for transmission before waiting for its ack.
                // Later blocks are sent with true as the second argument and go straight to the
                // ack wait.
                if (flexField.blockNum == 0)
                {
                    // This is either the first packet or the only packet in the flex field.
                    SendPacket(ref genericPkt, false);

                    if (!WaitForTxPacket(2000))
                        return LogReturn(-1, $"Failed to transmit flex packet to {device}");

                    // Only PRO_VMSM_DEVICE skips the 900 ms ack wait, so every other target,
                    // including other devices for which IsIsaDevice is true, must ack each packet
                    // or the send aborts.
                    if (device != PRO_VMSM_DEVICE) // The ISA has not ack
                        if (!WaitForRxPacket(PRO_PKT_TYPE_COMMAND, device, 900))
                            return LogReturn(-2, $"Failed to receive ack sending flex packet to {device}");
                }
                else
                {
                    // A failure here returns -3, which lets the caller tell a later-packet ack
                    // failure from a first-packet one (-2).
                    SendPacket(ref genericPkt, true);

                    // Wait for the acknowledgment for each packet sent.
                    if (device != PRO_VMSM_DEVICE) // The ISA has not ack
                        if (!WaitForRxPacket(PRO_PKT_TYPE_COMMAND, device, 900))
                            return LogReturn(-3, $"Failed to receive ack sending flex packet to {device}");
                }
            }

            // The handset gets its own last-packet acknowledge command, and every other device
            // gets the camera variant. Its return value is ignored, so success is reported even if
            // this command fails.
            if (device == PRO_FC250_HANDSET_DEVICE)
                SendCommand(device, PRO_CMD_HS_ACK_LAST_PACKET, true, 0, 0, 0, false, true);
            else
                SendCommand(device, PRO_CAM_CMD_ACK_LAST_PACKET, true, 0, 0, 0, false, true);

            // All packets were sent successfully.
            return LogReturn(1, $"{genericPkt.pktPreamble.pktType} set and verified to {genericPkt.pktPreamble.destDevice}: {genericPkt.pktPreamble.destSerial}{Environment.NewLine}{flexString}");
        }

        /// <summary>
        /// The result is passed straight through from SendCommand, and no read-back confirms the
        /// zap.
        /// </summary>
        public int ZapFlexField(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            return SendCommand(device, PRO_CMD_ZAP_SOFTWARE_FLEX_FIELD, false, 0, 0, 0, false, true);

        }
        /// <summary>
        /// The read command depends on the device. Handset and sampler use PRO_CMD_READ_DATES_PKT,
        /// the relay uses its own command, and the camera and MMU base share the HMB command. Every
        /// other device returns null without sending anything.
        /// </summary>
        public Dates GetDates(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            Commands rdCmd = PRO_CMD_NOP;

            if (device == PRO_FC250_HANDSET_DEVICE || device == PRO_PAMV3_SAMPLER_DEVICE)
                rdCmd = PRO_CMD_READ_DATES_PKT;
            else if(device == PRO_FC250_RELAY_DEVICE)
                rdCmd = PRO_REL_CMD_READ_DATES_PKT;
            else if(device == PRO_FC250_CAMERA_DEVICE || device == PRO_MMU_BASE_DEVICE)
                rdCmd = PRO_HMB_CMD_READ_DATES_PKT;
            else
            {
                Log(LogLevel.DEBUG, "GetDates unsupported device");
                return null;
            }

            if (GetCommandedPacket(device, rdCmd, PRO_PKT_TYPE_DATES) > 0)
            {
                // The log prints the shared m_Dates buffer, and a new Dates built from it is what
                // gets returned.
                Log(LogLevel.DETAILED, "Recieved : " + Environment.NewLine + m_Dates.ToString());
                return new Dates(m_Dates);
            }
            else
            {
                Log(LogLevel.DEBUG, "GetDates failed to read");
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when the fallback read fails, -1 when the packet is not transmitted within
        /// 2000 ms, -2 when the read-back fails, -3 when the read-back matches none of the allowed
        /// times, and 1 on a match.
        /// </summary>
        public int SetDates(ref Dates dates, DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            GenericPkt genericPkt = new GenericPkt();
            byte layout = 0;
            ushort length = 0;

            VersionToLayoutLength(PRO_PKT_TYPE_DATES, GetDeviceVersion(device), ref layout, ref length);

            if (layout == 0)
            {
                Dates getDates = new Dates();

                getDates = GetDates(device);

                if (getDates == null)
                    return 0;

                layout = getDates.preamble.layout;
                length = getDates.preamble.length;
            }

            genericPkt.pktPreamble.pktType = PRO_PKT_TYPE_DATES;
            genericPkt.pktPreamble.destDevice = device;
            genericPkt.pktPreamble.destSerial = GetDeviceSerial(device);
            genericPkt.pktPreamble.blockLength = length;
            dates.preamble.layout = layout;
            dates.preamble.length = length;
            genericPkt.block = dates.ToByteArray();
            // The dates command does not behave like normal SendAndConfirm, only way to tell if it updated is doing a read
            SendPacket(ref genericPkt);
            Log(LogLevel.DETAILED, "Sent: " + Environment.NewLine + dates.ToString()) ;

            if(!WaitForTxPacket(2000))
                return LogReturn(-1, "SetDates failed to send packet to " + device.ToString());

            // The read-back reuses GetDates, so it goes through the same per-device read command
            // and shared m_Dates buffer as any other read.
            Dates getTimeAfterSend = GetDates(device);

            if (getTimeAfterSend == null)
                return LogReturn(-2, "SetDates failed to get packet from " + device.ToString());

            // Giving a range of 0 to 5 seconds from the sent time to check
            DateTime sentDateTime = dates.currentDate.ToSystemDateTime();
            for (int i = 0; i <= 5; i++)
            {
                // currentDate is shifted only for the comparison and set back to the sent time on
                // the next line, before any return. The caller's ref object therefore ends with
                // its original current time, whether the check matches or not.
                dates.currentDate = dates.currentDate.FromSystemDateTime(sentDateTime.AddSeconds(i));
                // The read-back is compared with the whole sent Dates object, not just its current
                // time.
                bool matched = getTimeAfterSend.Equals(ref dates);
                dates.currentDate = dates.currentDate.FromSystemDateTime(sentDateTime);
                if (matched)
                {
                    return LogReturn(1, dates.ToString());
                }
            }
            return LogReturn(-3, "SetDates failed to verify write to " + device.ToString());

        }

        /// <summary>
        /// Only the handset, the sampler and the relay have a zap command here. Camera and MMU
        /// devices, and any other type, return 0 without sending anything.
        /// </summary>
        public int ZapDates(DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            Commands cmd;

            if (device == PRO_FC250_HANDSET_DEVICE || device == PRO_PAMV3_SAMPLER_DEVICE)
                cmd = PRO_CMD_ZAP_DATES_PKT;
            else if (device == PRO_FC250_RELAY_DEVICE)
                cmd = PRO_REL_CMD_ZAP_DATES_PKT;
            else
                return 0;

            return SendCommand(device, cmd, false, 0, 0, 0, false, true);
        }

        /// <summary>
        /// This is a read-modify-write. The current dates are read, only the service date is
        /// replaced, and the whole block is written back through SetDates, so the other fields keep
        /// the values the device reported. It returns 0 when the first read fails, and otherwise
        /// passes on SetDates' code.
        /// </summary>
        public int SetServiceDate(DateTime serviceDate, DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            Dates curDates = GetDates(device);

            if (curDates == null)
                return 0;

            curDates.serviceDate = curDates.serviceDate.FromSystemDateTime(serviceDate);

            // transferDates is set only for the handset. Other devices send back the value they
            // reported.
            if (device == PRO_FC250_HANDSET_DEVICE) 
                curDates.transferDates = true;

            return SetDates(ref curDates, device);
            
        }

        /// <summary>
        /// It works the same way as SetServiceDate but replaces the current date. SetDates then
        /// accepts a read-back up to 5 seconds after currentTime, so passing a time far from the
        /// device's real clock still verifies, because the device is being set to that time.
        /// </summary>
        public int SetCurrentTime(DateTime currentTime, DeviceType device = PRO_FC250_HANDSET_DEVICE)
        {
            Dates curDates = GetDates(device);

            if (curDates == null)
                return 0;

            curDates.currentDate = curDates.currentDate.FromSystemDateTime(currentTime);

            if (device == PRO_FC250_HANDSET_DEVICE) 
                curDates.transferDates = true;

            return SetDates(ref curDates, device);

        }

        public Engineering GetHandsetEngineering()
        {
            DeviceType device = PRO_FC250_HANDSET_DEVICE;

            // A connected PAMv3 sampler takes priority over the handset. The request still uses
            // the handset engineering read command and packet type.
            if (pamV3SamplerInfo.isConnected)
            {
                device = PRO_PAMV3_SAMPLER_DEVICE;
            }

            if (GetCommandedPacket(device, PRO_CMD_READ_HANDSET_ENGINEERING_PKT, PRO_PKT_TYPE_HANDSET_ENGINEERING) > 0)
                return new Engineering(m_Engineering);
            else
            {
                Log(LogLevel.DEBUG, "Failed to receive engineering data");
                return null;
            }
        }

        /// <summary>
        /// Returns 0 when the current settings cannot be read and -1 when the write is not
        /// confirmed. Like the getter, it targets the sampler whenever one is connected, and in
        /// that case it uses the sampler's firmware version.
        /// </summary>
        public int SetHandsetEngineering(ref Engineering engineering, bool overrideSolenoidSetting = false)
        {
            Engineering getEng = new Engineering();
            DeviceType device = PRO_FC250_HANDSET_DEVICE;
            GenericPkt genericPkt = new GenericPkt();
            byte layout = 0;
            ushort length = 0;
            int firmwareVersion = handsetInfo.firmwareVersion;

            if (pamV3SamplerInfo.isConnected)
            {
                device = PRO_PAMV3_SAMPLER_DEVICE;
                firmwareVersion = pamV3SamplerInfo.firmwareVersion;
            }

            // The current settings are read first. Their layout and length are reused for the
            // write, and their reverseSolenoid and engineeringSettingVersion fields are copied
            // into the outgoing object below.
            if (layout == 0)
            {
                getEng = GetHandsetEngineering();

                if (getEng == null)
                {
                    Log(LogLevel.DEBUG, "SetHandsetEngineering: Failed to read engineering settings for layout/length.");
                    return 0;
                }

                layout = getEng.preamble.layout;
                length = getEng.preamble.length;
            }

            // On firmware version 1050 or later, a caller value of exactly humMinTone 3 with
            // humMaxTone 15 is rewritten to 15 and 50. Any other pair, or older firmware, is sent
            // as given.
            if(firmwareVersion >= 1050 && engineering.humMinTone == 3 && engineering.humMaxTone == 15)
            {
                engineering.humMinTone = 15;
                engineering.humMaxTone = 50;
            }

            // Option for the CLI tool to override the default "get solenoid setting->set solenoid setting" behavior
            if (!overrideSolenoidSetting)
                engineering.reverseSolenoid = getEng.reverseSolenoid;
            // The setting version always comes from the device, so any caller value for it is
            // overwritten. Because engineering is passed by ref, this change and the copied
            // solenoid setting are visible to the caller afterwards.
            engineering.engineeringSettingVersion = getEng.engineeringSettingVersion;

            genericPkt.pktPreamble.destDevice = device;
            genericPkt.pktPreamble.destSerial = GetDeviceSerial(device);
            genericPkt.pktPreamble.pktType = PRO_PKT_TYPE_HANDSET_ENGINEERING;
            genericPkt.pktPreamble.blockLength = length;
            engineering.preamble.layout = layout;
            engineering.preamble.length = length;
            genericPkt.block = engineering.ToByteArray();

            // The confirm step is given the handset engineering read command and packet type, even
            // when the target is the sampler.
            if (SendAndConfirmPacket(device, ref genericPkt, PRO_CMD_READ_HANDSET_ENGINEERING_PKT, PRO_PKT_TYPE_HANDSET_ENGINEERING) > 0)
                return LogReturn(1, engineering.ToString());
            else
                return LogReturn(-1, "Failed to set engineering data");

        }
    }
}
