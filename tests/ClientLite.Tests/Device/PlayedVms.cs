using L250_DLL;
using static L250_DLL.Protocol;

namespace ClientLite.Tests.Device
{
    /// <summary>
    /// A played VMS unit (and its ISAM when WithIsam): answers the host's hello and its packet requests
    /// (PRO_VMS_CMD_REQ_PKT, detail1 = packet type) with what the host stored, else with the unit's own data
    /// (unit info, configuration, override limits, calibration status, empty flex field; live status when added to Blocks).
    /// Calibration and install commands move the unit's calibration status on; a packet type in Refuse is
    /// answered with the unit's own data even after the host wrote it (a refused write).
    /// </summary>
    public class PlayedVms
    {
        public uint Serial = 1234567;
        public uint IsamSerial = 7654321;
        public bool WithIsam = true;
        public byte[] AppVersion = { 2, 1, 5 };
        public string IccId = "89014103211118510720";
        public readonly PlayedDevice Device;
        /// <summary>Extra answers a test adds, by requested packet type.</summary>
        public readonly Dictionary<PacketType, Func<DeviceType, byte[]>> Blocks = new Dictionary<PacketType, Func<DeviceType, byte[]>>();
        /// <summary>Packet types whose writes the unit refuses: reads answer with the unit's own data.</summary>
        public readonly HashSet<PacketType> Refuse = new HashSet<PacketType>();

        public VmsConfiguration Config = new VmsConfiguration
        {
            engineSpeedLimit = 3600, roadSpeedLimit = 55.25f, roadSpeedPoles = 4.5f, vehicleClassification = VmsVehicleClass.BUSES_COACHES,
            inputSwitch1Function = VmsInputSwitch1Function.SPEED_HOLD, inputSwitch1Polarity = VmsInputSwitchPolarity.ACTIVE_HIGH, speedBias = -3,
        };
        public VmsOverrideLimits Limits = new VmsOverrideLimits
        {
            flooredPedalCountLimit = 500, pedalPumpDurationLimit = 720, hmiInvokeCountLimit = 40, flooredPedalCountValue = 12, pedalPumpDurationValue = 95,
        };
        /// <summary>Live status: road speed (hundredths of a mile/h), engine RPM and accelerator pedal position (%).</summary>
        public ushort RoadSpeed = 4250, EngineRpm = 1850;
        public byte PedalPercent = 37;
        public VmsCalStatus CalStatus = VmsCalStatus.NOT_CALIBRATED;
        public byte CalPercent;
        public string CalError = "";

        /// <summary>The calibration status the unit reports while it runs each step the host commands.</summary>
        public static readonly Dictionary<VmsCalibrationStep, VmsCalStatus> StatusOfStep = new Dictionary<VmsCalibrationStep, VmsCalStatus>
        {
            { VmsCalibrationStep.CAL_BRAKE_PEDAL, VmsCalStatus.CALIBRATING_BRAKE },
            { VmsCalibrationStep.CAL_ACCEL_PEDAL, VmsCalStatus.CALIBRATING_PEDAL },
            { VmsCalibrationStep.VALIDATE_IDLE_RPM, VmsCalStatus.VERIFYING_IDLE_SPEED },
            { VmsCalibrationStep.VALIDATE_PEDAL_GOVERNING, VmsCalStatus.VERIFYING_PDEAL_GOVERNING },
            { VmsCalibrationStep.VALIDATE_NO_PEDAL_GOVERNING, VmsCalStatus.VERIFYING_PEDAL_NO_GOVERNING },
            { VmsCalibrationStep.SKIP_VALIDATION, VmsCalStatus.VERIFYING_SKIP },
            { VmsCalibrationStep.END, VmsCalStatus.CALIBRATED },
        };

        public PlayedVms()
        {
            Device = new PlayedDevice(Answer);
        }

        public uint SerialOf(DeviceType device_in) => device_in == DeviceType.PRO_ISAM_DEVICE ? IsamSerial : Serial;

        private IEnumerable<GenericPkt> Answer(GenericPkt pkt_in)
        {
            var dest = pkt_in.pktPreamble.destDevice;
            if (dest == DeviceType.PRO_ISAM_DEVICE && !WithIsam)
                yield break;
            if (pkt_in.pktPreamble.pktType == PacketType.PRO_PKT_TYPE_VMS_HELLO)
                yield return Reply(DeviceType.PRO_VMSM_DEVICE, PacketType.PRO_PKT_TYPE_VMS_HELLO, HelloBlock());
            if (pkt_in.pktPreamble.pktType != PacketType.PRO_PKT_TYPE_COMMAND || (dest != DeviceType.PRO_VMSM_DEVICE && dest != DeviceType.PRO_ISAM_DEVICE))
                yield break;
            var cmd = PlayedDevice.CommandOf(pkt_in);
            if (cmd.command == Commands.PRO_VMS_CMD_CALIBRATION && StatusOfStep.TryGetValue((VmsCalibrationStep)cmd.detail1, out var calStatus))
            {
                CalStatus = calStatus;
                CalPercent = (byte)(100 * cmd.detail1 / (uint)VmsCalibrationStep.END);
            }
            if (cmd.command == Commands.PRO_VMS_CMD_INSTALL && cmd.detail1 == (uint)VmsInstallCommand.FULL_GOVERNING && cmd.detail2 == 1 &&
                CalStatus == VmsCalStatus.CALIBRATED)
                CalStatus = VmsCalStatus.CALIBRATED_AND_VERIFIED;
            if (cmd.command != Commands.PRO_VMS_CMD_REQ_PKT)
                yield break;
            var type = (PacketType)cmd.detail1;
            List<byte[]> kept;
            lock (Device.FromHost)
                Device.Kept.TryGetValue((dest, type), out kept);
            if (kept != null && kept.Count > 0 && !Refuse.Contains(type))
            {
                foreach (var block in kept.ToList())
                    yield return Reply(dest, type, block);
                yield break;
            }
            var built = Blocks.TryGetValue(type, out var make) ? make(dest) : Default(type);
            if (built != null)
                yield return Reply(dest, type, built);
        }

        public GenericPkt Reply(DeviceType from_in, PacketType type_in, byte[] block_in)
        {
            return PlayedDevice.Packet(from_in, SerialOf(from_in), type_in, block_in);
        }

        private byte[] HelloBlock()
        {
            var hello = new VmsHello { deviceId = VmsDeviceId.VMSM };
            return hello.ToByteArray();
        }

        /// <summary>
        /// The live status block: protocol J1939, CAN 500k in 29-bit mode, GPS valid, then road speed, engine RPM and
        /// pedal position. Not answered unless a test adds it to Blocks: L250's mastering thread polls the status, and
        /// the answers would fall between the bytes a transport test sends by hand.
        /// </summary>
        public byte[] StatusBlock(DeviceType device_in)
        {
            return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_VMS_HELLO, 0, new byte[] { (byte)VmsVehicleCommProtocol.COM_PROTOCOL_J1939,
                (byte)(((int)VmsCanMode.MODE_29_BIT << 6) | (int)VmsCanBaudRate.BAUD_500), 0b00001000 },
                BitConverter.GetBytes(RoadSpeed), BitConverter.GetBytes(EngineRpm), new[] { PedalPercent });
        }

        private byte[] Default(PacketType type_in)
        {
            switch (type_in)
            {
                case PacketType.PRO_PKT_TYPE_VMS_HELLO:
                    return HelloBlock();
                case PacketType.PRO_PKT_TYPE_VMS_UNIT_INFO:
                    return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_VMS_UNIT_INFO, 0, PlayedDevice.Text("VMS" + Serial, 14),
                        PlayedDevice.Text("PN-100", 14), AppVersion, new byte[] { 1, 0, 0 });
                case PacketType.PRO_PKT_TYPE_VMS_ISAM_UNIT_INFO:
                    return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_VMS_UNIT_INFO, 0, PlayedDevice.Text("ISAM" + IsamSerial, 15),
                        PlayedDevice.Text("PN-200", 15), PlayedDevice.Text("1.0.0", 15), PlayedDevice.Text("5.4", 15),
                        PlayedDevice.Text("3.2.1", 15), PlayedDevice.Text("1.1", 15), PlayedDevice.Text("356938035643809", 16),
                        PlayedDevice.Text(IccId, 21), PlayedDevice.Text("MAP-7", 30), BitConverter.GetBytes(IsamSerial));
                case PacketType.PRO_PKT_TYPE_VMS_CONFIG:
                    return Config.ToByteArray();
                case PacketType.PRO_PKT_TYPE_VMS_OVERRIDE_LIMITS:
                    return Limits.ToByteArray();
                case PacketType.PRO_PKT_TYPE_VMS_CALIBRATION_STATUS:
                    return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_VMS_CAL_STATUS, 0,
                        new byte[] { (byte)CalStatus, CalPercent, (byte)(CalError.Length > 0 ? 1 : 0), (byte)CalError.Length },
                        System.Text.Encoding.ASCII.GetBytes(CalError));
                case PacketType.PRO_PKT_TYPE_SOFTWARE_FLEX_FIELD:
                    return PlayedDevice.Block(MagicNumber.PRO_MAGIC_NUMBER_SOFTWARE_FLEX_FIELD, 0, new byte[] { 0, 1 }, new byte[500]);
            }
            return null;
        }
    }
}
