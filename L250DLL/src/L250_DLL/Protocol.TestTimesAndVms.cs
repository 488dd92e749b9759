#if CLIENTLITE
#else
#endif
using PlusDeviceHandler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading.Channels;
using static System.Net.Mime.MediaTypeNames;

namespace L250_DLL
{
    public partial class Protocol
    {
        #region PROGRAMMED TIME FOR PROGRAM OR TEST MODE

        public partial class ProgramTestTime
        {
            public ProgramTestTime(ProgramTestTime ptt)
            {
                hour = ptt.hour;
                minute = ptt.minute;
                window = ptt.window;
                dayMask = ptt.dayMask;
            }

            public void Parse(ref byte[] block, ref int index)
            {
                hour = ParseByte(ref block, ref index);
                minute = ParseByte(ref block, ref index);
                window = ParseUInt16(ref block, ref index);
                dayMask = ParseByte(ref block, ref index);
            }

            public byte[] ToByteArray()
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(body);

                binWriter.Write(hour);
                binWriter.Write(minute);
                binWriter.Write(window);
                binWriter.Write(dayMask);

                return body.ToArray();
            }

            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    if (value is System.Collections.IEnumerable collection && !(value is string))
                    {
                        int index = 0;
                        foreach (var item in collection)
                            sb.AppendLine($"{index++}: {item}");
                    }
                }

                return sb.ToString();
            }
        }
        #endregion

        #region TEST SPEED BANDS FOR TEST MODE

        public class RandomTestTime
        {
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Hour (start) for random timing interval 
            /// </summary>
            public byte startHour { get; set; }

            /// <summary>
            /// Minute (start) for random timing interval.
            /// </summary>
            public byte startMinute { get; set; }

            /// <summary>
            /// Hour (end) for random timing interval 
            /// </summary>
            public byte endHour { get; set; }

            /// <summary>
            /// Minute (end) for random timing interval.
            /// </summary>
            public byte endMinute { get; set; }

            /// <summary>
            /// How long (in seconds) does PLUS stay in test mode
            /// </summary>
            public UInt16 window { get; set; }

            /// <summary>
            /// Select which weekday(s) to apply the programmed time, bitmask. (e.g. 2 == MONDAY) (see DayMask class)
            /// </summary>
            public byte dayMask { get; set; }

            /// <summary>
            /// Indicate if the L250 should disengage it's relays when speeding test is active
            /// </summary>
            public bool noPrompt { get; set; }
            #region CONSTRUCTORS
            public RandomTestTime()
            {
                dayMask = 0x00;
            }
            public RandomTestTime(RandomTestTime rtt)
            {
                startHour = rtt.startHour;
                startMinute = rtt.startMinute;
                endHour = rtt.endHour;
                endMinute = rtt.endMinute;
                window = rtt.window;
                dayMask = rtt.dayMask;
                noPrompt = rtt.noPrompt;
            }
            #endregion

            #region PARSING TO BYTE MESSAGES
            public void Parse(ref byte[] block, ref int index)
            {
                startHour = ParseByte(ref block, ref index);
                startMinute = ParseByte(ref block, ref index);
                endHour = ParseByte(ref block, ref index);
                endMinute = ParseByte(ref block, ref index);
                window = ParseUInt16(ref block, ref index);
                dayMask = ParseByte(ref block, ref index);
                noPrompt = ParseBool(ref block, ref index);
            }

            public byte[] ToByteArray()
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(body);

                binWriter.Write(startHour);
                binWriter.Write(startMinute);
                binWriter.Write(endHour);
                binWriter.Write(endMinute);
                binWriter.Write(window);
                binWriter.Write(dayMask);
                binWriter.Write(noPrompt);

                return body.ToArray();
            }
            #endregion

            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    if (value is System.Collections.IEnumerable collection && !(value is string))
                    {
                        int index = 0;
                        foreach (var item in collection)
                            sb.AppendLine($"{index++}: {item}");
                    }
                }

                return sb.ToString();
            }
        }
        #endregion

        #region WEEKDAY DEFINITIONS
        public static class DayMask
        {
            public static byte MONDAY = 0x02;
            public static byte TUESDAY = 0x04;
            public static byte WEDNESDAY = 0x08;
            public static byte THURSDAY = 0x10;
            public static byte FRIDAY = 0x20;
            public static byte SATURDAY = 0x40;
            public static byte SUNDAY = 0x80;
        }
        #endregion

        #region VMS HELLO
        public class VmsHello
        {
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Payload standard start of packet
            /// </summary>
            public BlockPreamble preamble { get; set; }

            /// <summary>
            /// Identifies what type of VMS device PLUS is connected to.
            /// </summary>
            public VmsDeviceId deviceId { get; set; }

            /// <summary>
            /// Version number (##.##.##) reported by the VMS
            /// </summary>
            public string version { get; set; }

            /// <summary>
            /// PLUS will send a hello (PRO_MAGIC_NUMBER_HELLO) whenever this value is 1
            /// </summary>
            public bool needHello { get; set; }

            public VmsHello()
            {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_HELLO;
                preamble.layout = 0x00;
                preamble.length = 0x0C;
                version = "1.2.3";
            }

            public VmsHello(VmsHello hello)
            {
                preamble = hello.preamble;
                deviceId = hello.deviceId;
                version = hello.version;
                needHello = hello.needHello;
            }

            public void ParseBlock(ref GenericPkt pkt)
            {
                int index = 0;
                preamble.Parse(ref pkt.block, ref index);
                deviceId = (VmsDeviceId)ParseByte(ref pkt.block, ref index);

                var verMajor = ParseByte(ref pkt.block, ref index);
                var verMinor = ParseByte(ref pkt.block, ref index);
                var revision = ParseByte(ref pkt.block, ref index);

                version = verMajor + "." + verMinor + "." + revision;

                needHello = ParseBool(ref pkt.block, ref index);
            }

            public byte[] ToByteArray()
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter binWriter = new BinaryWriter(body);

                binWriter.Write(preamble.ToByteArray());
                binWriter.Write((byte)deviceId);

                var versions = version.Split('.');
                if (versions.Length != 3 || !versions.All(v => byte.TryParse(v, out var _)))
                    versions = ["0", "0", "0"];

                binWriter.Write(byte.Parse(versions[0]));
                binWriter.Write(byte.Parse(versions[1]));
                binWriter.Write(byte.Parse(versions[2]));

                binWriter.Write(needHello);

                return body.ToArray();
            }

            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    if (value is System.Collections.IEnumerable collection && !(value is string))
                    {
                        int index = 0;
                        foreach (var item in collection)
                            sb.AppendLine($"{index++}: {item}");
                    }
                }

                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }

        }
        #endregion

        #region VMS STATUS
        public class VmsStatus
        {
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Payload standard start of packet
            /// </summary>
            public BlockPreamble preamble { get; set; }

            /// <summary>
            /// J1939
            /// </summary>
            public VmsVehicleCommProtocol vehicleComProtocol { get; set; }

            /// <summary>
            /// The baud rate currently being used by the VMS
            /// </summary>
            public VmsCanBaudRate canBaud { get; set; }

            /// <summary>
            /// Indicates if the VMS is reading CAN traffic, sending on the bus, or disconnected
            /// </summary>
            public VmsCanMode canMode { get; set; }

            /// <summary>
            /// ISA engaged
            /// </summary>
            public bool isaEnabled { get; set; }

            /// <summary>
            /// True if PLUS is in RTU mode
            /// </summary>
            public bool rtuActive { get; set; }

            /// <summary>
            /// VMS is in tunnel
            /// </summary>
            public bool inTunnel { get; set; }

            /// <summary>
            /// True if the VMS currently has a 3d gps lock
            /// </summary>
            public bool gpsValid { get; set; }

            /// <summary>
            /// True if the VMS is using internet to lookup the speedlimit
            /// </summary>
            public bool speedLimitLookup { get; set; }

            /// <summary>
            /// Current road speed in m/ph
            /// </summary>
            public float roadSpeed { get; set; }

            /// <summary>
            /// Current engine speed in RPM
            /// </summary>
            public UInt16 engineSpeed { get; set; }

            /// <summary>
            /// Current accelerator pedal position in %
            /// </summary>
            public byte accelPedalPosition { get; set; }

            public VmsStatus()
            {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_HELLO;
                preamble.layout = 0x00;
                preamble.length = 0x0A;
            }

            public VmsStatus(VmsStatus stat)
            {
                preamble = stat.preamble;
                vehicleComProtocol = stat.vehicleComProtocol;
                canBaud = stat.canBaud;
                canMode = stat.canMode;
                isaEnabled = stat.isaEnabled;
                rtuActive = stat.rtuActive;
                inTunnel = stat.inTunnel;
                gpsValid = stat.gpsValid;
                speedLimitLookup = stat.speedLimitLookup;
                roadSpeed = stat.roadSpeed;
                engineSpeed = stat.engineSpeed;
                accelPedalPosition = stat.accelPedalPosition;
            }

            public void ParseBlock(ref GenericPkt pkt)
            {
                int index = 0;
                preamble.Parse(ref pkt.block, ref index);

                vehicleComProtocol = (VmsVehicleCommProtocol)ParseByte(ref pkt.block, ref index);

                byte tempByte = ParseByte(ref pkt.block, ref index);
                canBaud = (VmsCanBaudRate)((tempByte >> 0) & 0b00000001);
                canMode = (VmsCanMode)((tempByte >> 6) & 0b00000011);

                tempByte = ParseByte(ref pkt.block, ref index);
                isaEnabled = (tempByte & 0b00000001) > 0;
                rtuActive = (tempByte & 0b00000010) > 0;
                inTunnel = (tempByte & 0b00000100) > 0;
                gpsValid = (tempByte & 0b00001000) > 0;
                speedLimitLookup = (tempByte & 0b00010000) > 0;

                roadSpeed = ParseUInt16(ref pkt.block, ref index) / 100.0f;
                engineSpeed = ParseUInt16(ref pkt.block, ref index);
                accelPedalPosition = ParseByte(ref pkt.block, ref index);
            }

            public override string ToString()
            {
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                StringBuilder sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());

                    if (value is System.Collections.IEnumerable collection && !(value is string))
                    {
                        int index = 0;
                        foreach (var item in collection)
                            sb.AppendLine($"{index++}: {item}");
                    }
                }

                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }

        }
        #endregion

        #region VMS CONFIGURATION
        public partial class VmsConfiguration
        {
            /// <summary>
            /// Payload standard start of packet
            /// </summary>
            public BlockPreamble preamble { get; set; }

            [UnifiedOption("limitState", typeof(int), DbStorageUnitType.Default)]
            public VmsLimitState limitState { get; set; }

            private byte roadSpeedLimitWhole { get; set; }

            private byte roadSpeedLimitFraction { get; set; }

            [UnifiedOption("roadSpeedLimit", typeof(double), DbStorageUnitType.Default)]
            public float roadSpeedLimit { get; set; }

            private byte roadSpeedPolesWhole { get; set; }

            private byte roadSpeedPolesFraction { get; set; }

            [UnifiedOption("roadSpeedPoles", typeof(double), DbStorageUnitType.Default)]
            public float roadSpeedPoles { get; set; }

            [UnifiedOption("engineSpeedLimit", typeof(int), DbStorageUnitType.Default)]
            public UInt16 engineSpeedLimit { get; set; }

            private byte engineAlternatorPulseWhole { get; set; }

            private byte engineAlternatorPulseFraction { get; set; }

            [UnifiedOption("engineAlternatorPulse", typeof(double), DbStorageUnitType.Default)]
            public float engineAlternatorPulse { get; set; }

            [UnifiedOption("roadSpeedLossThrottlePercent", typeof(int), DbStorageUnitType.Default)]
            public byte roadSpeedLossThrottlePercent { get; set; }

            [UnifiedOption("pedalPumpTimeout", typeof(int), DbStorageUnitType.Default)]
            public byte pedalPumpTimeout { get; set; }

            [UnifiedOption("accelerationRampCurve", typeof(int), DbStorageUnitType.Default)]
            public byte accelerationRampCurve { get; set; }

            [UnifiedOption("vehicleClassification", typeof(int), DbStorageUnitType.Default)]
            public VmsVehicleClass vehicleClassification { get; set; }

            [UnifiedOption("maxSpeedOffset", typeof(int), DbStorageUnitType.Default)]
            public SByte maxSpeedOffset { get; set; }

            [UnifiedOption("pwmIdleLimit", typeof(int), DbStorageUnitType.Default)]
            public byte pwmIdleLimit { get; set; }

            /// <summary>
            /// Enumeration of signal functions on input switch 1
            /// </summary>
            [UnifiedOption("inputSwitch1Function", typeof(int), DbStorageUnitType.Default)]
            public VmsInputSwitch1Function inputSwitch1Function { get; set; }

            /// <summary>
            /// Enumeration of signal polarity on input switch 1
            /// </summary>
            [UnifiedOption("inputSwitch1Polarity", typeof(int), DbStorageUnitType.Default)]
            public VmsInputSwitchPolarity inputSwitch1Polarity { get; set; }

            [UnifiedOption("isaControlEnabled", typeof(bool), DbStorageUnitType.Default)]
            public bool isaControlEnabled { get; set; }

            [UnifiedOption("isaSpeedUnits", typeof(int), DbStorageUnitType.Default)]
            public VmsSpeedUnits isaSpeedUnits { get; set; }

            [UnifiedOption("isaDistanceUnits", typeof(int), DbStorageUnitType.Default)]
            public VmsDistanceUnits isaDistanceUnits { get; set; }

            [UnifiedOption("isaDisplayStyle", typeof(int), DbStorageUnitType.Default)]
            public VmsDisplayStyle isaDisplayStyle { get; set; }

            [UnifiedOption("isaForwardPredictAssistEnabled", typeof(bool), DbStorageUnitType.Default)]
            public bool isaForwardPredictAssistEnabled { get; set; }

            [UnifiedOption("range1SpeedLimit", typeof(int), DbStorageUnitType.Default)]
            public byte range1SpeedLimit { get; set; }

            [UnifiedOption("range1RpmAdder", typeof(int), DbStorageUnitType.Default)]
            public UInt16 range1RpmAdder { get; set; }

            [UnifiedOption("range2SpeedLimit", typeof(int), DbStorageUnitType.Default)]
            public byte range2SpeedLimit { get; set; }

            [UnifiedOption("range2RpmAdder", typeof(int), DbStorageUnitType.Default)]
            public UInt16 range2RpmAdder { get; set; }

            [UnifiedOption("hmiConfigItemsEnabled", typeof(bool), DbStorageUnitType.Default)]
            public bool hmiConfigItemsEnabled { get; set; }

            [UnifiedOption("hmiOverrideButton", typeof(bool), DbStorageUnitType.Default)]
            public bool hmiOverrideButton { get; set; }

            [UnifiedOption("hmiSpeedHoldButton", typeof(bool), DbStorageUnitType.Default)]
            public bool hmiSpeedHoldButton { get; set; }

            [UnifiedOption("speedBias", typeof(int), DbStorageUnitType.Default)]
            public SByte speedBias { get; set; }

            [UnifiedOption("trailerHitchSpeed", typeof(int), DbStorageUnitType.Default)]
            public byte trailerHitchSpeed { get; set; }

            [UnifiedOption("floorPedalOverrideDelaySec", typeof(int), DbStorageUnitType.Default)]
            public byte floorPedalOverrideDelaySec { get; set; }

            [UnifiedOption("floorPedalOverrideEnabled", typeof(bool), DbStorageUnitType.Default)]
            public bool floorPedalOverrideEnabled { get; set; }

            [UnifiedOption("msoValuesinMph0_9", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph0_9 { get; set; }

            [UnifiedOption("msoValuesinMph10_19", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph10_19 { get; set; }

            [UnifiedOption("msoValuesinMph20_29", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph20_29 { get; set; }

            [UnifiedOption("msoValuesinMph30_39", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph30_39 { get; set; }

            [UnifiedOption("msoValuesinMph40_49", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph40_49 { get; set; }

            [UnifiedOption("msoValuesinMph50_59", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph50_59 { get; set; }

            [UnifiedOption("msoValuesinMph60_69", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph60_69 { get; set; }

            [UnifiedOption("msoValuesinMph70_79", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph70_79 { get; set; }

            [UnifiedOption("msoValuesinMph80", typeof(int), DbStorageUnitType.Default)]
            public byte msoValuesinMph80 { get; set; }

            /// <summary>
            /// Enumeration of signal functions on input switch 2
            /// </summary>
            [UnifiedOption("inputSwitch2Function", typeof(int), DbStorageUnitType.Default)]
            public VmsInputSwitch2Function inputSwitch2Function { get; set; }

            /// <summary>
            /// Enumeration of signal polarity on input switch 2
            /// </summary>
            [UnifiedOption("inputSwitch2Polarity", typeof(int), DbStorageUnitType.Default)]
            public VmsInputSwitchPolarity inputSwitch2Polarity { get; set; }

            [UnifiedOption("speedLimitLostSpeedLimit", typeof(int), DbStorageUnitType.Default)]
            public byte speedLimitLostSpeedLimit { get; set; }

            [UnifiedOption("limitedOverrideSpeedAdder", typeof(int), DbStorageUnitType.Default)]
            public byte limitedOverrideSpeedAdder { get; set; }

            [UnifiedOption("floorPedalTimeout", typeof(int), DbStorageUnitType.Default)]
            public byte floorPedalTimeout { get; set; }

            [UnifiedOption("hmiOverride", typeof(int), DbStorageUnitType.Default)]
            public UInt16 hmiOverride { get; set; }

            public UInt64 driverID { get; set; }

            public UInt64 vehicleId { get; set; }

            public UInt16 jurisdictionId { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            public VmsConfiguration()
            {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_CONFIG;
                preamble.layout = 0x00;
                preamble.length = 0x43;
            }

            public VmsConfiguration(VmsConfiguration config)
            {
                preamble = config.preamble;
                limitState = config.limitState;

                roadSpeedLimitWhole = config.roadSpeedLimitWhole;
                roadSpeedLimitFraction = config.roadSpeedLimitFraction;
                roadSpeedLimit = config.roadSpeedLimit;

                roadSpeedPolesWhole = config.roadSpeedPolesWhole;
                roadSpeedPolesFraction = config.roadSpeedPolesFraction;
                roadSpeedPoles = config.roadSpeedPoles;

                engineSpeedLimit = config.engineSpeedLimit;

                engineAlternatorPulseWhole = config.engineAlternatorPulseWhole;
                engineAlternatorPulseFraction = config.engineAlternatorPulseFraction;
                engineAlternatorPulse = config.engineAlternatorPulse;

                roadSpeedLossThrottlePercent = config.roadSpeedLossThrottlePercent;
                pedalPumpTimeout = config.pedalPumpTimeout;
                accelerationRampCurve = config.accelerationRampCurve;
                vehicleClassification = config.vehicleClassification;
                maxSpeedOffset = config.maxSpeedOffset;
                pwmIdleLimit = config.pwmIdleLimit;

                inputSwitch1Function = config.inputSwitch1Function;
                inputSwitch1Polarity = config.inputSwitch1Polarity;

                isaControlEnabled = config.isaControlEnabled;
                isaSpeedUnits = config.isaSpeedUnits;
                isaDistanceUnits = config.isaDistanceUnits;
                isaDisplayStyle = config.isaDisplayStyle;
                isaForwardPredictAssistEnabled = config.isaForwardPredictAssistEnabled;

                range1SpeedLimit = config.range1SpeedLimit;
                range1RpmAdder = config.range1RpmAdder;

                range2SpeedLimit = config.range2SpeedLimit;
                range2RpmAdder = config.range2RpmAdder;

                hmiConfigItemsEnabled = config.hmiConfigItemsEnabled;
                hmiOverrideButton = config.hmiOverrideButton;
                hmiSpeedHoldButton = config.hmiSpeedHoldButton;

                speedBias = config.speedBias;
                trailerHitchSpeed = config.trailerHitchSpeed;
                floorPedalOverrideDelaySec = config.floorPedalOverrideDelaySec;
                floorPedalOverrideEnabled = config.floorPedalOverrideEnabled;

                msoValuesinMph0_9 = config.msoValuesinMph0_9;
                msoValuesinMph10_19 = config.msoValuesinMph10_19;
                msoValuesinMph20_29 = config.msoValuesinMph20_29;
                msoValuesinMph30_39 = config.msoValuesinMph30_39;
                msoValuesinMph40_49 = config.msoValuesinMph40_49;
                msoValuesinMph50_59 = config.msoValuesinMph50_59;
                msoValuesinMph60_69 = config.msoValuesinMph60_69;
                msoValuesinMph70_79 = config.msoValuesinMph70_79;
                msoValuesinMph80 = config.msoValuesinMph80;

                inputSwitch2Function = config.inputSwitch2Function;
                inputSwitch2Polarity = config.inputSwitch2Polarity;

                speedLimitLostSpeedLimit = config.speedLimitLostSpeedLimit;
                limitedOverrideSpeedAdder = config.limitedOverrideSpeedAdder;
                floorPedalTimeout = config.floorPedalTimeout;
                hmiOverride = config.hmiOverride;

                driverID = config.driverID;
                vehicleId = config.vehicleId;
                jurisdictionId = config.jurisdictionId;
            }

            public void ParseBlock(ref GenericPkt pkt)
            {
                int index = 0;
                preamble.Parse(ref pkt.block, ref index);

                limitState = (VmsLimitState)ParseByte(ref pkt.block, ref index);

                roadSpeedLimitWhole = ParseByte(ref pkt.block, ref index);
                roadSpeedLimitFraction = ParseByte(ref pkt.block, ref index);
                roadSpeedLimit = roadSpeedLimitWhole + (roadSpeedLimitFraction / 100.0f);

                roadSpeedPolesWhole = ParseByte(ref pkt.block, ref index);
                roadSpeedPolesFraction = ParseByte(ref pkt.block, ref index);
                roadSpeedPoles = roadSpeedPolesWhole + (roadSpeedPolesFraction / 100.0f);

                engineSpeedLimit = ParseUInt16(ref pkt.block, ref index);

                engineAlternatorPulseWhole = ParseByte(ref pkt.block, ref index);
                engineAlternatorPulseFraction = ParseByte(ref pkt.block, ref index);
                engineAlternatorPulse = engineAlternatorPulseWhole + (engineAlternatorPulseFraction / 100.0f);

                roadSpeedLossThrottlePercent = ParseByte(ref pkt.block, ref index);
                pedalPumpTimeout = ParseByte(ref pkt.block, ref index);
                accelerationRampCurve = ParseByte(ref pkt.block, ref index);
                vehicleClassification = (VmsVehicleClass)ParseByte(ref pkt.block, ref index);
                maxSpeedOffset = ParseSByte(ref pkt.block, ref index);
                pwmIdleLimit = ParseByte(ref pkt.block, ref index);

                var bitField = ParseByte(ref pkt.block, ref index);
                inputSwitch1Function = (VmsInputSwitch1Function)((bitField) & 0b01111111);
                inputSwitch1Polarity = (VmsInputSwitchPolarity)((bitField >> 7) & 0b00000001);

                bitField = ParseByte(ref pkt.block, ref index);
                isaControlEnabled = (bitField & 0b00000001) != 0;
                isaSpeedUnits = (VmsSpeedUnits)((bitField >> 1) & 0b00000001);
                isaDistanceUnits = (VmsDistanceUnits)((bitField >> 2) & 0b00000001);
                isaDisplayStyle = (VmsDisplayStyle)((bitField >> 3) & 0b00000001);
                isaForwardPredictAssistEnabled = (bitField & 0b00010000) != 0;

                range1SpeedLimit = ParseByte(ref pkt.block, ref index);
                range1RpmAdder = ParseUInt16(ref pkt.block, ref index);

                range2SpeedLimit = ParseByte(ref pkt.block, ref index);
                range2RpmAdder = ParseUInt16(ref pkt.block, ref index);

                bitField = ParseByte(ref pkt.block, ref index);
                hmiConfigItemsEnabled = (bitField & 0b00000001) != 0;
                hmiOverrideButton = (bitField & 0b00000010) != 0;
                hmiSpeedHoldButton = (bitField >> 2) != 0;

                speedBias = (sbyte)(ParseSByte(ref pkt.block, ref index) / 2);
                trailerHitchSpeed = ParseByte(ref pkt.block, ref index);

                bitField = ParseByte(ref pkt.block, ref index);
                floorPedalOverrideDelaySec = (byte)(bitField & 0b01111111);
                floorPedalOverrideEnabled = (bitField & 0b10000000) != 0;

                msoValuesinMph0_9 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph10_19 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph20_29 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph30_39 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph40_49 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph50_59 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph60_69 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph70_79 = ParseByte(ref pkt.block, ref index);
                msoValuesinMph80 = ParseByte(ref pkt.block, ref index);

                bitField = ParseByte(ref pkt.block, ref index);
                inputSwitch2Function = (VmsInputSwitch2Function)((bitField) & 0b01111111);
                inputSwitch2Polarity = (VmsInputSwitchPolarity)((bitField >> 7) & 0b00000001);

                speedLimitLostSpeedLimit = ParseByte(ref pkt.block, ref index);
                limitedOverrideSpeedAdder = ParseByte(ref pkt.block, ref index);

                floorPedalTimeout = ParseByte(ref pkt.block, ref index);
                hmiOverride = ParseUInt16(ref pkt.block, ref index);

                driverID = ParseUInt64(ref pkt.block, ref index);
                vehicleId = ParseUInt64(ref pkt.block, ref index);
                jurisdictionId = ParseUInt16(ref pkt.block, ref index);
            }
        }
        #endregion
    }
}
