/*
 * Reads and writes device records over the packet protocol: engineering, service provider, user,
 * calibration, factory serial number, handset options, VMS and ISAM records, plus relay and event
 * commands. Most handset-side calls target the handset but switch to the PAMv3 sampler whenever
 * pamV3SamplerInfo.isConnected is true, so the same call reaches whichever unit is attached. Reads
 * send a read command through GetCommandedPacket and, on a positive result, return an object built
 * from the matching m_ field. Writes fill a GenericPkt preamble (destination, destination serial,
 * type, block length) and block, then call SendAndConfirmPacket with the matching read command.
 * Writes report success as 1 and failure as zero or a negative code through LogReturn.
 */
using System;


using ClientLiteUtils;

namespace L250_DLL
{
    public partial class L250
    {
        /// <summary>
        /// Resets engineering settings to defaults but keeps the unit's reverseSolenoid and
        /// L250_manufacturingConfig, then applies the caller's tuning values. The order matters:
        /// read the current settings, zap, re-read the defaults, restore the two kept fields, copy
        /// the caller's fields, and write. Returns -1 if the first read fails, -2 if the re-read or
        /// the final write fails, and 1 on success. engOpts is only read.
        /// </summary>
        public int SetDefaultEngineering(ref Protocol.Engineering engOpts)
        {
            // This first read exists only to capture the two settings that must survive the reset.
            Protocol.Engineering existingOpts = GetHandsetEngineering();
            if (existingOpts is null)
                return LogReturn(-1, "SetDefaultEngineering: Failed to read engineering settings solenoid direction");

            // Copied into locals before the zap, because the re-read below replaces existingOpts
            // with a fresh object.
            bool existingSolenoidSetting = existingOpts.reverseSolenoid;
            Protocol.Engineering.ManufacturingConfig existingManufConfigSetting = existingOpts.L250_manufacturingConfig;

            // This will make it so the next instantiation of read engineering will build the struct from defaults in code.
            ZapEngineering();
            // Gives the zap command up to 2000 ms to leave before the re-read, so the read sees
            // the zapped state.
            WaitForTxPacket(2000);
            existingOpts = null;
            existingOpts = GetHandsetEngineering();
            if (existingOpts is null)
                return LogReturn(-2, "SetDefaultEngineering: Failed to read the defaults.");

            // put back the solenoid and manufacturing settings
            existingOpts.L250_manufacturingConfig = existingManufConfigSetting;
            existingOpts.reverseSolenoid = existingSolenoidSetting;

            // Apply user chosen values
            existingOpts.humMaxTone = engOpts.humMaxTone;
            existingOpts.nominalBreathTemp = engOpts.nominalBreathTemp;
            existingOpts.lowBreathTempWindow = engOpts.lowBreathTempWindow;
            existingOpts.medBreathTempWindow = engOpts.medBreathTempWindow;
            existingOpts.highBreathTempWindow = engOpts.highBreathTempWindow;
            existingOpts.belowNomLowBreathTempDelta = engOpts.belowNomLowBreathTempDelta;
            existingOpts.belowNomMedBreathTempDelta = engOpts.belowNomMedBreathTempDelta;
            existingOpts.belowNomHighBreathTempDelta = engOpts.belowNomHighBreathTempDelta;
            existingOpts.aboveNomLowBreathTempDelta = engOpts.aboveNomLowBreathTempDelta;
            existingOpts.aboveNomMedBreathTempDelta = engOpts.aboveNomMedBreathTempDelta;
            existingOpts.aboveNomHighBreathTempDelta = engOpts.aboveNomHighBreathTempDelta;
            existingOpts.divergingBreathTempDelta = engOpts.divergingBreathTempDelta;
            existingOpts.minBrac = engOpts.minBrac;
            existingOpts.baselineEmiLimit = engOpts.baselineEmiLimit;
            existingOpts.emiNumSlopeAvg = engOpts.emiNumSlopeAvg;
            existingOpts.emiNumBadCount = engOpts.emiNumBadCount;
            existingOpts.emiMinDeviation = engOpts.emiMinDeviation;
            existingOpts.emiPercentDeviationAllowed = engOpts.emiPercentDeviationAllowed;

            // The second argument is passed as true. A result of zero or below is treated as
            // failure.
            int success = SetHandsetEngineering(ref existingOpts, true);
            if (success <= 0)
                return LogReturn(-2, "SetDefaultEngineering: Failed to write back solenoid direction.");
            return LogReturn(1, "SetDefaultEngineering: defaults set, reverSolenoid maintained");
        }

        /// <summary>
        /// Returns SendCommand's result unchanged. SetDefaultEngineering calls this and does not
        /// check the result.
        /// </summary>
        public int ZapEngineering()
        {
            var destDevice = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDevice = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            return(SendCommand(
                destDevice,
                Protocol.Commands.PRO_CMD_ZAP_HANDSET_ENGINEERING_PKT));
        }

        /// <summary>
        /// Always goes to the relay device, with no sampler switch, since the tone command belongs
        /// to the relay.
        /// </summary>
        public int PlayRelayTone()
        {
            var destDev = Protocol.DeviceType.PRO_FC250_RELAY_DEVICE;

            return (SendCommand(destDev, Protocol.Commands.PRO_REL_CMD_START_SOUND));
        }
        /// <summary>
        /// Returns null after a debug log if the read fails. On success the caller gets a new
        /// object built from m_ServiceProvider, not the field itself.
        /// </summary>
        public Protocol.ServiceProvider GetServiceProvider()
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            if (0 < GetCommandedPacket(
                destDev,
                Protocol.Commands.PRO_CMD_READ_SERVICE_PROVIDER_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_SERVICE_PROVIDER)
                    )
                return new Protocol.ServiceProvider(m_ServiceProvider);
            Log(LogLevel.DEBUG, "Failed to receive service provider info");
            return null;
        }
        /// <summary>
        /// Sends the record to the handset or sampler, then confirms it by reading the
        /// service-provider packet type back. Returns -1 if confirmation fails; on success the log
        /// text is the record's ToString.
        /// </summary>
        public int SetServiceProvider(ref Protocol.ServiceProvider serviceProvider)
        {
            var packet = new Protocol.GenericPkt();
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            packet.pktPreamble.destDevice = destDev;
            packet.pktPreamble.destSerial = GetDeviceSerial(destDev);
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_SERVICE_PROVIDER;
            // blockLength comes from BlockSize while the block comes from ToByteArray, so the two
            // must stay consistent inside ServiceProvider.
            packet.pktPreamble.blockLength = serviceProvider.BlockSize();
            packet.block = serviceProvider.ToByteArray();

            if (0 >= SendAndConfirmPacket(
                destDev,
                ref packet,
                Protocol.Commands.PRO_CMD_READ_SERVICE_PROVIDER_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_SERVICE_PROVIDER)
                    )
                return LogReturn(-1, "Failed to set service provider info");
            return LogReturn(1, serviceProvider.ToString());
        }
        /// <summary>
        /// Returns SendCommand's result unchanged.
        /// </summary>
        public int ZapServiceProvider()
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            return ( SendCommand(destDev, Protocol.Commands.PRO_CMD_ZAP_SERVICE_PROVIDER_PKT));
        }
        /// <summary>
        /// userNum is sent as the read command's parameter to select the record. It defaults to 0.
        /// </summary>
        public Protocol.User GetUserInfo(ushort userNum = 0)
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            if (0 < GetCommandedPacket(
                destDev,
                Protocol.Commands.PRO_CMD_READ_USER_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_USER, userNum))
                return new Protocol.User(m_UserInfo);
            Log(LogLevel.DEBUG, "Failed to receive user info at user number: " + userNum.ToString());
            return null;
        }
        /// <summary>
        /// The confirming read passes user.userKey, cast to ushort, as the same parameter
        /// GetUserInfo uses as userNum. The key therefore selects which record is read back.
        /// </summary>
        public int SetUserInfo(ref Protocol.User user)
        {
            var packet = new Protocol.GenericPkt();
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            packet.pktPreamble.destDevice = destDev;
            packet.pktPreamble.destSerial = GetDeviceSerial(destDev);
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_USER;
            packet.pktPreamble.blockLength = user.BlockSize();
            packet.block = user.ToByteArray();

            if (0 >= SendAndConfirmPacket(
                destDev,
                ref packet,
                Protocol.Commands.PRO_CMD_READ_USER_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_USER,
                (ushort)user.userKey)
                    )
                return LogReturn(-1, "Failed to set user info");
            return LogReturn(1, user.ToString());
        }
        /// <summary>
        /// Fire-and-forget: SendCommand's result is discarded, so the caller cannot tell whether
        /// the zap was sent.
        /// </summary>
        public void ZapUserInfo()
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            SendCommand(destDev, Protocol.Commands.PRO_CMD_ZAP_USER_PKT);
        }
        /// <summary>
        /// Same read pattern as GetServiceProvider: null with a debug log on failure, otherwise a
        /// new object built from m_Calibration.
        /// </summary>
        public Protocol.Calibration GetCalibrationInfo()
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            if (0 < GetCommandedPacket(
                destDev,
                Protocol.Commands.PRO_CMD_READ_CALIBRATION_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_HANDSET_CALIBRATION)
                    )
                return new Protocol.Calibration(m_Calibration);
            Log(LogLevel.DEBUG, "Failed to receive calibration info");
            return null;
        }

        /// <summary>
        /// SendCommand's result is discarded, as in ZapUserInfo.
        /// </summary>
        public void ZapCalibrationInfo()
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            SendCommand(destDev, Protocol.Commands.PRO_CMD_ZAP_CALIBRATION_PKT);
        }

        /// <summary>
        /// Writes a factory packet carrying only a serial number, then proves the write by reading
        /// a fresh status from the device and comparing its serial. Returns 0 for the default
        /// PRO_NULL_DEVICE, -3 for a disconnected cell app, -1 if the packet is not sent, -2 if
        /// verification fails or the device has no branch below, and 1 when the serial matches.
        /// </summary>
        public int SetSerialNumber(UInt32 serialNumber, Protocol.DeviceType device = Protocol.DeviceType.PRO_NULL_DEVICE)
        {
            var packet = new Protocol.GenericPkt();
            var factoryPacket = new Protocol.Factory();
            if (device == Protocol.DeviceType.PRO_NULL_DEVICE)
                return LogReturn(0, "Failed to SetSerialNumber, no device specified");
            // Cell-app connectivity is read from m_HandsetStatus rather than a cell-app info
            // object.
            if (device == Protocol.DeviceType.PRO_CELL_APP_DEVICE && !m_HandsetStatus.cellAppConnected)
                return LogReturn(-3, "Failed to SetSerialNumber, Cell App not connected");
            factoryPacket.serialNumber = serialNumber;
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_FACTORY;
            packet.pktPreamble.destDevice = device;
            // destSerial is looked up before the change, so the packet is addressed to the device
            // under its current serial.
            packet.pktPreamble.destSerial = GetDeviceSerial(device);
            packet.pktPreamble.blockLength = factoryPacket.BlockSize();
            packet.block = factoryPacket.ToByteArray();

            SendPacket(ref packet);

            // ISA devices, as judged by IsIsaDevice, get 10000 ms to send instead of 2000.
            int wait = 2000;
            if (IsIsaDevice(device))
                wait = 10000;
            if (!WaitForTxPacket(wait))
                return LogReturn(-1, "Failed to send factory packet to " + device.ToString());

            int success = -2;
            if (device == Protocol.DeviceType.PRO_FC250_RELAY_DEVICE)
            {
                // Each branch forces a new status read with an 1800 ms wait, then compares the
                // serial in that device's info object. A null status leaves success at -2.
                if (GetRelayStatus(true, 1800) != null && relayInfo.serial == serialNumber)
                    success = 1;
            }
            else if (device == Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE)
            {
                if (GetHandsetStatus(true, 1800) != null && handsetInfo.serial == serialNumber)
                    success = 1;
            }
            else if (device == Protocol.DeviceType.PRO_FC250_CAMERA_DEVICE)
            {
                if (GetCameraStatus(true, 1800) != null && cameraInfo.serial == serialNumber)
                    success = 1;
            }
            else if (device == Protocol.DeviceType.PRO_MMU_BASE_DEVICE)
            {
                if (GetPamv3ControllerStatus(true, 1800) != null && pamV3ControllerInfo.serial == serialNumber)
                    success = 1;
            }
            else if (device == Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE)
            {
                if (GetPamv3SamplerStatus(true, 1800) != null && pamV3SamplerInfo.serial == serialNumber)
                    success = 1;
            }
            else if (device == Protocol.DeviceType.PRO_CELL_APP_DEVICE)
            {
                // Up to three attempts of 5000 ms each. With tries = 3, a mismatch decrements to 2
                // and then 1 and loops; the third mismatch reaches 0 and stops. The loop ends
                // early as soon as cellAppInfo.serial matches.
                int tries = 3;
                do
                {
                    if (GetCellAppStatus(true, 5000) != null && cellAppInfo.serial == serialNumber)
                        success = 1;
                }
                while (cellAppInfo.serial != serialNumber && (--tries > 0));
            }
            else if (device == Protocol.DeviceType.PRO_VMSM_DEVICE)
            {
                // VmsGetStatus and IsamGetStatus use their default forceNew = true, so these
                // branches also read a fresh status.
                if (VmsGetStatus() != null && vmsInfo.serial == serialNumber)
                    success = 1;
            }
            else if (device == Protocol.DeviceType.PRO_ISAM_DEVICE)
            {
                if (IsamGetStatus() != null && isamInfo.serial == serialNumber)
                    success = 1;
            }
            if (success > 0)
                return LogReturn(success, "Verified " + serialNumber.ToString() + " written to  " + device.ToString());
            return LogReturn(success, "Failed to verify serial number " + serialNumber.ToString() + " in " + device.ToString());
        }

        /// <summary>
        /// Sets the clearCameraLog flag in the handset options by reading the options, setting one
        /// flag and writing them back. Returns -4 when m_continueMaster is false, -5 for excluded
        /// firmware, 0 if the options cannot be read, -1 if the write is not confirmed, and 1 on
        /// success.
        /// </summary>
        public int HandsetOnlyClearCameraLog()
        {
            var destDevice = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            Protocol.GenericPkt packet = new Protocol.GenericPkt();
            Protocol.HandsetOptions ho = new Protocol.HandsetOptions();
            if (pamV3SamplerInfo.isConnected)
                destDevice = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            if (!m_continueMaster)
                return LogReturn(-4, "Cannot set clearCameraLog in a non handset only service");
            // The firmware is taken from handsetInfo even when the packet goes to the sampler. For
            // example, 1073 and 1080 are refused, while 1074 and 1081 pass.
            if (handsetInfo.firmwareVersion < 1074 || handsetInfo.firmwareVersion == 1080)
                return LogReturn(-5, "Cannot set clearCameraLog in firmware version " + handsetInfo.firmwareVersion.ToString());
            // Reading first keeps every other option unchanged. Only clearCameraLog is altered
            // before the write.
            ho = GetHandsetOptions();
            if (ho == null)
                return 0;
            ho.clearCameraLog = true;
            packet.pktPreamble.destDevice = destDevice;
            packet.pktPreamble.destSerial = GetDeviceSerial(destDevice);
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_HANDSET_OPTIONS;
            // The block length here comes from the options preamble rather than a BlockSize call.
            packet.pktPreamble.blockLength = ho.preamble.length;
            packet.block = ho.ToByteArray();
            if (0 >= SendAndConfirmPacket(destDevice, ref packet, Protocol.Commands.PRO_CMD_READ_HANDSET_OPTIONS_PKT,
                        Protocol.PacketType.PRO_PKT_TYPE_HANDSET_OPTIONS))
                return LogReturn(-1, "Failed to Set clearCameraLog");
            return LogReturn(1, "Set clearCameraLog successfully");
        }
        /// <summary>
        /// Unlike most getters in this file, this returns the m_FcAnalysis field itself, so the
        /// caller shares the object with this class.
        /// </summary>
        public Protocol.FcAnalysis GetFcAnalysisInfo()
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            if (0 < GetCommandedPacket(
                destDev,
                Protocol.Commands.PRO_CMD_READ_FC_ANALYSIS_PACKET,
                Protocol.PacketType.PRO_PKT_TYPE_FC_ANALYSIS))
                return m_FcAnalysis;
            Log(LogLevel.DEBUG, "Failed to receive fuel cell analysis info");
            return null;
        }
        /// <summary>
        /// Also returns the m_Blow field itself rather than a new object.
        /// </summary>
        public Protocol.Blow GetBlowInfo()
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE;
            if (pamV3SamplerInfo.isConnected)
                destDev = Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE;
            if (0 < GetCommandedPacket(
                destDev,
                Protocol.Commands.PRO_CMD_READ_BLOW_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_BLOW
                ))
                return m_Blow;
            Log(LogLevel.DEBUG, "Failed to receive blow info");
            return null;
        }
        /// <summary>
        /// Broadcasts a hello to the VMS module without waiting for a reply. Unlike the other
        /// builders here, it sets stx and magicNumber in the preamble directly, and it uses
        /// destSerial 0 instead of GetDeviceSerial.
        /// </summary>
        public void VmsSendHello()
        {
            Protocol.VmsHello hello = new Protocol.VmsHello();
            Protocol.GenericPkt packet = new Protocol.GenericPkt();
            packet.pktPreamble.stx = 2;
            packet.pktPreamble.magicNumber = 50707;
            packet.pktPreamble.destDevice = Protocol.DeviceType.PRO_VMSM_DEVICE;
            packet.pktPreamble.destSerial = 0;
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_VMS_HELLO;
            packet.pktPreamble.blockLength = hello.preamble.length;
            // The hello identifies the sender with the PLUS_SW device id.
            hello.deviceId = Protocol.VmsDeviceId.PLUS_SW;
            packet.block = hello.ToByteArray();
            SendPacket(ref packet, true);
        }
        /// <summary>
        /// With forceNew, requests a hello first. If that request fails, or forceNew is false, it
        /// falls back to asking m_pktMonitor whether a hello packet has already arrived. Returns
        /// null, without logging, when neither gives one. waitTime is not used by this body.
        /// </summary>
        public Protocol.VmsHello VmsGetHello(bool forceNew = false, int waitTime = 2000)
        {
            if (forceNew)
            {
                // VMS reads all use the generic PRO_VMS_CMD_REQ_PKT command, with the wanted
                // packet type passed as the parameter to select the reply.
                if (0 < GetCommandedPacket(
                    Protocol.DeviceType.PRO_VMSM_DEVICE,
                    Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                    Protocol.PacketType.PRO_PKT_TYPE_VMS_HELLO,
                    (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_HELLO))
                {
                    return new Protocol.VmsHello(m_VmsHello);
                }
            }
            if (m_pktMonitor.DesiredPacketRecieved(Protocol.PacketType.PRO_PKT_TYPE_VMS_HELLO))
            {
                return new Protocol.VmsHello(m_VmsHello);
            }
            return null;

        }
        /// <summary>
        /// Uses the same VMS request pattern: null with a debug log on failure, otherwise a new
        /// object built from m_VmsCalibrationStatus.
        /// </summary>
        public Protocol.VmsCalibrationStatus VmsGetCalibrationStatus()
        {
            if (0 < GetCommandedPacket(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_CALIBRATION_STATUS,
                (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_CALIBRATION_STATUS))
                return new Protocol.VmsCalibrationStatus(m_VmsCalibrationStatus);
            Log(LogLevel.DEBUG, "Failed to receive VMS Cal Status");
            return null;
        }

        public Protocol.VmsConfiguration VmsGetConfiguration()
        {
            if (0 < GetCommandedPacket(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_CONFIG,
                (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_CONFIG))
                return new Protocol.VmsConfiguration(m_VmsConfiguration);
            Log(LogLevel.DEBUG, "Failed to receive VMS Configuration");
            return null;
        }
        /// <summary>
        /// Writes the VMS configuration and confirms it through a VMS request for the config packet
        /// type. Here the type is cast to uint rather than ushort. Returns -1 on failure and 1 on
        /// success.
        /// </summary>
        public int VmsSetConfiguration(ref Protocol.VmsConfiguration vmsConfig)
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_VMSM_DEVICE;
            var packet = new Protocol.GenericPkt();
            packet.pktPreamble.destDevice = destDev;
            packet.pktPreamble.destSerial = GetDeviceSerial(destDev);
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_VMS_CONFIG;
            packet.pktPreamble.blockLength = vmsConfig.preamble.length;
            packet.block = vmsConfig.ToByteArray();
            if (0 >= SendAndConfirmPacket(
                destDev,
                ref packet,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_CONFIG,
                (uint)Protocol.PacketType.PRO_PKT_TYPE_VMS_CONFIG)
                    )
                return LogReturn(-1, "Failed to set VMS Config");
            return LogReturn(1, vmsConfig.ToString());
        }

        /// <summary>
        /// Reads unit info with the generic VMS request and returns a new object built from
        /// m_VmsUnitInfo, or null with a debug log.
        /// </summary>
        public Protocol.VmsUnitInfo VmsGetUnitInfo()
        {
            if (0 < GetCommandedPacket(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_UNIT_INFO,
                (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_UNIT_INFO))
                return new Protocol.VmsUnitInfo(m_VmsUnitInfo);
            Log(LogLevel.DEBUG, "Failed to receive VMS Unit Info");
            return null;
        }
        /// <summary>
        /// Behaves like VmsGetHello(true) without the fallback to an earlier hello: a failed
        /// request returns null at once.
        /// </summary>
        public Protocol.VmsHello VmsRequestHello()
        {
            if (0 < GetCommandedPacket(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_HELLO,
                (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_HELLO))
                return new Protocol.VmsHello(m_VmsHello);
            Log(LogLevel.DEBUG, "Failed to receive VMS Unit Info");
            return null;
        }

        /// <summary>
        /// Reads the override limits with the generic VMS request. Returns a new object built from
        /// m_VmsOverrideLimits, or null with a debug log.
        /// </summary>
        public Protocol.VmsOverrideLimits VmsGetOverrideLimits()
        {
            if (0 < GetCommandedPacket(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_OVERRIDE_LIMITS,
                (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_OVERRIDE_LIMITS))
                return new Protocol.VmsOverrideLimits(m_VmsOverrideLimits);
            Log(LogLevel.DEBUG, "Failed to receive VMS Unit Info");
            return null;
        }
        /// <summary>
        /// Same write-and-confirm pattern as VmsSetConfiguration. The block is assigned before the
        /// preamble, which does not matter because the fields are set independently before sending.
        /// </summary>
        public int VmsSetOverrideLimits(ref Protocol.VmsOverrideLimits vmsOverrideLimits)
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_VMSM_DEVICE;
            var packet = new Protocol.GenericPkt();
            packet.block = vmsOverrideLimits.ToByteArray();
            packet.pktPreamble.destDevice = destDev;
            packet.pktPreamble.destSerial = GetDeviceSerial(destDev);
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_VMS_OVERRIDE_LIMITS;
            packet.pktPreamble.blockLength = vmsOverrideLimits.preamble.length;
            if (0 >= SendAndConfirmPacket(
                destDev,
                ref packet,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_OVERRIDE_LIMITS,
                (uint)Protocol.PacketType.PRO_PKT_TYPE_VMS_OVERRIDE_LIMITS)
                    )
                return LogReturn(-1, "Failed to set VMS Override Limits");
            return LogReturn(1, vmsOverrideLimits.ToString());
        }
        /// <summary>
        /// With forceNew (the default), a failed request returns null even if an older m_VmsStatus
        /// exists. Only forceNew = false returns the stored status, and that path returns null when
        /// nothing has been stored yet.
        /// </summary>
        public Protocol.VmsStatus VmsGetStatus(bool forceNew = true)
        {
            if (forceNew)
            {
                if (0 < GetCommandedPacket(
                    Protocol.DeviceType.PRO_VMSM_DEVICE,
                    Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                    Protocol.PacketType.PRO_PKT_TYPE_VMS_STATUS,
                    (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_STATUS))
                {
                    return new Protocol.VmsStatus(m_VmsStatus);
                }
            }
            else if (m_VmsStatus != null)
            {
                return new Protocol.VmsStatus(m_VmsStatus);
            }
            Log(LogLevel.DEBUG, "Failed to receive VMS Status");
            return null;
        }

        /// <summary>
        /// The step enum is sent as the command's uint parameter. Returns 1 if SendCommand is
        /// positive, else 0.
        /// </summary>
        public int VmsSetCalibrationStep(Protocol.VmsCalibrationStep calStep)
        {
            if (0 < SendCommand(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_CALIBRATION,
                true, (uint)calStep))
            {
                return LogReturn(1, "Calibration Step sent to VMSM. Step: " + calStep.ToString());
            }
            return LogReturn(0, "Failed to Send Calibration Step to VMSM. Step: " + calStep.ToString());
        }

        /// <summary>
        /// Passes both values through as command parameters. The log prints each as eight hex
        /// digits, so 26 appears as 0x0000001A.
        /// </summary>
        public int VmsCalibrationVerification(UInt32 commandCode, UInt32 param)
        {
            if (0 < SendCommand(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_CALIBRATION,
                true, commandCode, param))
            {
                return LogReturn(1, "Calibration Verification sent to VMSM. commandCode: 0x" + commandCode.ToString("X8")
                        + "param: 0x" + param.ToString("X8"));
            }
            return LogReturn(0, "Failed to Send Calibration Verification to VMSM. commandCode: 0x" + commandCode.ToString("X8")
                        + "param: 0x" + param.ToString("X8"));
        }

        /// <summary>
        /// Sends the install command with the enum as its first parameter and activate as its
        /// second. Returns 1 if SendCommand is positive, else 0.
        /// </summary>
        public int VmsInstall(Protocol.VmsInstallCommand commandCode, UInt32 activate)
        {
            if (0 < SendCommand(
                Protocol.DeviceType.PRO_VMSM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_INSTALL,
                true, (uint)commandCode, activate))
            {
                return LogReturn(1, "Calibration Verification sent to VMSM. commandCode: " + commandCode.ToString() +
                        "activate: " + activate.ToString());
            }
            return LogReturn(0, "Failed to Send Calibration Verification to VMSM. commandCode: " + commandCode.ToString() +
                        "activate: " + activate.ToString());
        }

        /// <summary>
        /// Same cache rule as VmsGetStatus: forceNew reads fresh with no fallback, otherwise
        /// m_IsamStatus is used if set. ISAM requests go to the ISAM device but use the VMS request
        /// command and VMS_ISAM packet types.
        /// </summary>
        public Protocol.IsamStatus IsamGetStatus(bool forceNew = true)
        {
            if (forceNew)
            {
                if (0 < GetCommandedPacket(
                    Protocol.DeviceType.PRO_ISAM_DEVICE,
                    Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                    Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_STATUS,
                    (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_STATUS))
                {
                    return new Protocol.IsamStatus(m_IsamStatus);
                }
            }
            else if (m_IsamStatus != null)
            {
                return new Protocol.IsamStatus(m_IsamStatus);
            }
            Log(LogLevel.DEBUG, "Failed to receive ISAM Status");
            return null;
        }
        /// <summary>
        /// Reads the ISAM configuration with the generic VMS request and returns a new object built
        /// from m_IsamConfig, or null with a debug log.
        /// </summary>
        public Protocol.IsamConfiguration IsamGetConfiguration()
        {
            if (0 < GetCommandedPacket(
                Protocol.DeviceType.PRO_ISAM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_CONFIG,
                (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_CONFIG))
                return new Protocol.IsamConfiguration(m_IsamConfig);
            Log(LogLevel.DEBUG, "Failed to receive VMS Configuration");
            return null;
        }
        /// <summary>
        /// Writes the ISAM configuration and confirms it by requesting the same packet type, with
        /// the type passed as uint. Returns -1 on failure and 1 on success.
        /// </summary>
        public int IsamSetConfiguration(ref Protocol.IsamConfiguration isamConfig)
        {
            Protocol.DeviceType destDev = Protocol.DeviceType.PRO_ISAM_DEVICE;
            var packet = new Protocol.GenericPkt();
            packet.pktPreamble.destDevice = destDev;
            packet.pktPreamble.destSerial = GetDeviceSerial(destDev);
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_CONFIG;
            packet.pktPreamble.blockLength = isamConfig.preamble.length;
            packet.block = isamConfig.ToByteArray();
            if (0 >= SendAndConfirmPacket(
                destDev,
                ref packet,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_CONFIG,
                (uint)Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_CONFIG)
                    )
                return LogReturn(-1, "Failed to set ISAM Config");
            return LogReturn(1, isamConfig.ToString());
        }

        /// <summary>
        /// Same read pattern for ISAM unit info, built from m_IsamUnitInfo.
        /// </summary>
        public Protocol.IsamUnitInfo IsamGetUnitInfo()
        {
            if (0 < GetCommandedPacket(
                Protocol.DeviceType.PRO_ISAM_DEVICE,
                Protocol.Commands.PRO_VMS_CMD_REQ_PKT,
                Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_UNIT_INFO,
                (ushort)Protocol.PacketType.PRO_PKT_TYPE_VMS_ISAM_UNIT_INFO))
                return new Protocol.IsamUnitInfo(m_IsamUnitInfo);
            Log(LogLevel.DEBUG, "Failed to receive ISAM Unit Info");
            return null;
        }
        /// <summary>
        /// Clears failures on each device that is connected and not in its bootloader. Each check
        /// is independent, so any mix of devices may be cleared in one call.
        /// </summary>
        public void ClearSystemFailures()
        {
            if (relayInfo.isConnected && (!relayInfo.isBootloader))
                ClearRelayFailures();
            if (handsetInfo.isConnected && (!handsetInfo.isBootloader))
                ClearHandsetFailures();
            if (pamV3ControllerInfo.isConnected && (!pamV3ControllerInfo.isBootloader))
                ClearMmuFailures();
            if (cameraInfo.isConnected && (!cameraInfo.isBootloader))
                ClearCameraFailures();
            // The sampler is cleared through ClearHandsetFailures. When both handset and sampler
            // qualify, that method runs twice.
            if (pamV3SamplerInfo.isConnected && (!pamV3SamplerInfo.isBootloader))
                ClearHandsetFailures();
        }
        /// <summary>
        /// Builds a single event packet, sends it, and optionally waits for the target's status
        /// packet as a sign it was handled. Returns -1 if sending times out, 1 if verifyProcessed
        /// is false or the status arrives, and -2 otherwise. Devices without a case below therefore
        /// always give -2 when verifying.
        /// </summary>
        public int InjectEvent(Protocol.DeviceType device, EventDeviceMask eventSource,
            DateTime date, Protocol.Events eventCode, ushort value = 0, uint seqNumber = 0, bool verifyProcessed = true)
        {
            var packet = new Protocol.GenericPkt();
            var eventPkt = new Protocol.EventPacket();
            packet.pktPreamble.destDevice = device;
            packet.pktPreamble.destSerial = GetDeviceSerial(device);
            packet.pktPreamble.pktType = Protocol.PacketType.PRO_PKT_TYPE_NEW_EVENT;
            packet.pktPreamble.expectMorePackets = 0;
            packet.pktPreamble.blockLength = eventPkt.BlockSize();
            // The source mask is ORed into the event code and the result is cut to 16 bits. For
            // example, code 0x0012 with a mask of 0x4000 gives 0x4012.
            eventPkt.newEvent.eventId = (Protocol.Events)(ushort)((ushort)eventCode | (int)eventSource);
            eventPkt.newEvent.details = value;
            eventPkt.newEvent.referenceNumber = seqNumber;
            eventPkt.newEvent.dateTime = eventPkt.newEvent.dateTime.FromSystemDateTime(date);
            // The CRC is computed after id, details, reference number and time are set. Changing
            // any of them after this line would leave the CRC stale.
            eventPkt.newEvent.crc = eventPkt.newEvent.CalculateCrc();
            packet.block = eventPkt.ToByteArray();

            SendPacket(ref packet);

            // With verifyProcessed false the method returns here, right after the send is
            // confirmed.
            if (!WaitForTxPacket(2000))
                return -1;
            if (!verifyProcessed)
                return 1;
            switch (device)
            {
                case Protocol.DeviceType.PRO_FC250_HANDSET_DEVICE:
                    // Each case waits up to 900 ms for that device's status type, passing
                    // PRO_NULL_DEVICE as the device argument.
                    if (WaitForRxPacket(Protocol.PacketType.PRO_PKT_TYPE_HANDSET_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE, 900))
                        return 1;
                    break;
                case Protocol.DeviceType.PRO_FC250_RELAY_DEVICE:
                    if (WaitForRxPacket(Protocol.PacketType.PRO_PKT_TYPE_RELAY_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE, 900))
                        return 1;
                    break;
                case Protocol.DeviceType.PRO_FC250_CAMERA_DEVICE:
                    if (WaitForRxPacket(Protocol.PacketType.PRO_PKT_TYPE_CAMERA_250_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE, 900))
                        return 1;
                    break;
                case Protocol.DeviceType.PRO_MMU_BASE_DEVICE:
                    if (WaitForRxPacket(Protocol.PacketType.PRO_PKT_TYPE_MMU_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE, 900))
                        return 1;
                    break;
                case Protocol.DeviceType.PRO_PAMV3_SAMPLER_DEVICE:
                    // The sampler is verified with the MMU status type, the same one used for the
                    // MMU base.
                    if (WaitForRxPacket(Protocol.PacketType.PRO_PKT_TYPE_MMU_STATUS, Protocol.DeviceType.PRO_NULL_DEVICE, 900))
                        return 1;
                    break;

            }
            return -2;
        }

        /// <summary>
        /// true closes the starter relay and false opens it. Returns SendCommand's result.
        /// </summary>
        public int IgnitionRelay(bool setting)
        {
            Protocol.Commands cmd;
            if (setting)
                cmd = Protocol.Commands.PRO_REL_CMD_CLOSE_STARTER_RELAY;
            else
                cmd = Protocol.Commands.PRO_REL_CMD_OPEN_STARTER_RELAY;
            return SendCommand(Protocol.DeviceType.PRO_FC250_RELAY_DEVICE, cmd);
        }
        /// <summary>
        /// true closes the horn relay and false opens it. Returns SendCommand's result.
        /// </summary>
        public int HornRelay(bool setting)
        {
            Protocol.Commands cmd;
            if (setting)
                cmd = Protocol.Commands.PRO_REL_CMD_CLOSE_HORN_RELAY;
            else
                cmd = Protocol.Commands.PRO_REL_CMD_OPEN_HORN_RELAY;
            return SendCommand(Protocol.DeviceType.PRO_FC250_RELAY_DEVICE, cmd);
        }
        /// <summary>
        /// true closes the light relay and false opens it. Returns SendCommand's result.
        /// </summary>
        public int LightRelay(bool setting)
        {
            Protocol.Commands cmd;
            if (setting)
                cmd = Protocol.Commands.PRO_REL_CMD_CLOSE_LIGHT_RELAY;
            else
                cmd = Protocol.Commands.PRO_REL_CMD_OPEN_LIGHT_RELAY;
            return SendCommand(Protocol.DeviceType.PRO_FC250_RELAY_DEVICE, cmd);
        }

        /// <summary>
        /// true closes the hearing-impaired relay and false opens it. Like the other relay
        /// switches, it goes straight to the relay device without confirmation.
        /// </summary>
        public int HearingImpairedRelay(bool setting)
        {
            Protocol.Commands cmd;
            if (setting)
                cmd = Protocol.Commands.PRO_REL_CMD_CLOSE_HEARING_IMPARED_RELAY;
            else
                cmd = Protocol.Commands.PRO_REL_CMD_OPEN_HEARING_IMPARED_RELAY;
            return SendCommand(Protocol.DeviceType.PRO_FC250_RELAY_DEVICE, cmd);
        }
    }
}
