/*
 * Binary blocks exchanged with the handset family are modelled here: each class reads its fields
 * from a byte array through a shared index and writes them back in the same order with a
 * BinaryWriter, which is little-endian and adds no length prefixes. Nested blocks compose by
 * delegation. EventPacket writes a BlockPreamble followed by an Event, Blow ends with a
 * DateTime250, and GpsData carries a DateTime250 fix time. Event unpacks its 16-bit id and detail
 * words into a source device, a test type and a scaled reading. Most classes also dump their
 * public properties by reflection in ToString for logging.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace L250_DLL {

    public partial class Protocol {

        //*****************************************************************************
        // Miscellaneous Blocks

        #region Miscellaneous Blocks

        public partial class BinaryImage {
            /// <summary>
            /// Lists every public property as "Name: value" on its own line, then each element of
            /// any enumerable property on an indexed line, and ends with a separator line.
            /// </summary>
            public override string ToString() {
                // The reflected property list is fetched on the first call and cached per
                // instance, so later calls skip GetProperties.
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    // Strings are IEnumerable of char, so they are excluded here; otherwise each
                    // character would be printed on its own indexed line.
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Request block made of a preamble plus an inclusive-or-exclusive address range, written
        /// as two 32-bit values after the preamble bytes.
        /// </summary>
        public class BinaryImageRequest {
            /// <summary>
            /// Fixed size reported by BlockSize; the two addresses account for 8 of the 15 bytes.
            /// The value is not derived from ToBytesArray, so it must be changed by hand if a field
            /// is added.
            /// </summary>
            const ushort blockLength = 15;

            public BlockPreamble preamble { get; set; }
            public uint startAddress { get; set; }
            public uint endAddress { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            public BinaryImageRequest() { preamble = new BlockPreamble(); }
            /// <summary>
            /// Output order is preamble bytes, then startAddress, then endAddress, each address as
            /// 4 little-endian bytes.
            /// </summary>
            public byte[] ToBytesArray() {
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(preamble.ToByteArray());
                bw.Write(startAddress);
                bw.Write(endAddress);
                return ms.ToArray();
            }

            /// <summary>
            /// Returns the declared constant, not the length of the array ToBytesArray actually
            /// produces.
            /// </summary>
            public ushort BlockSize() {
                return blockLength;
            }
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Describes an application image: address range, two checksums and a bootloader version,
        /// all 32-bit, following the preamble.
        /// </summary>
        public class AppDescriptor {
            /// <summary>
            /// 27 bytes are the preamble plus the five 4-byte fields (20 bytes); the constructor
            /// copies this into preamble.length.
            /// </summary>
            private ushort blockLength = 27;

            public BlockPreamble preamble { get; set; }
            public uint startAddress { get; set; }
            public uint endAddress { get; set; }
            public uint pcChecksum { get; set; }
            public uint targetChecksum { get; set; }
            public uint bootloaderVersion { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Pre-fills the preamble so a freshly built descriptor already carries the
            /// app-descriptor magic number, its length and layout 0 before ToByteArray is called.
            /// </summary>
            public AppDescriptor() {
                preamble = new BlockPreamble();
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_APP_DESCRIPTOR;
                preamble.length = blockLength;
                preamble.layout = 0;
            }

            public ushort BlockSize() {
                return blockLength;
            }
            /// <summary>
            /// Reads from offset 0 of the packet's block, so the block must begin with this
            /// descriptor's preamble. The field order must match ToByteArray, because every read
            /// uses the same index.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int index = 0;
                preamble.Parse(ref pkt.block, ref index);
                startAddress = ParseUInt32(ref pkt.block, ref index);
                endAddress = ParseUInt32(ref pkt.block, ref index);
                pcChecksum = ParseUInt32(ref pkt.block, ref index);
                targetChecksum = ParseUInt32(ref pkt.block, ref index);
                bootloaderVersion = ParseUInt32(ref pkt.block, ref index);
            }
            /// <summary>
            /// Writes the same six items in the same order that ParseBlock reads them, so a parsed
            /// descriptor round-trips to the same layout.
            /// </summary>
            public byte[] ToByteArray() {
                MemoryStream ms = new MemoryStream();
                var bw = new BinaryWriter(ms);
                bw.Write(this.preamble.ToByteArray());
                bw.Write(this.startAddress);
                bw.Write(this.endAddress);
                bw.Write(this.pcChecksum);
                bw.Write(this.targetChecksum);
                bw.Write(this.bootloaderVersion);
                return ms.ToArray();
            }
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Wraps one Event behind a preamble, and both parts are parsed and written back to back.
        /// </summary>
        public class EventPacket {
            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// 23 bytes are the preamble followed by the 16-byte Event (6 date bytes, 4 reference,
            /// 2 id, 2 detail, 2 CRC).
            /// </summary>
            private ushort blockSize = 23;

            public BlockPreamble preamble { get; set; }
            public Event newEvent { get; set; }

            public EventPacket() {
                preamble = new BlockPreamble();
                newEvent = new Event();
                preamble.length = blockSize;
            }

            public ushort BlockSize() {
                return blockSize;
            }

            /// <summary>
            /// The caller's index is passed through, so after this call it sits just past the
            /// event's CRC and the next block can be read from the same buffer.
            /// </summary>
            public void Parse(ref byte[] block, ref int index) {
                preamble.Parse(ref block, ref index);
                newEvent.Parse(ref block, ref index);
            }

            /// <summary>
            /// Concatenates the preamble bytes and the event's 16 bytes with no separator.
            /// </summary>
            public byte[] ToByteArray() {
                MemoryStream ms = new MemoryStream();
                var bw = new BinaryWriter(ms);
                bw.Write(preamble.ToByteArray());
                bw.Write(newEvent.ToByteArray());
                return ms.ToArray();
            }
            /// <summary>
            /// Unlike the other dumps, enumerable properties are not expanded here; newEvent and
            /// preamble appear through their own ToString.
            /// </summary>
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Options block without a preamble: 4-byte serial, 2-byte jurisdiction, 8-byte vehicle id
        /// and a 1-byte flag, 15 bytes in all.
        /// </summary>
        public class BluetoothOptions {
            public uint serialNumber { get; set; }
            public ushort jurisdictionID { get; set; }
            public ulong vehicleID { get; set; }
            public byte locationEnabled { get; set; }

            /// <summary>
            /// Reads the four fields in wire order through the shared index; the caller positions
            /// index at the start of these 15 bytes.
            /// </summary>
            public void Parse(ref byte[] block, ref int index) {
                serialNumber = ParseUInt32(ref block, ref index);
                jurisdictionID = ParseUInt16(ref block, ref index);
                vehicleID = ParseUInt64(ref block, ref index);
                locationEnabled = ParseByte(ref block, ref index);
            }

            /// <summary>
            /// Mirrors Parse field for field, and BinaryWriter's overloads give 4, 2, 8 and 1 bytes
            /// for these types.
            /// </summary>
            public byte[] ToByteArray() {
                MemoryStream ms = new MemoryStream();
                var bw = new BinaryWriter(ms);
                bw.Write(serialNumber);
                bw.Write(jurisdictionID);
                bw.Write(vehicleID);
                bw.Write(locationEnabled);
                return ms.ToArray();
            }

            /// <summary>
            /// Prints only the top-level properties, with no expansion of enumerables and no cached
            /// separator logic beyond the final line.
            /// </summary>
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }

            private PropertyInfo[] _PropertyInfos = null;
        }

        #endregion

        //*****************************************************************************
        // Test Blocks

        #region Test Blocks

        public class FcAnalysis {
            public BlockPreamble preamble { get; set; }

            // Block Data
            public float response { get; set; }
            public float baseline { get; set; }
            public float sensorValue { get; set; }
            public ushort startIndex { get; set; }
            public ushort stopIndex { get; set; }
            public ushort peakIndex { get; set; }
            public float peakValue { get; set; }
            public uint integratedArea { get; set; }
            public float calFactor { get; set; }
            public float bracFloat { get; set; }
            public ushort brac { get; set; }
            public float integrationPercent { get; set; }
            public ushort earlyPeakIndex { get; set; }
            public ushort addInfo { get; set; }
            public float impedance { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Sets layout 3 and the analysis-method magic number; the preamble length is left to
            /// whatever BlockPreamble defaults to.
            /// </summary>
            public FcAnalysis() {
                preamble = new BlockPreamble();
                preamble.layout = 3;
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_ANALYSIS_METHOD;
            }
            /// <summary>
            /// Same field sequence as Parse, but it starts at offset 0 of the packet's block and
            /// takes the firmware version from the packet preamble instead of a parameter.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int index = 0;
                preamble.Parse(ref pkt.block, ref index);
                response = ParseFloat(ref pkt.block, ref index);
                baseline = ParseFloat(ref pkt.block, ref index);
                sensorValue = ParseFloat(ref pkt.block, ref index);
                startIndex = ParseUInt16(ref pkt.block, ref index);
                stopIndex = ParseUInt16(ref pkt.block, ref index);
                peakIndex = ParseUInt16(ref pkt.block, ref index);
                peakValue = ParseFloat(ref pkt.block, ref index);
                integratedArea = ParseUInt32(ref pkt.block, ref index);
                calFactor = ParseFloat(ref pkt.block, ref index);
                bracFloat = ParseFloat(ref pkt.block, ref index);
                brac = ParseUInt16(ref pkt.block, ref index);
                integrationPercent = ParseFloat(ref pkt.block, ref index);
                earlyPeakIndex = ParseUInt16(ref pkt.block, ref index);
                addInfo = ParseUInt16(ref pkt.block, ref index);
                
                // Impedance is read only for versions 1070 through 1099 inclusive. For example,
                // 1085 consumes 4 more bytes as a float, while 1069 or 1100 leaves index untouched
                // and stores 0.
                if( pkt.pktPreamble.fwVersion >=1070 && pkt.pktPreamble.fwVersion < 1100)
                    impedance = ParseFloat(ref pkt.block, ref index);
                else
                    impedance = 0f;
            }

            /// <summary>
            /// The default of 1100 lies outside the impedance range, so a caller that omits
            /// fwVersion gets impedance 0 and no extra bytes consumed. Pass the real version when
            /// parsing blocks from older firmware.
            /// </summary>
            public void Parse(ref byte[] block, ref int index, ushort fwVersion = 1100) {
                preamble.Parse(ref block, ref index);
                response = ParseFloat(ref block, ref index);
                baseline = ParseFloat(ref block, ref index);
                sensorValue = ParseFloat(ref block, ref index);
                startIndex = ParseUInt16(ref block, ref index);
                stopIndex = ParseUInt16(ref block, ref index);
                peakIndex = ParseUInt16(ref block, ref index);
                peakValue = ParseFloat(ref block, ref index);
                integratedArea = ParseUInt32(ref block, ref index);
                calFactor = ParseFloat(ref block, ref index);
                bracFloat = ParseFloat(ref block, ref index);
                brac = ParseUInt16(ref block, ref index);
                integrationPercent = ParseFloat(ref block, ref index);
                earlyPeakIndex = ParseUInt16(ref block, ref index);
                addInfo = ParseUInt16(ref block, ref index);

                // Impedance is only present in a range of firmware versions,
                // so need to check the firmware version.
                if(fwVersion >= 1070 && fwVersion < 1100)
                    impedance = ParseFloat(ref block, ref index);
                else
                    impedance = 0f;
            }
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Breath sample block: pressure extremes, three temperatures, heater state, integrated
        /// volume and a 6-byte test timestamp, after the preamble.
        /// </summary>
        public class Blow {
            public BlockPreamble preamble { get; set; }
            public int highestBreathPressure { get; set; }
            public int lowestBreathPressure { get; set; }
            public float initialBreathTemp { get; set; }
            public float cellCaseTemp { get; set; }
            public float cellInternalTemp { get; set; }
            public HandsetStatus.eHeaterState heaterState { get; set; }
            public uint integratedVolume { get; set; }
            public float finalBreathTemp { get; set; }
            public DateTime250 timeOfTest { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Uses layout 1 and the blow-block magic number, and creates timeOfTest so the parse
            /// methods can fill it in place instead of hitting a null reference.
            /// </summary>
            public Blow() {
                preamble = new BlockPreamble();
                preamble.layout = 1;
                preamble.magicNumber = MagicNumber.PRO_MAGIC_NUMBER_BLOW_BLOCK;
                timeOfTest = new DateTime250();
            }

            /// <summary>
            /// Starts at offset 0 of the packet's block; the sequence must stay identical to Parse
            /// below so both entry points decode the same layout.
            /// </summary>
            public void ParseBlock(ref GenericPkt pkt) {
                int index = 0;
                preamble.Parse(ref pkt.block, ref index);
                highestBreathPressure = ParseInt32(ref pkt.block, ref index);
                lowestBreathPressure = ParseInt32(ref pkt.block, ref index);
                initialBreathTemp = ParseFloat(ref pkt.block, ref index);
                cellCaseTemp = ParseFloat(ref pkt.block, ref index);
                cellInternalTemp = ParseFloat(ref pkt.block, ref index);
                // Heater state occupies one byte on the wire and is cast straight to the enum, so
                // unknown byte values become unnamed enum values rather than errors.
                heaterState = (HandsetStatus.eHeaterState)ParseByte(ref pkt.block, ref index);
                integratedVolume = ParseUInt32(ref pkt.block, ref index);
                finalBreathTemp = ParseFloat(ref pkt.block, ref index);
                timeOfTest.Parse(ref pkt.block, ref index);
            }

            /// <summary>
            /// Index-based variant for reading a blow block embedded at any offset; timeOfTest is
            /// parsed last, consuming its 6 bytes.
            /// </summary>
            public void Parse(ref byte[] block, ref int index) {
                preamble.Parse(ref block, ref index);
                highestBreathPressure = ParseInt32(ref block, ref index);
                lowestBreathPressure = ParseInt32(ref block, ref index);
                initialBreathTemp = ParseFloat(ref block, ref index);
                cellCaseTemp = ParseFloat(ref block, ref index);
                cellInternalTemp = ParseFloat(ref block, ref index);
                heaterState = (HandsetStatus.eHeaterState)ParseByte(ref block, ref index);
                integratedVolume = ParseUInt32(ref block, ref index);
                finalBreathTemp = ParseFloat(ref block, ref index);
                timeOfTest.Parse(ref block, ref index);
            }
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString());
                    }
                }
                sb.AppendLine("----------------------------------------------------------------------");
                return sb.ToString();
            }
        }

        #endregion

        //*****************************************************************************
        // Do not delete these
        public class DateTime250 {
            /// <summary>
            /// Each part is one byte; year holds an offset from 2000, as ToSystemDateTime and
            /// FromSystemDateTime show.
            /// </summary>
            public byte year { get; set; }
            public byte month { get; set; }
            public byte day { get; set; }
            public byte hour { get; set; }
            public byte minute { get; set; }
            public byte second { get; set; }

            /// <summary>
            /// Chains to the optional-argument constructor with all zeros, giving the all-zero date
            /// that isNull and isValid treat as empty or invalid.
            /// </summary>
            public DateTime250() : this(0, 0, 0, 0, 0, 0) { }
            private PropertyInfo[] _PropertyInfos = null;

            public DateTime250(byte newYear = 0, byte newMon = 0, byte newDay = 0, byte newHour = 0, byte newMin = 0, byte newSec = 0) {
                year = newYear;
                month = newMon;
                day = newDay;
                hour = newHour;
                minute = newMin;
                second = newSec;
            }

            /// <summary>
            /// Copies all six fields into a new object so the copy can be changed independently; a
            /// null argument throws on the first field access.
            /// </summary>
            public DateTime250(DateTime250 date) {
                year = date.year;
                month = date.month;
                day = date.day;
                hour = date.hour;
                minute = date.minute;
                second = date.second;
            }

            /// <summary>
            /// Reads six single bytes in year-to-second order, the same order ToByteArray writes
            /// them, so the wire form is always 6 bytes.
            /// </summary>
            public void Parse(ref byte[] block, ref int index) {
                year = ParseByte(ref block, ref index);
                month = ParseByte(ref block, ref index);
                day = ParseByte(ref block, ref index);
                hour = ParseByte(ref block, ref index);
                minute = ParseByte(ref block, ref index);
                second = ParseByte(ref block, ref index);
            }

            /// <summary>
            /// Identical to the ref overload; the array parameter is a local that is passed by ref
            /// to the helpers, so callers can use it without ref.
            /// </summary>
            public void Parse(byte[] block, ref int index) {
                year = ParseByte(ref block, ref index);
                month = ParseByte(ref block, ref index);
                day = ParseByte(ref block, ref index);
                hour = ParseByte(ref block, ref index);
                minute = ParseByte(ref block, ref index);
                second = ParseByte(ref block, ref index);
            }

            public byte[] ToByteArray() {
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(year);
                bw.Write(month);
                bw.Write(day);
                bw.Write(hour);
                bw.Write(minute);
                bw.Write(second);
                return ms.ToArray();
            }

            /// <summary>
            /// Builds a DateTime by adding 2000 to year. For example, 24/3/15 10:05:00 becomes
            /// 2024-03-15 10:05:00.
            /// </summary>
            public DateTime ToSystemDateTime() {
                try {
                    // A zero month marks an unset date and maps to DateTime.MinValue. Invalid
                    // combinations such as day 31 in month 2 throw inside the DateTime constructor
                    // and also end up as MinValue through the catch.
                    if(month > 0)
                        return new DateTime(year + 2000, month, day, hour, minute, second);
                    else
                        return DateTime.MinValue;
                } catch {
                    return DateTime.MinValue;
                }
            }

            /// <summary>
            /// Returns a new DateTime250 and leaves this instance unchanged. The year is stored as
            /// an offset from 2000, so 2024 becomes 24.
            /// </summary>
            public DateTime250 FromSystemDateTime(DateTime date) {
                try {
                    return new DateTime250((byte)(date.Year - 2000), (byte)date.Month, (byte)date.Day, (byte)date.Hour, (byte)date.Minute, (byte)date.Second);
                } catch {
                    // Fallback used if the conversion throws: 2001-01-01 00:00:00 in this
                    // encoding.
                    return new DateTime250(1, 1, 1, 0, 0, 0);
                }
            }

            /// <summary>
            /// Resets every field to 0 in place, matching the state the parameterless constructor
            /// produces.
            /// </summary>
            public void Zeroize() {
                year = 0;
                month = 0;
                day = 0;
                hour = 0;
                minute = 0;
                second = 0;
            }
            /// <summary>
            /// Compares all six fields by value; object identity is not considered.
            /// </summary>
            public bool isEqual(DateTime250 dt) {
                if(hour == dt.hour && minute == dt.minute && second == dt.second && year == dt.year && month == dt.month && day == dt.day)
                    return true;
                return false;
            }
            /// <summary>
            /// Rejects a zero year, month or day and any hour, minute or second out of clock range.
            /// Month and day upper limits are not checked here; ToSystemDateTime handles those
            /// through its catch.
            /// </summary>
            public bool isValid() {
                if(hour >= 24 || minute >= 60 || second >= 60 || year == 0 || month == 0 || day == 0)
                    return false;
                return true;
            }

            /// <summary>
            /// Each line ends with a trailing space and no separator line is added, so the output
            /// can be embedded inside an enclosing object's dump.
            /// </summary>
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString() + " ");
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString() + " ");
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// A 16-byte log record: timestamp, reference number, a 16-bit id whose top two bits name
        /// the source device, a 16-bit detail word and an additive checksum.
        /// </summary>
        public class Event {
            /// <summary>
            /// Detail word exactly as read from the wire. ToByteArray writes it back unchanged as
            /// long as details has not been reassigned.
            /// </summary>
            private ushort rawDetail;
            /// <summary>
            /// Scaled value computed at parse time; ToByteArray compares details against it to
            /// detect whether details was changed after parsing.
            /// </summary>
            private double parsedDetails;
            public DateTime250 dateTime { get; set; }
            public uint referenceNumber { get; set; }
            public Events eventId { get; set; }
            /// <summary>
            /// Top two bits of the raw event id. DEVICE and HOST share 0xC000, and DEVICE is used
            /// as the mask to isolate those bits.
            /// </summary>
            public enum DeviceMask : ushort {
                HANDSET = 0x0000,
                RELAY = 0x4000,
                CAMERA = 0x8000,
                HOST = 0xC000,
                DEVICE = 0xC000,
            }
            /// <summary>
            /// Fields packed in the detail word: bits 0–11 hold a BrAC reading, bits 12–13 a sample
            /// type and bits 14–15 the test type that Parse extracts.
            /// </summary>
            public enum DetailMask : ushort {
                BRAC_RESULT = 0x0FFF,
                SAMPLE_TYPE = 0x3000,
                RETEST_NUM = 0xC000,
            }
            /// <summary>
            /// Numbered 0–3 to match the two-bit value shifted down from bits 14–15 of the detail
            /// word.
            /// </summary>
            public enum TestType : int {
                STARTUP_TEST,
                RETEST,
                ARRIVAL_TEST,
                UNDEFINED
            };
            public double details { get; set; } // Details of the event
            public ushort crc { get; set; } // Packet CRC
            public DeviceType sourceDevice { get; set; }
            public TestType testType { get; set; }

            private PropertyInfo[] _PropertyInfos = null;

            public Event() {
                dateTime = new DateTime250();
            }

            /// <summary>
            /// Copies the private raw and parsed detail values too, so the copy's ToByteArray emits
            /// the same detail word as the original.
            /// </summary>
            public Event(Event event_in) {
                dateTime = new DateTime250(event_in.dateTime);
                referenceNumber = event_in.referenceNumber;
                eventId = event_in.eventId;
                rawDetail = event_in.rawDetail;
                parsedDetails = event_in.parsedDetails;
                details = event_in.details;
                crc = event_in.crc;
                sourceDevice = event_in.sourceDevice;
                testType = event_in.testType;
            }

            /// <summary>
            /// Sums every serialized byte except the last two, which hold the CRC itself, and wraps
            /// modulo 65536 through the ushort cast. For example, a byte total of 70000 gives 4464.
            /// </summary>
            public ushort CalculateCrc() {
                ushort crc = 0;
                byte[] data = ToByteArray(); // write buffer
                for(int i = 0; i < data.Length - sizeof(ushort); i++)
                    crc = (ushort)(crc + data[i]);
                return crc;
            }

            /// <summary>
            /// Read order must match ToByteArray. The steps after the reads depend on one another,
            /// so their order must not change.
            /// </summary>
            public void Parse(ref byte[] block, ref int index) {
                dateTime.Parse(ref block, ref index);
                referenceNumber = ParseUInt32(ref block, ref index);
                eventId = (Events)ParseUInt16(ref block, ref index);
                rawDetail = ParseUInt16(ref block, ref index);
                crc = ParseUInt16(ref block, ref index);
                // Must run before UnMaskEvent, because the device is taken from the id's top two
                // bits and UnMaskEvent clears them.
                sourceDevice = GetSourceDevice();
                // Leaves only the low 14 bits in eventId. For example, raw 0x4005 yields RELAY
                // from the step above and then 0x0005 here.
                eventId = UnMaskEvent();
                // Bits 14–15 of the detail word shifted down to 0–3. For example, 0x8000 gives 2,
                // ARRIVAL_TEST.
                testType = (TestType)((rawDetail & (ushort)DetailMask.RETEST_NUM) >> 14);
                // ExtractDetails switches on the already unmasked eventId, so it must follow
                // UnMaskEvent. Storing the same value in both fields marks details as unmodified
                // for ToByteArray.
                details = parsedDetails = ExtractDetails();
            }

            /// <summary>
            /// Same steps as the ref overload; keep both in step when the layout changes.
            /// </summary>
            public void Parse(byte[] block, ref int index) {
                dateTime.Parse(ref block, ref index);
                referenceNumber = ParseUInt32(ref block, ref index);
                eventId = (Events)ParseUInt16(ref block, ref index);
                rawDetail = ParseUInt16(ref block, ref index);
                crc = ParseUInt16(ref block, ref index);
                sourceDevice = GetSourceDevice();
                eventId = UnMaskEvent();
                testType = (TestType)((rawDetail & (ushort)DetailMask.RETEST_NUM) >> 14);
                details = parsedDetails = ExtractDetails();
            }

            /// <summary>
            /// Produces 16 bytes: 6 date bytes, a 4-byte reference, a 2-byte id, a 2-byte detail
            /// word and a 2-byte CRC. The id is written as currently held, which after Parse no
            /// longer carries the device bits.
            /// </summary>
            public byte[] ToByteArray() {
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(dateTime.ToByteArray());
                bw.Write(referenceNumber);
                bw.Write((ushort)eventId);
                // If details was reassigned, its integer part is written instead of the raw word.
                // For example, 42.7 is written as 42.
                bw.Write(details == parsedDetails ? rawDetail : (ushort)details);
                bw.Write(crc);
                return ms.ToArray();
            }

            /// <summary>
            /// Masks the current eventId with 0xC000. 0x0000, 0x4000 and 0x8000 select handset,
            /// relay and camera, and 0xC000 falls through to the PC device.
            /// </summary>
            public DeviceType GetSourceDevice() {
                var deviceEvent = (DeviceMask)((ushort)eventId & (ushort)DeviceMask.DEVICE);
                if(deviceEvent == DeviceMask.HANDSET)
                    return DeviceType.PRO_FC250_HANDSET_DEVICE;
                else if(deviceEvent == DeviceMask.RELAY)
                    return DeviceType.PRO_FC250_RELAY_DEVICE;
                else if(deviceEvent == DeviceMask.CAMERA)
                    return DeviceType.PRO_FC250_CAMERA_DEVICE;
                else
                    return DeviceType.PRO_PC_DEVICE;
            }

            /// <summary>
            /// Keeps bits 0–13 only and does not modify eventId; the caller assigns the result.
            /// </summary>
            public Events UnMaskEvent() {
                return (Events)((ushort)eventId & 0x3FFF);
            }

            /// <summary>
            /// Converts the raw detail word into a reading whose scale depends on the event id,
            /// which must already be unmasked.
            /// </summary>
            public double ExtractDetails() {
                switch(eventId) {
                    case Events.EVENT_HS_HIGH_BAC_VIOLATION:
                    case Events.EVENT_HS_BAC_FAILED:
                    case Events.EVENT_HS_BAC_WARN:
                    case Events.EVENT_HS_BAC_PASS:
                    case Events.EVENT_HS_CALIBRATION:
                    case Events.EVENT_HS_BRAC:
                    case Events.EVENT_HS_BRAC_CALIBRATION_STABILITY:
                    case Events.EVENT_HS_BRAC_CALIBRATION_VERIFICATION:
                    case Events.EVENT_HS_PERSONAL_BREATH_TEST:
                    case Events.BAC_MMU_EVENT:
                        // BrAC events use only the low 12 bits, 0 to 4095, so the sample-type and
                        // test-type bits are ignored.
                        double bacReading = (rawDetail & (ushort)DetailMask.BRAC_RESULT);
                        // Drops the last digit before scaling. For example, 1234 becomes 123 and
                        // then 0.123.
                        double bacTrunc = Math.Truncate(bacReading / 10);
                        return bacTrunc / 1000;
                    case Events.EVENT_HS_CAR_BATT_VOLTAGE_LOW:
                    case Events.EVENT_HS_INPUT_VOLTAGE_LOW:
                    case Events.EVENT_HS_CAR_BATTERY_VOLTAGE:
                        // Voltage events carry tenths, so a raw value of 125 yields 12.5.
                        return (rawDetail / 10.0);
                    case Events.EVENT_HS_FAILED_LITHIUM_BATTERY:
                    case Events.EVENT_HS_WORKING_LITHIUM_BATTERY:
                        // Lithium battery events carry hundredths, so a raw value of 370 yields
                        // 3.7.
                        return (rawDetail / 100.0);
                    case Events.EVENT_HS_BREATH_TEMP_DATA:
                        // Breath temp events send signed temp. -40 could be as high as 155.35,
                        // so all 16 bits are needed and we can't mask off the top bits,
                        // so we have to check if bit 16 is set and flip details to negative.
                        if((rawDetail & 0x8000) == 0x8000) {
                            // Clears the sign bit and leaves a positive magnitude in details. For
                            // example, 0x8FA0 leaves 4000, returned as -40.0, while 3500 without
                            // the bit returns 35.0. Parse then overwrites details with the
                            // returned value.
                            details = (rawDetail & ~(ushort)0x8000);
                            return (details / -100.0);
                        }
                        return (rawDetail / 100.0);
                    // Any other event returns the unscaled 16-bit detail word.
                    default:
                        return rawDetail;
                }
            }

            /// <summary>
            /// Treats the record as empty when id, details, CRC, reference and year are all zero;
            /// month, day and time are not examined.
            /// </summary>
            public bool isNull() {
                if((ushort)eventId == 0 && details == 0 && crc == 0 && referenceNumber == 0 && dateTime.year == 0) {
                    return true;
                } else {
                    return false;
                }
            }

            /// <summary>
            /// Ignores the CRC, source device and test type, so records with the same time, id,
            /// detail and reference compare equal even if their checksums differ.
            /// </summary>
            public bool isEqual(Event evt) {
                if(dateTime.isEqual(evt.dateTime) && eventId == evt.eventId && details == evt.details
                    && referenceNumber == evt.referenceNumber)
                    return true;
                return false;
            }
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString());
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// GPS fix record. Each coordinate travels as a signed whole part and an unsigned
        /// five-digit fraction, and the double latitude and longitude are rebuilt from them when
        /// parsed but never written.
        /// </summary>
        public class GpsData {
            public double latitude { get; set; }
            public double longitude { get; set; }
            public byte fix { get; set; }              // 1 byte
            public byte numberOfSatellites { get; set; } // 1 byte
            public short latitudeWhole { get; set; }          // 2 byte
            public uint latitudeFraction { get; set; }        // 4 byte
            public short longitudeWhole { get; set; }         // 2 byte
            public uint longitudeFraction { get; set; }       // 4 byte
            public DateTime250 fixTime { get; set; }   // 6 byte
            public uint altitude { get; set; }         // 4 byte
            public float speedKM { get; set; }         // 4 byte
            public float courseOverGround { get; set; }  // 4 byte

            //******************************************************************************

            private PropertyInfo[] _PropertyInfos = null;

            public GpsData() {
                fixTime = new DateTime250();
            }

            /// <summary>
            /// Copies every field and gives the copy its own fixTime object, so later changes to
            /// either fix time do not affect the other.
            /// </summary>
            public GpsData(GpsData gps_in) {
                latitude = gps_in.latitude;
                longitude = gps_in.longitude;
                fix = gps_in.fix;
                numberOfSatellites = gps_in.numberOfSatellites;
                latitudeWhole = gps_in.latitudeWhole;
                latitudeFraction = gps_in.latitudeFraction;
                longitudeWhole = gps_in.longitudeWhole;
                longitudeFraction = gps_in.longitudeFraction;
                fixTime = new DateTime250(gps_in.fixTime);
                altitude = gps_in.altitude;
                speedKM = gps_in.speedKM;
                courseOverGround = gps_in.courseOverGround;
            }

            // Splits the lat and lon into whole and fraction parts
            public void ConvertToWholeAndFraction(double latitude, double longitude) {
                // The parameters hide the latitude and longitude properties, which this method
                // leaves unchanged. The short casts truncate toward zero, so -45.7 gives a whole
                // part of -45.
                latitudeWhole = (short)latitude;
                longitudeWhole = (short)longitude;
                // Takes the first five fractional digits. For example, 45.123456 gives 12345.6,
                // stored as 12345. The absolute value keeps the fraction unsigned for negative
                // coordinates.
                double latHold = (latitude - Math.Truncate(latitude)) * 100000;
                latitudeFraction = (uint)(Math.Abs(latHold));
                double lonHold = (longitude - Math.Truncate(longitude)) * 100000;
                longitudeFraction = (uint)(Math.Abs(lonHold));
            }

            //******************************************************************************

            public void Parse(ref byte[] block, ref int index) {
                // Reads the 32-byte layout in the same order ToByteArray writes it, then rebuilds
                // the double coordinates.
                fix = ParseByte(ref block, ref index);
                numberOfSatellites = ParseByte(ref block, ref index);
                latitudeWhole = ParseInt16(ref block, ref index);
                latitudeFraction = ParseUInt32(ref block, ref index);
                longitudeWhole = ParseInt16(ref block, ref index);
                longitudeFraction = ParseUInt32(ref block, ref index);
                fixTime.Parse(ref block, ref index);
                altitude = ParseUInt32(ref block, ref index);
                speedKM = ParseFloat(ref block, ref index);
                courseOverGround = ParseFloat(ref block, ref index);
                double result = 0;
                // Joins the parts as text with the fraction zero-padded to five digits. For
                // example, whole -45 and fraction 123 become "-45.00123". The invariant culture
                // keeps the decimal point a dot in any locale, and a failed parse stores -1.
                if(Double.TryParse(latitudeWhole.ToString() + "." + latitudeFraction.ToString("D5"), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    latitude = result;
                else
                    latitude = -1;
                if(Double.TryParse(longitudeWhole.ToString() + "." + longitudeFraction.ToString("D5"), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    longitude = result;
                else
                    longitude = -1;
            }

            /// <summary>
            /// Same steps as the ref overload above; both must change together.
            /// </summary>
            public void Parse(byte[] block, ref int index) {
                fix = ParseByte(ref block, ref index);
                numberOfSatellites = ParseByte(ref block, ref index);
                latitudeWhole = ParseInt16(ref block, ref index);
                latitudeFraction = ParseUInt32(ref block, ref index);
                longitudeWhole = ParseInt16(ref block, ref index);
                longitudeFraction = ParseUInt32(ref block, ref index);
                fixTime.Parse(ref block, ref index);
                altitude = ParseUInt32(ref block, ref index);
                speedKM = ParseFloat(ref block, ref index);
                courseOverGround = ParseFloat(ref block, ref index);
                double result = 0;
                if(Double.TryParse(latitudeWhole.ToString() + "." + latitudeFraction.ToString("D5"), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    latitude = result;
                else
                    latitude = -1;
                if(Double.TryParse(longitudeWhole.ToString() + "." + longitudeFraction.ToString("D5"), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                    longitude = result;
                else
                    longitude = -1;
            }

            /// <summary>
            /// Emits 1+1+2+4+2+4+6+4+4+4 = 32 bytes; the double latitude and longitude are not part
            /// of the wire form.
            /// </summary>
            public byte[] ToByteArray() {
                MemoryStream ms = new MemoryStream();
                BinaryWriter bw = new BinaryWriter(ms);
                bw.Write(fix);
                bw.Write(numberOfSatellites);
                bw.Write(latitudeWhole);
                bw.Write(latitudeFraction);
                bw.Write(longitudeWhole);
                bw.Write(longitudeFraction);
                bw.Write(fixTime.ToByteArray());
                bw.Write(altitude);
                bw.Write(speedKM);
                bw.Write(courseOverGround);
                return ms.ToArray();
            }
            public override string ToString() {
                if(_PropertyInfos == null) _PropertyInfos = this.GetType().GetProperties();
                StringBuilder sb = new StringBuilder();
                foreach(var info in _PropertyInfos) {
                    var value = info.GetValue(this, null) ?? "(null)";
                    sb.AppendLine(info.Name + ": " + value.ToString());
                    if(value is IEnumerable && !(value is string)) {
                        int i = 0;
                        foreach(var item in (value as IEnumerable))
                            sb.AppendLine((i++) + ": " + item.ToString());
                    }
                }
                return sb.ToString();
            }
        }

        public partial class ProgramTestTime {
            public byte hour { get; set; }			// 1 byte
            public byte minute { get; set; }		// 1 byte
            public ushort window { get; set; }		// 2 bytes
            public byte dayMask { get; set; }		// 1 byte

            private PropertyInfo[] _PropertyInfos = null;

            /// <summary>
            /// Only dayMask is set explicitly; hour, minute and window stay at their default of 0.
            /// </summary>
            public ProgramTestTime() {
                dayMask = 0x00;
            }
        }
    }
}
