/*
 * Converts speed-management and ISAM device data blocks between raw byte arrays and typed objects
 * nested in Protocol. Outgoing blocks are built by ToByteArray: it writes the preamble first, then
 * each field through a BinaryWriter in a fixed order, packing several flags into shared bytes.
 * Incoming blocks are filled by ParseBlock: it starts at offset 0 of the packet's block and lets
 * the preamble consume its own bytes. Each field is then read with one offset passed by reference,
 * so every read continues where the last one stopped. Parameterless constructors stamp the
 * preamble magic number and layout, copy constructors copy property by property, and the ToString
 * overrides dump public properties by reflection for diagnostics.
 */
using ClientLiteUtils;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using PlusDeviceHandler;

namespace L250_DLL
{
    public partial class Protocol
    {
        public partial class VmsConfiguration
        {
            /// <summary>
            /// The sequence of writes is the block layout, so moving, adding or retyping any write
            /// shifts every byte after it. BinaryWriter emits multi-byte values little-endian and
            /// single bytes as they are. The method also stores the split whole/fraction parts of
            /// road speed limit, poles and alternator pulse back into their fields, so after a call
            /// those fields mirror the current decimal values.
            /// </summary>
            public byte[] ToByteArray()
            {
                // The stream grows as needed, and ToArray at the end returns exactly the bytes
                // written, with no spare capacity.
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(preamble.ToByteArray());
                // The enum is narrowed to a single byte, so only its low 8 bits are sent.
                writer.Write((byte)limitState);
                // Decimal settings travel as two bytes, a whole part and hundredths. For example,
                // 55.25 gives a whole byte of 55 and a fraction byte of round(0.25 * 100) = 25.
                // The whole part has to fit in one byte.
                roadSpeedLimitWhole = (byte)Math.Truncate(roadSpeedLimit);
                // Rounding rather than truncating keeps float noise from dropping a hundredth: a
                // remainder stored as 0.2499999 becomes 24.99999 and rounds to 25. A remainder of
                // 0.995 or more rounds to 100 and is written as 100; it is not carried into the
                // whole byte.
                roadSpeedLimitFraction = (byte)Math.Round((roadSpeedLimit - roadSpeedLimitWhole) * 100.0f);
                writer.Write(roadSpeedLimitWhole);
                writer.Write(roadSpeedLimitFraction);
                // Same whole/hundredths split as the speed limit, for example 8.5 poles becomes 8
                // and 50.
                roadSpeedPolesWhole = (byte)Math.Truncate(roadSpeedPoles);
                roadSpeedPolesFraction = (byte)Math.Round((roadSpeedPoles - roadSpeedPolesWhole) * 100.0f);
                writer.Write(roadSpeedPolesWhole);
                writer.Write(roadSpeedPolesFraction);
                writer.Write(engineSpeedLimit);
                // Same split again, for example 2.75 pulses becomes 2 and 75.
                engineAlternatorPulseWhole = (byte)Math.Truncate(engineAlternatorPulse);
                engineAlternatorPulseFraction = (byte)Math.Round((engineAlternatorPulse - engineAlternatorPulseWhole) * 100.0f);
                writer.Write(engineAlternatorPulseWhole);
                writer.Write(engineAlternatorPulseFraction);
                writer.Write(roadSpeedLossThrottlePercent);
                writer.Write(pedalPumpTimeout);
                writer.Write(accelerationRampCurve);

                // The classification enum is narrowed to one byte like limitState.
                writer.Write((byte)vehicleClassification);
                writer.Write(maxSpeedOffset);
                writer.Write(pwmIdleLimit);

                // Switch byte layout: the function code sits in the low bits and bit 7 marks
                // ACTIVE_HIGH polarity; any other polarity leaves bit 7 clear. Function 3 with
                // active-high polarity is sent as 0x83. Function codes must stay below 0x80, or
                // they collide with the polarity bit.
                byte configValue = (byte)inputSwitch1Function;
                if (inputSwitch1Polarity == VmsInputSwitchPolarity.ACTIVE_HIGH)
                    configValue |= 0x80;
                writer.Write(configValue);

                // configValue is reused for each packed byte, so it is reset before OR-ing. Bit 0
                // is the ISA enable flag, and speed units, distance units and display style are
                // shifted in at bits 1, 2 and 3. Forward-predict assist is bit 4. With control
                // enabled, speed units 1 and everything else 0, the byte is 0x03. Each enum here
                // must be 0 or 1 to stay in its own bit.
                configValue = 0;
                configValue |= (byte)(isaControlEnabled ? 0x01 : 0x00);
                configValue |= (byte)((byte)isaSpeedUnits << 1);
                configValue |= (byte)((byte)isaDistanceUnits << 2);
                configValue |= (byte)((byte)isaDisplayStyle << 3);
                configValue |= (byte)((isaForwardPredictAssistEnabled ? 0x01 : 0x00) << 4);
                writer.Write(configValue);

                // Two speed ranges follow, each as a speed limit then its RPM adder.
                writer.Write(range1SpeedLimit);
                writer.Write(range1RpmAdder);
                writer.Write(range2SpeedLimit);
                writer.Write(range2RpmAdder);

                // HMI flag byte: bit 0 config items, bit 1 override button, bit 2 speed hold
                // button. All three enabled gives 0x07.
                configValue = 0;
                configValue |= (byte)(hmiConfigItemsEnabled ? 0x01 : 0x00);
                configValue |= (byte)((hmiOverrideButton ? 0x01 : 0x00) << 1);
                configValue |= (byte)((hmiSpeedHoldButton ? 0x01 : 0x00) << 2);
                writer.Write(configValue);

                // The sbyte cast sends a negative bias in two's complement, for example -3 mph
                // becomes -6, which is 0xFA. A bias outside -64..63 does not survive the doubling
                // into one signed byte.
                writer.Write((sbyte)(speedBias * 2));   // Protocol is in HEX spec - 1 mile/hour = 02 hex.  Basic VMS app is labeled in MPH, but converted to hex by apps layer
                writer.Write(trailerHitchSpeed);
                // The delay keeps only its low 7 bits (0 to 127 s), so 130 is sent as 2. Bit 7
                // carries the enabled flag: 10 s with override enabled is 0x8A.
                configValue = (byte)(floorPedalOverrideDelaySec & 0x7F);
                configValue |= (byte)(floorPedalOverrideEnabled ? 0x80 : 0x00);
                writer.Write(configValue);

                // Nine speed-band values are written in ascending band order. Their position in
                // the stream is their only identification.
                writer.Write(msoValuesinMph0_9);
                writer.Write(msoValuesinMph10_19);
                writer.Write(msoValuesinMph20_29);
                writer.Write(msoValuesinMph30_39);
                writer.Write(msoValuesinMph40_49);
                writer.Write(msoValuesinMph50_59);
                writer.Write(msoValuesinMph60_69);
                writer.Write(msoValuesinMph70_79);
                writer.Write(msoValuesinMph80);

                // Switch 2 uses the same packing as switch 1: the function code in the low bits
                // and bit 7 for ACTIVE_HIGH.
                configValue = (byte)inputSwitch2Function;
                if (inputSwitch2Polarity == VmsInputSwitchPolarity.ACTIVE_HIGH)
                    configValue |= 0x80;
                writer.Write(configValue);

                // The remaining settings, ending with the driver, vehicle and jurisdiction
                // identifiers, are appended in this fixed order to close the block.
                writer.Write(speedLimitLostSpeedLimit);
                writer.Write(limitedOverrideSpeedAdder);
                writer.Write(floorPedalTimeout);
                writer.Write(hmiOverride);
                writer.Write(driverID);
                writer.Write(vehicleId);
                writer.Write(jurisdictionId);

                return stream.ToArray();
            }

            /// <summary>
            /// Method is used to test the returned default values from the device, DB, and parent processes.  Does not mean that the valueas are truly in spec, only as seen from the parent app that instantiates the object.
            /// </summary>
            /// <returns></returns>
            /// 
            public override string ToString()
            {
                // The property list is fetched by reflection only on the first call and cached per
                // instance. GetProperties returns public properties only, so public fields and
                // private state never appear in the dump.
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    // A null property prints "(null)" instead of throwing when ToString is called
                    // on it.
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    // Strings are IEnumerable of chars, so they are excluded. Other collections
                    // are also listed item by item with a zero-based index under the property
                    // line, for example a byte array {5, 9} adds "0: 5" and "1: 9".
                    if (value is IEnumerable && !(value is string))
                    {
                        var i = 0;
                        foreach (var item in value as IEnumerable)
                            sb.AppendLine((i++).ToString() + ": " + item.ToString());
                    }
                }
                // A separator line ends every dump so consecutive objects written to one log stay
                // distinguishable.
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }// class VmsConfiguration

        /// <summary>
        /// Calibration progress reported by the device. The class has ParseBlock for reading,
        /// ToString for display, and no method that writes it back out as bytes.
        /// </summary>
        [Serializable]
        public class VmsCalibrationStatus
        {
            /// <summary>
            /// This is the longest error text accepted. A declared length above it yields an empty
            /// message instead of a copy.
            /// </summary>
            private const int MAX_CAL_ERROR_MSG_LEN = 128;

            public BlockPreamble preamble { get; set; }

            public VmsCalStatus calibrationStatus { get; set; }

            public byte calibrationStepPercent { get; set; }

            public byte calibrationErrorCode { get; set; }

            public byte errorMessageLength { get; set; }

            public string errorMessage { get; set; }

            public VmsCalibrationStatus()
            {
                // ParseBlock calls preamble.Parse, so an instance needs a non-null preamble. This
                // constructor supplies one with the calibration-status magic number and layout 0,
                // but leaves its length untouched.
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_CAL_STATUS;
                preamble.layout = 0;
            }

            /// <summary>
            /// Each property is taken from the source instance, with the preamble assigned as is.
            /// </summary>
            public VmsCalibrationStatus(VmsCalibrationStatus stat)
            {
                preamble = stat.preamble;
                calibrationStatus = stat.calibrationStatus;
                calibrationStepPercent = stat.calibrationStepPercent;
                calibrationErrorCode = stat.calibrationErrorCode;
                errorMessageLength = stat.errorMessageLength;
                errorMessage = stat.errorMessage;
            }

            public void ParseBlock(ref Protocol.GenericPkt pkt)
            {
                // Layout read below: preamble, status byte, step percent, error code, message
                // length, then that many ASCII bytes. The single offset threads through all the
                // reads.
                int offset = 0;
                
                preamble.Parse(ref pkt.block, ref offset);
                // The byte is cast to the enum without a range check, so an unknown status code
                // becomes an unnamed enum value rather than an error.
                calibrationStatus = (VmsCalStatus)ParseByte(ref pkt.block, ref offset);
                calibrationStepPercent = ParseByte(ref pkt.block, ref offset);
                calibrationErrorCode = ParseByte(ref pkt.block, ref offset);
                errorMessageLength = ParseByte(ref pkt.block, ref offset);

                try
                {
                    // Text is read only when the length is between 1 and 128 and the bytes fit in
                    // what remains of the block. For example, a declared length of 40 with 30
                    // bytes left gives an empty string instead of reading past the end.
                    if((errorMessageLength > 0) && (errorMessageLength <= MAX_CAL_ERROR_MSG_LEN) && ((offset + errorMessageLength) <= pkt.block.Length))
                    {
                        byte[] messageBuff = new byte[errorMessageLength];

                        // The offset is advanced past the message so it keeps pointing at the
                        // first unread byte.
                        Array.Copy(pkt.block, offset, messageBuff, 0, errorMessageLength);
                        offset += errorMessageLength;

                        // ASCII decoding turns any byte above 0x7F into '?', so non-ASCII text
                        // arrives altered rather than failing.
                        errorMessage = System.Text.Encoding.ASCII.GetString(messageBuff);
                    }
                    else
                    {
                        errorMessage = String.Empty;
                    }
                }
                catch
                {
                    // Any exception while copying or decoding the text is swallowed and replaced
                    // by this fixed message. The status, percent and code fields parsed earlier
                    // keep their values.
                    errorMessage = "Failed to parse error message!";
                }
            }

            /// <summary>
            /// A per-instance reflection cache that ToString fills on first use.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Method is used to test the returned default values from the device, DB, and parent processes.  Does not mean that the valueas are truly in spec, only as seen from the parent app that instantiates the object.
            /// </summary>
            /// <returns></returns>
            /// 
            public override string ToString()
            {
                // Same reflection dump as the other ToString overrides, run once per new object
                // because the cache is not shared between instances.
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if (value is IEnumerable && !(value is string))
                    {
                        var i = 0;
                        foreach (var item in value as IEnumerable)
                            sb.AppendLine((i++).ToString() + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }// class VmsCalibrationStatus

        /// <summary>
        /// Identity of the connected unit: serial number, part number, and application and boot
        /// versions, all filled by ParseBlock.
        /// </summary>
        [Serializable]
        public class VmsUnitInfo
        {
            private const int MAX_INFO_RESP_DATA_LEN = 128;
            /// <summary>
            /// Serial and part numbers each occupy a fixed 14-byte field. All 14 bytes are consumed
            /// regardless of their content, which keeps the version bytes after them aligned.
            /// </summary>
            private const int VMS_SERIAL_NUM_LEN = 14;
            private const int VMS_PART_NUM_LEN = 14;

            public BlockPreamble preamble { get; set; }

            public string serialNumber { get; set; }

            public string partNumber { get; set; }

            public string appVersion { get; set; }

            public string bootVersion { get; set; }

            public VmsUnitInfo()
            {
                // Besides the unit-info magic number and layout 0, this constructor presets the
                // preamble length for this block type.
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_UNIT_INFO;
                preamble.layout = 0;
                preamble.length = 41;
            }

            public VmsUnitInfo(VmsUnitInfo info)
            {
                preamble = info.preamble;
                serialNumber = info.serialNumber;
                partNumber = info.partNumber;
                appVersion = info.appVersion;
                bootVersion = info.bootVersion;
            }

            public void ParseBlock(ref Protocol.GenericPkt pkt)
            {
                // Layout read below: preamble, a 14-byte serial number, a 14-byte part number,
                // three application version bytes, then three boot version bytes.
                int offset = 0;
                byte[] buff;
                byte verMajor, verMinor, revision;

                preamble.Parse(ref pkt.block, ref offset);

                buff = new byte[VMS_SERIAL_NUM_LEN];
                // Bytes are read one by one through ParseByte so the shared offset advances by
                // exactly 14.
                for (int i = 0; i < VMS_SERIAL_NUM_LEN; i++)
                {
                    buff[i] = ParseByte(ref pkt.block, ref offset);
                }
                // ByteArrayToString decides how the fixed-width field becomes text.
                serialNumber = ByteArrayToString(buff);

                buff = new byte[VMS_PART_NUM_LEN];
                for (int i = 0; i < VMS_PART_NUM_LEN; i++)
                {
                    buff[i] = ParseByte(ref pkt.block, ref offset);
                }
                partNumber = ByteArrayToString(buff);

                verMajor = ParseByte(ref pkt.block, ref offset);
                verMinor = ParseByte(ref pkt.block, ref offset);
                revision = ParseByte(ref pkt.block, ref offset);
                // Version bytes are joined with dots and no padding, so major 2, minor 10,
                // revision 5 gives "2.10.5".
                appVersion = verMajor.ToString() + "." + verMinor.ToString() + "." + revision.ToString();

                // The boot version's three bytes follow immediately after the application
                // version's and are formatted the same way.
                verMajor = ParseByte(ref pkt.block, ref offset);
                verMinor = ParseByte(ref pkt.block, ref offset);
                revision = ParseByte(ref pkt.block, ref offset);
                bootVersion = verMajor.ToString() + "." + verMinor.ToString() + "." + revision.ToString();
            }


            /// <summary>
            /// A per-instance cache for ToString, starting null.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Method is used to test the returned default values from the device, DB, and parent processes.  Does not mean that the valueas are truly in spec, only as seen from the parent app that instantiates the object.
            /// </summary>
            /// <returns></returns>
            /// 
            public override string ToString()
            {
                // Same reflection dump; serialNumber and the other string properties print as
                // text, not item by item, because strings are excluded from enumeration.
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if (value is IEnumerable && !(value is string))
                    {
                        var i = 0;
                        foreach (var item in value as IEnumerable)
                            sb.AppendLine((i++).ToString() + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }// class VmsUnitInfo

    /// <summary>
    /// Override usage data in two groups of ten uint values: limits first, then current values.
    /// Each group covers floored pedal, pedal pump, input switch 1, input switch 2 and HMI invoke,
    /// by duration and by count. ParseBlock and ToByteArray use the same field order.
    /// </summary>
    [Serializable]
        public class VmsOverrideLimits
        {
            /// <summary>
            /// These are the two preamble lengths for this block, one for each direction.
            /// ToByteArray always stamps the transmit length.
            /// </summary>
            public const int OVERRIDE_LIMIT_RECEIVE_BLOCK_LEN = 87;
            public const int OVERRIDE_LIMIT_TRANSMIT_BLOCK_LEN = 47;

            public BlockPreamble preamble { get; set; }

            [UnifiedOption("flooredPedalDurationLimit", typeof(int))]
            public uint flooredPedalDurationLimit { get; set; }

            [UnifiedOption("pedalPumpDurationLimit", typeof(int))]
            public uint pedalPumpDurationLimit { get; set; }

            [UnifiedOption("inputSw1DurationLimit", typeof(int))]
            public uint inputSw1DurationLimit { get; set; }

            [UnifiedOption("inputSw2DurationLimit", typeof(int))]
            public uint inputSw2DurationLimit { get; set; }

            [UnifiedOption("hmiInvokeDurationLimit", typeof(int))]
            public uint hmiInvokeDurationLimit { get; set; }

            [UnifiedOption("flooredPedalCountLimit", typeof(int))]
            public uint flooredPedalCountLimit { get; set; }

            [UnifiedOption("pedalPumpCountLimit", typeof(int))]
            public uint pedalPumpCountLimit { get; set; }

            [UnifiedOption("inputSw1CountLimit", typeof(int))]
            public uint inputSw1CountLimit { get; set; }

            [UnifiedOption("inputSw2CountLimit", typeof(int))]
            public uint inputSw2CountLimit { get; set; }

            [UnifiedOption("hmiInvokeCountLimit", typeof(int))]
            public uint hmiInvokeCountLimit { get; set; }

            public uint flooredPedalDurationValue { get; set; }

            public uint pedalPumpDurationValue { get; set; }

            public uint inputSw1DurationValue { get; set; }

            public uint inputSw2DurationValue { get; set; }

            public uint hmiInvokeDurationValue { get; set; }

            public uint flooredPedalCountValue { get; set; }

            public uint pedalPumpCountValue { get; set; }

            public uint inputSw1CountValue { get; set; }

            public uint inputSw2CountValue { get; set; }

            public uint hmiInvokeCountValue { get; set; }

            public VmsOverrideLimits()
            {
                // A new instance starts with the override-limits magic number, layout 0 and the
                // transmit length, so it is ready for ToByteArray without a parse.
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_OVERRIDE_LIMITS;
                preamble.layout = 0;
                preamble.length = OVERRIDE_LIMIT_TRANSMIT_BLOCK_LEN;

            }

            /// <summary>
            /// Copies all twenty limit and value properties plus the preamble from the source
            /// instance.
            /// </summary>
            public VmsOverrideLimits(VmsOverrideLimits limits)
            {
                preamble = limits.preamble;
                flooredPedalDurationLimit = limits.flooredPedalDurationLimit;
                pedalPumpDurationLimit = limits.pedalPumpDurationLimit;
                inputSw1DurationLimit = limits.inputSw1DurationLimit;
                inputSw2DurationLimit = limits.inputSw2DurationLimit;
                hmiInvokeDurationLimit = limits.hmiInvokeDurationLimit;
                flooredPedalCountLimit = limits.flooredPedalCountLimit;
                pedalPumpCountLimit = limits.pedalPumpCountLimit;
                inputSw1CountLimit = limits.inputSw1CountLimit;
                inputSw2CountLimit = limits.inputSw2CountLimit;
                hmiInvokeCountLimit = limits.hmiInvokeCountLimit;
                flooredPedalDurationValue = limits.flooredPedalDurationValue;
                pedalPumpDurationValue = limits.pedalPumpDurationValue;
                inputSw1DurationValue = limits.inputSw1DurationValue;
                inputSw2DurationValue = limits.inputSw2DurationValue;
                hmiInvokeDurationValue = limits.hmiInvokeDurationValue;
                flooredPedalCountValue = limits.flooredPedalCountValue;
                pedalPumpCountValue = limits.pedalPumpCountValue;
                inputSw1CountValue = limits.inputSw1CountValue;
                inputSw2CountValue = limits.inputSw2CountValue;
                hmiInvokeCountValue = limits.hmiInvokeCountValue;
            }

            public void ParseBlock(ref Protocol.GenericPkt pkt)
            {
                // Twenty uint32 fields follow the preamble, 80 bytes in total: the ten limits,
                // then the ten values.
                int offset = 0;

                preamble.Parse(ref pkt.block, ref offset);
                flooredPedalDurationLimit = ParseUInt32(ref pkt.block, ref offset);
                pedalPumpDurationLimit = ParseUInt32(ref pkt.block, ref offset);
                inputSw1DurationLimit = ParseUInt32(ref pkt.block, ref offset);
                inputSw2DurationLimit = ParseUInt32(ref pkt.block, ref offset);
                hmiInvokeDurationLimit = ParseUInt32(ref pkt.block, ref offset);
                flooredPedalCountLimit = ParseUInt32(ref pkt.block, ref offset);
                pedalPumpCountLimit = ParseUInt32(ref pkt.block, ref offset);
                inputSw1CountLimit = ParseUInt32(ref pkt.block, ref offset);
                inputSw2CountLimit = ParseUInt32(ref pkt.block, ref offset);
                hmiInvokeCountLimit = ParseUInt32(ref pkt.block, ref offset);
                flooredPedalDurationValue = ParseUInt32(ref pkt.block, ref offset);
                pedalPumpDurationValue = ParseUInt32(ref pkt.block, ref offset);
                inputSw1DurationValue = ParseUInt32(ref pkt.block, ref offset);
                inputSw2DurationValue = ParseUInt32(ref pkt.block, ref offset);
                hmiInvokeDurationValue = ParseUInt32(ref pkt.block, ref offset);
                flooredPedalCountValue = ParseUInt32(ref pkt.block, ref offset);
                pedalPumpCountValue = ParseUInt32(ref pkt.block, ref offset);
                inputSw1CountValue = ParseUInt32(ref pkt.block, ref offset);
                inputSw2CountValue = ParseUInt32(ref pkt.block, ref offset);
                hmiInvokeCountValue = ParseUInt32(ref pkt.block, ref offset);
            }

            /// <summary>
            /// Writes the preamble and then all twenty uint fields in the same order ParseBlock
            /// reads them.
            /// </summary>
            public byte[] ToByteArray()
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);

                // The length is reset on every call because the preamble may hold a different one,
                // for example after this instance was filled from a received block.
                preamble.length = OVERRIDE_LIMIT_TRANSMIT_BLOCK_LEN;
                writer.Write(preamble.ToByteArray());
                // BinaryWriter writes each uint as four little-endian bytes, so a limit of 300
                // becomes 2C 01 00 00.
                writer.Write(flooredPedalDurationLimit);
                writer.Write(pedalPumpDurationLimit);
                writer.Write(inputSw1DurationLimit);
                writer.Write(inputSw2DurationLimit);
                writer.Write(hmiInvokeDurationLimit);
                writer.Write(flooredPedalCountLimit);
                writer.Write(pedalPumpCountLimit);
                writer.Write(inputSw1CountLimit);
                writer.Write(inputSw2CountLimit);
                writer.Write(hmiInvokeCountLimit);
                // The ten current values follow the limits, matching the read order in ParseBlock.
                writer.Write(flooredPedalDurationValue);
                writer.Write(pedalPumpDurationValue);
                writer.Write(inputSw1DurationValue);
                writer.Write(inputSw2DurationValue);
                writer.Write(hmiInvokeDurationValue);
                writer.Write(flooredPedalCountValue);
                writer.Write(pedalPumpCountValue);
                writer.Write(inputSw1CountValue);
                writer.Write(inputSw2CountValue);
                writer.Write(hmiInvokeCountValue);

                return stream.ToArray();
            }

            public bool LimitsMatch(VmsOverrideLimits other)
            {
                // A null argument never matches, and the same instance always does.
                if (other == null) return false;
                if (ReferenceEquals(this, other)) return true;

                // Only the magic number, layout and the ten limits are compared. Preamble length
                // and the ten current values are ignored, so a received block with length 87 and a
                // locally built one with length 47 match when their limits agree, whatever their
                // counters say.
                return preamble.magicNumber == other.preamble.magicNumber &&
                       preamble.layout == other.preamble.layout &&
                       flooredPedalDurationLimit == other.flooredPedalDurationLimit &&
                       pedalPumpDurationLimit == other.pedalPumpDurationLimit &&
                       inputSw1DurationLimit == other.inputSw1DurationLimit &&
                       inputSw2DurationLimit == other.inputSw2DurationLimit &&
                       hmiInvokeDurationLimit == other.hmiInvokeDurationLimit &&
                       flooredPedalCountLimit == other.flooredPedalCountLimit &&
                       pedalPumpCountLimit == other.pedalPumpCountLimit &&
                       inputSw1CountLimit == other.inputSw1CountLimit &&
                       inputSw2CountLimit == other.inputSw2CountLimit &&
                       hmiInvokeCountLimit == other.hmiInvokeCountLimit;
            }

            /// <summary>
            /// A per-instance cache for ToString, filled lazily.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Method is used to test the returned default values from the device, DB, and parent processes.  Does not mean that the valueas are truly in spec, only as seen from the parent app that instantiates the object.
            /// </summary>
            /// <returns></returns>
            /// 
            public override string ToString()
            {
                // Same reflection dump; both limit and value properties are listed, since all of
                // them are public.
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if (value is IEnumerable && !(value is string))
                    {
                        var i = 0;
                        foreach (var item in value as IEnumerable)
                            sb.AppendLine((i++).ToString() + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }// class VmsOverrideLimits

    /// <summary>
    /// Live status snapshot decoded from an ISAM status block: vehicle bus settings, GPS, cellular
    /// and Wi-Fi link state, and vehicle speed. It only has ParseBlock, no writer.
    /// </summary>
    [Serializable]
        public class IsamStatus
        {
            /// <summary>
            /// The SSID always occupies 33 bytes in the status block, whatever the name's length.
            /// </summary>
            private const int WIFI_SSID_LEN = 33;
            /// <summary>
            /// Coordinates arrive as signed integers in millionths of a degree, and dividing by
            /// this factor yields degrees.
            /// </summary>
            private const float GPS_SCALE_FACTOR = 1000000.0f;

            public BlockPreamble preamble { get; set; }
            public VmsVehicleCommProtocol vehicleComProtocol { get; set; }
            public VmsCanBaudRate canBaud { get; set; }
            public VmsCanMode canMode { get; set; } 
            public float roadSpeed_GPS_CmPS { get; set; }      // cm/s
            public float roadSpeed_GPS_MPH { get; set; }        // mph
            public ushort engineSpeed { get; set; }
            public bool gpsConnected { get; set; }
            public float gpsHDOP { get; set; }             // 0.0-25.5            
            public float gpsLatitude { get; set; }         // deg
            public float gpsLongitude { get; set; }            // deg
            public byte adasSpeedLimit { get; set; }
            public bool cellConnected { get; set; }
            public byte cellSignalStrength { get; set; }
            public bool wifiConnected { get; set; }
            public byte wifiSignalStrength { get; set; }
            public string wifiSSID { get; set; }
            public bool trackingServerConnected { get; set; }
            public bool adasActive { get; set; }
            public bool loggingActive { get; set; }
            public string wifiIpAddress { get; set; }

            public float roadSpeed_Vehicle_KmPH { get; set; } // From CAN
            public float roadSpeed_Vehicle_MPH { get; set; }  // From CAN

            public IsamStatus()
            {
                // Presets the preamble with the ISAM status magic number, layout 0 and this
                // block's length.
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_ISAM_STATUS;
                preamble.layout = 0;
                preamble.length = 168;
            }

            /// <summary>
            /// Copies every decoded property, including the derived mph speeds, from the source
            /// snapshot.
            /// </summary>
            public IsamStatus(IsamStatus stat)
            {
                preamble = stat.preamble;
                vehicleComProtocol = stat.vehicleComProtocol;
                canBaud = stat.canBaud;
                canMode = stat.canMode;
                roadSpeed_GPS_CmPS = stat.roadSpeed_GPS_CmPS;
                roadSpeed_GPS_MPH = stat.roadSpeed_GPS_MPH;
                engineSpeed = stat.engineSpeed;
                gpsConnected = stat.gpsConnected;
                gpsHDOP = stat.gpsHDOP;
                gpsLatitude = stat.gpsLatitude;
                gpsLongitude = stat.gpsLongitude;
                adasSpeedLimit = stat.adasSpeedLimit;
                cellConnected = stat.cellConnected;
                cellSignalStrength = stat.cellSignalStrength;
                wifiConnected = stat.wifiConnected;
                wifiSignalStrength = stat.wifiSignalStrength;
                wifiSSID = stat.wifiSSID;
                trackingServerConnected = stat.trackingServerConnected;
                adasActive = stat.adasActive;   
                loggingActive = stat.loggingActive;
                wifiIpAddress = stat.wifiIpAddress;
                roadSpeed_Vehicle_KmPH = stat.roadSpeed_Vehicle_KmPH;
                roadSpeed_Vehicle_MPH = stat.roadSpeed_Vehicle_MPH;
            }

            public void ParseBlock(ref Protocol.GenericPkt pkt)
            {
                // Fields are read strictly in wire order. Derived values, such as the mph speeds
                // and the formatted IP address, are computed as soon as their raw bytes are read.
                int offset = 0;
                byte[] buff;
                byte statFlags;

                preamble.Parse(ref pkt.block, ref offset);
                vehicleComProtocol = (VmsVehicleCommProtocol)ParseByte(ref pkt.block, ref offset);
                // A single flags byte carries two settings. Bit 0 is the CAN baud rate and bits 6
                // and 7 are the CAN mode; bits 1 to 5 are ignored. For example, 0x41 gives baud 1
                // and mode 1.
                statFlags = ParseByte(ref pkt.block, ref offset);
                canBaud = (VmsCanBaudRate)(statFlags & 0x01);
                canMode = (VmsCanMode)((statFlags >> 6) & 0x03);
                // GPS speed is a 16-bit count of cm/s. Multiplying by 0.0223694 gives mph, so 1000
                // cm/s is about 22.37 mph.
                roadSpeed_GPS_CmPS = ParseUInt16(ref pkt.block, ref offset);
                roadSpeed_GPS_MPH = roadSpeed_GPS_CmPS * 0.0223694f;  // Convert cm/s to mph
                engineSpeed = ParseUInt16(ref pkt.block, ref offset);
                gpsConnected = ParseBool(ref pkt.block, ref offset);
                // HDOP is sent in tenths, so a raw 37 becomes 3.7 and the largest byte, 255,
                // becomes 25.5.
                gpsHDOP = ParseByte(ref pkt.block, ref offset) / 10.0f;
                // Both coordinates are read as raw unsigned values first, latitude then longitude,
                // and converted afterwards.
                uint rawLat = ParseUInt32(ref pkt.block, ref offset);
                uint rawLon = ParseUInt32(ref pkt.block, ref offset);
                gpsLatitude = ConvertGpsCoordinate(rawLat);
                gpsLongitude = ConvertGpsCoordinate(rawLon);
                adasSpeedLimit = ParseByte(ref pkt.block, ref offset);
                cellConnected = ParseBool(ref pkt.block, ref offset);
                cellSignalStrength = ParseByte(ref pkt.block, ref offset);
                wifiConnected = ParseBool(ref pkt.block, ref offset);
                wifiSignalStrength = ParseByte(ref pkt.block, ref offset);
                
                // All 33 SSID bytes are always consumed, keeping the following fields aligned even
                // for short names. The text stops at the first zero byte, or takes all 33 bytes if
                // none is present. "Depot" followed by zeros yields "Depot".
                buff = new byte[WIFI_SSID_LEN];
                for (int i = 0; i < WIFI_SSID_LEN;  i++)
                {
                    buff[i] = ParseByte(ref pkt.block, ref offset);
                }
                wifiSSID = Encoding.ASCII.GetString(buff, 0, Array.IndexOf(buff, (byte)0) >= 0 ? Array.IndexOf(buff, (byte)0) : buff.Length);
                trackingServerConnected = ParseBool(ref pkt.block, ref offset);
                adasActive = ParseBool(ref pkt.block, ref offset);
                loggingActive = ParseBool(ref pkt.block, ref offset);
                for (int i = 0; i < 4; i++)
                {
                    buff[i] = ParseByte(ref pkt.block, ref offset);
                }
                wifiIpAddress = $"{buff[0]}.{buff[1]}.{buff[2]}.{buff[3]}";

                // Vehicle speed is a single byte of km/h, so 0 to 255. Multiplying by 0.621371
                // gives mph, so 100 km/h is about 62.14 mph.
                roadSpeed_Vehicle_KmPH = ParseByte(ref pkt.block, ref offset);
                roadSpeed_Vehicle_MPH = roadSpeed_Vehicle_KmPH * 0.621371f;  // Convert km/h to MPH
            }

            /// <summary>
            /// A per-instance cache for ToString, left null until the first dump.
            /// </summary>
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Method is used to test the returned default values from the device, DB, and parent processes.  Does not mean that the valueas are truly in spec, only as seen from the parent app that instantiates the object.
            /// </summary>
            /// <returns></returns>
            /// 
            public override string ToString()
            {
                // Same reflection dump; the float speeds and coordinates print with the default
                // float formatting.
                if (_PropertyInfos == null)
                    _PropertyInfos = GetType().GetProperties();

                var sb = new StringBuilder();

                foreach (var info in _PropertyInfos)
                {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if (value is IEnumerable && !(value is string))
                    {
                        var i = 0;
                        foreach (var item in value as IEnumerable)
                            sb.AppendLine((i++).ToString() + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }

            /// <summary>
            /// Reinterprets the unsigned value as a two's-complement 32-bit integer and scales it
            /// to degrees. Anything above int.MaxValue has 2^32 subtracted, so 4293967296 becomes
            /// -1000000, which is -1.0 degree. A raw 45123456 stays positive and gives 45.123456.
            /// </summary>
            private static float ConvertGpsCoordinate(uint value)
            {
                // Convert UINT32 to signed 32-bit integer
                long signedValue = value > int.MaxValue ? (long)value - 0x100000000L : (long)value;
                return signedValue / GPS_SCALE_FACTOR; // Convert to actual float
            }
        }// class IsamStatus

        [Serializable]
        public partial class IsamConfiguration
        {
            /// <summary>
            /// This SSID width is the same 33 bytes that IsamStatus reads for its SSID field.
            /// </summary>
            private const int WIFI_SSID_LEN = 33;
            private const int WIFI_SSID_PASSWORD_LEN = 65;

            public Protocol.BlockPreamble preamble { get; set; }

            [UnifiedOption("hardAccelThreshold", typeof(double))]
            public float hardAccelThreshold { get; set; }               // g's

            [UnifiedOption("hardBrakeThreshold", typeof(double))]
            public float hardBrakeThreshold { get; set; }         // g's

            [UnifiedOption("overspeedThreshold", typeof(int))]
            public byte overspeedThreshold { get; set; }            // mph

            [UnifiedOption("wifiSSID_1", typeof(string))]
            public string wifiSSID_1 { get; set; }                  

            [UnifiedOption("wifiPassword_1", typeof(string))]
            public string wifiPassword_1 { get; set; }

            [UnifiedOption("wifiSSID_2", typeof(string))]
            public string wifiSSID_2 { get; set; }

            [UnifiedOption("wifiPassword_2", typeof(string))]
            public string wifiPassword_2 { get; set; }

            [UnifiedOption("wifiSSID_3", typeof(string))]
            public string wifiSSID_3 { get; set; }

            [UnifiedOption("wifiPassword_3", typeof(string))]
            public string wifiPassword_3 { get; set; }

            [UnifiedOption("wifiSSID_4", typeof(string))]
            public string wifiSSID_4 { get; set; }

            [UnifiedOption("wifiPassword_4", typeof(string))]
            public string wifiPassword_4 { get; set; }

            [UnifiedOption("tripLoggingEnabled", typeof(bool))]
            public bool tripLoggingEnabled { get; set; }

            //----------------------------------------------------------------------
            public IsamConfiguration()
            {
                // A fresh configuration carries the ISAM config magic number, layout 0 and this
                // block's length. All four SSID/password slots start as empty strings rather than
                // null, so a new instance holds no null string settings. The defaults are both g
                // thresholds at 4.0, an overspeed threshold of 20 and trip logging off.
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_VMS_ISAM_CONFIG;
                preamble.layout = 0;
                preamble.length = 503;
                wifiSSID_1 = "";
                wifiSSID_2 = "";
                wifiSSID_3 = "";
                wifiSSID_4 = "";
                wifiPassword_1 = "";
                wifiPassword_2 = "";
                wifiPassword_3 = "";
                wifiPassword_4 = "";
                hardAccelThreshold = 4.0f;                
                hardBrakeThreshold = 4.0f;       
                overspeedThreshold = 20;   
                tripLoggingEnabled = false;
            }

            private PropertyInfo[] _PropertyInfos = null;
        }// class IsamConfiguration
    }
}
